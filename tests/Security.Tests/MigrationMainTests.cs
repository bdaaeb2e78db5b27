/*
 * Tests sorting in SortableBindingCollection on one and two properties, the IsValid check that an
 * ErrorProvider error fails every container above a control, and a sign-in followed by account
 * choice against the shared server. The sort tests read property descriptors from the collection
 * itself and check the resulting order by Id. The sign-in test runs Program.SignIn on a pool
 * thread while this thread drives the dialog, then passes the resulting token into
 * Program.Authorize.
 */
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyvaVio.Authenticator.Desktop;
using LorbeNix.Dto.Authorization;
using LorbeNix.Repository;
using LorbeNix.Services;
using MigrationMain;
using MigrationMain.Common;
using Xunit;

namespace Security.Tests
{
    public class MigrationMainTests
    {
        [Fact]
        public void LinkedAccountsSortOnTwoColumns()
        {
            var accounts = new SortableBindingCollection<LinkedAccount>(new[]
            {
                new LinkedAccount { Id = "1", Firm = "Beta", Nickname = "a" },
                new LinkedAccount { Id = "2", Firm = "Alpha", Nickname = "b" },
                new LinkedAccount { Id = "3", Firm = "Beta", Nickname = "c" },
                new LinkedAccount { Id = "4", Firm = null, Nickname = "d" },
            });
            // GetProperties is a property, not a method, and its collection is indexed by property
            // name to build the sort descriptions.
            PropertyDescriptorCollection properties = accounts.GetProperties;

            accounts.ApplySort(new ListSortDescriptionCollection(new[]
            {
                new ListSortDescription(properties["Firm"], ListSortDirection.Ascending),
                new ListSortDescription(properties["Nickname"], ListSortDirection.Descending),
            }));

            // Firm ascending puts the null Firm first (4), then Alpha (2), then the two Betas
            // ordered by Nickname descending, c (3) before a (1).
            Assert.Equal(new[] { "4", "2", "3", "1" }, accounts.Select(a => a.Id));
        }

        [Fact]
        public void AHeaderSortReordersTheRowsBothWays()
        {
            var accounts = new SortableBindingCollection<LinkedAccount>(new[]
            {
                new LinkedAccount { Id = "1", Nickname = "b" },
                new LinkedAccount { Id = "2", Nickname = "c" },
                new LinkedAccount { Id = "3", Nickname = "a" },
            });
            // The IBindingList cast reaches the single-property ApplySort rather than the
            // multi-column overload used above.
            IBindingList list = accounts;
            PropertyDescriptor nickname = accounts.GetProperties["Nickname"];

            list.ApplySort(nickname, ListSortDirection.Ascending);
            // Ascending by Nickname gives a, b, c, which are Ids 3, 1, 2.
            Assert.Equal(new[] { "3", "1", "2" }, accounts.Select(a => a.Id));

            list.ApplySort(nickname, ListSortDirection.Descending);
            // Sorting the already sorted list descending gives c, b, a, which are Ids 2, 1, 3, so
            // the direction must take effect on a second sort too.
            Assert.Equal(new[] { "2", "1", "3" }, accounts.Select(a => a.Id));
        }

        [Fact]
        public void AControlWithAnErrorFailsItsContainers()
        {
            // Mono's ErrorProvider adds a control to the parent of each control it is asked
            // about, so only containers whose first child has an error are checked here.
            using (var form = new Form())
            using (var errors = new ErrorProvider())
            {
                var panel = new Panel();
                var name = new Label();
                panel.Controls.Add(name);
                form.Controls.Add(panel);
                errors.SetError(name, "required");

                // The error sits on a grandchild of the form, so the form's assertion needs the
                // check to reach controls nested more than one level down.
                Assert.False(panel.IsValid(errors));
                Assert.False(form.IsValid(errors));
            }
        }
    }

    /// <summary>
    /// Joining the "server" collection shares one SolbenorServerFixture with SecurityServicesTests,
    /// and xUnit runs a collection's tests one at a time.
    /// </summary>
    [Collection("server")]
    public class StartTests
    {
        private readonly SolbenorServerFixture server;

        public StartTests(SolbenorServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void SignInHandsTheTokenTo004AndTheChosenAccountSignsIn()
        {
            // These settings are shared state. BrowserUser stays on the shared server and
            // Configure's fields are static, so both outlive this test.
            server.Server.BrowserUser = "bob@birch.example";
            Configure.firmId = "F200";
            Configure.SkipSingleSignOn = true;
            var events = new CiamEventsHandler();

            // SignIn runs on a pool thread so this thread is free to drive the dialog. Result then
            // waits for its outcome.
            Task<bool> signIn = Task.Run(() => Program.SignIn(events, server.BaseUrl));
            AuthenticatorTests.SignInThroughDialog();
            Assert.True(signIn.Result);

            string offeredToken = null;
            var authService = new CiamAuthService(new SolbenorDomainService("http://localhost:" + server.Server.Port), new AuthRepository());
            // The callback sees the accounts offered with the first token and picks the second,
            // 2002, wrapping it with the offered UserId.
            AuthResponse auth = Program.Authorize(authService, offered =>
            {
                offeredToken = offered.LongToken;
                Assert.Equal(new[] { "2001", "2002" }, offered.LinkedAccounts.Select(a => a.AccountId));
                return new LinkedAccount(offered.LinkedAccounts[1], offered.UserId);
            });

            // The token offered for account choice is the one sign-in gave the events handler.
            // After the choice, a different long token comes back and is kept on authService.
            Assert.Equal(events.UDSLongToken, offeredToken);
            Assert.Equal("CO-100", auth.CompanyId);
            Assert.NotEqual(offeredToken, auth.LongToken);
            Assert.Equal(auth.LongToken, authService.LongToken);
        }
    }
}
