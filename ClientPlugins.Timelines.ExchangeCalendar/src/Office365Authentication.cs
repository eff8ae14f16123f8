/*
 * Obtains Microsoft Graph access tokens through MSAL and hands each result, together with the
 * serialized token cache, to the shared Office365Credentials. RefreshTokenSilentlyAsync first
 * loads the stored cache into _tokenCache. It then either signs in interactively, or builds a
 * client whose before-access hook deserializes that cache so MSAL can find a saved account and
 * renew silently. After-access hooks reserialize the cache into _tokenCache whenever MSAL changes
 * it. The bytes passed to SetGlobalCredentials therefore hold the latest tokens, and _tokenCache
 * is the only state shared between the hooks and the two flows.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.Logging;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365Authentication
    {
        private readonly Office365Credentials _globalCredentials;
        private byte[] _tokenCache;
        private const string TokenCacheFormat = "MsalV3";

        public Office365Authentication(Office365Credentials globalCredentials)
        {
            _globalCredentials = globalCredentials;
        }

        public async Task AuthenticateAsync()
        {
            var app = PublicClientApplicationBuilder
                .Create(AuthenticationConstants.ClientId)
                .WithAuthority(AadAuthorityAudience.AzureAdAndPersonalMicrosoftAccount)
                .WithRedirectUri(AuthenticationConstants.ReplyUri)
                .Build();

            // The hook is registered before the interactive call so the new tokens are written
            // into _tokenCache before it is passed on below.
            app.UserTokenCache.SetAfterAccess(AfterAccessNotification);
            var result = await app.AcquireTokenInteractive(AuthenticationConstants.GraphScopes)
                .ExecuteAsync();
            _globalCredentials.SetGlobalCredentials(result, _tokenCache, TokenCacheFormat);
        }

        public async Task RefreshTokenSilentlyAsync(bool shouldAuthenticate)
        {
            // This must run first, because both paths hand _tokenCache to SetGlobalCredentials and
            // the silent path deserializes it.
            _tokenCache = _globalCredentials.SerializedTokenCache;

            if (shouldAuthenticate)
            {
                await AuthenticateAsync().ConfigureAwait(false);
                return;
            }
            var app = PublicClientApplicationBuilder
                .Create(AuthenticationConstants.ClientId)
                .WithRedirectUri(AuthenticationConstants.ReplyUri)
                .Build();
            try
            {
                app.UserTokenCache.SetBeforeAccess(BeforeAccessNotification);
                var accounts = await app.GetAccountsAsync().ConfigureAwait(false);


                app.UserTokenCache.SetAfterAccess(AfterAccessNotification);
                // FirstOrDefault yields null when the cache held no account. MSAL then throws
                // MsalUiRequiredException, and the catch below falls back to interactive sign-in.
                var result = await app
                    .AcquireTokenSilent(AuthenticationConstants.GraphScopes, accounts.FirstOrDefault())
                    .ExecuteAsync();
                _globalCredentials.SetGlobalCredentials(result, _tokenCache, TokenCacheFormat);
            }
            catch (MsalUiRequiredException)
            {
                await AuthenticateAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Any other failure is only logged, so the credentials stay as they were and the
                // caller sees no exception.
                ApplicationLog.WriteError(ex);
            }
        }

        void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            if (_tokenCache != null)
            {
                try
                {
                    // New format
                    args.TokenCache.DeserializeMsalV3(_tokenCache);
                }
                catch (Exception ex)
                {
                    // Old format, needed to maintain the backwards compatibility
                    ApplicationLog.WriteError(ex);
                    try
                    {
                        // This is the fallback for caches written in the older ADAL layout. If it
                        // also fails, the cache stays empty and silent renewal has no account to
                        // use.
                        args.TokenCache.DeserializeAdalV3(_tokenCache);
                    }
                    catch (Exception exception)
                    {
                        ApplicationLog.WriteError(exception);
                    }
                }
            }
        }

        void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            // Reserialization is skipped when MSAL only read the cache, so _tokenCache keeps the
            // bytes it was loaded with.
            if (args.HasStateChanged)
            {
                _tokenCache = args.TokenCache.SerializeMsalV3();
            }
        }
    }
}
