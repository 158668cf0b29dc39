using System;
using System.Windows;
using System.Windows.Controls;


namespace GarnoDor.Dialogs
{
    /// <summary>
    /// Container Management Dialog interaction logic
    /// </summary>
    public partial class ContainerManagementDialog : Window
    {
        /// <summary>
        /// Constructor: initialises the window components
        /// </summary>
        public ContainerManagementDialog()
        {
            // Loads the XAML and wires the Click handlers; named elements stay null until this
            // runs.
            InitializeComponent();
        }

        /// <summary>
        /// Create Container Button Handler. Event Handler for when the "Create Container" Button is clicked:
        ///     forwards to the container creation dialog.
        /// </summary>
        /// <param name="sender">Object that dispatched the event</param>
        /// <param name="e">Event Args</param>
        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            // Owner is set before ShowDialog so the child stays above this window and a
            // CenterOwner start location centres on it.
            ContainerCreateNewDialog containerCreateNewDialog = new ContainerCreateNewDialog() { Owner = this };
            // ShowDialog blocks until the child closes and disables this window meanwhile, so only
            // one container dialog is open at a time.
            containerCreateNewDialog.ShowDialog();
        }


        /// <summary>
        /// Cloud Back-up Size Button Handler. Event Handler for when the "Cloud Back-up Size" Button is clicked:
        ///     forwards to the container size dialog.
        /// </summary>
        /// <param name="sender">Object that dispatched the event</param>
        /// <param name="e">Event Args</param>
        private void btnSize_Click(object sender, RoutedEventArgs e)
        {
            ContainerSizeDialog containerSizeDialog = new ContainerSizeDialog() { Owner = this };
            containerSizeDialog.ShowDialog();
        }

        /// <summary>
        /// Delete Container Button Handler. Event Handler for when the "Delete Container" Button is clicked:
        ///     forwards to the container deletion dialog.
        /// </summary>
        /// <param name="sender">Object that dispatched the event</param>
        /// <param name="e">Event Args</param>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            ContainerDeleteDialog containerDeleteDialog = new ContainerDeleteDialog() { Owner = this };
            containerDeleteDialog.ShowDialog();
        }

        /// <summary>
        /// Previous Button Handler. Event Handler for when the "Previous" Button is clicked:
        ///     closes this dialog.
        /// </summary>
        /// <param name="sender">Object that dispatched the event</param>
        /// <param name="e">Event Args</param>
        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            // If the caller opened this window with ShowDialog, closing it returns control there.
            this.Close();
        }
    }
}
