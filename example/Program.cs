// Does the host's part: loads the plug-in assembly into the host stand-in and prints what the
// plug-ins registered.
using Finkit.ManicTime.Client.Plugins;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

var contentRoot = Path.Combine(Path.GetTempPath(), "plugin-content");
var host = new PluginHost(typeof(ClientPlugins.Timelines.ExchangeCalendar.ExchangeCalendarPlugin).Assembly, contentRoot);
var registry = host.Registry;

Console.WriteLine("Timeline types: " + string.Join(", ", registry.TimelineTypes.Keys));
Console.WriteLine("Day-view loaders: " + string.Join(", ", registry.DayViewLoaders.Select(l => $"{l.Key} ({l.Value.GetType().Name})")));
Console.WriteLine("Activity fetchers: " + string.Join(", ", registry.ActivityFetchers.Select(f => $"{f.Key} ({f.Value.GetType().Name})")));
Console.WriteLine("Add-timeline wizards: " + string.Join(", ", registry.AddTimelineViewModelFactories.Keys));
Console.WriteLine("Source types: " + string.Join(", ", registry.SourceTypes.Keys));
Console.WriteLine("Document retrievers: " + string.Join(", ", host.Services.GetServices<IDocumentRetreiver>().Select(r => r.GetType().Name)));
Console.WriteLine("Status providers: " + string.Join(", ", host.Services.GetServices<IApplicationStatusProvider>().Select(p => p.GetType().Name)));
