/*
 * Fetches Office 365 calendar items and the calendar's time zone setting through a data access
 * API, after first making sure a usable access token exists. Both public methods run a token check
 * before calling the API. The check can seed the shared credentials from a timeline, renews the
 * token when it is close to expiry, and writes the resulting credentials back to that timeline.
 * The access token passed to the API is read from the shared credentials only after the check has
 * finished.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using ManicTime.Office365Calendar;
using Microsoft.Extensions.DependencyInjection;
using ManicTime.Office365Calendar.Models;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365CalendarService
    {
        private readonly Office365Authentication _authentication;
        private readonly Office365Credentials _globCredentials;
        private readonly TimelinesMessageClient _timelinesMessageClient;
        private readonly DataAccessApi _dataAccessApi;

        public Office365CalendarService(Office365Credentials globCredentials, Office365Authentication authentication, TimelinesMessageClient timelinesMessageClient, DataAccessApi dataAccessApi)
        {
            _globCredentials = globCredentials;
            _authentication = authentication;
            _timelinesMessageClient = timelinesMessageClient;
            _dataAccessApi = dataAccessApi;
        }

        public async Task<CalendarItem[]> GetCalendarItems(DateTime from, DateTime to,
            ExchangeCalendarTimeline? timeline = null)
        {
            await CheckToken(timeline).ConfigureAwait(false);
            return await _dataAccessApi.GetCalendarItems(_globCredentials.AccessToken, from, to).ConfigureAwait(false);
        }

        public async Task<Office365TimeZone> GetTimezoneSetting(ExchangeCalendarTimeline? timeline = null)
        {
            await CheckToken(timeline).ConfigureAwait(false);
            return await _dataAccessApi.GetCalendarTimeZoneSetting(_globCredentials.AccessToken).ConfigureAwait(false);
        }

        private async Task CheckToken(ExchangeCalendarTimeline? timeline)
        {
            // After a restart the shared credentials are empty; the timeline's stored token is
            // taken before its expiry is checked.
            if (_globCredentials.AccessToken == null && timeline != null)
                _globCredentials.SetGlobalCredentialsFromTimelineOptions(timeline);

            // A token expiring within the next five minutes is renewed early: checked at 10:00, a
            // token valid until 10:03 is renewed. Without a serialized token cache a full
            // authentication runs; otherwise a silent refresh is attempted.
            if (_globCredentials.ValidUntilUtc < DateTime.UtcNow.Add(TimeSpan.FromMinutes(5)))
            {
                if (_globCredentials.SerializedTokenCache == null)
                    await _authentication.AuthenticateAsync().ConfigureAwait(false);
                else
                    await _authentication.RefreshTokenSilentlyAsync(false).ConfigureAwait(false);
            }

            // The timeline is saved on every call that passes one, even when no renewal happened.
            if (timeline != null) // if linked to timeline
                SaveCredentialsToTimeline(timeline);
        }

        private void SaveCredentialsToTimeline(ExchangeCalendarTimeline timeline)
        {
            timeline.AccessToken = _globCredentials.AccessToken;
            timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(_globCredentials.ValidUntilUtc);
            // Each element of the token cache is cast to int before it is stored on the timeline.
            timeline.SerializedTokenCache = _globCredentials.SerializedTokenCache.Select(a => (int) a).ToArray();
            timeline.SerializedTokenCacheFormat = _globCredentials.SerializedTokenCacheFormat;

            // Blocks until the save completes, then copies the returned timestamp so later saves
            // of this object carry the current one.
            var timelineDto = _timelinesMessageClient.SaveTimeline(timeline, CancellationToken.None).Result; // to mantain timestamp
            timeline.Timestamp = timelineDto.Timestamp;
        }
    }
}
