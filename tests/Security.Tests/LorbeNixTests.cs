/*
 * Runs LorbeNix's sign-in, session-binding and upload services against the shared server fixture,
 * using their own repositories and the authenticated HttpClient made by CustomHttpClientFactory.
 * Most tests sign in as ann first and hand that auth service to the factory, so every request
 * carries ann's long token and can renew it after a 401. InitializeAuthorizeUpload takes
 * linked-account credentials, an impersonation model and email credentials, and the tests show
 * which one is used when more than one is given. Upload results are checked by reading the
 * fixture's upload folder and its stored migrations directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using LorbeNix.Common;
using LorbeNix.DomainModel;
using LorbeNix.Dto;
using LorbeNix.Dto.Authorization;
using LorbeNix.Extension;
using LorbeNix.Factory;
using LorbeNix.Repository;
using LorbeNix.Services;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// LorbeNix's jobs through its own classes against the stand-in Solbenor server.
    /// </summary>
    [Collection("server")]
    public class LorbeNixTests
    {
        /// <summary>
        /// User ids the server reports for ann and cara, compared with what sign-in and
        /// impersonation return.
        /// </summary>
        private const string AnnId = "5b0c2c1e-0a11-4c55-9a01-000000000001";
        private const string CaraId = "5b0c2c1e-0a11-4c55-9a01-000000000003";
        private readonly SolbenorServerFixture fixture;
        private readonly string domain;

        public LorbeNixTests(SolbenorServerFixture fixture)
        {
            this.fixture = fixture;
            // BaseUrl ends in a slash, and paths are joined as domain + "/...", so trimming avoids
            // a double slash.
            domain = fixture.BaseUrl.TrimEnd('/');
        }

        [Fact]
        public async Task SignInWithEmailAndPassword()
        {
            var ann = NewAuthService();
            // Only email credentials are given, so this is a plain password sign-in.
            ann.InitializeAuthorizeUpload(null, null, new CredentialsModel("ann@alder.example", "Alder-Pass-1"));
            Assert.True(await ann.Authorized());
            // A successful sign-in answers 201 Created.
            Assert.Equal(HttpStatusCode.Created, ann.Auth.StatusCode);
            Assert.Equal(AnnId, ann.Auth.UserId);
            Assert.Equal("CO-100", ann.Auth.CompanyId);
            Assert.Equal("C-ann-100", ann.Auth.ContactId);
            Assert.False(string.IsNullOrEmpty(ann.LongToken));

            var wrong = NewAuthService();
            wrong.InitializeAuthorizeUpload(null, null, new CredentialsModel("ann@alder.example", "not-it"));
            Assert.False(await wrong.Authorized());
            // A wrong password gives 401, with the server's text in ErrorMsg and, after a "Failed
            // authorization, code: 401" prefix, in AuthError.
            Assert.Equal(HttpStatusCode.Unauthorized, wrong.Auth.StatusCode);
            Assert.Contains("not correct", wrong.Auth.ErrorMsg);
            Assert.Contains("Failed authorization, code: 401", wrong.AuthError);
            Assert.Contains("not correct", wrong.AuthError);

            // Two linked accounts: signed in, but not authorized until one is chosen.
            var bob = NewAuthService();
            // bob has two linked accounts, so a password alone does not finish the sign-in.
            bob.InitializeAuthorizeUpload(null, null, new CredentialsModel("bob@birch.example", "Birch-Pass-2"));
            Assert.False(await bob.Authorized());
            Assert.True(bob.Auth.NeedsAccountSelection);
            // Accounts come back in order, 2001 then 2002, and the second is inactive.
            Assert.Equal(new[] { "2001", "2002" }, bob.Auth.LinkedAccounts.Select(a => a.AccountId));
            Assert.False(bob.Auth.LinkedAccounts[1].IsActive);
            // No company is set until an account is chosen.
            Assert.Null(bob.Auth.CompanyId);
        }

        [Fact]
        public async Task SwitchToLinkedAccount()
        {
            var bob = NewAuthService();
            bob.InitializeAuthorizeUpload(null, null, new CredentialsModel("bob@birch.example", "Birch-Pass-2"));
            // The result is false; the call only fills LinkedAccounts and the first long token
            // used below.
            await bob.Authorized();
            var chosen = bob.Auth.LinkedAccounts.Single(a => a.AccountId == "2002");
            var firstToken = bob.Auth.LongToken;

            var linked = NewAuthService();
            // Signs in to the chosen account with bob's first long token and no password.
            linked.InitializeAuthorizeUpload(
                new LinkedAccountCredentialsModel { LinkedAccountId = chosen.AccountId, CompanyId = chosen.CompanyId, ContactId = chosen.ContactId, UserId = "bob", LongToken = firstToken },
                null,
                null);
            Assert.True(await linked.Authorized());
            // Switching accounts issues a new long token.
            Assert.NotEqual(firstToken, linked.LongToken);
            Assert.Equal("CO-100", linked.Auth.CompanyId);
            // The sign-in result marks the session as a linked account.
            Assert.True(linked.Auth.SolbenorOptions.Options[SolbenorOptions.OptionsType.IsLinkedAccount_]);

            // Linked-account credentials win over an impersonation model given with them.
            var both = NewAuthService();
            both.InitializeAuthorizeUpload(
                new LinkedAccountCredentialsModel { LinkedAccountId = chosen.AccountId, CompanyId = chosen.CompanyId, ContactId = chosen.ContactId, UserId = "bob", LongToken = firstToken },
                new ImpersonateUserModel { UserId = CaraId },
                null);
            Assert.True(await both.Authorized());
            // CO-100 is the linked account's company, not cara's CO-300, so the impersonation
            // model was ignored.
            Assert.Equal("CO-100", both.Auth.CompanyId);

            var notLinked = NewAuthService();
            // 3001 is not one of bob's accounts, and the server answers 403.
            notLinked.InitializeAuthorizeUpload(new LinkedAccountCredentialsModel { LinkedAccountId = "3001", LongToken = firstToken }, null, null);
            Assert.False(await notLinked.Authorized());
            Assert.Equal(HttpStatusCode.Forbidden, notLinked.Auth.StatusCode);
        }

        [Fact]
        public async Task ImpersonateFirmAdmin()
        {
            var service = NewAuthService();
            // Looks up firm F300's admin, which is cara, with her company, contact, conversion and
            // firm name.
            var admin = await service.GetImpersonateUserAttribute("F300");
            Assert.Equal(CaraId, admin.UserId);
            Assert.Equal("CO-300", admin.CompanyId);
            Assert.Equal("C-cara-300", admin.ContactId);
            Assert.Equal("CV-300", admin.ConversionId);
            Assert.Equal("Cedar Accounts", admin.FirmName);

            // Signs in as the impersonated admin with no password.
            service.InitializeAuthorizeUpload(null, admin, null);
            Assert.True(await service.Authorized());
            Assert.Equal("F300", service.Auth.FirmId);
            Assert.Equal("CV-300", service.Auth.ConversionId);
            // The server reports that the new token belongs to cara.
            Assert.Equal(CaraId, await new AuthRepository().GetUserIdAsync(service.Auth, domain));

            // An unknown firm gives null instead of throwing.
            Assert.Null(await NewAuthService().GetImpersonateUserAttribute("F999"));

            var repository = new AuthRepository();
            // Pairs cara's user and contact with ann's company, which the server refuses with 403.
            var denied = await repository.GetAuthData(domain, new AuthRequestImpersonatedUser { UserId = CaraId, CompanyId = "CO-100", Id = "C-cara-300" }, "application/json", "test");
            Assert.Equal(HttpStatusCode.Forbidden, denied.StatusCode);
            Assert.Contains("has no contact", denied.ErrorMsg);

            // A failure after a sign-in is not answered with the earlier sign-in.
            var cara = new AuthRequestImpersonatedUser { UserId = CaraId, CompanyId = "CO-300", Id = "C-cara-300" };
            Assert.Equal(HttpStatusCode.Created, (await repository.GetAuthData(domain, cara, "application/json", "test")).StatusCode);
            // The "/none" prefix makes every path miss, so the server answers 404.
            var missing = await repository.GetAuthData(domain + "/none", cara, "application/json", "test");
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
            Assert.Null(missing.LongToken);
        }

        [Fact]
        public async Task SessionBindings()
        {
            var ann = await SignedInAnn();
            // Both the migration orchestrator and the document services resolve to the fixture's
            // own domain.
            var bindings = new TaxSessionBindingsDomainService(domain, new TaxSessionBindingsRepository(), new CustomHttpClientFactory(ann));
            Assert.Equal(domain, await bindings.GetServicesFromBindingsDomainAsync(ServiceDomainConstants.MigrationOrchestratorServices));
            Assert.Equal(domain, await bindings.GetServicesFromBindingsDomainAsync(ServiceDomainConstants.DocumentServices));
            // Asking with no service name gives null.
            Assert.Null(await bindings.GetServicesFromBindingsDomainAsync());

            // The repository keeps its first answer, whatever address it is asked next.
            var repository = new TaxSessionBindingsRepository();
            var client = new CustomHttpClientFactory(ann).CreateAuthHttp(TimeSpan.FromMinutes(1));
            var first = await repository.GetSessionBindingsData(client, domain + "/api/security/v1/session-bindings", "test");
            // The second address has nothing listening, yet the very same object comes back from
            // the first call.
            Assert.Same(first, await repository.GetSessionBindingsData(client, "http://127.0.0.1:1/nothing", "test"));

            var localhost = "http://localhost:" + fixture.Server.Port;
            var local = new TaxSessionBindingsDomainService(localhost, new TaxSessionBindingsRepository(), new CustomHttpClientFactory(ann));
            // With a localhost domain, TaxServices maps to "/api/tax" under that domain.
            Assert.Equal(localhost + "/api/tax", await local.GetServicesFromBindingsDomainAsync("TaxServices"));

            // The localhost override holds when the table is already cached.
            var table = new SessionBindings();
            // The cached table points TaxServices at a remote host that the localhost rule must
            // override.
            table.RoutingTable["TaxServices"] = "https://tax.remote.example";
            var cached = new TaxSessionBindingsDomainService(localhost, new FixedBindings(table), new CustomHttpClientFactory(ann));
            Assert.Equal(localhost + "/api/tax", await cached.GetServicesFromBindingsDomainAsync("TaxServices"));
            // Asking a second time checks that the override still holds once the table is held.
            Assert.Equal(localhost + "/api/tax", await cached.GetServicesFromBindingsDomainAsync("TaxServices"));
        }

        [Fact]
        public async Task DocumentsConstraints()
        {
            var constraints = await NewUploadService(await SignedInAnn()).GetConstraints();
            Assert.True(constraints.MaxUploadSize > constraints.MinUploadSize);
            Assert.Contains("pdf", constraints.UnconvertedTypes);
            // File names may be up to 255 characters.
            Assert.Equal(255u, constraints.MaxFileNameSize);
        }

        [Fact]
        public async Task MigrationBatchUploadAndStatus()
        {
            var ann = await SignedInAnn();
            var upload = NewUploadService(ann);
            // Options for a batch of two; the stored metadata shows that the last one ends the
            // batch with "end" and asks for an email.
            var options = ExportClientsToMigrationOptions.GetMigrationOptions(2);
            var clients = new[] { new ClientInfo { ClientId = "17", ClientName = "Oak Farm", SourceEntityId = "{A1}" } };
            var first = await upload.CreateFcMigrationAsync(clients, ann.Auth, options[0]);
            var last = await upload.CreateFcMigrationAsync(clients, ann.Auth, options[1]);
            // Each create gets its own MigrationId even for the same clients.
            Assert.NotEqual(first.MigrationId, last.MigrationId);
            Assert.Equal("CO-100", first.CompanyId);
            Assert.Equal("FILECABINET", first.MigrationSource);
            Assert.Equal("Created", first.MigrationStatus);
            var stored = fixture.Server.StoredMigration(last.MigrationId);
            Assert.Equal("end", (string)stored["metadata"]["batchSign"]);
            Assert.True((bool)stored["metadata"]["sendEmail"]);
            // The stored metadata carries the user id of the person who signed in.
            Assert.Equal(AnnId, (string)stored["metadata"]["melvabexUserId"]);
            Assert.Equal("Oak Farm", (string)stored["payload"]["clientsInfo"][0]["ClientName"]);

            var export = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "Export" + Guid.NewGuid().ToString("N")));
            // Arrives as "<export folder>_Oak": the braces are dropped and the parent folder's
            // name is put in front.
            var client = export.CreateSubdirectory("{Oak}");
            File.WriteAllText(Path.Combine(client.FullName, "a.txt"), "first file");
            File.WriteAllText(Path.Combine(client.FullName, "b.txt"), "second");
            // Returns the bytes sent: "first file" is 10 and "second" is 6, so 16.
            var sent = await upload.UploadFolderAsync(false, client.FullName + Path.DirectorySeparatorChar, first.FileUploadRefLink, CancellationToken.None);
            Assert.Equal(16, sent);
            var arrived = Path.Combine(fixture.UploadFolder, first.MigrationId, export.Name + "_Oak");
            Assert.Equal("first file", File.ReadAllText(Path.Combine(arrived, "a.txt")));
            Assert.Equal("second", File.ReadAllText(Path.Combine(arrived, "b.txt")));

            var empty = export.CreateSubdirectory("Empty");
            // An empty folder sends 0 bytes and creates nothing for the migration.
            Assert.Equal(0, await upload.UploadFolderAsync(false, empty.FullName + Path.DirectorySeparatorChar, last.FileUploadRefLink, CancellationToken.None));
            Assert.False(Directory.Exists(Path.Combine(fixture.UploadFolder, last.MigrationId)));

            // Setting the status changes only the migration named.
            await upload.SetStatusFcMigration(first.MigrationId, "Uploaded");
            Assert.Equal("Uploaded", (string)fixture.Server.StoredMigration(first.MigrationId)["migrationStatus"]);
            Assert.Equal("Created", (string)fixture.Server.StoredMigration(last.MigrationId)["migrationStatus"]);

            // A cancelled upload stops and sends nothing.
            var cancelled = Task.Run(() => upload.UploadFolderAsync(false, client.FullName + Path.DirectorySeparatorChar, last.FileUploadRefLink, new CancellationToken(true)));
            Assert.Same(cancelled, await Task.WhenAny(cancelled, Task.Delay(TimeSpan.FromSeconds(30))));
            Assert.Equal(0, await cancelled);
            Assert.False(Directory.Exists(Path.Combine(fixture.UploadFolder, last.MigrationId)));

            // A recorded auth error ends a refused create at once.
            var otherCompany = new AuthResponse { CompanyId = "CO-300", ErrorMsg = "signed in elsewhere" };
            var refused = await Assert.ThrowsAsync<InvalidOperationException>(() => upload.CreateFcMigrationAsync(clients, otherCompany, options[0]));
            Assert.Contains("signed in elsewhere", refused.Message);
            export.Delete(true);
        }

        [Fact]
        public async Task ClientFoldersUploadEachWithItsOwnFiles()
        {
            var ann = await SignedInAnn();
            var options = ExportClientsToMigrationOptions.GetMigrationOptions(1);
            var clients = new[] { new ClientInfo { ClientId = "18", ClientName = "Oak", SourceEntityId = "18" } };
            var migration = await NewUploadService(ann).CreateFcMigrationAsync(clients, ann.Auth, options[0]);

            var export = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "Export" + Guid.NewGuid().ToString("N")));
            // A file in the export root lies outside the client folder and must not be uploaded.
            File.WriteAllText(Path.Combine(export.FullName, "root.txt"), "root");
            var oak = export.CreateSubdirectory("Oak");
            File.WriteAllText(Path.Combine(oak.FullName, "top.txt"), "top");
            File.WriteAllText(Path.Combine(oak.CreateSubdirectory("2019").FullName, "a.txt"), "2019");
            File.WriteAllText(Path.Combine(oak.CreateSubdirectory("2020").FullName, "b.txt"), "2020");

            // Files at the top of the client folder go to "<export folder>_Oak", and each
            // subfolder becomes its own "Oak_<name>" folder.
            await new ClientStorageService(new ClientStorageRepository(new CustomHttpClientFactory(ann))).UploadFcFilesAsync(false, oak.FullName, domain, migration);

            var arrived = Path.Combine(fixture.UploadFolder, migration.MigrationId);
            // Ordinal sorting keeps the check independent of the order in which the directories
            // are listed.
            Assert.Equal(new[] { export.Name + "_Oak", "Oak_2019", "Oak_2020" }, Directory.GetDirectories(arrived).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            // Only top.txt is there; root.txt was left out.
            Assert.Equal(new[] { "top.txt" }, Directory.GetFiles(Path.Combine(arrived, export.Name + "_Oak")).Select(Path.GetFileName));
            Assert.Equal("2019", File.ReadAllText(Path.Combine(arrived, "Oak_2019", "a.txt")));
            Assert.Equal("2020", File.ReadAllText(Path.Combine(arrived, "Oak_2020", "b.txt")));
            export.Delete(true);
        }

        [Fact]
        public void ClearSourceFolder()
        {
            // ClearSourceFolder works only on the disk, so no sign-in is needed.
            var upload = NewUploadService(NewAuthService());
            var exported = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "Exported" + Guid.NewGuid().ToString("N")));
            File.WriteAllText(Path.Combine(exported.FullName, "client.dat"), "x");
            upload.ClearSourceFolder(exported.FullName);
            // Without fcabexport.log the folder is kept.
            Assert.True(exported.Exists);

            File.WriteAllText(Path.Combine(exported.FullName, "fcabexport.log"), "done");
            upload.ClearSourceFolder(exported.FullName);
            // Once fcabexport.log is present, the whole folder is deleted.
            Assert.False(Directory.Exists(exported.FullName));
        }

        [Fact]
        public async Task AuthHandlerRefreshesTokenAfter401()
        {
            var ann = await SignedInAnn();
            // The stale token draws a 401; the handler signs in again with ann's stored
            // credentials, retries, and writes the new token back.
            ann.LongToken = "stale-token";
            var client = new CustomHttpClientFactory(ann).CreateAuthHttp(TimeSpan.FromMinutes(1));
            var response = await client.GetAsync(domain + "/v1/documents/constraints");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.NotEqual("stale-token", ann.LongToken);

            var wrong = NewAuthService();
            wrong.InitializeAuthorizeUpload(null, null, new CredentialsModel("ann@alder.example", "not-it"));
            var failing = new CustomHttpClientFactory(wrong).CreateAuthHttp(TimeSpan.FromMinutes(1));
            // When signing in again fails, the handler throws InvalidOperationException with the
            // server's message instead of returning the 401.
            var error = await Assert.ThrowsAsync<InvalidOperationException>(() => failing.GetAsync(domain + "/v1/documents/constraints"));
            Assert.Contains("not correct", error.Message);

            // A linked-account session asks again with the token it holds, which is refused.
            var linked = NewAuthService();
            linked.InitializeAuthorizeUpload(new LinkedAccountCredentialsModel { LinkedAccountId = "2002", LongToken = "stale-token" }, null, null);
            var linkedClient = new CustomHttpClientFactory(linked).CreateAuthHttp(TimeSpan.FromMinutes(1));
            var answer = linkedClient.GetAsync(domain + "/v1/documents/constraints");
            // The 30 second race makes a retry loop fail instead of hanging the test.
            Assert.Same(answer, await Task.WhenAny(answer, Task.Delay(TimeSpan.FromSeconds(30))));
            await Assert.ThrowsAsync<InvalidOperationException>(() => answer);
        }

        /// <summary>
        /// Each call builds a new service and repository, so no sign-in state carries over between
        /// them.
        /// </summary>
        private TestAuthService NewAuthService()
        {
            return new TestAuthService(new SolbenorDomainService(domain), new AuthRepository());
        }

        private async Task<TestAuthService> SignedInAnn()
        {
            var ann = NewAuthService();
            ann.InitializeAuthorizeUpload(null, null, new CredentialsModel("ann@alder.example", "Alder-Pass-1"));
            Assert.True(await ann.Authorized());
            return ann;
        }

        /// <summary>
        /// The three services share one factory, so all their requests use the same auth service
        /// and token.
        /// </summary>
        private TaxClientUploadService NewUploadService(IAuthService auth)
        {
            var factory = new CustomHttpClientFactory(auth);
            return new TaxClientUploadService(
                new TaxSessionBindingsDomainService(domain, new TaxSessionBindingsRepository(), factory),
                new TaxClientUploadRepository(factory),
                new ClientStorageService(new ClientStorageRepository(factory)));
        }

        /// <summary>
        /// Session bindings that are always the given table.
        /// </summary>
        private class FixedBindings : ITaxSessionBindingsRepository
        {
            private readonly SessionBindings bindings;

            public FixedBindings(SessionBindings bindings)
            {
                this.bindings = bindings;
            }

            /// <summary>
            /// Returns the table without using the client or the endpoint, so no request is made.
            /// </summary>
            public Task<SessionBindings> GetSessionBindingsData(HttpClient httpClient, string endpoint, string location)
            {
                return Task.FromResult(bindings);
            }
        }

        /// <summary>
        /// AuthService with its sign-in result visible.
        /// </summary>
        private class TestAuthService : AuthService
        {
            public TestAuthService(SolbenorDomainService domainService, IAuthRepository authRepository)
                : base(domainService, authRepository)
            {
            }

            /// <summary>
            /// Calls the base class's SolbenorAuthorizedAsync, which signs in with whatever
            /// InitializeAuthorizeUpload set up and fills Auth.
            /// </summary>
            public Task<bool> Authorized()
            {
                return SolbenorAuthorizedAsync();
            }
        }
    }
}
