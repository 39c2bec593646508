/*
 * Shows a dialog that loads the current database connection settings into its controls, lets the
 * user test them, and saves them to the config file. Window_Loaded parses
 * clsConnSettings.strPubConn into the fields. testCon opens a trial connection, and its result
 * decides whether OK is enabled. btnOK_Click calls updateConnInfo, which writes the values and
 * reloads strPubConn. It then refreshes any open ConfigWiz or Backupsets window so they pick up
 * the new connection.
 */
using System;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using RetroLibrary;

namespace SeldaTecMgr
{
    /// <summary>
    /// Edits and tests the connection to the SeldaTec database and saves it in RetroMGRconfig.xml.
    /// </summary>
    public partial class ConnectionEditor : Window
    {
        public ConnectionEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the controls from strPubConn, e.g. "Data Source=SRV1;Initial Catalog=dbsRetro;
        /// Integrated Security=SSPI;" gives instance SRV1, database dbsRetro and Windows.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            int intEqual = 0;
            string strConnName = "";
            string strConnVal = "";

            // Only pieces containing '=' are used, so the empty piece after a trailing ';' is
            // skipped. Key names must match exactly, including case.
            foreach (string strSetting in clsConnSettings.strPubConn.Split(';'))
            {
                intEqual = strSetting.IndexOf('=');
                if (intEqual > -1)
                {
                    // The split is at the first '=' only, so a password such as "a=b" keeps its
                    // "=b".
                    strConnName = strSetting.Substring(0, intEqual);
                    strConnVal = strSetting.Substring(intEqual + 1);

                    switch (strConnName)
                    {
                        // "Integrated Security" has no case, so Windows authentication is shown
                        // only when neither User Id nor Password is present.
                        case "Data Source":
                            txtSQLInstance.Text = strConnVal;
                            break;
                        case "Initial Catalog":
                            txtDB.Text = strConnVal;
                            break;
                        case "User Id":
                            txtSQLAcct.Text = strConnVal;
                            // Either credential key alone is enough to select SQL authentication.
                            rdbSQL.IsChecked = true;
                            break;
                        case "Password":
                            pwdSQLAcct.Password = strConnVal;
                            rdbSQL.IsChecked = true;
                            break;
                    }
                }
            }

            // A connection string without Initial Catalog still offers the default database name.
            if (txtDB.Text == string.Empty)
                txtDB.Text = "dbsRetro";

            txtSQLInstance.Focus();
        }

        private void rdbSQL_Checked(object sender, RoutedEventArgs e)
        {
            txtSQLAcct.IsEnabled = true;
            pwdSQLAcct.IsEnabled = true;
        }

        /// <summary>
        /// Switching back to SQL authentication starts with blank credentials.
        /// </summary>
        private void rdbSQL_Unchecked(object sender, RoutedEventArgs e)
        {
            txtSQLAcct.Text = "";
            pwdSQLAcct.Password = "";
            txtSQLAcct.IsEnabled = false;
            pwdSQLAcct.IsEnabled = false;
        }

        private void pwdSQLAcct_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Pressing Return in the password box runs the same test as the Test button.
            if (e.Key == Key.Return)
            {
                using (new clsMousePointers.waitCursor())
                    testCon();
            }

