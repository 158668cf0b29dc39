/*
 * Lets the user tick containers and reports the total size of each one in a list box, computing
 * the sizes on background threads. FillContainersInTree builds the same checkbox-in-TreeViewItem
 * layout as the delete dialog, taking names from GetAllContainersOneByOne. btnCheckSize_Click
 * reads the ticked names back and starts one thread per container, each running CheckContainerSize
 * with a three-item argument list. CheckContainerSize opens its own storage client, sums the blob
 * lengths and passes a formatted line to InsertDetailInList, which marshals it onto the UI thread.
 * Lines appear in whatever order the threads finish, not in selection order.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using GarnoDor.Logics;

using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.File;
using Microsoft.WindowsAzure.Storage.Table;
using Microsoft.WindowsAzure.Storage.Queue;
using AzureUploader;

namespace GarnoDor.Dialogs
{
    /// <summary>
    /// Interaction logic for ContainerSizeDialog.xaml
    /// </summary>
    public partial class ContainerSizeDialog : Window
    {
        AzureFunctions objazure = new AzureFunctions();
        Connetions objdb = new Connetions();
        ConnectionsXml xml = new ConnectionsXml();
        
        public ContainerSizeDialog()
        {
            InitializeComponent();
            FillContainersInTree();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public void FillContainersInTree()
        {
            try
            {
                BrushConverter bc = new BrushConverter();

                AccountDetails account = xml.GetAccountDetails();
                if (account != null)
                {
                    treeContainer.Items.Clear();

                    // Names are taken from the enumerable as it is iterated, and the tree is
                    // cleared first so that refilling does not append to old entries.
                    foreach (string cont in objazure.GetAllContainersOneByOne(account.AccountName, account.AccessKey))
                    {
                        CheckBox chk = new CheckBox();
                        chk.FontStyle = FontStyles.Normal;
                        chk.BorderBrush = bc.ConvertFromString("#FF00AAEB") as Brush;
                        chk.BorderThickness = new Thickness(1);
                        chk.FontSize = 14;
                        chk.FontWeight = FontWeights.Bold;
                        chk.Content = cont;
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

        private void btnCheckSize_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AccountDetails account = xml.GetAccountDetails();
                if (account != null && account.AccountName != null && account.AccessKey != null)
                {
                    ItemCollection collection = treeContainer.Items;
                    List<string> selected = new List<string>();

                    foreach (TreeViewItem t in collection)
                    {
                        CheckBox c = (CheckBox)t.Header;
                        if (c.IsChecked == true)
                        {
                            selected.Add(c.Content.ToString());
                        }
                    }

                    if (selected.Count > 0)
                    {
                        // Threads are neither joined nor tracked, so the click returns at once and
                        // each thread reports on its own when it finishes.
                        for (int i = 0; i < selected.Count; i++)
                        {
                            // ParameterizedThreadStart passes a single object, so the three values
                            // travel together in one List<string>.
                            ParameterizedThreadStart pts = new ParameterizedThreadStart(CheckContainerSize);
                            Thread td = new Thread(pts);
                            // The thread argument list has a fixed layout: index 0 is the
                            // container, 1 is the account name and 2 is the access key.
                            // CheckContainerSize reads it in exactly that order.
                            td.Start(new List<string> { selected[i], account.AccountName, account.AccessKey });
                        }
                    }
                    else
                    {
                        MessageBox.Show("Please select container(s)!", "No container selected", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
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

        /// <summary>
        /// Runs on a worker thread, so it touches no controls directly; its result reaches the UI
        /// only through InsertDetailInList.
        /// </summary>
        public void CheckContainerSize(object details)
        {
            try
            {
                List<string> de = (List<string>)details;

                // The connection string is built from the account name and key in the argument
                // list, with whatever AzureFunctions.BlobEndpoint returns for that account
                // appended after the key.
                string accountString = "DefaultEndpointsProtocol=https;AccountName=" + de[1] + ";AccountKey=" + de[2] + AzureFunctions.BlobEndpoint(de[1]);
                CloudStorageAccount storageAccount = CloudStorageAccount.Parse(accountString);

                // Create the blob client.
                CloudBlobClient cloudBlobClient = storageAccount.CreateCloudBlobClient();

                // Retrieve reference to a previously created container.
                CloudBlobContainer container = cloudBlobClient.GetContainerReference(de[0]);

                double size = 0;
                
                // Passing true for useFlatBlobListing lists every blob in the container regardless
                // of virtual folders, so nested blobs are counted too.
                foreach (IListBlobItem item in container.ListBlobs(null, true))
                {
                    // These are exact type comparisons, not is checks; block, page and append
                    // blobs each add their Properties.Length in bytes.
                    if (item.GetType() == typeof(CloudBlockBlob))
                    {
                        CloudBlockBlob blob = (CloudBlockBlob)item;
                        size += blob.Properties.Length;
                    }
                    else if (item.GetType() == typeof(CloudPageBlob))
                    {
                        CloudPageBlob blob = (CloudPageBlob)item;
                        size += blob.Properties.Length;
                    }
                    else if (item.GetType() == typeof(CloudAppendBlob))
                    {
                        CloudAppendBlob blob = (CloudAppendBlob)item;
                        size += blob.Properties.Length;
                    }
                    else if (item.GetType() == typeof(CloudBlobDirectory))
                    {
                        CloudBlobDirectory dir = (CloudBlobDirectory)item;
                    }
                }

                // Converts bytes to megabytes (1048576 = 1024 * 1024), and the unit is then chosen
                // from this MB value.
                size /= 1048576;
                string uni = "", containerName = de[0] + " size is : ";

                // Below 0.01 MB (about 10486 bytes) the value is converted back to bytes, so 5000
                // bytes gives "5000 Bytes". Up to and including 1024 MB it is shown in MB, so
                // 5242880 bytes gives "5 MB". Above that it is shown in GB, so 2147483648 bytes
                // becomes 2048 MB and then "2 GB". A value of exactly 1024 MB matches the MB
                // branch first.
                if (size < 0.01)
                {
                    size = Math.Round(size * 1048576, 2);
                    uni = size.ToString() + " Bytes";
                }
                else if (size >= 0.01 && size <= 1024)
                {
                    size = Math.Round(size, 2);
                    uni = size.ToString() + " MB";
                }
                else if (size >= 1024)
                {
                    size /= 1024;
                    size = Math.Round(size, 2);
                    uni = size.ToString() + " GB";
                }

                // The line added to the list reads like "photos size is : 5 MB".
                InsertDetailInList(containerName + uni);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Exception");
            }
        }

        public void InsertDetailInList(string detail)
        {
            try
            {
                // BeginInvoke queues the add on the dialog's UI thread without blocking the
                // worker, because listSize can only be changed from the thread that owns it.
                this.Dispatcher.BeginInvoke(new Action(delegate()
                {
                    listSize.Items.Add(detail);
                }));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Exception");
            }
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
