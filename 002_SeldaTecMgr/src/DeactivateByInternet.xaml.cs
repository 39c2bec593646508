/*
 * Sends this machine's identifier to a product key web service and, when the service reports
 * success, ends the activation locally and updates the open Backupsets window. On load the
 * identifier is read from MachineGuid in the 64-bit registry into a text box, and the click
 * handler sends that box's text, so the value shown is the value sent. After success the handler
 * stores an expiration far in the past and disables the activation-dependent controls. It then
 * closes any DeactivateProd window and finally this one.
 */
using System;
using System.ServiceModel;
using System.Windows;
using RetroLibrary;
using SeldaTecMgr.Product_Key_Service;

namespace SeldaTecMgr
{
    /// <summary>
    /// Interaction logic for DeactivateByInternet.xaml: asks Activation Services to release this
    /// machine's activation, then ends it locally as DeactivateByPhone does.
    /// </summary>
    public partial class DeactivateByInternet : Window
    {
        public DeactivateByInternet()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The 64-bit view is read so that a 32-bit build gets the same MachineGuid; a missing
            // key or value returns null and leaves the box empty.
            txtInstallation.Text = clsReadReg64FromApp32.RegistryWOW6432.getRegKeyVal(clsReadReg64FromApp32.RegHive.HKEY_LOCAL_MACHINE,
                                                                                      @"SOFTWARE\Microsoft\Cryptography",
                                                                                      "MachineGuid");
        }

        private void btnDeact_Click(object sender, RoutedEventArgs e)
        {
            string strTitle = "Product Deactivation";
            string strMsg;
            bool blnDeactivated;
            // Created before the try block so that finally can Abort it on every path, which drops
            // the channel without a graceful close.
            ProdKeyServiceClient pksClient = new ProdKeyServiceClient();

            try
            {
                using (new clsMousePointers.waitCursor())
                {
                    // The wait cursor covers only the remote call, so it is restored before any
                    // message box appears.
                    blnDeactivated = pksClient.wasDeativated(txtInstallation.Text);
                }

                if (!blnDeactivated)
                {
                    strMsg = "Product deactivation failed to complete.\n\nPlease try again, or deactivate by telephone.";
                    MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                using (new clsMousePointers.waitCursor())
                {
                    // Stores under Expiration a short date string a hundred years before today.
                    clsCryptos.updateShift("Expiration", DateTime.Now.AddYears(-100).ToShortDateString());
                }

                // Besides swapping Activate and Deactivate, Backupsets also loses Run Agent in
                // both the menu and the button.
                foreach (Window w in Application.Current.Windows)
                {
                    if (w.GetType() == typeof(Backupsets))
                    {
                        Backupsets bus = (Backupsets)w;
                        bus.mnuTools_ProdReg_Act.IsEnabled = true;
                        bus.mnuTools_ProdReg_Deact.IsEnabled = false;
                        bus.mnuTools_RunAgentNow.IsEnabled = false;
                        bus.btnRunAgent.IsEnabled = false;
                    }

                    if (w.GetType() == typeof(DeactivateProd))
                        w.Close();
                }

                MessageBox.Show("Product deactivation has completed successfully.", strTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Close();
            }
            catch (EndpointNotFoundException)
            {
                // Reached when the service endpoint cannot be contacted, which is distinct from
                // the service answering false above.
                strMsg = "Product Deactivation cannot continue. Currently unable to communicate with Activation Services.\n\n" +
                         "Please try again later or deactivate by telephone.";
                MessageBox.Show(strMsg, "Activation Services", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception ex)
            {
                strMsg = "The following unexpected error occurred after clicking [Deactivate]:\n\n" +
                         "TYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                MessageBox.Show(strMsg, "Unexpected Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                pksClient.Abort();
            }
        }
    }
}
