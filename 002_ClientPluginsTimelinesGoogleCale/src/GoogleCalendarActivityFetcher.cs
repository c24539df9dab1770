using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Oblatix.ManicTime.Client.Plugins;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Plugins.Groups;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.DayStartShifting;
using Oblatix.ManicTime.Shared.ManicTimeGrammar;

namespace ClientPlugins.Timelines.GoogleCalendar;

/// <summary>
/// Serves a calendar timeline's activities one day at a time, pulling each day's events through the
/// importer on demand as the caller enumerates.
/// </summary>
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

    public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior)
    {

        // The shift is read once per enumeration, so every day in the range uses the same day
        // boundaries even if the setting changes meanwhile.
        var dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();
        // The loop starts one day before startDate and stops before endDate, so for startDate 10
        // and endDate 12 it loads days 9, 10 and 11.
        for (var date = startDate - 1; date < endDate; ++date)
        {
            // Within each day, events are yielded latest-ending first.
            foreach (var activity in _googleCalendarImporter.GetEvents(
                         ((GoogleCalendarTimeline) timeline).TimelineKey,
                         () =>  _timelineEntityFactory.Create<Group>(timeline),
                         () => _timelineEntityFactory.Create<Activity>(timeline),
                         ((GoogleCalendarTimeline) timeline).CalendarsToShow,
                         WindowsDayStartShiftHelper.AsStartDateTime(date, (TimeSpan) dayStartShift),
                         WindowsDayStartShiftHelper.AsEndDateTime(date, (TimeSpan) dayStartShift))
                     .OrderByDescending(a => a.EndTime))
                yield return activity;
        }
    }
}
