/*
 * Lists every container in the stored storage account as a checkable tree item and deletes the
 * checked ones after the user confirms. FillContainersInTree runs from the constructor and again
 * after a delete; it rebuilds the tree from GetAllContainers, adding one TreeViewItem per
 * container whose Header is a CheckBox holding the container name. btnDelete_Click depends on that
 * layout, reading each header back as a CheckBox and its Content as the name. Account details come
 * from ConnectionsXml on each call, and failures in either method are shown as message boxes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using GarnoDor.Logics;
using AzureUploader;

namespace GarnoDor.Dialogs
{
    /// <summary>
    /// Interaction logic for ContainerDeleteDialog.xaml
    /// </summary>
    public partial class ContainerDeleteDialog : Window
    {
        AzureFunctions objazure = new AzureFunctions();
        Connetions objdb = new Connetions();
        private ConnectionsXml xml = new ConnectionsXml();

        public ContainerDeleteDialog()
        {
            InitializeComponent();
            FillContainersInTree();
        }

        public void FillContainersInTree()
        {
            try
            {
                BrushConverter bc = new BrushConverter();

                AccountDetails account = xml.GetAccountDetails();
                if (account != null)
                {
                    List<string> containers = objazure.GetAllContainers(account.AccountName, account.AccessKey);

                    // Cleared before filling, so the refresh after a deletion shows only the names
                    // the service returns and does not append to the old entries.
                    treeContainer.Items.Clear();

                    for (int i = 0; i < containers.Count; i++)
                    {
                        CheckBox chk = new CheckBox();
                        chk.FontStyle = FontStyles.Normal;
                        chk.BorderBrush = bc.ConvertFromString("#FF00AAEB") as Brush;
                        chk.BorderThickness = new Thickness(1);
                        chk.FontSize = 14;
                        chk.FontWeight = FontWeights.Bold;
                        chk.Content = containers[i];
                        TreeViewItem tr = new TreeViewItem();
                        tr.Header = chk;
                        treeContainer.Items.Add(tr);
                    }
                }
                else
                {
                    MessageBox.Show("Azure account details not found", "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Exception");
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AccountDetails account = xml.GetAccountDetails();
                // Unlike the fill method, this also requires both the name and the key to be
                // non-null before any storage call.
                if (account != null && account.AccountName != null && account.AccessKey != null)
                {
                    ItemCollection collection = treeContainer.Items;
                    List<string> deletes = new List<string>();

                    foreach (TreeViewItem t in collection)
                    {
                        // The cast holds because FillContainersInTree sets every item's Header to
                        // a CheckBox.
                        CheckBox c = (CheckBox)t.Header;
                        // IsChecked is a nullable bool, so comparing with true excludes both the
                        // unchecked state and the indeterminate null state.
                        if (c.IsChecked == true)
                        {
                            deletes.Add(c.Content.ToString());
                        }
                    }

                    if (deletes.Count > 0)
                    {
                        // The default button is No, so pressing Enter on the prompt does not
                        // delete anything.
                        MessageBoxResult mr = MessageBox.Show("Are you sure you want to delete container(s)? All data in the container will be deleted, and cannot be recovered.", "Delete container", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No);

                        if (mr == MessageBoxResult.Yes)
                        {
                            // All checked names go to DeleteContainers in one call, and the tree
                            // is then rebuilt from the service before the confirmation is shown
                            // and the window closes.
                            objazure.DeleteContainers(account.AccountName, account.AccessKey, deletes);
                            FillContainersInTree();
                            MessageBox.Show("Container(s) deleted successfully.", "Confirmation", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);

                            this.Close();
                        }
                    }
                    else
                    {
                        MessageBox.Show("Please select a container.", "Container no selected", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                    }
                }
                else
                {
                    MessageBox.Show("Azure account details not found", "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }  
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
