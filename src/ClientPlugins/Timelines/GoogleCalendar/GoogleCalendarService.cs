/*
 * Reads a user's Google calendars and their events, read-only, through the Google Calendar API.
 * Each public call builds a new CalendarService authorized with OAuth credentials that a file
 * store caches under the timeline key, so each timeline keeps its own tokens. Event fetches first
 * load the account's colour definitions into CalendarColors when it is still null, and later calls
 * on the same instance reuse them. Calendar list entries become unchecked list items with a brush
 * made from each entry's background colour.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using ManicTime.GoogleCalendar;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarService
    {
        public IDictionary<string, ColorDefinition> CalendarColors { get; set; }

        private readonly FileDataStore _dataStore;

        private readonly string ClientSecret = "CLIENT_SECRET_GOES_HERE";
        private readonly string ClientId = "CLIENT_ID_GOES_HERE";

        public GoogleCalendarService(string keyPath)
        {
            // Passing true makes the store use keyPath as a full folder path rather than one
            // relative to the user's application data folder.
            _dataStore = new FileDataStore(keyPath, true);
        }

        public async Task<UserCredential> GetCredentialsAsync(string timelineKey, CancellationToken cancellationToken)
        {
            try
            {
                var secrets = new ClientSecrets
                {
                    ClientId = ClientId,
                    ClientSecret = ClientSecret
                };

                // The broker looks for a token stored under timelineKey and refreshes or reuses
                // it. Only when none is found does it start an interactive authorization, which
                // asks only for the read-only calendar scope.
                return await GoogleWebAuthorizationBroker.AuthorizeAsync(
                    secrets,
                    new[] { CalendarService.Scope.CalendarReadonly },
                    timelineKey,
                    cancellationToken,
                    _dataStore,
                    null).ConfigureAwait(false);
            }
            catch (ArgumentException)
            {
                throw new Exception("Please, create the ClientSecrets.cs file.");
            }
        }

        public async Task<CalendarEventGroup[]> GetCalendarEvents(string timelineKey, DateTime from, DateTime to, string[] calendarIds)
        {
            // The colours are not stored per key, so colours loaded with one timeline key are
            // reused for every other key on this instance.
            if (CalendarColors == null)
            {
                await GetCalendarColors(timelineKey);
            }

            // The service is disposed only after the awaited fetch completes.
            using var service = await GetCalendarService(timelineKey).ConfigureAwait(false);
            return await GoogleApiService.GetCalendarEventsAsync(service, from, to, calendarIds, CalendarColors).ConfigureAwait(false);
        }

        private async Task GetCalendarColors(string timelineKey)
        {
            using var service = await GetCalendarService(timelineKey).ConfigureAwait(false);
            CalendarColors = await GoogleApiService.GetColorsAsync(service);
        }

        public async Task<GoogleCalendarListItem[]> GetCalendarList(string timelineKey)
        {
            using var service = await GetCalendarService(timelineKey).ConfigureAwait(false);
            var items = await GoogleApiService.GetCalendarListAsync(service);
            return items.Items.Select(Transform).ToArray();
        }

        private async Task<CalendarService> GetCalendarService(string timelineKey)
        {
            // CancellationToken.None means callers of this method cannot cancel a pending
            // interactive authorization.
            var credentials = await GetCredentialsAsync(timelineKey, CancellationToken.None);
            return new CalendarService(new BaseClientService.Initializer
            {
                HttpClientInitializer = credentials,
                ApplicationName = "ManicTime.GoogleCalendar.Plugin"
            });
        }

        private System.Windows.Media.Color ToMediaColor(int intColor)
        {
            // The int is split into its four bytes, for example 0xFF336699 gives A=255, R=0x33,
            // G=0x66, B=0x99, which are copied into a WPF colour.
            var color = System.Drawing.Color.FromArgb(intColor);
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        private GoogleCalendarListItem Transform(CalendarListEntry arg)
        {
            return new GoogleCalendarListItem()
            {
                IsChecked = false,
                Summary = arg.Summary,
                Id = arg.Id,
                Description = arg.Description,
                BackgroundColor = new SolidColorBrush(ToMediaColor(ColorHelper.ToArgb(arg.BackgroundColor)))
            };
        }
    }
}
