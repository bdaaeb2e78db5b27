/*
 * Shows a modal list of linked accounts and hands back the row that is current when the dialog
 * closes with OK. The grid only displays the collection it is given; sorting is left to that
 * collection.
 */
using System.Windows.Forms;
using MigrationMain.Common;

namespace MigrationMain
{
    /// <summary>
    /// Lists the user's linked accounts, sortable by column, and returns the one chosen.
    /// </summary>
    public class LinkedAccountsDialog : Form
    {
        private readonly DataGridView accountsGrid = new DataGridView();

        public LinkedAccountsDialog(SortableBindingCollection<LinkedAccount> accounts)
        {
            Text = "Choose an account";
            Width = 640;
            Height = 320;
            StartPosition = FormStartPosition.CenterScreen;

            accountsGrid.Dock = DockStyle.Fill;
            // With generated columns off, only the five columns added below appear, each bound
            // through DataPropertyName to the LinkedAccount property of the same name.
            accountsGrid.AutoGenerateColumns = false;
            accountsGrid.ReadOnly = true;
            accountsGrid.AllowUserToAddRows = false;
            accountsGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            accountsGrid.MultiSelect = false;
            AddColumn(nameof(LinkedAccount.Nickname), "Nickname");
            AddColumn(nameof(LinkedAccount.Firm), "Firm");
            AddColumn(nameof(LinkedAccount.AccountName), "Account");
            AddColumn(nameof(LinkedAccount.IsHomeDisplay), "Home");
            AddColumn(nameof(LinkedAccount.IsInActiveDisplay), "Inactive");
            accountsGrid.DataSource = accounts;
            // Setting DialogResult on a modal form closes it, so a double-click accepts the
            // current row just as OK does.
            accountsGrid.CellDoubleClick += (sender, e) => DialogResult = DialogResult.OK;

            Button okButton = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            // The Fill grid is added before the Bottom button, so the button keeps the bottom edge
            // and the grid takes the rest.
            Controls.Add(accountsGrid);
            Controls.Add(okButton);
            AcceptButton = okButton;
        }

        /// <summary>
        /// Null when the grid has no current row, for example with an empty list.
        /// </summary>
        public LinkedAccount SelectedAccount => accountsGrid.CurrentRow?.DataBoundItem as LinkedAccount;

        private void AddColumn(string property, string header)
        {
            accountsGrid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = property, HeaderText = header, AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill });
        }
    }
}
