/*
 * Holds an Office 365 access token, its expiry, the account name and a serialized token cache. The
 * values come from a constructor, from an MSAL authentication result, or from string values stored
 * on a calendar timeline.
 */
using System;
using System.Linq;

namespace ClientPlugins.Timelines.ExchangeCalendar {
    public class Office365Credentials {

        /// <summary>
        /// Leaves SerializedTokenCacheFormat null, since only the two setter methods assign it.
        /// </summary>
        public Office365Credentials(DateTimeOffset validUntilUtc, string accessToken, string email, byte[] serializedTokenCache )
            : this()
        {
            this.ValidUntilUtc = validUntilUtc;
            this.AccessToken = accessToken;
            this.Email = email;
            this.SerializedTokenCache = serializedTokenCache;
        }

#pragma warning disable 1591
        internal DateTimeOffset ValidUntilUtc { get; private set; }

        internal string AccessToken { get; private set; }

        internal string Email { get; private set; }

        internal byte[] SerializedTokenCache { get; private set; }

        internal string SerializedTokenCacheFormat { get; private set; }

        public void SetGlobalCredentials(Microsoft.Identity.Client.AuthenticationResult authResult, byte[] serializedTokenCache,
            string serializedTokenCacheFormat) {
            // Converts the MSAL expiry to UTC so that ValidUntilUtc matches its name.
            this.ValidUntilUtc = authResult.ExpiresOn.ToUniversalTime();
            this.AccessToken = authResult.AccessToken;
            this.Email = authResult.Account.Username;
            this.SerializedTokenCache = serializedTokenCache;
            this.SerializedTokenCacheFormat = serializedTokenCacheFormat;
        }

        public void SetGlobalCredentialsFromTimelineOptions(ExchangeCalendarTimeline timeline) {
            try
            {
                this.ValidUntilUtc = DateTimeOffset.Parse(timeline.ValidUntilUtc);
            }
            catch (FormatException)
            {
                // An unparsable stored expiry becomes the earliest possible instant, so the token
                // reads as long expired.
                this.ValidUntilUtc = DateTimeOffset.MinValue;
            }
            // Email is left as it was, because the timeline values give no account name.
            this.AccessToken = timeline.AccessToken;
            // Builds the byte array by casting each stored element to a byte in turn.
            this.SerializedTokenCache = timeline.SerializedTokenCache.Select(a=>(byte)a).ToArray();
            this.SerializedTokenCacheFormat = timeline.SerializedTokenCacheFormat;
        }

        public Office365Credentials()
        {            
        }

    }
}
