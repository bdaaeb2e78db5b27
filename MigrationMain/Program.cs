/*
 * Runs sign-in, authorization and migration in turn on the main thread, each stage starting only
 * if the one before it succeeded. SignIn sets the static Configure settings and blocks in
 * Configure.Run. Authorize then gets an AuthResponse, asking the user for a linked account when
 * the response needs one. Migrate exports drawers and uploads each through services whose HTTP
 * client factory is built over the same authorization service. Async service calls are run to
 * completion through Task.Run and GetResult.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyvaVio.Authenticator.Desktop;
using FileCabinetExport.Common;
using FileCabinetExport.Helpers;
using FileCabinetExport.Services;
using log4net;
using log4net.Config;
using LorbeNix.Common;
using LorbeNix.DomainModel;
using LorbeNix.Dto;
using LorbeNix.Dto.Authorization;
using LorbeNix.Extension;
using LorbeNix.Factory;
using LorbeNix.Repository;
using LorbeNix.Services;
using MigrationMain.Common;

namespace MigrationMain
{
    /// <summary>
    /// Signs the user in, exports the chosen FileCabinet CS drawers and uploads each one to
    /// Solbenor as a migration.
    /// </summary>
    static class Program
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// Windows Forms dialogs and message boxes shown on this thread need a single-threaded
        /// apartment.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Loads the log4net settings from the application configuration before the first Log
            // call, so the start message is written.
            XmlConfigurator.Configure();
            Log.Info(LogStrings.RunApp);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            try
            {
                // A false result skips everything else, and the program logs its close without
                // showing a message.
                if (SignIn(new CiamEventsHandler(), ConfigurationManager.AppSettings["AuthenticatorUrl"]))
                {
                    string solbenorDomain = ConfigurationManager.AppSettings["SolbenorDomain"];
                    CiamAuthService authService = new CiamAuthService(new SolbenorDomainService(solbenorDomain), new AuthRepository());
                    AuthResponse auth = Authorize(authService, ChooseLinkedAccount);
                    if (auth != null)
                    {
                        Migrate(solbenorDomain, authService, auth);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures from every stage, including authorization and service
                // construction, but not per-drawer upload errors, which Migrate handles itself.
                Log.Error(LogStrings.ProblemDuringMigration, ex);
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            Log.Info(LogStrings.CloseApp);
        }

        /// <summary>
        /// Runs the authenticator's sign-in; false when the user quit or did not sign in.
        /// </summary>
        internal static bool SignIn(CiamEventsHandler events, string authenticatorUrl)
        {
            // Configure is static, so all of these settings must be in place before Run is called.
            Configure.Url = authenticatorUrl;
            Configure.Callback = events;
            Configure.applicationName = "FileCabinet CS to Solbenor Migration";
            Configure.Run();
            // events is the registered Callback, and its two flags are read only after Run has
            // returned.
            return events.LoginSuccess && !events.CloseAppFlag;
        }

        /// <summary>
        /// Authorizes with the authenticator's token; a user with several linked accounts picks
        /// one, which signs in again. Null when none is picked or the authorization fails.
        /// </summary>
        internal static AuthResponse Authorize(IAuthService authService, Func<AuthResponse, LinkedAccount> chooseAccount)
        {
            authService.InitializeAuthorizeUpload(null, null, new CredentialsModel());
            // Task.Run moves the async call off this thread, so its awaits do not need the thread
            // blocked here in GetResult, which rethrows the original exception.
            AuthResponse auth = Task.Run(() => authService.GetSolbenorAuthorizationAsync()).GetAwaiter().GetResult();

            if (auth.NeedsAccountSelection)
            {
                LinkedAccount account = chooseAccount(auth);
                if (account == null)
                {
                    return null;
                }

                // The second call carries the chosen account's ids and the long token from the
                // first response, so the repeated authorization is for that account.
                authService.InitializeAuthorizeUpload(new LinkedAccountCredentialsModel
                {
                    LinkedAccountId = account.Id,
                    CompanyId = account.CompanyId,
                    ContactId = account.ContactId,
                    UserId = account.UserId,
                    LongToken = auth.LongToken
                }, null, null);
                auth = Task.Run(() => authService.GetSolbenorAuthorizationAsync()).GetAwaiter().GetResult();
            }

            // Checked on both paths, so a failed re-authorization after choosing an account also
            // ends here.
            if (string.IsNullOrEmpty(auth.LongToken))
            {
                Log.Error(LogStrings.InvalidCredentialsError + " " + auth.ErrorMsg);
                MessageBox.Show(LogStrings.InvalidCredentialsError, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }

            return auth;
        }

        private static LinkedAccount ChooseLinkedAccount(AuthResponse auth)
        {
            SortableBindingCollection<LinkedAccount> accounts = new SortableBindingCollection<LinkedAccount>();
            foreach (AuthLinkedAccountUser user in auth.LinkedAccounts)
            {
                // Every entry is built with the signed-in user's id from the same response.
                accounts.Add(new LinkedAccount(user, auth.UserId));
            }

            using (LinkedAccountsDialog dialog = new LinkedAccountsDialog(accounts))
            {
                // The return value, including SelectedAccount, is read before the using block
                // disposes the dialog.
                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedAccount : null;
            }
        }

        /// <summary>
        /// Exports each selected drawer that fits on the disk, then creates, uploads and marks a
        /// migration for each; the export folder is cleared at the end.
        /// </summary>
        private static void Migrate(string solbenorDomain, IAuthService authService, AuthResponse auth)
        {
            FileCabinetExportService exportService = new FileCabinetExportService();
            // A null list returns before any export, so the export folder is not cleared in that
            // case.
            List<ExportClient> clients = exportService.LaunchExportExe();
            if (clients == null)
            {
                return;
            }

            Log.Info(LogStrings.ExportingClients);
            // Read once and used both for the disk-space check and for the final clearing.
            string exportLocation = exportService.ExportLocation();
            List<ExportClient> exported = new List<ExportClient>();
            foreach (ExportClient client in clients)
            {
                // The size is stored on the client first because the disk-space check receives the
                // whole client.
                client.DrawerSizeInBytes = exportService.GetDrawerSizeInBytes(client.ClientId);
                // A drawer for which this check returns true is neither exported nor uploaded, and
                // nothing is logged for it.
                if (exportService.CheckAvailableDiskSpaceForExport(exportLocation, client))
                {
                    continue;
                }

                if (exportService.ExportThisDrawer(client.ClientId))
                {
                    exported.Add(client);
                }
                else
                {
                    Log.Error(LogStrings.ClientExportError + " " + client.ClientId);
                }
            }

            ICustomHttpClientFactory httpClientFactory = new CustomHttpClientFactory(authService);
            IUploadService uploadService = new TaxClientUploadService(
                new TaxSessionBindingsDomainService(solbenorDomain, new TaxSessionBindingsRepository(), httpClientFactory),
                new TaxClientUploadRepository(httpClientFactory),
                new ClientStorageService(new ClientStorageRepository(httpClientFactory)));

            // Indexed below by the loop counter, so the list needs at least one entry per exported
            // drawer.
            List<MigrationOptions> options = ExportClientsToMigrationOptions.GetMigrationOptions(exported.Count);
            for (int i = 0; i < exported.Count; i++)
            {
                ExportClient client = exported[i];
                try
                {
                    ClientInfo clientInfo = new ClientInfo { ClientId = client.ClientId, ClientName = client.ClientName, SourceEntityId = client.ClientId };
                    // The lambda reads i when it runs; it gets this drawer's options only because
                    // GetResult blocks until the task ends, before i advances.
                    ClientUploadProperty migration = Task.Run(() => uploadService.CreateFcMigrationAsync(new[] { clientInfo }, auth, options[i])).GetAwaiter().GetResult();
                    // The separator is appended to the exported path, and a result of 0 sent units
                    // counts as a failed upload.
                    long sent = Task.Run(() => uploadService.UploadFolderAsync(false, client.PathToExportedClient + Path.DirectorySeparatorChar, migration.FileUploadRefLink, CancellationToken.None)).GetAwaiter().GetResult();
                    if (sent == 0)
                    {
                        // Throwing sends this drawer into the catch below, so its migration is
                        // never marked Uploaded.
                        throw new SolbenorMigrateAppException("nothing was uploaded from " + client.PathToExportedClient);
                    }
                    // The server status is set first; the local flag and the FileCabinet status
                    // follow only if that call succeeded.
                    Task.Run(() => uploadService.SetStatusFcMigration(migration.MigrationId, "Uploaded")).GetAwaiter().GetResult();
                    client.IsUploaded = true;
                    FileCabinetHelper.SendFcabMigrationStatus(client.ClientId, "Uploaded");
                }
                catch (Exception ex)
                {
                    // The error is reported and the loop goes on with the next drawer.
                    Log.Error(LogStrings.ProblemDuringMigration + " " + client.ClientId, ex);
                    MessageBox.Show(LogStrings.ProblemDuringMigration + ": " + client.ClientName, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            Log.Info(LogStrings.ClearingFolder);
            // Runs after the loop, whether or not each upload succeeded.
            uploadService.ClearSourceFolder(exportLocation);
        }
    }
}
