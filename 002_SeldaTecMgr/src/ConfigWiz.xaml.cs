/*
 * Runs the setup wizard. On load it gives the Everyone group modify rights on two settings files
 * beside the executable. Its buttons then open the connection editor, the database creation step,
 * the settings editor, and a final step that creates stored procedures and a job. The creation and
 * final steps use server, catalog and credentials that getConInfo parses from
 * clsConnSettings.strPubConn into instance fields, and they parse only while strAuthTyp is still
 * empty. alterDB walks a fixed table of objects and calls objCreated for each one, which opens its
 * own connection, runs the command text from clsDBObjects.getCommand, and retries recursively on
 * blocked components and timeouts. Two static counters carry timeout state across every object and
 * every wizard instance.
 */
using System;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.ServiceModel;
using System.Diagnostics;
using RetroLibrary;

namespace SeldaTecMgr
{
    /// <summary>
    /// Interaction logic for ConfigWiz.xaml
    /// </summary>
    public partial class ConfigWiz : Window
    {
        #region INSTANTIATE VARIABLES
        
        /// <summary>
        /// Static, so the count is shared by every wizard instance and every object created in the
        /// process; objCreated resets it only when the user chooses to keep waiting, never after a
        /// success.
        /// </summary>
        public static int intNumTimeouts = 0;       //Keeps track of the number of times the atempt to create a db object results in a timeout
        /// <summary>
        /// Used as the command timeout in objCreated; it is never lowered, so once raised, later
        /// objects also get the longer limit.
        /// </summary>
        public static int intSeconds = 30;          //By default, time out occurs after 30 seconds of failed attempt to create a db object. Each timeout extends this time by 30 seconds
        
        int intIndex = -1;                          //Used to track which atribute that the processed connection property is in
        string strAttribu = "";                     //Connection property used for evaluation in loop (getConInfo())
        /// <summary>
        /// These fields stay empty until getConInfo runs, and callers test strAuthTyp for empty to
        /// decide whether to parse, so a connection string with no Integrated Security entry is
        /// parsed again on every call.
        /// </summary>
        string strAuthTyp = "";                     //Database authentication type (SQL or  Windows)
        string strDataSrc = "";                     //Name of current Database instance
        string strInitCat = "";                     //Name of current Database
        string strPasswrd = "";                     //User password
        string strUsersID = "";                     //User Log-in ID for Database
        string strValueOf = "";                     //The value for the connection string property selected for evaluation in loop (getConInfo())
         
        #endregion
     
