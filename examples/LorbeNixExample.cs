/*
 * Signs in and uploads in a fixed order. It signs in with the email and password. If the answer
 * asks for an account choice, it signs in again as the first active linked account, reusing the
 * user id and long token from the first answer. Next it builds the upload service on the signed-in
 * AuthService and prints the documents constraints. Then, for each client subfolder in name order,
 * it creates a migration, uploads the folder and marks it Uploaded when bytes were sent.
 * ClearSourceFolder runs last, once every folder has been tried.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LorbeNix.DomainModel;
using LorbeNix.Dto;
using LorbeNix.Dto.Authorization;
using LorbeNix.Extension;
using LorbeNix.Factory;
using LorbeNix.Repository;
using LorbeNix.Services;

namespace Examples
{
    /// <summary>
    /// Signs in to Solbenor with an email and password, then uploads each client subfolder of an
    /// export folder as one migration of a batch and clears the folder.
    /// </summary>
    public static class LorbeNixExample
    {
        public static int Run(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("Usage: Examples.exe lorbenix <serverPort> <email> <password> <exportFolder>");
                return 2;
            }

            // GetAwaiter().GetResult() blocks until the sign-in and uploads finish and rethrows a
            // failure as its own exception, not wrapped in an AggregateException.
            return RunAsync("http://localhost:" + args[0], args[1], args[2], args[3]).GetAwaiter().GetResult();
        }

        private static async Task<int> RunAsync(string domain, string email, string password, string exportFolder)
        {
            var authService = new AuthService(new SolbenorDomainService(domain), new AuthRepository());
            // This first call fills only the third argument, with the credentials; the later
            // linked-account call fills only the first.
            authService.InitializeAuthorizeUpload(null, null, new CredentialsModel(email, password));
            AuthResponse auth = await authService.GetSolbenorAuthorizationAsync();
            Console.WriteLine("Sign-in: {0}, user {1}, company {2}, contact {3}, {4}", (int)auth.StatusCode, auth.UserId, auth.CompanyId, auth.ContactId, auth.ErrorMsg);
            // LinkedAccounts may be null in the answer; the empty list then skips the loop.
            foreach (AuthLinkedAccountUser account in auth.LinkedAccounts ?? new List<AuthLinkedAccountUser>())
            {
                Console.WriteLine("  linked account {0} \"{1}\" company {2} ({3}) contact {4}, home {5}, active {6}",
                    account.AccountId, account.Nickname, account.CompanyId, account.CompanyName, account.ContactId, account.IsHome, account.IsActive);
            }

            if (auth.NeedsAccountSelection)
            {
                // First throws InvalidOperationException when no linked account is active, so a
                // selection answer with only inactive accounts ends the run with an exception.
                AuthLinkedAccountUser chosen = auth.LinkedAccounts.First(a => a.IsActive);
                authService.InitializeAuthorizeUpload(new LinkedAccountCredentialsModel
                {
                    LinkedAccountId = chosen.AccountId,
                    CompanyId = chosen.CompanyId,
                    ContactId = chosen.ContactId,
                    UserId = auth.UserId,
                    LongToken = auth.LongToken
                }, null, null);
                // auth is replaced by the second answer, and that answer is what each
                // CreateFcMigrationAsync call receives.
                auth = await authService.GetSolbenorAuthorizationAsync();
                Console.WriteLine("Linked account {0}: {1}, company {2}", chosen.AccountId, (int)auth.StatusCode, auth.CompanyId);
            }

            // The service's LongToken is checked rather than the answer, so a failed sign-in ends
            // with exit code 1 after its status has been printed.
            if (string.IsNullOrEmpty(authService.LongToken))
            {
                return 1;
            }

            // One factory built on the signed-in AuthService is shared by all three repositories.
            var httpClientFactory = new CustomHttpClientFactory(authService);
            IUploadService uploadService = new TaxClientUploadService(
                new TaxSessionBindingsDomainService(domain, new TaxSessionBindingsRepository(), httpClientFactory),
                new TaxClientUploadRepository(httpClientFactory),
                new ClientStorageService(new ClientStorageRepository(httpClientFactory)));

            DocumentsConstraintsV1Dto constraints = await uploadService.GetConstraints();
            Console.WriteLine("Constraints: upload {0}..{1} bytes, file name {2}..{3}, converted [{4}], unconverted [{5}]",
                constraints.MinUploadSize, constraints.MaxUploadSize, constraints.MinFileNameSize, constraints.MaxFileNameSize,
                string.Join(",", constraints.ConvertedTypes), string.Join(",", constraints.UnconvertedTypes));

            // Sorting gives a repeatable order, so options[i] always goes with the same folder;
            // with no subfolders the loop is skipped, but the folder is still cleared.
            string[] clientFolders = Directory.GetDirectories(exportFolder).OrderBy(f => f).ToArray();
            List<MigrationOptions> options = ExportClientsToMigrationOptions.GetMigrationOptions(clientFolders.Length);
            for (int i = 0; i < clientFolders.Length; i++)
            {
                string client = Path.GetFileName(clientFolders[i]);
                var clientInfo = new ClientInfo { ClientId = client, ClientName = client, SourceEntityId = client };
                // Each migration carries exactly one client, named after its folder.
                ClientUploadProperty migration = await uploadService.CreateFcMigrationAsync(new[] { clientInfo }, auth, options[i]);
                Console.WriteLine("Migration {0} for {1}: {2}, batch {3} {4}", migration.MigrationId, client, migration.MigrationStatus, options[i].BatchId, options[i].BatchSign);

                // The storage repository zips the files of the folder holding the path it is given.
                long sent = await uploadService.UploadFolderAsync(false, clientFolders[i] + Path.DirectorySeparatorChar, migration.FileUploadRefLink, CancellationToken.None);
                Console.WriteLine("  uploaded {0} bytes to {1}", sent, migration.FileUploadRefLink);
                // Zero bytes counts as a failed upload: that migration's status is left unchanged
                // and the next folder is tried.
                if (sent == 0)
                {
                    Console.WriteLine("  nothing was uploaded: {0} failed", client);
                    continue;
                }

                await uploadService.SetStatusFcMigration(migration.MigrationId, "Uploaded");
                Console.WriteLine("  status set to Uploaded");
            }

            uploadService.ClearSourceFolder(exportFolder);
            // Whether the folder still exists is the only sign of what ClearSourceFolder did.
            Console.WriteLine("ClearSourceFolder({0}): folder {1}", exportFolder, Directory.Exists(exportFolder) ? "kept (no fcabexport.log)" : "deleted");
            return 0;
        }
    }
}
