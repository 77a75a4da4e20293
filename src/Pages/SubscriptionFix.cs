/*
 * Manages the signed-in account's plan, SIAE sign-in and the current bordero recognition session.
 * Construction starts a profile refresh and recording-folder preparation on background tasks.
 * CheckSubscription turns plan type, end date and remaining recognition time or count into
 * SubscriptionNotice messages, while SIAE sign-in failures go to LoginError. ResetCore replaces
 * the shared recognitionSession, which Load fills and the Save overloads persist.
 */
using a;
using Views;
using Models;
using Models;
using Sessions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Compression;
using System.Threading.Tasks;
using FixSettings = Models.FixSettings;
using SubscriptionStatus = Renrozo.SubscriptionType;

namespace Pages
{
    public class SubscriptionFix : Views.ControllerBase
    {
        event EventHandler<string> subscriptionNotice;
        event EventHandler<string> loginError;

        public event EventHandler<string> SubscriptionNotice
        {
            add { subscriptionNotice += value; }
            remove { subscriptionNotice -= value; }
        }

        public event EventHandler<string> LoginError
        {
            add { loginError += value; }
            remove { loginError -= value; }
        }


        public string AccountInfo => ((FixSettings)settings).SignedInUser();

        public bool IsAccountActive => ((FixSettings)settings).PlanActive();

        public SubscriptionFix()
        {
            // Neither task is awaited, so the constructor returns before the profile or folder is
            // ready and their exceptions do not reach the caller.
            Task.Run(async () => await RefreshProfileAsync());
            Task.Run(StartBackground);
        }

        /// <summary>
        /// Declared async void, so callers cannot await the reload; the check flag is set before
        /// the reload starts.
        /// </summary>
        public async void UpdateSubscription()
        {
            ((FixSettings)settings).RequestSubscriptionCheck(true);
            await backendClient.ReloadProfileAsync(((FixSettings)settings).SessionToken());
        }

        /// <summary>
        /// Login Siae
        /// </summary>
        /// <returns></returns>
        public async Task<bool> LoginSiaeAsync()
        {
            if (siaeClient.SiaeSignInPending())
            {
                return await Task.FromResult(false);
            }

            if (string.IsNullOrEmpty(settings.SiaePassword()))
            {
                string msg = Renrozo.Resources.Resources.NotLoggedInSiae;
                loginError?.Invoke(a.xt.똲뙀(), msg);
                return await Task.FromResult(false);
            }

            string check = await siaeClient.SignInToSiaeAsync(settings.SiaeEmail(), settings.SiaePassword());

            // Any reply other than a.xt.똲똗() or a.xt.똲똟() counts as success and is stored as the
            // SIAE user name.
            if (!string.Equals(check, a.xt.똲똗(), StringComparison.InvariantCultureIgnoreCase)
                && !string.Equals(check, a.xt.똲똟(), StringComparison.InvariantCultureIgnoreCase))
            {
                settings.KeepSiaeUserName(check);

                return await Task.FromResult(true);
            }

            // Only a.xt.똲똟() clears the stored password, so the next call stops at the
            // empty-password check; both failure replies raise the login-problem message.
            if (string.Equals(check, a.xt.똲똟(), StringComparison.InvariantCultureIgnoreCase))
                settings.SetSiaePassword(string.Empty);

            string msg2 = Renrozo.Resources.Resources.SiaeLoginProblem;
            loginError?.Invoke(a.xt.똲뙀(), msg2);

            return await Task.FromResult(false);
        }

        private void StartBackground()
        {
            SessionStore.PrepareRecordingFolder();
        }

        public bool RunCheck()
        {
            return ((FixSettings)settings).SubscriptionCheckPending();
        }

