/*
 * Edits and saves this console's application settings in a WPF window backed by two SQL Server
 * tables, and lets the user choose where user accounts come from: local machine groups, Active
 * Directory groups or neither. On load, the mail dropdowns are filled, the stored values are read
 * into the boxes and a snapshot of them is taken. OK validates the entries, inserts or updates the
 * row for this IP, updates the shared row, and then compares against the snapshot to rebuild a
 * stored procedure or agent job and offer a restart. Database objects are changed through modObj,
 * which retries on timeouts and on blocked server components using static counters and sqlAccess.
 */
#pragma warning disable 1591

namespace SeldaTecMgr
{
    using System.Windows;
    using System.Text.RegularExpressions;
    using System.IO;
    using System;
    using System.Windows.Media;
    using RetroLibrary;
    using System.Collections.Generic;
    using System.DirectoryServices.AccountManagement;
    using System.Data.SqlClient;
    using System.Windows.Controls;
    using System.Collections;
    using System.Diagnostics;

    /// <summary>
    /// Interaction logic for ERSsettings.xaml
    /// </summary>
    public partial class ERSsettings : Window
    {
        /// <summary>
        /// Static, so shared by every instance and every modObj call. Counts the timeouts modObj
        /// has seen and is reset only when the user chooses to keep waiting, never after a success.
        /// </summary>
        public static int intNumTimeouts = 0;
        /// <summary>
        /// Command timeout in seconds for modObj, also static. Each timeout adds 30 and nothing
        /// lowers it, so the values run 30, 60, 90, 120, 150, and later calls start from the last
        /// value reached.
        /// </summary>
        public static int intSeconds = 30;

        /// <summary>
        /// Set to true by getAppSettings when no tblMGRsettings row matches this console's IP.
        /// btnOK_Click then uses INSERT instead of UPDATE and closes without the rebuild and
        /// restart steps.
        /// </summary>
        public bool blnNewInstance = false;
        /// <summary>
        /// Replaced in Window_Loaded by clsAppSettings.getLocalIP(). It is the ConsoleIP key used
        /// both when reading and when saving the per-console row.
        /// </summary>
        public string strLocalIP = "0.0.0.0";

        /// <summary>
        /// Database name that modObj puts in Initial Catalog for the Table, Procedure and
        /// Encryption object types.
        /// </summary>
        public string pstrDBName = "dbsRetro";
        /// <summary>
        /// This field and the pstr fields after it, down to pstrADgrpName, hold the values shown
        /// after loading, as taken by recordCurrSettings. btnOK_Click compares the boxes against
        /// them to decide what to rebuild and whether to offer a restart.
        /// </summary>
        public string pstrSQLEdition = "";
        public string pstrDBMailProfile = "";
        public string pstrMailOpName = "";
        public string pstrMailRecips = "";
        public string pstrRptMgrURL = "";
        public string pstrRptSvrURL = "";
        public string pstrRptDayRng = "";
        public string pstrAgentPath = "";
        public string pstrBackupUTX = "";
        public string pstrOpsLogUTX = "";
        public string pstrLocalGrp = "";
        public string pstrDomainName = "";
        public string pstrADsrvName = "";
        public string pstrADgrpName = "";



        /// <summary>
        /// After InitializeComponent, sets the three group-box borders: the AD box blue and the
        /// other two black, the same colours rbAD_Checked draws.
        /// </summary>
        public ERSsettings()
        {
            InitializeComponent();

            // Change control border colors to their original colors palette values
            this.gbGetUsersFrom.BorderBrush = new System.Windows.Media.LinearGradientBrush(System.Windows.Media.Color.FromRgb(0, 0, 0), System.Windows.Media.Color.FromRgb(0, 0, 0), 0.0);
            this.gbWinGrp.BorderBrush = new System.Windows.Media.LinearGradientBrush(System.Windows.Media.Color.FromRgb(0, 0, 0), System.Windows.Media.Color.FromRgb(0, 0, 0), 0.0);
            this.gbAD.BorderBrush = new System.Windows.Media.LinearGradientBrush(System.Windows.Media.Color.FromRgb(0, 0, 254), System.Windows.Media.Color.FromRgb(0, 0, 254), 0.0);
        }



        /// <summary>
        /// Order matters here. The mail lists are filled before getAppSettings so that its
        /// SelectedValue assignments can find matching items. recordCurrSettings runs last so that
        /// the snapshot holds the stored values rather than the blank starting boxes.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Save local ip address
            strLocalIP = clsAppSettings.getLocalIP();

            // Populate the db mail profile and mail operator dropdown lists
            popMailProf();
            popMailOps();

            // Get settings from the database
            getAppSettings(strLocalIP);

            // Save current settings
            recordCurrSettings();
        }

        /// <summary>
        /// Switches the form to local-machine mode. Only the local group box is enabled and
        /// highlighted in blue, the AD fields are blanked, both group lists go back to index 0, and
        /// then the local group list is reloaded. getAppSettings depends on this reset running
        /// before it selects the stored group.
        /// </summary>
        private void rbLocalMach_Checked(object sender, RoutedEventArgs e)
        {
            // A NullReferenceException is ignored. It can occur when the Checked event fires while
            // XAML is still loading and the controls named later are not yet assigned.
            try
            {
                if (rbLocalMach.IsChecked == true)
                {
                    // Make the changes
                    this.lblRequiredLocal.Visibility = Visibility.Visible;
                    this.lblRequiredAD.Visibility = Visibility.Hidden;

                    this.gbWinGrp.IsEnabled = true;
                    this.gbAD.IsEnabled = false;

                    this.rbOther.Foreground = Brushes.Black;
                    this.rbLocalMach.Foreground = Brushes.Blue;
                    this.rbAD.Foreground = Brushes.Black;

                    this.gbGetUsersFrom.Foreground = Brushes.Black;
                    this.gbWinGrp.Foreground = Brushes.Blue;
                    this.gbAD.Foreground = Brushes.Black;

                    this.gbGetUsersFrom.BorderBrush = new System.Windows.Media.LinearGradientBrush(System.Windows.Media.Color.FromRgb(0, 0, 0), System.Windows.Media.Color.FromRgb(0, 0, 0), 0.0);
                    this.gbWinGrp.BorderBrush = new System.Windows.Media.LinearGradientBrush(System.Windows.Media.Color.FromRgb(0, 0, 254), System.Windows.Media.Color.FromRgb(0, 0, 254), 0.0);
                    this.gbAD.BorderBrush = new System.Windows.Media.LinearGradientBrush(System.Windows.Media.Color.FromRgb(0, 0, 0), System.Windows.Media.Color.FromRgb(0, 0, 0), 0.0);

                    // Index 0 of the local list is the blank item that getLocalGrps adds, which
                    // btnOK_Click treats as no selection.
                    this.cmbLocalGrps.SelectedIndex = 0;
                    this.txtDomainName.Text = "";
                    this.txtADServer.Text = "";
                    this.cmbADgrps.SelectedIndex = 0;

                    // Get local groups
                    getLocalGrps();
                }
            }
            catch (NullReferenceException) { }
        }

