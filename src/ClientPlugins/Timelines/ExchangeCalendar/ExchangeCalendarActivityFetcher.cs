/*
 * Yields an Exchange calendar timeline's activities over a range of day numbers, asking the
 * importer for one day at a time. Each day's bounds come from the global day-start shift. When the
 * timeline has its own access token, it is applied to the credentials object before any query.
 * Groups and activities are created through the entity factory against the given timeline.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.DayStartShifting;
using ManicTime.Api;
using ManicTime.Office365Calendar;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// Builds the timeline's activities from its calendar items, day by day over the requested
    /// range, grouped as the importer groups them.
    /// </summary>
    public class ExchangeCalendarActivityFetcher: IActivityFetcher
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly Office365Credentials _credentials;
        private readonly Office365CalendarService _office365CalenderService;
        private readonly IPE _passwordProtector;
        private readonly GlobalAppSettings _globalAppSettings;

        public ExchangeCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365CalendarService office365CalenderService, IPE passwordProtector, GlobalAppSettings globalAppSettings)   {
            _timelineEntityFactory = timelineEntityFactory;
            _credentials = credentials;
            _office365CalenderService = office365CalenderService;
            _passwordProtector = passwordProtector;
            _globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Lazy iterator: the calendar service is only queried when the caller starts enumerating,
        /// and again on every re-enumeration. Days run from startDate to endDate inclusive.
        /// </summary>
        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query,
            DefaultNodeBehavior defaultNodeBehavior) {
            // The shift is read once per enumeration, so a settings change partway through does
            // not move the bounds of later days.
            DayStartShift dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();
            // Any other timeline type makes this cast throw. Because this is an iterator, that
            // exception surfaces on the first MoveNext, not at the call.
            var exchangeCalendarTimeline = (ExchangeCalendarTimeline)timeline;
            // Without a token, this call leaves the credentials object untouched.
            if (exchangeCalendarTimeline.AccessToken != null)
                _credentials.SetGlobalCredentialsFromTimelineOptions(exchangeCalendarTimeline);
            // For example, startDate 5 and endDate 7 query days 5, 6 and 7. An endDate below
            // startDate yields nothing and makes no query.
            for (var date = startDate; date <= endDate; date++) {
                // The protector's Decrypt is passed as a delegate for the importer to call.
                foreach (var activity in ExchangeCalendarImporter.GetEvents(exchangeCalendarTimeline,
                    () => _timelineEntityFactory.Create<Group>(timeline), () => _timelineEntityFactory.Create<Activity>(timeline),
                    date.AsStartDateTime(dayStartShift), date.AsEndDateTime(dayStartShift), _office365CalenderService,
                    _passwordProtector.Decrypt, dayStartShift)) {
                    yield return activity;
                }
            }
        }
    }
}
