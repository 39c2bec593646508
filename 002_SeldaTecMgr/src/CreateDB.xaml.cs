/*=======================================================================================
   This GUI class is used for creating new database objects and altering objects that
     already exist.
=========================================================================================*/

using System;
using System.Windows;
using System.Windows.Threading;
using System.Data.SqlClient;
using System.Windows.Controls;
using systemWinForms = System.Windows.Forms;

namespace SeldaTecMgr
{
    /// <summary>
    /// Interaction logic for CreateDB.xaml
    /// </summary>
    public partial class CreateDB : Window
    {
        /// <summary>
        /// Delegate shaped like SetValue(DependencyProperty, object), so invokeProgressbar can hand
        /// pgbCreate.SetValue to Dispatcher.Invoke together with the property and the new value.
        /// </summary>
        private delegate void UpdateProgressbarDelegate(DependencyProperty dpdProp, Object objVal);
        /// <summary>
        /// Count of objects finished in the current run. It is static, so every instance shares it.
        /// createNow and alterNow reset it to 0, invokeProgressbar raises it by one per success and
        /// resets it again when it reaches the total.
        /// </summary>
        private static int intCurrObj = 0;
        /// <summary>
        /// Both are static and public, so they last for the whole process. Each timeout in
        /// objCreated adds 1 to intNumTimeouts and 30 to intSeconds, and nothing here lowers
        /// intSeconds again. For example, after two timeouts every later command waits 90 seconds.
        /// </summary>
        public static int   intNumTimeouts = 0,
                            intSeconds = 30;
        /// <summary>
        /// Filled once by the constructor. strAuthenti equal to "WIN" selects integrated security
        /// and any other value selects the SQL login in strSQLAccnt and strPassword. strCurrTask
        /// equal to "CREATE" selects the create path and any other value the alter path.
        /// </summary>
        public string       strInstance  = "",
                            strDatabase  = "",
                            strAuthenti  = "",
                            strSQLAccnt  = "",
                            strPassword  = "",
                            strCurrTask  = "";

        public CreateDB(string strSQL, string strDB, string strAuth, string strAcct, string strPwd, string strTask)
        {
            // Runs before the fields are set so the named controls (txtDBpath, btnBrowse,
            // pgbCreate, lblCreate, btnContinue) exist. No connection is made until the window
            // loads.
            InitializeComponent();

            this.strInstance = strSQL;
            this.strDatabase = strDB;
            this.strAuthenti = strAuth;
            this.strSQLAccnt = strAcct;
            this.strPassword = strPwd;
            this.strCurrTask = strTask;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The lookup runs before either branch. fullDBpath catches nothing, so a failed
            // connection throws out of this handler.
            string strDBpath = fullDBpath(),
                   strTitle  = "Database Exist",
                   strMsg    = "The SeldaTec configuration wizard has discovered an existing copy of the database. Because of the existing database, additional configuration is not required. The configuration wizard will now close.\n\nAfter the wizard has closed, simply restart SeldaTec Manager.";
            
            // In create mode a non-empty path means the named database is already registered on
            // the instance, so nothing is installed.
            if (this.strCurrTask == "CREATE")
            {
                this.Title = "Begin Database Install";
                this.txtDBpath.Focus();

                if (strDBpath != String.Empty)
                {
                    MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    // Every open ConfigWiz window is closed before this window closes itself, so
                    // the whole wizard ends rather than only this dialog.
                    foreach (Window objWindow in Application.Current.Windows)
                    {
                        if (objWindow.GetType() == typeof(ConfigWiz))
                        {
                            ConfigWiz objConfigWiz = (ConfigWiz)objWindow;

                            objConfigWiz.Close();
                        }
                    }

                    Close();
                }
            }
            else
            {
                // Alter mode shows the file name returned by fullDBpath and locks it. Because
                // objCreated passes txtDBpath.Text to getCommand, this value, not a chosen folder,
                // is what the alter scripts receive.
                this.Title = "Complete Database Install";
                this.txtDBpath.Text = strDBpath;
                this.txtDBpath.ToolTip = strDBpath;
                this.txtDBpath.IsReadOnly = true;
                this.btnBrowse.IsEnabled = false;
            }
        }

