using Microsoft.Win32;
using System;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Security;                          //SecureString
using System.Security.Authentication;
using System.Security.Principal;
using System.Windows;
using System.Windows.Forms;                     //cursors
using System.Xml;
using LanvoBex.Library;

namespace LanvoBex
{
    public partial class DBconfigTool : Window
    {
        //#################
        #region Properties
        //#################

        public static int intNumTimeouts = 0;
        /// <summary>
        /// Shared by every objCreated call. Each timeout adds 30 seconds and nothing here resets
        /// it, so later objects run with the longer timeout (30, 60, 90, ...).
        /// </summary>
        public static int intSeconds = 30;

        //local variables
        private int     intIndex = -1;
        private string  strAttribu = "";
        private string  strAuthTyp = "";
        private string  strDataSrc = "";
        private string  strInitCat = "";
        private string  strPasswrd = "";
        private string  strUsersID = "";
        private string  strValueOf = "";

        #endregion

        //#################
        #region Constructor
        //#################

        /// <summary>
        /// initializes components
        /// </summary>
        public DBconfigTool()
        {
            //initialize window components
            this.InitializeComponent();
        }

        #endregion

        //#################
        #region Events
        //#################

        #region Window_Loaded(object sender, RoutedEventArgs e)
        /// <summary>
        /// runs when the window opens
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string  strMsg = string.Empty;
            string  strTime = string.Empty;

            //set button caption
            btnCancel.Content = "Close";

            //prepare NTFS/Share permissions for deployment to App server(s) and/or Report server(s)
            clsIO.checkSetPermissions();
        }
        #endregion