            // The Caps Lock hint is recomputed on every key release in the password box.
            lblCapsLockOn.Visibility = Keyboard.GetKeyStates(Key.CapsLock) == KeyStates.Toggled ? Visibility.Visible : Visibility.Hidden;
        }

        private void btnTestCon_Click(object sender, RoutedEventArgs e)
        {
            using (new clsMousePointers.waitCursor())
                testCon();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string strTitle = "";
            string strMsg = "";

            try
            {
                // Runs before the window loop, so the refreshed windows already see the rebuilt
                // strPubConn.
                updateConnInfo();

                foreach (Window wind in Application.Current.Windows)
                {
                    // the setup wizard goes on to its next step
                    if (wind.GetType() == typeof(ConfigWiz))
                    {
                        ConfigWiz objWiz = (ConfigWiz)wind;
                        // Hides the connect button and enables the install step, so the wizard can
                        // move on.
                        objWiz.btnConSQLSvr.Visibility = Visibility.Hidden;
                        objWiz.btnInitDBInstall.IsEnabled = true;
                    }

                    if (wind.GetType() == typeof(Backupsets))
                        ((Backupsets)wind).refreshGrid();
                }
            }
            catch (Exception ex)
            {
                strTitle = "Unexpected Error";
                strMsg = "An unexpected error occurred in event btnOK_Click().\n\nTYPE:\n" +
                    ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                // The dialog closes even when saving failed, after the error message has been
                // shown.
                this.Close();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Tests against master, so the database need not exist yet; a missing database still
        /// lets the settings be saved.
        /// </summary>
        private void testCon()
        {
            string strTitle = "Connection Test";
            // Catalog is fixed to master, whatever is typed in txtDB.
            string strConn = "Data Source=" + txtSQLInstance.Text + ";Initial Catalog=master;";

            if (rdbWin.IsChecked == true)
                strConn += "Integrated Security=SSPI;";
            else
                strConn += "User Id=" + txtSQLAcct.Text + ";Password=" + pwdSQLAcct.Password + ";";

            try
            {
                using (SqlConnection sqlConn = new SqlConnection(strConn))
                {
                    try
                    {
                        // On success OK is enabled. Every other outcome decides OK from the
                        // exception caught.
                        sqlConn.Open();
                        MessageBox.Show("Test connection succeeded.", strTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        btnOK.IsEnabled = true;
                    }
                    catch (SqlException SQLexc)
                    {
                        // For example, a login that reaches the server but has no access to the
                        // catalog gives a "Cannot open database" message. That enables OK without
                        // showing an error box, while any other SQL error disables OK.
                        btnOK.IsEnabled = SQLexc.Message.IndexOf("Cannot open database") > -1;
                        if (!btnOK.IsEnabled)
                            MessageBox.Show(SQLexc.Message, strTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
            catch (Exception exConn)
            {
                // e.g. a malformed connection string
                MessageBox.Show(exConn.Message, strTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                // Anything thrown outside SqlException, including by the SqlConnection
                // constructor, leaves OK disabled.
                btnOK.IsEnabled = false;
            }
        }

        /// <summary>
        /// Writes the settings into RetroMGRconfig.xml, decrypted while they are written and
        /// encrypted again if the file was encrypted, then rebuilds strPubConn from the file.
        /// </summary>
        private void updateConnInfo()
        {
            string strPath = clsAppSettings.appPath() + "\\RetroMGRconfig.xml";
            // The encryption status is read before decrypting, so it records the file's state as
            // it was found.
            bool blnEncrypted = clsCryptos.xmlStatus() == "E";
            bool blnWindows = rdbWin.IsChecked == true;

            clsCryptos.accessXML("Decrypt", strPath, true);

            clsConnSettings.setConn(strPath, "DataSource", txtSQLInstance.Text);
            clsConnSettings.setConn(strPath, "Database", txtDB.Text);
            clsConnSettings.setConn(strPath, "Authentication", blnWindows ? "Windows" : "SQL");
            // With Windows authentication the stored user and password are blanked, so stale SQL
            // credentials are not kept.
            clsConnSettings.setConn(strPath, "UserID", blnWindows ? "" : txtSQLAcct.Text);
            clsConnSettings.setConn(strPath, "Password", blnWindows ? "" : pwdSQLAcct.Password);

            if (blnEncrypted)
                clsCryptos.accessXML("Encrypt", strPath, true);

            // Rebuilds the shared connection string from the file just written, not from the
            // controls.
            clsConnSettings.getConn();
        }
    }
}
