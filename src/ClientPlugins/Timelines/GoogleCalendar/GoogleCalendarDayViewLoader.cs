/*
 * Loads calendar events for each requested timeline on a worker and reports them through the
 * callback one timeline at a time. BeginLoad returns right after queuing the work. The queued
 * delegate walks the dictionary's keys, asks GoogleCalendarImporter for the events between the two
 * local times, and wraps them in a DayViewLoadResult with no folders. Each timeline gets its own
 * call to onLoadComplete, carrying either a result with a null exception or a null result with the
 * exception that stopped it, so one load can produce several callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClientPlugins.Timelines.GoogleCalendar;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// Loads Google Calendar events for a specific date cropped by given start and end time
    /// </summary>
    public class GoogleCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GoogleCalendarImporter _googleCalendarImporter;

        public GoogleCalendarDayViewLoader(
            ITimelineEntityFactory timelineEntityFactory,
            GoogleCalendarImporter googleCalendarImporter)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _googleCalendarImporter = googleCalendarImporter;
        }

        public void BeginLoad(
            Dictionary<Timeline, object> timelinesWithTimestamps,
            DateTime fromLocalTime,
            DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            // Work is handed to ThreadHelper.QueueUserWorkItem, so BeginLoad returns before any
            // event is fetched and onLoadComplete is invoked from inside the queued delegate.
            ThreadHelper.QueueUserWorkItem(
                delegate
                {
                    try
                    {
                        foreach (Timeline timeline in timelinesWithTimestamps.Keys)
                        {
                            try
                            {
                                // Only the dictionary's keys are used. Each timeline is cast to
                                // GoogleCalendarTimeline for its key and calendar list, and the
                                // factories passed down create groups and activities for this same
                                // timeline.
                                onLoadComplete(
                                    new[] { timeline }.ToDictionary(
                                        a => a,
                                        a =>
                                            new DayViewLoadResult(
                                                _googleCalendarImporter.GetEvents(
                                                    ((GoogleCalendarTimeline)a).TimelineKey,
                                                    () => _timelineEntityFactory.Create<Finkit.ManicTime.Plugins.Groups.Group>(timeline),
                                                    () => _timelineEntityFactory.Create<Finkit.ManicTime.Plugins.Activities.Activity>(timeline),
                                                    ((GoogleCalendarTimeline)a).CalendarsToShow,
                                                    fromLocalTime,
                                                    toLocalTime),
                                                new Folder[0],
                                                null
                                            )
                                        ),
                                    null);
                            }
                            catch (Exception e)
                            {
                                // A failure for one timeline, such as a failed cast or a service
                                // error, is reported for that timeline alone, and the loop goes on
                                // to the next.
                                onLoadComplete(new[] { timeline }.ToDictionary(a => a, a => (DayViewLoadResult)null), e);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Reached only when an exception escapes outside the per-timeline try;
                        // every key is then reported with a null result and the same exception.
                        onLoadComplete(
                            timelinesWithTimestamps.Keys.ToDictionary(a => a, a => (DayViewLoadResult)null), e);
                    }
                });
        }
    }
}
