/*
 * Receives authenticator callbacks and keeps their outcome in properties for the caller to read:
 * the latest long token, whether either login-success callback fired, and whether termination was
 * requested. All other callbacks do nothing.
 */
using CyvaVio.Authenticator.Desktop;
using System.Windows.Forms;

namespace MigrationMain
{
    class CiamEventsHandler : IEventsV2
    {
        #region Public Properties
        public string UDSLongToken { get; private set; }
        public bool LoginSuccess { get; private set; } = false;
        public bool CloseAppFlag { get; private set; } = false;
        #endregion
        /// <summary>
        /// Each call overwrites the stored token, so only the most recent value is kept.
        /// </summary>
        public void UDSLongTokenUpdated(string token)
        {
            UDSLongToken = token;
        }
        #region Implementation of Events methods
        /// <summary>
        /// Always agrees to termination.
        /// </summary>
        public bool CanTerminateApplication() { return true; }
        public void LoginDialogClosed() { }
        public void LoginDialogOpening() { }
        public void LoginSucceeded(string username, object loginData)
        {
            LoginSuccess = true;
        }
        public void LoginSucceededWithJWT(string username, object loginData, string jwt)
        {
            // Same effect as LoginSucceeded; the JWT is not stored.
            LoginSuccess = true;
        }
        public void TerminateApplication() { CloseAppFlag = true; }
        public void UPValidatedNoPersist(string username, string password) { }
        #endregion
    }



}
