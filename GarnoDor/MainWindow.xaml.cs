/*
 * Main window of a WPF program that works as a launcher. On load it compares today with a fixed
 * cut-off date; once that date has passed, it shows a notice and hides the Main area and the menu.
 * It then asks the ConnectionsXml instance to create its files if they are absent. Each button and
 * menu handler opens one dialog modally with this window as owner, and some dialogs can be reached
 * from both a button and a menu item. One handler opens an external download page instead of a
 * dialog.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using GarnoDor.Dialogs;
using GarnoDor.Logics;

namespace GarnoDor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {       
        //Connection xml creation
        private ConnectionsXml xml = new ConnectionsXml();

        public MainWindow()
        {
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //Package expiry date
            if (DateTime.Today > new DateTime(2014, 7, 31))
            {
                MessageBox.Show("Note: This beta release of application is scheduled to expire on 31st\u00A0" +
                                "July 2014. Please visit\u00A0" +
                                "HYPERLINK http://www.cloudvault.example " +
                                "www.cloudvault.example\u00A0" +
                                "to download latest version thereafter.", "Information",
                    MessageBoxButton.OK,
                    MessageBoxImage.Asterisk, MessageBoxResult.OK);

                // Hiding, not closing, keeps the window open while the Main area and the menu
                // disappear.
                Main.Visibility = Visibility.Hidden;
                menu.Visibility = Visibility.Hidden;
            }

            //If ConnectionsXml does not exist, create it
            xml.InitializeXmlFiles();
        }

        private void btnContainerMng_Click(object sender, RoutedEventArgs e)
        {
            // Setting Owner before ShowDialog ties the dialog to this window, and ShowDialog
            // blocks this handler until the dialog closes.
            var window = new ContainerManagementDialog() { Owner = this };

            window.ShowDialog();
        }

        private void btnBackup_Click(object sender, RoutedEventArgs e)
        {
            var window = new BackupCreateDialog() { Owner = this };

            window.ShowDialog();
        }

        private void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            var window = new RestoreBackupDialog() { Owner = this };

            window.ShowDialog();
        }

        private void BackupMenu_Click(object sender, RoutedEventArgs e)
        {

        }

        //File -> Exit
        private void menuFileExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        //Menu -> Help -> About
        private void menuAboutUs_Click(object sender, RoutedEventArgs e)
        {
            var window = new MenuAboutUsDialog() { Owner = this };
                window.ShowDialog();
        }

        //File -> Account
        private void menuAccount_Click(object sender, RoutedEventArgs e)
        {
            var window = new MenuAccountDialogs() { Owner = this };
            window.ShowDialog();
        }

        private void Container_Click(object sender, RoutedEventArgs e)
        {
            // Opens the same dialog as btnContainerMng_Click, reached from a different control.
            var window = new ContainerManagementDialog() { Owner = this };
            window.ShowDialog();
        }

        private void Backup_Click(object sender, RoutedEventArgs e)
        {
            // Opens the same dialog as btnBackup_Click.
            var window = new BackupCreateDialog() { Owner = this };
            window.ShowDialog();
        }

        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            // Opens the same dialog as btnRestore_Click.
            var window = new RestoreBackupDialog() { Owner = this };
            window.ShowDialog();
        }

        private void CreateContainer_Click(object sender, RoutedEventArgs e)
        {
            var window = new ContainerCreateNewDialog() { Owner = this };
            window.ShowDialog();
        }

        private void CheckContainerSize_Click(object sender, RoutedEventArgs e)
        {
            var window = new ContainerSizeDialog() { Owner = this };
            window.ShowDialog();
        }

        private void DeleteContainer_Click(object sender, RoutedEventArgs e)
        {
            var window = new ContainerDeleteDialog() { Owner = this };
            window.ShowDialog();
        }

        private void Window_StateChanged(object sender, System.EventArgs e)
        {

        }

        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            // Passes the download page address straight to Process.Start, so the page opens
            // outside the application and this handler does not wait for it.
            System.Diagnostics.Process.Start("www.cloudvault.example/download.html");
        }


    }
}
