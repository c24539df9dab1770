/*
 * Reads Office 365 calendars, their items and the mailbox time zone setting through DataAccessApi,
 * authorizing before each request. Each public data method runs TryToAuthorizeAsync first and then
 * passes the access token from the shared Office365Credentials to the API. When a timeline is
 * supplied and the credentials were near expiry, the credentials are copied onto that timeline and
 * it is saved through the messaging client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Main.Logic;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using ManicTime.Office365Calendar;
using ManicTime.Office365Calendar.Models;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class Office365CalendarService
{
    private readonly Office365Authentication authentication;
    private readonly Office365Credentials office365Credentials;
    private readonly TimelinesMessageClient timelinesMessageClient;
    private readonly ManicTime.Office365Calendar.DataAccessApi dataAccessApi;

    public Office365CalendarService(
        Office365Credentials globCredentials,
        Office365Authentication authentication,
        TimelinesMessageClient timelinesMessageClient,
        ManicTime.Office365Calendar.DataAccessApi dataAccessApi
        )
    {
        office365Credentials = globCredentials;
        this.authentication = authentication;
        this.timelinesMessageClient = timelinesMessageClient;
        this.dataAccessApi = dataAccessApi;
    }
    
    private async Task TryToAuthorizeAsync(ExchangeCalendarTimeline? timeline, CancellationToken cancellationToken = default)
    {
        // Credentials that are still valid but expire within ten minutes are renewed too. For
        // example, if ValidUntilUtc is 12:05 and it is now 12:00, then 12:05 < 12:10, so renewal
        // runs.
        if (office365Credentials.ValidUntilUtc < DateTime.UtcNow.Add(TimeSpan.FromMinutes(10)))
        {
            if (office365Credentials.SerializedTokenCache is null) // force authenticate if we don't have tokencache
                await authentication.AuthenticateAsync(cancellationToken).ConfigureAwait(false);
            else // else try to refresh
            {
                await authentication.RefreshTokenSilentlyAsync(false, cancellationToken).ConfigureAwait(false);
            }

            // Without a timeline, nothing is persisted here.
            if (timeline is not null)
            {
                SaveCredentialsToTimeline(timeline);
            }
        }
    }

    public async IAsyncEnumerable<CalendarWithItems> GetSelectedCalendarsWithItems(DateTime from, DateTime to, ExchangeCalendarTimeline? timeline = null)
    {
        await TryToAuthorizeAsync(timeline).ConfigureAwait(false);
        var calendars = await dataAccessApi.GetCalendars(office365Credentials.AccessToken).ConfigureAwait(false);

        var selectedCalendarIds = timeline?.SelectedCalendars;

        // If the timeline lists selected calendar ids, only calendars with those ids are kept. A
        // null timeline or an empty selection falls back to calendars flagged IsDefault, which may
        // match none.
        var filteredCalendars = !EnumerableHelper.IsNullOrEmpty(selectedCalendarIds)
            ? calendars.Where(x => selectedCalendarIds.Contains(x.Id)).ToList()
            : calendars.Where(x => x.IsDefault).ToList();

        // Calendars are read one at a time. Each is yielded only after all its items in the
        // from–to range have been collected, so a consumer can process the first calendar before
        // later ones are fetched.
        foreach (var calendar in filteredCalendars)
        {
            var items = await dataAccessApi.GetCalendarItemsForCalendar(office365Credentials.AccessToken, calendar.Id, from, to).ToArrayAsync();
            yield return new CalendarWithItems(calendar, items);
        }
    }

    public async Task<Office365Calendar[]> GetCalendars(ExchangeCalendarTimeline? timeline = null)
    {
        await TryToAuthorizeAsync(timeline).ConfigureAwait(false);
        return await dataAccessApi.GetCalendars(office365Credentials.AccessToken).ConfigureAwait(false);
    }

    public async Task<Office365CalendarViewModelItem[]> GetCalendarViewModelItems()
    {
        // Passing null means no credentials are saved to any timeline. Every calendar is returned
        // with IsChecked false.
        var allCalendars = await GetCalendars(null).ConfigureAwait(false);

        // A calendar with a null or empty color gets the default calendar color instead of a
        // parsed one.
        return allCalendars.Select(x => new Office365CalendarViewModelItem()
        {
            Id = x.Id,
            Name = x.Name,
            IsChecked = false,
            CalendarColor = ClientColorHelper.FromArgb(string.IsNullOrEmpty(x.Color) ? Office365DefaultCalendarColor.Get() : ColorHelper.ToArgb(x.Color))
        }).ToArray();
    }

    public async Task<Office365TimeZone> GetTimezoneSetting(ExchangeCalendarTimeline? timeline = null)
    {
        await TryToAuthorizeAsync(timeline).ConfigureAwait(false);
        return await dataAccessApi.GetCalendarTimeZoneSetting(office365Credentials.AccessToken).ConfigureAwait(false);
    }

    private void SaveCredentialsToTimeline(ExchangeCalendarTimeline timeline)
    {
        timeline.AccessToken = office365Credentials.AccessToken;
        timeline.ValidUntilUtc = office365Credentials.ValidUntilUtc.FormatIso8601();
        // The token cache is stored on the timeline as an int array, one int per element of the
        // cache.
        timeline.SerializedTokenCache = office365Credentials.SerializedTokenCache.Select(x => (int)x).ToArray();
        timeline.SerializedTokenCacheFormat = office365Credentials.SerializedTokenCacheFormat;
        // The save blocks through .Result until it finishes, and the timeline takes the timestamp
        // from the save's result.
        timeline.Timestamp = timelinesMessageClient.SaveTimeline(timeline, CancellationToken.None).Result.Timestamp;
    }
}
