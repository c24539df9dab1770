using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;

namespace ManicTime.GoogleCalendar
{
    /// <summary>
    /// The calendar API calls that the plugin makes, each through an authorized CalendarService.
    /// </summary>
    public static class GoogleApiService
    {
        /// <summary>
        /// One group per asked calendar, titled and coloured after its calendar list entry, with
        /// the calendar's single events between from and to.
        /// </summary>
        public static async Task<CalendarEventGroup[]> GetCalendarEventsAsync(CalendarService service, DateTime from, DateTime to,
            string[] calendarIds, IDictionary<string, ColorDefinition> colors)
        {
            // Groups follow the calendar list's order, not calendarIds'. An id missing from the
            // list yields no group, and a repeated id yields only one.
            var calendars = await GetCalendarListAsync(service).ConfigureAwait(false);
            var groups = new List<CalendarEventGroup>();
            foreach (var calendar in calendars.Items.Where(c => calendarIds.Contains(c.Id)))
            {
                var events = new List<CalendarEvent>();
                string? pageToken = null;
                // The first request goes without a token; paging stops when Google returns no
                // NextPageToken.
                do
                {
                    var request = service.Events.List(calendar.Id);
                    request.TimeMinDateTimeOffset = from;
                    request.TimeMaxDateTimeOffset = to;
                    // Recurring events are expanded into their single instances.
                    request.SingleEvents = true;
                    request.PageToken = pageToken;
                    var page = await request.ExecuteAsync().ConfigureAwait(false);
                    // An empty page can have null Items.
                    events.AddRange((page.Items ?? []).Select(ToCalendarEvent));
                    pageToken = page.NextPageToken;
                } while (pageToken != null);

                // A colour id known to the palette wins; otherwise the entry's own background
                // colour is used.
                var color = calendar.ColorId != null && colors.TryGetValue(calendar.ColorId, out var definition)
                    ? definition.Background
                    : calendar.BackgroundColor;
                groups.Add(new CalendarEventGroup
                {
                    Id = calendar.Id,
                    Title = calendar.Summary,
                    Color = ColorHelper.ToRgb(color),
                    CalendarEvents = events.ToArray()
                });
            }

            return groups.ToArray();
        }

        /// <summary>
        /// Only the calendar palette is returned, keyed by colour id.
        /// </summary>
        public static async Task<IDictionary<string, ColorDefinition>> GetColorsAsync(CalendarService service) =>
            (await service.Colors.Get().ExecuteAsync().ConfigureAwait(false)).Calendar;

        public static Task<CalendarList> GetCalendarListAsync(CalendarService service) => service.CalendarList.List().ExecuteAsync();

        /// <summary>
        /// An all-day event has dates only; it is given the midnights of its first and following
        /// day.
        /// </summary>
        private static CalendarEvent ToCalendarEvent(Event e) => new()
        {
            Id = e.Id,
            Summary = e.Summary,
            Location = e.Location,
            Description = e.Description,
            IsAllDay = e.Start.Date != null,
            StartTime = e.Start.DateTimeDateTimeOffset ?? DateTimeOffset.Parse(e.Start.Date),
            EndTime = e.End.DateTimeDateTimeOffset ?? DateTimeOffset.Parse(e.End.Date)
        };
    }

    public class CalendarEventGroup
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public int Color { get; set; }

        public CalendarEvent[] CalendarEvents { get; set; }
    }

    public class CalendarEvent
    {
        public string Id { get; set; }

        public string Summary { get; set; }

        public string Location { get; set; }

        public string Description { get; set; }

        public bool IsAllDay { get; set; }

        public DateTimeOffset StartTime { get; set; }

        public DateTimeOffset EndTime { get; set; }
    }
}