        /// <summary>
        /// Constructor Method
        /// </summary>
        public ConfigWiz()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Executed when the window is loaded.
        /// Check the permissions of the Manager's files to ensure there is at least one enabled ACE with target attribute of Everyone.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A failure is reported as a warning only, and the rest of the wizard stays usable.
            try
            {
                checkSetPermissions();
            }
            catch (Exception err)
            {
                // e.g. the wizard runs without the right to change the files' access lists
                MessageBox.Show("The access rights of the Manager's files could not be set.\n\nDESCRIPTION:\n" + err.Message, "Permissions", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Opens the connection string editor
        /// </summary>
        /// <param name="sender">Button [Change Connection String Information]</param>
        /// <param name="e"></param>
        private void btnConSQLSvr_Click(object sender, RoutedEventArgs e)
        {
            //INSTANTIATE VARIABLES
            string strHeader = "";
            string strMessag = "";
            
            // A NullReferenceException from the editor is ignored without a message; any other
            // error is shown with its type and description.
            try
            {
                //CALL THE OBJECT THAT OPENS THE EDITOR
                ConnectionEditor objConnection = new ConnectionEditor();
                
                //OPEN THE CONNECTION STRING EDITOR AS A MODAL WINDOW
                objConnection.ShowDialog();

                // Both buttons are disabled once the modal editor closes, whatever the user did in
                // it.
                btnConSQLSvr.IsEnabled = false;
                btnClose.IsEnabled = false;
            }
            catch (System.NullReferenceException)
            {
            }
            catch (Exception err)
            {
                strHeader = "Unexpected Error";

                strMessag = "An unexpected error occurred in the event btnConSQLSvr_Click().";
                strMessag +="\n\nTYPE:\n"        + err.GetType().ToString();
                strMessag +="\n\nDESCRIPTION:\n" + err.Message;

                MessageBox.Show(strMessag, strHeader, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Create or alter database tables
        /// </summary>
        /// <param name="sender">Button [Initialize Database]</param>
        /// <param name="e"></param>
        private void btnInitDBInstall_Click(object sender, RoutedEventArgs e)
        {
            string strExpireDate;
            CreateDB ERSCreate;

            //SET EXPIRATION DATE
            DateTime dtmCurrDat = DateTime.Now;
            // The expiry is 45 days after the local current day, so a run on the 1st of a 31-day
            // month lands on the 15th of the next month.
            dtmCurrDat = dtmCurrDat.AddDays(45);

            // ToShortDateString uses the current culture, so the stored text follows the machine's
            // regional settings.
            strExpireDate = dtmCurrDat.ToShortDateString();
            // This call happens before any database work, so it runs even if the later windows are
            // cancelled or fail.
            clsCryptos.updateShift("Expiration", strExpireDate);

            //COLLECT THE SQL ACCOUNT THAT CREATE LOGIN USES
            new DBAcct().ShowDialog();

            // Parses the connection string only if no authentication type has been read yet.
            if (strAuthTyp == "") getConInfo();

            // Only the exact value SSPI selects Windows authentication with empty credentials; any
            // other value, including True or an empty one, passes the stored user id and password
            // with SQL.
            if (strAuthTyp == "SSPI")
            {
                ERSCreate = new CreateDB(strDataSrc, 
                                         strInitCat, 
                                         "WIN", "", "", //SECURITY PARAMETERS
                                         "CREATE");     //ACTIVITY PARAMETERS
            }
            else
            {
                ERSCreate = new CreateDB(strDataSrc, 
                                         strInitCat, 
                                         "SQL", strUsersID, strPasswrd, //SECURITY PARAMETERS
                                         "CREATE");                     //ACTIVITY PARAMETERS
            }

            // CreateDB is shown modally, so this handler returns only after that window closes.
            ERSCreate.ShowDialog();
        }

        /// <summary>
        /// Modify specific applications setting, like SMTP
        /// </summary>
        /// <param name="sender">Button [Edit Application Settings]</param>
        /// <param name="e"></param>
        private void btnSpecAppSettings_Click(object sender, RoutedEventArgs e)
        {
            ERSsettings ERSset = new ERSsettings();
            
            ERSset.ShowDialog();
        }

        /// <summary>
        /// Attempt to create database objects (SPROC, JOBS)
        /// </summary>
        /// <param name="sender">Button [Finalize Installation]</param>
        /// <param name="e"></param>
        private void btnCmplDBInstall_Click(object sender, RoutedEventArgs e)
        {
            string strHeader = "Configuration Wizard";
            string strMessag = "The configuration wizard has completed successfully. SeldaTec is now ready to be used.\n\nClose the Configuration Wizard and click the icon for SeldaTec Manager.";
            string strFeedbk = "";

            // The button is disabled before the slow work and hidden afterwards, so the final step
            // runs at most once per wizard window; this is the only place in this window that
            // enables Close again.
            btnCmplDBInstall.IsEnabled = false;

            //ATTEMPT TO CREATE DATABASE OBJECTS (SPROC, JOBS)
            strFeedbk = alterDB();

            btnCmplDBInstall.Visibility = Visibility.Hidden;
            btnClose.IsEnabled = true;

            // alterDB returns an empty string when every object was created, already existed or
            // was by-passed, and the success text then stays; otherwise its list of failures is
            // wrapped in the longer explanation.
            if (strFeedbk != "")
            {
                strMessag  = "The configuration wizard has finished processing the final step. ";
                strMessag += strFeedbk;
                strMessag += "Reasons for by-passing these objects may be due to limitation with SQL Server Express Edition, lack of connectivity to a network Domain, insufficient permissions to an Active Directory, and more.\n\n";
                strMessag += "Despite the by-passed objects, SeldaTec may still be capable of operating. Close the configuration wizard and click the icon for SeldaTec Manager.\n\n";
                strMessag += "If you need further assistance, please contact SynoVo Solutions technical support.";
            }

            // The same information box is shown in both cases; only its text differs.
            MessageBox.Show(strMessag, strHeader, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Close the configuration wizard
        /// </summary>
        /// <param name="sender">Button [Close]</param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region CUSTOM METHODS

        /// <summary>
        /// Check if the Manager's files have an ACE under permission set to Everyone with Modify rights;
        /// Add appropriate ACE if one does not exist
        /// </summary>
        private void checkSetPermissions()
        {
            // Every user may change the Manager's files beside the program, not the program
            // folder, so nobody but an administrator can replace the program's files.
            foreach (string strFile in new string[] { "RetroMGRconfig.xml", "ERSshift.xml" })
            {
                bool blnIsDefaulted = false;

                // The files are looked up next to the running executable, not in the working
                // directory.
                string strFilePath = Process.GetCurrentProcess().MainModule.FileName;
                strFilePath = System.IO.Path.GetDirectoryName(strFilePath) + "\\" + strFile;
                // GetAccessControl throws if a file is missing, which ends the loop and leads to
                // the warning in Window_Loaded.
                System.Security.AccessControl.FileSecurity fileSec = System.IO.File.GetAccessControl(strFilePath);
                
                // Both explicit and inherited rules are read as account names, so a matching
                // inherited rule also counts.
                foreach (System.Security.AccessControl.FileSystemAccessRule ACE in fileSec.GetAccessRules(true, true, typeof(System.Security.Principal.NTAccount)))
                {
                    // The test compares the enum text exactly: it needs an Allow rule for Everyone
                    // with only Modify and Synchronize and no inheritance or propagation flags, so
                    // a rule with wider rights such as FullControl does not match.
                    if (ACE.IdentityReference.Value == "Everyone"                     &&
                        ACE.FileSystemRights.ToString() == "Modify, Synchronize"      &&
                        ACE.InheritanceFlags.ToString() == "None" &&
                        ACE.PropagationFlags.ToString() == "None" &&
                        ACE.AccessControlType.ToString() == "Allow")
                    {
                        blnIsDefaulted = true;
                    }
                }

                if (!blnIsDefaulted)
                {
                    // WorldSid is the well-known SID of the Everyone group, so the new rule does
                    // not depend on the account name's spelling.
                    System.Security.Principal.SecurityIdentifier NewSI = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null);

                    // Modify already includes Write and ReadAndExecute, so the combined rights
                    // read back as Modify, Synchronize, and the check above finds this rule on the
                    // next run.
                    fileSec.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(NewSI,
                                (System.Security.AccessControl.FileSystemRights.Write | System.Security.AccessControl.FileSystemRights.ReadAndExecute | System.Security.AccessControl.FileSystemRights.Modify | System.Security.AccessControl.FileSystemRights.Synchronize),
                                System.Security.AccessControl.InheritanceFlags.None,
                                System.Security.AccessControl.PropagationFlags.None,
                                System.Security.AccessControl.AccessControlType.Allow));
                
                    // Until this call the rule exists only in the in-memory security object.
                    System.IO.File.SetAccessControl(strFilePath, fileSec);
                }
            }
        }

        #region GET CONNECTION STRING PROPERTIES
        /// <summary>
        /// Parse the established connection string and store the properties used to connect to the instance.
        /// To add additional properties to the overall search, simply add an additional 
        /// <code> case </code> to the <code> switch </code> structure and then store the new value in the corresponding class variable
        /// </summary>
        private void getConInfo()
        {
            //PARSE CONNECTION STRING
            string[] strSplit = clsConnSettings.strPubConn.Split(';');

            //STEP THROUGH CONNECTION STRING
            foreach (String strTmp in strSplit)
            {
                //FIND CONNECTION PARAMS
                intIndex = strTmp.IndexOf('=');

                // Pieces with no '=' or with '=' first are skipped, including the empty piece
                // after a trailing ';'.
                if (intIndex > 0)
                {
                    // Only the first '=' splits the piece, so a value may itself contain '='; for
                    // example, Password=a=b stores a=b.
                    strAttribu = strTmp.Substring(0, intIndex);
                    strValueOf = strTmp.Substring(intIndex + 1);

                    // Keys must match exactly, with the same case and no trimming, so User ID or a
                    // space before '=' is ignored and that field keeps its earlier value.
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

        /// <summary>
        /// Step through array objects and attempt to create objects, log any that failed
        /// </summary>
        /// <returns>String of unmet objects - for user feedback</returns>
        private string alterDB()
        {
            #region INSTANTIATE VARIABLES

            bool blnIsExpressEd = false;
            int intFaildCt = 0;
            string strRetVal = string.Empty;
            string[,] strObjAry;

            #endregion
           
            //GET INSTANCE INFO
            if (strAuthTyp == "") getConInfo();
          
            //DETERMINE IF HOSTING SERVER IS EXPRESS EDITION
            if (strAuthTyp == "SSPI")
            {
                // Express detection uses the same login as object creation: WIN with empty
                // credentials for SSPI, and otherwise SQL with the stored user and password.
                blnIsExpressEd = clsConnSettings.isExpressEd(strDataSrc,
                                                             "WIN",
                                                             "",
                                                             "");
            }
            else
            {
                blnIsExpressEd = clsConnSettings.isExpressEd(strDataSrc,
                                                             "SQL",
                                                             strUsersID,
                                                             strPasswrd);
            }
              
            //ATTEMPT TO CREATE DB OBJECTS
            strObjAry = new string[4, 3]; 
            // Each row holds the type, the name passed to clsDBObjects.getCommand, and the
            // friendly text for the failure list; the type also picks the catalog in objCreated.
            strObjAry[0, 0] = "Procedure";
            strObjAry[0, 1] = "uspCount_Num_New_BackupSets";
            strObjAry[0, 2] = "Number of New Backups Sets";
                 
            strObjAry[1, 0] = "Procedure";
            strObjAry[1, 1] = "uspFetch_BackupSets_by_Date";
            strObjAry[1, 2] = "Backup Sets by Date";
                  
            strObjAry[2, 0] = "Procedure";
            strObjAry[2, 1] = "uspInsert_New_Client_and_Creds";
            strObjAry[2, 2] = "New Clients";

            strObjAry[3, 0] = "Job";
            strObjAry[3, 1] = "Check_for_New_Backupsets";
            strObjAry[3, 2] = "Check for New Backup Sets";

            // The bound 4 must match the row count of strObjAry and the total in the message below
            // whenever rows are added.
            for (int I = 0; I < 4; I++)
            {
                //CREATE OBJECT
                if (objCreated(blnIsExpressEd, strObjAry[I, 0], strObjAry[I, 1], strObjAry[I, 2])) 
                {
                }
                else
                {
                    intFaildCt += 1;
                   
                    // Each failure adds a tab-indented line, for example a tab, then "Job:
                    // Check for New Backup Sets" and a newline.
                    strRetVal += "\t" + strObjAry[I, 0] + ":    " + strObjAry[I, 2] + "\n";
                }
            }

            if (intFaildCt > 0)
            {
                // With two failures the result starts "The wizard by-passed the creation of the
                // following 2 (of 4) database objects:", then a blank line, the listed lines and a
                // final newline; with no failures it stays empty.
                strRetVal = "The wizard by-passed the creation of the following " + intFaildCt.ToString() + " (of " + 4.ToString() + ") database objects:\n\n" + strRetVal + "\n";
            }

            return strRetVal;
        }
        
        /// <summary>
        /// Attempt to create an intermediary object used for system optimization
        /// </summary>
        /// <param name="blnIsExpressEd">Is the instance Express edition?</param>
        /// <param name="strObjType">Type of object (Database, User, Table, Procedure, Job, Encryption)</param>
        /// <param name="strObjName">Generic name of the database object that will be created</param>
        /// <param name="strObjFriendly">Friendly name of the object, used in messages</param>
        /// <returns>True if the object was created, already exists or was by-passed on Express edition</returns>
        private bool objCreated(bool blnIsExpressEd, string strObjType, string strObjName, string strObjFriendly)
        {
            #region INSTANTIATE VARIABLES

            bool blnRetVal = false;                     //Overall confirmation of success/failure (also used as flag for conditional flow control)
            System.Windows.MessageBoxResult result = System.Windows.MessageBoxResult.None;

            SqlConnection objConn = new SqlConnection();   
            SqlCommand objComd = new SqlCommand();

            string strHeader = "Unexpected Error";      //Log-friendly message header, unique to this method
            string strExtCmp = "";                      //Used to strip out the component not yet effected by the change in permission settings
            // The connection string is built by hand from the parsed fields, starting with the
            // server; the catalog and credentials are appended below.
            string strInstCn = "Data Source=" + strDataSrc + ";";  //Connection string builder
            string strDomain = clsDBObjects.DomainName; //Used to orient the developer if the reason for failure has to do with access to the domain
            string strMessag = "An unexpected error occurred in method objCreated()\n\n";

            #endregion
             
            try
            {
                //SET THE CATALOG THAT HOLDS THE OBJECT TYPE
                switch (strObjType)
                {
                    // Database and User use master; Table, Procedure and Encryption use the
                    // configured catalog; Job uses msdb; an unknown type adds no catalog.
                    case "Database": 
                        strInstCn += "Initial Catalog=master;";
                        break;

                    case "User":
                        strInstCn += "Initial Catalog=master;";  
                        break;
                        
                    case "Table":
                        strInstCn += "Initial Catalog=" + strInitCat + ";"; 
                        break;

                    case "Procedure":
                        strInstCn += "Initial Catalog=" + strInitCat + ";"; 
                        break;

                    case "Job":
                        strInstCn += "Initial Catalog=msdb;"; 
                        break;

                    case "Encryption": 
                        strInstCn += "Initial Catalog=" + strInitCat + ";"; 
                        break;
                }
                    
                // As in the other methods, only SSPI selects Windows authentication; otherwise the
                // stored user id and password are appended.
                if (strAuthTyp == "SSPI") strInstCn += "Integrated Security=SSPI;";
                else                      strInstCn += "User Id=" + strUsersID + ";"
                                                     + "Password=" + strPasswrd + ";"; 
                
                //-----------------------------------------------
                //JOBS ARE BY-PASSED ON SQL SERVER EXPRESS EDITION
                //-----------------------------------------------
                if (blnIsExpressEd && strObjType == "Job")
                {
                    // Jobs on Express are reported as successful without connecting, so they never
                    // appear in the failure list.
                    blnRetVal = true;
                }
                else
                {
                    //SET WINDOW CURSOR TO BUSY
                    RetroLibrary.clsMousePointers.waitCursor cursBsy = new RetroLibrary.clsMousePointers.waitCursor();

                    // This inner try only restores the cursor; errors from opening, running or
                    // closing still reach the outer catch blocks.
                    try
                    {
                        objConn.ConnectionString = strInstCn;
                        objConn.Open();

                        // The command runs with the current shared timeout, which is 30 seconds on
                        // the first attempt.
                        objComd.CommandText = RetroLibrary.clsDBObjects.getCommand(strObjName, "");
                        objComd.CommandTimeout = intSeconds;
                        objComd.Connection = objConn;
                        
                        objComd.ExecuteNonQuery();
                        
                        objConn.Close();

                        // Success is set only after both the command and the close have completed.
                        blnRetVal = true;
                    }
                    finally
                    {
                        //CLEAR WIN FORM CURSOR
                        cursBsy.Dispose();
                    }
                }
            }
            catch (SqlException sqlErr)
            {
                // SQL errors are sorted by their message text: a directory lookup failure, a
                // blocked component, an existing object, a timeout, or any other error.
                if (sqlErr.Message.IndexOf("SELECT SAMAccountName") > -1)
                {
                    // If no domain name is known, the message says unknown instead; this case
                    // returns false, so the object is listed as by-passed.
                    if (strDomain == string.Empty) strDomain = "unknown";

                    strHeader = "Active Directory Connection";

                    strMessag = "Failed to create the stored procedure '" + strObjFriendly + "'. Unable to access the domain's (" + strDomain + ") active directory, which is necessary to validate this procedure."; 

                    MessageBox.Show(strMessag, strHeader, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else if (sqlErr.Message.IndexOf("SQL Server blocked access to") > -1)
                {
                    // Takes the quoted component name from the message; see extractComponent.
                    strExtCmp = extractComponent(sqlErr.Message);

                    // sqlOpAccess is called with false before a recursive retry with the same
                    // arguments and with true after it; the type passed is WIN for SSPI and
                    // otherwise the raw Integrated Security value.
                    clsConnSettings.sqlOpAccess(strDataSrc, (strAuthTyp == "SSPI" ? "WIN" : strAuthTyp), strUsersID, strPasswrd, strExtCmp, false);

                    // The retry's result becomes this call's result.
                    blnRetVal = objCreated(blnIsExpressEd, strObjType, strObjName, strObjFriendly);

                    clsConnSettings.sqlOpAccess(strDataSrc, (strAuthTyp == "SSPI" ? "WIN" : strAuthTyp), strUsersID, strPasswrd, strExtCmp, true);
                }
                else if (sqlErr.Message.IndexOf("already exists") > -1)
                {
                    // An object that is already present counts as created.
                    blnRetVal = true;
                }
                else
                {
                    // Each timeout adds 30 seconds and retries, so attempts run at 30, 60, 90 and
                    // 120 seconds; after the fourth timeout the limit is 150 seconds and the user
                    // is asked.
                    if (sqlErr.Message.StartsWith("Timeout expired"))
                    {
                        intNumTimeouts++;
                        intSeconds = intSeconds + 30;

                        //BAIL OUT IF 2 MINUTE TIMEOUT HAS ALREDY OCCURED
                        if (intNumTimeouts >= 4)
                        {
                            strHeader = "Object " + strObjName;
                            strMessag = "The creation of this object is taking longer than expected. Do you want to continue waiting?\n\nClick [Yes] to continue or click [No] to stop the process.\n\nIf you click [No], this object may need to be created manually. Contact Technical Support if you need assistance.";

                            result = MessageBox.Show(strMessag, strHeader, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);

                            // Yes resets the count but not the limit, so waiting goes on at 150,
                            // 180, 210 and 240 seconds before the next question; No leaves the
                            // result false.
                            if (result == MessageBoxResult.Yes)
                            {
                                intNumTimeouts = 0;
                                blnRetVal = objCreated(blnIsExpressEd, strObjType, strObjName, strObjFriendly);
                            }
                        }
                        else
                        {
                            blnRetVal = objCreated(blnIsExpressEd, strObjType, strObjName, strObjFriendly);
                        }
                    }
                    else
                    {
                        // Any other SQL error is shown with the server message and the object type
                        // and name, and the method returns false.
                        strMessag += "DESCRIPTION:\n";
                        strMessag += sqlErr.Message;
                        strMessag += "\n\n";

                        strMessag += strObjType + ": " + strObjName;

                        MessageBox.Show(strMessag, strHeader, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception err)
            {
                // A non-SQL error, for example from a malformed connection string, is shown with
                // its type and returns false.
                strMessag += "TYPE:\n";
                strMessag += err.GetType().ToString();
                strMessag += "\n\nDESCRIPTION:\n";
                strMessag += err.Message;

                MessageBox.Show(strMessag, strHeader, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Both objects are disposed on every path, and each recursive retry creates and
                // disposes its own.
                objComd.Dispose();
                objConn.Dispose();
            }

            return blnRetVal;
        }

        /// <summary>
        /// Extract the object name from an error message
        /// </summary>
        /// <param name="strMsg">Original message string</param>
        /// <returns>String object name</returns>
        private string extractComponent(string strMsg)
        {
            //EXTRACT THE COMPONANT THAT IS REFERENCED 

            int intStart = strMsg.IndexOf("of component '") + "of component '".Length;

            // intStart points just past the opening quote after the phrase; for example, "... of
            // component 'CompA' because ..." leaves "CompA' because ...", and cutting at the next
            // quote returns CompA.
            string strTmp = strMsg.Substring(intStart);

            intStart = strTmp.IndexOf("'");

            // The message must contain the phrase and a closing quote; otherwise Substring throws.
            strTmp = strTmp.Substring(0, intStart);

            return strTmp;
        }

        #endregion
    }
}
