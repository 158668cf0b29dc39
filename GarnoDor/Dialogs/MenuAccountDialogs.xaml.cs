/*
 * Shows the stored account name and key, lets the user save new ones and refreshes the account
 * combo. Both the constructor and btnSave_Click fill the combo from what ConnectionsXml reads
 * back, not from the text boxes, so the combo shows the file's contents after a save.
 */
using System;
using System.Windows;
using GarnoDor.Logics;
using AzureUploader;

namespace GarnoDor.Dialogs
{
    /// <summary>
    /// File > Account: the storage account that every other window reads from Account.xml.
    /// </summary>
    public partial class MenuAccountDialogs : Window
    {
        ConnectionsXml xml = new ConnectionsXml();

        public MenuAccountDialogs()
        {
            InitializeComponent();
            try
            {
                // If the read fails, the message is shown and the boxes and combo stay empty, but
                // the window still opens.
                AccountDetails account = xml.GetAccountDetails();
                txtAccountName.Text = account.AccountName;
                txtAccessKey.Text = account.AccessKey;
                FillAccount(account);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Exception");
            }
        }

        private void FillAccount(AccountDetails account)
        {
            comboAccount.ItemsSource = new Account().FillAccountCombo(account.AccountName, account.AccessKey);
            // Selects the first entry that FillAccountCombo returns.
            comboAccount.SelectedIndex = 0;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Input that is only whitespace counts as empty, and the saved values are trimmed.
                if (string.IsNullOrEmpty(txtAccountName.Text.Trim()) || string.IsNullOrEmpty(txtAccessKey.Text.Trim()))
                {
                    MessageBox.Show("Please enter the account name and the access key.", "Account", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    return;
                }
                xml.SaveAccountDetails(txtAccountName.Text.Trim(), txtAccessKey.Text.Trim());
                // Reading back after the save shows what was actually stored.
                FillAccount(xml.GetAccountDetails());
                MessageBox.Show("Account details saved successfully.", "Confirmation", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
