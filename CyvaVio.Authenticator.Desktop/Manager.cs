/*
 * Signs a user in and keeps the result: Run first tries to take over another process's sign-in
 * through SingleSignOn, and otherwise shows a LoginDialog whose workflow fills the shared
 * ConfigurationBundle with tokens and the jwtToken field with the JWT. A non-empty jwtToken is
 * what counts as signed in, and the token getters go through EnsureSignedIn, which may open the
 * dialog and may require MFA. Each sign-in that yields a JWT restarts two thread-pool timers that,
 * once their timeout passes, clear the tokens and run the sign-in again. Dialogs are serialized by
 * dialogLock and run on an STA thread, blocking the caller until they close.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using CyvaVio.Authenticator.Desktop.SecurityAndAuthServices;

namespace CyvaVio.Authenticator.Desktop
{
    /// <summary>
    /// Runs one authentication: the sign-in dialog and its workflows, the tokens they give, single
    /// sign-on with other processes, and the inactivity and forced sign-in timeouts. Configure
    /// holds one shared manager and one per keyed token set.
    /// </summary>
    public class Manager : IAlternateAuthenticationLifetime
    {
        /// <summary>
        /// Shared by every Manager; its errors feed Log.LastError.
        /// </summary>
        static readonly Log log = new Log(typeof(Manager));
        /// <summary>
        /// Process-wide: the first Manager constructed sets it after calling
        /// AsyncProcessRespondingTesterInit, so later constructions skip the call.
        /// </summary>
        static bool respondingTesterStarted = false;

        /// <summary>
        /// The caller's bundle itself, not a copy: tokens written here are seen through it, and
        /// settings the caller changes later are read here.
        /// </summary>
        readonly ConfigurationBundle configure;
        readonly UserData userData;
        readonly SingleSignOn singleSignOn;
        /// <summary>
        /// Taken by ShowLoginDialog and by EnsureSignedIn's recheck; because a Monitor lock is
        /// reentrant, EnsureSignedIn can hold it and still reach ShowLoginDialog through Run on the
        /// same thread.
        /// </summary>
        readonly object dialogLock = new object();

        /// <summary>
        /// Empty means signed out; an offline sign-in leaves it empty.
        /// </summary>
        string jwtToken = string.Empty;
        /// <summary>
        /// Moved forward by MarkStillActive; the inactivity timer measures from it.
        /// </summary>
        DateTime lastActivityUtc;
        /// <summary>
        /// Fixed at each sign-in; the forced sign-in timer measures from it and activity does not
        /// move it.
        /// </summary>
        DateTime loginUtc;
        System.Threading.Timer inactivityTimer;
        System.Threading.Timer forceLoginTimer;
        /// <summary>
        /// 1 while SignOutAndRun is running, so that overlapping timer callbacks sign out only
        /// once.
        /// </summary>
        int signingOut = 0;

        public Manager(ConfigurationBundle configurationBundle)
        {
            configure = configurationBundle ?? throw new ArgumentNullException(nameof(configurationBundle));

            if (!respondingTesterStarted)
            {
                SingleSignOn.AsyncProcessRespondingTesterInit();
                respondingTesterStarted = true;
            }

            userData = new UserData();
            singleSignOn = new SingleSignOn(userData, configure);
        }

        /// <summary>
        /// The single test of being signed in that every token getter relies on.
        /// </summary>
        bool IsSignedIn => !string.IsNullOrEmpty(jwtToken);

        /// <summary>
        /// An initial login first takes over a sign-in of another process, when there is one;
        /// every other reason, or no such process, shows the sign-in dialog.
        /// </summary>
        public void Run(LaunchReason launchReason)
        {
            // The && short-circuits: a unique token set, or any reason other than an initial
            // login, never calls InheritLogin.
            if (launchReason == LaunchReason.InitialLogin && !configure.IsUniqueTokenSet && InheritLogin())
            {
                return;
            }

            ShowLoginDialog(launchReason, mfaOption: false);
        }

        private bool InheritLogin()
        {
            if (!singleSignOn.IsAlreadyAuthenticated(out string username, out string email, out string jwt))
            {
                return false;
            }

            log.LogInfo("Signed in through single sign on as " + username);
            // jwtToken is set before the callback and the timers, so the host already sees this
            // manager as signed in when notified.
            singleSignOn.InheritLogin(username, email, jwt);
            jwtToken = jwt;
            configure.Callback?.LoginSucceededWithJWT(username, null, jwt);
            StartTimeouts();
            return true;
        }

        /// <summary>
        /// Shows the dialog modally, on an STA thread of its own when the caller's thread is not
        /// one, and returns once it has closed. One dialog is shown at a time; other callers wait.
        /// </summary>
        private void ShowLoginDialog(LaunchReason launchReason, bool mfaOption)
        {
            lock (dialogLock)
            {
                // WinForms and WebView2 need an STA thread; an STA caller runs the modal dialog
                // itself and is blocked until it closes.
                if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
                {
                    RunLoginDialog(launchReason, mfaOption);
                    return;
                }

                // A thread-pool or MTA caller gets a new STA thread, and Join keeps dialogLock
                // held until that dialog has closed.
                Thread thread = new Thread(() => RunLoginDialog(launchReason, mfaOption));
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                thread.Join();
            }
        }

        private void RunLoginDialog(LaunchReason launchReason, bool mfaOption)
        {
            // Captured by the handlers below: done marks a finished sign-in so closing asks
            // nothing, and terminate records a confirmed quit.
            bool terminate = false;
            bool done = false;

            using (LoginDialog dialog = new LoginDialog())
            {
                DialogStatus status;
                // For example, NoActivity opens as SignedOutInactivity, ForceLogin and Logout open
                // as SignedOut, and InitialLogin or AlternateAuthentication open as NotStarted.
                switch (launchReason)
                {
                    case LaunchReason.NoActivity: status = DialogStatus.SignedOutInactivity; break;
                    case LaunchReason.ForceLogin:
                    case LaunchReason.Logout: status = DialogStatus.SignedOut; break;
                    default: status = DialogStatus.NotStarted; break;
                }
                // Passes false where the error state passes configure.OfflineModeAllowed.
                LoginDialogTransformer.UpdateDialog(dialog, status, false);

                if (launchReason == LaunchReason.Logout)
                {
                    // Starts only once the dialog is shown, so the logout workflow gets a WebView
                    // that is on screen.
                    dialog.Shown += (sender, e) => RunLogoutWorkflow(dialog);
                }

                // Holds the latest workflow; the retry link cancels it before starting another,
                // and the cancelled one's continuation then returns without touching the dialog.
                Auth0LoginWorkflow running = null;
                dialog.SignInButton.Click += (sender, e) => running = SignIn(dialog, launchReason, mfaOption, () => done = true);
                dialog.MessageLinkLabel.LinkClicked += (sender, e) =>
                {
                    running?.CancelTokenSrc.Cancel();
                    running = SignIn(dialog, launchReason, mfaOption, () => done = true);
                };

                // An offline sign-in sets no JWT, so IsSignedIn stays false and no timeouts start;
                // the callback gets the last successful username stored in UserData.
                dialog.OfflineSignedIn += (sender, e) =>
                {
                    done = true;
                    log.LogInfo("Signed in offline");
                    configure.Callback?.LoginSucceeded(userData.Get(Constants.UserKeyLastSuccessfulUsername), null);
                    // CloseDialogAfterLoginTimeout is in seconds; multiplying by 1000 gives the
                    // milliseconds Task.Delay takes.
                    OnDialogAfter(dialog, Task.Delay(Constants.CloseDialogAfterLoginTimeout * 1000), dialog.Close);
                };

                dialog.FormClosing += (sender, e) =>
                {
                    // No question is asked after a sign-in, without a callback, or when the host
                    // refuses termination; the dialog then simply closes.
                    if (done || configure.Callback == null || !configure.Callback.CanTerminateApplication())
                    {
                        return;
                    }

                    if (MessageBox.Show(dialog, QuitQuestion(), QuitCaption(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        terminate = true;
                    }
                    else
                    {
                        // Answering No cancels the close and keeps the dialog open.
                        e.Cancel = true;
                    }
                };

                configure.Callback?.LoginDialogOpening();
                // Blocks until the dialog closes, so the opening and closed callbacks bracket the
                // whole modal run.
                dialog.ShowDialog();
                configure.Callback?.LoginDialogClosed();
            }

            // TerminateApplication is called only after the dialog has been disposed.
            if (terminate)
            {
                configure.Callback?.TerminateApplication();
            }
        }

        /// <summary>
        /// Runs the sign-in workflow in the dialog's browser control, or in the external browser
        /// where its handler is registered, and keeps what it gives; signedIn is called on success.
        /// A workflow cancelled by a newer sign-in leaves the dialog to that one.
        /// </summary>
        private Auth0LoginWorkflow SignIn(LoginDialog dialog, LaunchReason launchReason, bool mfaOption, Action signedIn)
        {
            // The pending state is set on the UI thread before the workflow starts, so a retry
            // resets any error shown.
            LoginDialogTransformer.UpdateDialog(dialog, DialogStatus.PendingAuthentication, false);

            SecurityServices securityServices = new SecurityServices(configure) { LaunchReason = launchReason };
            // When the external browser handler is registered, the workflow gets no WebView and
            // uses the external browser instead.
            WebView2 webView = new BrowserHandlerRegistryChecker(configure).IsRegistryKeysAndBrowserHandlerFilePresent() ? null : dialog.WebView;
            Auth0LoginWorkflow workflow = new Auth0LoginWorkflow(configure.Url, configure.firmId, mfaOption, securityServices, webView);

            // OnDialogAfter runs this on the dialog's thread whether ExecuteAsync succeeded,
            // failed or was cancelled, so each case is checked inside.
            OnDialogAfter(dialog, workflow.ExecuteAsync(), () =>
            {
                using (workflow)
                {
                    // A newer sign-in owns the dialog now; the using still disposes this workflow.
                    if (workflow.CancelTokenSrc.IsCancellationRequested)
                    {
                        return;
                    }

                    // The error message goes to the Details link, and the offline link follows
                    // configure.OfflineModeAllowed.
                    if (!workflow.IsCompleted)
                    {
                        log.LogError("Sign in failed: " + workflow.ErrorMessage);
                        dialog.ErrorMessage = workflow.ErrorMessage;
                        LoginDialogTransformer.UpdateDialog(dialog, DialogStatus.AuthenticationError, configure.OfflineModeAllowed);
                        return;
                    }

                    // The tokens are copied out before the using disposes the workflow; every
                    // later step reads them from configure and jwtToken.
                    configure.Auth0Tokens = workflow.Auth0Tokens;
                    configure.UDSLongToken = workflow.UDSLongToken;
                    jwtToken = workflow.JwtToken;
                }

                // Both claims come from the JWT just stored; a JWT that cannot be read gives empty
                // strings rather than failing the sign-in.
                string username = JwtClaim(Constants.JwtUidClaimProperty);
                string email = JwtClaim("email");
                log.LogInfo("Signed in as " + username);

                // A unique token set is neither shared with other processes nor recorded as the
                // last username.
                if (!configure.IsUniqueTokenSet)
                {
                    singleSignOn.SaveLogin(username, email, jwtToken);
                    userData.Set(Constants.UserKeyLastSuccessfulUsername, username);
                }

                // Sets done before the close is scheduled, so FormClosing does not ask whether to
                // quit.
                signedIn();
                configure.Callback?.LoginSucceededWithJWT(username, null, jwtToken);
                (configure.Callback as IEventsV2)?.UDSLongTokenUpdated(configure.UDSLongToken);
                // Restarts both timeouts from this moment.
                StartTimeouts();

                LoginDialogTransformer.UpdateDialog(dialog, DialogStatus.AuthenticationSuccessful, false);
                OnDialogAfter(dialog, Task.Delay(Constants.CloseDialogAfterLoginTimeout * 1000), dialog.Close);
            });
            // Returned so the retry link can cancel this workflow.
            return workflow;
        }

        /// <summary>
        /// Runs action on the dialog's own thread once task has ended, unless the dialog is gone.
        /// </summary>
        private static void OnDialogAfter(LoginDialog dialog, Task task, Action action)
        {
            // ContinueWith runs on a thread-pool thread for any outcome of task, and BeginInvoke
            // moves the action onto the dialog's UI thread.
            task.ContinueWith(t =>
            {
                if (!dialog.IsDisposed)
                {
                    dialog.BeginInvoke(action);
                }
            });
        }

        private string QuitQuestion()
        {
            string application = configure.applicationName;
            switch (configure.Locale)
            {
                // The French text puts a space before the question mark; with applicationName null
                // and Locale "en-CA" the result is LoginDialog_Quit_en_ca followed by
                // LoginDialog_Application_en_ca and "?"; any other locale falls back to en-us.
                case "fr-CA": return Constants.LoginDialog_Quit_fr_ca + (application ?? Constants.LoginDialog_Application_fr_ca) + " ?";
                case "en-CA": return Constants.LoginDialog_Quit_en_ca + (application ?? Constants.LoginDialog_Application_en_ca) + "?";
                default: return Constants.LoginDialog_Quit_en_us + (application ?? Constants.LoginDialog_Application_en_us) + "?";
            }
        }

        private string QuitCaption()
        {
            switch (configure.Locale)
            {
                case "fr-CA": return Constants.LoginDialog_Caption_fr_ca;
                case "en-CA": return Constants.LoginDialog_Caption_en_ca;
                default: return Constants.LoginDialog_Caption_en_us;
            }
        }

        /// <summary>
        /// A claim of the held JWT, empty when there is no JWT or no such claim.
        /// </summary>
        private string JwtClaim(string claim)
        {
            try
            {
                // The claims are in the second dot-separated part of the JWT; with an empty
                // jwtToken, Split gives a single part, parts[1] throws, and the catch returns
                // empty.
                string[] parts = jwtToken.Split('.');
                var claims = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(Auth0Helpers.DecodeBase64(parts[1]));
                // Convert.ToString turns a non-string claim into text, for example a boolean true
                // into "True".
                return claims.TryGetValue(claim, out object value) ? Convert.ToString(value) : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Signs in first when nothing is held, unless silent; an elevated operation also needs
        /// MFA. False when the caller cannot have a token.
        /// </summary>
        private bool EnsureSignedIn(bool isElevatedOperation, bool silent)
        {
            // A silent call never opens a dialog, so it fails whenever nothing is held.
            if (!IsSignedIn)
            {
                if (silent)
                {
                    return false;
                }

                // Rechecked under dialogLock: another thread's dialog, such as one from a timeout,
                // may have signed in while this one waited.
                lock (dialogLock)
                {
                    // A dialog that was open meanwhile, a timeout's for one, may have signed in.
                    if (!IsSignedIn)
                    {
                        Run(LaunchReason.InitialLogin);
                    }
                }

                // Still signed out means the user closed the dialog without signing in.
                if (!IsSignedIn)
                {
                    return false;
                }
            }

            // Checked only for elevated operations; RunMFAPrivilegeEscalation may open the dialog
            // again.
            return !isElevatedOperation || RunMFAPrivilegeEscalation();
        }

        public string GetSolbenorToken(bool isElevatedOperation, bool silent)
        {
            // ?? binds tighter than ?:, so a null UDSLongToken on success also gives empty.
            return EnsureSignedIn(isElevatedOperation, silent) ? configure.UDSLongToken ?? string.Empty : string.Empty;
        }

        public string GetSolbenorJwtToken(bool isElevatedOperation)
        {
            // Never silent: this call may open the sign-in dialog.
            return EnsureSignedIn(isElevatedOperation, silent: false) ? jwtToken : string.Empty;
        }

        /// <summary>
        /// An access token that has expired is renewed with the refresh token first.
        /// </summary>
        public string GetAuth0AccessToken(bool isElevatedOperation, bool silent)
        {
            if (!EnsureSignedIn(isElevatedOperation, silent) || configure.Auth0Tokens == null)
            {
                return string.Empty;
            }

            // A missing expiry reads as 0 and counts as expired, so renewal is tried whenever a
            // refresh token exists; at exp 1000 and a current time of 1000, <= also renews.
            long expiry = configure.Auth0Tokens.AccessTokenExtractedData?.Exp ?? 0;
            // Without a refresh token, the held access token is returned as it is, even when
            // expired.
            if (expiry <= DateTimeOffset.UtcNow.ToUnixTimeSeconds() && !string.IsNullOrEmpty(configure.Auth0Tokens.RefreshToken))
            {
                try
                {
                    // Replaces the bundle's Auth0Tokens object, so shallow clones made earlier
                    // keep the old one.
                    configure.Auth0Tokens = new SecurityServices(configure).RefreshAuth0Tokens(configure.Auth0Tokens.RefreshToken);
                }
                catch (Exception ex)
                {
                    log.LogError("Renewing the access token failed: " + ex.Message);
                    return string.Empty;
                }
            }

            return configure.Auth0Tokens.AccessToken;
        }

        /// <summary>
        /// Asks the security service for a new UDS long token and JWT.
        /// </summary>
        public string GetSolbenorTokenFresh()
        {
            // Not silent, so this may first show the sign-in dialog.
            string accessToken = GetAuth0AccessToken(isElevatedOperation: false, silent: false);
            if (string.IsNullOrEmpty(accessToken))
            {
                return string.Empty;
            }

            try
            {
                SecurityServices securityServices = new SecurityServices(configure);
                SecurityServicesTokens tokens = securityServices.GetSecurityServicesTokens(configure.Url, accessToken, configure.firmId, true);
                // A null result or an empty long token counts as failure; the reason is taken from
                // securityServices.ErrorMessage.
                if (string.IsNullOrEmpty(tokens?.UDSLongToken))
                {
                    log.LogError("No fresh token: " + securityServices.ErrorMessage);
                    return string.Empty;
                }

                // The long token and JWT are replaced together, so claims read later come from the
                // fresh JWT.
                configure.UDSLongToken = tokens.UDSLongToken;
                jwtToken = tokens.JwtToken;
                (configure.Callback as IEventsV2)?.UDSLongTokenUpdated(configure.UDSLongToken);
                return configure.UDSLongToken;
            }
            catch (Exception ex)
            {
                log.LogError("Getting a fresh token failed: " + ex.Message);
                return string.Empty;
            }
        }

        public bool ValidateSolbenorToken(string token)
        {
            try
            {
                // Any exception is logged, which sets Log.LastError, and read as invalid.
                return new SecurityServices(configure).ValidateUDSLongToken(configure.Url, token);
            }
            catch (Exception ex)
            {
                log.LogError("Validating the token failed: " + ex.Message);
                return false;
            }
        }

        public bool ValidateSolbenorJwtToken(string token, string firmId)
        {
            try
            {
                return new SecurityServices(configure).ValidateJwt(configure.Url, token, firmId);
            }
            catch (Exception ex)
            {
                log.LogError("Validating the JWT failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// True when the JWT already passed MFA; otherwise a user with factors signs in again with
        /// the MFA option.
        /// </summary>
        public bool RunMFAPrivilegeEscalation()
        {
            // Unlike EnsureSignedIn, this never opens a dialog for a user who is signed out.
            if (!IsSignedIn)
            {
                return false;
            }

            // The MFA claim of the current JWT decides; a JWT that cannot be read gives empty and
            // does not pass.
            if (JwtClaim(Constants.JwtMfaClaimProperty) == Constants.JwtMfaClaimValue_Passed)
            {
                return true;
            }

            // A user with no factors cannot complete MFA, so no dialog is shown.
            if (new WebFactorsGet(jwtToken, configure).FactorsCount() == 0)
            {
                log.LogInfo("No MFA factors, privilege escalation refused");
                return false;
            }

            // Takes dialogLock and blocks until the dialog closes; the answer comes from the JWT
            // held afterwards, so closing without signing in gives false.
            ShowLoginDialog(LaunchReason.InitialLogin, mfaOption: true);
            return JwtClaim(Constants.JwtMfaClaimProperty) == Constants.JwtMfaClaimValue_Passed;
        }

        /// <summary>
        /// Revokes the refresh token and deletes the UDS session; the tokens are cleared either
        /// way. True only when both succeeded.
        /// </summary>
        public bool RevokeAllTokens()
        {
            bool refreshTokenRevoked = false;
            bool sessionDeleted = false;
            SecurityServices securityServices = new SecurityServices(configure);

            try
            {
                string refreshToken = configure.Auth0Tokens?.RefreshToken;
                // A missing refresh token counts as revoked; the || skips the service call.
                refreshTokenRevoked = string.IsNullOrEmpty(refreshToken) || securityServices.RevokeRefreshToken(refreshToken);

                string sessionUrl = new Utilities.UriConstructor(configure.Url).SetRelativePath(Constants.DefaultSessionLogoutPath).ToString();
                // A missing UDS long token counts as deleted; if the revocation above throws, this
                // call never runs and sessionDeleted stays false.
                sessionDeleted = string.IsNullOrEmpty(configure.UDSLongToken) || securityServices.DeleteSession(sessionUrl, configure.UDSLongToken);
            }
            catch (Exception ex)
            {
                log.LogError("Revoking the tokens failed: " + ex.Message);
            }

            // Runs after the try, so the tokens are cleared even when a call threw.
            ClearTokens();
            return refreshTokenRevoked && sessionDeleted;
        }

        /// <summary>
        /// Ends the session at the security service and the identity provider, forgets it here,
        /// and shows the signed-out dialog.
        /// </summary>
        public void Logout()
        {
            // Stopped first so no timeout can start a second sign-out while the logout dialog is
            // open.
            StopTimeouts();
            ShowLoginDialog(LaunchReason.Logout, mfaOption: false);
        }

        private void RunLogoutWorkflow(LoginDialog dialog)
        {
            // Kept disabled until the logout workflow ends, so no sign-in can start with the old
            // tokens still held.
            dialog.SignInButton.Enabled = false;
            // Takes the current tokens before ClearTokens removes them.
            Auth0LogoutWorkflow workflow = new Auth0LogoutWorkflow(configure.Url, Constants.DefaultSessionLogoutPath, configure.UDSLongToken, configure.Auth0Tokens?.RefreshToken, new SecurityServices(configure), dialog.WebView);

            OnDialogAfter(dialog, workflow.ExecuteAsync(), () =>
            {
                using (workflow)
                {
                    if (!workflow.IsCompleted)
                    {
                        log.LogError("Logout incomplete: " + workflow.ErrorMessage);
                    }
                }
                // Cleared whether or not the logout completed.
                ClearTokens();
                dialog.SignInButton.Enabled = true;
                dialog.ActiveControl = dialog.SignInButton;
            });
        }

        private void ClearTokens()
        {
            configure.Auth0Tokens = null;
            configure.UDSLongToken = string.Empty;
            jwtToken = string.Empty;

            // Only a shared token set owns a single sign-on entry to remove.
            if (!configure.IsUniqueTokenSet)
            {
                singleSignOn.RemoveThisSingleSignOnKey();
            }
        }

        public void MarkStillActive()
        {
            // Moves only the inactivity baseline; the forced sign-in deadline stays fixed from
            // loginUtc.
            lastActivityUtc = DateTime.UtcNow;
        }

        /// <summary>
        /// Starts the inactivity and forced sign-in checks from this sign-in, unless timeouts are
        /// suppressed or a setting holds Constants.TimeoutDisableValue.
        /// </summary>
        private void StartTimeouts()
        {
            // Any earlier timers are disposed first, so at most one pair runs at a time.
            StopTimeouts();
            lastActivityUtc = loginUtc = DateTime.UtcNow;

            // The baselines are still reset, but no timer is created.
            if (configure.SuppressTimeout)
            {
                return;
            }

            // A setting equal to TimeoutDisableValue, or a check period of zero or less, creates
            // no timer.
            if (configure.InactivityTimeoutSeconds != Constants.TimeoutDisableValue && configure.InactivityTimeoutCheckSeconds > 0)
            {
                // The since delegate reads the field on each tick, so MarkStillActive between
                // ticks postpones the timeout.
                inactivityTimer = StartTimer(configure.InactivityTimeoutCheckSeconds, () => lastActivityUtc, configure.InactivityTimeoutSeconds, LaunchReason.NoActivity);
            }

            if (configure.ForceLoginTimeoutSeconds != Constants.TimeoutDisableValue && configure.ForceLoginTimeoutCheckSeconds > 0)
            {
                forceLoginTimer = StartTimer(configure.ForceLoginTimeoutCheckSeconds, () => loginUtc, configure.ForceLoginTimeoutSeconds, LaunchReason.ForceLogin);
            }
        }

        private System.Threading.Timer StartTimer(long checkSeconds, Func<DateTime> since, long timeoutSeconds, LaunchReason launchReason)
        {
            // The first check comes one period after the start; with a 900 s timeout and a 60 s
            // period, inactivity is noticed between 900 and 960 s after the last activity.
            TimeSpan period = TimeSpan.FromSeconds(checkSeconds);
            return new System.Threading.Timer(state =>
            {
                if ((DateTime.UtcNow - since()).TotalSeconds >= timeoutSeconds)
                {
                    // Runs on a thread-pool thread, so Run builds an STA thread for the dialog,
                    // and this callback stays blocked until the dialog closes.
                    SignOutAndRun(launchReason);
                }
            }, null, period, period);
        }

        private void SignOutAndRun(LaunchReason launchReason)
        {
            // Exchange returns the previous value: 1 means another sign-out is already running, so
            // this tick does nothing.
            if (Interlocked.Exchange(ref signingOut, 1) == 1)
            {
                return;
            }

            try
            {
                log.LogInfo("Signed out: " + launchReason + ", last user " + userData.Get(Constants.UserKeyLastSuccessfulUsername));
                // Timers are stopped and tokens cleared before Run shows the dialog; a new sign-in
                // there starts fresh timers through StartTimeouts.
                StopTimeouts();
                ClearTokens();
                Run(launchReason);
            }
            finally
            {
                // Reset only after the dialog has closed, which covers the whole re-sign-in.
                signingOut = 0;
            }
        }

        private void StopTimeouts()
        {
            inactivityTimer?.Dispose();
            forceLoginTimer?.Dispose();
            // Nulled so a later StopTimeouts does not dispose these timers again.
            inactivityTimer = forceLoginTimer = null;
        }

        public void EnvVarPersistSingleSignOn(int durationMilliseconds)
        {
            singleSignOn.EnvVarPersist(durationMilliseconds);
        }

        /// <summary>
        /// Hands this sign-in to a background download process; empty when not signed in.
        /// </summary>
        public string GetSSOJwtTokenForVOBackgroundDownload(int durationMilliseconds)
        {
            if (!IsSignedIn)
            {
                return string.Empty;
            }

            // Persists the single sign-on for durationMilliseconds before handing out the JWT.
            singleSignOn.EnvVarPersist(durationMilliseconds);
            return jwtToken;
        }

        public static EnvironmentEnum GetEnvironmentViaUrl(string url)
        {
            // A string that is not an absolute URI, null included, gives Unknown.
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                return EnvironmentEnum.Unknown;
            }

            // Only the hosts are compared, so the scheme, port and path of url do not matter.
            if (uri.Host == new Uri(Constants.Environment.Ci).Host) return EnvironmentEnum.Ci;
            if (uri.Host == new Uri(Constants.Environment.Demo).Host) return EnvironmentEnum.Demo;
            if (uri.Host == new Uri(Constants.Environment.Qed).Host) return EnvironmentEnum.Qed;
            if (uri.Host == new Uri(Constants.Environment.Prod).Host) return EnvironmentEnum.Prod;
            return EnvironmentEnum.Unknown;
        }

        public static bool IsNonProdEnvironment(EnvironmentEnum environment)
        {
            // Every value other than Prod counts as non-production, Unknown included.
            return environment != EnvironmentEnum.Prod;
        }
    }
}
