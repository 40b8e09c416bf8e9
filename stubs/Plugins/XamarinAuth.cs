// Stands in for Xamarin.Auth: Account, AccountStore (accounts kept in accounts.json in the data folder, readable by the user only), OAuth2Authenticator and OAuth2Request.
// OAuth2Request reaches loopback addresses only. The Android part, OAuth2Authenticator.GetUI(Context), is in Droid/ (it needs the Android stand-in).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using PluginStandIns;

namespace Xamarin.Auth
{
    public class Account
    {
        public Account(string username)
        {
            Username = username;
        }

        public string Username { get; }
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// Accounts are kept per service id, one per username: saving an account with a username the
    /// service already has replaces it.
    /// </summary>
    public class AccountStore
    {
        private const string FileName = "accounts.json";

        public static AccountStore Create()
        {
            return new AccountStore();
        }

        public Task SaveAsync(Account account, string serviceId)
        {
            StandInData.Update<Dictionary<string, Dictionary<string, Dictionary<string, string>>>, bool>(FileName, services =>
            {
                if (!services.TryGetValue(serviceId, out var accounts))
                {
                    services[serviceId] = accounts = new Dictionary<string, Dictionary<string, string>>();
                }
                accounts[account.Username] = new Dictionary<string, string>(account.Properties);
                return (true, true);
            });
            return Task.CompletedTask;
        }

        public Task<List<Account>> FindAccountsForServiceAsync(string serviceId)
        {
            var found = StandInData.Read<Dictionary<string, Dictionary<string, Dictionary<string, string>>>, List<Account>>(FileName, services =>
            {
                var list = new List<Account>();
                if (services.TryGetValue(serviceId, out var accounts))
                {
                    foreach (var pair in accounts)
                    {
                        var account = new Account(pair.Key);
                        foreach (var property in pair.Value)
                        {
                            account.Properties[property.Key] = property.Value;
                        }
                        list.Add(account);
                    }
                }
                return list;
            });
            return Task.FromResult(found);
        }

        public Task DeleteAsync(Account account, string serviceId)
        {
            StandInData.Update<Dictionary<string, Dictionary<string, Dictionary<string, string>>>, bool>(FileName, services =>
            {
                if (!services.TryGetValue(serviceId, out var accounts) || !accounts.Remove(account.Username))
                {
                    return (false, true);
                }
                if (accounts.Count == 0)
                {
                    services.Remove(serviceId);
                }
                return (true, true);
            });
            return Task.CompletedTask;
        }
    }

    public delegate Task<string> GetUsernameAsyncFunc(IDictionary<string, string> accountProperties);

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account)
        {
            Account = account;
        }

        public bool IsAuthenticated => Account != null;
        public Account Account { get; }
    }

    /// <summary>
    /// The implicit-grant sign-in: the person signs in on the authorize page (GetUI), which comes
    /// back to the redirect address with the access token, and Completed reports the account. No
    /// authorize page is served here (it is not on loopback), so Completed is never raised.
    /// </summary>
    public class OAuth2Authenticator
    {
        /// <summary>
        /// The getUsernameAsync argument is ignored in this stub and never kept or called, unlike
        /// Xamarin.Auth, which calls it with the account's properties once the token arrives to
        /// find the username for the Account that Completed reports.
        /// </summary>
        public OAuth2Authenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl, GetUsernameAsyncFunc getUsernameAsync = null)
        {
            ClientId = clientId;
            Scope = scope;
            AuthorizeUrl = authorizeUrl;
            RedirectUrl = redirectUrl;
        }

        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;

        public string ClientId { get; }
        public string Scope { get; }
        public Uri AuthorizeUrl { get; }
        public Uri RedirectUrl { get; }

        /// <summary>The authorize page's address, asking for a token to be sent to the redirect address.</summary>
        public Uri GetInitialUrl()
        {
            var query = $"client_id={Uri.EscapeDataString(ClientId ?? string.Empty)}" +
                        $"&redirect_uri={Uri.EscapeDataString(RedirectUrl.AbsoluteUri)}" +
                        "&response_type=token" +
                        $"&scope={Uri.EscapeDataString(Scope ?? string.Empty)}";
            return new UriBuilder(AuthorizeUrl) { Query = query }.Uri;
        }
    }

    public class Response
    {
        private readonly string _text;

        internal Response(string text)
        {
            _text = text;
        }

        public string GetResponseText()
        {
            return _text;
        }
    }

    /// <summary>
    /// A request signed with the account's access token (sent as the access_token parameter).
    /// </summary>
    public class OAuth2Request
    {
        private static readonly HttpClient Http = new HttpClient();

        private readonly string _method;
        private readonly Uri _url;
        private readonly IDictionary<string, string> _parameters;
        private readonly Account _account;

        public OAuth2Request(string method, Uri url, IDictionary<string, string> parameters, Account account)
        {
            _method = method;
            _url = url;
            _parameters = parameters ?? new Dictionary<string, string>();
            _account = account;
        }

        public async Task<Response> GetResponseAsync()
        {
            if (!_url.IsLoopback)
            {
                throw new InvalidOperationException($"The stand-in reaches loopback addresses only, not {_url.Host}");
            }

            var parameters = new Dictionary<string, string>(_parameters);
            if (_account != null && _account.Properties.TryGetValue("access_token", out var token))
            {
                parameters["access_token"] = token;
            }

            var method = new HttpMethod(_method);
            var url = _url;
            HttpContent content = null;
            if (method == HttpMethod.Get || method == HttpMethod.Delete)
            {
                var query = string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
                if (query.Length > 0)
                {
                    var existing = _url.Query.TrimStart('?');
                    url = new UriBuilder(_url) { Query = existing.Length > 0 ? existing + "&" + query : query }.Uri;
                }
            }
            else
            {
                content = new FormUrlEncodedContent(parameters);
            }

            using (var request = new HttpRequestMessage(method, url) { Content = content })
            using (var response = await Http.SendAsync(request).ConfigureAwait(false))
            {
                var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return new Response(text);
            }
        }
    }
}
