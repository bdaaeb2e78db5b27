namespace CyvaVio.Authenticator.Desktop
{
    /// <summary>
    /// The sign-in notifications that a host program receives through Configure.Callback.
    /// </summary>
    public interface Events
    {
        void LoginDialogOpening();

        void LoginDialogClosed();

        void UPValidatedNoPersist(string username, string password);

        void LoginSucceeded(string username, object loginData);

        void LoginSucceededWithJWT(string username, object loginData, string jwt);

        bool CanTerminateApplication();

        void TerminateApplication();
    }

    /// <summary>
    /// Events, and the UDS long token each time the sign-in gives a new one.
    /// </summary>
    public interface IEventsV2 : Events
    {
        void UDSLongTokenUpdated(string UDSLongToken);
    }
}
