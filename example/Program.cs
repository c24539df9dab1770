// Does the host's part: loads the plug-in assembly into the host stand-in and prints what the
// plug-ins registered. Given a timelines file and a date, it loads each timeline's day through the
// registered day-view loader and activity fetcher; given an applications file, it asks every
// registered document retriever and status provider about each application's window.
// Usage: Example [--timelines FILE --date YYYY-MM-DD] [--applications FILE]
using System.Text.Json;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;
using UIAComWrapper;

// Arguments are read as flag and value pairs. A flag without a value throws
// IndexOutOfRangeException, and a repeated flag makes ToDictionary throw ArgumentException.
var options = args.Chunk(2).ToDictionary(a => a[0], a => a[1]);
// StoreGoogleToken writes under this root, so the host and the token files must share it.
var contentRoot = Path.Combine(Path.GetTempPath(), "plugin-content");
// The plug-in type serves only to find the assembly that the host loads.
var host = new PluginHost(typeof(ClientPlugins.Timelines.ExchangeCalendar.ExchangeCalendarPlugin).Assembly, contentRoot);
var registry = host.Registry;

Console.WriteLine("Timeline types: " + string.Join(", ", registry.TimelineTypes.Keys));
Console.WriteLine("Day-view loaders: " + string.Join(", ", registry.DayViewLoaders.Select(l => $"{l.Key} ({l.Value.GetType().Name})")));
Console.WriteLine("Activity fetchers: " + string.Join(", ", registry.ActivityFetchers.Select(f => $"{f.Key} ({f.Value.GetType().Name})")));
Console.WriteLine("Add-timeline wizards: " + string.Join(", ", registry.AddTimelineViewModelFactories.Keys));
Console.WriteLine("Source types: " + string.Join(", ", registry.SourceTypes.Keys));
Console.WriteLine("Document retrievers: " + string.Join(", ", host.Services.GetServices<IDocumentRetreiver>().Select(r => r.GetType().Name)));
Console.WriteLine("Status providers: " + string.Join(", ", host.Services.GetServices<IApplicationStatusProvider>().Select(p => p.GetType().Name)));

if (options.TryGetValue("--timelines", out var timelinesFile))
    LoadTimelines(timelinesFile, DateOnly.Parse(options["--date"]));
if (options.TryGetValue("--applications", out var applicationsFile))
    AskTrackers(applicationsFile);

void LoadTimelines(string file, DateOnly date)
{
    var timelines = new List<Timeline>();
    foreach (var entry in JsonDocument.Parse(File.ReadAllText(file)).RootElement.EnumerateArray())
    {
        var timeline = registry.Create(entry.GetProperty("type").GetString()!, entry.GetProperty("type").GetString()!);
        timeline.DisplayName = entry.GetProperty("displayName").GetString()!;
        foreach (var property in entry.GetProperty("properties").EnumerateObject())
            timeline.Properties[property.Name] = property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString()! : property.Value.Clone();
        // Sign-in is not rebuilt: a Google timeline's unexpired token goes into the plug-in's
        // data store under the timeline's key, as a finished sign-in would leave it.
        if (entry.TryGetProperty("googleAccessToken", out var token))
            StoreGoogleToken(timeline.GetPropertyValueOrDefault<string>("TimelineKey"), token.GetString()!);
        timelines.Add(timeline);
    }

    // The day's bounds come from the host's day-start shift setting, not from midnight.
    var shift = host.Services.GetRequiredService<GlobalAppSettings>().GetSnapshot().GetDayStartShift();
    var from = date.DayNumber.AsStartDateTime(shift);
    var to = date.DayNumber.AsEndDateTime(shift);
    foreach (var byType in timelines.GroupBy(t => t.TimelineType.Name))
    {
        Console.WriteLine($"\nDay view {from:yyyy-MM-dd HH:mm} to {to:yyyy-MM-dd HH:mm}, {byType.Key}:");
        // There is one signal per timeline of this type. Results may arrive in several callbacks
        // and on other threads, so the lock keeps their output apart. A timeline reported twice
        // would signal past zero and throw.
        var reported = new CountdownEvent(byType.Count());
        var gate = new object();
        registry.DayViewLoaders[byType.Key].BeginLoad(byType.ToDictionary(t => t, t => (object)t.Timestamp), from, to, (results, error) =>
        {
            lock (gate)
            {
                foreach (var (timeline, result) in results)
                {
                    // A null result marks a failed timeline. The error may itself be null, which
                    // leaves the message empty.
                    if (result == null)
                        Console.WriteLine($"  {timeline.DisplayName}: failed: {error?.GetBaseException().Message}");
                    else
                        Print(timeline, result.Activities);
                    reported.Signal();
                }
            }
        });
        // After 30 seconds the loop moves on. A callback that comes later can still print into the
        // next section.
        if (!reported.Wait(TimeSpan.FromSeconds(30)))
            Console.WriteLine("  (not every timeline was reported)");

        Console.WriteLine($"Activity fetcher, day {date:yyyy-MM-dd}, {byType.Key}:");
        foreach (var timeline in byType)
        {
            try
            {
                // The first and last day are the same day number, so one day is fetched. ToArray
                // forces the enumeration inside the try, so failures during lazy enumeration are
                // caught too.
                Print(timeline, registry.ActivityFetchers[byType.Key].Enumerate(timeline, date.DayNumber, date.DayNumber, "", DefaultNodeBehavior.Include).ToArray());
            }
            catch (Exception e)
            {
                Console.WriteLine($"  {timeline.DisplayName}: failed: {e.GetBaseException().Message}");
            }
        }
    }
}