        #region btnConSQLSvr_Click(object sender, RoutedEventArgs e)
        /// <summary>
        /// configures the firewall settings that allow SQL Server access and opens the dbconn special settings window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnConSQLSvr_Click(object sender, RoutedEventArgs e)
        {
            //prepare result
            int                 intFolderNum = 0;
            MessageBoxResult    resultAns = MessageBoxResult.None;
            string              strAddRule = "advfirewall firewall add rule name=\"";
            string              strCmd = "";
            string              strCmdFilename = "NETSH";
            string              strDBsvcCmd = string.Empty;
            string              strDirArgument = "\" dir=in action=allow program=\"";
            string              strDBsrvrPath = string.Empty;
            string              strDBbrwrPath = string.Empty;
            string              strDBsvcRule = "SeldaTec SQL Service";
            string              strDBbrwsRule = "SeldaTec SQL Browser Service";
            string              strHTTPRule = "SeldaTec WWW/80 Access";
            string              strEnaArgument = "\" enable=yes";
            string              strErr = "";
            string              strMsg = "";
            // Folders are searched in this order, and each search stops at the first folder that
            // returns a path.
            string[]            strSearchFolders = new string[] { @"C:\Program Files\Microsoft SQL Server", @"C:\Program Files (x86)\Microsoft SQL Server", @"C:\Program Files", @"C:\Program Files (x86)", @"C:\" };
            DBconnEditor        frmDBconnEditor;

            // The rules are checked in a chain. The next rule is checked only when the previous
            // one exists. The test after the chain reads the output of the last check that ran, so
            // the prompt appears if any rule in the chain is missing.
            try
            {
                //prepare result
                strDBsvcCmd = execCmdSyncly(strCmdFilename, "advfirewall firewall show rule name=\"" + strDBsvcRule + "\"");
            
                //verify rule doesn't already exist
                if (strDBsvcCmd.IndexOf("No rules match the specified criteria") == -1)
                {
                    //rule doesn't exist
                    strDBsvcCmd = execCmdSyncly(strCmdFilename, "advfirewall firewall show rule name=\"" + strDBbrwsRule + "\"");

                    //verify rule doesn't already exist
                    if (strDBsvcCmd.IndexOf("No rules match the specified criteria") == -1)
                    {
                        //rule doesn't exist
                        strDBsvcCmd = execCmdSyncly(strCmdFilename, "advfirewall firewall show rule name=\"" + strHTTPRule + "\"");
                    }
                }

                //verify rule doesn't already exist
                if (strDBsvcCmd.IndexOf("No rules match the specified criteria") > -1)
                {
                    //rule doesn't exist
                    strMsg = "SQL Server Services";
                    // Yes adds the rules, No only warns, and closing the box (Cancel) closes the
                    // wizard.
                    strErr = "Some SQL Server services may be restricted due to the Windows Firewall. To ensure proper functionality, your Firewall should allow through-put from SQL Server and its services.\n\nDo you want to allow SQL Server to have its services enabled within the Windows Firewall?";
                    resultAns = System.Windows.MessageBox.Show(strErr, strMsg, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    
                    //verify user response
                    if (resultAns == MessageBoxResult.Yes)
                    {
                        //user responded (YES) to restrict SQL Server to its services
                        using (clsIO.waitCursor wc = new clsIO.waitCursor())
                        {
                            //search for Microsoft's SQL Server service program file
                            while (strDBsrvrPath == string.Empty && intFolderNum < strSearchFolders.Length)
                            {
                                // The search state is reset before each folder is searched.
                                clsIO.prepForSearch();
                                strDBsrvrPath = clsIO.searchForFile(strSearchFolders[intFolderNum], "sqlservr.exe");
                                intFolderNum++;
                            }
                            // The folder index is reset so the browser search starts again from
                            // the first folder.
                            intFolderNum = 0;
                            while (strDBbrwrPath == string.Empty && intFolderNum < strSearchFolders.Length)
                            {
                                clsIO.prepForSearch();
                                strDBbrwrPath = clsIO.searchForFile(strSearchFolders[intFolderNum], "sqlbrowser.exe");
                                intFolderNum++;
                            }
                        }

                        //verify path found
                        if (strDBsrvrPath != "")
                        {
                            //file was found
                            strCmd = strAddRule + strDBsvcRule + strDirArgument + strDBsrvrPath + strEnaArgument;

                            //creates a firewall rule for the SQL Server service
                            using (clsIO.waitCursor wc = new clsIO.waitCursor())
                            {
                                // The program path is wrapped in quotes by strDirArgument and
                                // strEnaArgument, so paths with spaces such as Program Files stay
                                // one argument.
                                execCmdSyncly(strCmdFilename, strCmd);
                            }
                        }
                        else
                        {
                            //file was not found
                            strMsg = "SQL Server Service";
                            strErr = "Cannot create a firewall rule for the SQL Server service. This service may not be installed on this machine or it may have been installed in an unexpected location.\n\nYou may need to manually create an inbound firewall rule that allows through-put from SQL Server.";
                            System.Windows.MessageBox.Show(strErr, strMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }

                        //verify file path found
                        if (strDBbrwrPath != "")
                        {
                            //file was found
                            strCmd = strAddRule + strDBbrwsRule + strDirArgument + strDBbrwrPath + strEnaArgument;
                            
                            //create the windows firewall rule
                            using (clsIO.waitCursor wc = new clsIO.waitCursor())
                            {
                                execCmdSyncly(strCmdFilename, strCmd);
                            }
                        }
                        else
                        {
                            //file was not found
                            strMsg = "SQL Browser Service";
                            strErr = "Cannot create a firewall rule for the SQL Browser service. This service may not be installed on this machine or it may have been installed in an unexpected location.\n\nYou may need to manually create an inbound firewall rule that allows through-put from SQL Browser.";
                            System.Windows.MessageBox.Show(strErr, strMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }

                        //setup firewall rule for port 80
                        strCmd = strAddRule + strHTTPRule + "\" dir=in action=allow protocol=TCP localport=80";

                        //create firewall rule
                        using (clsIO.waitCursor wc = new clsIO.waitCursor())
                        {
                            execCmdSyncly(strCmdFilename, strCmd);
                        }
                    }
                    else if (resultAns == MessageBoxResult.No)
                    {
                        //user responded (No) to not restrict SQL Server to its services
                        strMsg = "SeldaTec Setup";
                        strErr = "Access to SQL Server services may not be allowed.\n\nThe setup of SeldaTec will continue; however, SeldaTec may not function properly due to current firewall restrictions.";
                        System.Windows.MessageBox.Show(strErr, strMsg, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    else
                    {
                        //user responded (xbox "X") to stop
                        this.Close();
                        return;
                    }
                }

                //open specialized settings editor
                frmDBconnEditor = new DBconnEditor();
                // The connection editor opens after every firewall branch, including when all
                // rules already exist.
                frmDBconnEditor.ShowDialog();
            }
            catch (NullReferenceException) { }
            catch (Exception ex)
            {
                strMsg = "Unexpected Error";
                strErr = "An unexpected error occurred after clicking button [1].\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                System.Windows.MessageBox.Show(strErr, strMsg, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        #endregion

        #region btnSecureAcct_Click(object sender, RoutedEventArgs e)
        /// <summary>
        /// creates a specialized SQL login the adequate permissions
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSecureAcct_Click(object sender, RoutedEventArgs e)
        {
            string    strMsg = "";
            string    strErr = "";

            try
            {
                //prepare result
                DBAcct  frmDBAcct = new DBAcct();

                //open database access window
                frmDBAcct.ShowDialog();

                //disable button
                btnSecureAcct.IsEnabled = false;

                //enable cancellation
                btnCancel.Content = "Cancel";
            }
            catch(NullReferenceException) { }
            catch (Exception ex)
            {
                strMsg = "Unexpected Error";
                strErr = "An unexpected error occurred after clicking button [1].\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                System.Windows.MessageBox.Show(strErr, strMsg, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        #endregion

        #region btnInitDBInstall_Click(object sender, RoutedEventArgs e)
        /// <summary>
        /// creates database objects not installable via Redgate
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnInitDBInstall_Click(object sender, RoutedEventArgs e)
        {
            //prepare result
            DBcreator   frmDBcreator;

            // The connection fields are parsed once, on first use, from
            // clsConnSettings.strPubConn.
            if (strAuthTyp == "") getConInfo();
            // Only the exact value "SSPI" selects Windows authentication. Any other value,
            // including "True", uses the SQL login and password.
            if (strAuthTyp == "SSPI")
            {
                //open database access window
                frmDBcreator = new DBcreator(strDataSrc, "dbsRetro", "WIN", "", "", "CREATE");
            }
            else
            {
                //open database access window
                frmDBcreator = new DBcreator(strDataSrc, "dbsRetro", "SQL", strUsersID, strPasswrd, "CREATE");
            }
            // The dialog is modal, so the wizard waits until database creation finishes.
            frmDBcreator.ShowDialog();
        }
        #endregion

        #region btnSpecAppSettings_Click(object sender, RoutedEventArgs e)
        /// <summary>
        /// opens the special application settings window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSpecAppSettings_Click(object sender, RoutedEventArgs e)
        {
            //prepare result
            DBsettings              frmDBsettings = new DBsettings();
            
            //open application settings configuration
            frmDBsettings.ShowDialog();
        }
        #endregion

        #region btnCmplDBInstall_Click(object sender, RoutedEventArgs e)
        /// <summary>
        /// finishes database configuration, once everything else has been setup
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCmplDBInstall_Click(object sender, RoutedEventArgs e)
        {
            //prepare result
            long    lngTimer;

            // The counter must be a long because 5,000,000,000 is larger than int.MaxValue
            // (2,147,483,647). The count runs on the UI thread, so the window does not respond
            // until it ends.
            lngTimer = 0;

            //set WaitCursor
            using (clsIO.waitCursor wc = new clsIO.waitCursor())
            {
                //disable "Finish DB Configuration" button, to prevent it from being clicked again or otherwise wasting resources
                this.btnCmplDBInstall.IsEnabled = false;

                //creates a delay to allow the deployment procedure to contact all affected report servers first
                while (lngTimer < 5000000000) { lngTimer++; }

                //delays actions, allowing the other processes to finish independently
                clsIO.delayAction(delegate { alterDB(); }, 1);
            }
        }
        #endregion

        #region btnCmplRptInstall_Click(object sender, RoutedEventArgs e)
        /// <summary>
        /// launches the wizard tool to complete the deployment of the SeldaTec app
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCmplRptInstall_Click(object sender, RoutedEventArgs e)
        {
            //prepare result
            DBreports   frmDBreports = new DBreports();

            //launch the DBReports window
            frmDBreports.ShowDialog();
        }
        #endregion

        #region btnSeldaTecmgr_Click(object sender, RoutedEventArgs e)
        /// <summary>
        /// launches SeldaTec administrator tool if SQL Server doesn't have SSRS installed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSeldaTecmgr_Click(object sender, RoutedEventArgs e)
        {
            //prepare result
            Backupsets  frmBackupsets;

            //launch the SeldaTec replacement window
            frmBackupsets = new Backupsets();
            // Shown non-modally, so the wizard stays usable while the manager is open.
            frmBackupsets.Show();
        }
        #endregion

        #region btnCancel_Click(object sender, RoutedEventArgs e)
        /// <summary>
        /// closes the tool without additional configuration
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            //prepare result
            Boolean             blnIsExpressEd = false;
            // Default is No, so pressing Enter keeps the configuration.
            MessageBoxResult    resultMsgBox = MessageBoxResult.None;
            string              strMsgCap = "Cancel";
            string              strResponse = string.Empty;
            string              strTxt = "This will stop the server-side configuration and remove the SeldaTec database.\n\nCancel the configuration now?";
            string[]            strFWRule = new string[] { @"advfirewall firewall delete rule name=""SeldaTec WWW/80 Access""", @"advfirewall firewall delete rule name=""SeldaTec SQL Browser Service""", @"advfirewall firewall delete rule name=""SeldaTec SQL Service""" };

            //"Close" or "Cancel"?
            if (btnCancel.Content.ToString() == "Close")
            {
                //close the window
                this.Close();
            }
            else
            {
                if (strAuthTyp == "") getConInfo();

                //verify db edition, with the setup's own authentication
                blnIsExpressEd = clsConnSettings.isExpressEd(strDataSrc, (strAuthTyp == "SSPI" ? "WIN" : "SQL"), strUsersID, strPasswrd);

                //prompt user
                resultMsgBox = System.Windows.MessageBox.Show(strTxt, strMsgCap, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

                //verify response
                if (resultMsgBox == MessageBoxResult.Yes)
                {
                    //remove database, settings and firewall rules
                    using (clsIO.waitCursor wc = new clsIO.waitCursor())
                    {
                        //clear connection info from SeldaTecconfig.xml
                        if (clsConnSettings.strPubConn != "")
                        {
                            //clear the DB
                            dropDB(blnIsExpressEd);

                            //clear the connection settings
                            nullConnInfo();

                            //drop the firewall rules
                            foreach (string strCmd in strFWRule)
                            {
                                // Each rule is deleted by name. The output is stored but not
                                // checked, so a missing rule does not stop the loop.
                                strResponse = execCmdSyncly("NETSH", strCmd);
                            }
                        }
                    }

                    //close the program
                    this.Close();
                }
            }     
        }
        #endregion

        #endregion

        //##########
        #region Sub
        //##########

        #region execCmdSyncly(string strFilename, string strArgs)
        /// <summary>
        /// builds a process used for the sending a command directly at the client user's PC
        /// </summary>
        /// <param name="strFilename"></param>
        /// <param name="strArgs"></param>
        /// <returns></returns>
        private string execCmdSyncly(string strFilename, string strArgs)
        {
            //prepare result
            string  strOutput = string.Empty;

            //attempt to
            try
            {
                //create a sequence of instructions used by a process
                System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo(strFilename, strArgs);
                // Output redirection needs UseShellExecute to be false. Reading to the end waits
                // for the process to close its output.
                info.RedirectStandardOutput = true;
                info.UseShellExecute = false;
                // Any failure to start the command is swallowed, and the empty string is returned.
                info.CreateNoWindow = true;

                //setup process for starting
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo = info;
                p.Start();

                //send process request
                strOutput = p.StandardOutput.ReadToEnd();
            }
            catch (Exception) { }

            //send back result
            return strOutput;
        }
        #endregion

        #region getConInfo()
        /// <summary>
        /// gets the sql connection settings from the config xml file
        /// </summary>
        private void getConInfo()
        {
            // Example: "Data Source=srv;Initial Catalog=dbsRetro;Integrated Security=SSPI" sets
            // strDataSrc to "srv", strInitCat to "dbsRetro" and strAuthTyp to "SSPI". Keys must
            // match exactly, including case and spacing.
            string[] strConInfo = clsConnSettings.strPubConn.Split(';');
            
            foreach (string strItem in strConInfo)
            {
                intIndex = strItem.IndexOf('=');
                // Entries with no '=' or with '=' as the first character are skipped. Keys that
                // are not listed below are ignored.
                if (intIndex > 0)
                {
                    strAttribu = strItem.Substring(0, intIndex);
                    // The value is everything after the first '=', so a value that contains '='
                    // stays whole.
                    strValueOf = strItem.Substring(intIndex + 1);
                    switch (strAttribu)
                    {
                        case "Data Source":
                            strDataSrc = strValueOf;
                            break;
                        case "Initial Catalog":
                            strInitCat = strValueOf;
                            break;
                        case "Integrated Security":
                            strAuthTyp = strValueOf;
                            break;
                        case "User Id":
                            strUsersID = strValueOf;
                            break;
                        case "Password":
                            strPasswrd = strValueOf;
                            break;
                    }
                }
            }
        }
        #endregion

        #region alterDB()
        /// <summary>
        /// finishes database configuration, by creating outstanding database objects
        /// </summary>
        private void alterDB()
        {
            //prepare results
            bool        blnIsExpressEd = false;
            int         intObjWrn = 0;
            string      strCapOk = "Completed Database Install";
            string      strFailedTxt = string.Empty;
            string      strOk = "Final installation of the database has completed successfully. You are now ready to install the SeldaTec reports.";
            string[,]   strDBobj;
            
            //verify content
            if (strAuthTyp == "") getConInfo();
            // Only the exact value "SSPI" selects Windows authentication. Every other value uses
            // the SQL credentials.
            if (strAuthTyp == "SSPI")
            {
                //verify SQL Server edition
                blnIsExpressEd = clsConnSettings.isExpressEd(strDataSrc, "WIN", "", "");
            }
            else
            {
                //verify SQL Server edition
                blnIsExpressEd = clsConnSettings.isExpressEd(strDataSrc, "SQL", strUsersID, strPasswrd);
            }

            //create database objects
            strDBobj = new string[,] { 
                                        { "Procedure", "uspCount_Num_New_BackupSets", "Number of New Backups Sets" },
                                        { "Procedure", "uspFetch_BackupSets_by_Date", "Backup Sets by Date" },
                                        { "Procedure", "uspGet_New_BegDate", "Get Begin Date" },
                                        { "Procedure", "uspInsert_New_Client_and_Creds", "New Clients" },
                                        { "Job", "Check_for_New_Backupsets", "Check for New Backup Sets" }
                                     };

            //verify that DB was created
            for (int intDBobj = 0; intDBobj < strDBobj.GetLength(0); intDBobj++)
            {
                //was obj created?
                if (objCreated(blnIsExpressEd, strDBobj[intDBobj, 0], strDBobj[intDBobj, 1], strDBobj[intDBobj, 2]))
                {
                    //verified
                }
                else
                {
                    //not created
                    intObjWrn += 1;
                    // Example line: a tab, then "Procedure:    New Clients", then a newline.
                    strFailedTxt += "\t" + strDBobj[intDBobj, 0] + ":    " + strDBobj[intDBobj, 2] + "\n";
                }
            }

            //verify if there are any unsuccessful objects
            if (intObjWrn > 0)
            {
                //one or more objects weren't created
                strFailedTxt = "The tool by-passed the creation of the following " + intObjWrn.ToString() + " (of " + strDBobj.GetLength(0).ToString() + ") database objects:\n\n" + strFailedTxt + "\n";
            }

            //hide button
            btnCmplDBInstall.Visibility = Visibility.Hidden;

            //re-enable cancellation
            btnCancel.IsEnabled = true;

            //did we encounter any errors?
            if (strFailedTxt != "")
            {
                //one or more objects could not be created
                strOk = "The tool has finished processing the final step. " + strFailedTxt + "Reasons for by-passing these objects may be due to limitations with SQL Server Express Edition, lack of connectivity to the network or domain, insufficient permissions to Active Directory, etc.\n\nDespite the by-passed objects, you may be able to continue with the installation of SeldaTec.\n\nIf you need further assistance, please contact BRARENIA Support.";
            }

            //notify that the "Finish DB Config" button has completed its config successfully
            System.Windows.MessageBox.Show(strOk, strCapOk, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            
            //verify SQL Server version, in order to determine which button to enable
            if (sqlVerNum() >= 10.5)
            {
                //enable SeldaTec reports button
                this.btnCmplRptInstall.IsEnabled = true;
            }
            else
            {
                //enable SeldaTec admin w/out SSRS button
                this.btnSeldaTecmgr.IsEnabled = true;
            }
        }
        #endregion

        #region objCreated(bool blnIsExpressEd, string strObjType, string strObjName)
        /// <summary>
        /// finishes the deployment server by creating a database subroutine
        /// </summary>
        /// <param name="blnIsExpressEd"></param>
        /// <param name="strObjType"></param>
        /// <param name="strObjName"></param>
        private Boolean objCreated(Boolean blnIsExpressEd, string strObjType, string strObjName, string strObjFriendly)
        {
            //prepare result
            Boolean             blnSuccessThis = false;
            MessageBoxResult    msgResult = MessageBoxResult.None;
            SqlConnection       objSQLconn = new SqlConnection();
            SqlCommand          objSQLcmd = new SqlCommand();
            string              strErrCap = "Unexpected Error";
            // The domain name appears only in the Active Directory message. Empty shows as
            // "unknown".
            string              strDomain = clsDBObjects.DomainName;
            string              strConn = "Data Source=" + strDataSrc + ";";
            string              strErrTxt = "An unexpected error occurred in method objCreated()\n\n";

            try
            {
                //build the connection string
                switch (strObjType)
                {
                    case "Database":
                        // Server-level objects connect to master, Agent jobs connect to msdb, and
                        // everything else connects to the configured catalog. An unlisted type
                        // gets no catalog.
                        strConn += "Initial Catalog=master;";
                        break;
                    case "User":
                        strConn += "Initial Catalog=master;";
                        break;
                    case "Table":
                        strConn += "Initial Catalog=" + strInitCat + ";";
                        break;
                    case "Procedure":
                        strConn += "Initial Catalog=" + strInitCat + ";";
                        break;
                    case "Job":
                        strConn += "Initial Catalog=msdb;";
                        break;
                    case "Encryption":
                        strConn += "Initial Catalog=" + strInitCat + ";";
                        break;
                    default:
                        break;
                }
                // Only "SSPI" uses Windows authentication. Other values send the parsed user id
                // and password.
                if (strAuthTyp == "SSPI")
                {
                    //use Windows Auth
                    strConn += "Integrated Security=SSPI;";
                }
                else
                {
                    //use SQL Auth
                    strConn += "User Id=" + strUsersID + ";Password=" + strPasswrd + ";";
                }

                //verify object type
                if (blnIsExpressEd && strObjType == "Job")
                {
                    //nothing to do on this object type with SQL Express
                    blnSuccessThis = true;
                }
                else
                {
                    //we can try to create this object
                    using (clsIO.waitCursor wc = new clsIO.waitCursor())
                    {
                        //open connection
                        objSQLconn.ConnectionString = strConn;
                        objSQLconn.Open();

                        //build SQL command
                        objSQLcmd.CommandText = clsDBObjects.getCommand(strObjName, "");
                        // Uses the shared, growing timeout, so retries after a timeout wait
                        // longer.
                        objSQLcmd.CommandTimeout = intSeconds;
                        objSQLcmd.Connection = objSQLconn;
                        // "Already exists" errors are caught below and counted as success, so
                        // running again over an existing database is tolerated.
                        objSQLcmd.ExecuteNonQuery();

                        //close connection
                        objSQLconn.Close();

                        //update status on success
                        blnSuccessThis = true;
                    }
                }
            }
            catch (SqlException ex)
            {
                //verify if this is our "expected error"
                if (ex.Message.IndexOf("SELECT SAMAccountName") > -1)
                {
                    //announce domain name
                    if (strDomain == string.Empty) strDomain = "unknown";

                    //set leader text
                    strErrCap = "Active Directory Connection";

                    //set body text
                    strErrTxt = "Failed to create the stored procedure '" + strObjFriendly + "'. Unable to access the domain's (" + strDomain + ") active directory, which is necessary to validate this procedure.\n\nThis is expected behavior if you chose to use local groups, instead of Domain Users.";

                    //notify user
                    System.Windows.MessageBox.Show(strErrTxt, strErrCap, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else if (ex.Message.IndexOf("SQL Server blocked access to") > -1)
                {
                    //prepare result
                    string  strComponentActual = extractComponent(ex.Message);

                    //disable port
                    clsConnSettings.sqlOpAccess(strDataSrc, (strAuthTyp == "SSPI" ? "WIN" : strAuthTyp), strUsersID, strPasswrd, strComponentActual, false);

                    //recursive call after opening access
                    blnSuccessThis = objCreated(blnIsExpressEd, strObjType, strObjName, strObjFriendly);

                    //reset port
                    clsConnSettings.sqlOpAccess(strDataSrc, (strAuthTyp == "SSPI" ? "WIN" : strAuthTyp), strUsersID, strPasswrd, strComponentActual, true);
                }
                else if (ex.Message.IndexOf("already exists") > -1)
                {
                    //object is already created
                    blnSuccessThis = true;
                }
                else if (ex.Message.StartsWith("Timeout expired"))
                {
                    //continue
                    intNumTimeouts += 1;

                    //add 30 seconds to space out contact
                    intSeconds += 30;

                    // Timeouts 1 to 3 retry automatically with timeouts of 60, 90 and 120 seconds.
                    // The fourth asks the user. The count is static and not reset on success, so a
                    // later object can reach the prompt sooner.
                    if (intNumTimeouts < 4)
                    {
                        blnSuccessThis = objCreated(blnIsExpressEd, strObjType, strObjName, strObjFriendly);
                    }
                    else
                    {
                        //take it up with the user
                        strErrCap = "Object " + strObjName;
                        strErrTxt = "The creation of this object is taking longer than expected. Do you want to continue waiting?\n\nClick [Yes] to continue or click [No] to stop the process.\n\nIf you click [No], this object may need to be created manually. Contact Technical Support if you need assistance.";
                        msgResult = System.Windows.MessageBox.Show(strErrTxt, strErrCap, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);

                        if (msgResult == MessageBoxResult.Yes)
                        {
                            // Yes starts a new batch of three automatic retries. No leaves the
                            // object counted as not created.
                            intNumTimeouts = 0;
                            blnSuccessThis = objCreated(blnIsExpressEd, strObjType, strObjName, strObjFriendly);
                        }
                    }
                }
                else
                {
                    //general sql error
                    strErrTxt += "DESCRIPTION:\n" + ex.Message + "\n\n" + strObjType + ": " + strObjName;

                    //notify user
                    System.Windows.MessageBox.Show(strErrTxt, strErrCap, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch (Exception ex)
            {
                //general unexpected error
                strErrTxt += "TYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;

                //notify user
                System.Windows.MessageBox.Show(strErrTxt, strErrCap, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                //release resources
                objSQLcmd.Dispose();
                // Both objects are disposed on every path, including after a recursive retry has
                // used its own connection.
                objSQLconn.Dispose();
            }

            //send back result
            return blnSuccessThis;
        }
        #endregion

        #region extractComponent(string strMsg)
        /// <summary>
        /// parses the SQL error message which contains the component needed to manage
        /// </summary>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        private string extractComponent(string strMsg)
        {
            //prepare result
            int     intIndex = strMsg.IndexOf("of component '") + "of component '".Length;
            // Reads the text that follows "of component '" in the SQL error message.
            string  strReply = strMsg.Substring(intIndex);
            
            intIndex = strReply.IndexOf("'");
            strReply = strReply.Substring(0, intIndex);

            return strReply;
        }
        #endregion

        #region dropDB(bool blnIsExpressEd)
        /// <summary>
        /// drops the dbRetro database and the associated user login
        /// </summary>
        /// <param name="blnIsExpressEd"></param>
        private void dropDB(Boolean blnIsExpressEd)
        {
            //prepare result
            SqlConnection   objSQLconn = new SqlConnection();
            SqlCommand      objSQLcmd = new SqlCommand();
            string          strErrTtl = "";
            string          strErrTxt = "";
            string          strConn = "Data Source=" + strDataSrc + ";Initial Catalog=master;";

            try
            {
                //build connection string
                if (strAuthTyp == "SSPI")
                {
                    //use Windows authorization
                    strConn += "Integrated Security=SSPI;";
                }
                else
                {
                    //use SQL authorization
                    strConn = strConn + "User Id=" + strUsersID + ";Password=" + strPasswrd + ";";
                }

                //build connection
                objSQLconn.ConnectionString = strConn;
                objSQLconn.Open();
                objSQLcmd.Connection = objSQLconn;

                //drop the objects
                if (blnIsExpressEd == false)
                {
                    //delete job
                    objSQLcmd.CommandText = "IF EXISTS (SELECT * FROM msdb.dbo.sysjobs WHERE name = N'Check_for_New_Backupsets') EXEC msdb.dbo.sp_delete_job @job_name = N'Check_for_New_Backupsets'";
                    // The Agent job is deleted first, and only on non-Express servers, because
                    // Express has no Agent. The login and the database follow in order; a job or
                    // login that was never created is skipped.
                    objSQLcmd.ExecuteNonQuery();
                }

                //delete login
                objSQLcmd.CommandText = "IF EXISTS (SELECT * FROM sys.server_principals WHERE name = N'SeldaTecUser') DROP LOGIN SeldaTecUser";
                // The login is dropped before the database. If the database drop fails, the login
                // is already gone.
                objSQLcmd.ExecuteNonQuery();

                //drop database
                objSQLcmd.CommandText = "DROP DATABASE dbsRetro";
                objSQLcmd.ExecuteNonQuery();
                objSQLconn.Close();
            }
            catch (SqlException ex)
            {
                //verify specific type of error
                if (ex.Message.IndexOf("Cannot drop database") > -1)
                {
                    //verify db is not in use
                    objSQLcmd.CommandText = "ALTER DATABASE dbsRetro SET SINGLE_USER WITH ROLLBACK IMMEDIATE DROP DATABASE dbsRetro";
                    // SINGLE_USER WITH ROLLBACK IMMEDIATE disconnects other sessions and rolls
                    // back their work, so the second drop can proceed on the same open connection.
                    objSQLcmd.ExecuteNonQuery();
                    objSQLconn.Close();
                }
                else
                if (ex.Message.IndexOf("A network-related or instance-specific error occurred") > -1)
                {
                    //database server may be dead
                    objSQLconn.Close();
                }
                else
                {
                    //SQL exception
                    strErrTtl = "SQL Error";
                    strErrTxt = "The following SQL error occurred in method dropDB().\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                    System.Windows.MessageBox.Show(strErrTxt, strErrTtl, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch (Exception ex)
            {
                //unexpected error
                strErrTtl = "Unexpected Error";
                strErrTxt = "The following unexpected error occurred in method dropDB().\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                System.Windows.MessageBox.Show(strErrTxt, strErrTtl, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                //release resources
                objSQLcmd.Dispose();
                objSQLconn.Dispose();
            }
        }
        #endregion

        #region nullConnInfo()
        /// <summary>
        /// resets the config xml to its uninitializationized status
        /// </summary>
        private void nullConnInfo()
        {
            //prepare result
            string                  strErrorTitle = "";
            string                  strErrorText = "";
            string                  strFilename = clsAppSettings.appPath() + "\\SeldaTecconfig.xml";
            XmlDocument             Doc = new XmlDocument();

            // Order matters here. The file is decrypted, the five connection keys are cleared, and
            // then it is encrypted again. Stopping midway can leave it unencrypted.
            try
            {
                //read file content
                Doc = clsCryptos.accessXML("Decrypt", strFilename, true);

                //clear out xml
                clsConnSettings.setConn(strFilename, "DataSource", null);
                clsConnSettings.setConn(strFilename, "Database", null);
                clsConnSettings.setConn(strFilename, "Authentication", null);
                clsConnSettings.setConn(strFilename, "UserID", null);
                clsConnSettings.setConn(strFilename, "Password", null);

                //save in accordance with project settings
                Doc = clsCryptos.accessXML("Encrypt", strFilename, true);
            }
            catch (NullReferenceException ex)
            {
                //initialize
                strErrorTitle = "Null Reference";
                strErrorText = "A null reference occurred in the nullConnInfo() method.";

                //not-initializations are typical if user sending a retractConn() request, in order to generate a new config file
                if (ex.Message.IndexOf("Object reference not set to an instance of an object") == -1)
                {
                    //send message with message
                    strErrorText += "\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                    System.Windows.MessageBox.Show(strErrorText, strErrorTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch (Exception ex)
            {
                //unhandled exception
                strErrorTitle = "Unexpected Error";
                strErrorText = "An unexpected error occurred in method nullConnInfo().\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                System.Windows.MessageBox.Show(strErrorText, strErrorTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        #endregion

        #region sqlVerNum()
        /// <summary>
        /// reads the ProductVersion property associated with the server that hosts the seldatec database
        /// </summary>
        /// <returns></returns>
        private double sqlVerNum()
        {
            //initialize
            double          dblVersion = 0;
            SqlConnection   objSQLconn = new SqlConnection();
            SqlCommand      objSQLcmd = new SqlCommand();
            SqlDataReader   objSQLdtrd = null;
            string          strPropVal = string.Empty;

            //open connection
            objSQLconn.ConnectionString = clsConnSettings.strPubConn;
            // This uses the stored connection string directly, not the parsed fields.
            objSQLconn.Open();

            //build sql statement
            objSQLcmd.CommandText = "SELECT SERVERPROPERTY('ProductVersion') AS SQLVer";
            objSQLcmd.Connection = objSQLconn;
            objSQLdtrd = objSQLcmd.ExecuteReader();
            objSQLdtrd.Read();

            //get version number
            //SQL 6.X	=	6.00
            //SQL 7.X	=	7.00
            //SQL 2000	=	8.00
            //SQL 2005	=	9.00
            //SQL 2008	=	10.00
            //SQL 2008 R2	=	10.50
            //SQL 2012	=	11.00
            strPropVal = objSQLdtrd.GetSqlString(0).Value.Substring(0, 4);
            // The first four characters of ProductVersion become the number. Example:
            // "10.50.1600.1" gives "10.5" and 10.5, and "9.00.5000" gives 9.0. InvariantCulture
            // makes '.' parse on any locale.
            dblVersion = double.Parse(strPropVal, System.Globalization.CultureInfo.InvariantCulture);

            //release resources
            objSQLdtrd.Close();
            objSQLconn.Close();
            objSQLdtrd.Dispose();
            objSQLcmd.Dispose();
            objSQLconn.Dispose();

            //send back result
            return dblVersion;
        }
        #endregion

        #endregion
    }
}
