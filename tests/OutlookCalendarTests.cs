using ClientPlugins.Timelines.OutlookCalendar;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;

namespace Plugins.Tests;

[Collection("cloud")]
public class OutlookCalendarTests(Cloud cloud)
{
    [Fact]
    public void RegisteredLoaderReportsTheFailingTimelineWithoutOutlook()
    {
        var registry = cloud.Host.Registry;
        var timeline = cloud.Timeline(OutlookCalendarPlugin.TimelineTypeName, "Outlook", new { });

        Assert.IsType<OutlookCalendarTimeline>(timeline);
        Assert.IsType<SingleGroupActivity>(registry.Create<Activity>(timeline));
        Assert.IsType<OutlookCalendarActivityFetcher>(registry.ActivityFetchers[OutlookCalendarPlugin.TimelineTypeName]);
        var report = Assert.Single(cloud.LoadDay(timeline));
        Assert.Null(report.Results[timeline]);
        Assert.NotNull(report.Error);
    }

    [Fact]
    public void GroupIsPickedByTheFirstCategoryElseTheDefault()
    {
        var groups = new OutlookGroups();
        Assert.Throws<Exception>(() => groups.GetGroup("Work"));

        var work = new Group { DisplayName = "Work" };
        var first = new Group { DisplayName = "Calendar" };
        var second = new Group { DisplayName = "Team calendar" };
        groups.Add(work);
        groups.SetDefaultGroup(first);
        groups.SetDefaultGroup(second);

        Assert.DoesNotContain(first, groups);
        Assert.Same(second, groups.GetGroup(""));
        Assert.Same(work, groups.GetGroup("Work, Travel"));
        Assert.Same(second, groups.GetGroup("Travel, Work"));
    }
}