void Print(Timeline timeline, IEnumerable<Activity> activities)
{
    foreach (var a in activities.OrderBy(a => a.StartTime))
        Console.WriteLine($"  {timeline.DisplayName} | {a.Group?.DisplayName} | {a.DisplayName} | {a.StartTime:yyyy-MM-dd HH:mm} - {a.EndTime:yyyy-MM-dd HH:mm} | active: {a.IsActive}");
}

// The file name follows the Google data store's pattern of the type's full name, a dash, then the
// key. With expires_in 3600 and IssuedUtc set to now, the token counts as unexpired for about an
// hour.
void StoreGoogleToken(string timelineKey, string accessToken)
{
    var folder = Path.Combine(contentRoot, "ClientPlugins.Timelines.GoogleCalendar");
    Directory.CreateDirectory(folder);
    File.WriteAllText(Path.Combine(folder, "Google.Apis.Auth.OAuth2.Responses.TokenResponse-" + timelineKey), JsonSerializer.Serialize(new Dictionary<string, object>
    {
        ["access_token"] = accessToken, ["token_type"] = "Bearer", ["expires_in"] = 3600, ["IssuedUtc"] = DateTime.UtcNow
    }));
}

void AskTrackers(string file)
{
    foreach (var entry in JsonDocument.Parse(File.ReadAllText(file)).RootElement.EnumerateArray())
    {
        var application = new ApplicationInfo
        {
            ProcessName = entry.GetProperty("processName").GetString(),
            ProductMajorPart = entry.GetProperty("majorVersion").GetInt32(),
            WindowHandle = entry.GetProperty("windowHandle").GetInt32(),
            WindowTitle = entry.GetProperty("title").GetString()
        };
        // The described window tree is attached to the handle before any retriever or provider is
        // asked.
        if (entry.TryGetProperty("window", out var window))
            AutomationElement.Attach(application.WindowHandle, ToElement(window));
        Console.WriteLine($"\n{application.ProcessName} {application.ProductMajorPart}, window {application.WindowHandle} \"{application.WindowTitle}\":");
        foreach (var retriever in host.Services.GetServices<IDocumentRetreiver>())
            Console.WriteLine($"  {retriever.GetType().Name}: {Answer(() => retriever.GetDocument(application))}");
        foreach (var provider in host.Services.GetServices<IApplicationStatusProvider>())
            Console.WriteLine($"  {provider.GetType().Name}: {Answer(() => provider.GetApplicationStatus(
                new ActiveProcess { ProcessName = application.ProcessName, ProductMajorPart = application.ProductMajorPart }, application.WindowHandle))}");
    }
}

// A null answer prints "(none)". Any exception is turned into text, so one failing tracker does
// not stop the rest.
static string Answer(Func<object?> ask)
{
    try
    {
        return ask()?.ToString() ?? "(none)";
    }
    catch (Exception e)
    {
        return $"failed: {e.GetType().Name}: {e.Message}";
    }
}

// controlType must name a public static field of ControlType; an unknown name makes GetField
// return null, which then throws. A missing name gives "", a missing value gives null and missing
// children give an empty array.
static AutomationElement ToElement(JsonElement node) => new(
    (ControlType)typeof(ControlType).GetField(node.GetProperty("controlType").GetString()!)!.GetValue(null)!,
    node.TryGetProperty("name", out var name) ? name.GetString()! : "",
    node.TryGetProperty("value", out var value) ? value.GetString() : null,
    node.TryGetProperty("children", out var children) ? children.EnumerateArray().Select(ToElement).ToArray() : []);