        /// <summary>
        /// Allow the user to select a path to save the database.
        /// </summary>
        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Folder picker from Windows Forms, reached through the systemWinForms alias so its
            // DialogResult is kept apart from the WPF types.
            systemWinForms.FolderBrowserDialog objFolderBrowser = new systemWinForms.FolderBrowserDialog();
            systemWinForms.DialogResult objResult = systemWinForms.DialogResult.None;

            objFolderBrowser.Description = "Select location to store new database:";

            // The dialog opens at the drive root when the box is empty, otherwise at whatever text
            // is already typed.
            if (this.txtDBpath.Text == "")
                objFolderBrowser.SelectedPath = "C:\\";
            else
                objFolderBrowser.SelectedPath = this.txtDBpath.Text;

            objResult = objFolderBrowser.ShowDialog();

            // Any result other than OK, such as Cancel, leaves the text and tooltip as they were.
            if (objResult == systemWinForms.DialogResult.OK)
            {
                this.txtDBpath.Text = objFolderBrowser.SelectedPath;
                this.txtDBpath.ToolTip = objFolderBrowser.SelectedPath;
            }
        }

        /// <summary>
        /// Makes calls to create or alter database objects and then completes the process.
        /// </summary>
        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            // In create mode the wizard is advanced only when createNow reports that every object
            // was made. In alter mode the wizard is advanced after alterNow whatever happened,
            // because alterNow returns nothing.
            string strTitle = "Missing Path",
                   strMsg   = "Cannot continue until a path for the database is specified.";

