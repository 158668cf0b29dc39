/*
 * Validates a container name typed by the user and, if it passes, creates that container in the
 * storage account whose name and key come from ConnectionsXml.GetAccountDetails, with
 * AzureFunctions doing both the existence check and the creation. The checks run in a fixed order
 * and stop at the first failure: empty after trimming, then a space, then two hyphens in a row,
 * then a length of 3 to 63. Only after these is the account looked up. Success sets DialogResult
 * to true and closes the window, and every other outcome leaves the window open with a message.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using GarnoDor.Logics;
using AzureUploader;

namespace GarnoDor.Dialogs
{
    /// <summary>
    /// Interaction logic for ContainerCreateNewDialog.xaml
    /// </summary>
    public partial class ContainerCreateNewDialog : Window
    {
        AzureFunctions objazure = new AzureFunctions();
        Connetions objdb = new Connetions();

        /// <summary>
        /// Source of the account name and access key, read again on every Create click rather than
        /// at construction, so the currently stored details are the ones used.
        /// </summary>
        ConnectionsXml xml = new ConnectionsXml();

        public ContainerCreateNewDialog()
        {
            InitializeComponent();
        }

        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(txtContainerName.Text.Trim()))
                {

                    // A rejected space or double hyphen also clears the text box, while the length
                    // checks below leave the typed name in place.
                    if (txtContainerName.Text.Contains(" "))
                    {
                        txtContainerName.Text = string.Empty;
                        MessageBox.Show("Space is not allowed.", "Container Name", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                        return;
                    }

                    if (txtContainerName.Text.Contains("--"))
                    {
                        txtContainerName.Text = string.Empty;
                        MessageBox.Show("Two consecutive hyphens are not allowed.", "Container Name", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                        return;
                    }

                    // Length counts the untrimmed text, and the bounds are 3 to 63 characters
                    // inclusive: "abc" passes, while "ab" and a 64-character name are refused.
                    if (txtContainerName.Text.Length < 3)
                    {
                        MessageBox.Show("Name should be more than 2 characters.", "Container Name", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    }
                    else if (txtContainerName.Text.Length > 63)
                    {
                        MessageBox.Show("Name should be less than 64 character.", "Container Name", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    }
                    else
                    {
                        AccountDetails account = xml.GetAccountDetails();

                        if (account != null)
                        {
                            // The name is lowercased before the lookup and the create call, so
                            // "Photos" is checked and created as "photos"; a container that
                            // already exists stops creation.
                            if (!objazure.IsContainerExist(account.AccountName, account.AccessKey, txtContainerName.Text.Trim().ToLower()))
                            {
                                objazure.CreateContainer(account.AccountName, account.AccessKey, txtContainerName.Text.ToLower());
                                MessageBox.Show("Container " + txtContainerName.Text.ToLower() + " has been create successfully.", "Confirmation Notification", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                                // If the dialog was opened with ShowDialog, this is the value
                                // ShowDialog returns to the caller, telling it that a container
                                // was created.
                                DialogResult = true;
                                this.Close();
                            }
                            else
                            {
                                MessageBox.Show("Container name already exist", "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                            }

                        }
                        else
                        {
                            MessageBox.Show("Azure account details not found", "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                        }
                        
                    }
                }
                else
                {
                    MessageBox.Show("Please enter a name.", "Container Name", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the XML read or the storage calls is shown here as a message,
                // and the dialog stays open.
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
