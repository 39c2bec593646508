/*
 * Runs online product activation. The user types company and contact details plus a key split into
 * five boxes, and pressing Activate first checks that every text box is filled. It then gathers
 * those entries with machine identifiers from the registry and network settings into an
 * InstanceDetails object and sends it to the product key service client held in the field. On
 * success it stores a new expiration value and opens the Backupsets window or the connection
 * editor. It also closes any ActivateProd window, flips the Backupsets registration menu items and
 * closes itself. Failures are shown in message boxes and leave the dialog open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Net;
using System.ServiceModel;
using System.Security.Principal;
using System.Security.AccessControl;

using SeldaTecMgr.Product_Key_Service;

namespace SeldaTecMgr
{
    /// <summary>
    /// Interaction logic for ActivateByInternet.xaml
    /// </summary>
    public partial class ActivateByInternet : Window
    {
        /// <summary>
        /// One service client is created with the window and reused for every Activate press; it is
        /// closed only on the success path, just before the window closes, so a failed attempt can
        /// be retried with the same client.
        /// </summary>
        ProdKeyServiceClient pksClient = new ProdKeyServiceClient();

        public ActivateByInternet()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtCompanyName.Focus();
        }

        /// <summary>
        /// Each key group is five characters long. Reaching exactly five moves focus to the next
        /// group, so the whole key can be typed without clicking; the five handlers chain the same
        /// way.
        /// </summary>
        private void txtKeyGrp1_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtKeyGrp1.Text.Length == 5) { txtKeyGrp2.Focus(); }
        }

        private void txtKeyGrp2_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtKeyGrp2.Text.Length == 5) { txtKeyGrp3.Focus(); }
        }

        private void txtKeyGrp3_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtKeyGrp3.Text.Length == 5) { txtKeyGrp4.Focus(); }
        }

        private void txtKeyGrp4_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtKeyGrp4.Text.Length == 5) { txtKeyGrp5.Focus(); }
        }

        private void txtKeyGrp5_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The last group hands focus to the Activate button rather than to another box.
            if (txtKeyGrp5.Text.Length == 5) { btnActivate.Focus(); }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel puts every open Backupsets window's registration menu back to the unactivated
            // state, with Activate enabled and Deactivate disabled; with none open, it only
            // closes.
            foreach (Window appWindow in Application.Current.Windows)
            {
                if (appWindow.GetType() == typeof(Backupsets))
                {
                    Backupsets backupsetsWindow = (Backupsets)appWindow;
                    backupsetsWindow.mnuTools_ProdReg_Act.IsEnabled = true;
                    backupsetsWindow.mnuTools_ProdReg_Deact.IsEnabled = false;
                }
            }

            this.Close();
        }

        private void btnActivate_Click(object sender, RoutedEventArgs e)
        {
            bool isValidActvation = false;
            bool isProdForm = false;
            int indx = -1;

            string strTitle = "Product Activation";
            // The stored expiration is a hundred years from now in the current culture's short
            // date format, so activating on a given day stores the same day one hundred years
            // later.
            string strExpDate = DateTime.Now.AddYears(100).ToShortDateString();
            string strMsg = "";
            
            try
            {
                //-- gather product and instance details
                InstanceDetails instanceDtls = new InstanceDetails();
                // boxesAreFilled shows its own message naming the empty boxes, so when it returns
                // false nothing else happens and the dialog stays open for correction.
                if (this.boxesAreFilled())
                {
                    // The key is rebuilt in dash-separated form: groups AAAAA, BBBBB, CCCCC, DDDDD
                    // and EEEEE become AAAAA-BBBBB-CCCCC-DDDDD-EEEEE.
                    instanceDtls.ProductKey = this.txtKeyGrp1.Text + "-" + this.txtKeyGrp2.Text + "-" + this.txtKeyGrp3.Text + "-" + this.txtKeyGrp4.Text + "-" + this.txtKeyGrp5.Text;
                    // The machine identity sent to the service is MachineGuid, ProductId,
                    // RegisteredOrganization and RegisteredOwner from HKEY_LOCAL_MACHINE, plus
                    // machine name, MAC and local IP. A failure in any of these reads lands in the
                    // general catch below.
                    instanceDtls.MachineGUID = clsReadReg64FromApp32.RegistryWOW6432.getRegKeyVal(
                        clsReadReg64FromApp32.RegHive.HKEY_LOCAL_MACHINE,
                        @"SOFTWARE\Microsoft\Cryptography", "MachineGuid");
                    instanceDtls.MachineName = System.Environment.MachineName;
                    instanceDtls.MAC = RetroLibrary.clsAppSettings.getMACAddress(instanceDtls.MachineName);
                    instanceDtls.IPAddress = RetroLibrary.clsAppSettings.getLocalIP();
                    instanceDtls.WinKeyCode = clsReadReg64FromApp32.RegistryWOW6432.getRegKeyVal(
                        clsReadReg64FromApp32.RegHive.HKEY_LOCAL_MACHINE,
                        @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductId");
                    instanceDtls.RegisteredOrg = clsReadReg64FromApp32.RegistryWOW6432.getRegKeyVal(
                        clsReadReg64FromApp32.RegHive.HKEY_LOCAL_MACHINE,
                        @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "RegisteredOrganization");
                    instanceDtls.RegisteredOwner = clsReadReg64FromApp32.RegistryWOW6432.getRegKeyVal(
                        clsReadReg64FromApp32.RegHive.HKEY_LOCAL_MACHINE,
                        @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "RegisteredOwner");
                    instanceDtls.CompanyName = this.txtCompanyName.Text;
                    instanceDtls.ContactName = this.txtContactName.Text;
                    instanceDtls.ContactPhone = this.txtContactPhone.Text;
                    instanceDtls.ContactEmail = this.txtContactEmail.Text;
                    instanceDtls.Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    instanceDtls.ActivationDate = System.DateTime.Now;

                    //-- has product been activated?
                    using (new RetroLibrary.clsMousePointers.waitCursor())
                    {
                        // The service call sits inside a using block around a wait-cursor object,
                        // so that object is disposed even when the call throws into the catch
                        // blocks below.
                        isValidActvation = pksClient.isValidActivation(instanceDtls);
                    }

                    if (isValidActvation)
                    {
                        using (new RetroLibrary.clsMousePointers.waitCursor())
                        {
                            // The expiration is written only after the service reports the
                            // activation as valid; an invalid result leaves it unchanged.
                            RetroLibrary.clsCryptos.updateShift("Expiration", strExpDate);
                        }

                        strMsg = "Product activation has completed successfully.\n\n" +
                                 "Thank you for using SynoVo Solutions SeldaTec (Enterprise Reporting System).";
                        MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    
                        //-- with saved connection settings, launch the MainWindow form
                        //-- unless one is already open... otherwise
                        //-- open the Connections Editor
                        if (RetroLibrary.clsConnSettings.getConn())
                        {
                            // If a Backupsets window is already open, it is reused; otherwise a
                            // new one is created and made the application's main window before it
                            // is shown.
                            foreach (Window appWindow in Application.Current.Windows)
                            {
                                if (appWindow.GetType() == typeof(Backupsets)) { isProdForm = true; }
                            }

                            if (!isProdForm)
                            {
                                Backupsets backupsetsWindow = new Backupsets();
                                Application.Current.MainWindow = backupsetsWindow;
                                backupsetsWindow.Show();
                            }
                        }
                        else
                        {
                            // Without saved connection settings, the connection editor becomes the
                            // main window and is shown modally, so the steps below wait until it
                            // closes.
                            ConnectionEditor condlg = new ConnectionEditor();
                            Application.Current.MainWindow = condlg;
                            condlg.ShowDialog();
                        }

                        //-- kill the ActivateProd form
                        foreach (Window appWindow in Application.Current.Windows)
                        {
                            // This loop runs after the next window is in place. It closes any
                            // ActivateProd chooser and switches each Backupsets window's menu to
                            // the activated state, with Activate disabled and Deactivate enabled.
                            if (appWindow.GetType() == typeof(ActivateProd))
                            {
                                ActivateProd activateWindow = (ActivateProd)appWindow;
                                activateWindow.Close();
                            }

                            if (appWindow.GetType() == typeof(Backupsets))
                            {
                                Backupsets backupsetsWindow = (Backupsets)appWindow;
                                backupsetsWindow.mnuTools_ProdReg_Act.IsEnabled = false;
                                backupsetsWindow.mnuTools_ProdReg_Deact.IsEnabled = true;
                            }
                        }

                        pksClient.Close();
                        this.Close();
                    }
                    else
                    {
                        strMsg = "Product activation failed to complete.\n\n" +
                                 "Please double-check the product key and try again, or contact SynoVo Solutions technical support for further assistance.";
                        MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }
            catch (EndpointNotFoundException endEx)
            {
                // The message text picks the report: when it contains the no-endpoint wording, the
                // user gets a retry-later notice; any other endpoint error shows its type and
                // message.
                indx = endEx.Message.IndexOf("There was no endpoint listening at");
                if (indx > -1)
                {
                    // -- unable to connect to Activation Services
                    strTitle = "Activation Services";
                    strMsg = "Product Activation cannot continue. Currently unable to communicate with Activation Services.\n\n" +
                             "Please try again later or contact SynoVo Solutions technical support for further assistance.";
                    MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    strTitle = "Endpoint Not Found";
                    strMsg = "The following unexpected error occurred after clicking [Activate] within the Product Activation form:\n\n" +
                             "TYPE:\n" + endEx.GetType().ToString() + "\n\n" +
                             "DESCRIPTION:\n" + endEx.Message;
                    MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch (Exception ex)
            {
                // Any other exception, from the service, registry or network helpers, is shown
                // with its type and message, and the dialog stays open.
                strTitle = "Unexpected Error";
                strMsg = "The following unexpected error occurred after clicking [Activate] within the Product Activation form:\n\n" +
                         "TYPE:\n" + ex.GetType().ToString() + "\n\n" +
                         "DESCRIPTION:\n" + ex.Message;
                MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Walks every TextBox found under this window and adds each empty one's Tag on its own
        /// tab-indented line. It returns false and shows the list when any box is empty.
        /// </summary>
        private bool boxesAreFilled()
        {
            bool status = true;
            int indx = -1;

            string strTitle = string.Empty;
            string strMsg = string.Empty;
            string strBoxes = string.Empty;

            //-- make sure all of the boxes are filled in
            foreach (TextBox txtbox in RetroLibrary.clsAppWindows.findChildCtrls<TextBox>(this))
            {
                if (txtbox.Text == string.Empty)
                {
                    // Boxes tagged Product Key are listed once, however many are empty. For
                    // example, two empty key groups and one other empty box give two lines:
                    // Product Key and that box's tag.
                    if (txtbox.Tag.ToString() == "Product Key") { indx = strBoxes.IndexOf("Product Key"); if (indx == -1) { strBoxes = strBoxes + "\t" + txtbox.Tag + "\n"; } }
                    else { strBoxes = strBoxes + "\t" + txtbox.Tag + "\n"; }
                }
            }

            if (strBoxes != string.Empty)
            {
                status = false;
                strTitle = "Information Required";
                strMsg = "The following boxes have not been completed:\n\n" +
                         strBoxes + "\nYou must complete these boxes before you can activate.";
                MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            return status;
        }
    }
}
