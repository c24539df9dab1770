using System.Text.Json;
using ClientPlugins.Timelines.ExchangeCalendar;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.ManicTimeGrammar;

namespace Plugins.Tests;

/// <summary>
/// One stand-in cloud server (the example's sample data) and one plug-in host for the tests that
/// need them; the server's certificate goes where the test run's SSL_CERT_FILE points.
/// </summary>
public sealed class Cloud : IAsyncLifetime
{
    /// <summary>
    /// Every fetch and load uses this one day, so the times expected in the tests are for this day.
    /// </summary>
    public static readonly DateOnly Day = new(2026, 12, 14);

    private CloudServer.CloudServer? _server;

    /// <summary>
    /// The plug-ins are loaded from the Exchange calendar plug-in's assembly, so one host serves
    /// the Exchange and the Outlook tests alike.
    /// </summary>
    public PluginHost Host { get; } = new(typeof(ExchangeCalendarPlugin).Assembly, Path.Combine(Path.GetTempPath(), "plugin-tests"));

    public Task InitializeAsync()
    {
        _server = CloudServer.CloudServer.Start("cloud.json", Environment.GetEnvironmentVariable("SSL_CERT_FILE")!, 0);
        Environment.SetEnvironmentVariable("OFFICE365_GRAPH_URL", _server.Url + "/graph");
        Environment.SetEnvironmentVariable("OFFICE365_EWS_URL", _server.Url + "/ews/Exchange.asmx");
        Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_URL", _server.Url + "/google/calendar/v3");
        return Task.CompletedTask;
    }

    /// <summary>
    /// This assumes InitializeAsync has run and left a server to stop.
    /// </summary>
    public async Task DisposeAsync() => await _server!.DisposeAsync();

    /// <summary>
    /// A timeline made through the factory that its plug-in registered.
    /// </summary>
    public Timeline Timeline(string type, string name, object properties)
    {
        var timeline = Host.Registry.Create(type, type);
        timeline.DisplayName = name;
        foreach (var property in JsonSerializer.SerializeToElement(properties).EnumerateObject())
            timeline.Properties[property.Name] = property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString()! : property.Value;
        return timeline;
    }

    public Activity[] Fetch(Timeline timeline) =>
        Host.Registry.ActivityFetchers[timeline.TimelineType.Name].Enumerate(timeline, Day.DayNumber, Day.DayNumber, "", DefaultNodeBehavior.Include).ToArray();

    /// <summary>
    /// The registered day-view loader's reports for the day, one callback each.
    /// </summary>
    public List<(Dictionary<Timeline, DayViewLoadResult> Results, Exception Error)> LoadDay(params Timeline[] timelines)
    {
        var reports = new List<(Dictionary<Timeline, DayViewLoadResult>, Exception)>();
        // One callback is expected per timeline. Fewer fails the wait below after 30 seconds, and
        // more makes Signal throw.
        using var done = new CountdownEvent(timelines.Length);
        var start = Day.ToDateTime(TimeOnly.MinValue);
        // The loader is picked by the first timeline's type, so every timeline passed in must
        // share it, and an empty call throws.
        Host.Registry.DayViewLoaders[timelines[0].TimelineType.Name].BeginLoad(timelines.ToDictionary(t => t, t => (object)t.Timestamp), start, start.AddDays(1), (results, error) =>
        {
            lock (reports)
                reports.Add((results, error));
            done.Signal();
        });
        Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
        return reports;
    }

    /// <summary>
    /// The expected strings in the tests use this layout. End times are shown as clock times, so an
    /// item ending at midnight shows "00:00".
    /// </summary>
    public static string Describe(Activity a) => $"{a.Group!.DisplayName}|{a.DisplayName}|{a.StartTime:HH:mm}-{a.EndTime:HH:mm}|{a.IsActive}";
}

[CollectionDefinition("cloud")]
public class CloudCollection : ICollectionFixture<Cloud>
{
}
