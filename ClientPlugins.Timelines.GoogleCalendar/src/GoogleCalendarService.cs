/*
 * Connects to Google Calendar for a timeline and returns its calendars and events, authorizing
 * each call through a per-timeline OAuth credential cached on disk. Each public query builds a
 * fresh CalendarService from those credentials, hands it to GoogleApiService and disposes it after
 * that call. Calendar colors are fetched once and kept in CalendarColors, which event queries
 * reuse. Calendar list entries are mapped into unchecked wizard list items with a WPF brush for
 * their background color.
 */
using System;
using System.Collections.Generic;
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
        readonly FileDataStore _credStore;
        readonly string _clientSecret = "YOUR API CLIENT SECRET";
        readonly string _clientId = "YOUR API CLIENT ID";

        public IDictionary<string, ColorDefinition> CalendarColors { get; set; }

        public GoogleCalendarService(string keyPath)
        {
            // Passing true makes FileDataStore use keyPath as a full folder path, so tokens are
            // stored exactly there.
            _credStore = new FileDataStore(keyPath, true);
        }

        public async Task<UserCredential> GetCredentialsAsync(string timelineKey, CancellationToken cancellationToken)
        {
            try
            {
                var secrets = new ClientSecrets
                {
                    ClientId = _clientId,
                    ClientSecret = _clientSecret
                };

                string[] scopes = { CalendarService.Scope.CalendarReadonly };

                // The timeline key is the user key in the store, so each timeline keeps its own
                // token and a later call with the same key can reuse it instead of opening the
                // browser again.
                return await GoogleWebAuthorizationBroker.AuthorizeAsync(secrets, scopes, timelineKey, cancellationToken, _credStore).ConfigureAwait(false);
            }
            catch (ArgumentException)
            {
                // The ArgumentException is replaced, so its message and stack trace do not reach
                // the caller.
                throw new Exception(@"Error with opening browser, try to change the default browser");
            }
        }

        private async Task<CalendarService> GetCalendarServiceAsync(string timelineKey)
        {
            // With CancellationToken.None, an authorization that waits in the browser cannot be
            // cancelled from here.
            var credentials = await GetCredentialsAsync(timelineKey, CancellationToken.None);
            return new CalendarService(new BaseClientService.Initializer
            {
                HttpClientInitializer = credentials,
                ApplicationName = "MT_GoogleCalendar_Plugin"
            });
        }

        public async Task<CalendarEventGroup[]>
            GetCalendarEvents(string timelineKey, DateTime from, DateTime to, string[] calendarIds)
        {
            // Colors are loaded only while the property is null; after the first load every later
            // call reuses them.
            if (CalendarColors == null)
                await FetchCalendarColors(timelineKey);

            // The using declaration disposes the service when the method returns, after the
            // awaited query completes.
            using var service = await GetCalendarServiceAsync(timelineKey).ConfigureAwait(false);

            return await GoogleApiService.GetCalendarEventsAsync(service, from, to, calendarIds, CalendarColors).ConfigureAwait(false);
        }

        public async Task<GoogleCalendarListItem[]> GetCalendarList(string timelineKey)
        {
            using var service = await GetCalendarServiceAsync(timelineKey).ConfigureAwait(false);

            var calendarList = await GoogleApiService.GetCalendarListAsync(service);
            // Every mapped item starts with IsChecked false.
            return calendarList.Items.Select(CalendarListEntryToListItem).ToArray();
        }

        private async Task FetchCalendarColors(string timelineKey)
        {
            using var service = await GetCalendarServiceAsync(timelineKey).ConfigureAwait(false);

            CalendarColors = await GoogleApiService.GetColorsAsync(service);
        }

        private Color ParseColorId(int calendarColor)
        {
            // The int is read as packed ARGB, so 0xFF3366CC gives A=255, R=0x33, G=0x66, B=0xCC,
            // copied channel by channel into a WPF Color.
            var calendarColorRgb = System.Drawing.Color.FromArgb(calendarColor);
            return Color.FromArgb(calendarColorRgb.A, calendarColorRgb.R, calendarColorRgb.G, calendarColorRgb.B);
        }

        private GoogleCalendarListItem CalendarListEntryToListItem(CalendarListEntry calendarListEntry)
        {
            return new GoogleCalendarListItem
            {
                IsChecked = false,
                Summary = calendarListEntry.Summary,
                Id = calendarListEntry.Id,
                Description = calendarListEntry.Description,
                BackgroundColor = new SolidColorBrush(ParseColorId(ColorHelper.ToArgb(calendarListEntry.BackgroundColor))),
            };
        }
    }
}
