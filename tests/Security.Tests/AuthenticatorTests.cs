/*
 * Drives the desktop authenticator end to end against the shared server fixture. Each test starts
 * a sign-in on a background task, then acts as the user from the test thread: it finds the open
 * LoginDialog and clicks its button on the dialog's own thread. The fixture's BrowserUser decides
 * whom the server signs in. RecordingEvents captures the username and long token that the
 * callbacks report, so the tests can compare them with what the getters return. Configure is
 * static and shared, so checks that need a Configure nothing has touched yet run in a fresh
 * AppDomain and pass their results back through SetData and GetData.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyvaVio.Authenticator.Desktop;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Records what the authenticator tells its host; it never lets the host be closed, so a
    /// dialog closed in a test asks nothing.
    /// </summary>
    public class RecordingEvents : IEventsV2
    {
        /// <summary>
        /// Set by both LoginSucceeded overloads; stays null until one of them fires.
        /// </summary>
        public string Username { get; private set; }
        /// <summary>
        /// Holds the last token passed to UDSLongTokenUpdated, so a test can check that a refresh
        /// reaches the host.
        /// </summary>
        public string UDSLongToken { get; private set; }
        public void LoginDialogOpening() { }
        public void LoginDialogClosed() { }
        public void UPValidatedNoPersist(string username, string password) { }
        public void LoginSucceeded(string username, object loginData) { Username = username; }
        public void LoginSucceededWithJWT(string username, object loginData, string jwt) { Username = username; }
        public void UDSLongTokenUpdated(string token) { UDSLongToken = token; }
        public bool CanTerminateApplication() { return false; }
        public void TerminateApplication() { }
    }

    /// <summary>
    /// xUnit runs tests in one collection one at a time and gives them the same
    /// SolbenorServerFixture, which matters because BrowserUser and the static Configure are shared
    /// state.
    /// </summary>
    [Collection("server")]
    public class AuthenticatorTests
    {
        private const string AnnId = "5b0c2c1e-0a11-4c55-9a01-000000000001";
        private readonly SolbenorServerFixture server;

        public AuthenticatorTests(SolbenorServerFixture server)
        {
            this.server = server;
            // xUnit builds a new instance for each test, so every test starts as ann even after
            // the MFA test switches users.
            server.Server.BrowserUser = "ann@alder.example";
        }

        /// <summary>
        /// The sign-in dialog that the authenticator has open, once it shows the given status.
        /// </summary>
        internal static LoginDialog WaitForDialog(string status)
        {
            // 300 polls 100 ms apart give about 30 seconds, the same limit as the 30000 ms task
            // waits in the tests.
            for (int i = 0; i < 300; i++)
            {
                foreach (Form form in Application.OpenForms)
                {
                    // IsHandleCreated is checked first because Invoke needs a window handle; the
                    // status is read on the UI thread, and a hidden dialog yields null so it never
                    // matches.
                    if (form is LoginDialog dialog && dialog.IsHandleCreated
                        && (string)dialog.Invoke((Func<string>)(() => dialog.Visible ? dialog.StatusLabel.Text : null)) == status)
                    {
                        return dialog;
                    }
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("No sign-in dialog showing " + status);
        }

        /// <summary>
        /// The default is the status text of a dialog that has not started. The click is made on
        /// the dialog's thread, and the method returns without waiting for the sign-in to finish.
        /// </summary>
        internal static void SignInThroughDialog(string status = "Let's get started")
        {
            LoginDialog dialog = WaitForDialog(status);
            dialog.Invoke((Action)(() => dialog.SignInButton.PerformClick()));
        }

        /// <summary>
        /// Gives each Manager its own settings and RecordingEvents, with single sign-on skipped, so
        /// these tests leave the static Configure alone.
        /// </summary>
        private ConfigurationBundle Bundle(string firmId)
        {
            return new ConfigurationBundle { Url = server.BaseUrl, FactorsUrl = server.BaseUrl + "api/mfa/v1/factors", firmId = firmId, applicationName = "Migration", SkipSingleSignOn = true, Callback = new RecordingEvents() };
        }

        [Fact]
        public void ConfigureSignsInThroughTheDialogThenGivesAndRevokesTokens()
        {
            // Configure's settings are static and must be in place before Run reads them.
            var events = new RecordingEvents();
            Configure.Url = server.BaseUrl;
            Configure.firmId = "F100";
            Configure.applicationName = "Migration";
            Configure.SkipSingleSignOn = true;
            Configure.Callback = events;

            // Run does not return until the dialog is dealt with, so it runs on a pool thread
            // while this thread clicks.
            Task run = Task.Run(() => Configure.Run());
            SignInThroughDialog();
            Assert.True(run.Wait(30000));

            Assert.Equal(AnnId, events.Username);
            string token = Configure.GetSolbenorToken(false);
            Assert.False(string.IsNullOrEmpty(token));
            // The token the getter returns is the same one the host was given through
            // UDSLongTokenUpdated.
            Assert.Equal(events.UDSLongToken, token);
            Assert.Equal(token, Configure.GetSolbenorTokenSilently());
            Assert.True(Configure.ValidateSolbenorToken(token));
            // A string the server never issued fails validation instead of throwing.
            Assert.False(Configure.ValidateSolbenorToken("not-a-token"));
            Assert.True(Configure.ValidateSolbenorJwtToken(Configure.GetSolbenorJwtToken(false)));
            Assert.False(string.IsNullOrEmpty(Configure.GetCiamAccessToken(false)));

            // A fresh token replaces the old one and is reported to the host again.
            string fresh = Configure.GetSolbenorTokenFresh();
            Assert.NotEqual(token, fresh);
            Assert.Equal(fresh, events.UDSLongToken);

            // A keyed set starts with no tokens of its own, so it signs in separately.
            string key = Configure.GenerateKey();
            // The silent keyed getter returns empty for a key with no sign-in instead of opening a
            // dialog.
            Assert.Equal(string.Empty, Configure.GetUniqueSolbenorTokenByKeySilently(key));
            // The non-silent keyed getter opens a second dialog, so it runs on a task while this
            // thread clicks.
            Task<string> keyed = Task.Run(() => Configure.GetUniqueSolbenorTokenByKey(key, false));
            SignInThroughDialog();
            Assert.True(keyed.Wait(30000));
            // The keyed set holds its own token, different from the main one.
            Assert.NotEqual(fresh, keyed.Result);
            Assert.True(Configure.ValidateSolbenorToken(keyed.Result));
            // Revoking the set makes its token invalid on the server.
            Assert.True(Configure.RevokeUniqueTokenSet(key));
            Assert.False(Configure.ValidateSolbenorToken(keyed.Result));
            // A second revoke of the same key returns false.
            Assert.False(Configure.RevokeUniqueTokenSet(key));

            // Logout shows a signed-out dialog; the test closes that dialog before it waits on the
            // task.
            Task logout = Task.Run(() => Configure.Logout());
            LoginDialog signedOut = WaitForDialog("You're signed out");
            // Clearing the token can lag behind the dialog appearing, so this polls for up to
            // about 10 seconds.
            for (int i = 0; i < 100 && Configure.GetSolbenorTokenSilently() != string.Empty; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(string.Empty, Configure.GetSolbenorTokenSilently());
            // After logout, the token refreshed earlier is no longer valid either.
            Assert.False(Configure.ValidateSolbenorToken(fresh));
            signedOut.Invoke((Action)(() => signedOut.Close()));
            Assert.True(logout.Wait(30000));
        }

        [Fact]
        public void ASilentGetterBeforeSignInIsEmptyAndARefusedFirmShowsTheError()
        {
            // The server refuses firm F999, and its error message names the firm.
            var manager = new Manager(Bundle("F999"));
            // Before any sign-in, both silent getters return empty strings and open no dialog.
            Assert.Equal(string.Empty, manager.GetSolbenorToken(false, silent: true));
            Assert.Equal(string.Empty, manager.GetAuth0AccessToken(false, silent: true));

            Task run = Task.Run(() => manager.Run(LaunchReason.InitialLogin));
            SignInThroughDialog();
            // After the click, the same dialog switches to its error status.
            LoginDialog dialog = WaitForDialog("Something went wrong");

            Assert.Contains("F999", (string)dialog.Invoke((Func<string>)(() => dialog.ErrorMessage)));
            // The error status shows the details link and relabels the button "Try again".
            Assert.True((bool)dialog.Invoke((Func<bool>)(() => dialog.linkDetails.Visible && dialog.SignInButton.Text == "Try again")));
            // Closing the dialog lets Run return.
            dialog.Invoke((Action)(() => dialog.Close()));
            Assert.True(run.Wait(30000));
            // A refused sign-in leaves no token behind.
            Assert.Equal(string.Empty, manager.GetSolbenorToken(false, silent: true));
        }

        [Fact]
        public void InactivitySignsOutAndAsksToSignInAgain()
        {
            ConfigurationBundle bundle = Bundle("F100");
            // Four seconds without activity, checked each second, signs out within about five
            // seconds, well inside WaitForDialog's 30 seconds.
            bundle.InactivityTimeoutSeconds = 4;
            bundle.InactivityTimeoutCheckSeconds = 1;
            var manager = new Manager(bundle);

            Task run = Task.Run(() => manager.Run(LaunchReason.InitialLogin));
            SignInThroughDialog();
            Assert.True(run.Wait(30000));
            // Run writes the long token into the bundle it was given.
            Assert.False(string.IsNullOrEmpty(bundle.UDSLongToken));

            // The embedded newline matches the label's two-line text exactly.
            LoginDialog dialog = WaitForDialog("You've been signed out\ndue to inactivity");
            Assert.Equal(string.Empty, manager.GetSolbenorToken(false, silent: true));
            dialog.Invoke((Action)(() => dialog.Close()));
        }

        [Fact]
        public void MfaEscalationNeedsAFactor()
        {
            // The elevated request for cara needs two dialogs, one after the other, before it
            // returns a token.
            server.Server.BrowserUser = "cara@cedar.example";
            var cara = new Manager(Bundle("F300"));
            // A non-silent elevated request opens dialogs, so it runs on a task.
            Task<string> elevated = Task.Run(() => cara.GetSolbenorToken(isElevatedOperation: true, silent: false));
            SignInThroughDialog();
            SignInThroughDialog();
            Assert.True(elevated.Wait(30000));
            Assert.True(cara.ValidateSolbenorToken(elevated.Result));

            server.Server.BrowserUser = "ann@alder.example";
            var ann = new Manager(Bundle("F100"));
            Task<string> refused = Task.Run(() => ann.GetSolbenorToken(isElevatedOperation: true, silent: false));
            SignInThroughDialog();
            Assert.True(refused.Wait(30000));
            // For ann the escalation is refused and the getter returns an empty string instead of
            // throwing.
            Assert.Equal(string.Empty, refused.Result);

            // Before the shared manager exists, as in a fresh AppDomain, the escalation is refused.
            AppDomain domain = AppDomain.CreateDomain("mfa", null, new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(typeof(AuthenticatorTests).Assembly.Location) });
            try
            {
                domain.DoCallBack(RunSharedEscalation);
                // The boxed bool crosses back from the other domain through GetData.
                Assert.Equal(false, domain.GetData("escalated"));
            }
            finally
            {
                // Unloading in finally keeps a failed assertion from leaving the domain loaded.
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void AlternateAuthenticationSignsTheBundleIn()
        {
            ConfigurationBundle bundle = Bundle("F100");
            // Logout is not an accepted launch reason; the call throws at once on this thread,
            // before any dialog opens.
            Assert.Throws<ArgumentOutOfRangeException>(() => AlternateAuthenticationInstance.LaunchAlternateAuthentication(bundle, AlternateAuthenticationFlags.None, LaunchReason.Logout));

            // Launching with the AlternateAuthentication reason opens the dialog, so it runs on a
            // task.
            Task<IAlternateAuthenticationLifetime> launch = Task.Run(() => AlternateAuthenticationInstance.LaunchAlternateAuthentication(bundle, AlternateAuthenticationFlags.NoTimeoutBehavior, LaunchReason.AlternateAuthentication));
            SignInThroughDialog();
            Assert.True(launch.Wait(30000));
            // The lifetime returned is the Manager itself, and it accepts the token written into
            // the bundle.
            Assert.True(((Manager)launch.Result).ValidateSolbenorToken(bundle.UDSLongToken));
            // The NoTimeoutBehavior flag shows up on the bundle as SuppressTimeout.
            Assert.True(bundle.SuppressTimeout);
        }

        [Fact]
        public void SingleSignOnHandsOverThroughTheEnvironmentUntamperedAndInTime()
        {
            // The environment variable through which a signed-in process hands its sign-in to
            // processes that read it.
            const string variable = "CyvaVio.Authenticator.Desktop:SingleSignOn:Persisted";
            ConfigurationBundle bundle = Bundle("F100");
            var manager = new Manager(bundle);
            Task run = Task.Run(() => manager.Run(LaunchReason.InitialLogin));
            SignInThroughDialog();
            Assert.True(run.Wait(30000));

            // The reading side: another process of this user, here with this process's keys gone.
            string usernameKey = "activelogin-username:" + Process.GetCurrentProcess().Id;
            // UserData is the per-user key store kept in Auth.json, whose path is built further
            // down.
            var userData = new UserData();
            // The reader needs single sign-on turned on, unlike the bundle this process signed in
            // with.
            bundle.SkipSingleSignOn = false;
            var reader = new SingleSignOn(userData, bundle);
            // Plays another process: it drops this process's own key, so only the variable can
            // sign it in, sets the variable, lets the reader accept or reject it, and returns the
            // stored username, which is empty when rejected.
            Func<string, string> inherit = persisted =>
            {
                reader.RemoveThisSingleSignOnKey();
                Environment.SetEnvironmentVariable(variable, persisted);
                reader.IsAlreadyAuthenticated(out _, out _, out _);
                return userData.Get(usernameKey);
            };

            // A lifetime of 60000 keeps the handoff valid when it is read below.
            manager.EnvVarPersistSingleSignOn(60000);
            string handed = Environment.GetEnvironmentVariable(variable);
            Assert.False(string.IsNullOrEmpty(handed));
            // Decodes the handed value, swaps ann's id for another, and encodes it again, so the
            // reader must reject a value changed after it was written.
            string tampered = Convert.ToBase64String(Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(Convert.FromBase64String(handed)).Replace(AnnId, "someone-else")));
            // A lifetime of 1 followed by a 50 ms sleep leaves a handoff that has already expired
            // when it is read.
            manager.EnvVarPersistSingleSignOn(1);
            Thread.Sleep(50);
            string expired = Environment.GetEnvironmentVariable(variable);

            Assert.Equal(AnnId, inherit(handed));
            // Reading a handoff clears the variable, so it can be used only once.
            Assert.True(string.IsNullOrEmpty(Environment.GetEnvironmentVariable(variable)));
            // A value changed after it was written signs nobody in.
            Assert.Equal(string.Empty, inherit(tampered));
            // An expired value signs nobody in either.
            Assert.Equal(string.Empty, inherit(expired));

            // The keys file rewritten by another process is read again.
            userData.Set("probe", "first");
            Assert.Equal("first", userData.Get("probe"));
            // The key store lives under the user's roaming AppData.
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CyvaVio", "Authenticator.Desktop", "Auth.json");
            // Rewrites the file directly, as another process would.
            File.WriteAllText(file, File.ReadAllText(file).Replace("\"first\"", "\"second\""));
            // Get reads the file again instead of returning a value it kept.
            Assert.Equal("second", userData.Get("probe"));
            // Removes the probe key so it does not stay in the user's file.
            userData.Remove("probe");
        }

        [Fact]
        public void SettingsRules()
        {
            // Region "US" selects the csdesktop service provider.
            Assert.Equal("csdesktop", new ConfigurationBundle { Region = "US" }.ServiceProvider);
            // The environment is chosen from the URL's host, so a "qed." prefix gives Qed.
            Assert.Equal(EnvironmentEnum.Qed, Manager.GetEnvironmentViaUrl("https://qed.login-service.example/"));
            Assert.False(Manager.IsNonProdEnvironment(Manager.GetEnvironmentViaUrl("https://login-service.example/")));
            // The fixture's base URL counts as a non-production environment.
            Assert.True(Manager.IsNonProdEnvironment(Manager.GetEnvironmentViaUrl(server.BaseUrl)));

            // Configure reads its environment overrides once, so a fresh AppDomain reads them.
            Environment.SetEnvironmentVariable("CyvaVio.Authenticator.Desktop:Config:InactivityTimeoutSeconds", "600");
            // "ten" is not a number, so the force-login timeout falls back to 86400 seconds, one
            // day, while the 600 override is used.
            Environment.SetEnvironmentVariable("CyvaVio.Authenticator.Desktop:Config:ForceLoginTimeoutSeconds", "ten");
            // Environment variables belong to the whole process, so the new domain sees the values
            // set above, and its Configure reads them for the first time.
            AppDomain domain = AppDomain.CreateDomain("settings", null, new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(typeof(AuthenticatorTests).Assembly.Location) });
            try
            {
                domain.DoCallBack(ReadTimeouts);
                // Both timeouts come back as longs.
                Assert.Equal(600L, domain.GetData("inactivity"));
                Assert.Equal(86400L, domain.GetData("force"));
            }
            finally
            {
                AppDomain.Unload(domain);
                // Clearing the overrides keeps them from reaching other tests or later domains.
                Environment.SetEnvironmentVariable("CyvaVio.Authenticator.Desktop:Config:InactivityTimeoutSeconds", null);
                Environment.SetEnvironmentVariable("CyvaVio.Authenticator.Desktop:Config:ForceLoginTimeoutSeconds", null);
            }
        }

        /// <summary>
        /// Runs in the fresh domain, where Configure was never set up, so there is no shared
        /// manager to escalate with; the result is left for the calling domain.
        /// </summary>
        private static void RunSharedEscalation()
        {
            AppDomain.CurrentDomain.SetData("escalated", Configure.RunMFAPrivilegeEscalation());
        }

        /// <summary>
        /// Runs in the fresh domain, where this is the first read of Configure's timeouts.
        /// </summary>
        private static void ReadTimeouts()
        {
            AppDomain.CurrentDomain.SetData("inactivity", Configure.InactivityTimeoutSeconds);
            AppDomain.CurrentDomain.SetData("force", Configure.ForceLoginTimeoutSeconds);
        }
    }
}
