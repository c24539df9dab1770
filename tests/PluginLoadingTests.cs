using System.Collections;
using System.Resources;
using ClientPlugins.Timelines.ExchangeCalendar;
using Finkit.ManicTime.Client.Plugins;

namespace Plugins.Tests;

public class PluginLoadingTests
{
    [Fact]
    public void ExchangeCalendarPluginRegistersWithTheHost()
    {
        // A new host is built here instead of the cloud fixture, since registration needs no
        // server.
        var host = new PluginHost(typeof(ExchangeCalendarPlugin).Assembly, Path.Combine(Path.GetTempPath(), "plugin-tests"));
        var name = ExchangeCalendarLoaderPluginConstants.TimelineTypeName;

        Assert.True(host.Registry.TimelineTypes[name].AllowMultipleInstances);
        Assert.IsType<ExchangeCalendarDayViewLoader>(host.Registry.DayViewLoaders[name]);
        Assert.IsType<ExchangeCalendarActivityFetcher>(host.Registry.ActivityFetchers[name]);
        Assert.True(host.Registry.AddTimelineViewModelFactories.ContainsKey(name));
        Assert.IsType<ExchangeCalendarTimeline>(host.Registry.Create(name, name));

        // The host finds the icon at its registered path among the assembly's WPF resources.
        using var resources = new ResourceReader(typeof(ExchangeCalendarPlugin).Assembly.GetManifestResourceStream("Plugins.g.resources")!);
        // WPF stores resource keys in lower case, so the registered path is lowered before it is
        // looked up.
        Assert.Contains(host.Registry.SourceTypes[name].Icon32Path!.ToLowerInvariant(), resources.Cast<DictionaryEntry>().Select(e => e.Key));
    }
}
