using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.ManicTime.Client.Plugins;
using Oblatix.ManicTime.Client.Views.DayView;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Folders;
using Oblatix.ManicTime.Plugins.Groups;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Time;
using ManicTime.Office365Calendar;
using System.Windows;
using ClientPlugins.Timelines.Office365Calendar;
using ManicTime.Api;
using Oblatix.ManicTime.Common.Servers.Repositories;
using Activity = Oblatix.ManicTime.Plugins.Activities.Activity;


namespace ClientPlugins.Timelines.ExchangeCalendar 
{
    /// <summary>
    /// Loads Office 365 calendar items for the day view on a background work item and reports them
    /// through the completion callback.
    /// </summary>
    public class ExchangeCalendarDayViewLoader: IDayViewLoader {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly Office365Credentials _credentials;
        private readonly Office365CalendarService _office365CalenderService;
        private readonly IPE _iIpe;
        private readonly GlobalAppSettings _globalAppSettings;

        public ExchangeCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365CalendarService office365CalenderService, IPE iIpe, GlobalAppSettings globalAppSettings) {
            _timelineEntityFactory = timelineEntityFactory;
            _credentials = credentials;
            _office365CalenderService = office365CalenderService;
            _iIpe = iIpe;
            _globalAppSettings = globalAppSettings;
        }

        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime,
            DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete) {
            // The callback runs on the worker thread, not the caller's thread, and exceptions
            // thrown inside are not passed to it.
            ThreadHelper.QueueUserWorkItem(
                delegate {
                    DayStartShift dayStartShift = _globalAppSettings.DayShift;
                    // Copies the keys so the loop does not depend on the caller's dictionary
                    // staying unchanged.
                    List<Timeline> timelines = new List<Timeline>(from t in timelinesWithTimestamps.Keys
                        select t);
                    foreach (Timeline timeline in timelines) {
                        List<Activity> activities = new List<Activity>();
                        // The local times are converted to Unix timestamps, the same integer form
                        // the fetcher receives as its start and end dates.
                        foreach (MObject o in _office365CalenderService.GetObjectsBetween(_credentials,
                            _globalAppSettings.UserId.ToString(), fromLocalTime.ToUnixTimestamp(),
                            toLocalTime.ToUnixTimestamp(), _globalAppSettings.DayShift)) {
                            // Groups and activities are created against the current timeline, so
                            // each timeline gets its own entity instances.
                            var group = _timelineEntityFactory.Create<Group>(timeline);
                            group.Color = "#ffac4c";
                            var activity = _timelineEntityFactory.Create<Activity>(timeline);
                            activity.Name = o.Title;

                            if (o.Body != null)
                                activity.Tags.Add(o.BodyType.ToLower());

                            activity.StartTime = o.StartTime;
                            activity.EndTime = o.EndTime;
                            // Replaces the colour assigned above; the last assignment is the one
                            // the group keeps.
                            group.Color = "#FF0000FF";
                            activity.Groups.Add(group);
                            activities.Add(activity);
                        }

                        Activity[] loadedActivities = activities.ToArray();
                        // The callback fires once per timeline, each time with a dictionary
                        // covering all timelines mapped to the current timeline's activities; with
                        // no timelines it never fires.
                        onLoadComplete(
                            timelines.ToDictionary(
                                t => t, _ => new DayViewLoadResult(loadedActivities, new Folder[] { }, null)),
                            null);
                    }
                }
            );
        }
    }
}
