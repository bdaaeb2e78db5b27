/*
 * Calls the authenticator's static Configure API in sequence from a console entry point and prints
 * each result. Settings and the HostEvents callback are set first, because every later call relies
 * on the sign-in done by Configure.Run. Tokens are printed through Short, which shows at most 16
 * characters.
 */
using System;
using CyvaVio.Authenticator.Desktop;

namespace Examples
{
    /// <summary>
    /// The authenticator as a host program calls it: settings, sign-in through the dialog, tokens
    /// and their validation, a keyed token set, MFA, logout and the offline password generator.
    /// Each dialog or message box waits for the user; the signed-out dialog of Logout closes once
    /// the user signs back in.
    /// </summary>
    public static class AuthenticatorExample
    {
        public static int Run(string[] args)
        {
            // Wrong argument count returns exit code 2 before anything is configured.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: Examples.exe authenticator <serverUrl> <firmId>");
                return 2;
            }

            Configure.Url = args[0];
            // TrimEnd removes a trailing slash from the server argument, so no doubled slash
            // appears before "api".
            Configure.FactorsUrl = args[0].TrimEnd('/') + "/api/mfa/v1/factors";
            Configure.firmId = args[1];
            Configure.applicationName = "Examples";
            Configure.Callback = new HostEvents();

            Configure.Run();
            string token = Configure.GetSolbenorToken(false);
            string jwt = Configure.GetSolbenorJwtToken(false);
            Console.WriteLine("GetSolbenorToken = " + Short(token));
            Console.WriteLine("GetSolbenorTokenSilently = " + Short(Configure.GetSolbenorTokenSilently()));
            Console.WriteLine("GetSolbenorJwtToken = " + Short(jwt));
            Console.WriteLine("GetCiamAccessToken = " + Short(Configure.GetCiamAccessToken(false)));
            Console.WriteLine("GetCiamAccessTokenSilently = " + Short(Configure.GetCiamAccessTokenSilently()));
            Console.WriteLine("ValidateSolbenorToken = " + Configure.ValidateSolbenorToken(token));
            Console.WriteLine("ValidateSolbenorJwtToken = " + Configure.ValidateSolbenorJwtToken(jwt));
            string fresh = Configure.GetSolbenorTokenFresh();
            // Arguments are evaluated left to right, so the fresh token is validated after it is
            // printed in shortened form.
            Console.WriteLine("GetSolbenorTokenFresh = {0}, validates {1}", Short(fresh), Configure.ValidateSolbenorToken(fresh));

            string key = Configure.GenerateKey();
            string unique = Configure.GetUniqueSolbenorTokenByKey(key, false);
            Console.WriteLine("GetUniqueSolbenorTokenByKey({0}) = {1}, validates {2}", key, Short(unique), Configure.ValidateSolbenorToken(unique));
            // RevokeUniqueTokenSet runs before the second argument is evaluated, so the printed
            // validation is that of the token after revocation.
            Console.WriteLine("RevokeUniqueTokenSet = {0}, token validates {1}", Configure.RevokeUniqueTokenSet(key), Configure.ValidateSolbenorToken(unique));

            Console.WriteLine("RunMFAPrivilegeEscalation = " + Configure.RunMFAPrivilegeEscalation());

            // The token is captured before Logout so its validity can be checked afterwards.
            string held = Configure.GetSolbenorTokenSilently();
            Configure.Logout();
            Console.WriteLine("Logout: token held before validates {0}, GetSolbenorTokenSilently = {1}", Configure.ValidateSolbenorToken(held), Short(Configure.GetSolbenorTokenSilently()));

            Configure.RunPasswordGenerator();
            Console.WriteLine("GetLastError = " + Configure.GetLastError());
            // Returns 0 whatever the printed results were.
            return 0;
        }

        private static string Short(string token)
        {
            // A 40-character token prints as its first 16 characters followed by "... (40 chars)";
            // a shorter one prints whole before the count.
            return string.IsNullOrEmpty(token) ? "(empty)" : token.Substring(0, Math.Min(16, token.Length)) + "... (" + token.Length + " chars)";
        }

        /// <summary>
        /// Prints what the authenticator tells the host program.
        /// </summary>
        private class HostEvents : IEventsV2
        {
            public void LoginDialogOpening() { Console.WriteLine("event: LoginDialogOpening"); }

            public void LoginDialogClosed() { Console.WriteLine("event: LoginDialogClosed"); }

            public void UPValidatedNoPersist(string username, string password) { Console.WriteLine("event: UPValidatedNoPersist " + username); }

            public void LoginSucceeded(string username, object loginData) { Console.WriteLine("event: LoginSucceeded " + username); }

            public void LoginSucceededWithJWT(string username, object loginData, string jwt) { Console.WriteLine("event: LoginSucceededWithJWT " + username); }

            public void UDSLongTokenUpdated(string UDSLongToken) { Console.WriteLine("event: UDSLongTokenUpdated " + Short(UDSLongToken)); }

            /// <summary>
            /// Answers false to every request to end the application.
            /// </summary>
            public bool CanTerminateApplication() { return false; }

            public void TerminateApplication() { Console.WriteLine("event: TerminateApplication"); }
        }
    }
}
