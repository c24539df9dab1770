/*
 * Obtains access tokens through MSAL for the configured scopes, either by interactive sign-in or
 * silently from a saved token cache, and stores each result in the shared Office365Credentials.
 * The cache travels as bytes in _tokenCacheBytes. The silent path loads those bytes into MSAL
 * before access, and any cache change is serialized back into the field. The field is then handed
 * to the credentials with the token.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.Logging;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365Authentication
    {
        private readonly Office365Credentials _globalCredentials;

        /// <summary>
        /// Holds the serialized cache between the MSAL callbacks and SetGlobalCredentials. It is
        /// null until it is loaded from the credentials or written by OnTokenCacheHasChanged.
        /// </summary>
        private byte[] _tokenCacheBytes;

        private const string TokenCacheName = "MsalV3";

        public Office365Authentication(Office365Credentials globalCredentials)
        {
            _globalCredentials = globalCredentials;
        }

        public async Task AuthenticateAsync(CancellationToken cancellationToken)
        {
            // No before-access hook is set here, so the interactive sign-in starts from an empty
            // in-memory cache.
            var application =
                PublicClientApplicationBuilder
                    .Create(AuthenticationConstants.ClientId)
                    .WithAuthority(AadAuthorityAudience.AzureAdMultipleOrgs, false)
                    .WithRedirectUri(AuthenticationConstants.ReplyUri)
                    .Build();

            // This is registered before the token request, so the cache written by the sign-in
            // reaches _tokenCacheBytes before SetGlobalCredentials reads it.
            application.UserTokenCache.SetAfterAccess(OnTokenCacheHasChanged);

            var authenticationResult = await application
                .AcquireTokenInteractive(AuthenticationConstants.GraphScopes)
                .ExecuteAsync(cancellationToken);

            // If the cache did not change, this passes whatever _tokenCacheBytes already held,
            // such as bytes loaded by RefreshTokenSilentlyAsync.
            _globalCredentials.SetGlobalCredentials(authenticationResult, _tokenCacheBytes, TokenCacheName);
        }

        public async Task RefreshTokenSilentlyAsync(bool shouldAuthenticate, CancellationToken cancellationToken)
        {
            // Seeds the field from the stored credentials so the before-access hook has data to
            // load.
            _tokenCacheBytes = _globalCredentials.SerializedTokenCache;

            try
            {
                if (shouldAuthenticate)
                {
                    await AuthenticateAsync(cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    var application =
                        PublicClientApplicationBuilder
                            .Create(AuthenticationConstants.ClientId)
                            .WithRedirectUri(AuthenticationConstants.ReplyUri)
                            .Build();

                    // Loads the saved bytes into the new, empty cache, so GetAccountsAsync can
                    // find the previously signed-in account.
                    application.UserTokenCache.SetBeforeAccess(OnTokenCacheNeedsUpdate);

                    var accounts = await application.GetAccountsAsync().ConfigureAwait(false);

                    application.UserTokenCache.SetAfterAccess(OnTokenCacheHasChanged);

                    // This uses the first cached account. When there is none, FirstOrDefault gives
                    // null.
                    var authenticationResult = await application
                        .AcquireTokenSilent(AuthenticationConstants.GraphScopes, accounts.FirstOrDefault())
                        .ExecuteAsync(cancellationToken);

                    _globalCredentials.SetGlobalCredentials(authenticationResult, _tokenCacheBytes, TokenCacheName);
                }
            }
            catch (Exception e)
            {
                // The interactive retry runs outside the try, so its exceptions propagate to the
                // caller. Other errors are only logged, which leaves the credentials unchanged.
                if (e is MsalUiRequiredException)
                    await AuthenticateAsync(cancellationToken).ConfigureAwait(false); // User interaction is required, prompt user
                else
                    ApplicationLog.WriteError(e);
            }
        }

        /// <summary>
        /// Tries the bytes as MSAL v3 first, then as ADAL v3. If both fail, both errors are logged
        /// and the cache stays empty.
        /// </summary>
        private void OnTokenCacheNeedsUpdate(TokenCacheNotificationArgs args)
        {
            if (_tokenCacheBytes != null)
            {
                try
                {
                    args.TokenCache.DeserializeMsalV3(_tokenCacheBytes);
                }
                catch (Exception e)
                {
                    ApplicationLog.WriteError(e);

                    try
                    {
                        args.TokenCache.DeserializeAdalV3(_tokenCacheBytes);
                    }
                    catch (Exception innerEx)
                    {
                        ApplicationLog.WriteError(innerEx);
                    }
                }
            }
        }

        /// <summary>
        /// Serializes only when MSAL reports a change, so a read-only access keeps the previous
        /// bytes.
        /// </summary>
        private void OnTokenCacheHasChanged(TokenCacheNotificationArgs args)
        {
            if (args.HasStateChanged)
            {
                _tokenCacheBytes = args.TokenCache.SerializeMsalV3();
            }
        }
    }
}
