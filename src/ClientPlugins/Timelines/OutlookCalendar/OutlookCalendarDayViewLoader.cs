using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;

        private readonly GlobalAppSettings _globalAppSettings;

        public OutlookCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Runs on a worker thread and calls onLoadComplete once per timeline, each time with a
        /// one-entry dictionary.
        /// </summary>
        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            ThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        // Per-timeline catch keeps one failing timeline from stopping the others;
                        // that timeline is reported with a null result and the exception.
                        try
                        {
                            var outlookCalendarTimeline = (OutlookCalendarTimeline)timeline;

                            // GetEvents runs inside the ToDictionary value selector, so an import
                            // failure lands in the catch below.
                            onLoadComplete(new[] { timeline }.ToDictionary(a => a, a =>
                            {
                                var events = OutlookCalendarImporter.GetEvents(
                                outlookCalendarTimeline.OutlookCalendars,
                                outlookCalendarTimeline.UseCategories,
                                    () => _timelineEntityFactory.Create<Group>(outlookCalendarTimeline), 
                                    () => _timelineEntityFactory.Create<Activity>(outlookCalendarTimeline),
                                    fromLocalTime, 
                                    toLocalTime,
                                    _globalAppSettings.GetSnapshot().GetDayStartShift());

                                // Day view results carry events only; the second collection is
                                // empty and the third value null.
                                return new DayViewLoadResult(events, [], null);
                            }), null);
                        }
                        catch (Exception ex)
                        {
                            ApplicationLog.WriteError(ex);

                            onLoadComplete(new[] { timeline }.ToDictionary(a => a, _ => (DayViewLoadResult)null), ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ApplicationLog.WriteError(ex);

                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, _ => (DayViewLoadResult)null), ex);
                }
            });
        }
    }
}