            if (this.strCurrTask == "CREATE")
            {
                // Only emptiness is checked here. Whether the folder really exists on the server
                // is decided later by pathIsValid.
                if (txtDBpath.Text.Length > 0)
                {
                    // The foreach is the body of this if, so the wizard's buttons change only on
                    // full success. createNow has already closed this window by then, but the loop
                    // reads Application.Current.Windows, not this window.
                    if (createNow())
                        foreach (Window objWindow in Application.Current.Windows)
                        {
                            if (objWindow.GetType() == typeof(ConfigWiz))
                            {
                                ConfigWiz objConfigWiz = (ConfigWiz)objWindow;

                                objConfigWiz.btnInitDBInstall.Visibility = Visibility.Hidden;
                                objConfigWiz.btnSpecAppSettings.IsEnabled = true;
                            }
                        }
                }
                else
                    MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                // Even if alterNow stopped on a failed object, the lines below still hide the
                // completion button and enable Close.
                alterNow();

                foreach (Window objWindow in Application.Current.Windows)
                {
                    if (objWindow.GetType() == typeof(ConfigWiz))
                    {
                        ConfigWiz objConfigWiz = (ConfigWiz)objWindow;

                        objConfigWiz.btnCmplDBInstall.Visibility = Visibility.Hidden;
                        objConfigWiz.btnClose.IsEnabled = true;
                    }
                }
            }//end if
            
        }

        /// <summary>
        /// Retrieve the full path of the database.
        /// </summary>
        private string fullDBpath()
        {
            // Connects to master and reads the filename column of sysdatabases for the database
            // name. It returns that file path, or an empty string when no row matches.
            SqlConnection objConnection = new SqlConnection();
            SqlCommand objCommand = new SqlCommand();
            SqlDataReader objReader = null;
            string strConn = "Data Source=" + this.strInstance + ";Initial Catalog=master;",
                   strDBpath = "";

            // The same choice of authentication string is repeated in pathIsValid and objCreated.
            if (this.strAuthenti == "WIN")
                strConn += "Integrated Security=SSPI;";
            else
                strConn += "User Id=" + this.strSQLAccnt + ";Password=" + this.strPassword + ";";

            objConnection.ConnectionString = strConn;
            objConnection.Open();

            objCommand.CommandText = "SELECT [filename] FROM sysdatabases WHERE [name] LIKE @DBName";
            // The name is compared with LIKE, so wildcard characters in it match loosely. For
            // example, a name "ab_c" would also match a database called "abxc".
            objCommand.Parameters.AddWithValue("@DBName", this.strDatabase);
            objCommand.Connection = objConnection;
            objReader = objCommand.ExecuteReader();

            // Only the first matching row is read. When there are no rows, strDBpath stays empty,
            // which Window_Loaded reads as "no database".
            if (objReader.Read())
                strDBpath = objReader.GetSqlString(0).Value;
            objReader.Close();

            objConnection.Close();
            objReader.Dispose();
            objCommand.Dispose();
            objConnection.Dispose();

            return strDBpath;
        }

        /// <summary>
        /// Determine if the INSTANCE can write to the given path.
        /// </summary>
        private bool pathIsValid(string strPath, bool blnRetry = true)
        {
            // Asks the SQL Server machine itself, not this computer, whether the folder exists. It
            // runs a shell IF EXIST through xp_cmdshell and checks the captured output. It returns
            // true only when the batch's Result column is 1, and false on any error.
            SqlConnection objConnection = new SqlConnection();
            SqlCommand objCommand = new SqlCommand();
            SqlDataReader objReader = null;
            bool blnIsValid = false;
            string strTitle = "Path Verification",
                   strSqlErr = "",
                   strConn = "Data Source=" + this.strInstance + ";Initial Catalog=master;",
                   strMsg = "The following unexpected error occurred in method pathIsValid():\n\n";

            try
            {
                if (this.strAuthenti == "WIN")
                    strConn += "Integrated Security=SSPI;";
                else
                    strConn += "User Id=" + this.strSQLAccnt + ";Password=" + this.strPassword + ";";

                objConnection.ConnectionString = strConn;
                objConnection.Open();

                // xp_cmdshell returns each output line as a row of #Directories. NULL rows and the
                // literal 'File Not Found' are ignored, so one "Found" row gives @Exists = 1. For
                // example, output "Found" plus a NULL row gives a count of 1 and Result 1.
                objCommand.CommandText = "DECLARE @Path VARCHAR(8000) " +
                                         // IF EXIST on the folder's entries finds an empty folder too
                                         "SET @Path = 'IF EXIST \"' + @DBPath + '\\*\" (ECHO Found) ELSE (ECHO File Not Found)' " +

                                         "CREATE TABLE #Directories(Valid VARCHAR(8000)) " +
                                         "INSERT INTO #Directories EXEC xp_cmdshell @Path " +

                                         "DECLARE @Exists SMALLINT = 0 " +
                                         "SELECT @Exists = (SELECT COUNT(Valid) FROM #Directories WHERE Valid <> 'File Not Found' AND Valid IS NOT NULL) " +

                                         "IF @Exists = 0 " +
                                             "SELECT CAST(0 AS BIT) AS Result, 'Directory does NOT exist' AS Descrip " +
                                         "ELSE " +
                                             "SELECT CAST(1 AS BIT) AS Result, 'Directory does exist' AS Descrip " +
                                         "DROP TABLE #Directories";
                // The folder comes from the text box. Double quotes are stripped because the path
                // is wrapped in quotes inside the shell command, where an extra quote would end
                // the argument. For example, "C:\Data" becomes C:\Data.
                objCommand.Parameters.AddWithValue("@DBPath", this.txtDBpath.Text.Replace("\"", ""));

                objCommand.Connection = objConnection;
                objReader = objCommand.ExecuteReader();
                // The IF/ELSE in the batch always selects exactly one row, and column 0 is the BIT
                // Result.
                objReader.Read();
                blnIsValid = objReader.GetSqlBoolean(0).Value;
                
                objReader.Close();
                objConnection.Close();
                objReader.Dispose();
            }
            catch (SqlException objSqlEx)
            {
                // the blocked component is opened for one retry; a second failure is shown
                if (blnRetry && objSqlEx.Message.IndexOf("SQL Server blocked access to") > -1)
                {
                    strSqlErr = extractComponent(objSqlEx.Message);

                    RetroLibrary.clsConnSettings.sqlOpAccess(this.strInstance, this.strAuthenti,
                                                             this.strSQLAccnt, this.strPassword,
                                                             strSqlErr, false);

                    // The nested call passes false, so a second blocked-access error is shown
                    // instead of recursing again. The call with true below runs after the retry,
                    // whatever its result.
                    blnIsValid = pathIsValid(strPath, false);

                    RetroLibrary.clsConnSettings.sqlOpAccess(this.strInstance, this.strAuthenti,
                                                             this.strSQLAccnt, this.strPassword,
                                                             strSqlErr, true);
                }
                else
                {
                    // Any other SQL error, and any non-SQL exception below, is shown to the user
                    // and leaves the result false.
                    strMsg += objSqlEx.Message;
                    MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception objEx)
            {
                strMsg += objEx.Message;
                MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs on every path, including after the retry branch, so this level's command
                // and connection are released even when the nested call made its own.
                objCommand.Dispose();
                objConnection.Dispose();
            }//end try

            return blnIsValid;
        }

        /// <summary>
        /// Create new database objects.
        /// </summary>
        private bool createNow()
        {
            // Stays false unless the loop below gets through every entry.
            bool blnAllCreated = false;
            bool blnIsExpressEd = RetroLibrary.clsConnSettings.isExpressEd(this.strInstance, this.strAuthenti,
                                                                           this.strSQLAccnt,this.strPassword);

            string strTitle = "Invalid Path",
                   strMsg = "The database path is invalid.\nCannot continue.";

            // Order matters. The database and user are created through master first. The tables
            // connect with Initial Catalog set to strDatabase, so they need the database to exist
            // already.
            string[,] strObjsToCreate = new string[11, 2] { {"Database",  this.strDatabase}, //each index position is comprised
                                                            {"User",      "SeldaTecUser"},   //of: [0] [Object Type],
                                                            {"Table",     "tblBackupReports"},   //    [1] [Object Name]
                                                            {"Table",     "tblBackupSetDetails"},
                                                            {"Table",     "tblBackupSets"},
                                                            {"Table",     "tblClientCreds"},
                                                            {"Table",     "tblClients"},
                                                            {"Table",     "tblERSsettings"},
                                                            {"Table",     "tblMGRsettings"},
                                                            {"Table",     "tblSeldaTecLog"},
                                                            {"Table",     "tmpBackupReports"} };

            // a run that broke off early starts the progress count again
            intCurrObj = 0;

            // An invalid folder shows a message, leaves the window open with Continue enabled and
            // returns false, before any object is created.
            if (pathIsValid(this.txtDBpath.Text))
            {
                // Disabled for the run, so a second run cannot be started from this window.
                this.btnContinue.IsEnabled = false;

                int intIndex;
                // intIndex is declared outside the loop so its final value shows how far the loop
                // got. For example, if tblBackupSets (index 4) fails, the loop breaks at 4, which
                // is not 11, so false is returned.
                for (intIndex = 0; intIndex < strObjsToCreate.GetLength(0); intIndex++)
                {
                    if (objCreated(blnIsExpressEd, strObjsToCreate[intIndex, 0], strObjsToCreate[intIndex, 1]))
                        invokeProgressbar(strObjsToCreate.GetLength(0));
                    else
                        break;
                }
                // The window closes either way; the caller is told whether every object was created.
                blnAllCreated = (intIndex == strObjsToCreate.GetLength(0));
                // The window closes whether the loop finished or broke.
                this.Close();
            }
            else
                MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            return blnAllCreated;
        }

        /// <summary>
        /// Alter existing database objects.
        /// </summary>
        private void alterNow()
        {
            // The Express check is passed to objCreated, which reports the Job entry as created
            // without running anything on Express.
            bool blnIsExpressEd = RetroLibrary.clsConnSettings.isExpressEd(this.strInstance, this.strAuthenti,
                                                                           this.strSQLAccnt, this.strPassword);
            this.btnContinue.IsEnabled = false;

            // Three procedures run in strDatabase, then the job runs against msdb.
            string[,] strObjsToAlter = new string[4, 2] { {"Procedure", "uspCount_Num_New_BackupSets"}, //each index position is comprised
                                                           {"Procedure", "uspFetch_BackupSets_by_Date"}, //of: [0] [Object Type],
                                                           {"Procedure", "uspInsert_New_Client_and_Creds"}, //    [1] [Object Name]
                                                           {"Job", "Check_for_New_Backupsets"} };

            // Resets the shared counter so the percentages and the completion check start from
            // zero for these four objects.
            intCurrObj = 0;

            // The first failure stops the loop. Later objects are not tried, and the window still
            // closes below.
            for (int intIndex = 0; intIndex < strObjsToAlter.GetLength(0); intIndex++)
            {
                if (objCreated(blnIsExpressEd, strObjsToAlter[intIndex, 0], strObjsToAlter[intIndex, 1]))
                    invokeProgressbar(strObjsToAlter.GetLength(0));
                else
                    break;
            }
            // Closing here ends the dialog before btnContinue_Click updates the wizard.
            this.Close();
        }

        /// <summary>
        /// Use a dispatcher to update the GUI progress bar in a safe manner.
        /// </summary>
        /// <param name="intNumObjsToCreate">The number of database objects to be create during the process.</param>
        private void invokeProgressbar(int intNumObjsToCreate)
        {
            // Called once per object that succeeded. It turns the shared counter into a percentage
            // of the total and writes it to the progress bar through the dispatcher. When the last
            // object is done it shows the closing message.
            UpdateProgressbarDelegate objUpdater = new UpdateProgressbarDelegate(this.pgbCreate.SetValue);
            string strTitle = this.strCurrTask,
                   strMsg   = "Successfully started the installation of database '" + this.strDatabase + "'. Click [OK] to continue with the next step.";
            double dbCurrPos;
            intCurrObj++;
            // The cast to double comes before the division, because integer division would give 0
            // until the last object. For example, 3 of 11 gives about 27.27.
            dbCurrPos = ((double)intCurrObj / intNumObjsToCreate) * 100;

            // Invoke is synchronous and runs at Background priority.
            this.Dispatcher.Invoke(objUpdater, DispatcherPriority.Background, new Object[] { ProgressBar.ValueProperty, dbCurrPos });

            // Reached only when every object succeeded, because the callers stop at the first
            // failure. The counter is reset here so a later run starts at zero.
            if (intCurrObj == intNumObjsToCreate)
            {
                // Only "ALTER" swaps in the final message. Any other task keeps the "started" text
                // that follows the create step.
                if (this.strCurrTask == "ALTER")
                    strMsg = "Successfully completed the install and configuration of database '" + this.strDatabase + "'.\n\nTo ensure that all configuration settings are applied, you must now close and restart SeldaTec Manager.";

                intCurrObj = 0;
                this.lblCreate.Content = "Process complete";
                MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Creates a new database object and returns true if successful; false if not.
        /// </summary>
        private bool objCreated(bool blnIsExpressEd, string strObjType, string strObjName, bool blnRetry = true)
        {
            // Labels the step, picks the catalog by object type, and adds authentication. It then
            // runs the script from getCommand with the current intSeconds timeout. It returns true
            // on success and false on handled errors.
            bool blnIsCreated = false;
            MessageBoxResult objResult = MessageBoxResult.None;
            SqlConnection objConnection = new SqlConnection();
            SqlCommand objCommand = new SqlCommand();
            string strTitle  = "Unexpected Error",
                   strSqlErr = "",
                   strConn = "Data Source=" + this.strInstance + ";",
                   strMsg   = "An unexpected error occurred in method objCreated()\n\n";
            
            try
            {
                // A type not listed adds no Initial Catalog, so the connection uses the login's
                // default database. "Encryption" is handled here though neither list above uses
                // it.
                switch(strObjType)
                {
                    case "Database":
                        this.lblCreate.Content = "Creating database " + strObjName + " . . .";
                        strConn += "Initial Catalog=master;";
                        break;
                    case "User":
                        this.lblCreate.Content = "Creating user " + strObjName + " . . .";
                        strConn += "Initial Catalog=master;";
                        break;
                    case "Encryption" :
                        this.lblCreate.Content = "Encrypting database . . .";
                        strConn += "Initial Catalog=" + this.strDatabase + ";";
                        break;
                    case "Table":
                        this.lblCreate.Content = "Creating table " + strObjName + " . . .";
                        strConn += "Initial Catalog=" + this.strDatabase + ";";
                        break;
                    case "Procedure":
                        this.lblCreate.Content = "Creating stored procedure " + strObjName + " . . .";
                        strConn += "Initial Catalog=" + this.strDatabase + ";";
                        break;
                    case "Job":
                        this.lblCreate.Content = "Creating SQL job " + strObjName + " . . .";
                        strConn += "Initial Catalog=msdb;";
                        break;
                }//end switch

                if (strAuthenti == "WIN")
                    strConn += "Integrated Security=SSPI;";
                else
                    strConn += "User Id=" + this.strSQLAccnt + ";Password=" + this.strPassword + ";";

                // On Express editions a Job is counted as created without opening a connection.
                if (blnIsExpressEd && strObjType == "Job")
                {
                    blnIsCreated = true;
                }
                else
                {
                    objConnection.ConnectionString = strConn;
                    objConnection.Open();

                    // The script text comes from getCommand, keyed by object name and given the
                    // current text box value.
                    objCommand.CommandText = RetroLibrary.clsDBObjects.getCommand(strObjName, this.txtDBpath.Text);
                    objCommand.CommandTimeout = intSeconds;
                    objCommand.Connection = objConnection;
                    objCommand.ExecuteNonQuery();

                    objConnection.Close();

                    blnIsCreated = true;
                }//end if
            }
            catch (SqlException objSqlEx)
            {
                // SQL errors are checked in order. An Active Directory failure gives a warning and
                // false. Blocked access gets one retry with the component opened. "already exists"
                // counts as success, so a rerun moves past objects that are already there. A
                // timeout retries.
                if (objSqlEx.Message.IndexOf("SELECT SAMAccountName") > -1)
                {
                    strTitle = "Active Directory Connection";
                    strMsg = "Failed to create stored procedure 'uspSAM_Account_Name'. Unable to access the domain's (" +
                             RetroLibrary.clsDBObjects.DomainName + ") active directory, which is necessary to" +
                             " validate this stored procedure.";

                    MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else if (blnRetry && objSqlEx.Message.IndexOf("SQL Server blocked access to") > -1)
                {
                    // retried once
                    strSqlErr = extractComponent(objSqlEx.Message);

                    RetroLibrary.clsConnSettings.sqlOpAccess(this.strInstance, this.strAuthenti,
                                                             this.strSQLAccnt, this.strPassword,
                                                             strSqlErr, false);

                    blnIsCreated = objCreated(blnIsExpressEd, strObjType, strObjName, false);

                    RetroLibrary.clsConnSettings.sqlOpAccess(this.strInstance, this.strAuthenti,
                                                             this.strSQLAccnt, this.strPassword,
                                                             strSqlErr, true);
                }
                else if (objSqlEx.Message.IndexOf("already exists") > -1)
                    blnIsCreated = true;
                else if (objSqlEx.Message.StartsWith("Timeout expired"))
                {
                    // Each timeout counts and lengthens the wait by 30 seconds. For example, 30
                    // becomes 60, 90, then 120. The count is static and never reset after a
                    // success, so timeouts on different objects add up toward the prompt at 4.
                    intNumTimeouts++;
                    intSeconds += 30;

                    if (intNumTimeouts < 4)
                        blnIsCreated = objCreated(blnIsExpressEd, strObjType, strObjName);
                    else
                    {
                        strTitle = "Object " + strObjName;
                        strMsg = "The creation of this object is taking longer than expected. Do you want to continue waiting?\n\n" +
                                 "Click [Yes] to continue or click [No] to stop the process.\n\n" +
                                 "If you click [No], this object may need to be created manually. Contact Technical Support if you need assistance.";

                        // Yes is the default button. Choosing No leaves the result false, which
                        // stops the caller's loop.
                        objResult = MessageBox.Show(strMsg, strTitle, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);

                        if (objResult == MessageBoxResult.Yes)
                        {
                            // Yes resets the count, giving three more automatic retries before the
                            // next prompt, while the timeout keeps growing.
                            intNumTimeouts = 0;
                            blnIsCreated = objCreated(blnIsExpressEd, strObjType, strObjName);
                        }
                    }
                }
                else
                {
                    // The object type and name are appended so the user can see which step failed.
                    strMsg += "DESCRIPTION:\n" + objSqlEx.Message + "\n\n" + strObjType + ": " + strObjName;
                    MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception objEx)
            {
                // The exception type is shown too, because non-SQL failures carry no SQL message
                // to match against.
                strMsg += "TYPE:\n" + objEx.GetType().ToString() + "\n\nDESCRIPTION:\n" + objEx.Message;
                MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                objCommand.Dispose();
                // Runs after any recursive retry has returned, so each level of the recursion
                // disposes its own command and connection.
                objConnection.Dispose();
            }//end try

            return blnIsCreated;
        }

        /// <summary>
        /// Extracts the denied access component from the SqlException message.
        /// </summary>
        private string extractComponent(string strMsg)
        {
            // Adding 14, the length of "of component '", moves past that phrase to the first
            // character of the name. The name then runs to the next single quote. For example,
            // "... of component 'abc' because ..." gives "abc".
            int intStrtPos = strMsg.IndexOf("of component '") + 14;
            string strComponent = strMsg.Substring(intStrtPos);

            intStrtPos = strComponent.IndexOf("'");

            strComponent = strComponent.Substring(0, intStrtPos);

            return strComponent;
        }
    }//end class
}//end namespace
