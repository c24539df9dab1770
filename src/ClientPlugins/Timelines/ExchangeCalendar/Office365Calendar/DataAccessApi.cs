using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using ManicTime.Office365Calendar.Models;

namespace ManicTime.Office365Calendar;

/// <summary>
/// Reads the mailbox's calendars through Microsoft Graph with the given bearer token. The base
/// address comes from the setting OFFICE365_GRAPH_URL, else Graph v1.0.
/// </summary>
public class DataAccessApi
{
    /// <summary>
    /// One client is shared by every instance and call, so connections are reused.
    /// </summary>
    private static readonly HttpClient Client = new();

    /// <summary>
    /// The variable is read on every use, so a change applies to the next request. The trailing
    /// slash is trimmed so that paths join with one slash.
    /// </summary>
    private static string BaseUrl => (Environment.GetEnvironmentVariable("OFFICE365_GRAPH_URL") ?? "https://graph.microsoft.com/v1.0").TrimEnd('/');

    public async Task<Models.Office365Calendar[]> GetCalendars(string accessToken)
    {
        var calendars = new List<Models.Office365Calendar>();
        await foreach (var calendar in GetPages<Models.Office365Calendar>(accessToken, $"{BaseUrl}/me/calendars", null))
            calendars.Add(calendar);
        return calendars.ToArray();
    }

    /// <summary>
    /// The calendar view of one calendar, page by page, with times in the mailbox's time zone.
    /// </summary>
    public async IAsyncEnumerable<Office365CalendarItem> GetCalendarItemsForCalendar(string accessToken, string calendarId, DateTime from, DateTime to,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // The time zone costs one extra request per call. Every page of the view is then asked for
        // in that zone.
        var timeZone = await GetCalendarTimeZoneSetting(accessToken).ConfigureAwait(false);
        var url = $"{BaseUrl}/me/calendars/{Uri.EscapeDataString(calendarId)}/calendarView" +
                  $"?startDateTime={Uri.EscapeDataString(from.ToUniversalTime().ToString("o"))}&endDateTime={Uri.EscapeDataString(to.ToUniversalTime().ToString("o"))}";
        await foreach (var item in GetPages<Office365CalendarItem>(accessToken, url, timeZone.TimeZone).WithCancellation(cancellationToken))
            yield return item;
    }

    public Task<Office365TimeZone> GetCalendarTimeZoneSetting(string accessToken) =>
        Get<Office365TimeZone>(accessToken, $"{BaseUrl}/me/mailboxSettings/timeZone", null);

    /// <summary>
    /// The nextLink is followed as given, with its own query, until a page has none. A null url
    /// yields nothing.
    /// </summary>
    private static async IAsyncEnumerable<T> GetPages<T>(string accessToken, string? url, string? timeZone)
    {
        while (url != null)
        {
            var page = await Get<Page<T>>(accessToken, url, timeZone).ConfigureAwait(false);
            foreach (var item in page.Value)
                yield return item;
            url = page.NextLink;
        }
    }

    private static async Task<T> Get<T>(string accessToken, string url, string? timeZone)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        if (timeZone != null)
            request.Headers.Add("Prefer", $"outlook.timezone=\"{timeZone}\"");
        using var response = await Client.SendAsync(request).ConfigureAwait(false);
        // A non-success status throws HttpRequestException, which ends the enumeration.
        response.EnsureSuccessStatusCode();
        await using var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        return (await JsonSerializer.DeserializeAsync<T>(stream).ConfigureAwait(false))!;
    }

    private class Page<T>
    {
        [JsonPropertyName("value")]
        public T[] Value { get; set; } = [];

        [JsonPropertyName("@odata.nextLink")]
        public string? NextLink { get; set; }
    }
}
