/*
 * Lets the user choose how to deactivate. Continue opens the internet or phone deactivation dialog
 * modally, depending on the radio button. Cancel returns every open Backupsets window to its
 * activated menu state and closes this window.
 */
using System.Windows;
using System.Windows.Controls;

using System.Security.Principal;
using System.Security.AccessControl;

namespace SeldaTecMgr
{
    /// <summary>
    /// Interaction logic for DeactivateProd.xaml
    /// </summary>
    public partial class DeactivateProd : Window
    {
        public DeactivateProd()
        {
            InitializeComponent();
        }

        private void btnCont_Click(object sender, RoutedEventArgs e)
        {
            // Any state other than the internet option being checked, including an unset value,
            // falls through to the phone dialog.
            if (rbInternet.IsChecked == true)
            {
                DeactivateByInternet deactInternetWindow = new DeactivateByInternet();
                deactInternetWindow.ShowDialog();
            }
            else
            {
                DeactivateByPhone deactPhoneWindow = new DeactivateByPhone();
                deactPhoneWindow.ShowDialog();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel enables Deactivate, the run-agent menu item and the run-agent button, and
            // disables Activate on each open Backupsets window.
            foreach (Window appWindow in Application.Current.Windows)
            {
                if (appWindow.GetType() == typeof(Backupsets))
                {
                    Backupsets backupsetsWindow = (Backupsets)appWindow;
                    backupsetsWindow.mnuTools_ProdReg_Act.IsEnabled = false;
                    backupsetsWindow.mnuTools_ProdReg_Deact.IsEnabled = true;
                    backupsetsWindow.mnuTools_RunAgentNow.IsEnabled = true;
                    backupsetsWindow.btnRunAgent.IsEnabled = true;
                }
            }
            this.Close();
        }
    }
}
