/*
 * Code-behind for a WPF window that lists user-account and backup-set pairs from tblClientCreds in
 * the dgBackupsets grid and lets the user add, edit, archive, activate, delete and print them.
 * Window_Loaded opens the shared static connection, fills the grid through the shared adapter and
 * table, and fills the user and backup-set combo boxes from either local machine accounts or
 * Active Directory, depending on a per-console setting. Grid edits pass through three static
 * flags: CellEditEnding and RowEditEnding decide whether a row commit is allowed, and the table's
 * RowChanged handler writes it back with the adapter. Other actions run their own short-lived SQL
 * commands, then clear the table and call populateGrid again, because Fill appends to whatever the
 * table already holds.
 */
using System.Data;

namespace LanvoBex {
    public partial class Backupsets : System.Windows.Window {
        /// <summary>
        /// Set in dgBackupsets_CellEditEnding when the "User Account" cell is left blank, and
        /// cleared at the start of the next edit of that column; dgBackupsets_RowEditEnding cancels
        /// the row commit while it is true.
        /// </summary>
        public static bool blnCancelAcct = false;
        /// <summary>
        /// Same role as blnCancelAcct, but for the "Backup Set" column; either flag alone is enough
        /// to cancel the row commit.
        /// </summary>
        public static bool blnCancelBackupset = false;
        /// <summary>
        /// Set only by dgBackupsets_RowEditEnding after a row commit passes the blank checks, and
        /// reset by datTbl_RowChanged once the adapter has written the table, so each accepted row
        /// edit produces one Update call.
        /// </summary>
        public static bool blnRowEdited = false;
        /// <summary>
        /// Static table bound to the grid through its DefaultView and shared by every instance of
        /// this window. sqlPubAdp.Fill adds rows without removing old ones, so every reload clears
        /// it first.
        /// </summary>
        public static System.Data.DataTable datTbl = new System.Data.DataTable();
        /// <summary>
        /// Static connection opened in Window_Loaded and reopened by refreshGrid. populateGrid,
        /// insertNewClient and createPrintableDoc use it and expect it to be open already; most
        /// other queries open their own connection.
        /// </summary>
        public static System.Data.SqlClient.SqlConnection sqlPubCon = new System.Data.SqlClient.SqlConnection();
        /// <summary>
        /// Shared command that populateGrid assigns as the adapter's SelectCommand.
        /// createPrintableDoc reuses the same object with other query text, so populateGrid always
        /// sets its CommandText again before calling Fill.
        /// </summary>
        public static System.Data.SqlClient.SqlCommand sqlPubCmd = new System.Data.SqlClient.SqlCommand();
        /// <summary>
        /// Adapter whose SelectCommand and builder-generated UpdateCommand are set in populateGrid;
        /// datTbl_RowChanged uses it to write grid edits back.
        /// </summary>
        public static System.Data.SqlClient.SqlDataAdapter sqlPubAdp = new System.Data.SqlClient.SqlDataAdapter();
        /// <summary>
        /// Local IP found at load time. It is the ConsoleIP key for every tblMGRsettings lookup
        /// (usersResource, getLocalUsers, getDomainGrp), so each console can have its own user
        /// source and group.
        /// </summary>
        public static string strIPAddress = "";
        public Backupsets() {
            this.InitializeComponent();
            // The handler is attached to the static table, so each Backupsets window that is
            // constructed adds its own handler to the same table.
            datTbl.RowChanged += new System.Data.DataRowChangeEventHandler(this.datTbl_RowChanged);
        }
        // Loaded event - the window is loaded, it is externally visible, but user input isn't processed
        private void Window_Loaded(System.Object sender, System.Windows.RoutedEventArgs e) {
            bool blnDebug = true;
            string strErr = string.Empty;
            string strUsrMsg = string.Empty;

            try {
                // True in the XAML designer or when a debugger is attached; in every other run the
                // developer submenu is removed from Tools.
                blnDebug = System.ComponentModel.LicenseManager.UsageMode == System.ComponentModel.LicenseUsageMode.Designtime || System.Diagnostics.Debugger.IsAttached;
                if (blnDebug == false) {
                    this.mnuTools.Items.Remove(this.mnuTools_Dev);
                }
                // The encryption check reads only the configuration file, so it runs before any
                // database work and still sets the menu check when the database is unreachable.
                this.mnuTools_Dev_EncryptConn.IsChecked = this.encryptionStatus();

                strIPAddress = LanvoBex.Library.clsAppSettings.getLocalIP();
                // The shared connection has to be open before populateGrid, which assigns it to
                // sqlPubCmd and fills the table through it.
                sqlPubCon.ConnectionString = LanvoBex.Library.clsConnSettings.strPubConn;
                sqlPubCon.Open();
                this.populateGrid();
                // An empty result, meaning there is no tblMGRsettings row for this IP, matches
                // neither branch and leaves the user combo box empty. Each comparison runs its own
                // query.
                if (this.usersResource(strIPAddress) == "Local") {
                    this.getLocalUsers(strIPAddress);
                }
                else if (this.usersResource(strIPAddress) == "AD") {
                    // getDomainGrp writes the domain and group into txtDomain and txtGroup, and
                    // getUsersList then reads them back from those text boxes, so the two calls
                    // must stay in this order.
                    this.getDomainGrp(strIPAddress);
                    // The AD path fills the combo through ItemsSource and the local path through
                    // Items.Add. Items must be empty, and ItemsSource unset, for each of these to
                    // work.
                    this.cmbADusers.Items.Clear();
                    this.cmbADusers.ItemsSource = this.getUsersList(txtDomain.Text, txtGroup.Text);
                }
                // Every step from here on is skipped when an earlier call throws, so a failed
                // connection leaves the grid, the backup-set combo, the menu states and the
                // hyperlinks unset.
                this.getBackupSets();
                this.toggleMenuOps();
                this.setHyperlink();
            }
            catch (System.Data.SqlClient.SqlException ex) {
                strErr = "Cannot Open Connection";
                // The SQL failure is classified by searching the exception message for known text.
                // Any message that matches none of these branches falls through to the generic SQL
                // error dialog.
                if (ex.Message.IndexOf("A network-related or instance-specific error occurred while establishing a connection to SQL Server") > -1) {
                    strUsrMsg = "Unable to establish a connection to SQL Server. The server is inaccessible. Please check the status of the SQL Server.\n\nIn addition, go to the 'Tools' menu, point at 'Database', point at 'Connection', and click on 'Change'. Verify that the connection information is correct.";
                    System.Windows.MessageBox.Show(strUsrMsg, strErr, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }
                else if (ex.Message.IndexOf("Login failed. The login is from an untrusted domain and cannot be used with Windows authentication.") > -1) {
                    strErr = "Login Failed";
                    strUsrMsg = ex.Message + "\n\nPlease go to the 'Tools' menu and use the mouse pointer to point at 'Database', then point at 'Connection', and click on 'Change'. Change the connection settings to the correct SQL Server, click [OK], and restart the SeldaTec Manager.";
                    System.Windows.MessageBox.Show(strUsrMsg, strErr, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }
                else if (ex.Message.IndexOf("Cannot open database") > -1) {
                    strUsrMsg = "Cannot find the SeldaTec database. Go to the 'Tools' menu and use the mouse pointer to point at 'Database', then point at 'Connection', and click on 'Change'. Change the connection settings to the correct SQL Server, click [OK], and restart the SeldaTec Manager.\n\nIf the SQL Server connection is correct, launch\n\tSQL Server Management Studio (SSMS)\nUse SSMS to verify the existence of the SeldaTec database. If the database does not exist, uninstall SeldaTec Configuration Tool, and reinstall.";
                    System.Windows.MessageBox.Show(strUsrMsg, strErr, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }
                else if (ex.Message.IndexOf("Login failed for user") > -1) {
                    strErr = "Login Failed";
                    strUsrMsg = ex.Message + "\n\nPlease go to the 'Tools' menu and use the mouse pointer to point at 'Database', then point at 'Connection', and click on 'Change'. Change the connection settings to the correct SQL Server, click [OK], and restart the SeldaTec Manager.";
                    System.Windows.MessageBox.Show(strUsrMsg, strErr, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }
                else {
                    strErr = "SQL Error";
                    strUsrMsg = "A SQL error occurred in Window_Loaded() of the Backupsets window.\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                    System.Windows.MessageBox.Show(strUsrMsg, strErr, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
            catch (System.Exception ex) {
                System.Diagnostics.StackTrace objStackTrace = new System.Diagnostics.StackTrace(ex, true);
                System.Diagnostics.StackFrame objStackFrame = objStackTrace.GetFrame(0);
                int intLine = objStackFrame.GetFileLineNumber();

                strErr = "Unexpected Error";
                strUsrMsg = "An unexpected error occurred in Window_Loaded() of the Backupsets window.\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                System.Windows.MessageBox.Show(strUsrMsg, strErr, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        // File|Print Backupsets Menu Item
        private void mnuFile_Print_Backupsets_Click(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Documents.FlowDocument objFD = new System.Windows.Documents.FlowDocument();
            string strErr = "";
            string strUsrMsg = "";

            try {
                objFD = this.createPrintableDoc();
                // createPrintableDoc always returns a document object, empty when its queries
                // fail, so the print dialog still opens in that case.
                if (!objFD.Equals(null)) {
                    System.Windows.Controls.PrintDialog printDlg = new System.Windows.Controls.PrintDialog();
                    objFD.Name = "Backupsets";
                    objFD.FontFamily = new System.Windows.Media.FontFamily("Courier New");
                    objFD.FontSize = 10;
                    // NaN lets the page size float between the minimum and maximum below. In WPF
                    // units of 1/96 inch, 816 x 1056 is 8.5 x 11 inches, 720 x 960 is 7.5 x 10
                    // inches, and the 96 padding is a one-inch margin on every side.
                    objFD.PageHeight = System.Double.NaN;
                    objFD.PageWidth = System.Double.NaN;
                    objFD.MaxPageHeight = 1056;
                    objFD.MaxPageWidth = 816;
                    objFD.MinPageHeight = 960;
                    objFD.MinPageWidth = 720;
                    objFD.PagePadding = new System.Windows.Thickness(96);
                    objFD.ColumnGap = 0;
                    // Setting the column width to the printable width, with no gap, keeps the text
                    // in a single column, so the padded rows built by createPrintableDoc stay
                    // aligned in the Courier New font.
                    objFD.ColumnWidth = printDlg.PrintableAreaWidth;

                    // PrintDocument needs the paginator that FlowDocument exposes through
                    // IDocumentPaginatorSource.
                    System.Windows.Documents.IDocumentPaginatorSource idpSource = objFD;
                    if (printDlg.ShowDialog() == true)
                        printDlg.PrintDocument(idpSource.DocumentPaginator, "Hello WPF Printing");
                }
            }
            catch (System.Exception ex) {
                // An exception whose message starts with "Printing was canceled" is ignored; every
                // other failure while building or printing is reported.
                if (!ex.Message.StartsWith("Printing was canceled", System.StringComparison.Ordinal)) {
                    strErr = "Unexpected Error";
                    strUsrMsg = "An unexpected error occurred in event mnuFile_Print_Backupsets_Click().\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                    System.Windows.MessageBox.Show(strUsrMsg, strErr, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
        }
        // File|Exit Menu Item
        private void mnuFile_Exit_Click(System.Object sender, System.Windows.RoutedEventArgs e) {
            // The connection is closed first and the static objects shared with the grid are then
            // disposed, before the window closes.
            sqlPubCon.Close();
            datTbl.Dispose();
            sqlPubAdp.Dispose();
            sqlPubCmd.Dispose();
            sqlPubCon.Dispose();
            this.Close();
        }
        // Edit|Backupsets Menu Item
        private void mnuEdit_Backupsets_MouseEnter(System.Object sender, System.Windows.Input.MouseEventArgs e) {
            // Keeps the menu item's check mark in step with the radio buttons: it is checked
            // exactly when the archived view is shown.
            this.mnuEdit_Backupsets_SelectAll_Archive.IsChecked = this.rdbActive.IsChecked == false;
        }
        // Edit|Backupsets|[Find...] Menu Item
        private void mnuEdit_Backupsets_Find_Click(object sender, System.Windows.RoutedEventArgs e) {
            // The find window is modeless and topmost, so it stays above this window while the
            // user keeps working with the grid.
            FindWhat objFindWhat = new FindWhat {
                Topmost = true
            };
            objFindWhat.Show();
        }
        // Edit|Backupsets|Select All ([Archive] / [Activate]) Menu Item
        private void mnuEdit_Backupsets_SelectAll_Archive_Click(object sender, System.Windows.RoutedEventArgs e) {
            int intArchiveAll = -1;
            System.Windows.MessageBoxResult result = System.Windows.MessageBoxResult.None;
            string strHeader = "Select All";
            string strMessage = "There are no backup sets to select.";

            // Selecting every row first shows the user which rows the confirmation below refers
            // to; the No answer clears the selection again.
            this.dgBackupsets.SelectAll();
            if (this.rdbActive.IsChecked == true) {
                // In the Active view the action archives (value 1); in the Archived view it
                // activates (value 0).
                intArchiveAll = 1;
                strHeader = "Archive All";
                strMessage = "This will archive all rows in the grid.";
            }
            else {
                intArchiveAll = 0;
                strHeader = "Activate All";
                strMessage = "This will activate all rows in the grid.";
            }
            strMessage += "\n\nDo you want to continue?";
            result = System.Windows.MessageBox.Show(strMessage, strHeader, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No);
            if (result == System.Windows.MessageBoxResult.Yes) {
                // archiveAll updates every row of the table. Archiving from the Active view
                // therefore leaves the Archive = 0 query empty, and toggleMenuOps then disables
                // Print and both Select All items.
                this.archiveAll(intArchiveAll);
                this.dgBackupsets.ItemsSource = null;
                datTbl.Clear();
                this.populateGrid();
                this.toggleMenuOps();
            }
            else {
                this.dgBackupsets.SelectedIndex = -1;
            }
        }
        // Edit|Backupsets|Select All [Delete] Menu Item
        private void mnuEdit_Backupsets_SelectAll_Del_Click(object sender, System.Windows.RoutedEventArgs e) {
            // delRows asks for confirmation itself. Answering No keeps all rows selected, and only
            // Cancel clears the selection.
            this.dgBackupsets.SelectAll();
            this.delRows();
            this.toggleMenuOps();
        }
        // Edit|Add (Backupset Definition) Menu Item
        private void mnuEdit_Users_Add_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Same action as the [Add] button. The typed or selected combo text is passed on, and
            // isAddAllowed has already required a selection in both combos.
            this.insertNewClient(this.cmbADusers.Text, this.cmbBUsets.Text);
        }
        // Edit|Reset (clear AD Users and Backup Set combo boxes
        private void mnuEdit_Users_Reset_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.cmbADusers.SelectedIndex = -1;
            this.cmbBUsets.SelectedIndex = -1;
        }
        // View|Properties Menu Item
        private void mnuView_Props_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Opened modally, so this handler returns only after the dialog closes.
            LanvoBex.DefaultDirs dlgForm = new LanvoBex.DefaultDirs();
            dlgForm.ShowDialog();
        }
        // Tools|Database|SeldaTec|Change Manager Password Menu Item
        private void mnuTools_DB_SeldaTec_ChgPwd_Click(object sender, System.Windows.RoutedEventArgs e) {
            ChangePwd objChgPwd = new ChangePwd();
            objChgPwd.ShowDialog();
        }
        // Tools|Database|Purge Menu Item
        private void mnuTools_DB_Purge_Click(object sender, System.Windows.RoutedEventArgs e) {
            LanvoBex.PurgeData objPurgeData = new LanvoBex.PurgeData();
            objPurgeData.ShowDialog();
        }
        private void mnuTools_DB_Conn_Change_Click(System.Object sender, System.Windows.RoutedEventArgs e) {
            // A changed connection does not affect the already open sqlPubCon until refreshGrid
            // closes and reopens it with the current strPubConn.
            LanvoBex.DBconnEditor objConn = new LanvoBex.DBconnEditor();
            objConn.ShowDialog();
        }
        // Tools|Developer|Encrypt Connection Menu Item
        private void mnuTools_Dev_EncryptConn_Click(System.Object sender, System.Windows.RoutedEventArgs e) {
            string strCaption = "";
            string strMessage = "";
            string strFile = LanvoBex.Library.clsAppSettings.appPath() + "\\SeldaTecconfig.xml";
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();

            try {
                // The state is toggled: a configuration reported as "E" is decrypted, and anything
                // else is encrypted. The menu check is set only after accessXML returns, so a
                // thrown exception skips that assignment.
                if (LanvoBex.Library.clsCryptos.xmlStatus() == "E") {
                    xmlDoc = LanvoBex.Library.clsCryptos.accessXML("Decrypt", strFile, true);
                    strCaption = "Decryption";
                    strMessage = "WARNING:\nThe database connection information is now stored in a\n*clear text* format.";
                    this.mnuTools_Dev_EncryptConn.IsChecked = false;

                    System.Windows.MessageBox.Show(strMessage, strCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                }
                else {
                    xmlDoc = LanvoBex.Library.clsCryptos.accessXML("Encrypt", strFile, true);
                    strCaption = "Encryption";
                    strMessage = "The database connection information has been\nSuccessfully Encrypted.";
                    this.mnuTools_Dev_EncryptConn.IsChecked = true;
                    System.Windows.MessageBox.Show(strMessage, strCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }
            }
            catch (System.UnauthorizedAccessException ex) {
                strCaption = "Unauthorized Access";
                strMessage = "You are not authorized to access the application's configuration file. " + ex.Message;
                System.Windows.MessageBox.Show(strMessage, strCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            }
            catch (System.Exception ex) {
                strCaption = "Unexpected Error";
                strMessage = "The following unexpected error occurred after clicking menu:\nTools > Database Connection > Encrypt\n\n" + ex.Message;
                System.Windows.MessageBox.Show(strMessage, strCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        // Tools|Application Settings Menu Item
        private void mnuTools_AppSettings_Click(System.Object sender, System.Windows.RoutedEventArgs e) {
            string strCaption = "";
            string strMessage = "";

            try {
                LanvoBex.DBsettings objChange = new LanvoBex.DBsettings();
                objChange.ShowDialog();
            }
            catch (System.ArithmeticException) {
                // usr clicked [Cancel] button - ignore error
            }
            catch (System.Exception ex) {
                strCaption = "Unexpected Error";
                strMessage = "An unexpected error occurred in mnuTools_AppSettings_Click() of Backupsets.xaml.cs\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                System.Windows.MessageBox.Show(strMessage, strCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        // Tools|Developer|Test Menu Item
        private void mnuTools_Dev_Test_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Opens the same reports dialog as Tools|Publish Reports|SSRS.
            LanvoBex.DBreports objRpts = new LanvoBex.DBreports();
            objRpts.ShowDialog();
        }
        // Tools|Publish Reports|SSRS Menu Item
        private void mnuTools_PubRpts_SSRS_Click(object sender, System.Windows.RoutedEventArgs e) {
            LanvoBex.DBreports objRpts = new LanvoBex.DBreports();
            objRpts.ShowDialog();
        }
        // Tools|Schedule Task|Modify Task Menu Item
        private void mnuTools_SchedTask_Modify_Click(System.Object sender, System.Windows.RoutedEventArgs e) {
        }

        // Tools|Schedule Task|Task History Menu Item
        private void mnuTools_SchedTask_History_Click(System.Object sender, System.Windows.RoutedEventArgs e) {
        }

        // Help|Contents Menu Item
        private void mnuHelp_Contents_Click(System.Object sender, System.Windows.RoutedEventArgs e) {
            LanvoBex.Navigation objHelp = new LanvoBex.Navigation();
            objHelp.Show();
        }
        // Help|About... Menu Item
        private void mnuHelp_About_Click(System.Object sender, System.Windows.RoutedEventArgs e) {
            // The window is passed to the about box as its owner.
            LanvoBex.Help.AboutBox objAbout = new LanvoBex.Help.AboutBox(this);
            objAbout.ShowDialog();
        }
        // dgBackupsets grid *before cell data is changed*
        private void dgBackupsets_CellEditEnding(object sender, System.Windows.Controls.DataGridCellEditEndingEventArgs e) {
            // The headers compared here are the column aliases from populateGrid's SELECT ("User
            // Account", "Backup Set"); renaming those aliases would stop this validation.
            string strHeader = e.Column.Header.ToString();
            if (strHeader == "User Account") {
                // Each edit end clears the flag for its own column first, so a later valid edit
                // lifts an earlier cancel on that column.
                blnCancelAcct = false;
            }
            if (strHeader == "Backup Set") {
                blnCancelBackupset = false;
            }
            // Only text-box editors are checked, and only the empty string counts as blank; a
            // value made only of spaces passes.
            if (e.EditingElement is System.Windows.Controls.TextBox) {
                System.Windows.Controls.TextBox objTextBox = (System.Windows.Controls.TextBox)e.EditingElement;
                string strNewValue = objTextBox.Text;

                if (strNewValue == "") {
                    System.Windows.MessageBox.Show("Cannot leave blank.", "Invalid Value", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    if (strHeader == "User Account")
                        blnCancelAcct = true;
                    if (strHeader == "Backup Set")
                        blnCancelBackupset = true;
                    // Cancelling keeps the cell in edit mode with the rejected text, so the user
                    // has to enter a value or undo the edit.
                    e.Cancel = true;
                }
            }
        }
        // dgBackupsets grid *the entire row being edited*
        private void dgBackupsets_RowEditEnding(object sender, System.Windows.Controls.DataGridRowEditEndingEventArgs e) {
            // When either cell flag is set, the row commit is refused and blnRowEdited stays
            // false, so datTbl_RowChanged does not write that row.
            if (blnCancelAcct || blnCancelBackupset)
                e.Cancel = true;
            else
                blnRowEdited = true;
        }
        // datTbl.RowChanged prompts the DataAdapter to update the database
        private void datTbl_RowChanged(object sender, System.EventArgs e) {
            try {
                // RowChanged events raised while the flag is false are not written back to the
                // database.
                if (blnRowEdited) {
                    // The grid was never put in BeginInit, so only the table's EndInit is called here.
                    datTbl.EndInit();
                    // Update sends the changed rows through the UpdateCommand that the command
                    // builder created in populateGrid, using the column values the grid wrote into
                    // the DataRowView.
                    sqlPubAdp.Update(datTbl);
                    blnRowEdited = false;
                }
            }
            catch (System.InvalidOperationException) {
            }
        }
        // rdbActive "Checked" event
        private void rdbActive_Checked(System.Object sender, System.Windows.RoutedEventArgs e) {
            string strHeader = "Unexpected Error";
            string strMessage = "An unexpected error occurred in event rdbActive_Checked().\n\n";

            try {
                // Clearing the check mark keeps Edit|Select All in its Archive meaning for the
                // Active view.
                this.mnuEdit_Backupsets_SelectAll_Archive.IsChecked = false;
                // The grid is unbound before the table is cleared, and Fill then runs against the
                // new WHERE filter chosen from the radio button.
                this.dgBackupsets.ItemsSource = null;
                datTbl.Clear();
                this.populateGrid();
                this.toggleMenuOps();
            }
            catch (System.NullReferenceException ex) {
                // A NullReferenceException carrying the runtime's standard message is ignored
                // without a dialog; only one with any other message is shown.
                if (ex.Message != "Object reference not set to an instance of an object.") {
                    strHeader = "Null Reference";
                    strMessage = "The following unexpected Null reference occurred in\nprivate void rdbActive_Checked():\n\n" + ex.Message;
                    System.Windows.MessageBox.Show(strMessage, strHeader, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
            catch (System.Exception ex) {
                strMessage = "TYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                System.Windows.MessageBox.Show(strMessage, strHeader, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        // rdbArchived "Checked" event
        private void rdbArchived_Checked(System.Object sender, System.Windows.RoutedEventArgs e) {
            string strHeader = "";
            string strMessage = "";

            try {
                // Setting the check mark switches Edit|Select All to its Activate meaning for the
                // Archived view.
                this.mnuEdit_Backupsets_SelectAll_Archive.IsChecked = true;
                this.dgBackupsets.ItemsSource = null;
                datTbl.Clear();
                this.populateGrid();
                this.toggleMenuOps();
            }
            catch (System.NullReferenceException ex) {
                if (ex.Message != "Object reference not set to an instance of an object.") {
                    strHeader = "Null Reference";
                    strMessage = "The following unexpected Null reference occurred in\nprivate void rdbArchived_Checked():\n\n" + ex.Message;
                    System.Windows.MessageBox.Show(strMessage, strHeader, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
            catch (System.Exception ex) {
                strHeader = "Unexpected Error";
                strMessage = "An unexpected error occurred in\nprivate void rdbArchived_Checked().\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                System.Windows.MessageBox.Show(strMessage, strHeader, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        // Deletes all selected rows in the grid 
        private void hplRedX_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Deletes only the rows the user has already selected; with no selection delRows does
            // nothing, and the menu states are then recomputed.
            this.delRows();
            this.toggleMenuOps();
        }
        // Re-Populates all rows in the grid 
        private void hplRefresh_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.refreshGrid();
        }
        // Enables [Add] button if both combo boxes have a selection
        private void cmbADusers_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            bool blnAddAllowed = false;

            // Both combos need a selected index, so text typed into a combo that matches no list
            // item does not enable [Add].
            blnAddAllowed = this.isAddAllowed();
            this.mnuEdit_Users_Add.IsEnabled = blnAddAllowed;
            this.btnAdd.IsEnabled = blnAddAllowed;
        }
        // Re-populate the ADusers combo box
        private void hplRefreshUA_Click(object sender, System.Windows.RoutedEventArgs e) {
            // The wait cursor covers only the reload. IsDropDownOpen is set after the using block,
            // so the list opens once the reload has finished or failed.
            using (new LanvoBex.Library.clsIO.waitCursor()) {
                try {
                    // ItemsSource has to be null before Items.Clear. Items.Clear throws while an
                    // ItemsSource is bound, and the AD path binds one.
                    this.cmbADusers.ItemsSource = null;
                    this.cmbADusers.Items.Clear();
                    if (this.usersResource(strIPAddress) == "Local") {
                        this.getLocalUsers(strIPAddress);
                    }
                    else if (this.usersResource(strIPAddress) == "AD") {
                        this.getDomainGrp(strIPAddress);
                        this.cmbADusers.ItemsSource = this.getUsersList(txtDomain.Text, txtGroup.Text);
                    }
                }
                catch (System.Exception ex) {
                    // e.g. the local group is missing or the database cannot be reached
                    System.Windows.MessageBox.Show("An unexpected error occurred in event hplRefreshUA_Click().\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message, "Unexpected Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
            this.cmbADusers.IsDropDownOpen = true;
        }
        // Enables [Add] button if both combo boxes have a selection
        private void txtSetName_TextChanged(System.Object sender, System.Windows.Controls.TextChangedEventArgs e) {
            bool blnAddAllowed = false;

            // Uses the same check as the combo handlers; the text of this box does not affect the
            // result.
            blnAddAllowed = this.isAddAllowed();
            this.mnuEdit_Users_Add.IsEnabled = blnAddAllowed;
            this.btnAdd.IsEnabled = blnAddAllowed;
        }
        // Enables [Add] button if both combo boxes have a selection
        private void cmbBUsets_SelectionChanged(System.Object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            bool blnAddAllowed = false;

            blnAddAllowed = this.isAddAllowed();
            this.mnuEdit_Users_Add.IsEnabled = blnAddAllowed;
            this.btnAdd.IsEnabled = blnAddAllowed;
        }
        //  Re-populate the BUsets combo box
        private void hplRefreshBU_Click(System.Object sender, System.Windows.RoutedEventArgs e) {
            using (new LanvoBex.Library.clsIO.waitCursor()) {
                // Without this clear, getBackupSets would add every name to the list a second
                // time.
                cmbBUsets.Items.Clear();
                this.getBackupSets();
            }
            this.cmbBUsets.IsDropDownOpen = true;
        }
        // Insert a new row into the database, re-populate grid, and re-complete [Add] fields
        private void btnAdd_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.insertNewClient(this.cmbADusers.Text, cmbBUsets.Text);
        }
        // Clear both combo box selections
        private void btnReset_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.cmbADusers.SelectedIndex = -1;
            this.cmbBUsets.SelectedIndex = -1;
        }
        // Allows all hyperlink textblocks to load an URL in the user's default browser
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e) {
            // The URI is handed to Process.Start, and Handled stops the hyperlink from also
            // navigating inside this window.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
        private void btnClose_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Same shutdown sequence as File|Exit.
            sqlPubCon.Close();
            datTbl.Dispose();
            sqlPubAdp.Dispose();
            sqlPubCmd.Dispose();
            sqlPubCon.Dispose();
            this.Close();
        }
        // Read from SQL Server the backupset names in tblBackupSet and populate the BUsets combo box
        private void getBackupSets() {
            // Uses a private connection, so this query does not depend on the state of the shared
            // sqlPubCon.
            System.Data.SqlClient.SqlConnection sqlCon = new System.Data.SqlClient.SqlConnection();
            System.Data.SqlClient.SqlCommand sqlCmd = new System.Data.SqlClient.SqlCommand();
            System.Data.SqlClient.SqlDataReader objDR = null;
            string strHeader = "";
            string strMessage = "";

            try {
                sqlCon.ConnectionString = LanvoBex.Library.clsConnSettings.strPubConn;
                sqlCon.Open();
                // DISTINCT gives each backup-set name once, even when many users share it, and the
                // LIKE '' test leaves out rows whose name is an empty string.
                sqlCmd.CommandText = "SELECT DISTINCT BackupSet FROM tblBackupSets WHERE BackupSet NOT LIKE '' ORDER BY BackupSet ASC";
                sqlCmd.Connection = sqlCon;
                objDR = sqlCmd.ExecuteReader();
                // The first row is read before the HasRows check, so the do/while adds that row
                // before reading the next one. With no rows the combo stays empty.
                objDR.Read();
                if (objDR.HasRows) {
                    do {
                        this.cmbBUsets.Items.Add(objDR.GetSqlString(0).Value);
                    } while (objDR.Read());
                }
                objDR.Close();
                sqlCon.Close();
                objDR.Dispose();
                sqlCmd.Dispose();
                sqlCon.Dispose();
            }
            catch (System.Exception ex) {
                strHeader = "Unexpected Error";
                strMessage = "An unexpected error occurred in the getBackupSets() method.\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                System.Windows.MessageBox.Show(strMessage, strHeader, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        private bool encryptionStatus() {
            bool blnRtnStatus = false;
            string strCaption = "";
            string strMessage = "";
            // xmlStatus runs outside the try, so an exception from it propagates to Window_Loaded
            // instead of showing this method's dialog.
            string strStatus = LanvoBex.Library.clsCryptos.xmlStatus();

            // If current configuration value is "E", then return TRUE
            try {
                // True only for the value "E"; any other value, including an empty one, leaves the
                // menu unchecked.
                if (strStatus == "E")
                    blnRtnStatus = true;
            }
            catch (System.Exception ex) {
                strCaption = "Unexpected Error";
                strMessage = "The following unexpected error occurred while loading menu:\nTools > Database Connection > Encrypt\n\n" + ex.Message;
                System.Windows.MessageBox.Show(strMessage, strCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
            return blnRtnStatus;
        }
        // Fills in the grid with settings from tblClientCreds
        private void populateGrid() {
            string strHeader = "";
            string strMessage = "";
            // The column aliases become the DataTable column names that the grid headers,
            // CellEditEnding, delRows and selectRow all rely on.
            string strDispType = "SELECT UName AS [User Account], Backupset AS [Backup Set], Archive FROM tblClientCreds ";

            try {
                // For example, with Active checked the query becomes "... FROM tblClientCreds
                // WHERE Archive = 0 ORDER BY UName ASC, Backupset ASC".
                if (this.rdbActive.IsChecked == true)
                    strDispType += "WHERE Archive = 0 ";
                else
                    strDispType += "WHERE Archive = 1 ";

                strDispType += "ORDER BY UName ASC, Backupset ASC";
                sqlPubCmd.CommandText = strDispType;
                sqlPubCmd.Connection = sqlPubCon;
                sqlPubAdp.SelectCommand = sqlPubCmd;
                // A new command builder is created on each call and derives the UPDATE statement
                // from the current select text, so the UpdateCommand always matches the filter in
                // force.
                System.Data.SqlClient.SqlCommandBuilder bCmd = new System.Data.SqlClient.SqlCommandBuilder(sqlPubAdp);
                sqlPubAdp.UpdateCommand = bCmd.GetUpdateCommand();
                // Fill adds rows to datTbl, so callers clear the table first; otherwise the rows
                // would appear twice.
                sqlPubAdp.Fill(datTbl);
                this.dgBackupsets.ItemsSource = datTbl.DefaultView;
            }
            catch (System.InvalidOperationException ex) {
                // An error about an uninitialised connection string is ignored without a dialog;
                // any other invalid operation is shown.
                if (ex.Message != "The ConnectionString property has not been initialized.") {
                    strHeader = "Invalid Operation";
                    strMessage = "The following invalid operation occurred in private void populateGrid():\n\n" + ex.Message;
                    System.Windows.MessageBox.Show(strMessage, strHeader, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
            catch (System.Exception ex) {
                strHeader = "Unexpected Error";
                strMessage = "The following unexpected error occurred in private void populateGrid():\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                System.Windows.MessageBox.Show(strMessage, strHeader, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        // Clears the current grid, determines backup type, populates grid
        public void refreshGrid() {
            datTbl.Clear();
            // The shared connection is closed and reopened with the current strPubConn, so a
            // connection changed in Tools|Database|Connection is used from here on.
            sqlPubCon.Close();
            sqlPubCon.ConnectionString = LanvoBex.Library.clsConnSettings.strPubConn;
            sqlPubCon.Open();
            // ItemsSource must be null before Items.Clear is called, or the grid throws.
            this.dgBackupsets.ItemsSource = null;
            this.dgBackupsets.Items.Clear();
            this.populateGrid();
            this.toggleMenuOps();
        }

        // Return "Local" or "AD" upon check of tblMGRsettings record for UserResource value
        private string usersResource(string strIP) {
            System.Data.SqlClient.SqlConnection sqlCon = new System.Data.SqlClient.SqlConnection();
            System.Data.SqlClient.SqlCommand sqlCmd = new System.Data.SqlClient.SqlCommand();
            System.Data.SqlClient.SqlDataReader objDR = null;
            string strValue = "";

            // Get UserResource value from SQL Server
            sqlCon.ConnectionString = LanvoBex.Library.clsConnSettings.strPubConn;
            sqlCon.Open();
            sqlCmd.CommandText = "SELECT UserResource FROM tblMGRsettings WHERE ConsoleIP LIKE @ConsoleIP";
            // A null IP is sent as an empty string. The reader reads only the first matching row,
            // and no match returns "".
            sqlCmd.Parameters.AddWithValue("@ConsoleIP", strIP ?? "");
            sqlCmd.Connection = sqlCon;
            objDR = sqlCmd.ExecuteReader();
            objDR.Read();
            if (objDR.HasRows)
                strValue = objDR.GetSqlString(0).Value;
            objDR.Close();
            sqlCon.Close();
            objDR.Dispose();
            sqlCmd.Dispose();
            sqlCon.Dispose();

            return strValue;
        }

        // Retrieves local group from SQL Server, enumerates local accounts for it,
        // and transfers content to ADusername combo box
        private void getLocalUsers(string strIP) {
            System.Data.SqlClient.SqlConnection sqlCon = new System.Data.SqlClient.SqlConnection();
            System.Data.SqlClient.SqlCommand sqlCmd = new System.Data.SqlClient.SqlCommand();
            System.Data.SqlClient.SqlDataReader objDR = null;
            string strLocalGrp = "";

            // Get LocalGroup name from SQL Server
            sqlCon.ConnectionString = LanvoBex.Library.clsConnSettings.strPubConn;
            sqlCon.Open();
            sqlCmd.CommandText = "SELECT LocalGroup FROM tblMGRsettings WHERE ConsoleIP LIKE @ConsoleIP";
            sqlCmd.Parameters.AddWithValue("@ConsoleIP", strIP ?? "");
            sqlCmd.Connection = sqlCon;
            objDR = sqlCmd.ExecuteReader();
            objDR.Read();
            if (objDR.HasRows)
                strLocalGrp = objDR.GetSqlString(0).Value;

            // Get local group members
            System.DirectoryServices.DirectoryEntry localMachine = new System.DirectoryServices.DirectoryEntry(@"WinNT://" + System.Environment.MachineName);
            // Looks up the group by name on the WinNT provider for this machine. An empty or
            // unknown group name makes the lookup throw, and the exception reaches the caller's
            // catch.
            System.DirectoryServices.DirectoryEntry group = localMachine.Children.Find(strLocalGrp, "Group");
            // The native Members call returns an enumerable of COM objects. Each one is wrapped in
            // a DirectoryEntry so that its Name can be read.
            object members = group.Invoke("Members", null);
            foreach (object groupMember in (System.Collections.IEnumerable)members) {
                System.DirectoryServices.DirectoryEntry memberEntry = new System.DirectoryServices.DirectoryEntry(groupMember);
                this.cmbADusers.Items.Add(memberEntry.Name);
            }
            // The reader and connection stay open during the member enumeration and are closed
            // only afterwards.
            objDR.Close();
            sqlCon.Close();
            objDR.Dispose();
            sqlCmd.Dispose();
            sqlCon.Dispose();
        }

        // Retrieves domain name and AD group from SQL Server
        private void getDomainGrp(string strIP) {
            System.Data.SqlClient.SqlConnection sqlCon = new System.Data.SqlClient.SqlConnection();
            System.Data.SqlClient.SqlCommand sqlCmd = new System.Data.SqlClient.SqlCommand();
            System.Data.SqlClient.SqlDataReader objDR = null;

            // Get domain and ad group names from SQL Server
            sqlCon.ConnectionString = LanvoBex.Library.clsConnSettings.strPubConn;
            sqlCon.Open();
            sqlCmd.CommandText = "SELECT DomainName, ADgroup FROM tblMGRsettings WHERE ConsoleIP LIKE @ConsoleIP";
            sqlCmd.Parameters.AddWithValue("@ConsoleIP", strIP ?? "");
            sqlCmd.Connection = sqlCon;
            objDR = sqlCmd.ExecuteReader();
            objDR.Read();
            // With no settings row for this IP, both text boxes keep their previous text, and
            // getUsersList then queries with it.
            if (objDR.HasRows) {
                this.txtDomain.Text = objDR.GetSqlString(0).Value;
                this.txtGroup.Text = objDR.GetSqlString(1).Value;
            }
            objDR.Close();
            sqlCon.Close();
            objDR.Dispose();
            sqlCmd.Dispose();
            sqlCon.Dispose();
        }

        // Returns arraylist containing all user names in specified Domain and AD Group
        private System.Collections.ArrayList getUsersList(string strDomain, string strGroup) {
            System.Collections.ArrayList objList = new System.Collections.ArrayList();
            string strHeader = "";
            string strMessage = "";

            try {
                using (System.DirectoryServices.AccountManagement.PrincipalContext pcDomain = new System.DirectoryServices.AccountManagement.PrincipalContext(System.DirectoryServices.AccountManagement.ContextType.Domain, strDomain)) {
                    using (System.DirectoryServices.AccountManagement.GroupPrincipal grpPrinc = System.DirectoryServices.AccountManagement.GroupPrincipal.FindByIdentity(pcDomain, System.DirectoryServices.AccountManagement.IdentityType.Name, strGroup)) {
                        // GetMembers(true) is recursive, so users inside nested groups are listed
                        // directly, as users and not as groups.
                        var groupMembers = grpPrinc.GetMembers(true);
                        foreach (System.DirectoryServices.AccountManagement.Principal grpMember in groupMembers) {
                            objList.Add(grpMember.SamAccountName);
                        }
                        // Sorting happens after the loop, so a failure during enumeration returns
                        // the members collected so far, unsorted; a failure before the loop
                        // returns an empty list.
                        objList.Sort();
                    }
                }
            }
            catch (System.DirectoryServices.AccountManagement.PrincipalOperationException ex) {
                // The message text decides between the nested-group hint and the generic operation
                // error.
                if(ex.Message.IndexOf("The group's SID could not be resolved") > -1) {
                    strHeader = "Enumerating Group";
                    strMessage = "The 'User Account' dropdown list is unable to itemize users in the chosen Active Directory (AD) group. The AD group is specified by going to the 'Tools' menu and clicking 'Application Settings'. The group is selected under 'Backup Set Users'.\n\nReasons why this problem can occur:\n\t* The AD group contains one or more additional groups. The 'User Account' dropdown list will not display other groups, but supports only user accounts.\n\t* Use 'Active Directory Users and Computers' to inspect the group. If the group contains a member like S-1-5-###-######, remove the member from the group.";
                    System.Windows.MessageBox.Show(strMessage, strHeader, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }
                else {
                    strHeader = "Operation Error";
                    strMessage = "A principal operation failed while executing getUsersList() within the Backupsets window.\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                    System.Windows.MessageBox.Show(strMessage, strHeader, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
            catch (System.DirectoryServices.AccountManagement.PrincipalServerDownException ex) {
                if (ex.Message.IndexOf("The server could not be contacted") > -1) {
                    strHeader = "Active Directory";
                    strMessage = "Cannot populate the 'User Account' dropdown list.\n\nFrom the 'Tools' menu, click on 'Application Settings', and under 'Backup Set Users', verify the 'Domain', the 'AD Server', and the 'AD Group' settings.";
                    System.Windows.MessageBox.Show(strMessage, strHeader, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                }
                else {
                    strHeader = "Server Error";
                    strMessage = "A server error occurred while executing getUsersList() within the Backupsets window.\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                    System.Windows.MessageBox.Show(strMessage, strHeader, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
            catch (System.Exception ex) {
                strHeader = "Unexpected Error";
                strMessage = "An unexpected error occurred in the getUsersList() method.\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                System.Windows.MessageBox.Show(strMessage, strHeader, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
            return (objList);
        }
        // Sets the Archive flag of every row in tblClientCreds
        private void archiveAll(int intArchiveAll) {
            System.Data.SqlClient.SqlConnection sqlCon = new System.Data.SqlClient.SqlConnection();
            System.Data.SqlClient.SqlCommand sqlCmd = new System.Data.SqlClient.SqlCommand();

            sqlCon.ConnectionString = LanvoBex.Library.clsConnSettings.strPubConn;
            sqlCon.Open();
            // The int is written straight into the SQL text. For example, 1 gives "UPDATE
            // tblClientCreds SET Archive = 1", which has no WHERE clause and so covers archived
            // and active rows alike.
            sqlCmd.CommandText = "UPDATE tblClientCreds SET Archive = " + intArchiveAll;
            sqlCmd.Connection = sqlCon;
            sqlCmd.ExecuteNonQuery();
            sqlCon.Close();
            sqlCon.Dispose();
            sqlCmd.Dispose();
        }
        // Delete one or multiple selected row(s)
        private void delRows() {
            int intRows = this.dgBackupsets.SelectedItems.Count;
            System.Windows.MessageBoxResult result = System.Windows.MessageBoxResult.None;
            string strBackupSet = "";
            string strHeader = "Delete Rows";
            string strQuestion = "This will delete each selected rows.\n\nAre you sure you want to continue?";
            string strUsrAccount = "";

            if (intRows > 0) {
                // No is the default button. No leaves the selection as it is, while Cancel clears
                // it.
                result = System.Windows.MessageBox.Show(strQuestion, strHeader, System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No);
                if (result == System.Windows.MessageBoxResult.Yes) {
                    // Each selected row is deleted with its own connection and command through
                    // delBackupset, and a failure on one row shows a dialog and moves on to the
                    // next.
                    foreach (System.Data.DataRowView item in this.dgBackupsets.SelectedItems) {
                        strUsrAccount = item.Row.Field<string>("User Account");
                        strBackupSet = item.Row.Field<string>("Backup Set");
                        this.delBackupset(strUsrAccount, strBackupSet);
                    }

                    // The reload happens only after every delete. delRows does not update the menu
                    // states, so its callers call toggleMenuOps.
                    this.dgBackupsets.ItemsSource = null;
                    datTbl.Clear();
                    this.populateGrid();
                }
                else if (result == System.Windows.MessageBoxResult.Cancel) {
                    this.dgBackupsets.SelectedIndex = -1;
                }
            }
        }
        // Delete desired backup set
        private void delBackupset(string strUserAccount, string strBackupsetName) {
            System.Data.SqlClient.SqlConnection sqlCon = new System.Data.SqlClient.SqlConnection();
            System.Data.SqlClient.SqlCommand sqlCmd = new System.Data.SqlClient.SqlCommand();
            string strErr = "";
            string strUsrMsg = "";

            try {
                sqlCon.ConnectionString = LanvoBex.Library.clsConnSettings.strPubConn;
                sqlCon.Open();
                // Exact matches, so a name that holds % or _ deletes its own row only.
                sqlCmd.CommandText = "DELETE FROM tblClientCreds WHERE UName = @UName AND Backupset = @Backupset";
                // A null argument is sent as an empty string, which matches only rows whose value
                // is empty.
                sqlCmd.Parameters.AddWithValue("@UName", strUserAccount ?? "");
                sqlCmd.Parameters.AddWithValue("@Backupset", strBackupsetName ?? "");
                sqlCmd.Connection = sqlCon;
                sqlCmd.ExecuteNonQuery();
                sqlCon.Close();
                sqlCmd.Dispose();
                sqlCon.Dispose();
            }
            catch (System.Exception ex) {
                strErr = "Unexpected Error";
                strUsrMsg = "An unexpected error occurred in method delBackupset().\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                System.Windows.MessageBox.Show(strUsrMsg, strErr, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        // Enable [Add] if combo box's have selection
        private bool isAddAllowed() {
            bool blnAddAllowed = false;

            // SelectedIndex is -1 when nothing is selected, for example after the Reset button.
            if (this.cmbADusers.SelectedIndex > -1 && this.cmbBUsets.SelectedIndex > -1) {
                blnAddAllowed = true;
            }
            return blnAddAllowed;
        }
        // Selects the row that contains this exact user account and backup set
        public void selectRow(string strUserAcct, string strSetName) {
            string strUname = "";
            string strHeader = "Unexpected Error";
            string strErr = "An unexpected error occurred in method selectRow().\n\n";
            string strBackupset = "";

            try {
                // Each row is selected in turn, so when there is no match the loop ends with the
                // last row still selected.
                for (int i = 0; i < this.dgBackupsets.Items.Count; i++) {
                    this.dgBackupsets.SelectedItem = this.dgBackupsets.Items[i];

                    // Select the row containing the golden words and move focus off of it
                    this.dgBackupsets.ScrollIntoView(this.dgBackupsets.Items[i]);
                    System.Windows.Controls.DataGridRow row = (System.Windows.Controls.DataGridRow)this.dgBackupsets.ItemContainerGenerator.ContainerFromIndex(i);

                    /* Set the index to the selected row and strings of user account and backup set definition */
                    strUname = ((System.Data.DataRowView)this.dgBackupsets.SelectedItem).Row["User Account"].ToString();
                    strBackupset = ((System.Data.DataRowView)this.dgBackupsets.SelectedItem).Row["Backup Set"].ToString();

                    if (strUname != null && strBackupset != null) {
                        // The match is exact and case-sensitive on both columns. Only a row equal
                        // in both values stops the loop.
                        if (strUname.Equals(strUserAcct) && strBackupset.Equals(strSetName)) {
                            row.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                            break;
                        }
                    }
                }
            }
            catch (System.NullReferenceException) {
            }
            catch (System.Exception ex) {
                strErr += "TYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                System.Windows.MessageBox.Show(strErr, strHeader, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        // Insert values into database backup set
        private void insertNewClient(string strUserAccount, string strBackupSetName) {
            System.Data.SqlClient.SqlCommand cmdInsMachine = new System.Data.SqlClient.SqlCommand();
            string strErr = "";
            string strMessage = "";
            string strHeader = "";

            try {
                // Archive is always inserted as 0, so a new pair appears only in the Active view.
                // While the Archived view is shown, selectRow finds no matching row.
                cmdInsMachine.CommandText = "INSERT INTO tblClientCreds(UName, Backupset, Archive) VALUES(@UName, @Backupset, 0)";
                cmdInsMachine.Parameters.AddWithValue("@UName", strUserAccount ?? "");
                // Only the backup-set name is trimmed before the insert, while selectRow below is
                // given the untrimmed text.
                cmdInsMachine.Parameters.AddWithValue("@Backupset", strBackupSetName.Trim());
                // Runs on the shared sqlPubCon, which Window_Loaded or refreshGrid must already
                // have opened.
                cmdInsMachine.Connection = sqlPubCon;
                cmdInsMachine.ExecuteNonQuery();

                this.dgBackupsets.ItemsSource = null;
                datTbl.Clear();
                this.populateGrid();
                this.selectRow(strUserAccount, strBackupSetName);
                this.toggleMenuOps();
            }
            catch (System.Data.SqlClient.SqlException ex) {
                strErr = ex.Message;
                // A primary-key violation is reported as a duplicate user and backup-set pair; any
                // other SQL error shows its own message.
                if (strErr.StartsWith("Violation of PRIMARY KEY constraint", System.StringComparison.Ordinal)) {
                    strHeader = "Duplicate Entry";
                    strMessage = "Cannot add. The user account and backup set name already exist.";
                }
                else {
                    strHeader = "Database Error";
                    strMessage = "The following unexpected database error occurred after clicking the [Add] button.\n\n" + strErr;
                }
                System.Windows.MessageBox.Show(strMessage, strHeader, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
            catch (System.Exception ex) {
                strHeader = "Add Error";
                strMessage = "An unexpected error occurred in method insertNewClient().\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                System.Windows.MessageBox.Show(strMessage, strHeader, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
            finally {
                cmdInsMachine.Dispose();
            }
        }
        // Create a printable document that contains nothing more than what is in dgBackupsets grid
        private System.Windows.Documents.FlowDocument createPrintableDoc() {
            bool blnArchived = false;
            int intUAwidth = 0;
            int intBSNwidth = 0;
            System.Data.SqlClient.SqlDataReader objDR = null;
            string strArch = "";
            string strBSHeader = "Backup Set Name";
            string strBSlines = "=";
            string strBSname = "";
            string strErr = "";
            string strUAname = "";
            string strUAHeader = "User Account";
            string strUAlines = "=";
            string strMessage = "";
            System.Windows.Documents.FlowDocument fd = new System.Windows.Documents.FlowDocument();
            System.Windows.Documents.Section section = new System.Windows.Documents.Section();
            System.Windows.Documents.Paragraph paragraph = new System.Windows.Documents.Paragraph();

            try {
                // The widths come from the longest stored values in the whole table, plus 4
                // spaces. For example, a longest account of 10 characters gives 14, so "User
                // Account" (12 characters) gets two trailing spaces and the underline grows to 14
                // "=".
                sqlPubCmd.CommandText = "SELECT MAX(LEN(UName)), MAX(LEN(Backupset)) FROM tblClientCreds";
                // The reader uses the connection that populateGrid last assigned to the shared
                // command.
                objDR = sqlPubCmd.ExecuteReader();
                objDR.Read();
                if (objDR.HasRows) {
                    // On an empty table MAX returns NULL, and reading Value throws. The catch
                    // shows the error and an empty document is returned.
                    intUAwidth = objDR.GetSqlInt32(0).Value + 4;
                    intBSNwidth = objDR.GetSqlInt32(1).Value + 4;
                    // The first reader is closed before the second query, because the shared
                    // connection cannot run a second reader while one is open.
                    objDR.Close();

                    while (strUAHeader.Length < intUAwidth) {
                        strUAHeader += " ";
                    }
                    // Padding only lengthens strings. A header longer than the computed width,
                    // such as "Backup Set Name" (15 characters) when the width is 9, keeps its own
                    // length.
                    while (strBSHeader.Length < intBSNwidth) {
                        strBSHeader += " ";
                    }
                    while (strUAlines.Length < intUAwidth) {
                        strUAlines += "=";
                    }
                    while (strBSlines.Length < intBSNwidth) {
                        strBSlines += "=";
                    }
                    // The paragraph and its section are added once; each line below is a run in it.
                    paragraph.Inlines.Add(new System.Windows.Documents.Run(strUAHeader + " | " + strBSHeader + " | Archived\n"));
                    section.Blocks.Add(paragraph);
                    fd.Blocks.Add(section);

                    // The extra "=" on each side of "|" stands under the spaces around the " | "
                    // separators in the header, so the underline spans the same width as the
                    // header text.
                    paragraph.Inlines.Add(new System.Windows.Documents.Run(strUAlines + "=|=" + strBSlines + "=|=========\n"));

                    // This query has no Archive filter, so the printout lists both active and
                    // archived rows and marks the archived ones in the last column.
                    sqlPubCmd.CommandText = "SELECT UName AS [User Account], Backupset AS [Backup Set], Archive AS Archived FROM tblClientCreds ORDER BY UName ASC, Backupset ASC";
                    sqlPubCmd.Connection = sqlPubCon;
                    objDR = sqlPubCmd.ExecuteReader();
                    objDR.Read();
                    // Since the first query returned non-NULL maximums, the table has at least one
                    // row, and the do/while reads the first row before testing for more.
                    do {
                        strUAname = objDR.GetSqlString(0).Value;
                        strBSname = objDR.GetSqlString(1).Value;
                        blnArchived = objDR.GetSqlBoolean(2).Value;

                        while (strUAname.Length < intUAwidth) {
                            strUAname += " ";
                        }
                        while (strBSname.Length < intBSNwidth) {
                            strBSname += " ";
                        }

                        if (blnArchived) {
                            strArch = "Archived";
                        }
                        else {
                            strArch = "";
                        }
                        paragraph.Inlines.Add(new System.Windows.Documents.Run(strUAname + " | " + strBSname + " | " + strArch + "\n"));
                    } while (objDR.Read());
                    objDR.Close();
                }
            }
            catch (System.Exception ex) {
                strErr = "Unexpected Error";
                strMessage = "The following unexpected error occurred in method createPrintableDoc():\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                System.Windows.MessageBox.Show(strMessage, strErr, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
            finally {
                objDR.Dispose();
            }
            return fd;
        }
        private void setHyperlink() {
            System.Data.SqlClient.SqlConnection sqlCon = new System.Data.SqlClient.SqlConnection();
            System.Data.SqlClient.SqlCommand sqlCmd = new System.Data.SqlClient.SqlCommand();
            System.Data.SqlClient.SqlDataReader objDR = null;
            string strHeader = "";
            string strMessage = "";

            try {
                sqlCon.ConnectionString = LanvoBex.Library.clsConnSettings.strPubConn;
                sqlCon.Open();
                // Only the first row of the settings table is read, and both report hyperlinks get
                // the same URL.
                sqlCmd.CommandText = "SELECT RptMgrURL FROM tblERSsettings";
                sqlCmd.Connection = sqlCon;
                objDR = sqlCmd.ExecuteReader();
                objDR.Read();
                if (objDR.HasRows) {
                    // new Uri throws on an empty or malformed value; the general catch below
                    // handles that.
                    this.hplRptMgrURL1.NavigateUri = new System.Uri(objDR.GetSqlString(0).Value);
                    this.hplRptMgrURL2.NavigateUri = new System.Uri(objDR.GetSqlString(0).Value);
                }
                objDR.Close();
                sqlCon.Close();
            }
            catch (System.InvalidOperationException ex) {
                // Only this reader message opens the settings dialog; every other failure just
                // composes a message in strMessage.
                if (ex.Message.IndexOf("Invalid attempt to read when no data is present") != -1) {
                    strHeader = "SeldaTec";
                    strMessage = "To monitor Retrospect data, this instance of ERS manager requires more information. Click [OK] to review the current settings.";
                    System.Windows.MessageBox.Show(strMessage, strHeader, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    try {
                        LanvoBex.DBsettings objChange = new LanvoBex.DBsettings();
                        objChange.ShowDialog();
                    }
                    catch (System.ArithmeticException) {
                        // usr clicked [Cancel] button - ignore error
                    }
                    catch (System.Exception exLoop) {
                        strHeader = "Unexpected Error";
                        strMessage = "The following unexpected error occurred in setHyperlink() of Backupsets:\n\nTYPE:\n" + exLoop.GetType().ToString() + "\n\nDESCRIPTION:\n" + exLoop.Message;
                    }
                }
                else {
                    strMessage = "The following unexpected error occurred in setHyperlink() of Backupsets:\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                }
            }
            catch (System.Exception ex) {
                strMessage = "The following unexpected error occurred in setHyperlink() of Backupsets:\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
            }
            finally {
                objDR.Dispose();
                sqlCmd.Dispose();
                sqlCon.Dispose();
            }
        }
        /// <summary>
        /// Toggles window menu options depending on whether there is data in the dgBackupsets grid
        /// </summary>
        private void toggleMenuOps() {
            // Items.Count reflects the rows of the current view only, so with rows only in the
            // other view the print and select-all items stay disabled.
            int intNumRows = this.dgBackupsets.Items.Count;

            if (intNumRows > 0) {
                this.mnuFile_Print_Backupsets.IsEnabled = true;
                this.mnuEdit_Backupsets_SelectAll_Archive.IsEnabled = true;
                this.mnuEdit_Backupsets_SelectAll_Del.IsEnabled = true;
            }
            else {
                this.mnuFile_Print_Backupsets.IsEnabled = false;
                this.mnuEdit_Backupsets_SelectAll_Archive.IsEnabled = false;
                this.mnuEdit_Backupsets_SelectAll_Del.IsEnabled = false;
            }
        }
    }
}
