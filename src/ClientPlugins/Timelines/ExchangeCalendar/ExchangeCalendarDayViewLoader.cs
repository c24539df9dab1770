/*
 * Loads calendar events for day-view timelines on a background work item and hands them back
 * through a callback. The constructor stores the collaborators, and each load walks the requested
 * timelines one by one. For each timeline it may refresh the shared credentials, then passes
 * entity factories, the requested range, the calendar service, a decrypt delegate and the
 * day-start shift to the importer. A failure on one timeline does not stop the timelines after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.DayStartShifting;
using ManicTime.Office365Calendar;
using System.Windows;
using ManicTime.Api;
using Activity = Finkit.ManicTime.Plugins.Activities.Activity;


namespace ClientPlugins.Timelines.ExchangeCalendar 
{
    public class ExchangeCalendarDayViewLoader: IDayViewLoader {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly Office365Credentials _credentials;
        private readonly Office365CalendarService _office365CalenderService;
        /// <summary>
        /// Only its Decrypt method is used, passed to the importer as a delegate rather than called
        /// here.
        /// </summary>
        private readonly IPE _passwordProtector;
        private readonly GlobalAppSettings _globalAppSettings;

        public ExchangeCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365CalendarService office365CalenderService, IPE passwordProtector, GlobalAppSettings globalAppSettings) {
            _timelineEntityFactory = timelineEntityFactory;
            _credentials = credentials;
            _office365CalenderService = office365CalenderService;
            _passwordProtector = passwordProtector;
            _globalAppSettings = globalAppSettings;
        }

        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime,
            DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete) {
            // The callback runs on the worker thread, not the caller's thread; a timeline that
            // fails to load is reported with a null result and the exception.
            ThreadHelper.QueueUserWorkItem(
                delegate {
                    // Read once per load, so every timeline in this batch uses the same shift even
                    // if settings change during the loop.
                    DayStartShift dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();
                    // The loop walks this list, a copy of the keys taken before any callback runs;
                    // the timestamp values are not used.
                    List<Timeline> timelines = new List<Timeline>(from t in timelinesWithTimestamps.Keys
                        select t);
                    foreach (Timeline timeline in timelines) {
                        try {
                            // A timeline of any other type throws here, and the catch below
                            // reports it for that timeline alone.
                            var exchangeCalendarTimeline = (ExchangeCalendarTimeline)timeline;
                            // With a null token the shared credentials are left unchanged.
                            if (exchangeCalendarTimeline.AccessToken != null)
                                _credentials.SetGlobalCredentialsFromTimelineOptions(exchangeCalendarTimeline);
                            // The factories are lambdas, so the importer creates each group and
                            // activity bound to this timeline when it needs one.
                            Activity[] loadedActivities = ExchangeCalendarImporter.GetEvents(exchangeCalendarTimeline,
                                () => _timelineEntityFactory.Create<Group>(timeline), () => _timelineEntityFactory.Create<Activity>(timeline),
                                fromLocalTime, toLocalTime, _office365CalenderService, _passwordProtector.Decrypt, dayStartShift);

                            // The callback fires once per timeline, each time with that timeline's
                            // activities alone; with no timelines it never fires.
                            onLoadComplete(
                                new[] { timeline }.ToDictionary(
                                    t => t, _ => new DayViewLoadResult(loadedActivities, new Folder[] { }, null)),
                                null);
                        }
                        catch (Exception ex) {
                            onLoadComplete(new[] { timeline }.ToDictionary(t => t, _ => (DayViewLoadResult)null), ex);
                        }
                    }
                }
            );
        }
    }
}
