/*
 * Deactivates the product by phone without any code. On Deactivate it stores an expiration date
 * 100 years in the past and disables the activation and agent-run commands on open Backupsets
 * windows. It also closes DeactivateProd windows, confirms, and closes itself. Cancel puts the
 * Backupsets commands back in their activated state.
 */
namespace SeldaTecMgr
{
    using System;
    using System.Linq;
    using RetroLibrary;
    using System.Windows;
    using System.Windows.Controls;

    public partial class DeactivateByPhone : Window
    {
        public DeactivateByPhone()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Shows MachineGuid so the user can read it out; nothing else here uses it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // NOTE:  the retrival of the SID from the registry is making the following assumption:
            //        - the OS of the machine running this program is x64
            txtInstallation.Text = clsReadReg64FromApp32.RegistryWOW6432.getRegKeyVal(clsReadReg64FromApp32.RegHive.HKEY_LOCAL_MACHINE,
                                                                                      @"SOFTWARE\Microsoft\Cryptography",
                                                                                      "MachineGuid");
        }

        private void btnDeact_Click(object sender, RoutedEventArgs e)
        {
            string strTitle = "Product Deactivation";
            string strExpDate, strMsg;
            Backupsets bus;
            DeactivateProd deactProd;

            // ----------------------------------------------------------------------------
            // Deactivate by phone does not require entering a 'Product Deactivation Code'
            // ----------------------------------------------------------------------------
            DateTime dtExpDate = System.DateTime.Now;
            // For example, 5 March 2024 becomes 5 March 1924, a date that has already passed.
            dtExpDate = dtExpDate.AddYears(-100);
            strExpDate = dtExpDate.ToShortDateString();
            strMsg = "Product deactivation has completed successfully.";

            using (new clsMousePointers.waitCursor())
            {
                clsCryptos.updateShift("Expiration", strExpDate);
                // Backupsets windows lose both agent-run commands and Activate becomes available;
                // any DeactivateProd window is closed.
                foreach (Window w in Application.Current.Windows)
                {
                    if (w.GetType() == typeof(Backupsets))
                    {
                        bus = (Backupsets)w;
                        bus.mnuTools_ProdReg_Act.IsEnabled = true;
                        bus.mnuTools_ProdReg_Deact.IsEnabled = false;
                        bus.mnuTools_RunAgentNow.IsEnabled = false;
                        bus.btnRunAgent.IsEnabled = false;
                    }

                    if (w.GetType() == typeof(DeactivateProd))
                    {
                        deactProd = (DeactivateProd)w;
                        deactProd.Close();
                    }
                }
            }

            // The confirmation appears after the wait cursor has been restored.
            MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);

            Close();
        }

        /// <summary>
        /// Nothing was deactivated, so Deactivate and both agent-run commands are re-enabled and
        /// Activate is disabled.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Backupsets bus;

            foreach (Window w in Application.Current.Windows)
            {
                if (w.GetType() == typeof(Backupsets))
                {
                    bus = (Backupsets)w;
                    bus.mnuTools_ProdReg_Act.IsEnabled = false;
                    bus.mnuTools_ProdReg_Deact.IsEnabled = true;
                    bus.mnuTools_RunAgentNow.IsEnabled = true;
                    bus.btnRunAgent.IsEnabled = true;
                }
            }
            Close();
        }
    }
}
