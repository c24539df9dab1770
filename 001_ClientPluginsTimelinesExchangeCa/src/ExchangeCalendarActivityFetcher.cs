using System;
using System.Windows;
using System.Collections.Generic;
using Oblatix.ManicTime.Client.Plugins;
using Oblatix.ManicTime.Plugins.Folders;
using Oblatix.ManicTime.Plugins.Groups;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.ManicTimeGrammar;
using Oblatix.ManicTime.Common.Servers.Repositories;
using Oblatix.ManicTime.Shared.Time;
using ManicTime.Api;
using ManicTime.Office365Calendar;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// Builds one timeline activity per Office 365 calendar item returned for the requested range,
    /// each in its own group.
    /// </summary>
    public class ExchangeCalendarActivityFetcher: IActivityFetcher
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly Office365Credentials _credentials;
        private readonly Office365CalendarService _office365CalenderService;
        private readonly IPE _iIpe;
        private readonly GlobalAppSettings _globalAppSettings;

        public ExchangeCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365CalendarService office365CalenderService, IPE iIpe, GlobalAppSettings globalAppSettings)   {
            _timelineEntityFactory = timelineEntityFactory;
            _credentials = credentials;
            _office365CalenderService = office365CalenderService;
            _iIpe = iIpe;
            _globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Lazy iterator: the calendar service is only queried when the caller starts enumerating,
        /// and again on every re-enumeration.
        /// </summary>
        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query,
            DefaultNodeBehavior defaultNodeBehavior) {
            DayStartShift dayStartShift = _globalAppSettings.DayShift;
            foreach (MObject o in _office365CalenderService.GetObjectsBetween(_credentials, _globalAppSettings.UserId.ToString(),
                startDate, endDate, _globalAppSettings.DayShift)) {
                // A new group is created per appointment, so appointments never share a group even
                // when titles match.
                var group = _timelineEntityFactory.Create<Group>(timeline);
                group.Color = "#ffac4c";
                var activity = _timelineEntityFactory.Create<Activity>(timeline);
                activity.Name = o.Title;

                // The body type is tagged only when a body exists; an appointment without a body
                // gets no tag.
                if (o.Body != null) {
                    activity.Tags.Add(o.BodyType.ToLower());
                }
                
                activity.StartTime = o.StartTime;
                activity.EndTime = o.EndTime;
                // This overwrites the colour set just after the group was created, so every group
                // ends up with this value.
                group.Color = "#FF0000FF";
                activity.Groups.Add(group);
                yield return activity;
            }
        }
    }
}
