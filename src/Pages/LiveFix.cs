/*
 * Signs a user in to the backend and passes on loss of authorization. LoginAsync runs sign-in,
 * stores the password, fetches the profile with the session token, and on success sends client
 * info in the background; any failed step returns false. The constructor hooks the backend
 * client's unauthorized notice, re-raised as Changed with a null sender until Unsubscribe detaches
 * it.
 */
using a;
using Views;
using Models;
using Sessions;
using System;
using System.Threading.Tasks;
using FixSettings = Models.FixSettings;

namespace Pages
{
    public class LiveFix : Views.ControllerBase
    {
        event EventHandler changed;

        public event EventHandler Changed
        {
            add { changed += value; }
            remove { changed -= value; }
        }


        public LiveFix() : base()
        {
            Subscribe();
        }

        private void Subscribe()
        {
            if (backendClient != null)
                backendClient.AddUnauthorizedHandler(new EventHandler(OnServiceChanged));
        }

        /// <summary>
        /// A new delegate over the same instance method compares equal to the one added in
        /// Subscribe, so this removal matches it.
        /// </summary>
        public void Unsubscribe()
        {
            if (backendClient != null)
                backendClient.RemoveUnauthorizedHandler(new EventHandler(OnServiceChanged));
        }

        public async Task<bool> LoginAsync(string email, string password)
        {
            string check = await backendClient.SignInAsync(email, password);

            // A reply matching a.xt.똲똗() ends the login before the password is stored.
            if (string.Equals(check, a.xt.똲똗(), StringComparison.InvariantCultureIgnoreCase))
                return false;

            // Kept before CheckSignInReply runs, so the password stays stored even when that check
            // then returns false.
            settings.KeepPassword(password);

            if (!global::Views.ControllerBase.CheckSignInReply(check))
                return false;

            check = await backendClient.GetProfileAsync(((FixSettings)settings).SessionToken());

            if (string.Equals(check, a.xt.똲똗(), StringComparison.InvariantCultureIgnoreCase))
                return false;

            if (!global::Views.ControllerBase.CheckProfile(check))
                return false;

            RegisterCore();

            return true;
        }

        private void RegisterCore()
        {
            global::Views.ClientInfo core = new()
            {
                AppVersion = settings.ProgramVersion(),
            };

            // Started without awaiting: LoginAsync returns true at once and never sees the send's
            // result or exception.
            Task.Run(async () =>
            {
                return await backendClient.SendClientInfoAsync(core, ((FixSettings)settings).SessionToken());
            });
        }

        private void OnServiceChanged(object? _, EventArgs e)
        {
            changed?.Invoke(null, EventArgs.Empty);
        }


        public bool CheckPrimary()
        {
            return global::Views.StoredSwitches.IsOn(a.xt.뙉똔());
        }

        public bool CheckSecondary()
        {
            return global::Views.StoredSwitches.IsOn(a.xt.뙉똷());
        }

        public async Task RefreshAsync()
        {
            await global::Views.ControllerBase.RenewTokenAsync(true);
        }
    }
}
