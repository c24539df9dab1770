using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// Yields calendar events as activities for a range of day numbers, newest day first and,
    /// within a day, latest end time first.
    /// </summary>
    public class OutlookCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;

        private readonly GlobalAppSettings _globalAppSettings;

        public OutlookCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior)
        {
            var settings = _globalAppSettings.GetSnapshot();

            var dayStartShift = settings.GetDayStartShift();

            // Walks from endDate down to startDate inclusive; if startDate is greater than endDate
            // nothing is yielded.
            for (var date = endDate; date >= startDate; date--)
            {
                // The cast throws InvalidCastException if the timeline is not an
                // OutlookCalendarTimeline.
                var outlookCalendarTimeline = (OutlookCalendarTimeline)timeline;

                // Each day is fetched separately, between its shifted start and end, so an event
                // is assigned to the day the shift puts it in.
                var events = OutlookCalendarImporter.GetEvents(
                    outlookCalendarTimeline.OutlookCalendars,
                    outlookCalendarTimeline.UseCategories,
                    () => _timelineEntityFactory.Create<Group>(outlookCalendarTimeline), 
                    () => _timelineEntityFactory.Create<Activity>(outlookCalendarTimeline),
                    date.AsStartDateTime(dayStartShift),
                    date.AsEndDateTime(dayStartShift),
                    dayStartShift);

                // Only events within one day are sorted; the day loop already gives
                // newest-day-first order.
                foreach (var evt in events.OrderByDescending(a => a.EndTime))
                    yield return evt;
            }
        }
    }
}
