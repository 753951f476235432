/*
 * Signs a user in to Microsoft Graph through MSAL and attaches the resulting token to outgoing
 * Graph requests. Constructing OneDriveAuth validates the configuration and rebuilds the static
 * MSAL client in ODTokenCache, so all OneDriveAuth instances share the client built most recently.
 * Authorize first tries a silent token from the encrypted cache file and falls back to an
 * interactive browser prompt. It then stores the token type, the token and its local expiry time.
 * AuthenticateRequestAsync calls Authorize only when those values are missing or expired.
 */
using CloudProviders.Translations.Errors;
using Microsoft.Identity.Client;
using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using File = System.IO.File;

namespace CloudProviders.OneDrive.Core
{
    /// <summary>
    /// Holds the MSAL public client shared by every OneDriveAuth. Initialize must run before
    /// Authorize or LogOutUser use ClientApp, which is null until then.
    /// </summary>
    internal static class ODTokenCache
    {
        public static IPublicClientApplication ClientApp { get; private set; }
        public static OneDriveProviderConfig Config { get; private set; }

        public static void Initialize(IMAMPCloudProviderConfig config)
        {
            if (config == null) throw new ArgumentNullException("The OneDrive configuration cannot be null.");

            if (!(config is OneDriveProviderConfig)) throw new Exception("Invalid Configuration. OneDrive does only accept a OneDriveProviderConfig.");

            Config = (OneDriveProviderConfig)config;

            // The tenant is appended to the Microsoft login host to form the authority, for
            // example tenant 'consumers'. The true argument asks MSAL to validate that authority.
            var builder = PublicClientApplicationBuilder.Create(Config.AuthConfig.AppID)
                .WithAuthority("https://login.microsoftonline.com/" + Config.AuthConfig.Tenant, true)
                .WithRedirectUri(Config.AuthConfig.RedirectUrl);

            ClientApp = builder.Build();
            // Hooks the user token cache to the encrypted file in TokenCacheHelper, so accounts
            // and tokens from earlier runs are visible to GetAccountsAsync and silent acquisition.
            TokenCacheHelper.EnableSerialization(ClientApp.UserTokenCache);

        }
    }

    public class OneDriveAuth : IAuthenticationProvider
    {
        public OneDriveProviderConfig Config { get; private set; }
        /// <summary>
        /// TokenType, AccessToken and Expiration_Time are copied from the last AuthenticationResult
        /// by UpdateValues. IsValidToken treats any of them being null as having no token.
        /// </summary>
        public string TokenType { get; private set; } = null;
        public string AccessToken { get; private set; } = null;

        public DateTime? Expiration_Time { get; private set; } = null;

        public OneDriveAuth(IMAMPCloudProviderConfig Config)
        {
            // A null Config also fails this type test, so it raises this general Exception rather
            // than ArgumentNullException.
            if (!(Config is OneDriveProviderConfig)) throw new Exception("This type of configuration is not valid for OneDrive. Please make sure you have provided a OneDriveProviderConfig object.");

            OneDriveProviderConfig Con = (OneDriveProviderConfig)Config;
            if (Con.AuthConfig == null) throw new ArgumentNullException("Configuration for OneDrive Auth cannot be null.");
            if (String.IsNullOrEmpty(Con.AuthConfig.AppID)) throw new ArgumentNullException("The AppID has to be defined to use the OneDrive Provider. You can find it in the Azure Dashboard.");
            if (String.IsNullOrEmpty(Con.AuthConfig.RedirectUrl)) throw new ArgumentNullException("The RedirectUrl has to be defined to use the OneDrive Provider.");
            if (Con.AuthConfig.Scopes == null || Con.AuthConfig.Scopes.Length == 0) throw new ArgumentNullException("The Scopes for OneDrive cannot be null. Also, atleast 1 Scope has to be defined.");
            if (String.IsNullOrEmpty(Con.AuthConfig.Tenant)) throw new ArgumentNullException("A valid Tenant for OneDrive has to be defined. Default: 'consumers'.");

            // Runs after validation because Initialize reads AppID, Tenant and RedirectUrl. Every
            // construction replaces the shared client.
            ODTokenCache.Initialize(Con);

            this.Config = Con;
        }

