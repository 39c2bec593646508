/*
 * Publishes report definition files from a local folder to a SQL Server Reporting Services catalog
 * through the ReportingService2010 SOAP proxy, using a SQL account typed into the window. Entering
 * a password enables Continue, and either the button or the Enter key runs pubRpts. pubRpts reads
 * the server URL from the settings table, checks the SQL account by opening a connection, and then
 * calls startPublisher. startPublisher creates a visible report folder and a hidden source folder
 * with a Datasets subfolder, creates a shared data source, publishes every .rsd file as a shared
 * dataset and then every .rdl file as a report, and rebinds each item's references. The proxy, the
 * Definition buffer, the warnings array and the blnFixURL flag are shared fields that the helpers
 * write and pubRpts or later calls read.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Input;
using System.Data.SqlClient;
using System.Web.Services.Protocols;

using System.Diagnostics;
using LanvoBex.Library;
using RetroDBwizard.webRefRptSvr2010;

namespace LanvoBex
{
    public partial class DBreports : Window
    {
        #region CLASS_LEVEL_VARIABLES

        /// <summary>
        /// Set to true only by createFolder, when the server host name cannot be resolved and the
        /// user answers Yes. pubRpts clears it before each run and checks it afterwards to decide
        /// whether to open the settings window instead of closing this one.
        /// </summary>
        public bool blnFixURL = false;
        /// <summary>
        /// Holds the bytes of the file most recently read by publishItem or publishImage. That byte
        /// array is then sent as the catalog item definition, and each read replaces it.
        /// </summary>
        public byte[] Definition = null;
        /// <summary>
        /// Shared by every server call in this window. pubRpts sets its Credentials and Url before
        /// any call and disposes it once publishing ends.
        /// </summary>
        public ReportingService2010 RptSvr = new ReportingService2010();
        /// <summary>
        /// Filled in Window_Loaded. parseConn reduces it to its server and database entries before
        /// the SQL account from the form is added.
        /// </summary>
        public string strDBconnection = string.Empty;
        /// <summary>
        /// Receives the out warnings of the last CreateCatalogItem call. Null means the server
        /// reported no warnings for that call.
        /// </summary>
        public Warning[] warnings = null;

        #endregion


        public DBreports()
        {
            InitializeComponent();
        } // END of New Method


        #region EVENT_HANDLERS

        /// <summary>
        /// Fills the report folder box with the application path followed by \Reports, so by
        /// default the files are looked for in that subfolder.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string appPath = clsAppSettings.appPath() + "\\Reports";

            strDBconnection = clsConnSettings.strPubConn;
            txtRptDir.Text = appPath;
            txtRptDir.ToolTip = appPath;
            // Puts the cursor in the password box, because Continue only becomes enabled once a
            // password has been typed there.
            pwdSQLAcct.Focus();
        } // END of Window_Loaded Event


        private void pwdSQLAcct_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // SecurePassword.Length gives the character count without reading the text. Continue
            // is enabled only while at least one character is present, and clearing the box
            // disables it again.
            if (pwdSQLAcct.SecurePassword.Length > 0)
                btnCont.IsEnabled = true;
            else
                btnCont.IsEnabled = false;
        } // END of pwdSQLAcct_PasswordChanged Event


        private void pwdSQLAcct_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Enter runs the same publishing path as clicking Continue. The button's enabled state
            // is not checked here, so this path also runs when the password box is empty.
            if (e.Key == Key.Return)
            {
                btnCont.Focus();
                pubRpts();
            } // END of IF Statement
        } // END of pwdSQLAcct_PreviewKeyUp Event


        private void btnCont_Click(object sender, RoutedEventArgs e)
        {
            pubRpts();
        } // END of btnCont_Click Event

        #endregion


        #region METHODS

        /// <summary>
        ///     Gets the report server's URL from the tblERSsettings table.
        /// </summary>
        /// <param name="strConnection">
        /// The connection string for the SQL database containing the tblERSsettings table.
        /// </param>
        /// <returns>The URL to the report server.</returns>
        private string getRptSvrURL(string strConnection)
        {
            // Stays empty when the table has no rows, the column is NULL or an exception is
            // caught. In those cases pubRpts builds the proxy URL from "/ReportService2010.asmx"
            // alone.
            string strRptURL = string.Empty;
            SqlConnection sqlConn = new SqlConnection();
            SqlCommand sqlCmd = new SqlCommand();
            SqlDataReader rdr = null;

            string strCaption = "Database Settings";
            string strText = "An unexpected error occurred in method getRptSvrURL().\n\n";

            try
            {
                sqlConn.ConnectionString = strConnection;
                sqlConn.Open();

                // Only the first row's value is read, so any further rows in the table have no
                // effect.
                sqlCmd.CommandText = "SELECT RptSvrURL FROM tblERSsettings";
                sqlCmd.Connection = sqlConn;

                rdr = sqlCmd.ExecuteReader();
                // HasRows reports whether the result set has any row, whatever Read returned. With
                // zero rows the block is skipped, so GetSqlString is never called on an empty
                // reader.
                rdr.Read();
                if (rdr.HasRows)
                {
                    // GetSqlString returns a SqlString, so a NULL column shows up as IsNull
                    // instead of throwing, and strRptURL keeps its empty value.
                    if (!rdr.GetSqlString(0).IsNull)
                        strRptURL = rdr.GetSqlString(0).Value;
                }

                rdr.Close();
                sqlConn.Close();
            }
            catch (SqlException ex)
            {
                // The login failure is recognised by its message text. Close() is called here, but
                // control still returns to pubRpts, which continues with the empty URL.
                if (ex.Message.IndexOf("Login failed") > -1)
                {
                    strCaption = "Application Error";
                    strText = "Lost connection to the SQL Server.\n\n"
                            + "Double-check your Windows credentials or SQL Server "
                            + "account and password.";
                    System.Windows.MessageBox.Show(strText, strCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    Close();
                }
                else
                {
                    // Any other SQL error is shown, but the window stays open so the user can
                    // correct the input and try again.
                    strCaption = "SQL Error";
                    strText = "An unexpected SQL error occurred in the getRptSvrURL() method.\n\n"
                            + "TYPE:\n" + ex.GetType().ToString() + "\n\n"
                            + "DESCRIPTION:\n" + ex.Message;
                    System.Windows.MessageBox.Show(strText, strCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                // Matches a "Data is Null" message by text. When it matches, the user is told that
                // no report server URL was configured and the window closes.
                if (ex.Message.IndexOf("Data is Null") > -1)
                {
                    strCaption = "Application Settings";
                    strText = "The Configuration Tool has detected that the URL to the Report "
                            + "Server has not been provided. This step will not be completed.\n\n"
                            + "Please review the online FAQ for steps on how to manually deploy "
                            + "the SeldaTec reports.";
                    System.Windows.MessageBox.Show(strText, strCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    Close();
                }
                else
                {
                    // Appends the exception type and message to the generic text set at the top of
                    // the method.
                    strText += "TYPE:\n" + ex.GetType().ToString() + "\n\n"
                             + "DESCRIPTION:\n" + ex.Message;
                    System.Windows.MessageBox.Show(strText, strCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                    Close();
                }
            }
            finally
            {
                // The reader is null when Open or ExecuteReader failed before it was assigned. The
                // command and connection are disposed in every case.
                if (rdr != null)
                    rdr.Dispose();
                sqlCmd.Dispose();
                sqlConn.Dispose();
            }

            return strRptURL;
        } // END of getRptSvrURL Method


        private void pubRpts()
        {
            bool blnSuccess = false;

            // DefaultCredentials makes report server calls run as the Windows user running the
            // program, not as the SQL account typed into the form. This is why a 401 error in
            // createFolder asks for a domain account with Reporting Services rights.
            RptSvr.Credentials = CredentialCache.DefaultCredentials;
            // The stored base URL gets the service endpoint appended. For example, a value ending
            // in /ReportServer becomes .../ReportServer/ReportService2010.asmx, and createFolder
            // later trims back to the last '/' to show the base URL.
            RptSvr.Url = getRptSvrURL(strDBconnection) + "/ReportService2010.asmx";

            // The using block disposes the clsIO.waitCursor object when publishing finishes or an
            // exception leaves the block.
            using (new clsIO.waitCursor())
            {
                blnFixURL = false;

                // startPublisher runs only when the SQL account actually opened a connection. A
                // missing database, or any other SQL error, stops the run here.
                blnSuccess = validCreds();

                if (blnSuccess)
                {
                    startPublisher();
                } // END of IF Statement
            } // END of waitCursor

            // Disposed after each run. It is disposed even when validCreds failed and nothing was
            // published.
            RptSvr.Dispose();

            // When validCreds fails, the window stays open for another try. Otherwise the window
            // closes, unless the user chose to fix the URL. startPublisher returns nothing, so the
            // window also closes after publishing errors that were only reported in message boxes.
            if (blnSuccess)
            {
                if (blnFixURL)
                {
                    // The configuration tool detected that the report server DNS name could not be 
                    // found. The user wants to resolve the issue, so display the DBsettings window.
                    DBsettings settings = new DBsettings();
                    // Selects the settings tab and the report URL text box before the dialog is
                    // shown. ShowDialog blocks until the dialog closes, and this window then stays
                    // open so publishing can be run again.
                    settings.tabSQLRpt.Focus();
                    settings.txtRptSvrURL.Focus();
                    settings.txtRptSvrURL.SelectAll();
                    settings.ShowDialog();
                }
                else
                {
                    Close();
                } // END of IF Statement
            } // END of IF Statement
        } // END of pubRpts Method


        private bool validCreds()
        {
            // Becomes true only when Open succeeds. The "Cannot open database" branch enables
            // Continue but still returns false, so pubRpts does not publish.
            bool blnSuccess = false;

            SqlConnection sqlConn = new SqlConnection();

            string strCaption = "Connection Test";
            string strConn = "";
            string strMsg = "";

            try
            {
                // parseConn keeps only the server and database entries. For example, "Data
                // Source=srv;Initial Catalog=db;Integrated Security=True" becomes "Data
                // Source=srv;Initial Catalog=db;", and the builder then adds the typed User ID and
                // Password.
                strConn = parseConn(strDBconnection);
                SqlConnectionStringBuilder connBuilder = new SqlConnectionStringBuilder(strConn);
                connBuilder.UserID = txtSQLAcct.Text;
                connBuilder.Password = pwdSQLAcct.Password;
                strConn = connBuilder.ConnectionString;

                sqlConn.ConnectionString = strConn;
                // Opening the connection is the whole test. It is closed again in the finally
                // block right away.
                sqlConn.Open();

                btnCont.IsEnabled = true;
                blnSuccess = true;
            }
            catch (SqlException exSQL)
            {
                // Login succeeded. Still, there might not be an existing database.
                if (exSQL.Message.IndexOf("Cannot open database") > -1)
                {
                    // The server accepted the login, but the database in Initial Catalog could not
                    // be opened. Continue stays enabled, while the false result stops publishing.
                    btnCont.IsEnabled = true;
                }
                else
                {
                    // Covers login failures and any other SQL error. Continue is disabled until
                    // the password box changes again, because PasswordChanged re-enables it.
                    strMsg = exSQL.Message + "\n\nPlease try again.";
                    System.Windows.MessageBox.Show(strMsg, strCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                    btnCont.IsEnabled = false;
                }
            }
            finally
            {
                // Only SqlException is caught above. Anything else thrown in the try block, such
                // as an error from the connection string builder, leaves this method after this
                // block runs.
                sqlConn.Close();
                sqlConn.Dispose();
            }

            return blnSuccess;
        } // END of validCreds Method


        private void startPublisher()
        {
            // Each step below runs only when all the steps before it returned true, so the first
            // failing folder or data source step skips the rest of the publishing.
            bool blnSuccess = false; // Be a pessimist!!!
            Property[] props = new Property[1];
            Property prop = new Property();
            prop.Name = "Reports";
            prop.Value = "SeldaTec";
            props[0] = prop;

            // rptFolder is the visible top folder for reports. sourceFolderName together with
            // subFolderName forms the hidden path that holds the data source and the shared
            // datasets.
            string rptFolder = "SeldaTec Reports";
            string slash = "/";
            string strParentPath = string.Empty;
            string sourceFolderName = "SeldaTec Source";
            string subFolderName = "Datasets";

            string folderPath = slash + rptFolder;
            string strCaption = string.Empty;
            string strMsg = string.Empty;
            // Passed as the Hidden property of each report. It is set to True for a single file
            // and reset to False after every file.
            string strSourceHidden = "True";


            try
            {
                // Lists only the files directly in the folder, not in subfolders, before any
                // server call. An invalid path therefore throws DirectoryNotFoundException before
                // anything is created on the server.
                string[] fileEntries = Directory.GetFiles(txtRptDir.Text);

                // folderPath is "/" plus a non-empty constant, so the else branch runs. Replace
                // removes the slash, which leaves the bare folder name to be created under the
                // root.
                if (folderPath == "/")
                    blnSuccess = createFolder(rptFolder, folderPath, "", "False");
                else
                    blnSuccess = createFolder(folderPath.Replace("/", ""), slash, "", "False");

                // The source folder is created under the root with Hidden set to "True".
                if (blnSuccess)
                    blnSuccess = createFolder(sourceFolderName, slash, "", "True");

                // The Datasets subfolder goes inside the source folder, also hidden. Together they
                // give the path "/" + sourceFolderName + "/" + subFolderName.
                if (blnSuccess)
                    blnSuccess = createFolder(subFolderName, slash + sourceFolderName, "", "True");

                if (blnSuccess)
                {
                    // The data source is created in the Datasets folder, which is the same path
                    // the dataset and report loops use as dataSourcePath.
                    blnSuccess = createDataSource(slash + sourceFolderName + slash
                                   + subFolderName);
                } // END of IF Statement


                if (blnSuccess)
                {
                    foreach (string filePath in fileEntries)
                    {
                        // Compares the last four characters exactly, so a file ending in ".RSD" in
                        // upper case is not published.
                        if (filePath.Substring(filePath.Length - 4) == ".rsd")
                        {
                            // Datasets go into the hidden Datasets folder with overwrite on, and
                            // their data source reference points to the data source in that same
                            // folder. The last argument is empty because datasets have no dataset
                            // references to set.
                            publishItem("\\", Path.GetFileName(filePath), "DataSet", slash
                                        + sourceFolderName + slash + subFolderName, "",
                                         "True", true, slash + sourceFolderName + slash + subFolderName, "RetroDS", "");
                        } // END of Inner IF

                        strSourceHidden = "False";

                    } // END of FOR Loop

                    // Publish the Report items after the datasets have been added.
                    foreach (string filePath in fileEntries)
                    {
                        // Files whose names start with admin_ or drill_ are published hidden. For
                        // example, admin_users.rdl is hidden while sales.rdl stays visible. The
                        // check is case-sensitive.
                        if (Path.GetFileName(filePath).StartsWith("admin_", StringComparison.Ordinal)
                            || Path.GetFileName(filePath).StartsWith("drill_", StringComparison.Ordinal))
                        {
                            strSourceHidden = "True";
                        }

                        // Only .rdl files are published as reports. Other files still pass through
                        // the prefix check and the reset below.
                        if (filePath.Substring(filePath.Length - 4) == ".rdl")
                        {
                            // Reports go to the visible top folder. Their data source and dataset
                            // references point into the hidden "/SeldaTec Source/Datasets" folder,
                            // where createDataSource put RetroDS.
                            publishItem("\\", Path.GetFileName(filePath), "Report", slash
                                        + rptFolder, "", strSourceHidden, true, slash + sourceFolderName
                                        + slash + subFolderName, "RetroDS", slash + sourceFolderName
                                        + slash + subFolderName);
                        } // END of Inner IF

                        strSourceHidden = "False";

                    } // END of FOR Loop
                } // END of IF Statement

                // Runs whenever no exception was thrown, even after a failed folder or data source
                // step. Every open DBconfigTool window gets its install button hidden, its other
                // buttons enabled and Cancel relabelled Close.
                foreach (System.Windows.Window window in System.Windows.Application.Current.Windows)
                {
                    if (window.GetType() == typeof(DBconfigTool))
                    {
                        DBconfigTool cfg = (DBconfigTool)window;
                        cfg.btnCmplRptInstall.Visibility = Visibility.Hidden;
                        cfg.btnSeldaTecmgr.IsEnabled = true;
                        cfg.btnCancel.IsEnabled = true;
                        cfg.btnCancel.Content = "Close";
                    }
                } // END of FOREACH

                // Reflects only the folder and data source steps. publishItem returns nothing, so
                // a failed report or dataset does not prevent this completion message.
                if (blnSuccess)
                {
                    strCaption = "SeldaTec Reports";
                    strMsg = "The installation of the SQL Server reports is complete. The "
                           + "Configuration Tool has one final step, which is optional.\n\n"
                           + "Thank you for using SynoVo Solutions SeldaTec.";
                    System.Windows.MessageBox.Show(strMsg, strCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                } // END of IF Statement
            }
            catch (DirectoryNotFoundException DNFex)
            {
                strCaption = "Directory Not Found";

                // The message is matched by text. For an invalid report folder path, focus goes
                // back to the path box so the user can correct it.
                if (DNFex.Message.IndexOf("Could not find a part of the path") > -1)
                {
                    strMsg = "The 'Report Folder' path is invalid. Please make the necessary "
                           + "corrections and try again.";
                    txtRptDir.Focus();
                }
                else
                {
                    strMsg = "A directory not found error occurred in startPublisher().\n\n"
                           + "TYPE:\n" + DNFex.GetType().ToString() + "\n\n"
                           + "DESCRIPTION:\n" + DNFex.Message;
                }
                System.Windows.MessageBox.Show(strMsg, strCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception ex)
            {
                strCaption = "Unexpected Error";
                strMsg = "An unexpected error occurred in startPublisher().\n\n"
                       + "TYPE:\n" + ex.GetType().ToString() + "\n\n"
                       + "DESCRIPTION:\n" + ex.Message;
                System.Windows.MessageBox.Show(strMsg, strCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        } // END of startPublisher Method


        private bool foundItem(string[] folderName, string parentPath)
        {
            bool blnFound = false;
            CatalogItem[] folders = null;
            Property[] props = new Property[0];
            SearchCondition ItemFolderCondition = new SearchCondition();
            SearchCondition[] folderSearchConditions = new SearchCondition[1];
            string strCaption = "";
            string strMsg = "";

            // Check to see if the SeldaTec Reports folder has previously been created.
            ItemFolderCondition.Condition = ConditionEnum.Contains;
            // The proxy sends the Condition value only when ConditionSpecified is true, which is
            // the usual XmlSerializer pattern for optional enum fields.
            ItemFolderCondition.ConditionSpecified = true;
            ItemFolderCondition.Name = "Name";
            ItemFolderCondition.Values = folderName;
            folderSearchConditions[0] = ItemFolderCondition;

            try
            {
                // Searches from the catalog root with an empty options array. The result then
                // depends only on whether the proxy returned a non-null array.
                folders = RptSvr.FindItems("/", BooleanOperatorEnum.And, props, folderSearchConditions);

                if (folders != null)
                    blnFound = true;
            }
            catch (SoapException ex)
            {
                strCaption = "Object Access Error";
                // For a SoapException, the message box shows the server's detail text rather than
                // the exception message.
                strMsg = ex.Detail.InnerText;
                System.Windows.MessageBox.Show(strMsg, strCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                strCaption = "Unexpected Error";
                strMsg = "An unexpected error occurred in foundItem().\n\n"
                        + "TYPE:\n" + ex.GetType().ToString() + "\n\n"
                        + "DESCRIPTION:\n" + ex.Message;
                System.Windows.MessageBox.Show(strMsg, strCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return blnFound;
        } // END of foundItem Method


        /// <summary>
        /// hidden is passed as the text "True" or "False" because Property.Value is a string. Every
        /// failure path returns false and leaves any message to this method.
        /// </summary>
        private bool createFolder(string folderName, string parentPath,
                                  string description, string hidden)
        {
            bool blnSuccess = false;
            int intPos = -1;
            MessageBoxResult msgResult = MessageBoxResult.None;
            Property descriptionProp = new Property();
            Property visibilityProperty = new Property();
            Property[] props = new Property[2];
            string strCaption = "";
            string folderPath = string.Empty;
            string strHost = string.Empty;
            string strMsg = "";

            // Sends the description and the Hidden flag as catalog properties of the new folder.
            descriptionProp.Name = "Description";
            descriptionProp.Value = description;
            visibilityProperty.Name = "Hidden";
            visibilityProperty.Value = hidden;
            props[0] = descriptionProp;
            props[1] = visibilityProperty;

            // Avoids a double slash when the parent is the root. For example, ("SeldaTec Reports",
            // "/") gives "/SeldaTec Reports", and ("Datasets", "/SeldaTec Source") gives
            // "/SeldaTec Source/Datasets".
            if (parentPath == "/")
                folderPath = parentPath + folderName;
            else
                folderPath = parentPath + "/" + folderName;

            try
            {
                // Returns true when the server creates a new folder or it already exists; every
                // other failure branch below leaves the result false.
                RptSvr.CreateFolder(folderName, parentPath, props);
                strCaption = "Create Folder";
                strMsg = "Folder created: " + folderPath;

                blnSuccess = true;
            }
            catch (WebException exWeb)
            {
                // A 401 response means the Windows identity from DefaultCredentials has no rights
                // on the report server. The SQL account named in the message does not take part in
                // this call.
                if (exWeb.Message.IndexOf("The request failed with HTTP status 401: Unauthorized") > -1)
                {
                    strCaption = "Report Server Access";
                    strMsg = "The " + txtSQLAcct.Text + " account provides necessary access "
                           + "to SQL Server only. However, to install the SeldaTec reports, "
                           + "you must be logged into the domain with an account having "
                           + "administrative privileges to Reporting Services.\n\n"
                           + "Installation of the reports cannot be completed by the Configuration "
                           + "Tool. Please see the SynoVo Solutions FAQ on how to manually "
                           + "import the reports.";
                    System.Windows.MessageBox.Show(strMsg, strCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else if (exWeb.Message.IndexOf("The remote name could not be resolved") > -1)
                {
                    // Removes the last path segment from the proxy URL. For example,
                    // .../ReportServer/ReportService2010.asmx becomes .../ReportServer, which is
                    // the value stored in the settings table.
                    strHost = RptSvr.Url;
                    intPos = strHost.LastIndexOf('/');
                    strHost = strHost.Substring(0, intPos);

                    strCaption = "Report Server URL";
                    strMsg = "The URL for the Report Server\n\t" + strHost
                           + "\ncannot be resolved. The URL was provided in step\n'Specify Application Settings'.\n\n"
                           + "Do you want to try to correct the Report Server URL?";
                    msgResult = System.Windows.MessageBox.Show(strMsg, strCaption, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes);

                    // Only sets the flag. This method still returns false, so startPublisher
                    // stops, and pubRpts then opens the settings window.
                    if (msgResult == MessageBoxResult.Yes)
                        blnFixURL = true;
                }
                else
                {
                    strCaption = "Web Server Error";
                    strMsg = "An unexpected web service error occurred in the createFolder() method.\n\n"
                            + "TYPE:\n" + exWeb.GetType().ToString() + "\n\n"
                            + "DESCRIPTION:\n" + exWeb.Message;

                    // Debug.Print is conditional on DEBUG, so release builds only show the message
                    // box.
                    Debug.Print("<ERROR>\n" + strMsg + "\n</ERROR>"); // For the developer :-)

                    System.Windows.MessageBox.Show(strMsg, strCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (SoapException ex)
            {
                strCaption = "Object Access Error";

                // An existing folder counts as success and no message box is shown, so a rerun can
                // reuse folders created earlier.
                if (ex.Message.IndexOf("AlreadyExists") > -1)
                {
                    strMsg = "Folder '" + folderPath + "' already exists.";
                    blnSuccess = true;
                }
                else
                {
                    strMsg = ex.Message;
                    System.Windows.MessageBox.Show(strMsg, strCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (InvalidOperationException inValidOp)
            {
                // An empty response content type means the endpoint answered with something other
                // than a SOAP response. The user is told to install the reports by hand.
                if (inValidOp.Message.IndexOf("Client found response content type of '', but expected 'text/xml'") > -1)
                {
                    strCaption = "Report Installation";
                    strMsg = "Your server does not have the files necessary to support the report "
                           + "installation wizard. Therefore, the Configuration Tool cannot "
                           + "continue with this part of the setup. A manual installation of "
                           + "the reports will be required.\n\n"
                           + "Please see the SynoVo Solutions online FAQ on how to manually "
                           + "install the SeldaTec reports.";
                    System.Windows.MessageBox.Show(strMsg, strCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    strCaption = "Invalid Operation";
                    strMsg = "An invalid operation occurred in the createFolder() method.\n\n"
                            + "TYPE:\n" + inValidOp.GetType().ToString() + "\n\n"
                            + "DESCRIPTION:\n" + inValidOp.Message;
                    System.Windows.MessageBox.Show(strMsg, strCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                strCaption = "Unexpected Error";
                strMsg = "An unexpected error occurred in the createFolder() method.\n\n"
                       + "TYPE:\n" + ex.GetType().ToString() + "\n\n"
                       + "DESCRIPTION:\n" + ex.Message;
                System.Windows.MessageBox.Show(strMsg, strCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return blnSuccess;
        } // END of createFolder Method


        private bool createDataSource(string folderPath)
        {
            // Starts as true and becomes false only in the catch blocks below. An AlreadyExists
            // error keeps it true.
            bool blnCreated = true;
            DataSourceDefinition def = new DataSourceDefinition();
            string strCaption = string.Empty;
            string strName = "RetroDS";
            string strMsg = string.Empty;


            // With Store and WindowsCredentials false, the server keeps the typed SQL login and
            // password and uses them for every report run.
            def.CredentialRetrieval = CredentialRetrievalEnum.Store;
            // Only the server and database go into the stored connect string, because the
            // credentials are supplied separately through UserName and Password.
            def.ConnectString = parseConn(strDBconnection);
            def.Enabled = true;
            def.EnabledSpecified = true;
            def.Extension = "SQL";
            def.ImpersonateUser = false;
            def.ImpersonateUserSpecified = false;
            def.WindowsCredentials = false;
            def.UserName = txtSQLAcct.Text;
            def.Password = pwdSQLAcct.Password;

            try
            {
                // Overwrite is false, so an existing data source is left unchanged. In that case
                // the credentials typed this time are not applied to it.
                RptSvr.CreateDataSource(strName, folderPath, false, def, null);
            }
            catch (SoapException ex)
            {
                // Most likely the data source already exists.
                if (ex.Message.IndexOf("AlreadyExists") == -1)
                {
                    strCaption = "Simply Object Access Protocol";
                    strMsg = "An object access error occurred in the createDataSource() method.\n\n"
                            + "TYPE:\n" + ex.GetType().ToString() + "\n\n"
                            + "DESCRIPTION:\n" + ex.Message;
                    System.Windows.MessageBox.Show(strMsg, strCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                    // Closes the window and returns false, so startPublisher skips publishing.
                    // startPublisher still updates the config tool window afterwards.
                    Close();
                    blnCreated = false;
                }
            }
            catch (Exception ex)
            {
                strCaption = "Unexpected Error";
                strMsg = "An unexpected error occurred in the createDataSource() method.\n\n"
                       + "TYPE:\n" + ex.GetType().ToString() + "\n\n"
                       + "DESCRIPTION:\n" + ex.Message;
                System.Windows.MessageBox.Show(strMsg, strCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
                blnCreated = false;
            }
            return blnCreated;
        } // END of createDataSource Method


        private string parseConn(string strConnection)
        {
            int intPos = -1;
            string strKey = string.Empty;
            // Splits on ';' and rebuilds a string from only the entries whose key is exactly "Data
            // Source" or "Initial Catalog", each followed by ';'. For example, "Data
            // Source=srv;Initial Catalog=Db;User ID=u;Password=p" gives "Data Source=srv;Initial
            // Catalog=Db;".
            string[] config = strConnection.Split(';');
            string strRawConn = string.Empty;
            string strValue = string.Empty;

            foreach (string s in config)
            {
                intPos = s.IndexOf("=");

                if (intPos > -1)
                {
                    strKey = s.Substring(0, intPos);
                    strValue = s.Substring(intPos + 1);
                }

                // Keys are compared exactly, so spellings such as "Server" or "Database", or a
                // different case, are dropped from the result.
                switch (strKey)
                {
                    case "Data Source":
                        strRawConn += s + ";";
                        break;
                    case "Initial Catalog":
                        strRawConn += s + ";";
                        break;
                } // END of SWITCH Block
            } // END of FOREACH Loop

            return strRawConn;
        } // END of parseConn Method


        private void publishImage(string sourceFileChildPath, string imageName,
                                  string folderPath, string description, string mimeType,
                                  string hidden, bool overwrite)
        {
            Property prop1 = new Property();
            Property prop2 = new Property();
            Property prop3 = new Property();
            Property[] props = new Property[3];
            string strCaption = "";
            string strMsg = "";

            // MimeType is sent together with the description and the Hidden flag, so the server
            // stores the resource with that content type.
            prop1.Name = "Description";
            prop1.Value = description;
            prop2.Name = "Hidden";
            prop2.Value = hidden;
            prop3.Name = "MimeType";
            prop3.Value = mimeType;

            props[0] = prop1;
            props[1] = prop2;
            props[2] = prop3;

            try
            {
                // The path is the report folder, the child folder and the file name joined with
                // backslashes. For example, "images" and "logo.png" give <report
                // folder>\images\logo.png.
                FileStream stream = File.OpenRead(txtRptDir.Text + @"\" + sourceFileChildPath + @"\" + imageName);
                Definition = new Byte[stream.Length];
                stream.Read(Definition, 0, (int)stream.Length);
                stream.Close();
            }
            catch (IOException exIO)
            {
                strCaption = "Input/Output Error";
                strMsg = exIO.Message;
                System.Windows.MessageBox.Show(strMsg, strCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                strCaption = "Unexpected Error";
                strMsg = "An unexpected error occurred in the publishImage() method.\n\n"
                       + "TYPE:\n" + ex.GetType().ToString() + "\n\n"
                       + "DESCRIPTION:\n" + ex.Message;
                System.Windows.MessageBox.Show(strMsg, strCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            try
            {
                CatalogItem item = new CatalogItem();
                // Uploads the bytes in Definition as a "Resource" item named after the file,
                // extension included, and fills the shared warnings field.
                item = RptSvr.CreateCatalogItem("Resource", imageName, folderPath, overwrite, Definition, props, out warnings);

                if (warnings != null)
                {
                    foreach (Warning warning in warnings)
                    {
                        // Each warning gets its own message box.
                        System.Windows.MessageBox.Show(warning.Message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    } // END of FOREACH Loop
                }
                else
                {
                    strCaption = "Publish Image";
                    strMsg = "Image '" + imageName + "' published successfully.";
                }
            }
            catch (SoapException exSoap)
            {
                strCaption = "Simple Access Error";

                // An existing image is recognised by the ErrorCode detail element and produces no
                // message box.
                if (exSoap.Detail["ErrorCode"].InnerText == "rsItemAlreadyExists")
                {
                    strMsg = "Image '" + folderPath + "/" + imageName + "' already exists "
                           + "and overwrite was " + overwrite;
                }
                else
                {
                    strMsg = "Error (" + imageName + ") " + exSoap.Detail["ErrorCode"].InnerText
                          + " (" + exSoap.Detail["Message"].InnerText + ")";
                    System.Windows.MessageBox.Show(strMsg, strCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                strCaption = "Unexpected Error";
                strMsg = "An unexpected error occurred in the publishImage() method.\n\n"
                       + "TYPE:\n" + ex.GetType().ToString() + "\n\n"
                       + "DESCRIPTION:\n" + ex.Message;
                System.Windows.MessageBox.Show(strMsg, strCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        } // END of publishImage Method


        private void publishItem(string sourceFileChildPath, string itemName, string itemType,
                                 string folderPath, string description, string hidden,
                                 bool overwrite, string dataSourcePath, string dataSourceName,
                                 string dataSetPath)
        {
            CatalogItem item = null;
            int intWarning = 0;
            Property prop1 = new Property();
            Property prop2 = new Property();
            Property[] props = new Property[2];
            string strCaption = string.Empty;
            string strItemName = string.Empty;
            string strMsg = string.Empty;

            prop1.Name = "Description";
            prop1.Value = description;
            prop2.Name = "Hidden";
            prop2.Value = hidden;
            props[0] = prop1;
            props[1] = prop2;

            // Removes the extension to get the catalog name, so Sales.rdl is published as Sales.
            // Any other itemType leaves the name empty.
            switch (itemType)
            {
                case "Report":
                    strItemName = itemName.Replace(".rdl", "");
                    break;
                case "DataSet":
                    strItemName = itemName.Replace(".rsd", "");
                    break;
            } // END of SWITCH Block

            // Read the file into the Byte array.
            try
            {
                // The file is read straight from the report folder box, joined with itemName.
                FileStream stream = File.OpenRead(txtRptDir.Text + @"\" + itemName);
                Definition = new Byte[stream.Length];
                stream.Read(Definition, 0, (int)stream.Length);
                stream.Close();
            }
            catch (IOException exIO)
            {
                strCaption = "Input/Output Error";
                strMsg = "An unexpected IO error occurred in the publishItem() method.\n\n"
                       + "TYPE:\n" + exIO.GetType().ToString() + "\n\n"
                       + "DESCRIPTION:\n" + exIO.Message;
                System.Windows.MessageBox.Show(strMsg, strCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                // Returns early, so nothing is uploaded when the file cannot be read.
                return;
            }
            catch (Exception ex)
            {
                strCaption = "Unexpected Error";
                strMsg = "An unexpected error occurred in the publishItem() method.\n\n"
                       + "TYPE:\n" + ex.GetType().ToString() + "\n\n"
                       + "DESCRIPTION:\n" + ex.Message;
                System.Windows.MessageBox.Show(strMsg, strCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Take the contents of the Byte array and write it to Reporting Server.
            try
            {
                strCaption = "Report Deployment";
                // Both callers pass overwrite true, so published items replace existing ones with
                // the same name and path.
                item = RptSvr.CreateCatalogItem(itemType, strItemName, folderPath, overwrite, Definition, props, out warnings);

                if (warnings != null)
                {
                    foreach (Warning warning in warnings)
                    {
                        // This is a non-violation if a user deploys a report that is
                        // not backed up by a datasource.
                        if (warning.Message.IndexOf("is not published") > -1)
                        {
                            continue;
                        }
                        else // There are other types of warnings to concern ourselves with.
                        {
                            intWarning += 1;
                        } // END of IF Block
                    } // END of FOREACH Loop
                } // END of warnings != null

                // intWarning counts only the warnings that were not skipped above. For example,
                // three warnings with one "is not published" among them give the message "with 2
                // warnings".
                if (intWarning > 0)
                {
                    strMsg = itemType + ": " + strItemName + " published successfully with "
                           + intWarning + " warnings";
                }
                else
                {
                    strMsg = itemType + ": " + strItemName + " published successfully";
                }

                // Reports must be assigned a datasource and dataset; otherwise,
                // they remain "live" orphans after the Installation Wizard is launched 
                // to create the reports.
                if (itemType == "Report")
                {
                    // For each data source the report declares, the reference is set to
                    // dataSourcePath/dataSourceName under the name dataSourceName. Each
                    // SetItemDataSources call sends a single entry.
                    DataSource[] dataSources = RptSvr.GetItemDataSources(folderPath + "/" + strItemName);

                    foreach (DataSource dataSourceIN in dataSources)
                    {
                        DataSource ds = new DataSource();
                        DataSourceReference dsr = new DataSourceReference();
                        dsr.Reference = dataSourcePath + "/" + dataSourceName;
                        ds.Item = dsr;
                        ds.Name = dataSourceName;
                        DataSource[] dsARR = new DataSource[1] { ds };
                        RptSvr.SetItemDataSources(folderPath + "/" + strItemName, dsARR);

                        strMsg = "Report: " + strItemName + " DataSource set to " + dataSourcePath
                               + "/" + dataSourceName + " successfully";
                    } // END of FOREACH

                    // Each shared dataset reference in the report is pointed at dataSetPath plus
                    // the reference's own name. A reference named Orders therefore needs a
                    // published dataset named Orders in the Datasets folder.
                    ItemReferenceData[] itemRefs = RptSvr.GetItemReferences(folderPath + "/" + strItemName,"DataSet");

                    foreach (ItemReferenceData itemRefIN in itemRefs)
                    {
                        ItemReference[] refs = new ItemReference[1];
                        ItemReference itemRef = new ItemReference();
                        itemRef.Name = itemRefIN.Name;
                        itemRef.Reference = dataSetPath + "/" + itemRefIN.Name;
                        refs[0] = itemRef;
                        RptSvr.SetItemReferences(folderPath + "/" + strItemName, refs);

                        strMsg = "Report: " + strItemName + " DataSet set to " + dataSetPath
                               + "/" + itemRefIN.Name + " successfully";
                    } // END of FOREACH
                } // END of IF Block

                // Datasets must be assigned a datasource name/path.
                if (itemType == "DataSet")
                {
                    // Only the first data source reference of the dataset is rebound. A dataset
                    // with no such reference makes itemRefs[0] throw, and the general catch
                    // reports it.
                    ItemReferenceData[] itemRefs = RptSvr.GetItemReferences(folderPath + "/" + strItemName, "DataSource");

                    ItemReference[] refs = new ItemReference[1];
                    ItemReference itemRef = new ItemReference();
                    itemRef.Name = itemRefs[0].Name;
                    itemRef.Reference = dataSourcePath + "/" + dataSourceName;
                    refs[0] = itemRef;
                    RptSvr.SetItemReferences(folderPath + "/" + strItemName, refs);

                    strMsg = "DataSet: " + strItemName + " Data Source set to "
                           + dataSourcePath + "/" + dataSourceName + " successfully";
                } // END of IF Block
            }
            catch (SoapException exSOAP)
            {
                strCaption = "Simple Object Access Protocol";

                // Unlike the other methods, an existing item here also produces an error message
                // box.
                if (exSOAP.Detail["ErrorCode"].InnerText == "rsItemAlreadyExists")
                {
                    strMsg = itemType + ": " + folderPath + "/"
                           + strItemName + " already exists and overwrite = " + overwrite;
                }
                else
                {
                    strMsg = "Error: (" + strItemName + ") " + exSOAP.Detail["ErrorCode"].InnerText
                          + " (" + exSOAP.Detail["Message"].InnerText + ")";
                }

                System.Windows.MessageBox.Show(strMsg, strCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                strCaption = "Unexpected Error";
                strMsg = "An unexpected error occurred in the publishItem() method.\n\n"
                       + "TYPE:\n" + ex.GetType().ToString() + "\n\n"
                       + "DESCRIPTION:\n" + ex.Message;
                System.Windows.MessageBox.Show(strMsg, strCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        } // END of publishItem Method


        private void delItems(string basePath)
        {
            // Each name is deleted through its own deleteItem call, so a failure on one item is
            // reported and the remaining deletions still run.
            deleteItem(basePath, "Object_1");
            deleteItem(basePath, "Object_2");
            deleteItem(basePath, "Object_3");
            deleteItem(basePath, "Object_N");
        } // END of delItems Method


        private void deleteItem(string folderPath, string itemName)
        {
            string strCaption = "";
            string strMsg = "";

            try
            {
                // The item path is folderPath + "/" + itemName, so a folderPath of "/" gives a
                // double slash.
                RptSvr.DeleteItem(folderPath + "/" + itemName);
            }
            catch (SoapException exSOAP)
            {
                strCaption = "Object Access Error";

                // A missing item is recognised by its message text and gets a shorter message.
                // Other SOAP errors show the server's ErrorCode and Message detail elements.
                if (exSOAP.Message.IndexOf("cannot be found") > -1)
                {
                    strMsg = "Cannot delete. The item '" + itemName + "' does not exist.";
                }
                else
                {
                    strMsg = "Error (" + itemName + ") " + exSOAP.Detail["ErrorCode"].InnerText
                          + " (" + exSOAP.Detail["Message"].InnerText + ")";
                }

                System.Windows.MessageBox.Show(strMsg, strCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception ex)
            {
                strCaption = "Unexpected Error";
                strMsg = "An unexpected error occurred in the publishItem() method.\n\n"
                       + "TYPE:\n" + ex.GetType().ToString() + "\n\n"
                       + "DESCRIPTION:\n" + ex.Message;
                System.Windows.MessageBox.Show(strMsg, strCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        } // END of deleteItem Method

        #endregion
    } // END of CLASS
} // END of NameSpace
