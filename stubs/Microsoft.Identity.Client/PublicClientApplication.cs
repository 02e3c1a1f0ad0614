// Stand-in for Microsoft.Identity.Client (MSAL; Microsoft's sign-in is out of reach here): a local account signs in at POST {SAFENOTES_GRAPH_URL}/token of the OneDrive.Server stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Microsoft.Identity.Client
{
    public interface IAccount
    {
    }

    public interface IPublicClientApplication
    {
        Task<IEnumerable<IAccount>> GetAccountsAsync();

        AcquireTokenSilentParameterBuilder AcquireTokenSilent(IEnumerable<string> scopes, IAccount account);

        AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes);

        Task RemoveAsync(IAccount account);
    }

    public sealed class PublicClientApplicationBuilder
    {
        private PublicClientApplicationBuilder()
        {
        }

        public static PublicClientApplicationBuilder Create(string clientId)
        {
            // The client id is discarded. MSAL builds its application around it, but every builder
            // here yields the same local sign-in.
            return new PublicClientApplicationBuilder();
        }

        /// <summary>There is no browser to come back from here, so the address is not used.</summary>
        public PublicClientApplicationBuilder WithRedirectUri(string redirectUri)
        {
            return this;
        }

        public IPublicClientApplication Build()
        {
            return new PublicClientApplication();
        }
    }

    public sealed class AcquireTokenSilentParameterBuilder
    {
        private readonly Func<Task<AuthenticationResult>> _execute;

        internal AcquireTokenSilentParameterBuilder(Func<Task<AuthenticationResult>> execute)
        {
            _execute = execute;
        }

        public Task<AuthenticationResult> ExecuteAsync()
        {
            return _execute();
        }
    }

    public sealed class AcquireTokenInteractiveParameterBuilder
    {
        private readonly Func<Task<AuthenticationResult>> _execute;

        internal AcquireTokenInteractiveParameterBuilder(Func<Task<AuthenticationResult>> execute)
        {
            _execute = execute;
        }

        public Task<AuthenticationResult> ExecuteAsync()
        {
            return _execute();
        }
    }

    public class AuthenticationResult
    {
        internal AuthenticationResult(string accessToken, IAccount account)
        {
            AccessToken = accessToken;
            Account = account;
        }

        public string AccessToken { get; }

        public IAccount Account { get; }
    }

    public class MsalException : Exception
    {
        public MsalException(string errorCode, string errorMessage)
            : base(errorCode + ": " + errorMessage)
        {
        }
    }

    public class MsalUiRequiredException : MsalException
    {
        public MsalUiRequiredException(string errorCode, string errorMessage)
            : base(errorCode, errorMessage)
        {
        }
    }

    internal sealed class Account : IAccount
    {
        public Account(string username)
        {
            Username = username;
        }

        public string Username { get; }
    }

    internal sealed class PublicClientApplication : IPublicClientApplication
    {
        private static readonly HttpClient Http = new HttpClient();

        public Task<IEnumerable<IAccount>> GetAccountsAsync()
        {
            return Task.FromResult<IEnumerable<IAccount>>(SignInStandIn.Cache.Values.Select(x => x.Account).ToList());
        }

        public AcquireTokenSilentParameterBuilder AcquireTokenSilent(IEnumerable<string> scopes, IAccount account)
        {
            return new AcquireTokenSilentParameterBuilder(async () =>
            {
                if (account == null)
                    throw new MsalUiRequiredException("user_null", "No account was given for a silent sign-in.");
                // An account object from before the process's accounts were read is not known to it.
                if (!(account is Account known) || !SignInStandIn.Cache.TryGetValue(known.Username, out var result) || result.Account != account)
                    throw new MsalUiRequiredException("no_tokens_found", "The account is not signed in.");
                // The cache entry must hold this very object. The result comes back as stored,
                // with no expiry or refresh. MSAL looks up cached tokens by the account's
                // identifier and renews them when they run out.
                return result;
            });
        }

        public AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes)
        {
            return new AcquireTokenInteractiveParameterBuilder(SignInInteractively);
        }

        public Task RemoveAsync(IAccount account)
        {
            if (account is Account known && SignInStandIn.Cache.TryRemove(known.Username, out _))
                SignInStandIn.Save();
            return Task.CompletedTask;
        }

        private static async Task<AuthenticationResult> SignInInteractively()
        {
            if (SignInStandIn.Accounts.Count == 0)
                throw new InvalidOperationException("SignInStandIn.Accounts is empty: nobody is there to sign in.");
            var username = SignInStandIn.Accounts.Dequeue();
            // A null entry in the queue acts as the user closing the sign-in window. MSAL then
            // throws MsalClientException, which derives from MsalException, with this same error
            // code.
            if (username == null)
                throw new MsalException("authentication_canceled", "User canceled authentication.");

            var baseUrl = Environment.GetEnvironmentVariable("SAFENOTES_GRAPH_URL");
            if (string.IsNullOrEmpty(baseUrl))
                throw new MsalException("no_identity_service", "SAFENOTES_GRAPH_URL does not name a local OneDrive server.");

            string body;
            bool ok;
            try
            {
                var form = new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("username", username) });
                using (var response = await Http.PostAsync(baseUrl.TrimEnd('/') + "/token", form))
                {
                    body = await response.Content.ReadAsStringAsync();
                    ok = response.IsSuccessStatusCode;
                }
            }
            catch (HttpRequestException e)
            {
                throw new MsalException("request_failed", e.Message);
            }

            var token = Regex.Match(body, "\"access_token\"\\s*:\\s*\"([^\"]+)\"");
            if (!ok || !token.Success)
                throw new MsalException("invalid_grant", body);

            var result = new AuthenticationResult(token.Groups[1].Value, new Account(username));
            SignInStandIn.Cache[username] = result;
            SignInStandIn.Save();
            return result;
        }
    }
}
