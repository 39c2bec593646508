/*
 * Runs a WPF window that changes the password of the one SQL Server login named in
 * strRETRO_ERS_ACCOUNT. On load it looks that login up in master.dbo.syslogins through the shared
 * public connection string. If the login is missing and the user agrees, it shows a DBAcct dialog,
 * reparses the connection string into the instance fields and has objCreated run the creation
 * command, then closes. Otherwise Apply proves the current password by connecting as that login,
 * checks that the new and confirm entries match, and issues ALTER LOGIN over the public
 * connection. objCreated retries itself recursively on blocked-component and timeout errors, using
 * the two static counters.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;

using LanvoBex.Library;

namespace LanvoBex
{
    /// <summary>
    /// Interaction logic for ChangePwd.xaml
    /// </summary>
    public partial class ChangePwd : Window
    {
        //Global vbl to support [Timeout expired] error workaround
        public static int intNumTimeouts = 0;
        //Global vbl to climb [Timeout expired] error
        public static int intSeconds = 30;

        //Hard-coded vbl date points to this SQL Server account by default
        private const string strRETRO_ERS_ACCOUNT = "SeldaTecUser";

        //
        // SQL Server Connection Attributes stored as GLOBAL variables
        public string strInstance = String.Empty;
        /// <summary>
        /// These fields start empty and only parseConn fills them, so objCreated and isExpressEd
        /// see empty values unless parseConn has run first, as Window_Loaded does once the DBAcct
        /// dialog closes.
        /// </summary>
        public string strDatabase = String.Empty;
        public string strAuthenti = String.Empty;
        /// <summary>
        /// parseConn never clears these two, so after parsing a Windows-authentication string they
        /// keep whatever account and password an earlier parse left.
        /// </summary>
        public string strSQLAccnt = String.Empty;
        public string strPassword = String.Empty;

        public ChangePwd()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The window closes at the end whenever the login was missing, whether the user answered
        /// Yes or No. When the login already exists, nothing is prompted and the window stays open
        /// for the password change.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            bool blnClose = false;                          //determines if Change Pwd window closes or remains open
            bool blnIsExpressEd = false;                    //*SQL Server Express is required to have SeldaTecUser
            MessageBoxResult drStat = MessageBoxResult.None;//a/n on the response to prompt to create SeldaTecUser instance
            SqlConnection sqlConn = new SqlConnection();
            SqlCommand sqlCmd = new SqlCommand();
            SqlDataReader dbReader = null;

            string strTitle = "SeldaTec Account";
            string strObjPath = "";
            string strBody = "The SeldaTec account (SeldaTecUser) does not exist. Would you like to create it now?";
            //check to see if SeldaTecUser exists before continuing
            
            try
            {
                // The lookup runs under whatever login the shared public connection string holds,
                // not under the login being checked.
                sqlConn.ConnectionString = LanvoBex.Library.clsConnSettings.strPubConn;
                sqlConn.Open();

                // With no wildcard characters, the LIKE pattern matches only that one name,
                // subject to the server's collation.
                sqlCmd.CommandText = "SELECT loginname FROM master.dbo.syslogins WHERE name LIKE 'SeldaTecUser'";
                sqlCmd.Connection = sqlConn;
            
                dbReader = sqlCmd.ExecuteReader();
                // Read is called once and its result is ignored; HasRows alone decides whether the
                // login exists.
                dbReader.Read();
                if (!dbReader.HasRows)
                {
                    blnClose = true;                            //b/c if remains false won't create sqlAcct or if true SeldaTecUser 
                                                                // doesn't exist onLoad, we close window once created
                    drStat = MessageBox.Show(strBody, strTitle, MessageBoxButton.YesNo, 
                                            MessageBoxImage.Question, 
                                            MessageBoxResult.No);
                    if (drStat == MessageBoxResult.Yes)
                    {
                        // ShowDialog blocks until the DBAcct window closes, so the reparse below
                        // reads clsConnSettings.strPubConn as it stands after the dialog.
                        DBAcct chngAcctPwd = new DBAcct();
                        chngAcctPwd.ShowDialog();

                        parseConn(LanvoBex.Library.clsConnSettings.strPubConn);    //reparse for possible new Instance
                        blnIsExpressEd = clsConnSettings.isExpressEd(strInstance, strAuthenti, strSQLAccnt, strPassword);   //SPROC requires *Express

                        //create sqlAcct with current user
                        if (objCreated(blnIsExpressEd, "User", strRETRO_ERS_ACCOUNT, strObjPath))
                        {
                            strBody = "The process SUCCEEDED in creating the SeldaTec account.";
                            MessageBox.Show(strBody, strTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            strBody = "The process FAILED in creating the SeldaTec account.";
                            MessageBox.Show(strBody, strTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                }

                // These closes are reached only when nothing threw; the finally block disposes the
                // reader, command and connection on every path.
                dbReader.Close();
                sqlConn.Close();
            }
            catch (Exception ex)
            {
                // blnClose may already be true when the exception is raised, so the window can
                // still close after this message.
                strBody = "An unexpected error occurred in Window_Loaded() of the Change Password window.\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                MessageBox.Show(strBody, "Unexpected Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                if (dbReader != null) dbReader.Dispose();
                sqlCmd.Dispose();
                sqlConn.Dispose();
            }

            // Close is called only after the finally block has disposed the database objects.
            if (blnClose) Close();
        }

        /// <summary>
        /// Each GotFocus handler selects the whole box, so typing replaces the old entry instead of
        /// adding to it.
        /// </summary>
        private void pwdCurr_GotFocus(object sender, RoutedEventArgs e)
        {
            pwdCurr.SelectAll();
        }

        /// <summary>
        /// Each of the three PasswordChanged handlers re-evaluates the Apply button, so it follows
        /// every keystroke in any box.
        /// </summary>
        private void pwdCurr_PasswordChanged(object sender, RoutedEventArgs e)
        {
            togApplyBtn();
        }

        private void pwdNew_GotFocus(object sender, RoutedEventArgs e)
        {
            pwdNew.SelectAll();
        }

        private void pwdNew_PasswordChanged(object sender, RoutedEventArgs e)
        {
            togApplyBtn();
        }

        private void pwdConfirm_GotFocus(object sender, RoutedEventArgs e)
        {
            pwdConfirm.SelectAll();
        }

        private void pwdConfirm_PasswordChanged(object sender, RoutedEventArgs e)
        {
            togApplyBtn();
        }

        /// <summary>
        /// Order matters here. validCurrPwd runs first and shows its own message when it fails.
        /// Only then are the new and confirm entries compared. The success message and Close come
        /// after the wait-cursor block has ended; a failed update leaves the window open.
        /// </summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            bool blnClose = false;

            string title = "Password Confirmation";
            string body = "The new password failed confirmation. Please reenter the new password and try to confirm again.";

            // The waitCursor object lives for the checks and the update, and is disposed when this
            // block ends.
            using(new LanvoBex.Library.clsIO.waitCursor())
            {
                //validate pwdCurr for SeldaTecUser against the current DB connection
                if (validCurrPwd(pwdCurr.Password))
                {
                    // This is an exact, case-sensitive comparison. None of the boxes can be empty
                    // here, because togApplyBtn enables Apply only when all three have text.
                    if (pwdNew.Password == pwdConfirm.Password)
                    {
                        //update password via ALTER LOGIN <chgPwdForThisAcct> WITH PASSWORD = '<newPwd>' OLD_PASSWORD = '<oldPwd>'; 
                        try
                        {
                            // Any exception from the server, including one from ALTER LOGIN,
                            // reaches the catch below, so blnClose stays false and the window
                            // stays open.
                            updatePwd(pwdCurr.Password, pwdNew.Password);
                            title = "Change Password";
                            body = "Password for RetrERS account was successfully changed.";
                            blnClose = true;
                        }
                        catch (Exception ex)
                        {
                            // e.g. the new password breaks the server's password policy
                            MessageBox.Show(ex.Message, "Change Password", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    else
                    {
                        // The title and body used here are still the mismatch text they were set
                        // to at the top of the method.
                        MessageBox.Show(body, title, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }

            if (blnClose)
            {
                // title and body now hold the success text assigned after updatePwd returned.
                MessageBox.Show(body, title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Close();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Splits the connection string on ';' and each segment at its first '='. For example,
        /// "Data Source=S;Initial Catalog=D;Integrated Security=SSPI" gives strInstance "S",
        /// strDatabase "D" and strAuthenti "WIN". Key names must match exactly, including case and
        /// spacing, or the segment is ignored.
        /// </summary>
        private void parseConn(string strConnection)
        {
            int intPos = -1;
            string strNameVbl = string.Empty, strValueVbl = string.Empty;
            // Every ';' splits, so a value that itself contains ';' is cut at that point.
            string[] arconn = strConnection.Split(';');
            //used to define default connection type since acct info is omitted from Connection string for NT auth.
            strAuthenti = "SQL";

            foreach (string strConnPart in arconn)
            {
                intPos = strConnPart.IndexOf("=");
                // A segment with no '=', such as the empty one after a trailing semicolon, leaves
                // the previous segment's name and value in place, so the switch reapplies that
                // same assignment.
                if (intPos > -1)
                {
                    // Cutting at the first '=' keeps any later '=' characters inside the value.
                    strNameVbl = strConnPart.Substring(0, intPos);
                    strValueVbl = strConnPart.Substring(intPos + 1);
                }
                switch (strNameVbl)
                {
                    case "Data Source":
                        strInstance = strValueVbl;
                        break;
                    case "Initial Catalog":
                        strDatabase = strValueVbl;
                        break;
                    // Integrated Security switches to Windows authentication unless it is set to
                    // false or no.
                    case "Integrated Security":
                        //if NT Auth this boolean prop will == true else
                        if (strValueVbl.Trim().ToLower() != "false" && strValueVbl.Trim().ToLower() != "no")
                            strAuthenti = "WIN";
                        break;
                    // Only this exact spelling is picked up; "User ID" or "UID" would leave
                    // strSQLAccnt unchanged.
                    case "User Id":
                        strSQLAccnt = strValueVbl;
                        break;
                    case "Password":
                        strPassword = strValueVbl;
                        break;
                }
            }
        }

        // SQL Server Database Object Engineering
        /// <param name="strObjType">Determines type of object to create; pass string Type instead of type since 
        ///                          T-SQL DDL object models do not provide an inheritance hierarchy.</param>
        private bool objCreated(bool blnIsExpressEd, string strObjType, string strObjName, string strObjPath)
        {
            // The result is true only when ExecuteNonQuery completed at this level or a recursive
            // retry returned true. An "already exists" error, a declined wait, or any other error
            // returns false.
            bool blnObjCreated = false;
            MessageBoxResult drConfirmYN;

            SqlConnection sqlConnect = new SqlConnection();
            SqlCommand acctCommand = new SqlCommand();
            string strTitle = "Unexpected Error";
            string strAccess = "";
            //Build [Connection String]
            //strConnString based on connectiontype
            string strConnString = "Data Source=" + strInstance + ";" +
                                   "Initial Catalog=master;";
            string strBody = "An unexpected error occurred in method objCreated()\n\n";

            try
            {
                // The connection always targets master on the parsed instance. It uses SSPI when
                // parseConn found Windows authentication, and otherwise the parsed account and
                // password.
                if (strAuthenti == "WIN")
                    strConnString = strConnString + "Integrated Security=SSPI;";
                else
                    strConnString = strConnString + "User Id=" + strSQLAccnt + ";Password=" + strPassword + ";";

                sqlConnect.ConnectionString = strConnString;

                sqlConnect.Open();

                // Only the name and path go to getCommand; strObjType appears in this method only
                // in the error text.
                acctCommand.CommandText = clsDBObjects.getCommand(strObjName, strObjPath);
                //set Global to handle timeouts as they come during the 'endless?' recursion
                acctCommand.CommandTimeout = intSeconds;
                // intSeconds is static, and this method only ever increases it, so each later
                // attempt, including in a later call, starts with the longer timeout.
                acctCommand.Connection = sqlConnect;
                acctCommand.ExecuteNonQuery();

                sqlConnect.Close();

                blnObjCreated = true;
            }
            catch (SqlException ex)
            {
                // A blocked-component error wraps the retry in two sqlOpAccess calls for the named
                // component, with the final argument false before the retry and true after it. If
                // the retry hits a different blocked component, it nests another such pair.
                if (ex.Message.IndexOf("SQL Server blocked access to") > -1)
                {
                    //grab the feature component the error alert says is blocked b/c we can only
                    //  f/x one at a time
                    strAccess = extractComponent(ex.Message);

                    // Only the one component named in this error message is passed, so each
                    // blocked component takes its own level of recursion.
                    clsConnSettings.sqlOpAccess(strInstance, strAuthenti, strSQLAccnt, 
                                                strPassword, strAccess, false);

                    //recursive call to finish creating database object; 
                    blnObjCreated = objCreated(blnIsExpressEd, strObjType, strObjName, strObjPath);

                    clsConnSettings.sqlOpAccess(strInstance, strAuthenti, strSQLAccnt,
                                                strPassword, strAccess, true);
                }
                else if (ex.Message.IndexOf("already exists") > -1)
                {
                    //*lets ignore trying to create the SeldaTecUser on the fly since the PortedApps could break 
                }
                else if (ex.Message.StartsWith("Timeout expired"))
                {
                    // Trace from the start values: attempts run with timeouts of 30, 60, 90 and
                    // 120 seconds. The fourth timeout sets the count to 4 and the timeout to 150,
                    // which triggers the prompt.
                    intNumTimeouts += 1;
                    intSeconds += 30;
                    
                    if (intNumTimeouts < 4)
                    {
                        blnObjCreated = objCreated(blnIsExpressEd, strObjType, strObjName, strObjPath);
                    }
                    else
                    {
                        strTitle = "Object " + strObjName;
                        strBody = "The creation of this object is taking longer than expected. Do you want to continue waiting?\n\n" +
                                  "Click [Yes] to continue or click [No] to stop the process.\n\n" +
                                  "If you click [No], this object may need to be created manually. Contact Technical Support if you need assistance.";

                        // Yes is the default button, so pressing Enter keeps waiting.
                        drConfirmYN = MessageBox.Show(strBody, strTitle, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);

                        if (drConfirmYN == MessageBoxResult.Yes)
                        {
                            // Only the count is reset here. The timeout keeps growing, so the next
                            // attempt after Yes runs with 150 seconds.
                            intNumTimeouts = 0;
                            blnObjCreated = objCreated(blnIsExpressEd, strObjType, strObjName, strObjPath);
                        }
                    }
                }
                else
                {
                    // strBody already starts with the generic objCreated error line set before the
                    // try block.
                    strBody = strBody + "DESCRIPTION:\n" + ex.Message + "\n\n" +
                              strObjType + ": " + strObjName;

                    MessageBox.Show(strBody, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                //catch all errors other than SQL and NT fault
                strBody = strBody +
                          "TYPE:\n" + ex.GetType().ToString() + "\n\n" +
                          "DESCRIPTION:\n" + ex.Message;

                MessageBox.Show(strBody, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                acctCommand.Dispose();
                sqlConnect.Dispose();
            }
            // The value returned from a recursive retry becomes this level's result.
            return blnObjCreated;
        }

        /// <summary>
        /// Returns the text between "of component '" and the next single quote; for example "... of
        /// component 'X' because ..." gives "X". It is called only after the message was found to
        /// contain the blocked-access wording.
        /// </summary>
        private string extractComponent(string strMsg)
        {
            int intPos = strMsg.IndexOf("of component '") + "of component '".Length;
            string strAns = strMsg.Substring(intPos);
            intPos = strAns.IndexOf("'");
            strAns = strAns.Substring(0, intPos);
            return strAns;
        }

        /// <summary>
        /// Apply is enabled only while all three password boxes hold at least one character.
        /// </summary>
        private void togApplyBtn()
        {
            if (pwdCurr.Password.Length > 0 &&
                pwdNew.Password.Length > 0 &&
                pwdConfirm.Password.Length > 0)
            {
                btnApply.IsEnabled = true;
            }
            else
            {
                btnApply.IsEnabled = false;
            }
        }

        /// <summary>
        /// Success means a connection opened with the fixed login and the typed password. The test
        /// string is built from pwdCurr.Password, which is the same value the one caller passes as
        /// strPwd.
        /// </summary>
        private bool validCurrPwd(string strPwd)
        {
            bool blnValid = false;
            SqlConnection sqlConnect = new SqlConnection();
            string strTitle = "Change Password";
            string strBody = "Invalid password. Please try again.";

            try
            {
                // getTestCon keeps only the server and database from the public string, so this
                // tests the fixed login and never the account in the public string.
                sqlConnect.ConnectionString = getTestCon(pwdCurr.Password);

                sqlConnect.Open();

                blnValid = true;
            }
            catch (System.Data.SqlClient.SqlException sqlEx)
            {
                strTitle = "SQL Error";

                // If the login worked but the database could not be opened, the "Invalid password"
                // text is still shown, under the "SQL Error" title.
                if (sqlEx.Message.IndexOf("Cannot open database") > -1)
                {
                    MessageBox.Show(strBody, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else if (sqlEx.Message.IndexOf("Login failed for user") > -1)
                {
                    // A failed login is reported with the friendlier title and an information icon
                    // instead of the error icon.
                    strTitle = "Change Password";
                    strBody = "Invalid password. Please try again.";
                    MessageBox.Show(strBody, strTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    strBody = "A SQL error occurred in method validCurrPwd()." + "\n\n" +
                              "TYPE:\n" + sqlEx.GetType().ToString() + "\n\n" +
                              "DESCRIPTION:\n" + sqlEx.Message;

                    MessageBox.Show(sqlEx.Message, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                strTitle = "Unexpected Error";
                strBody = "An unexpected error occurred in method validCurrPwd()." + "\n\n" +
                          "TYPE:\n" + ex.GetType().ToString() + "\n\n" +
                          "DESCRIPTION:\n" + ex.Message;

                MessageBox.Show(strBody, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // SqlConnection allows Close on a connection that never opened, so this runs on
                // every path before disposal.
                sqlConnect.Close();
                sqlConnect.Dispose();
            }
            return blnValid;
        }

        /// <summary>
        /// Only Data Source and Initial Catalog are kept from the public connection string, and the
        /// login is always SeldaTecUser with the given password. For example, "Data
        /// Source=S;Initial Catalog=D;Integrated Security=SSPI" becomes "Data Source=S;Initial
        /// Catalog=D;User Id=SeldaTecUser;Password=p;". Returns an empty string if building it
        /// throws.
        /// </summary>
        private string getTestCon(string strAcctPwd)
        {
            int intPos = -1;
            string strThisConn = "";
            string strNameVbl = "", strValueVbl = "", strSvrVbl = "", strDBVbl = "", strBody = "";
            string strTitle = "";
            string[] arconn = LanvoBex.Library.clsConnSettings.strPubConn.Split(';');

            try
            {
                foreach (string strConnPart in arconn)
                {
                    intPos = strConnPart.IndexOf('=');
                    // Unlike parseConn, a segment with no '=' or starting with '=' is skipped
                    // here, so no stale key is reapplied.
                    if (intPos > 0)
                    {
                        strNameVbl = strConnPart.Substring(0, intPos);
                        strValueVbl = strConnPart.Substring(intPos + 1);
                        switch (strNameVbl)
                        {
                            case "Data Source":
                                strSvrVbl = strValueVbl;
                                break;
                            case "Initial Catalog":
                                strDBVbl = strValueVbl;
                                break;
                        }
                    }
                }

                // If the public string has no Data Source or Initial Catalog key, that part is
                // left empty in the result.
                strThisConn = "Data Source=" + strSvrVbl + ";" +
                              "Initial Catalog=" + strDBVbl + ";" +
                              "User Id=" + strRETRO_ERS_ACCOUNT + ";" +
                              "Password=" + strAcctPwd + ";";
            }
            catch (Exception ex)
            {
                strTitle = "Unexpected Error";
                strBody = "An unexpected error occurred in method getTestCon()." + "\n\n" +
                          "TYPE:\n" + ex.GetType().ToString() + "\n\n" +
                          "DESCRIPTION:\n" + ex.Message;

                MessageBox.Show(strBody, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return strThisConn;
        }

        private void updatePwd(string strOldPwd, string strNewPwd)
        {
            // The ALTER runs under the public connection's own login, not the fixed one. The
            // server checks OLD_PASSWORD against the login's current password.
            SqlConnection sqlConn = new SqlConnection();
            SqlCommand sqlCmd = new SqlCommand();
            sqlConn.ConnectionString = LanvoBex.Library.clsConnSettings.strPubConn;
            // There is no catch here, so open and execute failures propagate to btnApply_Click,
            // and the finally block still disposes the command and connection.
            try
            {
                sqlConn.Open();

                // Each single quote is doubled so it stays inside the T-SQL string literal; for
                // example, p'w is sent as 'p''w'.
                sqlCmd.CommandText = "ALTER LOGIN SeldaTecUser WITH PASSWORD = '" + strNewPwd.Replace("'", "''") + "' OLD_PASSWORD = '" + strOldPwd.Replace("'", "''") + "'";
                sqlCmd.Connection = sqlConn;
                sqlCmd.ExecuteNonQuery();

                sqlConn.Close();
            }
            finally
            {
                sqlCmd.Dispose();
                sqlConn.Dispose();
            }
        }
    }
}