        /// <summary>
        /// Check Subscription status
        /// </summary>
        public void CheckSubscription()
        {
            // The enum's default value counts as no plan, as does a missing end date; either
            // raises NoActiveSubscription and skips every later check.
            SubscriptionStatus status = CurrentPlan();
            DateTime? subAt = ((FixSettings)settings).PlanEnd();
            if (!subAt.HasValue || status == default(SubscriptionStatus))
            {
                subscriptionNotice?.Invoke(null, Renrozo.Resources.Resources.NoActiveSubscription);
                return;
            }

            if (!settings.RenewsAutomatically())
            {
                if (status == SubscriptionStatus.ProvaGratuita)
                {
                    subAt = ((FixSettings)settings).PlanEnd();

                    // TimeSpan.Days truncates toward zero, so an end of tomorrow at 18:00 gives 1
                    // (ends tomorrow), an end of today at any time gives 0 (ended), and 2 or more
                    // raises nothing for a trial.
                    int dayLeft = (subAt.Value - DateTime.Now.Date).Days;

                    if (dayLeft < 2 && dayLeft > 0)
                        subscriptionNotice?.Invoke(null, Renrozo.Resources.Resources.FreeTrialEndsTomorrow);
                    else if (dayLeft < 1)
                        subscriptionNotice?.Invoke(null, Renrozo.Resources.Resources.FreeTrialEnded);
                }
                else if (status == SubscriptionStatus.Plus || status == SubscriptionStatus.Advanced)
                {
                    subAt = ((FixSettings)settings).PlanEnd();

                    // An end six days away gives 6 and shows the count; 7 or more raises nothing,
                    // and 1 and below match the trial's cases.
                    int dayLeft = (subAt.Value - DateTime.Now.Date).Days;

                    // From 2 to 6 days left the notice shows the count.
                    if (dayLeft < 7 && dayLeft > 1)
                        subscriptionNotice?.Invoke(null, string.Format(Renrozo.Resources.Resources.SubscriptionExpiresInDays, dayLeft));
                    else if (dayLeft < 2 && dayLeft > 0)
                        subscriptionNotice?.Invoke(null, Renrozo.Resources.Resources.SubscriptionEndsTomorrow);
                    else if (dayLeft < 1)
                        subscriptionNotice?.Invoke(null, Renrozo.Resources.Resources.SubscriptionEndedRenewNow);
                }
            }

            // A trial or Plus plan with at most 15 minutes of recognition time left warns only
            // while its end is more than one whole day away; with the end tomorrow or earlier this
            // warning is skipped.
            if ((status == SubscriptionStatus.ProvaGratuita || status == SubscriptionStatus.Plus) && ((FixSettings)settings).RecognitionTimeLeft() <= TimeSpan.FromMinutes(15))
            {
                subAt = ((FixSettings)settings).PlanEnd();
                if ((subAt.Value - DateTime.Now.Date).Days > 1)
                    subscriptionNotice?.Invoke(null, Renrozo.Resources.Resources.RecognitionTimeEnding);
            }
            else if (status == SubscriptionStatus.AbbonamentoNoLive)
            {
                // Warns when fewer than a twentieth of the starting recognitions remain: with 200
                // at start the threshold is 10, so 9 left raises the notice with 9 formatted in; a
                // null on either side skips it.
                if (((FixSettings)settings).RecognitionsLeft() != null && ((FixSettings)settings).RecognitionsAtStart() != null && ((FixSettings)settings).RecognitionsLeft() < (((FixSettings)settings).RecognitionsAtStart() / 20))
                    subscriptionNotice?.Invoke(null, string.Format(Renrozo.Resources.Resources.SubscriptionExpiringInDays, ((FixSettings)settings).RecognitionsLeft().Value));
            }
        }


        /// <summary>
        /// Always replaces the current session through ResetCore first, so the returned session
        /// holds only these rows.
        /// </summary>
        public BorderoSession Load(List<global::Models.FinalReviewRow> datas)
        {
            ResetCore();

            recognitionSession.TakeSongs(datas);

            return recognitionSession;
        }

        public void ResetCore()
        {
            // A session with SongsReady handlers is detached from SetPageMode and ended before
            // disposal; delegates over the same static method compare equal, so the removal
            // matches.
            if (recognitionSession.SongsReady != null)
            {
                recognitionSession.SongsReady -= new global::Models.SessionNotices.ModeHandler(global::Views.ControllerBase.SetPageMode);
                recognitionSession.End();
            }

            if (recognitionSession != null)
                recognitionSession.Dispose();

            // The name is a.xt.뙉뙚() followed by the current time formatted with a.xt.뙝뙢() under an
            // explicit culture rather than the machine's.
            recognitionSession = new BorderoSession(a.xt.뙉뙚() + DateTime.Now.ToString(a.xt.뙝뙢(), new CultureInfo(a.xt.똶())), ((FixSettings)settings).SessionToken());

            // Settings that skip the SIAE catalogue leave SongsReady unsubscribed, so SetPageMode
            // is not called for this session.
            if (!settings.SkipsSiaeCatalogue())
                recognitionSession.SongsReady += new global::Models.SessionNotices.ModeHandler(global::Views.ControllerBase.SetPageMode);
        }

        public void Save(BorderoSession mb)
        {
            // A failed save throws to the caller.
            SessionStore.SaveBordero(mb);
        }

        public void Save(BorderoSession mb, string pathSave)
        {
            SessionStore.WriteCsv(mb, pathSave);
        }
    }
}
