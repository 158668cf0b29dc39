using System.Reflection;
using System.Windows;

namespace GarnoDor.Dialogs
{
    /// <summary>
    /// Help > About: the product, its version, and the beta note and site that MainWindow shows.
    /// </summary>
    public partial class MenuAboutUsDialog : Window
    {
        public MenuAboutUsDialog()
        {
            InitializeComponent();
            txtVersion.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
