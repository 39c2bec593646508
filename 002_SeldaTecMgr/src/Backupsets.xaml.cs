using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using RetroLibrary;


namespace SeldaTecMgr
{
    /// <summary>
    /// Interaction logic for Backupsets.xaml
    /// </summary>
    public partial class Backupsets : Window
    {
        /// <summary>
        /// Making local objects global
        /// </summary>
        public static bool blnCancelAcct = false;
        public static bool blnCancelBackupset = false;
        public static bool blnRowEdited = false;
        public static DataTable datTbl = new DataTable();

        public static SqlConnection sqlPubCon = new SqlConnection();
        public static SqlCommand sqlPubCmd = new SqlCommand();
        public static SqlDataAdapter sqlPubAdp = new SqlDataAdapter();
        public static String strIPAddress = "";


        public Backupsets()
        {
            InitializeComponent();
            datTbl.RowChanged += new DataRowChangeEventHandler(this.datTbl_RowChanged);
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Boolean blnDebuggerAttached = true;
            String errCaption = String.Empty;
            String os_major = System.Environment.OSVersion.Version.Major.ToString();
            String os_minor = System.Environment.OSVersion.Version.Minor.ToString();
            String sqlErrTxt = String.Empty;
            String os_version = os_major + "." + os_minor;
            double os_val = double.Parse(os_version);
            System.Windows.Controls.MenuItem mnuDev;
            StackTrace st;
            StackFrame sf;
            int ln;

            try
            {

#if DEBUG
                blnDebuggerAttached = (LicenseManager.UsageMode == LicenseUsageMode.Designtime ||
                        Debugger.IsAttached);
#else
                blnDebuggerAttached = false;
#endif
                if (!blnDebuggerAttached)
                {
                    mnuDev = this.mnuTools_Dev;
                    this.mnuTools.Items.Remove(mnuDev);
                }

                // The 'Task Scheduler' menu item is disabled on Windows versions older than 6.0.
                if (os_val < 6.0) mnuTools_SchedTask.IsEnabled = false;

                mnuTools_Dev_EncryptConn.IsChecked = this.encryptionStatus();

                // Get local IP address
                strIPAddress = clsAppSettings.getLocalIP();

                if (sqlPubCon.State == System.Data.ConnectionState.Closed)
                {
                    sqlPubCon.ConnectionString = clsConnSettings.strPubConn;
                    sqlPubCon.Open();
                }

                populateGrid();

                if (usersResource(strIPAddress) == "Local")
                {
                    getLocalUsers(strIPAddress);
                }
                else if (usersResource(strIPAddress) == "AD")
                {
                    getDomainGrp(strIPAddress);
                    this.cmbADusers.Items.Clear();
                    this.cmbADusers.ItemsSource = this.getUsersList(txtDomain.Text, txtGroup.Text);
                }
                getBackupSets();
                toggleMenuOps();
                setHyperlink();
            }
            catch (System.Data.SqlClient.SqlException sqle)
            {
                if (sqle.Message.IndexOf("A network-related or instance-specific error occurred while establishing a connection to SQL Server") > -1)
                {
                    errCaption = "Cannot Open Connection";
                    sqlErrTxt = "Unable to establish a connection to SQL Server. The server is inaccessible. Please check the status of the SQL Server." +
                                "\n\nIn addition, go to the 'Tools' menu, point at 'Database', point at 'Connection', and click on 'Change'. Verify that the connection information is correct.";

                    System.Windows.MessageBox.Show(sqlErrTxt, errCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }
                else if (sqle.Message.IndexOf("Login failed. The login is from an untrusted domain and cannot be used with Windows authentication.") > -1)
                {
                    errCaption = "Login Failed";
                    sqlErrTxt = sqle.Message + "\n\nPlease go to the 'Tools' menu and use the mouse pointer to point at 'Database', then point at 'Connection', and click on 'Change'. Change the connection settings to the correct SQL Server, click [OK], and restart the SeldaTec Manager.";

                    System.Windows.MessageBox.Show(sqlErrTxt, errCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }
                else if (sqle.Message.IndexOf("Cannot open database") > -1)
                {
                    sqlErrTxt = "Cannot find the SeldaTec database. Go to the 'Tools' menu and use the mouse pointer to point at 'Database', then point at 'Connection', and click on 'Change'. Change the connection settings to the correct SQL Server, click [OK], and restart the SeldaTec Manager." +
                                "\n\nIf the SQL Server connection is correct, launch" +
                                "\n\tSQL Server Management Studio (SSMS)" +
                                "\nUse SSMS to verify the existence of the SeldaTec database. If the database does not exist, uninstall SeldaTec Configuration Tool, and reinstall.";

                    System.Windows.MessageBox.Show(sqlErrTxt, errCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }
                else if (sqle.Message.IndexOf("Login failed for user") > -1)
                {
                    errCaption = "Login Failed";
                    sqlErrTxt = sqle.Message + "\n\nPlease go to the 'Tools' menu and use the mouse pointer to point at 'Database', then point at 'Connection', and click on 'Change'. Change the connection settings to the correct SQL Server, click [OK], and restart the SeldaTec Manager.";

                    System.Windows.MessageBox.Show(sqlErrTxt, errCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);

                }
                else
                {
                    errCaption = "SQL Error";
                    sqlErrTxt = "A SQL error occurred in Window_Loaded() of the Backupsets window.\n\nTYPE:\n" + sqle.GetType().ToString() + "\n\nDESCRIPTION:\n" + sqle.Message;

                    System.Windows.MessageBox.Show(sqlErrTxt, errCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                st = new StackTrace(ex, true);
                sf = st.GetFrame(0);
                ln = sf.GetFileLineNumber();
                errCaption = "Unexpected Error";
                sqlErrTxt = "An unexpected error occurred in Window_Loaded() of the Backupsets window.\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;

                System.Windows.MessageBox.Show(sqlErrTxt, errCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }


        private void mnuFile_Print_Backupsets_Click(object sender, RoutedEventArgs e)
        {
            FlowDocument doc = new FlowDocument();
            String errCaption = "";
            String sqlErrTxt = "";

            try
            {
                doc = this.createPrintableDoc();

                if (!doc.Equals(null))
                {
                    PrintDialog pd = new PrintDialog();

                    doc.Name = "Backupsets";
                    doc.FontFamily = new System.Windows.Media.FontFamily("Courier New");
                    doc.FontSize = 10;
                    doc.PageHeight = Double.NaN;
                    doc.PageWidth = Double.NaN;
                    doc.MaxPageHeight = 1056;
                    doc.MaxPageWidth = 816;
                    doc.MinPageHeight = 960;
                    doc.MinPageWidth = 720;
                    doc.PagePadding = new Thickness(96);
                    doc.ColumnGap = 0;
                    doc.ColumnWidth = pd.PrintableAreaWidth;

                    IDocumentPaginatorSource idpSource = doc;

                    if (pd.ShowDialog() == true)
                        pd.PrintDocument(idpSource.DocumentPaginator, "Hello WPF Printing");
                }
            }
            catch (System.Exception ex)
            {
                // Will catch exception if Cancel button in the Print Dialog box is clicked.
                // Otherwise catch exception and notify user of an error that took place.
                if (!ex.Message.StartsWith("Printing was canceled"))
                {
                    errCaption = "Unexpected Error";
                    sqlErrTxt = "An unexpected error occurred in event mnuFile_Print_Backupsets_Click().\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;

                    System.Windows.MessageBox.Show(sqlErrTxt, errCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
        }


        private void mnuFile_Exit_Click(object sender, RoutedEventArgs e)
        {
            sqlPubCon.Close();
            datTbl.Dispose();
            sqlPubAdp.Dispose();
            sqlPubCmd.Dispose();
            sqlPubCon.Dispose();
            this.Close();
        }


        private void mnuEdit_Backupsets_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.mnuEdit_Backupsets_SelectAll_Archive.IsChecked = rdbActive.IsChecked == false;
        }


        private void mnuEdit_Backupsets_Find_Click(object sender, RoutedEventArgs e)
        {
            FindWhat frmFind = new FindWhat();

            frmFind.Topmost = true;
            frmFind.Show();
        }


        /// <summary>
        /// This method is used to activate or archive all backup sets.
        /// </summary>
        private void mnuEdit_Backupsets_SelectAll_Archive_Click(object sender, RoutedEventArgs e)
        {
            int intArchiveAll = -1;
            MessageBoxResult rsltMsgBox_AA = MessageBoxResult.None;
            String strCaption = "Select All";
            String strMsg_AA = "There are no backup sets to select.";

            dgBackupsets.SelectAll();

            if (rdbActive.IsChecked == true)
            {
                intArchiveAll = 1;
                strCaption = "Archive All";
                strMsg_AA = "This will archive all rows in the grid.";
            }
            else
            {
                intArchiveAll = 0;
                strCaption = "Activate All";
                strMsg_AA = "This will activate all rows in the grid.";
            }

            strMsg_AA += "\n\nDo you want to continue?";
            rsltMsgBox_AA = MessageBox.Show(strMsg_AA, strCaption, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

            if (rsltMsgBox_AA == MessageBoxResult.Yes)
            {
                this.archiveAll(intArchiveAll);
                this.dgBackupsets.ItemsSource = null;
                datTbl.Clear();
                this.populateGrid();
                this.toggleMenuOps();
            }
            else
            {
                this.dgBackupsets.SelectedIndex = -1;
            }
        }


        private void mnuEdit_Backupsets_SelectAll_Del_Click(object sender, RoutedEventArgs e)
        {
            dgBackupsets.SelectAll();
            this.delRows();
            this.toggleMenuOps();
        }


        private void mnuEdit_Users_Add_Click(object sender, RoutedEventArgs e)
        {
            insertNewClient(cmbADusers.Text, cmbBUsets.Text);
        }


        private void mnuEdit_Users_Reset_Click(object sender, RoutedEventArgs e)
        {
            cmbADusers.SelectedIndex = -1;
            cmbBUsets.SelectedIndex = -1;
        }


        private void mnuView_Props_Click(object sender, RoutedEventArgs e)
        {
            DefaultDirs frmDD = new DefaultDirs();
            frmDD.ShowDialog();
        }


        private void mnuTools_DB_SeldaTec_ChgPwd_Click(object sender, RoutedEventArgs e)
        {
            ChangePwd frmCPwd = new ChangePwd();
            frmCPwd.ShowDialog(); 
        }


        private void mnuTools_DB_Conn_Change_Click(object sender, RoutedEventArgs e)
        {
            // Instantiate the dialog box.
            ConnectionEditor frmConnSQL = new ConnectionEditor();
            frmConnSQL.ShowDialog();
        }


        private void mnuTools_DB_Purge_Click(object sender, RoutedEventArgs e)
        {
            PurgeData frmPurge = new PurgeData();
            frmPurge.ShowDialog();
        }


        private void mnuTools_Dev_EncryptConn_Click(object sender, RoutedEventArgs e)
        {
            String errCaption = "";
            String errTxt = "";
            String strConfigFile = clsAppSettings.appPath() + "\\RetroMGRconfig.xml";
            System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();

            try
            {
                if (clsCryptos.xmlStatus() == "E")
                {
                    xDoc = clsCryptos.accessXML("Decrypt", strConfigFile, true);

                    errCaption = "Decryption";
                    errTxt = "WARNING:\nThe database connection information is now stored in a" +
                                "\n*clear text* format.";

                    mnuTools_Dev_EncryptConn.IsChecked = false;

                    System.Windows.MessageBox.Show(errTxt, errCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                }
                else
                {
                    xDoc = clsCryptos.accessXML("Encrypt", strConfigFile, true);

                    errCaption = "Encryption";
                    errTxt = "The database connection information has been" +
                                        "\nSuccessfully Encrypted.";

                    mnuTools_Dev_EncryptConn.IsChecked = true;

                    System.Windows.MessageBox.Show(errTxt, errCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }
            }
            catch (UnauthorizedAccessException uae)
            {
                errCaption = "Unauthorized Access";
                errTxt = "You are not authorized to access the application's configuration file. " + uae.Message;

                System.Windows.MessageBox.Show(errTxt, errCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                errCaption = "Unexpected Error";
                errTxt = "The following unexpected error occurred after clicking menu:\nTools > Database Connection > Encrypt" +
                            "\n\n" + ex.Message;

                System.Windows.MessageBox.Show(errTxt, errCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }

        }


        private void mnuTools_AppSettings_Click(object sender, RoutedEventArgs e)
        {
            String errCaption = "";
            String errTxt = "";

            try
            {
                // Instantiate the dialog box.
                ERSsettings ERSset = new ERSsettings();
                ERSset.ShowDialog();
            }
            catch (ArithmeticException)
            {
                // Do nothing...
            }
            catch (Exception ex)
            {
                errCaption = "Unexpected Error";
                errTxt = "An unexpected error occurred in mnuTools_AppSettings_Click() of Backupsets.xaml.cs\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;

                MessageBox.Show(errTxt, errCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        /// <summary>
        /// This code was used to determine DriveInfo() functionality.
        /// </summary>
        private void mnuTools_Dev_Test_Click(object sender, RoutedEventArgs e)
        {
            double dFree = 0.0;
            double dFreeTotal = 0.0;
            double dPercentFree = 0.0;
            DriveInfo[] arrDrives = DriveInfo.GetDrives();
            DriveType dType = DriveType.Unknown;
            Single fPct;
            Int64 iFreeSpace;

            foreach (DriveInfo d in arrDrives)
            {
                if (d.IsReady)
                {
                    dFree = d.TotalFreeSpace;
                    dFreeTotal = d.TotalSize;
                    dPercentFree = (dFree / dFreeTotal) * 100;
                    fPct = (Single)dPercentFree;
                    iFreeSpace = d.AvailableFreeSpace;
                    dType = d.DriveType;

                    Debug.Print("<DRIVEINFO>");
                    Debug.Print("Drive: " + d.Name + " with percent free = " + fPct.ToString());
                    Debug.Print("Space Remaining: " + iFreeSpace.ToString());
                    Debug.Print("Percent Free Space: " + dPercentFree.ToString());
                    Debug.Print("Space Used: " + dFreeTotal.ToString());
                    Debug.Print("Type: " + dType.ToString());
                    Debug.Print("</DRIVEINFO>");
                }
            }

            MessageBox.Show("Finished enumerating drives.");
        }


        /// <summary>
        /// This code was used to view the decrypted trial period date expired.
        /// </summary>
        private void mnuTools_Dev_ViewShift_Click(object sender, RoutedEventArgs e)
        {
            ERSTrialDate tdExpire = new ERSTrialDate();
            tdExpire.Show();
        }


        private void mnuTools_ProdReg_Act_Click(object sender, RoutedEventArgs e)
        {
            double dblActvLimit = Convert.ToDouble(45);
            dblActvLimit = clsAppSettings.activationDays();
            ActivateProd prodReg = new ActivateProd(dblActvLimit);
            prodReg.ShowDialog(); 
        }


        private void mnuTools_ProdReg_Deact_Click(object sender, RoutedEventArgs e)
        {
            DeactivateProd prodDeact = new DeactivateProd();
            prodDeact.ShowDialog();
        }


        private void mnuTools_RunAgentNow_Click(object sender, RoutedEventArgs e)
        {
            this.runAgentNow();
        }


        private void mnuTools_SchedTask_Modify_Click(object sender, RoutedEventArgs e)
        {
            ScheduledTasks tsk = new ScheduledTasks();

            tsk.ShowDialog(); 

        }


        private void mnuTools_SchedTask_History_Click(object sender, RoutedEventArgs e)
        {
            SchedTaskHist tskHist = new SchedTaskHist();

            tskHist.Show();
        }


        private void mnuHelp_Contents_Click(object sender, RoutedEventArgs e)
        {
            Navigation frmHelp = new Navigation();

            frmHelp.Show();
        }


        private void mnuHelp_About_Click(object sender, RoutedEventArgs e)
        {
            AboutBox frmAbout = new AboutBox(this);

            frmAbout.ShowDialog();
        }


        /// <summary>
        /// This method is used to capture the value of the cell being edited. Data entry validation.
        /// </summary>
        private void dgBackupsets_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            TextBox cellitem;
            String strCellVal;

            if (e.Column.Header.ToString() == "User Account")
                blnCancelAcct = false;

            if (e.Column.Header.ToString() == "Backup Set")
                blnCancelBackupset = false;

            if (e.EditingElement is TextBox)
            {
                // User cannot leave user account blank.
                cellitem = (TextBox)e.EditingElement;
                strCellVal = cellitem.Text;

                if (strCellVal == "")
                {
                    MessageBox.Show("Cannot leave blank.", "Invalid Value", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    if (e.Column.Header.ToString() == "User Account")
                        blnCancelAcct = true;
                    if (e.Column.Header.ToString() == "Backup Set")
                        blnCancelBackupset = true;
                    e.Cancel = true;
                }
            }
        }


        /// <summary>
        /// Method is used to avoid updating the DataBase when data entry validation fails.
        /// </summary>
        private void dgBackupsets_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            if ((blnCancelAcct) || (blnCancelBackupset))
            {
                e.Cancel = true;
            }
            else
            {
                blnRowEdited = true;
            }
        }


        /// <summary>
        /// This method is triggered whenever the DataTable column value is updated.
        /// </summary>
        private void datTbl_RowChanged(object sender, EventArgs e)
        {
            try
            {
                if (blnRowEdited)
                {
                    // The grid was never put in BeginInit, so only the table's EndInit is called here.
                    datTbl.EndInit();

                    // Update the DataBase with changes
                    sqlPubAdp.Update(datTbl);

                    // Reset flag
                    blnRowEdited = false;
                }
            }
            catch (InvalidOperationException)
            {
            }
        }


        private void rdbActive_Checked(object sender, RoutedEventArgs e)
        {
            String errCaption = "Unexpected Error";
            String errTxt = "An unexpected error occurred in event rdbActive_Checked()." +
                        "\n\n";

            try
            {
                this.mnuEdit_Backupsets_SelectAll_Archive.IsChecked = false;
                this.dgBackupsets.ItemsSource = null;
                datTbl.Clear();
                this.populateGrid();
                this.toggleMenuOps();
            }
            catch (NullReferenceException nre)
            {
                if (nre.Message != "Object reference not set to an instance of an object.")
                {
                    errCaption = "Null Reference";
                    errTxt = "The following unexpected Null reference occurred in" +
                                "\nprivate void rdbActive_Checked():" +
                                "\n\n" + nre.Message;

                    MessageBox.Show(errTxt, errCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                errTxt = "TYPE:\n" + ex.GetType().ToString() +
                            "\n\nDESCRIPTION:\n" + ex.Message;

                MessageBox.Show(errTxt, errCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        private void rdbArchived_Checked(object sender, RoutedEventArgs e)
        {
            String errCaption = "";
            String errTxt = "";

            try
            {
                this.mnuEdit_Backupsets_SelectAll_Archive.IsChecked = true;
                this.dgBackupsets.ItemsSource = null;
                datTbl.Clear();
                this.populateGrid();
                this.toggleMenuOps();
            }
            catch (NullReferenceException nre)
            {
                if (nre.Message != "Object reference not set to an instance of an object.")
                {
                    errCaption = "Null Reference";

                    errTxt = "The following unexpected Null reference occurred in" +
                                "\nprivate void rdbArchived_Checked():" +
                                "\n\n" + nre.Message;

                    MessageBox.Show(errTxt, errCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                errCaption = "Unexpected Error";
                errTxt = "An unexpected error occurred in" +
                            "\nprivate void rdbArchived_Checked()." +
                            "\n\nTYPE:\n" + ex.GetType().ToString() +
                            "\n\nDESCRIPTION:\n" + ex.Message;

                MessageBox.Show(errTxt, errCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        private void hplRedX_Click(object sender, RoutedEventArgs e)
        {
            this.delRows();
            toggleMenuOps();
        }


        private void hplRefresh_Click(object sender, RoutedEventArgs e)
        {
            refreshGrid();
        }


        private void cmbADusers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bool addFlag = this.isAddAllowed();

            this.mnuEdit_Users_Add.IsEnabled = addFlag;
            this.btnAdd.IsEnabled = addFlag;
        }


        /// <summary>
        /// This method is used refresh the User Account pull down list
        /// </summary>
        private void hplRefreshUA_Click(object sender, RoutedEventArgs e)
        {
            using (clsMousePointers.waitCursor cWait = new clsMousePointers.waitCursor())
            {
                try
                {
                    this.cmbADusers.ItemsSource = null;
                    this.cmbADusers.Items.Clear();

                    if (this.usersResource(strIPAddress) == "Local")
                    {
                        getLocalUsers(strIPAddress);
                    }
                    else if (this.usersResource(strIPAddress) == "AD")
                    {
                        this.getDomainGrp(strIPAddress);

                        this.cmbADusers.ItemsSource = this.getUsersList(txtDomain.Text, txtGroup.Text);
                    }
                }
                catch (Exception ex)
                {
                    // e.g. the local group is missing or the database cannot be reached
                    MessageBox.Show("An unexpected error occurred in event hplRefreshUA_Click().\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message, "Unexpected Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            this.cmbADusers.IsDropDownOpen = true;
        }


        private void txtSetName_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool addFlag = this.isAddAllowed();

            this.mnuEdit_Users_Add.IsEnabled = addFlag;
            this.btnAdd.IsEnabled = addFlag;
        }


        private void cmbBUsets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bool addFlag = this.isAddAllowed();

            this.mnuEdit_Users_Add.IsEnabled = addFlag;
            this.btnAdd.IsEnabled = addFlag;
        }


        /// <summary>
        /// This method is used refresh the Backup Set pull down list
        /// </summary>
        private void hplRefreshBU_Click(object sender, RoutedEventArgs e)
        {
            using (clsMousePointers.waitCursor cWait = new clsMousePointers.waitCursor())
            {
                this.cmbBUsets.Items.Clear();
                this.getBackupSets();
            }
            this.cmbBUsets.IsDropDownOpen = true;
        }


        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            insertNewClient(cmbADusers.Text, cmbBUsets.Text);
        }


        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            cmbADusers.SelectedIndex = -1;
            cmbBUsets.SelectedIndex = -1;
        }


        // Navigate to the link that was in the tag's NavigateUri attribute.
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }


        private void btnRunAgent_Click(object sender, RoutedEventArgs e)
        {
            this.runAgentNow();
        }


        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            sqlPubCon.Close();
            datTbl.Dispose();
            sqlPubAdp.Dispose();
            sqlPubCmd.Dispose();
            sqlPubCon.Dispose();
            this.Close();
        }


        /// <summary>
        /// These method's purpose are used to toggle the menu for [Filter By Name], Print, and Select All
        /// </summary>
        private void toggleMenuOps()
        {
            int iRowHits = this.dgBackupsets.Items.Count;

            if (iRowHits > 0)
            {
                this.mnuFile_Print_Backupsets.IsEnabled = true;
                this.mnuEdit_Backupsets_SelectAll_Archive.IsEnabled = true;
                this.mnuEdit_Backupsets_SelectAll_Del.IsEnabled = true;
            }
            else
            {
                this.mnuFile_Print_Backupsets.IsEnabled = false;
                this.mnuEdit_Backupsets_SelectAll_Archive.IsEnabled = false;
                this.mnuEdit_Backupsets_SelectAll_Del.IsEnabled = false;
            }
        }


        /// <summary>
        /// This method is used to set the hyperlink of the Report Viewer.
        /// </summary>
        private void setHyperlink()
        {
            SqlConnection retroCon = new SqlConnection();
            SqlCommand retroCmd = new SqlCommand(); ;
            SqlDataReader retroRdr = null;
            String errCaption = "";
            String errTxt = "";

            try
            {
                retroCon.ConnectionString = clsConnSettings.strPubConn;
                retroCon.Open();
                // Set command text to retrieve the Report Manager URL from tblERSsettings.
                retroCmd.CommandText = ("SELECT RptMgrURL FROM tblERSsettings");
                retroCmd.Connection = retroCon;

                // Fill the data reader.
                retroRdr = retroCmd.ExecuteReader();
                retroRdr.Read();

                // If there are records...
                if (retroRdr.HasRows)
                {
                    hplRptMgrURL1.NavigateUri = new Uri(retroRdr.GetSqlString(0).Value);
                    hplRptMgrURL2.NavigateUri = new Uri(retroRdr.GetSqlString(0).Value);
                }

                retroRdr.Close();
                retroCon.Close();
            }
            catch (InvalidOperationException ioe)
            {
                if (ioe.Message.IndexOf("Invalid attempt to read when no data is present") != -1)
                {
                    errCaption = "SeldaTec";
                    errTxt = "To monitor Retrospect data, this instance of SeldaTec Manager requires more information. Click [OK] to review the current settings.";
                    
                    MessageBox.Show(errTxt, errCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    try
                    {
                        ERSsettings ERSset = new ERSsettings();
                        ERSset.ShowDialog();
                    }
                    catch (ArithmeticException)
                    {
                        // Do nothing...
                    }
                    catch (Exception)
                    {
                        // Do nothing...
                    }
                }
                else
                {
                    errTxt = "The following unexpected error occurred in setHyperlink() of Backupsets:\n\nTYPE:\n" + ioe.GetType().ToString() + "\n\nDESCRIPTION:\n" + ioe.Message;
                    MessageBox.Show(errTxt, "Unexpected Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                errTxt = "The following unexpected error occurred in setHyperlink() of Backupsets:\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                MessageBox.Show(errTxt, "Unexpected Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                if (retroRdr != null)
                    retroRdr.Dispose();
                retroCmd.Dispose();
                retroCon.Dispose();
            }
        }


        private FlowDocument createPrintableDoc()
        {
            bool blnArchived = false;
            int intNumChars = 0;
            int intNumChars2 = 0;
            SqlDataReader thisRdr = null;
            String returnVal = "";
            String colName = "Backup Set Name";
            String colNameDash = "=";
            String colVal = "";
            String errCaption = "";
            String errMsg = "";
            String colName2 = "User Account";
            String colName2Dash = "=";
            String colVal2 = "";
            FlowDocument doc = new FlowDocument();
            Section sec = new Section();
            Paragraph para = new Paragraph();

            try
            {
                // Calculate length of dashes by accessing the SQL database for length of Backup Set Names and User account.
                sqlPubCmd.CommandText = "SELECT MAX(LEN(UName)), MAX(LEN(Backupset)) FROM tblClientCreds";
                thisRdr = sqlPubCmd.ExecuteReader();
                thisRdr.Read();

                if (thisRdr.HasRows)
                {
                    intNumChars2 = thisRdr.GetSqlInt32(0).Value + 4;
                    intNumChars = thisRdr.GetSqlInt32(1).Value + 4;
                    thisRdr.Close();

                    while (colName2.Length < intNumChars2)
                    {
                        colName2 = colName2 + " ";
                    }
                    while (colName.Length < intNumChars)
                    {
                        colName = colName + " ";
                    }
                    while (colName2Dash.Length < intNumChars2)
                    {
                        colName2Dash = colName2Dash + "=";
                    }
                    while (colNameDash.Length < intNumChars)
                    {
                        colNameDash = colNameDash + "=";
                    }

                    // Build the header rows. The paragraph and its section are added once; each row is a run in it.
                    para.Inlines.Add(new Run(colName2 + " | " + colName + " | Archived\n"));
                    sec.Blocks.Add(para);
                    doc.Blocks.Add(sec);
                    para.Inlines.Add(new Run(colName2Dash + "=|=" + colNameDash + "=|=========" + "\n"));

                    // Execute query and add one row per record.
                    sqlPubCmd.CommandText = "SELECT UName AS [User Account], Backupset AS [Backup Set], Archive AS Archived" +
                                " FROM tblClientCreds ORDER BY UName ASC, Backupset ASC";
                    sqlPubCmd.Connection = sqlPubCon;
                    thisRdr = sqlPubCmd.ExecuteReader();
                    thisRdr.Read();

                    do
                    {
                        // Default whitespace to print ASCII format
                        colVal2 = thisRdr.GetSqlString(0).Value;
                        colVal = thisRdr.GetSqlString(1).Value;
                        blnArchived = thisRdr.GetSqlBoolean(2).Value;

                        while (colVal2.Length < intNumChars2)
                        {
                            colVal2 = colVal2 + " ";
                        }

                        while (colVal.Length < intNumChars)
                        {
                            colVal = colVal + " ";
                        }

                        if (blnArchived == true)
                            returnVal = "Archived";
                        else
                            returnVal = "";

                        para.Inlines.Add(new Run(colVal2 + " | " + colVal + " | " + returnVal + "\n"));
                    } while (thisRdr.Read());

                    thisRdr.Close();
                }
            }
            catch (Exception ex)
            {
                errCaption = "Unexpected Error";
                errMsg = "The following unexpected error occurred in private bool dataExported():\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                MessageBox.Show(errMsg, errCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                thisRdr.Dispose();
            }

            return doc;
        }


        private bool encryptionStatus()
        {
            bool encStatus = false;
            String errCaption = "";
            String xmlStatus = clsCryptos.xmlStatus();
            String errMsg = "";

            try
            {
                if (xmlStatus == "E")
                    encStatus = true;
            }
            catch (Exception ex)
            {
                errCaption = "Unexpected Error";
                errMsg = "The following unexpected error occurred while loading menu:\nTools > Database Connection > Encrypt" +
                            "\n\n" + ex.Message;

                MessageBox.Show(errMsg, errCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return encStatus;

        }


        /// <summary>
        /// This method is used to populate the DataGrid with the data.
        /// </summary>
        private void populateGrid()
        {
            String errCaption = "";
            String errMsg = "";
            String sqlCmdTxt = "SELECT UName AS [User Account], Backupset AS [Backup Set], Archive " +
                                "FROM tblClientCreds ";

            try
            {
                // Check to see if "active" or "archive" is being filtered.
                if (rdbActive.IsChecked == true)
                    sqlCmdTxt = sqlCmdTxt + "WHERE Archive = 0 ";
                else
                    sqlCmdTxt = sqlCmdTxt + "WHERE Archive = 1 ";


                // Add orderby clause to command text.
                sqlCmdTxt = sqlCmdTxt + "ORDER BY UName ASC, Backupset ASC";

                // Prepare the SQL query.
                sqlPubCmd.CommandText = sqlCmdTxt;
                sqlPubCmd.Connection = sqlPubCon;
                sqlPubAdp.SelectCommand = sqlPubCmd;

                // A SqlCommandBuilder generates the command that passes the modified cell to the DataBase.
                // The datTbl.RowChanged event in codebehind will invoke when a cell is edited.
                SqlCommandBuilder cbTbl = new SqlCommandBuilder(sqlPubAdp);
                sqlPubAdp.UpdateCommand = cbTbl.GetUpdateCommand();

                // Populate the DataTable with results.
                sqlPubAdp.Fill(datTbl);

                // Finally, populate the datagrid with the result cache (DataTable).
                this.dgBackupsets.ItemsSource = datTbl.DefaultView;
            }
            catch (InvalidOperationException io)
            {
                if (io.Message != "The ConnectionString property has not been initialized.")
                {
                    errCaption = "Invalid Operation";
                    errMsg = "The following invalid operation occurred in private void populateGrid():\n\n" + io.Message;
                    MessageBox.Show(errMsg, errCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                errCaption = "Unexpected Error";
                errMsg = "The following unexpected error occurred in private void populateGrid():\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                MessageBox.Show(errMsg, errCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        /// <summary>
        /// This method is used to refresh the grid.
        /// </summary>
        public void refreshGrid()
        {
            datTbl.Clear();
            sqlPubCon.Close();
            sqlPubCon.ConnectionString = clsConnSettings.strPubConn;
            sqlPubCon.Open();
            this.dgBackupsets.ItemsSource = null;
            this.dgBackupsets.Items.Clear();
            this.populateGrid();
            this.toggleMenuOps();
        }


        private String usersResource(String strIP)
        {
            // Instantiate SqlConnection object and open connection.
            SqlConnection retroCon = new SqlConnection();
            SqlCommand retroCmd = new SqlCommand();
            SqlDataReader retroRdr = null;
            String userRsrc = "";

            retroCon.ConnectionString = clsConnSettings.strPubConn;
            retroCon.Open();

            retroCmd.CommandText = ("SELECT UserResource FROM tblMGRsettings WHERE ConsoleIP LIKE @ConsoleIP");
            retroCmd.Parameters.AddWithValue("@ConsoleIP", strIP ?? String.Empty);

            retroCmd.Connection = retroCon;

            retroRdr = retroCmd.ExecuteReader();
            retroRdr.Read();

            if (retroRdr.HasRows)
                userRsrc = retroRdr.GetSqlString(0).Value;

            retroRdr.Close();
            retroCon.Close();

            retroRdr.Dispose();
            retroCmd.Dispose();
            retroCon.Dispose();

            return userRsrc;
        }


        /// <summary>
        /// This method is used to populate the usernames with the data.
        /// </summary>
        private void getLocalUsers(String strIP)
        {
            // Instantiate SqlConection object and open connection.
            SqlConnection retroCon = new SqlConnection();
            SqlCommand retroCmd = new SqlCommand();
            SqlDataReader retroRdr = null;
            String localGrp = "";

            retroCon.ConnectionString = clsConnSettings.strPubConn;
            retroCon.Open();

            retroCmd.CommandText = ("SELECT LocalGroup FROM tblMGRsettings WHERE ConsoleIP LIKE @ConsoleIP");
            retroCmd.Parameters.AddWithValue("@ConsoleIP", strIP ?? String.Empty);

            retroCmd.Connection = retroCon;

            retroRdr = retroCmd.ExecuteReader();
            retroRdr.Read();
            if (retroRdr.HasRows)
                localGrp = retroRdr.GetSqlString(0).Value;

            DirectoryEntry deLocalGrp = new DirectoryEntry("WinNT://" + Environment.MachineName);
            DirectoryEntry group = deLocalGrp.Children.Find(localGrp, "Group");
            object members = group.Invoke("Members", null);

            foreach (object member in (System.Collections.IEnumerable)members)
            {
                DirectoryEntry deMember = new DirectoryEntry(member);

                cmbADusers.Items.Add(deMember.Name);
            }

            retroRdr.Close();
            retroCon.Close();

            retroRdr.Dispose();
            retroCmd.Dispose();
            retroCon.Dispose();
        }


        private void getDomainGrp(String strIP)
        {
            // Instantiate SqlConnection object and open connection.
            SqlConnection retroCon = new SqlConnection();
            SqlCommand retroCmd = new SqlCommand();
            SqlDataReader retroRdr = null;

            retroCon.ConnectionString = clsConnSettings.strPubConn;
            retroCon.Open();

            retroCmd.CommandText = ("SELECT DomainName, ADgroup FROM tblMGRsettings WHERE ConsoleIP LIKE @ConsoleIP");
            retroCmd.Parameters.AddWithValue("@ConsoleIP", strIP ?? String.Empty);

            retroCmd.Connection = retroCon;

            retroRdr = retroCmd.ExecuteReader();
            retroRdr.Read();

            if (retroRdr.HasRows)
            {
                txtDomain.Text = retroRdr.GetSqlString(0).Value;
                txtGroup.Text = retroRdr.GetSqlString(1).Value;
            }

            retroRdr.Close();
            retroCon.Close();

            retroRdr.Dispose();
            retroCmd.Dispose();
            retroCon.Dispose();
        }


        /// <summary>
        /// This method is used to get the sorted account names of the members of an Active Directory group.
        /// </summary>
        private ArrayList getUsersList(String strDomain, String strGroup)
        {
            ArrayList thisArray = new ArrayList();
            String errCaption = "";
            String errMsg = "";
            PrincipalContext context;
            GroupPrincipal group;

            try
            {
                context = new PrincipalContext(ContextType.Domain, strDomain);

                group = GroupPrincipal.FindByIdentity(context, IdentityType.Name, strGroup);
                foreach (Principal up in group.GetMembers(true))
                {
                    thisArray.Add(up.SamAccountName);
                }

                thisArray.Sort();

                group.Dispose();
                context.Dispose();
            }
            catch (PrincipalOperationException poe)
            {
                if (poe.Message.IndexOf("The group's SID could not be resolved") > -1)
                {
                    errCaption = "Enumerating Group";
                    errMsg = "The 'User Account' dropdown list is unable to itemize users in the chosen Active Directory (AD) group. The AD group is specified by going to the 'Tools' menu and clicking 'Application Settings'. The group is selected under 'Backup Set Users'." +
                                    "\n\nReasons why this problem can occur:" +
                                    "\n\t* The AD group contains one or more additional groups. The 'User Account' dropdown list will not display other groups, but supports only user accounts." +
                                    "\n\t* Use 'Active Directory Users and Computers' to inspect the group. If the group contains a member like S-1-5-###-######, remove the member from the group.";

                    System.Windows.MessageBox.Show(errMsg, errCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }
                else
                {
                    errCaption = "Operation Error";
                    errMsg = "A principal operation failed while executing getUsersList() within the Backupsets window.\n\nTYPE:\n" + poe.GetType().ToString() + 
                                "\n\nDESCRIPTION:\n" + poe.Message;

                    System.Windows.MessageBox.Show(errMsg, errCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
            catch (PrincipalServerDownException pse)
            {
                if (pse.Message.IndexOf("The server could not be contacted") > -1)
                {
                    errCaption = "Active Directory";
                    errMsg = "Cannot populate the 'User Account' dropdown list.\n\nFrom the 'Tools' menu, click on 'Application Settings', and under 'Backup Set Users', verify the 'Domain', the 'AD Server', and the 'AD Group' settings.";

                    System.Windows.MessageBox.Show(errMsg, errCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                }
                else
                {
                    errCaption = "Server Error";
                    errMsg = "A server error occurred while executing getUsersList() within the Backupsets window.\n\nTYPE:\n" + pse.GetType().ToString() + "\n\nDESCRIPTION:\n" + pse.Message;

                    System.Windows.MessageBox.Show(errMsg, errCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                errCaption = "Unexpected Error";
                errMsg = "An unexpected error occurred in the getUsersList() method.\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;

                System.Windows.MessageBox.Show(errMsg, errCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }

            return thisArray;
        }


        /// <summary>
        /// This method is used to populate the tblClientCreds.Backupset pull-down list with the data.
        /// </summary>
        private void getBackupSets()
        {
            // Instantiate SqlConnection and SqlCommand
            SqlConnection retroCon = new SqlConnection();
            SqlCommand retroCmd = new SqlCommand();
            SqlDataReader retroRdr = null;
            String errCaption = "";
            String errMsg = "";

            try
            {
                retroCon.ConnectionString = clsConnSettings.strPubConn;
                retroCon.Open();

                // Set command text to retrieve all BackupSets from tblBackupSets.
                retroCmd.CommandText = ("SELECT DISTINCT BackupSet FROM tblBackupSets WHERE BackupSet NOT LIKE '' ORDER BY BackupSet ASC");
                retroCmd.Connection = retroCon;

                // Fill the data reader.
                retroRdr = retroCmd.ExecuteReader();
                retroRdr.Read();

                // Populate combobox with records, in any.
                if (retroRdr.HasRows)
                {
                    do
                    {
                        cmbBUsets.Items.Add(retroRdr.GetSqlString(0).Value);
                    }
                    while (retroRdr.Read());
                }

                retroRdr.Close();
                retroCon.Close();

                retroRdr.Dispose();
                retroCmd.Dispose();
                retroCon.Dispose();
            }
            catch (Exception ex)
            {
                errCaption = "Unexpected Error";
                errMsg = "An unexpected error occurred in the getBackupSets() method.\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;

                System.Windows.MessageBox.Show(errMsg, errCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }


        /// <summary>
        /// This method is used activate or archive all grid records
        /// </summary>
        private void archiveAll(int intArchiveAll)
        {
            SqlConnection retroCon = new SqlConnection();
            SqlCommand retroCmd = new SqlCommand();

            // Update database.
            retroCon.ConnectionString = clsConnSettings.strPubConn;
            retroCon.Open();

            retroCmd.CommandText = ("UPDATE tblClientCreds SET Archive = @Archive");
            retroCmd.Parameters.AddWithValue("@Archive", intArchiveAll);

            retroCmd.Connection = retroCon;
            retroCmd.ExecuteNonQuery();
            retroCon.Close();

            retroCon.Dispose();
            retroCmd.Dispose();
        }


        private void insertNewClient(String strUserAccount, String strBackupSetName)
        {
            SqlCommand thisCmd = new SqlCommand();
            String returnVal = "";
            String errMsg = "";
            String errCaption = "";

            try
            {
                thisCmd.CommandText = ("INSERT INTO tblClientCreds(UName, Backupset, Archive) VALUES(@UName, @Backupset, 0)");
                thisCmd.Parameters.AddWithValue("@UName", strUserAccount ?? String.Empty);
                thisCmd.Parameters.AddWithValue("@Backupset", strBackupSetName.Trim());
                thisCmd.Connection = sqlPubCon;
                thisCmd.ExecuteNonQuery();

                this.dgBackupsets.ItemsSource = null;
                datTbl.Clear();
                this.populateGrid();

                // Scroll to modified row.
                this.selectRow(strUserAccount, strBackupSetName);

                // Toggle the Select All feature state.
                this.toggleMenuOps();
            }
            catch (SqlException se)
            {
                returnVal = se.Message;

                if (returnVal.Substring(0, 35) == "Violation of PRIMARY KEY constraint")
                {
                    errCaption = "Duplicate Entry";
                    errMsg = "Cannot add. The user account and backup set name already exist.";
                }
                else
                {
                    errCaption = "Database Error";
                    errMsg = "The following unexpected database error occurred after clicking the [Add] button.\n\n" + returnVal;
                }

                MessageBox.Show(errMsg, errCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                errCaption = "Add Error";
                errMsg = "An unexpected error occurred in method insertNewClient().\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;

                MessageBox.Show(errMsg, errCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                thisCmd.Dispose();
            }
        }


        private void delRows()
        {
            int intSelRows = dgBackupsets.SelectedItems.Count; // Row count
            MessageBoxResult messageBoxResult = MessageBoxResult.None;
            String backupsetName = "";
            String errCap = "Delete Rows";
            String errMsg = "This will delete each selected rows.\n\nAre you sure you want to continue?";
            String userAcct = "";

            if (intSelRows > 0)
            {
                messageBoxResult = MessageBox.Show(errMsg, errCap, MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.No);

                if (messageBoxResult == MessageBoxResult.Yes)
                {
                    foreach (DataRowView element in dgBackupsets.SelectedItems)
                    {
                        userAcct = element.Row.Field<String>("User Account");
                        backupsetName = element.Row.Field<String>("Backup Set");
                        delBackupset(userAcct, backupsetName);
                    }

                    this.dgBackupsets.ItemsSource = null;
                    datTbl.Clear();
                    this.populateGrid();
                }
                else if (messageBoxResult == MessageBoxResult.Cancel)
                {
                    dgBackupsets.SelectedIndex = -1;
                }
            }
        }


        private void delBackupset(String strUserAccount, String strBackupsetName)
        {
            SqlConnection retroCon = new SqlConnection();
            SqlCommand retroCmd = new SqlCommand();
            String returnVal = "";
            String errMsg = "";

            try
            {
                // Update database.
                retroCon.ConnectionString = clsConnSettings.strPubConn;
                retroCon.Open();

                retroCmd.CommandText = ("DELETE FROM tblClientCreds WHERE UName = @UName AND Backupset = @Backupset");
                retroCmd.Parameters.AddWithValue("@UName", strUserAccount ?? String.Empty);
                retroCmd.Parameters.AddWithValue("@Backupset", strBackupsetName ?? String.Empty);

                retroCmd.Connection = retroCon;
                retroCmd.ExecuteNonQuery();
                retroCon.Close();

                retroCmd.Dispose();
                retroCon.Dispose();
            }
            catch (Exception ex)
            {
                returnVal = "Unexpected Error";
                errMsg = "An unexpected error occurred in method delBackupset().\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;

                MessageBox.Show(errMsg, returnVal, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        /// <summary>
        /// Control whether to add an entry to tblClientCreds.
        /// </summary>
        private bool isAddAllowed()
        {
            bool isAllowed = false;

            if (!(cmbADusers.SelectedIndex <= -1 || cmbBUsets.SelectedIndex <= -1))
            {
                isAllowed = true;
            }
            
            return isAllowed;
        }


        /// <summary>
        /// This method is used to select and scroll to the row specified.
        /// </summary>
        /// 
        /// <param name="strUserAcct">The user account to search for.</param>
        /// <param name="strSetName">The backup set name to search for.</param>
        public void selectRow(String strUserAcct, String strSetName)
        {
            String getUserAcct = "";
            String getSetItem = "";
            String errCaption = "Unexpected Error";
            String errTxt = "An unexpected error occurred in method selectRow()." +
                            "\n\n";

            try
            {
                for (int i = 0; i < this.dgBackupsets.Items.Count; i++)
                {
                    this.dgBackupsets.SelectedItem = this.dgBackupsets.Items[i];
                    this.dgBackupsets.ScrollIntoView(this.dgBackupsets.Items[i]);

                    DataGridRow row = (DataGridRow)dgBackupsets.ItemContainerGenerator.ContainerFromIndex(i);

                    getUserAcct = ((DataRowView)this.dgBackupsets.SelectedItem).Row["User Account"].ToString();
                    getSetItem = ((DataRowView)this.dgBackupsets.SelectedItem).Row["Backup Set"].ToString();

                    if ((!(getUserAcct == null)) && (!(getSetItem == null)))
                        if ((getUserAcct.Equals(strUserAcct)) && (getSetItem.Equals(strSetName)))
                        {
                            row.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                            break;
                        }
                }
            }
            catch (NullReferenceException)
            {
                // Catch Null Reference exception because the selected item in the list may not exists at the moment.
            }
            catch (Exception ex)
            {
                errTxt = errTxt + "TYPE:\n" + ex.GetType().ToString() + "" +
                            "\n\nDESCRIPTION:\n" + ex.Message;

                MessageBox.Show(errTxt, errCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        private void runAgentNow()
        {
            MessageBoxResult messageBoxResult = MessageBoxResult.None;
            Process p = new Process();
            String errCaption = "";

            String messageBoxMsg = "This will immediately begin the execution of the SeldaTec Agent." +
                                        "\n\nDo you want to continue?";

            try
            {
                messageBoxResult = MessageBox.Show(messageBoxMsg, "Run Agent Now", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

                if (messageBoxResult == MessageBoxResult.Yes)
                {
                    String agentExe = clsAppSettings.getSeldaTecpath(strIPAddress);
                    p.StartInfo = new ProcessStartInfo(agentExe);
                    p.Start();
                }
            }
            catch (Win32Exception w32e)
            {
                if (w32e.Message.IndexOf("The system cannot find the file specified") > -1)
                {
                    messageBoxMsg = "The SeldaTec agent cannot be found. Go to:" +
                                    "\n\n\tTools > Application Settings > SeldaTec" +
                                    "\n\nand double-check the 'SeldaTec Path'. Save any changes and try to run the agent again.";

                    System.Windows.MessageBox.Show(messageBoxMsg, "Run Agent Now", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }
                else
                {
                    errCaption = "Windows Error";
                    messageBoxMsg = "A Windows error occurred with trying to run the SeldaTec Agent.\n\nTYPE:\n" + w32e.GetType().ToString() + "\n\nDESCRIPTION:\n" + w32e.Message;

                    System.Windows.MessageBox.Show(messageBoxMsg, errCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                errCaption = "Unexpected Error";
                messageBoxMsg = "An unexpected error occurred when trying to run the SeldaTec Agent.\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;

                System.Windows.MessageBox.Show(messageBoxMsg, errCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

    }
}
