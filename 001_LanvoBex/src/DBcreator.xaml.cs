/*
 * Creates or completes the application's SQL Server database on a chosen instance. The constructor
 * only stores the server, credentials and task. On load, initCreation looks up the database's file
 * path in master. Three outcomes follow: the tool ends if the database exists, the database is
 * created in master's own folder, or the second stage shows the existing path and waits for
 * Continue. createNow first checks the folder on the server through xp_cmdshell, then creates the
 * database, tables and a user in order, while alterNow adds stored procedures and a job. Each
 * object passes through objCreated, and each success advances the progress bar through the static
 * counter intCurrObj.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RetroDBwizard.Library;
using LanvoBex.Library;
using System.Data.SqlClient;
using System.Windows.Threading;
using RetroDBwizard;

namespace LanvoBex
{
    #region DBcreator Definition
    /// <summary>
    /// Interaction logic for DBcreator.xaml
    /// </summary>
    public partial class DBcreator : Window
    {
        #region Declarations
        /// <summary>
        /// Server instance name, placed after Data Source= in every connection string this window
        /// builds.
        /// </summary>
        public string strInstance = "";
        public string strDatabase = "";
        /// <summary>
        /// WIN selects Integrated Security=SSPI; any other value sends strSQLAccnt and strPassword
        /// as a SQL login in the connection string.
        /// </summary>
        public string strAuthenti = "";
        public string strSQLAccnt = "";
        public string strPassword = "";
        /// <summary>
        /// CREATE selects the create stage; any other value selects the completion stage that runs
        /// alterNow. invokeProgressbar switches to its completion text only when this is exactly
        /// ALTER.
        /// </summary>
        public string strCurrTask = "";

        /// <summary>
        /// Static, so it is shared by every instance: invokeProgressbar increments it per created
        /// object and resets it to 0 once it reaches the run's object count.
        /// </summary>
        private static int intCurrObj = 0;
        /// <summary>
        /// Each timeout in objCreated adds one here and 30 seconds to intSeconds, which is the
        /// command timeout. intSeconds only ever grows in this code, so later commands keep the
        /// longer timeout.
        /// </summary>
        public static int intNumTimeouts = 0;
        public static int intSeconds = 30;

        /// <summary>
        /// Matches the signature of DependencyObject.SetValue, so the progress bar's ValueProperty
        /// can be set through Dispatcher.Invoke.
        /// </summary>
        private delegate void UpdateProgressbarDelegate(DependencyProperty dpdProp, Object objVal);
        #endregion
        #region Procedures
        /// <summary>
        /// No connection is made here; the server is first contacted from Window_Loaded.
        /// </summary>
        public DBcreator(string strSQL, string strDB, string strAuth, string strAcct, string strPwd, string strTask)
        {
            InitializeComponent();

            // Populate the public variables
            strInstance = strSQL;
            strDatabase = strDB;
            strAuthenti = strAuth;
            strSQLAccnt = strAcct;
            strPassword = strPwd;
            strCurrTask = strTask;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = "Begin Database Install";
            lblCreate.Content = "Connecting to SQL Server . . .";
            // initCreation is started through clsIO.delayAction with 3 as its second argument;
            // failures to reach the server are shown there, not here.
            clsIO.delayAction(() => initCreation(), 3);
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fldBrowser = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.Forms.DialogResult dlgResult = System.Windows.Forms.DialogResult.None;

            // Set initial dialog box properties
            fldBrowser.Description = "Select location to store new database:";

            // An empty box starts the dialog at the C: root; otherwise it opens at the folder
            // already chosen.
            if (txtDBpath.Text == "")
            {
                fldBrowser.SelectedPath = "C:\\";
            }
            else
            {
                fldBrowser.SelectedPath = txtDBpath.Text;
            }
            
            // Only OK copies the folder into the box and its tooltip; Cancel leaves the earlier
            // text.
            dlgResult = fldBrowser.ShowDialog();

            // Test if user clicked the "OK" button
            if (dlgResult == System.Windows.Forms.DialogResult.OK)
            {
                txtDBpath.Text = fldBrowser.SelectedPath;
                txtDBpath.ToolTip = fldBrowser.SelectedPath;
            }
        }

        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            string strCptn = "Missing Path";
            string strMsg = "Cannot continue until a path for the database is specified.";

            // On the create stage the objects are built in the folder typed or browsed; on the
            // other stage the path box is read-only and alterNow needs no folder.
            if (strCurrTask == "CREATE")
            {
                // Ensure that the database's path is specified          
                if (txtDBpath.Text.Length > 0)
                {
                    // The DBconfigTool buttons change only when createNow reports that every
                    // object was created; otherwise they stay as they were.
                    if (createNow(txtDBpath.Text))
                        foreach (Window w in Application.Current.Windows)
                        {
                            if (w.GetType() == typeof(DBconfigTool))
                            {
                                DBconfigTool frmConfig = (DBconfigTool)w;

                                frmConfig.btnInitDBInstall.Visibility = Visibility.Hidden;
                                frmConfig.btnSpecAppSettings.IsEnabled = true;
                            }
                        }
                }
                else
                {
                    MessageBox.Show(strMsg, strCptn, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            else
            {
                // alterNow returns nothing, so the DBconfigTool buttons are updated whatever it
                // achieved.
                alterNow();

                foreach (Window w in Application.Current.Windows)
                {
                    if (w.GetType() == typeof(DBconfigTool))
                    {
                        DBconfigTool frmConfig = (DBconfigTool)w;

                        frmConfig.btnCmplDBInstall.Visibility = Visibility.Hidden;
                        frmConfig.btnCancel.IsEnabled = true;
                    }
                }
            }
        }

       

        /// <summary>
        /// Chooses the first step from whether the database already exists: fullDBpath returns its
        /// file path, or an empty string when it is absent.
        /// </summary>
        private void initCreation()
        {
            string strDBpath;
            string strCptn = "Database Exist";
            string strMsg = "The configuration tool has discovered an existing copy of the database. Because of the existing database, additional configuration is not required. The configuration tool will now exit.\n\nBe sure to install SeldaTec Manager on a client machine.";

            // A wrong server name, bad credentials or an unreachable server is reported here.
            try
            {
                strDBpath = fullDBpath(strDatabase);
            }
            catch (Exception ex)
            {
                MessageBox.Show("An unexpected error occurred in method initCreation().\n\nDESCRIPTION:\n" + ex.Message, "Unexpected Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (strCurrTask == "CREATE")
            {
                // CREATE with no database found goes straight to contToCreate, so the folder box
                // and Browse are not used on this path.
                if (strDBpath == string.Empty)
                {
                    contToCreate();                    
                }
                else
                {
                    // Notify user
                    MessageBox.Show(strMsg, strCptn, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    
                    // An existing database ends the tool: every open DBconfigTool window is
                    // closed, then this one.
                    foreach (Window w in Application.Current.Windows)
                    {
                        if (w.GetType() == typeof(DBconfigTool))
                        {
                            DBconfigTool frmConfig = (DBconfigTool)w;

                            frmConfig.Close();
                        }
                    }
                    this.Close();
                }    
            }
            else
            {
                // Any other task expects the database to exist: its file path is shown read-only,
                // Browse is disabled, and Continue then runs alterNow.
                this.Title = "Complete Database Install";
                txtDBpath.Text = strDBpath;
                txtDBpath.ToolTip = strDBpath;
                txtDBpath.IsReadOnly = true;
                btnBrowse.IsEnabled = false;
            }
        }

        /// <summary>
        /// Creates the database without asking for a folder, using the directory that holds
        /// master's file on the same server.
        /// </summary>
        private void contToCreate()
        {
            int i = 0;
            string strCptn = ""; 
            string strPath = "";
            string strMsg = "";

            if (strCurrTask == "CREATE")
            {
                // Get directory path of the master Database
                strPath = fullDBpath("master");
                // Cuts the file name off master's path. Example: C:\Data\master.mdf gives i = 7
                // and strPath C:\Data.
                i = strPath.LastIndexOf('\\');
                strPath = strPath.Substring(0, i);

                if (strPath.Length > 0)
                {
                    // On success, makes the same DBconfigTool button changes as btnContinue_Click.
                    if (createNow(strPath))
                        foreach (Window w in Application.Current.Windows)
                        {
                            if (w.GetType() == typeof(DBconfigTool))
                            {
                                DBconfigTool frmConfig = (DBconfigTool)w;

                                frmConfig.btnInitDBInstall.Visibility = Visibility.Hidden;
                                frmConfig.btnSpecAppSettings.IsEnabled = true;
                            }
                        }
                }
                else
                {
                    MessageBox.Show(strMsg, strCptn, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            else
            {
                alterNow();

                foreach (Window w in Application.Current.Windows)
                {
                    if (w.GetType() == typeof(DBconfigTool))
                    {
                        DBconfigTool frmConfig = (DBconfigTool)w;

                        frmConfig.btnCmplDBInstall.Visibility = Visibility.Hidden;
                        frmConfig.btnCancel.IsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Opens its own connection to master with the window's credentials. Errors are not caught
        /// here; they reach the caller, and initCreation shows them. The name is matched with LIKE
        /// and only the first row read is used.
        /// </summary>
        private string fullDBpath(string strDB)
        {            
            // This method returns the full path for the specified database. It returns an empty string of the database is not found.
            SqlConnection sqlMSTR = new SqlConnection();
            SqlCommand cmdMSTR = new SqlCommand();
            SqlDataReader rdrMSTR = null;
            string strConn = "Data Source=" + strInstance + ";Initial Catalog=master;";
            string strReturnPath = "";

            if (strAuthenti == "WIN")
                strConn += "Integrated Security=SSPI;";
            else
                strConn += "User Id=" + strSQLAccnt + ";Password=" + strPassword + ";";

            sqlMSTR.ConnectionString = strConn;
            sqlMSTR.Open();

            cmdMSTR.CommandText = "SELECT [filename] FROM sysdatabases WHERE [name] LIKE @DBname";
            cmdMSTR.Parameters.AddWithValue("@DBname", strDB);
            cmdMSTR.Connection = sqlMSTR;

            rdrMSTR = cmdMSTR.ExecuteReader();
            // Read is called once; with no rows HasRows is false and the returned path stays
            // empty.
            rdrMSTR.Read();

            if (rdrMSTR.HasRows)
                strReturnPath = rdrMSTR.GetSqlString(0).Value;

            rdrMSTR.Close();
            sqlMSTR.Close();

            rdrMSTR.Dispose();
            cmdMSTR.Dispose();
            sqlMSTR.Dispose();

            return strReturnPath;
        }

        /// <summary>
        /// Tests the folder as the SQL Server machine sees it, not this PC, because the check runs
        /// in a shell started by xp_cmdshell. blnRetry allows one second attempt after a
        /// blocked-component error. Any other error shows a message and returns false.
        /// </summary>
        private bool pathIsValid(string strPath, bool blnRetry = true)
        {
            bool blnIsValid = false;
            SqlConnection sqlConfigDB = new SqlConnection();
            SqlCommand cmdConfigDB = new SqlCommand();
            SqlDataReader rdrConfig = null;
            string strCptn = "Path Verification";
            string strCompo = "";
            
            // Remember, a variable's value will be = ""; not like this => "\"\"".
            string strConn = "Data Source=" + strInstance + ";Initial Catalog=master;";
            string strMsg = "The following unexpected error occurred in method pathIsValid():\n\n";

            // A folder path cannot contain a double quote
            if (strPath != null && strPath.IndexOf('"') > -1)
                return false;

            try
            {
                if (strAuthenti == "WIN")
                    strConn += "Integrated Security=SSPI;";
                else
                    strConn += "User Id=" + strSQLAccnt + ";Password=" + strPassword + ";";

                sqlConfigDB.ConnectionString = strConn;
                sqlConfigDB.Open();

                // The following SQL qurery uses the IF EXIST DOS command on the folder's entries to determine whether a folder exists, even an empty one (not whether a file exists)
                cmdConfigDB.CommandText =
                    "DECLARE @Path VARCHAR(8000) SET @Path = 'IF EXIST \"' + @Folder + '\\*\" (ECHO Found) ELSE (ECHO File Not Found)' " +
                    "CREATE TABLE #Directories(Valid VARCHAR(8000)) INSERT INTO #Directories EXEC xp_cmdshell @Path " +
                    "DECLARE @Exists SMALLINT = 0 SELECT @Exists = (SELECT COUNT(Valid) FROM #Directories WHERE Valid <> 'File Not Found' AND Valid IS NOT NULL) " +
                    "IF @Exists = 0 SELECT CAST(0 AS BIT) AS Result, 'Directory does NOT exist' AS Descrip ELSE SELECT CAST(1 AS BIT) AS Result, 'Directory does exist' AS Descrip " +
                    "DROP TABLE #Directories";
                cmdConfigDB.Parameters.AddWithValue("@Folder", strPath);
                cmdConfigDB.Connection = sqlConfigDB;

                rdrConfig = cmdConfigDB.ExecuteReader();
                rdrConfig.Read();

                // Only the first column, Result, is read; Descrip is not used.
                blnIsValid = rdrConfig.GetSqlBoolean(0).Value;

                rdrConfig.Close();
                sqlConfigDB.Close();

                rdrConfig.Dispose();
            }
            catch (SqlException sqle)
            {
                // Trap error if xp_cmdShell is not enabled on this instance of SQL Server
                if (blnRetry && sqle.Message.IndexOf("SQL Server blocked access to") > -1)
                {
                    // The component named in the error text is passed to sqlOpAccess with false
                    // before the retry and with true after it.
                    strCompo = extractComponent(sqle.Message);

                    clsConnSettings.sqlOpAccess(strInstance, strAuthenti, strSQLAccnt, strPassword, strCompo, false);
                    // The retry is made once; if it fails again, its error is shown.
                    blnIsValid = pathIsValid(strPath, false);
                    clsConnSettings.sqlOpAccess(strInstance, strAuthenti, strSQLAccnt, strPassword, strCompo, true);
                }
                else
                {
                    strMsg = strMsg + sqle.Message;
                    MessageBox.Show(strMsg, strCptn, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                strMsg = strMsg + ex.Message;
                MessageBox.Show(strMsg, strCptn, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                cmdConfigDB.Dispose();
                sqlConfigDB.Dispose();
            }

            return blnIsValid;
        }

        /// <summary>
        /// Returns true only when the path check passed and every row of strArry was created in
        /// order; rows after a failure are not attempted.
        /// </summary>
        private bool createNow(string strDBpath)
        {
            bool blnIsExpressEd;
            bool blnAllCreated = false;
            string strCptn;
            string strMsg;
            int i;
            // Rows are type and name, created top to bottom. The database row must come first,
            // because objCreated opens tables with Initial Catalog set to strDatabase.
            string[,] strArry =
            {
                {"Database", strDatabase},
                {"Table", "tblBackupReports"},
                {"Table", "tblBackupSetDetails"},
                {"Table", "tblBackupSets"},
                {"Table", "tblClientCreds"},
                {"Table", "tblClients"},
                {"Table", "tblERSsettings"},
                {"Table", "tblMGRsettings"},
                {"Table", "tblSeldaTecLog"},
                {"Table", "tmpBackupReports"},
                {"User", "SeldaTecUser"}
            };

            // The edition is looked up once and passed to every objCreated call.
            blnIsExpressEd = clsConnSettings.isExpressEd(strInstance, strAuthenti, strSQLAccnt, strPassword);
            strCptn = ""; 
            strMsg = "";                  

            // First, determine if the selected path exists                  
            if (pathIsValid(strDBpath))
            {
                // Continue is turned off before the loop and is not turned back on here.
                btnContinue.IsEnabled = false;
                
                // GetLength(0) is the row count, 11 here, while Length counts cells, 22. On
                // failure i is set to 22 and the loop's i++ makes it 23, which ends the loop.
                // Because 23 differs from 11, blnAllCreated becomes false; a full run leaves i at
                // exactly 11.
                for (i = 0; i < strArry.GetLength(0); i++)
                {
                    // Add a short delay to give database server time to catch up
                    clsIO.delayAction(() => doNothing(), 1);

                    // Keep this if..then statement in tact; objCreated() must fire!
                    if (objCreated(blnIsExpressEd, strArry[i, 0], strArry[i, 1], strDBpath))
                        invokeProgressbar(strArry.GetLength(0));
                    else
                        i = strArry.Length;
                }

                // The window closes whether or not every object was created; the caller is told which.
                blnAllCreated = (i == strArry.GetLength(0));
                this.Close();
            }
            else
            {
                strCptn = "Path Verification";
                strMsg = "The folder '" + strDBpath + "' was not found on the SQL Server, or could not be checked.";
                MessageBox.Show(strMsg, strCptn, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return blnAllCreated;
        }

        /// <summary>
        /// Adds the procedures and the job to the existing database, which needs no folder. It
        /// stops at the first object that fails and then closes the window; the caller gets no
        /// result.
        /// </summary>
        private void alterNow()
        {
            bool blnIsExpressEd;
            string[,] strArry =
            {
                {"Procedure", "uspCount_Num_New_BackupSets"},
                {"Procedure", "uspFetch_BackupSets_by_Date"},
                {"Procedure", "uspGet_New_BegDate"},
                {"Procedure", "uspInsert_New_Client_and_Creds"},
                {"Job", "Check_for_New_Backupsets" }
            };

            blnIsExpressEd = clsConnSettings.isExpressEd(strInstance, strAuthenti, strSQLAccnt, strPassword);
            btnContinue.IsEnabled = false;

            // Uses the same early stop as createNow: on failure i becomes strArry.Length, 10, and
            // the loop test ends it.
            for (int i = 0; i < strArry.GetLength(0); i++)
            {
                // Keep this if..then statement in tact; objCreated() must fire!
                if (objCreated(blnIsExpressEd, strArry[i, 0], strArry[i, 1], ""))
                    invokeProgressbar(strArry.GetLength(0));
                else
                    i = strArry.Length;
            }
            
            this.Close();
        }

        /// <summary>
        /// Called once per created object with the run's object count. Example: in createNow's
        /// 11-object run, the 3rd call gives 3 / 11 * 100 ≈ 27.3. The 11th call gives 100, resets
        /// intCurrObj and shows the message.
        /// </summary>
        private void invokeProgressbar(int intNumObjsToCreate)
        {
            string strCaption = "Initiate Database Install"
            ;
            string strMessage = "Successfully started the installation of database '" + strDatabase + "'. Click [OK] to continue with the next step.";

            
            // SetValue is invoked through the window's Dispatcher at Background priority, with the
            // property and the percentage as its arguments.
            UpdateProgressbarDelegate dlgUpdPgb = new UpdateProgressbarDelegate(pgbCreate.SetValue);
            intCurrObj++;
            double dblPercent = ((double)intCurrObj / intNumObjsToCreate) * 100;
            
            this.Dispatcher.Invoke(dlgUpdPgb, DispatcherPriority.Background, new Object[] { ProgressBar.ValueProperty, dblPercent });

            // Only the call that reaches the object count resets the counter and shows a message.
            // The default text speaks of starting the install; ALTER swaps in the completion text.
            if (intCurrObj == intNumObjsToCreate)
            {
                if (strCurrTask == "ALTER")
                {
                    strMessage = "Successfully completed the install and configuration of database '" + strDatabase + "'.\n\nTo ensure that all configuration settings are applied, you should close and restart SeldaTec Manager.";
                }

                intCurrObj = 0;
                lblCreate.Content = "Process complete";
                MessageBox.Show(strMessage, strCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);                
            }
        }

        /// <summary>
        /// Creates one object by running the script from clsDBObjects.getCommand on a fresh
        /// connection. Returns true when the script ran or the object already existed. Several
        /// SqlException cases call this method again, so one call may run the script more than
        /// once.
        /// </summary>
        private bool objCreated(bool blnIsExpressEd, string strObjType, string strObjName, string strObjPath, bool blnRetry = true)
        {            
            // This method returns true if the database object was successfully created
            bool blnCreated = false;
            MessageBoxResult msgResult = MessageBoxResult.None;
            SqlConnection sqlConn = new SqlConnection();            
            SqlCommand cmdCreator = new SqlCommand();
            string strCptn = "Unexpected Error";
            string strCompo = "";
            string strConn = "Data Source=" + strInstance + ";";            
            string strMsg = "An unexpected error occurred in method objCreated()\n\n";

            try
            {                
                // The catalog depends on the type: master for the database and the user, msdb for
                // jobs, and the new database for tables, procedures and Encryption. An unknown
                // type adds no Initial Catalog, so the login's default database is used.
                switch (strObjType)
                {
                    case "Database":
                        lblCreate.Content = "Creating database " + strObjName + " . . .";
                        strConn = strConn + "Initial Catalog=master;";
                        break;
                    case "User":
                        lblCreate.Content = "Creating user " + strObjName + " . . .";
                        strConn = strConn + "Initial Catalog=master;";
                        break;
                    case "Table":
                        lblCreate.Content = "Creating table " + strObjName + " . . .";
                        strConn = strConn + "Initial Catalog=" + strDatabase + ";";
                        break;
                    case "Procedure":
                        lblCreate.Content = "Creating stored procedure " + strObjName + " . . .";
                        strConn = strConn + "Initial Catalog=" + strDatabase + ";";
                        break;
                    case "Job":
                        lblCreate.Content = "Creating SQL job " + strObjName + " . . .";
                        strConn = strConn + "Initial Catalog=msdb;";
                        break;
                    case "Encryption":
                        lblCreate.Content = "Encrypting database . . .";
                        strConn = strConn + "Initial Catalog=" + strDatabase + ";";
                        break;
                }

                if (strAuthenti == "WIN")
                    strConn = strConn + "Integrated Security=SSPI;";
                else
                    strConn = strConn + "User Id=" + strSQLAccnt + ";Password=" + strPassword + ";";

                
                // The following is work around for the fact that SQL Express Edition does not support SQL Agent
                if (blnIsExpressEd && (strObjType == "Job"))
                {
                    blnCreated = true;
                }
                else
                {
                    sqlConn.ConnectionString = strConn;
                    sqlConn.Open();

                    // strObjPath is the checked folder for createNow's objects and empty for
                    // alterNow's.
                    cmdCreator.CommandText = clsDBObjects.getCommand(strObjName, strObjPath);
                    cmdCreator.CommandTimeout = intSeconds; // To avoid timeout on "msdb.dbo.sp_delete_jobserver"
                    cmdCreator.Connection = sqlConn;
                    cmdCreator.ExecuteNonQuery();

                    sqlConn.Close();
                    blnCreated = true;
                }
            }
            catch (SqlException sqle)
            {
                // Error text containing SELECT SAMAccountName is reported as a domain lookup
                // failure, and the object counts as not created.
                if (sqle.Message.IndexOf("SELECT SAMAccountName") > -1)
                {
                    strCptn = "Active Directory Connection";
                    strMsg = "Failed to create stored procedure 'uspSAM_Account_Name'. Unable to access the domain's (" + clsDBObjects.DomainName + ") active directory, which is necessary to validate this stored procedure.";
                    MessageBox.Show(strMsg, strCptn, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else if (blnRetry && sqle.Message.IndexOf("SQL Server blocked access to") > -1)
                {
                    // Trap error if xp_cmdShell is not enabled on this instance of SQL Server; retried once
                    strCompo = extractComponent(sqle.Message);

                    clsConnSettings.sqlOpAccess(strInstance, strAuthenti, strSQLAccnt, strPassword, strCompo, false);
                    blnCreated = objCreated(blnIsExpressEd, strObjType, strObjName, strObjPath, false);
                    clsConnSettings.sqlOpAccess(strInstance, strAuthenti, strSQLAccnt, strPassword, strCompo, true);
                }
                else if (sqle.Message.IndexOf("already exists") > -1)
                {
                    // An existing object counts as success, so a later run over objects made
                    // earlier keeps going.
                    blnCreated = true;
                }
                else if (sqle.Message.StartsWith("Timeout expired"))
                {
                    // Each timeout adds 30 seconds and retries with blnRetry still true. Example:
                    // starting at 30, timeouts 1 to 3 retry at 60, 90 and 120 seconds. The 4th
                    // timeout asks the user, and Yes resets the count but keeps the 150-second
                    // timeout.
                    intNumTimeouts = intNumTimeouts + 1;
                    intSeconds = intSeconds + 30;

                    if (intNumTimeouts < 4)
                    {
                        blnCreated = objCreated(blnIsExpressEd, strObjType, strObjName, strObjPath);
                    }
                    else
                    {
                        strCptn = "Object " + strObjName;
                        strMsg = "The creation of this object is taking longer than expected. Do you want to continue waiting?\n\nClick [Yes] to continue or click [No] to stop the process.\n\nIf you click [No], this object may need to be created manually. Contact Technical Support if you need assistance.";
                        // No leaves blnCreated false, so the caller's loop stops at this object.
                        msgResult = MessageBox.Show(strMsg, strCptn, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);

                        if (msgResult == MessageBoxResult.Yes)
                        {
                            intNumTimeouts = 0;
                            blnCreated = objCreated(blnIsExpressEd, strObjType, strObjName, strObjPath);
                        }
                    }
                }
                else
                {
                    // Any other SQL error is shown with the object's type and name and returns
                    // false.
                    strMsg = strMsg + "DESCRIPTION:\n" + sqle.Message + "\n\n" + strObjType + ": " + strObjName;
                    MessageBox.Show(strMsg, strCptn, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                strMsg = strMsg + "TYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                MessageBox.Show(strMsg, strCptn, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                cmdCreator.Dispose();
                sqlConn.Dispose();
            }

            return blnCreated;
        }

        /// <summary>
        /// Returns the text between "of component '" and the next single quote in an error message.
        /// Example: "...of component 'abc' because..." gives abc.
        /// </summary>
        private string extractComponent(string strMsg)
        {
            int i = strMsg.IndexOf("of component '") + "of component '".Length;
            string strCompo = strMsg.Substring(i);

            i = strCompo.IndexOf("'");
            strCompo = strCompo.Substring(0, i);

            return strCompo; 
        }

        /// <summary>
        /// Empty action passed to clsIO.delayAction between objects in createNow.
        /// </summary>
        private void doNothing()
        {
            // Placeholder method provides timing for the delay
        }
        #endregion
    }
    #endregion
}