        /// <summary>
        /// Same layout as rbLocalMach_Checked but for AD mode: only the AD box is enabled, and the
        /// domain and server boxes are cleared. No group list is loaded here. That happens once
        /// both domain and server have values, when the domain box loses focus or a domain or
        /// server button is clicked.
        /// </summary>
        private void rbAD_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (rbAD.IsChecked == true)
                {
                    // Make the changes
                    this.lblRequiredLocal.Visibility = Visibility.Hidden;
                    this.lblRequiredAD.Visibility = Visibility.Visible;

                    this.gbWinGrp.IsEnabled = false;
                    this.gbAD.IsEnabled = true;

                    this.rbOther.Foreground = Brushes.Black;
                    this.rbLocalMach.Foreground = Brushes.Black;
                    this.rbAD.Foreground = Brushes.Blue;

                    this.gbGetUsersFrom.Foreground = Brushes.Black;
                    this.gbWinGrp.Foreground = Brushes.Black;
                    this.gbAD.Foreground = Brushes.Blue;

                    this.gbGetUsersFrom.BorderBrush = new System.Windows.Media.LinearGradientBrush(System.Windows.Media.Color.FromRgb(0, 0, 0), System.Windows.Media.Color.FromRgb(0, 0, 0), 0.0);
                    this.gbWinGrp.BorderBrush = new System.Windows.Media.LinearGradientBrush(System.Windows.Media.Color.FromRgb(0, 0, 0), System.Windows.Media.Color.FromRgb(0, 0, 0), 0.0);
                    this.gbAD.BorderBrush = new System.Windows.Media.LinearGradientBrush(System.Windows.Media.Color.FromRgb(0, 0, 254), System.Windows.Media.Color.FromRgb(0, 0, 254), 0.0);

                    this.cmbLocalGrps.SelectedIndex = 0;
                    // Because these boxes are cleared here, getAppSettings has to fill the stored
                    // domain and server after checking this radio button, and it does.
                    this.txtDomainName.Text = "";
                    this.txtADServer.Text = "";
                    this.cmbADgrps.SelectedIndex = 0;
                }
            }
            catch (NullReferenceException) { }
        }

        /// <summary>
        /// Neither source is used: both group boxes are disabled and the outer box is highlighted.
        /// In this mode btnOK_Click saves UserResource as N/A and checks no group fields.
        /// </summary>
        private void rbOther_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (rbOther.IsChecked == true)
                {
                    // Make the changes
                    this.lblRequiredLocal.Visibility = Visibility.Hidden;
                    this.lblRequiredAD.Visibility = Visibility.Hidden;

                    this.gbWinGrp.IsEnabled = false;
                    this.gbAD.IsEnabled = false;

                    this.rbOther.Foreground = Brushes.Blue;
                    this.rbLocalMach.Foreground = Brushes.Black;
                    this.rbAD.Foreground = Brushes.Black;

                    this.gbGetUsersFrom.Foreground = Brushes.Blue;
                    this.gbWinGrp.Foreground = Brushes.Black;
                    this.gbAD.Foreground = Brushes.Black;

                    this.gbGetUsersFrom.BorderBrush = new System.Windows.Media.LinearGradientBrush(System.Windows.Media.Color.FromRgb(0, 0, 254), System.Windows.Media.Color.FromRgb(0, 0, 254), 0.0);
                    this.gbWinGrp.BorderBrush = new System.Windows.Media.LinearGradientBrush(System.Windows.Media.Color.FromRgb(0, 0, 0), System.Windows.Media.Color.FromRgb(0, 0, 0), 0.0);
                    this.gbAD.BorderBrush = new System.Windows.Media.LinearGradientBrush(System.Windows.Media.Color.FromRgb(0, 0, 0), System.Windows.Media.Color.FromRgb(0, 0, 0), 0.0);

                    this.cmbLocalGrps.SelectedIndex = 0;
                    this.txtDomainName.Text = "";
                    this.txtADServer.Text = "";
                    this.cmbADgrps.SelectedIndex = 0;
                    this.cmbADgrps.Text = "";
                }
            }
            catch (NullReferenceException) { }
        }



        /// <summary>
        /// Reloads the AD groups when the domain box loses focus, but only when both domain and
        /// server are filled. Otherwise the list stays empty after the clear.
        /// </summary>
        private void txtDomainName_LostFocus(object sender, RoutedEventArgs e)
        {
            // Clear AD group dropdown list of all items, and then populate it
            this.cmbADgrps.ItemsSource = null;
            this.cmbADgrps.Items.Clear();

            if (txtDomainName.Text != null && txtDomainName.Text != "")
            {
                if (txtADServer.Text != null && txtADServer.Text != "")
                {
                    getADgrps(txtDomainName.Text, txtADServer.Text);
                }
            }
        }

        /// <summary>
        /// Fills the domain box with the logged-on user's domain from Environment.UserDomainName,
        /// then loads the groups if a server is already entered.
        /// </summary>
        private void btnDomain_Click(object sender, RoutedEventArgs e)
        {
            // Get domain name
            String strDomain = System.Environment.UserDomainName;

            // Populate text box
            txtDomainName.Text = strDomain;

            // Get AD groups
            if (txtDomainName.Text != null && txtDomainName.Text != "")
            {
                if (txtADServer.Text != null && txtADServer.Text != "")
                {
                    getADgrps(txtDomainName.Text, txtADServer.Text);
                }
            }
        }

        /// <summary>
        /// Asks the current domain which domain controller this machine is connected to, puts that
        /// name in the server box, and loads the groups when the domain box is also filled. A wait
        /// cursor is shown for the duration.
        /// </summary>
        private void btnADserver_Click(object sender, RoutedEventArgs e)
        {
            string strTitle = "";
            string strMsg = "";

            try
            {
                // Set the mouse pointer
                using (clsMousePointers.waitCursor waiting = new clsMousePointers.waitCursor())
                {
                    // Get AD server name
                    using (PrincipalContext context = new PrincipalContext(ContextType.Domain))
                    {
                        // A Domain context created without a name binds to the current machine's
                        // or user's domain. This therefore works only when the computer belongs to
                        // a domain and can reach it.
                        txtADServer.Text = context.ConnectedServer;
                    }

                    // Get AD groups
                    if (txtDomainName.Text != null && txtDomainName.Text != "")
                    {
                        if (txtADServer.Text != null && txtADServer.Text != "")
                        {
                            getADgrps(txtDomainName.Text, txtADServer.Text);
                        }
                    }
                }
            }
            catch (PrincipalServerDownException ex)
            {
                // Matched on the message text: only that wording gets the short explanation, and
                // any other server-down message is shown in full.
                if (ex.Message.IndexOf("server could not be contacted") > -1)
                {
                    strTitle = "Server Communication";
                    strMsg = "The active directory server could not be contacted.\n\nVerify that the value in the 'Domain Name' box is valid and confirm that your computer is logged into the domain.";
                    MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    strTitle = "Principal Server Exception";
                    strMsg = "The following unexpected princial server down exception occurred in event btnADserver_Click():\n\n" + ex.Message;
                    MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // COM errors from the directory lookup are sorted the same way, by their message
                // text.
                if (ex.Message.IndexOf("could not be contacted") > -1)
                {
                    strTitle = "Find Domain";
                    strMsg = "Unable to communicate with the domain.\n\nVerify that the value in the 'Domain Name' box is valid and confirm that your computer is logged into the domain.";
                    MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    strTitle = "COM Exception";
                    strMsg = "The following unexpected COM exception occurred in event btnADserver_Click():\n\n" + ex.Message;
                    MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                strTitle = "Unexpected Error";
                strMsg = "An unexpected error occurred in event btnADserver_Click().\n\n" +
                    "TYPE:\n" + ex.GetType().ToString() + "\n\n" +
                    "DESCRIPTION:\n" + ex.Message;
                MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Same steps as btnDomain_Click. It resets the domain box to the current user's domain
        /// before reloading the groups, so a domain the user typed is replaced.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Get domain name
            String strDomain = System.Environment.UserDomainName;

            // Populate text box
            txtDomainName.Text = strDomain;

            // Get AD groups
            if (txtDomainName.Text != null && txtDomainName.Text != "")
            {
                if (txtADServer.Text != null && txtADServer.Text != "")
                {
                    getADgrps(txtDomainName.Text, txtADServer.Text);
                }
            }
        }

        /// <summary>
        /// Reads the server's edition string into the box through getSQLsetting, which returns
        /// (unknown) when no row comes back or the query fails.
        /// </summary>
        private void btnSQLEdition_Click(object sender, RoutedEventArgs e)
        {
            int intCol = 0;
            string strSQL = "SELECT SERVERPROPERTY('Edition') AS Edition";

            txtSQLEdition.Text = getSQLsetting(strSQL, intCol);
        }

        /// <summary>
        /// popMailProf appends to the list, so the list is cleared first to keep each profile from
        /// being listed twice. btnMailOp_Click does the same for operators.
        /// </summary>
        private void btnDBMailProfile_Click(object sender, RoutedEventArgs e)
        {
            cmbMailProf.Items.Clear();
            popMailProf();
        }

        private void btnMailOp_Click(object sender, RoutedEventArgs e)
        {
            cmbMailOps.Items.Clear();
            popMailOps();
        }

        /// <summary>
        /// The agent dialog starts in the application's folder and accepts only a file named
        /// seldaTec.exe.
        /// </summary>
        private void btnERSpath_Click(object sender, RoutedEventArgs e)
        {
            string strCtrlName = "txtRetroFile1";
            string strTitle = "Select location of SeldaTec *.exe file:";
            string strDir = clsAppSettings.appPath();
            string strFilter = "SeldaTec (seldaTec.exe)|seldaTec.exe";

            fileOpenDlg(strCtrlName, strFilter, strTitle, strDir);
        }

        /// <summary>
        /// Chooses the backup report file. The dialog starts in the folder of the operations log
        /// file when that box is set. For C:\logs\ops.utx the last backslash is at index 7, so
        /// Substring(0, 7) gives C:\logs. fileOpenDlg still prefers the target box's own text when
        /// it is not empty.
        /// </summary>
        private void btnUTXfile_Click(object sender, RoutedEventArgs e)
        {
            int intPos = -1;
            string strCtrlName = "txtRetroFile2";
            string strTitle = "Select location of Backup Report UTX file:";
            string strDir = "C:\\";
            string strFilter = "Retrospect file (*.utx)|*.utx";

            if (!(txtRetroFile3.Text == null || txtRetroFile3.Text == ""))
            {
                intPos = txtRetroFile3.Text.LastIndexOf("\\");
                strDir = txtRetroFile3.Text.Substring(0, intPos);
            }

            fileOpenDlg(strCtrlName, strFilter, strTitle, strDir);
        }

        /// <summary>
        /// Mirror of btnUTXfile_Click: chooses the operations log file, starting in the folder of
        /// the backup report file when that box is filled.
        /// </summary>
        private void btnLOGfile_Click(object sender, RoutedEventArgs e)
        {
            int intPos = -1;
            string strCtrlName = "txtRetroFile3";
            string strTitle = "Select location of Operations Log UTX file:";
            string strDir = "C:\\";
            string strFilter = "Retrospect file (*.utx)|*.utx";

            if (!(txtRetroFile2.Text == null || txtRetroFile2.Text == ""))
            {
                intPos = txtRetroFile2.Text.LastIndexOf("\\");
                strDir = txtRetroFile2.Text.Substring(0, intPos);
            }

            fileOpenDlg(strCtrlName, strFilter, strTitle, strDir);
        }



        /// <summary>
        /// Copies the part of the selected value from the first CN= onward into txtADgrp. For a
        /// value Team CN=Ops, IndexOf gives 5 and the box gets CN=Ops. A value without CN= leaves
        /// the box unchanged.
        /// </summary>
        private void cmbADgrps_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int pos = -1;
            String strDN = String.Empty;

            String strTitle = String.Empty;
            String strMsg = String.Empty;

            // A list that is cleared or reloaded only deselects: there is no group to read.
            if (e.AddedItems.Count == 0)
                return;

            try
            {
                // A null SelectedValue makes ToString throw NullReferenceException, which is
                // reported below as a group missing from the list.
                strDN = cmbADgrps.SelectedValue.ToString(); 
                pos = strDN.IndexOf("CN=");
                if (pos > -1)
                    txtADgrp.Text = strDN.Substring(pos);
            }
            catch (NullReferenceException)
            {
                strTitle = "AD Group";
                strMsg = "Application Settings is trying to auto-select an Active Directory group that does not exist in the dropdown list. " +
                    "Please verify the Active Directory settings and make the necessary corrections.";

                MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            catch (Exception ex)
            {
                strTitle = "Unexpected Error";
                strMsg = "An unexpected error occurred in event cmbADgrps_SelectionChanged() of window Application Settings.\n\n" +
                    "TYPE:\n" + ex.GetType().ToString() + "\n\n" +
                    "DESCRIPTION:\n" + ex.Message;

                MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }



        /// <summary>
        /// Saves the form in stages, each one gated on the one before. The user-source tab must be
        /// complete; then the recipients, file paths and day range must pass; then both tables are
        /// written over one connection. Only after a successful write are the shared clsDBObjects
        /// values set, a waiting setup wizard released and, for an existing configuration, changed
        /// values acted on. Any failure leaves the window open.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            bool blnIsExpressEd = false;
            bool blnQuerySQL = false;
            bool blnCmdStat = true;
            bool blnValidEmails = true;
            bool blnValidPaths = true;
            bool blnValidDayRange = false;

            MessageBoxResult msgResult = MessageBoxResult.None;

            SqlConnection connSQL = new SqlConnection();
            SqlCommand cmdSQL = new SqlCommand();

            string strTitle = "";
            string strCmdText = "", strNextChar = "";
            string strMsg = "";

            String strRecips = txtMailRecips.Text;

            //############################################################################################################## 
            //######################################  Process the settings in tab 1  ####################################### 

            #region tab1
            // Check user's choice of credentials source
            string strUserResrc = "N/A";

            if (rbLocalMach.IsChecked == true)
            {
                // Check for minimum data requirents
                if (cmbLocalGrps.SelectedIndex > 0)
                {
                    strUserResrc = "Local";
                }

                // Notify user of data error 
                else
                {
                    // Select the tab with the invalid data
                    tabCtrlSettings.SelectedIndex = 3;
                    blnCmdStat = false;

                    strTitle = "Local Group";
                    strMsg = "Cannot save settings. A value must be selected from the Local Machine Group dropdown list.\n\n" +
                        "Select a group and click [OK] again. Or click [Cancel] to close without saving settings.";

                    MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else if (rbAD.IsChecked == true)
            {
                // Check for minimum data requirents
                if (txtDomainName.Text.Length > 0 && txtADServer.Text.Length > 0 && cmbADgrps.Text.Length > 0)
                {
                    strUserResrc = "AD";
                }

                // Notify user of data error 
                else
                {
                    // Select the tab with the invalid data
                    tabCtrlSettings.SelectedIndex = 3;
                    blnCmdStat = false;

                    strTitle = "Active Directory";
                    strMsg = "Cannot save settings. To successfully access the active directory, each of the following boxes must have a valid value:\n\n" +
                        "\t* Domain\n" +
                        "\t* AD Server\n" +
                        "\t* AD Group\n\n" +
                        "Enter valid values in each box and click [OK] again. Or click [Cancel] to close without saving settings.";

                    MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            #endregion

            //############################################################################################################## 
            //######################################  Process the settings in tab 3  ####################################### 

            #region tab3
            if (blnCmdStat != false)
            {
                // The email check runs only when recipients were entered; the path and day-range
                // checks run on every save.
                if (strRecips.Length > 0)
                {
                    // Remove a trailing semicolon
                    strNextChar = strRecips.Substring(strRecips.Length - 1);
                    // A trailing semicolon would make Split in validEmails produce an empty last
                    // entry, which fails the pattern. For example, a;b; becomes a;b. Only this
                    // local copy is trimmed: the box text saved below keeps its semicolon.
                    if (strNextChar == ";")
                        strRecips = strRecips.Substring(0, strRecips.Length - 1);

                    blnValidEmails = validEmails(strRecips);
                }
                // All three checks run and each shows its own message, so one click can report
                // several problems. blnValidEmails stays true when no recipients are entered.
                blnValidPaths = validPaths();
                blnValidDayRange = validDayRange(txtRptDayRange.Text);

                if (blnValidEmails == true && blnValidPaths != false && blnValidDayRange == true)
                {
                    // blnNewInstance comes from getAppSettings. With no row for this IP, an INSERT
                    // creates one; otherwise the existing row is updated.
                    if (blnNewInstance == true)
                    {
                        strCmdText = "INSERT INTO tblMGRsettings(" +
                            "ConsoleIP, UserResource, LocalGroup, DomainName, ADserver, ADgroup, SeldaTecpath, BackupRptUTX, OpsLogUTX) " +
                            "VALUES(@ConsoleIP, @UserResource, @LocalGroup, @DomainName, @ADserver, @ADgroup, @SeldaTecpath, @BackupRptUTX, @OpsLogUTX)";
                    }
                    else
                    {
                        // The WHERE clause uses LIKE, but an IP string contains no % or _
                        // wildcards, so it matches only rows whose ConsoleIP equals this console's
                        // IP.
                        strCmdText = "UPDATE tblMGRsettings SET " +
                            "UserResource = @UserResource, " +
                            "LocalGroup = @LocalGroup, " +
                            "DomainName = @DomainName, " +
                            "ADserver = @ADserver, " +
                            "ADgroup = @ADgroup, " +
                            "SeldaTecpath = @SeldaTecpath, " +
                            "BackupRptUTX = @BackupRptUTX, " +
                            "OpsLogUTX = @OpsLogUTX " +
                            "WHERE ConsoleIP LIKE @ConsoleIP";
                    }

                    try
                    {
                        // The same connection and command are used for all three statements below.
                        // The first statement runs with the nine parameters added next.
                        connSQL.ConnectionString = clsConnSettings.strPubConn;
                        connSQL.Open();
                        cmdSQL.CommandText = strCmdText;
                        cmdSQL.Connection = connSQL;
                        cmdSQL.Parameters.AddWithValue("@ConsoleIP", strLocalIP ?? "");
                        cmdSQL.Parameters.AddWithValue("@UserResource", strUserResrc);
                        // Convert.ToString turns a null SelectedValue into an empty string, so a
                        // list with nothing selected saves an empty value instead of failing.
                        cmdSQL.Parameters.AddWithValue("@LocalGroup", Convert.ToString(cmbLocalGrps.SelectedValue));
                        cmdSQL.Parameters.AddWithValue("@DomainName", txtDomainName.Text);
                        cmdSQL.Parameters.AddWithValue("@ADserver", txtADServer.Text);
                        cmdSQL.Parameters.AddWithValue("@ADgroup", Convert.ToString(cmbADgrps.SelectedValue));
                        cmdSQL.Parameters.AddWithValue("@SeldaTecpath", txtRetroFile1.Text);
                        cmdSQL.Parameters.AddWithValue("@BackupRptUTX", txtRetroFile2.Text);
                        cmdSQL.Parameters.AddWithValue("@OpsLogUTX", txtRetroFile3.Text);

                        cmdSQL.ExecuteNonQuery();

                        // The wizard creates tblERSsettings empty: add its single row before the UPDATE
                        cmdSQL.CommandText = "IF NOT EXISTS (SELECT * FROM tblERSsettings) INSERT INTO tblERSsettings DEFAULT VALUES";
                        cmdSQL.ExecuteNonQuery();

                        // There is no WHERE clause, so the update applies to every row of
                        // tblERSsettings, which the statement above ensures has at least one row.
                        strCmdText = "UPDATE tblERSsettings SET " +
                            "SQLEdition = @SQLEdition, " +
                            "DBMailProfile = @DBMailProfile, " +
                            "MailOpName = @MailOpName, " +
                            "MailRecips = @MailRecips, " +
                            "RptMgrURL = @RptMgrURL, " +
                            "RptSvrURL = @RptSvrURL, " +
                            "RptDayRange = @RptDayRange";

                        cmdSQL.CommandText = strCmdText;
                        // The earlier parameters are cleared so that this command carries only its
                        // own seven.
                        cmdSQL.Parameters.Clear();
                        cmdSQL.Parameters.AddWithValue("@SQLEdition", txtSQLEdition.Text);
                        cmdSQL.Parameters.AddWithValue("@DBMailProfile", cmbMailProf.Text);
                        // Saved from the selected value, while the snapshot comparison further
                        // down uses cmbMailOps.Text.
                        cmdSQL.Parameters.AddWithValue("@MailOpName", Convert.ToString(cmbMailOps.SelectedValue));
                        cmdSQL.Parameters.AddWithValue("@MailRecips", txtMailRecips.Text);
                        cmdSQL.Parameters.AddWithValue("@RptMgrURL", txtRptMgrURL.Text);
                        cmdSQL.Parameters.AddWithValue("@RptSvrURL", txtRptSvrURL.Text);
                        // Saved as text. validDayRange has already made sure it parses as a
                        // positive integer, and getAppSettings reads the column back with
                        // GetSqlInt16.
                        cmdSQL.Parameters.AddWithValue("@RptDayRange", txtRptDayRange.Text);
                        cmdSQL.ExecuteNonQuery();

                        // Record settings to public variables
                        clsDBObjects.DomainName = txtDomainName.Text;
                        clsDBObjects.ADServer = txtADServer.Text;
                        clsDBObjects.OrgUnit = cmbADgrps.Text;

                        clsDBObjects.SQLEdition = txtSQLEdition.Text;
                        clsDBObjects.MailProfile = cmbMailProf.Text;
                        clsDBObjects.MailOperator = cmbMailOps.Text;
                        clsDBObjects.MailRecipient = txtMailRecips.Text;
                        clsDBObjects.RptMgrURL = txtRptMgrURL.Text;
                        // connSQL.Database gives the database the open connection is using, as set
                        // by the connection string.
                        clsDBObjects.DBName = connSQL.Database;

                        connSQL.Close();
                    }
                    catch (Exception ex)
                    {
                        // e.g. a constraint violation or a lost connection; the window stays open
                        strTitle = "Unexpected Error";
                        strMsg = "An unexpected error occurred while saving the settings in btnOK_Click().\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                        MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                        // The finally block still runs after this return, so the command and
                        // connection are disposed. Nothing after it runs, so the wizard and this
                        // window stay as they were.
                        return;
                    }
                    finally
                    {
                        cmdSQL.Dispose();
                        connSQL.Dispose();
                    }

                    // If the setup wizard is open, let it continue following settings completion
                    foreach (System.Windows.Window w in App.Current.Windows)
                    {
                        // The type must match exactly, so only a ConfigWiz itself is found, not a
                        // subclass. Its settings button is hidden and its install button enabled.
                        if (w.GetType() == typeof(ConfigWiz))
                        {
                            ConfigWiz objWiz = (ConfigWiz)w;
                            objWiz.btnSpecAppSettings.Visibility = Visibility.Hidden;
                            objWiz.btnCmplDBInstall.IsEnabled = true;
                        }
                    }

                    // Exit to the management console if this is a new instance
                    if (blnNewInstance == true)
                    {
                        // A new configuration closes at once and skips the rebuild and restart
                        // steps below.
                        this.Close();
                    }

                    else
                    {
                        // The edition decides below whether the agent job may be recreated.
                        blnIsExpressEd = isExpressEd();

                        // A change to the report manager URL, mail profile or recipients rebuilds
                        // the stored procedure: it is dropped, then recreated from the text
                        // clsDBObjects.getCommand returns. If there is no procedure to drop,
                        // modObj ignores that error and the create still runs.
                        if (txtRptMgrURL.Text != pstrRptMgrURL || cmbMailProf.Text != pstrDBMailProfile || txtMailRecips.Text != pstrMailRecips)
                        {
                            strCmdText = "DROP PROCEDURE uspCount_Num_New_BackupSets";
                            blnQuerySQL = modObj(blnIsExpressEd, "Procedure", "Count_Num_New_BackupSets", strCmdText);

                            strCmdText = clsDBObjects.getCommand("uspCount_Num_New_BackupSets", "");
                            blnQuerySQL = modObj(blnIsExpressEd, "Procedure", "Count_Num_New_BackupSets", strCmdText);
                        }

                        if (txtDomainName.Text != pstrDomainName || cmbMailOps.Text != pstrMailOpName)
                        {
                            // Skipped on Express edition, which has no SQL Server Agent to run
                            // jobs. For the Job type, modObj connects to msdb.
                            if (blnIsExpressEd == false)
                            {
                                strCmdText = "EXEC sp_delete_job @job_name = N'Check_for_New_Backupsets'";
                                blnQuerySQL = modObj(blnIsExpressEd, "Job", "Check_for_New_Backupsets", strCmdText);

                                strCmdText = clsDBObjects.getCommand("Check_for_New_Backupsets", "");
                                blnQuerySQL = modObj(blnIsExpressEd, "Job", "Check_for_New_Backupsets", strCmdText);
                            }
                        }

                        // Any difference between a box and its snapshot, including fields already
                        // handled above, leads to the restart question. With no change, the window
                        // just closes.
                        if (pstrSQLEdition != txtSQLEdition.Text || pstrDBMailProfile != cmbMailProf.Text || pstrMailOpName != cmbMailOps.Text || pstrMailRecips != txtMailRecips.Text ||
                            pstrRptMgrURL != txtRptMgrURL.Text || pstrRptSvrURL != txtRptSvrURL.Text || pstrRptDayRng != txtRptDayRange.Text || pstrAgentPath != txtRetroFile1.Text ||
                            pstrBackupUTX != txtRetroFile2.Text || pstrOpsLogUTX != txtRetroFile3.Text || pstrLocalGrp != cmbLocalGrps.Text || pstrDomainName != txtDomainName.Text ||
                            pstrADsrvName != txtADServer.Text || pstrADgrpName != cmbADgrps.Text)
                        {
                            strTitle = "Application Settings";
                            strMsg = "Changes made to the application settings may require a restart of SeldaTec Manager before the changes can be applied. Do you want to restart the Manager now?";

                            msgResult = MessageBox.Show(strMsg, strTitle, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);

                            if (msgResult == MessageBoxResult.Yes)
                            {
                                // Starts a new process from the file of ResourceAssembly, then
                                // shuts this application down so that the new process loads the
                                // saved settings.
                                Process.Start(System.Windows.Application.ResourceAssembly.Location);
                                System.Windows.Application.Current.Shutdown();
                            }
                            else
                            {
                                this.Close();
                            }
                        }
                        else
                        {
                            this.Close();
                        }
                    }  // End if blnNewInstance == true
                }  // End if valid settings
            }  // End if blnCmdStat != false
            #endregion
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }



        /// <summary>
        /// Fills the local group list with the groups that local machine users belong to. It
        /// searches every user account in the machine context and adds each group returned by
        /// GetGroups once. The list starts with a blank item at index 0, which btnOK_Click treats
        /// as no choice.
        /// </summary>
        private void getLocalGrps()
        {
            List<string> tmpList = new List<string>();

            PrincipalContext objComputer = new PrincipalContext(ContextType.Machine);
            // A UserPrincipal used as the query filter with no properties set matches every user
            // account on the machine.
            UserPrincipal objUser = new UserPrincipal(objComputer);
            PrincipalSearcher objGroup = new PrincipalSearcher(objUser);

            // Clear WIN Group dropdown list of all items, and then populate it
            this.cmbLocalGrps.Items.Clear();
            this.cmbLocalGrps.Items.Add("");

            foreach (var group in objGroup.FindAll())
            {
                if (!tmpList.Contains(group.Name))
                    tmpList.Add(group.Name);

                foreach (var subgroup in group.GetGroups())
                {
                    // Duplicates are checked against the combo box items, since the same group
                    // comes back for each of its member users.
                    if (!cmbLocalGrps.Items.Contains(subgroup.Name))
                    {
                        cmbLocalGrps.Items.Add(subgroup.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Lists the directory's groups by name, sorted, and binds the list as the AD combo box's
        /// ItemsSource. Because the list is bound rather than added item by item, callers that
        /// reload must set ItemsSource to null before clearing Items. On an error, the list keeps
        /// whatever it held before the call.
        /// </summary>
        private void getADgrps(string strDomain, string strADserver)
        {
            ArrayList arrList = new ArrayList();

            // Set up error, confirmation messages
            String strTitle = string.Empty;
            String strMsg = string.Empty;

            try
            {
                // The context is the AD server that was entered, or else the entered domain.
                PrincipalContext objDomain = new PrincipalContext(ContextType.Domain, string.IsNullOrEmpty(strADserver) ? strDomain : strADserver);

                GroupPrincipal objGroup = new GroupPrincipal(objDomain);
                Principal objmaster = objGroup;
                // Setting Name to * makes the query-by-example match groups of any name.
                objmaster.Name = "*";

                PrincipalSearcher objSearcher = new PrincipalSearcher(objmaster);

                foreach (var objFoundGrp in objSearcher.FindAll())
                {
                    if (objFoundGrp is GroupPrincipal)
                        arrList.Add(objFoundGrp.Name);
                }
                // ArrayList.Sort uses the default comparer, so names are ordered by the current
                // culture's string comparison.
                arrList.Sort();

                cmbADgrps.ItemsSource = arrList;
            }
            catch (PrincipalServerDownException ex)
            {
                if (ex.Message.IndexOf("The server could not be contacted") > -1)
                {
                    strTitle = "Active Directory";
                    strMsg = "Cannot populate the 'AD Group' dropdown list. Please verify the 'Domain' and 'AD Server' settings, and try again.";

                    // Focuses tabBackupsetUsers before showing the warning.
                    tabBackupsetUsers.Focus();
                    MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    strTitle = "Server Error";
                    strMsg = "A server error occurred while executing getADgrps() within the ERSsettings window.\n\n" +
                        "TYPE:\n" + ex.GetType().ToString() + "\n\n" +
                        "DESCRIPTION:\n" + ex.Message;

                    MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                strTitle = "Unexpected Error";
                strMsg = "An unexpected error occurred in getADgrps() of the ERSsettings window.\n\n" +
                    "TYPE:\n" + ex.GetType().ToString() + "\n\n" +
                    "DESCRIPTION:\n" + ex.Message;

                MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Appends the Database Mail profile names from msdb to the profile list, taking column 1
        /// of each row the procedure returns. When nothing is found, a &lt;not available&gt; item
        /// is added so the list is not empty. Other errors are printed to debug output and shown.
        /// The connection, command and reader are disposed in every case.
        /// </summary>
        private void popMailProf()
        {
            SqlConnection connSQL = new SqlConnection();
            SqlCommand cmdSQL = new SqlCommand();
            SqlDataReader readSQL = null;

            string strTitle = "SeldaTec Settings";
            string strMsg = "An unexpected error occurred in popMailProf() of ERSsettings window.\n\n";

            try
            {
                connSQL.ConnectionString = clsConnSettings.strPubConn;
                connSQL.Open();

                cmdSQL.CommandText = "EXECUTE msdb.dbo.sysmail_help_profileaccount_sp";
                cmdSQL.Connection = connSQL;

                readSQL = cmdSQL.ExecuteReader();
                // The first Read moves to row one before HasRows is tested. The do-while then adds
                // that row before reading the next, so no row is skipped.
                readSQL.Read();

                if (readSQL.HasRows)
                {
                    do
                    {
                        cmbMailProf.Items.Add(readSQL.GetSqlString(1).Value);
                    } while (readSQL.Read());
                }
                readSQL.Close();
                connSQL.Close();

                // The count also includes items added before this call, since the list is not
                // cleared here. btnDBMailProfile_Click clears it first.
                if (cmbMailProf.Items.Count == 0)
                    cmbMailProf.Items.Add("<not available>");
            }
            catch (NullReferenceException) { }
            catch (Exception ex)
            {
                strMsg = strMsg + "TYPE:\n" + ex.GetType().ToString() + "\n\n" +
                        "DESCRIPTION:\n" + ex.Message;
                Debug.Print("<ERROR>\n" + strMsg + "\n</ERROR>");
                MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            finally
            {
                if (readSQL != null)
                    readSQL.Dispose();
                cmdSQL.Dispose();
                connSQL.Dispose();
            }
        }

        /// <summary>
        /// Same pattern as popMailProf for SQL Agent operators, reading the name column of
        /// msdb.dbo.sysoperators. An empty result adds &lt;not available&gt;.
        /// </summary>
        private void popMailOps()
        {
            SqlConnection connSQL = new SqlConnection();
            SqlCommand cmdSQL = new SqlCommand();
            SqlDataReader readSQL = null;

            string strTitle = "SeldaTec Settings";
            string strMsg = "An unexpected error occurred in popMailOps() of ERSsettings window.\n\n";

            try
            {
                connSQL.ConnectionString = clsConnSettings.strPubConn;
                connSQL.Open();

                cmdSQL.CommandText = "SELECT name FROM msdb.dbo.sysoperators";
                cmdSQL.Connection = connSQL;

                readSQL = cmdSQL.ExecuteReader();
                readSQL.Read();

                if (readSQL.HasRows)
                {
                    do
                    {
                        cmbMailOps.Items.Add(readSQL.GetSqlString(0).Value);
                    } while (readSQL.Read());
                }
                readSQL.Close();
                connSQL.Close();

                if (cmbMailOps.Items.Count == 0)
                    cmbMailOps.Items.Add("<not available>");
            }
            catch (NullReferenceException) { }
            catch (Exception ex)
            {
                // Notify the user of the error
                strMsg = strMsg + "TYPE:\n" + ex.GetType().ToString() + "\n\n" +
                        "DESCRIPTION:\n" + ex.Message;
                MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            finally
            {
                if (readSQL != null)
                    readSQL.Dispose();
                cmdSQL.Dispose();
                connSQL.Dispose();
            }
        }

        /// <summary>
        /// Loads the stored settings into the form in two passes over one connection: first the
        /// shared row of tblERSsettings, then this console's row of tblMGRsettings matched by IP.
        /// The first reader is closed before the second query, because a connection without
        /// multiple active result sets allows only one open reader. A missing console row marks a
        /// new instance.
        /// </summary>
        private void getAppSettings(string strIPAddress)
        {
            SqlConnection connSQL = new SqlConnection();
            SqlCommand cmdSQL = new SqlCommand();
            SqlDataReader readSQL = null;

            string strTitle = "SeldaTec Settings";
            string strMsg = "An unexpected error occurred in method getAppSettings().\n\n";

            try
            {
                connSQL.ConnectionString = clsConnSettings.strPubConn;
                connSQL.Open();

                cmdSQL.CommandText = "SELECT SQLEdition, DBMailProfile, MailOpName, MailRecips, RptMgrURL, RptSvrURL, RptDayRange " +
                    "FROM tblERSsettings";
                cmdSQL.Connection = connSQL;

                readSQL = cmdSQL.ExecuteReader();
                // Only the first row is read; any further rows of tblERSsettings are ignored.
                readSQL.Read();

                // Fill settings boxes with valid values. If certain data is missing, inform the user and make the appropriate corrections.
                if (readSQL.HasRows)
                {
                    if (!readSQL.GetSqlString(0).IsNull)
                    {
                        txtSQLEdition.Text = readSQL.GetSqlString(0).Value;
                        txtSQLEdition.ToolTip = readSQL.GetSqlString(0).Value;
                    }
                    if (!readSQL.GetSqlString(1).IsNull)
                        cmbMailProf.SelectedValue = readSQL.GetSqlString(1).Value;
                    if (!readSQL.GetSqlString(2).IsNull)
                        cmbMailOps.SelectedValue = readSQL.GetSqlString(2).Value;
                    if (!readSQL.GetSqlString(3).IsNull)
                        txtMailRecips.Text = readSQL.GetSqlString(3).Value;
                    if (!readSQL.GetSqlString(4).IsNull)
                    {
                        txtRptMgrURL.Text = readSQL.GetSqlString(4).Value;
                        txtRptMgrURL.ToolTip = readSQL.GetSqlString(4).Value;
                    }
                    if (!readSQL.GetSqlString(5).IsNull)
                    {
                        txtRptSvrURL.Text = readSQL.GetSqlString(5).Value;
                        txtRptSvrURL.ToolTip = readSQL.GetSqlString(5).Value;
                    }
                    // RptDayRange is read as a 16-bit integer. A NULL gives the default of 7,
                    // which validDayRange accepts.
                    if (readSQL.GetSqlInt16(6).IsNull)
                        txtRptDayRange.Text = "7";
                    else
                        txtRptDayRange.Text = readSQL.GetSqlInt16(6).Value.ToString();
                }
                readSQL.Close();

                cmdSQL.CommandText = "SELECT UserResource, LocalGroup, DomainName, ADserver, ADgroup, ADsPath, SeldaTecpath, BackupRptUTX, OpsLogUTX " +
                    "FROM tblMGRsettings WHERE ConsoleIP LIKE @ConsoleIP";
                // The command object is reused. The first query added no parameters, so this is
                // the only one.
                cmdSQL.Parameters.AddWithValue("@ConsoleIP", strIPAddress ?? "");

                readSQL = cmdSQL.ExecuteReader();
                readSQL.Read();

                // Fill settings boxes with valid values. If certain data is missing, configure the app to generate new settings
                if (readSQL.HasRows)
                {
                    // A NULL UserResource makes .Value throw SqlNullValueException. Its Data is
                    // Null message lands in the branch below and leaves the rest of the form
                    // unfilled.
                    if (readSQL.GetSqlString(0).Value == "Local")
                    {
                        // Populate windows dropdown list
                        getLocalGrps();

                        // Select radio button and select the previously selected dropdown list item
                        rbLocalMach.IsChecked = true;
                        // This has to come after IsChecked. Checking the radio button runs
                        // rbLocalMach_Checked, which reloads the list and resets the selection to
                        // the blank item, so selecting first would be undone.
                        cmbLocalGrps.SelectedItem = readSQL.GetSqlString(1).Value;
                    }
                    else if (readSQL.GetSqlString(0).Value == "AD")
                    {
                        // Select the AD radio button
                        rbAD.IsChecked = true;

                        // Fill any non-null values into user interface boxes
                        if (!readSQL.GetSqlString(2).IsNull)
                            txtDomainName.Text = readSQL.GetSqlString(2).Value;
                        // These fills come after rbAD is checked, because its handler clears the
                        // domain and server boxes.
                        if (!readSQL.GetSqlString(3).IsNull)
                            txtADServer.Text = readSQL.GetSqlString(3).Value;
                        // Called even when the domain or server box is empty; getADgrps then uses
                        // the domain when the server is empty.
                        getADgrps(txtDomainName.Text, txtADServer.Text);
                        if (!readSQL.GetSqlString(4).IsNull)
                            cmbADgrps.Text = readSQL.GetSqlString(4).Value;
                        // ADsPath goes straight into txtADgrp here. Later selections replace it
                        // through cmbADgrps_SelectionChanged.
                        if (!readSQL.GetSqlString(5).IsNull)
                            txtADgrp.Text = readSQL.GetSqlString(5).Value;
                    }
                    else
                    {
                        rbOther.IsChecked = true;
                    }

                    if (!readSQL.GetSqlString(6).IsNull)
                    {
                        txtRetroFile1.Text = readSQL.GetSqlString(6).Value;
                        txtRetroFile1.ToolTip = readSQL.GetSqlString(6).Value;
                    }
                    if (!readSQL.GetSqlString(7).IsNull)
                    {
                        txtRetroFile2.Text = readSQL.GetSqlString(7).Value;
                        txtRetroFile2.ToolTip = readSQL.GetSqlString(7).Value;
                    }
                    if (!readSQL.GetSqlString(8).IsNull)
                    {
                        txtRetroFile3.Text = readSQL.GetSqlString(8).Value;
                        txtRetroFile3.ToolTip = readSQL.GetSqlString(8).Value;
                    }
                }

                // No valid values exist. Assume new configuration
                else
                {
                    // No row exists for this IP, so btnOK_Click will INSERT one and close without
                    // rebuilding objects.
                    blnNewInstance = true;
                }

                readSQL.Close();
                connSQL.Close();
            }

            // If the login for the connection string is not a trusted login on your SQL server, your Windows credentials will fail and you will get "TCP Provider, error: 0 - No connection could be made because the target machine actively refused it."
            catch (SqlException ex)
            {
                // A failed login closes the window, because nothing can be loaded or saved without
                // a connection.
                if (ex.Message.IndexOf("Login failed") > -1)
                {
                    strTitle = "Application Error";
                    strMsg = "Unable to display the application settings.\n\n" +
                        "Double-check your Windows credentials or your SQL Server account and password. Also, from the 'Tools' menu, point at 'Database', " +
                        "point at 'Connection', and click on 'Change'. Ensure that the connection information is valid.";

                    MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.Close();
                }
                else
                {
                    strTitle = "SQL Error";
                    strMsg = "An unexpected SQL error occurred in the getAppSettings() method.\n\n" +
                        "TYPE:\n" + ex.GetType().ToString() + "\n\n" +
                        "DESCRIPTION:\n" + ex.Message;
                    MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                // Reading a NULL column through .Value throws SqlNullValueException, whose message
                // contains Data is Null. That case is treated as incomplete settings rather than
                // as an error. Values read before the NULL stay in the form.
                if (ex.Message.IndexOf("Data is Null") > -1)
                {
                    strTitle = "Application Settings";
                    strMsg = "SeldaTec Manager has detected that one or more settings are missing.\n\n" +
                          "Please check the settings under each tab and ensure that any blank setting is assigned a valid value.";

                    MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    strMsg = strMsg +
                         "TYPE:\n" + ex.GetType().ToString() + "\n\n" +
                         "DESCRIPTION:\n" + ex.Message;
                    MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            finally
            {
                if (readSQL != null)
                    readSQL.Dispose();
                cmdSQL.Dispose();
                connSQL.Dispose();
            }
        }

        /// <summary>
        /// Runs a single-row query and returns column intCol of the first row as text. It returns
        /// (unknown) when there is no row or an error occurs. The column must hold a string type,
        /// since it is read with GetSqlString.
        /// </summary>
        private string getSQLsetting(string strSQL, int intCol)
        {
            string strResults = "(unknown)";

            SqlConnection connSQL = new SqlConnection();
            SqlCommand cmdSQL = new SqlCommand();
            SqlDataReader readSQL = null;

            string strTitle = "SeldaTec Settings";
            string strMsg = "The following unexpected error occurred in method getSQLsetting():\n\n";

            try
            {
                connSQL.ConnectionString = clsConnSettings.strPubConn;
                connSQL.Open();

                cmdSQL.CommandText = strSQL;
                cmdSQL.Connection = connSQL;

                readSQL = cmdSQL.ExecuteReader();
                readSQL.Read();

                if (readSQL.HasRows)
                    strResults = readSQL.GetSqlString(intCol).Value;

                readSQL.Close();
                connSQL.Close();
            }
            catch (NullReferenceException) { }
            catch (Exception ex)
            {
                // Notify the user of the error
                strMsg = strMsg + "TYPE:\n" + ex.GetType().ToString() + "\n\n" +
                        "DESCRIPTION:\n" + ex.Message;
                MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            finally
            {
                if (readSQL != null)
                    readSQL.Dispose();
                cmdSQL.Dispose();
                connSQL.Dispose();
            }

            return strResults;
        }

        /// <summary>
        /// Takes a snapshot of every setting box, once at load. btnOK_Click compares the current
        /// boxes with these values to choose which database objects to rebuild and whether to offer
        /// a restart. Combo boxes are recorded by Text, so the comparison is on the displayed text.
        /// </summary>
        private void recordCurrSettings()
        {
            // Save current config to variables
            pstrSQLEdition = txtSQLEdition.Text;
            pstrDBMailProfile = cmbMailProf.Text;
            pstrMailOpName = cmbMailOps.Text;
            pstrMailRecips = txtMailRecips.Text;
            pstrRptMgrURL = txtRptMgrURL.Text;
            pstrRptSvrURL = txtRptSvrURL.Text;
            pstrRptDayRng = txtRptDayRange.Text;
            pstrAgentPath = txtRetroFile1.Text;
            pstrBackupUTX = txtRetroFile2.Text;
            pstrOpsLogUTX = txtRetroFile3.Text;
            pstrLocalGrp = cmbLocalGrps.Text;
            pstrDomainName = txtDomainName.Text;
            pstrADsrvName = txtADServer.Text;
            pstrADgrpName = cmbADgrps.Text;
        }

        /// <summary>
        /// Opens a Windows Forms file dialog for the text box named strCtrlName and writes the
        /// chosen path into its Text and ToolTip. Cancelling leaves the box as it was. The control
        /// is found with FindName and cast to TextBox, so that name has to exist in this window as
        /// a TextBox.
        /// </summary>
        private void fileOpenDlg(string strCtrlName, string strFilter, string strTitle, string strDir)
        {
            System.Windows.Forms.DialogResult dlgResult = System.Windows.Forms.DialogResult.None;

            object objCtrl = this.FindName(strCtrlName);

            System.Windows.Forms.OpenFileDialog dlgOpenFile = new System.Windows.Forms.OpenFileDialog();
            TextBox controlTxt = (TextBox)objCtrl;

            // Customize dlg box and open it
            dlgOpenFile.Filter = strFilter;
            dlgOpenFile.Title = strTitle;

            // An empty box starts in strDir. A filled box starts at its own text, which is the
            // full file path chosen before.
            if (controlTxt.Text == "")
                dlgOpenFile.InitialDirectory = strDir;
            else
                dlgOpenFile.InitialDirectory = controlTxt.Text;
            
            dlgResult = dlgOpenFile.ShowDialog();

            if (dlgResult == System.Windows.Forms.DialogResult.OK)
            { 
                controlTxt.Text = dlgOpenFile.FileName;
                controlTxt.ToolTip = dlgOpenFile.FileName;
            }
        }

        /// <summary>
        /// Checks each semicolon-separated address after trimming spaces. The pattern accepts a
        /// local part of word characters and common symbols in dot-separated runs, then @, then
        /// either a dotted host ending in two to four letters or four dot-separated groups of one
        /// to three digits. The result is that of the last address checked, so true means all
        /// passed. An empty entry, as in a;;b, fails.
        /// </summary>
        private bool validEmails(string strEmailAddresses)
        {
            bool blnIsValidEmails = false;
            string strTitle = "Email Address";
            string strMsg = "Cannot save settings, because the following e-mail address is invalid:\n\n";

            string[] emailAddr = strEmailAddresses.Split(';');
            for (int i = 0; i < emailAddr.Length; i++)
            {
                blnIsValidEmails = Regex.IsMatch(emailAddr[i].Trim(), @"^[\w!#$%&'*+\-/=?\^_`{|}~]+(\.[\w!#$%&'*+\-/=?\^_`{|}~]+)*@((([\-\w]+\.)+[a-zA-Z]{2,4})|(([0-9]{1,3}\.){3}[0-9]{1,3}))$");
                if (blnIsValidEmails == false)
                {
                    strMsg = strMsg + emailAddr[i] + "\n\n" + "Make the necessary corrections and try again.";
                    // Setting i past the end stops the loop after this failure, so only the first
                    // bad address is reported.
                    i = emailAddr.Length + 1;
                    MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            return blnIsValidEmails;
        }

        /// <summary>
        /// Requires the three files named in txtRetroFile1, txtRetroFile2 and txtRetroFile3 to
        /// exist, checked in that order. At the first missing file, the agent tab is focused, the
        /// path is shown and its box is focused. An empty box fails, because File.Exists returns
        /// false for an empty path. Returns true only when all three files exist.
        /// </summary>
        private bool validPaths()
        {
            bool blnIsValidPaths = false;

            string strTitle = "";
            string strMsg = "";

            try
            {
                for (int i = 1; i <= 3; i++)
                {
                    // Get the corresponding text box
                    object objFormName = this.FindName("txtRetroFile" + i.ToString());
                    TextBox txtLocationTo = (TextBox)objFormName;

                    // If the current path\filename is valid, do nothing.
                    if (File.Exists(txtLocationTo.Text))
                    {
                        blnIsValidPaths = true;
                    }
                    // Otherwise, exit the loop and return false
                    else
                    {
                        tabERSAgent.Focus();
                        blnIsValidPaths = false;
                        // Setting i to 4 ends the loop, so the remaining boxes are not checked.
                        i = 4;
                        strTitle = "Path\\Filename";
                        strMsg = "Invalid path or file name:\n\n" + txtLocationTo.Text + "\n\nCannot save the application settings.";
                        MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtLocationTo.Focus();
                    }
                }
            }
            catch (FileNotFoundException ex)
            {
                blnIsValidPaths = false;

                strTitle = "File Not Found";
                strMsg = ex.Message;

                MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                blnIsValidPaths = false;

                strTitle = "Unexpected Error";
                strMsg = "An unexpected error occurred in method validPaths().\n\n" +
                    "TYPE:\n" + ex.GetType().ToString() + "\n\n" +
                    "DESCRIPTION:\n" + ex.Message;

                MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return blnIsValidPaths;
        }

        /// <summary>
        /// Accepts a whole number above zero. For example, 7 passes; 0 and -2 get the
        /// greater-than-zero message; 7.5 or a blank box get the invalid message. On failure, the
        /// box is focused after the message.
        /// </summary>
        private bool validDayRange(string strDayRange)
        {
            bool blnIsValidDayRange = false;
            int intDayRange = 0;

            String strTitle = "Date Spread";
            String strMsg = "";

            // Verify the format of the entered day range
            if (int.TryParse(strDayRange, out intDayRange) == true)
            {
                if (intDayRange > 0)
                {
                    blnIsValidDayRange = true;
                }
                else
                {
                    strMsg = "A default date range must be greater than zero.";
                }
            }
            else
            {
                strMsg = "Invalid default date range. Please try again.";
            }

            if (blnIsValidDayRange == false)
            {
                MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                txtRptDayRange.Focus();
            }

            return blnIsValidDayRange;
        }

        /// <summary>
        /// Runs one command that creates or drops a database object, choosing the database by
        /// strObjType. Returns true when the command, or a retry of it, succeeds. Some SQL errors
        /// are handled without the general message: a blocked component is enabled, the command
        /// retried and the component disabled again; a timeout retries with a longer limit; a
        /// missing object on drop is ignored and returns false.
        /// </summary>
        private bool modObj(bool blnIsExpressEd, string strObjType, string strObjName, string strCmdText)
        {
            bool blnCmdStat = false;   // Default value, to be changed if no errors are encountered
            MessageBoxResult result = MessageBoxResult.None;

            SqlConnection connSQL = new SqlConnection();
            SqlCommand cmdSQL = new SqlCommand();

            string strTitle = "Unexpected Error";
            string strCompoName = "";
            string strConn = RetroLibrary.clsConnSettings.strPubConn;

            // Set up error, confirmation messages
            string strMsg = "An unexpected error occurred in modObj() of the Application Settings window.\n\n";

            try
            {
                // Assemble the connection string. Add the SQL database that fits the object type
                switch (strObjType)
                {
                    case "Database":
                        strConn = strConn + "Initial Catalog=master;";
                        break;
                    case "User":
                        strConn = strConn + "Initial Catalog=master;";
                        break;
                    case "Table":
                        strConn = strConn + "Initial Catalog=" + pstrDBName + ";";
                        break;
                    case "Procedure":
                        strConn = strConn + "Initial Catalog=" + pstrDBName + ";";
                        break;
                    case "Job":
                        strConn = strConn + "Initial Catalog=msdb;";
                        break;
                    case "Encryption":
                        strConn = strConn + "Initial Catalog=" + pstrDBName + ";";
                        break;
                }

                // Set the mouse pointer
                using (clsMousePointers.waitCursor waiting = new clsMousePointers.waitCursor())
                {
                    // Connect to the instance
                    connSQL.ConnectionString = strConn;
                    connSQL.Open();

                    // Set up the SQL command
                    cmdSQL.CommandText = strCmdText;
                    // The timeout comes from the static intSeconds, which grows by 30 on each
                    // timeout and is shared by all calls.
                    cmdSQL.CommandTimeout = ERSsettings.intSeconds;
                    cmdSQL.Connection = connSQL;

                    // Execute the SQL command
                    cmdSQL.ExecuteNonQuery();

                    // Close connection to SQL Server
                    connSQL.Close();

                    // Notify the console 
                    blnCmdStat = true;
                }

            }
            catch (SqlException ex)
            {
                // A typical exception message fir blocked access:
                // Either run the RECONFIGURE statement or
                // set the configuration option's 'show advanced option' property
                // to zero before running the RECONFIGURE statement
                // Note: This is a warning only.  The 'show advanced options' is already configured to 1 at this point

                // SQL Server Blocked Access Exception
                if (ex.Message.IndexOf("SQL Server blocked access") > -1)
                {
                    // Disable the blocked access temporarily
                    strCompoName = extractComponent(ex.Message);

                    // Turns the component on so the same command can be retried. With false,
                    // sqlAccess enables 'show advanced options' and sets the component to 1. The
                    // call with true below sets both back to 0. That reset runs only after the
                    // retried modObj has returned.
                    // A failed sp_configure is reported here, like the other errors of this method.
                    try
                    {
                        ERSsettings.sqlAccess(strCompoName, false);

                        // The retry is a full modObj call, so it handles and reports its own
                        // errors, and its result becomes this call's result.
                        blnCmdStat = modObj(blnIsExpressEd, strObjType, strObjName, strCmdText);

                        ERSsettings.sqlAccess(strCompoName, true);
                    }
                    catch (Exception exAccess)
                    {
                        strMsg = strMsg + "TYPE:\n" + exAccess.GetType().ToString() + "\n\n" +
                                "DESCRIPTION:\n" + exAccess.Message;
                        MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }

                // SQL Server Timeout Exception
                else if (ex.Message.StartsWith("Timeout expired"))
                {
                    // Worked from 30 seconds: timeouts raise the limit to 60, 90 and 120, each
                    // with an automatic retry. The fourth timeout raises it to 150 and asks the
                    // user. Yes resets only the count, so the retry runs at 150, and three more
                    // automatic retries follow at 180, 210 and 240 before the next question.
                    intNumTimeouts++;
                    intSeconds += 30;

                    if (intNumTimeouts < 4)
                    {
                        blnCmdStat = modObj(blnIsExpressEd, strObjType, strObjName, strCmdText);
                    }
                    else
                    {
                        strTitle = "Time Lapse";
                        strMsg = "The modification of this object is taking longer than expected. Do you want to continue waiting?\n\n" +
                            "Click [Yes] to continue or click [No] to stop the process.\n\nIf you click [No], this object may need to be " +
                            "created manually. Contact SynoVo Solutions technical support if you need further assistance.";

                        result = MessageBox.Show(strMsg, strTitle, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);

                        // No leaves the result false, with no further message.
                        if (result == MessageBoxResult.Yes)
                        {
                            intNumTimeouts = 0;
                            blnCmdStat = modObj(blnIsExpressEd, strObjType, strObjName, strCmdText);
                        }
                    }
                }

                // Drop Procedure Exception: The view, event notification, procedure, function or trigger 'uspCount_Num_New_BackupSets ' does not exist or you do not have permission.
                else if (ex.Message.IndexOf("it does not exist or you do not have permission") > -1)
                {
                    // Nothing to drop
                }

                else
                {
                    // Notify the user of the error
                    strMsg = strMsg + "TYPE:\n" + ex.GetType().ToString() + "\n\n" +
                            "DESCRIPTION:\n" + ex.Message;
                    MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                // Notify the user of the error
                strMsg = strMsg + "TYPE:\n" + ex.GetType().ToString() + "\n\n" +
                    "DESCRIPTION:\n" + ex.Message;
                MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            finally
            {
                cmdSQL.Dispose();
                connSQL.Dispose();
            }

            return blnCmdStat;
        }

        /// <summary>
        /// Static check of the connected server's edition: true when SERVERPROPERTY('Edition')
        /// contains Express. Any failure is shown and the method returns false, so btnOK_Click then
        /// treats the server as not Express.
        /// </summary>
        public static bool isExpressEd()
        {
            bool blnIsExpressEd = false;

            SqlConnection connSQL = new SqlConnection();
            SqlCommand cmdSQL = new SqlCommand();
            SqlDataReader readSQL = null;

            string strTitle = "SQL Server Edition";
            string strAuthTypeStat = RetroLibrary.clsConnSettings.strPubConn;
            string strDB = "";

            string strMsg = "An unexpected error occurred in method isExpressEd().\n\n";

            try
            {
                // Connect to the instance
                connSQL.ConnectionString = strAuthTypeStat;
                connSQL.Open();

                // Query the edition of the instance
                cmdSQL.CommandText = "SELECT SERVERPROPERTY('Edition') AS Edition";
                cmdSQL.Connection = connSQL;

                readSQL = cmdSQL.ExecuteReader();
                readSQL.Read();

                strDB = readSQL.GetSqlString(0).Value;

                if (strDB.IndexOf("Express") > -1)
                    blnIsExpressEd = true;

                // Close connection to SQL Server
                readSQL.Close();
                connSQL.Close();
            }
            catch (Exception ex)
            {

                // Notify the user of the error
                strMsg = strMsg + "TYPE:\n" + ex.GetType().ToString() + "\n\n" +
                    "DESCRIPTION:\n" + ex.Message;
                MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            finally
            {
                if (readSQL != null)
                    readSQL.Dispose();
                cmdSQL.Dispose();
                connSQL.Dispose();
            }

            return blnIsExpressEd;
        }

        /// <summary>
        /// Called only from the blocked-access branch of modObj, with the SqlException message.
        /// </summary>
        private string extractComponent(string strMsg)
        {
            // The component name is read from the server's message. Text after "of component '" is
            // kept and then cut at the next quote. For "of component 'Abcde' is", the first step
            // leaves "Abcde' is". The quote is at index 5, so Substring(0, 5) gives "Abcde".
            int pos = strMsg.IndexOf("of component '") + "of component '".Length;
            string strCompo = strMsg.Substring(pos);
            pos = strCompo.IndexOf("'");
            strCompo = strCompo.Substring(0, pos);

            return strCompo;
        }

        /// <summary>
        /// Static switch for one server configuration option. With blnBlock false, it turns on show
        /// advanced options and then the option; with true, it turns the option off before turning
        /// off show advanced options, so the two calls undo each other in reverse order. Errors are
        /// not caught here. They reach the caller after the finally block disposes the command and
        /// connection.
        /// </summary>
        public static void sqlAccess(string strCompoName, bool blnBlock)
        {
            SqlConnection connSQL = new SqlConnection();
            SqlCommand cmdSQL = new SqlCommand();
            string strAuthTypeStat = RetroLibrary.clsConnSettings.strPubConn;

            // Build the SQL string. The component name is passed as a parameter
            string strSQL = "EXEC sp_configure 'show advanced options', 1 RECONFIGURE EXEC sp_configure @CompoName, 1 RECONFIGURE";
            if (blnBlock == true)
            {
                strSQL = "EXEC sp_configure @CompoName, 0 RECONFIGURE EXEC sp_configure 'show advanced options', 0 RECONFIGURE";
            }

            // Connect to the instance
            connSQL.ConnectionString = strAuthTypeStat;
            try
            {
                connSQL.Open();

                cmdSQL.CommandText = strSQL;
                cmdSQL.Connection = connSQL;
                // sp_configure accepts its option name as a variable, so the name read from the
                // error message is passed as a parameter rather than placed into the SQL text.
                cmdSQL.Parameters.AddWithValue("@CompoName", strCompoName ?? "");

                // Execute the SQL command
                cmdSQL.ExecuteNonQuery();

                connSQL.Close();
            }
            finally
            {
                // Dispose unnecessary objects, also when sp_configure fails
                cmdSQL.Dispose();
                connSQL.Dispose();
            }
        }
    }
}
