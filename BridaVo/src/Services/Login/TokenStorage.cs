/*
 * Keeps one login token in the Xamarin.Auth account store, as a property of an account saved under
 * a fixed service name. Set removes every existing account for that service before saving. Get
 * reads the first account found, so it sees only the latest token. Delete removes all accounts for
 * the service.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Auth;
using System.Linq;

namespace BridaVo.Services.Login
{
    public class TokenStorage : ITokenStorage
    {
        private readonly AccountStore _accountStore = AccountStore.Create();
        private static string Username = "Talvenor_Username";
        private static string ServiceName = "Talvenor";
        private static string TokenKey = "login_token";

        public async Task Set(string token)
        {
            if (token == null)
            {
                throw new ArgumentNullException(nameof(token));
            }
            Account account = new Account(Username);
            account.Properties.Add(TokenKey, token);

            // Removing first keeps a single account per service. Doing it after saving would
            // delete the new token as well.
            await RemoveAccounts();
            await _accountStore.SaveAsync(account, ServiceName);
        }

        public async Task<string> Get()
        {
            var accounts = await _accountStore.FindAccountsForServiceAsync(ServiceName);
            var account = accounts?.FirstOrDefault();
            if (account == null)
            {
                return null;
            }

            // Returns null when the account has no property under the token key.
            account.Properties.TryGetValue(TokenKey, out var token);
            return token;
        }

        public async Task Delete()
        {
            await RemoveAccounts();
        }

        async Task RemoveAccounts()
        {
            var accounts = await _accountStore.FindAccountsForServiceAsync(ServiceName);
            foreach (var account in accounts)
            {
                await _accountStore.DeleteAsync(account, ServiceName);
            }
        }
    }
}
