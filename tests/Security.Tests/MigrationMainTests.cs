using System.ComponentModel;
using System.Linq;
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
            PropertyDescriptorCollection properties = accounts.GetProperties;

            accounts.ApplySort(new ListSortDescriptionCollection(new[]
            {
                new ListSortDescription(properties["Firm"], ListSortDirection.Ascending),
                new ListSortDescription(properties["Nickname"], ListSortDirection.Descending),
            }));

            Assert.Equal(new[] { "4", "2", "3", "1" }, accounts.Select(a => a.Id));
        }

        [Fact]
        public void EventsHandlerKeepsTheSignInOutcome()
        {
            var events = new CiamEventsHandler();
            Assert.False(events.LoginSuccess);
            Assert.True(events.CanTerminateApplication());

            events.LoginSucceeded("user", null);
            events.UDSLongTokenUpdated("uds-1");
            Assert.True(events.LoginSuccess);
            Assert.Equal("uds-1", events.UDSLongToken);
            Assert.False(events.CloseAppFlag);

            events.TerminateApplication();
            Assert.True(events.CloseAppFlag);
        }
    }
}
