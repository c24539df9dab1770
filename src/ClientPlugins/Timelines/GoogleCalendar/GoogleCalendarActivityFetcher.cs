/*
 * Fetches Google Calendar events as activities for a range of day numbers. For each day, it turns
 * the day into a start and end time using the day start shift from global settings. It then asks
 * the importer for that window's events on the timeline's calendars and yields them. Groups and
 * activities come from the entity factory, bound to the given timeline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.ManicTimeGrammar;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarActivityFetcher : IActivityFetcher
{
    private readonly ITimelineEntityFactory _timelineEntityFactory;
    private readonly GoogleCalendarImporter _googleCalendarImporter;
    private readonly GlobalAppSettings _globalAppSettings;

    public GoogleCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory,
        GoogleCalendarImporter googleCalendarImporter,
        GlobalAppSettings globalAppSettings)
    {
        _timelineEntityFactory = timelineEntityFactory;
        _googleCalendarImporter = googleCalendarImporter;
        _globalAppSettings = globalAppSettings;
    }

    /// <summary>
    /// The timeline must be a GoogleCalendarTimeline, or the casts below throw
    /// InvalidCastException.
    /// </summary>
    public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior)
    {

        // The shift is read once per call, so every day in the range uses the same settings
        // snapshot.
        var dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();
        // The loop runs from startDate to endDate inclusive, so for startDate 10 and endDate 12 it
        // loads days 10, 11 and 12.
        for (var date = startDate; date <= endDate; ++date)
        {
            // Sorting is per day, so end times descend within a day while days ascend. Being an
            // iterator, the importer is only called as the caller enumerates.
            foreach (var activity in _googleCalendarImporter.GetEvents(
                         ((GoogleCalendarTimeline) timeline).TimelineKey,
                         () =>  _timelineEntityFactory.Create<Group>(timeline),
                         () => _timelineEntityFactory.Create<Activity>(timeline),
                         ((GoogleCalendarTimeline) timeline).CalendarsToShow,
                         WindowsDayStartShiftHelper.AsStartDateTime(date, dayStartShift),
                         WindowsDayStartShiftHelper.AsEndDateTime(date, dayStartShift))
                     .OrderByDescending(a => a.EndTime))
                yield return activity;
        }
    }
}
