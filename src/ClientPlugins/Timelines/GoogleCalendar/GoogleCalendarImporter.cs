/*
 * Turns calendar events from GoogleCalendarService into activities for one time range. GetEvents
 * blocks on the service's task. For each calendar in the reply, it builds one group with that
 * calendar's id, title and color, then maps the calendar's timed events that overlap the range to
 * activities sharing that group. The caller supplies the group and activity factories, so the
 * created entities belong to whatever timeline those factories were built for. The result is one
 * flat array across all calendars.
 */
using System;
using System.Linq;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarImporter
    {
        private readonly GoogleCalendarService _googleCalendarService;
        private readonly GlobalAppSettings _globalAppSettings;

        public GoogleCalendarImporter(GoogleCalendarService googleCalendarService, GlobalAppSettings globalAppSettings)
        {
            _googleCalendarService = googleCalendarService;
            _globalAppSettings = globalAppSettings;
        }

        public Activity[] GetEvents(
            string timelineKey, 
            Func<Finkit.ManicTime.Plugins.Groups.Group> createGroup,
            Func<Activity> createActivity,
            string[] calendarIds,
            DateTime from, 
            DateTime to)
        {
            // .Result waits synchronously for the service call, so GetEvents takes as long as the
            // request, and a fault in the task surfaces here wrapped in an AggregateException.
            return _googleCalendarService.GetCalendarEvents(timelineKey, from, to, calendarIds).Result
                .SelectMany(
                    calendarEventGroup =>
                    {
                        var group = createGroup();
                        group.SourceId = calendarEventGroup.Id;
                        // The chained assignment gives DisplayName and DisplayKey the same
                        // calendar title.
                        group.DisplayName = group.DisplayKey = calendarEventGroup.Title;
                        group.Color = calendarEventGroup.Color;

                        // All-day events are dropped. A timed event is kept when it overlaps the
                        // range, and is clamped to it below.
                        return
                            calendarEventGroup.CalendarEvents.Where(
                                a =>
                                a.IsAllDay
                                    ? false
                                    : a.StartTime.DateTime.FromUnshiftedDateTime() < to &&
                                      a.EndTime.DateTime.FromUnshiftedDateTime() > from)
                                .Select(
                                    a =>
                                    {
                                        var activity = createActivity();
                                      
                                        activity.SourceId = $"{group.GroupId}-{a.Id}";

                                        // Location is appended in parentheses only when it is not
                                        // empty: summary Standup with location Room 2 gives
                                        // "Standup (Room 2)", and with no location just "Standup".
                                        activity.DisplayName =
                                            $"{a.Summary}{(string.IsNullOrEmpty(a.Location) ? "" : $" ({a.Location})")}";

                                        var description = a.Description;
                                        activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(description);
                                        activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(description);

                                        activity.Group = group;  

                                        if (a.IsAllDay)
                                        {
                                            activity.StartTime = from;
                                            activity.EndTime = to;
                                        }
                                        else
                                        {
                                            // Clamping keeps the activity inside the range: with a
                                            // range of 09:00 to 17:00, an event from 08:30 to
                                            // 10:00 becomes 09:00 to 10:00, and one from 16:00 to
                                            // 18:00 becomes 16:00 to 17:00.
                                            activity.StartTime = from > a.StartTime.DateTime
                                                ? from
                                                : a.StartTime.DateTime;
                                            activity.EndTime = to < a.EndTime.DateTime
                                                ? to
                                                : a.EndTime.DateTime;
                                        }
                                        activity.IsActive = false;
                                        return activity;
                                    });
                    }).ToArray();
        }
    }
}