        private void UpdateValues(AuthenticationResult result)
        {
            TokenType = result.TokenType;
            AccessToken = result.AccessToken;
            // ExpiresOn is a DateTimeOffset; converting it to local time and dropping the offset
            // lets IsValidToken compare it directly with DateTime.Now.
            Expiration_Time = result.ExpiresOn.ToLocalTime().DateTime;
        }

        public bool IsValidToken()
        {
            if (AccessToken == null || Expiration_Time == null || TokenType == null) return false;

            DateTime now = DateTime.Now;
            // Example: with an expiry of 10:00, a time of 10:00:01 gives false, while exactly
            // 10:00 still counts as valid.
            if (now > Expiration_Time) return false; // Token expired when now time is bigger than the time the token expired

            return true; // Nothing failed, access token must be valid.
        }

        /// <summary>
        /// Runs the interactive MSAL sign-in and returns its result, or null when it fails with
        /// anything other than a cancellation. A local listener on port 4442 is started first. If
        /// MSAL throws FormatException, the next request to that address is read, and an
        /// access_denied in it becomes a CloudCancelException.
        /// </summary>
        private async Task<AuthenticationResult> PromptUser(IAccount account)
        {
            AuthenticationResult result = null; 
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(@"http://127.0.0.1:4442/");
                listener.TimeoutManager.HeaderWait = TimeSpan.FromMinutes(3); // Wait for 3 minutes
                listener.TimeoutManager.IdleConnection = TimeSpan.FromMinutes(3); // Idle for 3 minutes is okay.
                listener.Start();

                // CloudCancelException is rethrown past the catch-all below. Any other sign-in
                // exception is written to debug output and leaves result null. Exceptions raised
                // inside the FormatException handler are not caught by the sibling clauses and
                // reach the caller.
                try
                {
                    // Request a new Bearer token for OneDrive
                    var btbuilder = ODTokenCache.ClientApp.AcquireTokenInteractive(Config.AuthConfig.Scopes)
                        .WithAccount(account)
                        .WithTenantId(Config.AuthConfig.Tenant)
                        .WithPrompt(Prompt.SelectAccount);

                    // Custom Messages
                    if (!string.IsNullOrWhiteSpace(Config.AuthConfig.SuccessHtmlPath) || !string.IsNullOrWhiteSpace(Config.AuthConfig.FailureHtmlPath))
                    {
                        // A page is set only when its file exists and can be read. A read failure
                        // is ignored, and MSAL keeps its default page for that outcome.
                        var swvOptions = new SystemWebViewOptions();
                        if (File.Exists(Config.AuthConfig.SuccessHtmlPath))
                        {
                            try
                            {
                                swvOptions.HtmlMessageSuccess = await File.ReadAllTextAsync(Config.AuthConfig.SuccessHtmlPath);
                                  
                            }
                            catch { }
                        }
                        if (File.Exists(Config.AuthConfig.FailureHtmlPath))
                        {
                            try { swvOptions.HtmlMessageError = await File.ReadAllTextAsync(Config.AuthConfig.FailureHtmlPath); }
                            catch { }
                        }
                        btbuilder.WithSystemWebViewOptions(swvOptions);
                    }


                    result = await btbuilder.ExecuteAsync();
                }
                catch (FormatException)
                {
                    // Listen for deny
                    try
                    {
                        // Waits for the next request on the listener; this await has no timeout of
                        // its own.
                        HttpListenerContext context = await listener.GetContextAsync();
                        if (context != null)
                        {
                            bool denied = false;
                            // Re-reads the same request URL until it contains access_denied or
                            // three seconds pass. A request without it leaves denied false, so the
                            // method returns null.
                            DateTime timeout = DateTime.Now + TimeSpan.FromSeconds(3);
                            while (true)
                            {
                                // Wait for deny.
                                if (context.Request.Url.OriginalString.Contains("access_denied"))
                                {
                                    denied = true; break;
                                }
                                if (DateTime.Now > timeout) break;
                            }

                            if (denied)
                            {
                                // The response body is the failure page file when it exists,
                                // otherwise a built-in message, sent with a UTF-8 HTML content
                                // type.
                                context.Response.AddHeader("Content-Type", "text/html; charset=UTF-8");
                                if (File.Exists(Config.AuthConfig.FailureHtmlPath))
                                {
                                    using (FileStream stream = File.OpenRead(Config.AuthConfig.FailureHtmlPath))
                                    {
                                        stream.CopyTo(context.Response.OutputStream);
                                    }
                                }
                                else
                                {
                                    string html = "<html><h1>You have decided not to use OneDrive, you may close this window now.</h1></html>";
                                    using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(html)))
                                    {
                                        stream.CopyTo(context.Response.OutputStream);
                                    }
                                }

                                // Closing the output stream sends the page to the browser before
                                // the cancellation is raised.
                                context.Response.OutputStream.Close();
                                throw new CloudCancelException(Errors.Error_Cancel);
                            }
                        }
                    }
                    catch (CloudCancelException) { throw; }
                }
                catch (CloudCancelException) { throw; }
                catch (Exception e) { Debug.WriteLine(e); }
            }

            return result;
        }

        public async Task<AuthenticationResult> Authorize(LoginMode mode = LoginMode.FirstOfAny)
        {
            AuthenticationResult result = null;

            // NewLogin uses no account, and OSAccount uses MSAL's operating-system account. Any
            // other mode uses the first cached account, or null when the cache is empty.
            IAccount account = mode switch
            {
                LoginMode.NewLogin => null,
                LoginMode.OSAccount => PublicClientApplication.OperatingSystemAccount,
                _ => (await ODTokenCache.ClientApp.GetAccountsAsync()).FirstOrDefault(),
            };
            
            try
            {
                // Silent acquisition serves a cached or refreshed token for the chosen account;
                // with a null account MSAL throws, so control goes to the prompt.
                result = await ODTokenCache.ClientApp.AcquireTokenSilent(Config.AuthConfig.Scopes, account).ExecuteAsync();
                Debug.WriteLine("Acquired Token silently.");
            }
            catch(Exception e)
            {
                Debug.WriteLine(e);
                // Any silent failure deletes the token cache file before prompting.
                TokenCacheHelper.Clear();
                result = await PromptUser(account);
            }

            try
            {
                // A null result here means the prompt ended with a logged, non-cancel error.
                if (result == null)
                    throw new CloudAuthException("Failed to Authenticate User. Result[1] was null.");

                UpdateValues(result);

                // A token whose expiry has already passed in local time triggers one more
                // interactive prompt; a second null result also throws CloudAuthException.
                if (!IsValidToken())
                {
                    result = await PromptUser(account);
                    if (result == null)
                        throw new CloudAuthException("Failed to Authenticate User. Result[2] was null.");
                    UpdateValues(result);
                }
            }
            catch { throw; }

            // NULL CHECK THE RESULT!!!
            if (result == null)
                throw new CloudAuthException("Failed to Authenticate User. Result[3] was null.");

            return result;
        }

        public async Task LogOutUser()
        {
            // Only the first cached account is removed. With no accounts nothing happens, and a
            // removal error is only written to debug output.
            IEnumerable<IAccount> accounts = await ODTokenCache.ClientApp.GetAccountsAsync();
            if (accounts.Any())
            {
                try
                {
                    await ODTokenCache.ClientApp.RemoveAsync(accounts.FirstOrDefault());
                }
                catch(Exception e)
                {
                    Debug.WriteLine(e);
                }
            }
        }

        /// <summary>
        /// If authorization throws, the request is disposed and the error is passed on to the
        /// caller.
        /// </summary>
        public async Task AuthenticateRequestAsync(HttpRequestMessage request)
        {
            // Authorize runs in its default FirstOfAny mode only when no unexpired token is held,
            // so most requests reuse the stored values.
            if (!IsValidToken())
            {
                try
                {
                    await Authorize();
                }
                catch 
                {
                    request.Dispose();
                    throw;
                }
            }

            Debug.WriteLine("Requesting: " + request.RequestUri.OriginalString);
            // The header scheme is the result's TokenType, for example Bearer, followed by the
            // access token.
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(TokenType, AccessToken);
        }
    }
}
