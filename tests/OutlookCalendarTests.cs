using ClientPlugins.Timelines.OutlookCalendar;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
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
        // Empty properties are enough, because the test machine has no Outlook to connect to.
        var timeline = cloud.Timeline(OutlookCalendarPlugin.TimelineTypeName, "Outlook", new { });

        Assert.IsType<OutlookCalendarTimeline>(timeline);
        Assert.IsType<SingleGroupActivity>(registry.Create<Activity>(timeline));
        Assert.IsType<OutlookCalendarActivityFetcher>(registry.ActivityFetchers[OutlookCalendarPlugin.TimelineTypeName]);
        // Without Outlook the load reports a null result and an error instead of throwing.
        var report = Assert.Single(cloud.LoadDay(timeline));
        Assert.Null(report.Results[timeline]);
        Assert.NotNull(report.Error);
    }

    [Fact]
    public async Task WizardSavesOneCalendarPerCheckedFolderAndRefusesNone()
    {
        var wizard = (AddOutlookCalendarSourceTimelineViewModel)cloud.Host.Registry.AddTimelineViewModelFactories[OutlookCalendarPlugin.TimelineTypeName]();
        // Loading the view without Outlook sets Error, so the calendar list is filled in by hand
        // below.
        wizard.OnViewLoaded(false);
        Assert.NotNull(wizard.Error);

        wizard.CalendarList = new[] { "Mailbox/Calendar", "Mailbox/Calendar/Team", "Mailbox/Holidays" }
            .Select(name => new OutlookCalendarModelItem { OutlookCalendarFolder = new OutlookCalendarFolder { Name = name, Id = "id-" + name } })
            .ToArray();
        // With nothing checked, the page is refused, the message is shown and no timeline is
        // added.
        Assert.False(await wizard.CanMoveToNextPage());
        Assert.True(wizard.NoCalendarsSelectedMessageVisible);
        Assert.Empty(wizard.State.AddedTimelines);

        // Two checked folders give one timeline holding both calendars in list order. The
        // unchecked "Team" folder is left out.
        wizard.CalendarList[0].IsChecked = wizard.CalendarList[2].IsChecked = true;
        Assert.True(await wizard.CanMoveToNextPage());
        var timeline = Assert.IsType<OutlookCalendarTimeline>(Assert.Single(wizard.State.AddedTimelines));
        Assert.Equal(OutlookCalendarPlugin.SourceTypeName, timeline.SourceTypeName);
        Assert.Equal(new[] { ("Mailbox/Calendar", "id-Mailbox/Calendar"), ("Mailbox/Holidays", "id-Mailbox/Holidays") },
            timeline.OutlookCalendars.Select(c => (c.Name, c.OutlookCalendarId)));
    }

    [Fact]
    public void GroupIsPickedByTheFirstCategoryElseTheDefault()
    {
        var groups = new OutlookGroups();
        // Asking for a group before a default is set throws.
        Assert.Throws<Exception>(() => groups.GetGroup("Work"));

        var work = new Group { DisplayName = "Work" };
        var first = new Group { DisplayName = "Calendar" };
        var second = new Group { DisplayName = "Team calendar" };
        groups.Add(work);
        groups.SetDefaultGroup(first);
        // The second default replaces the first, and the first is not kept in the collection.
        groups.SetDefaultGroup(second);

        Assert.DoesNotContain(first, groups);
        Assert.Same(second, groups.GetGroup(""));
        // Only the first category of a comma-separated list is matched.
        Assert.Same(work, groups.GetGroup("Work, Travel"));
        // "Travel" has no group, so the default is returned even though "Work" is listed later.
        Assert.Same(second, groups.GetGroup("Travel, Work"));
    }
}
