/**********************************************************************************

    SeldaTecMgr Application
    ChangePwd.xaml.cs

    DESCRIPTION

    This window allows the user to change the password for the SeldaTec SQL
    account, and offers to create that account if it does not exist.

*/

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using System.Data.SqlClient;

using RetroLibrary;
using clsMessage = RetroLibrary.clsMessages;
using static RetroLibrary.clsMessages;
using clsConn = RetroLibrary.clsConnSettings;
using static RetroLibrary.clsConnSettings;
using clsCbo = RetroLibrary.clsComboBoxes;
using static RetroLibrary.clsComboBoxes;
using clsMouse = RetroLibrary.clsMousePointers;
using static RetroLibrary.clsMousePointers;
using clsParse = RetroLibrary.clsStrParsers;
using static RetroLibrary.clsStrParsers;
using clsDBObjs = RetroLibrary.clsDBObjects;
using static RetroLibrary.clsDBObjects;

namespace SeldaTecMgr
{
   /// <summary>
   /// Interaction logic for ChangePwd.xaml
   /// </summary>
   public partial class ChangePwd : Window
   {
      // Set a constant with the SeldaTec account name.
      const string strRETRO_ERS_ACCOUNT = "SeldaTecUser";


      /// <summary>
      /// Static, so the count and the timeout below are shared by every window instance and keep
      /// their values between calls. Each timeout adds 30 seconds, so successive tries wait 30, 60,
      /// 90 and 120 seconds. The count is only reset when the user chooses to keep waiting.
      /// </summary>
      public static int intNumTimeouts = 0;       // Keeps track of how many timeouts have occurred
                                                  //  while awaiting a response from method objCreated()
      public static int intSeconds = 30;


      public string strInstance = string.Empty;   // Stores current Instance name.
      public string strDatabase = string.Empty;   // Stores current Database name.
      public string strAuthenti = string.Empty;   // Stores current Authentication mode chosen by user.
      public string strSQLAccnt = string.Empty;   // Stores current user ID (if SQL accnt).
      public string strPassword = string.Empty;   // Stores user-supplied password if SQL account chosen.



      /// <summary>
      /// Constructor
      /// </summary>
      public ChangePwd()
      {
         InitializeComponent();

      }  // End constructor ChangePwd().


      /// <summary>
      /// The window Loaded event.
      /// </summary>
      private void Window_Loaded( object sender, RoutedEventArgs e )
      {
         // Local variable declarations ....
         bool blnExit = false,
              blnIsExpressEd = false;

         MessageBoxResult msbResult = MessageBoxResult.None;

         string strCaption = "SeldaTec Account",
                strDDL = "",
                strMsg = "The SeldaTec account (SeldaTecUser) does not exist. " +
                         "Would you like to create it now?";


         SqlConnection conTest = new SqlConnection();
         SqlCommand cmdCheck = new SqlCommand();
         SqlDataReader drdTemp = null;



         // Open a test connection to the instance.
         conTest.ConnectionString = RetroLibrary.clsConnSettings.strPubConn;
         conTest.Open();

         // See if the SeldaTec account exists ....
         cmdCheck.CommandText = "SELECT loginname " +
                                "FROM master.dbo.syslogins " +
                                "WHERE name LIKE 'SeldaTecUser'";

         cmdCheck.Connection = conTest;

         // The reader must be closed before the connection, and the cleanup below is skipped if
         // any earlier call throws.
         drdTemp = cmdCheck.ExecuteReader();

         drdTemp.Read();

         // If we did not get any rows, the account does not exist ....
         if ( drdTemp.HasRows == false )
         {
            // Get user input.
            blnExit = true;

            // Defaults to No, so pressing Enter does not create the account.
            msbResult = MessageBox.Show( strMsg, strCaption, MessageBoxButton.YesNo,
                                         MessageBoxImage.Question, MessageBoxResult.No );

            if ( msbResult == MessageBoxResult.Yes )
            {
               // Show the SQL Account dialog box ....
               DBAcct diagAcct = new DBAcct();
               diagAcct.ShowDialog();


               // Parse connection and set module-level toggle variables ....
               parseConn( RetroLibrary.clsConnSettings.strPubConn );

               blnIsExpressEd = RetroLibrary.clsConnSettings.isExpressEd( strInstance,
                                                                      strAuthenti,
                                                                      strSQLAccnt,
                                                                      strPassword );

               // Show success or failure ....
               if ( objCreated( blnIsExpressEd, "User", strRETRO_ERS_ACCOUNT, strDDL ) == true )
               {
                  strMsg = "The process SUCCEEDED in creating the SeldaTec account.";

                  MessageBox.Show( strMsg, strCaption, MessageBoxButton.OK,
                                   MessageBoxImage.Asterisk );
               }
               else
               {
                  strMsg = "The process FAILED in creating the SeldaTec account.";

                  MessageBox.Show( strMsg, strCaption, MessageBoxButton.OK,
                                   MessageBoxImage.Exclamation );
               }

            }  // End if the user said to do it.

         }  // End if the account does not exist.

         drdTemp.Close();

         conTest.Close();

         drdTemp.Dispose();
         cmdCheck.Dispose();
         conTest.Dispose();


         // If the SeldaTec account did not exist, exit ....
         if ( blnExit == true )
            Close();

      }  // End Window_Loaded().


      /// <summary>
      /// Handler for the GotFocus event.  This makes typing in the password
      /// easier, since a PasswordBox control does not support the SelectAll
      /// property.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void pwdCurr_GotFocus( object sender, RoutedEventArgs e )
      {
         // Selects the entire password text value.
         pwdCurr.SelectAll();

      }  // End pwdCurr_GotFocus().


      /// <summary>
      /// Handler for the PasswordChanged event.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void pwdCurr_PasswordChanged( object sender, RoutedEventArgs e )
      {
         // Tog the Apply button if possible.
         togApplyBtn();

      }  // End pwdCurr_PasswordChanged().

     

      /// <summary>
      /// Handler for the GotFocus event.  This makes typing in the password
      /// easier, since a PasswordBox control does not support the SelectAll
      /// property.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void pwdNew_GotFocus( object sender, RoutedEventArgs e )
      {
         // Selects the entire password text value.
         pwdNew.SelectAll();

      }  // End pwdNew_GotFocus().


      /// <summary>
      /// Handler for the PasswordChanged event.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void pwdNew_PasswordChanged( object sender, RoutedEventArgs e )
      {
         // Tog the Apply button if possible.
         togApplyBtn();

      }  // End pwdNew_PasswordChanged().



      /// <summary>
      /// Handler for the GotFocus event.  This makes typing in the password
      /// easier, since a PasswordBox control does not support the SelectAll
      /// property.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void pwdConfirm_GotFocus( object sender, RoutedEventArgs e )
      {
         // Selects the entire password text value.
         pwdConfirm.SelectAll();

      }  // End pwdConfirm_GotFocus().


      /// <summary>
      /// Handler for the PasswordChanged event.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void pwdConfirm_PasswordChanged( object sender, RoutedEventArgs e )
      {
         // Tog the Apply button if possible.
         togApplyBtn();

      }  // End pwdConfirm_PasswordChanged().


      /// <summary>
      /// Handler for the Click event.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void btnApply_Click( object sender, RoutedEventArgs e )
      {
         // Local variable declarations ....
         bool blnSuccess = false;

         string strCaption = "Password Confirmation",
                strMsg = "The new password failed confirmation. Please " +
                         "reenter the new password and try to confirm again.";


         // Display the hourglass cursor ....
         using ( waitCursor hourglassCurs = new waitCursor() )
         {
            // Attempt to update the password ....
            if ( validCurrPwd( pwdCurr.Password ) == true )
            {
               // If the new password and confirmation value are equal,
               //  update the password in SQL Server ....
               if ( pwdNew.Password == pwdConfirm.Password )
               {
                  // Reached only after a connection as SeldaTecUser has opened with the current
                  // password, and after the new password matches the confirmation. A password the
                  // server rejects, e.g. by its policy, is shown and the window stays open.
                  try
                  {
                     updatePwd( pwdCurr.Password, pwdNew.Password );

                     // Set the message ....
                     strCaption = "Change Password";
                     strMsg = "Password for RetrERS account was successfully changed.";

                     blnSuccess = true;
                  }
                  catch ( Exception errChng )
                  {
                     MessageBox.Show( errChng.Message, "Change Password", MessageBoxButton.OK,
                                      MessageBoxImage.Hand );
                  }
               }
               else
               {
                  MessageBox.Show( strMsg, strCaption, MessageBoxButton.OK,
                                   MessageBoxImage.Hand );
               }
            }
         }

         // Shown after the using block ends, so the normal cursor is back before the dialog
         // appears. Failures have already shown their own messages inside validCurrPwd or above.
         if ( blnSuccess == true )
         {
            MessageBox.Show( strMsg, strCaption, MessageBoxButton.OK,
                             MessageBoxImage.Asterisk );

            Close();
         }

      }  // End btnApply_Click().

      
      /// <summary>
      /// Handler for the Click event.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void btnCancel_Click( object sender, RoutedEventArgs e )
      {
         Close();

      }  // End btnCancel_Click().



      /// <summary>
      /// Separates connection string into individual, appropriately named variables.
      /// </summary>
      private void parseConn( string strConnection )
      {
         int   intFind = -1;

         string strProp = string.Empty,
                strTemp = string.Empty;

         string[] strConn = strConnection.Split( ';' );


         // Defaults to SQL authentication. An "Integrated Security" key switches to WIN unless its
         // value is false or no.
         strAuthenti = "SQL";

         // Read each property.
         foreach ( string strItem in strConn )
         {
            intFind = strItem.IndexOf( "=" );

            if ( intFind > -1 )
            {
               strProp = strItem.Substring( 0, intFind );
               strTemp = strItem.Substring( intFind + 1 );
            }

            // Keys must match exactly, including case and spacing. "User ID" or "Server" would be
            // ignored.
            switch ( strProp )
            {
               case "Data Source":
                  this.strInstance = strTemp;
                  break;

               case "Initial Catalog":
                  this.strDatabase = strTemp;
                  break;

               case "Integrated Security":
                  // Windows authentication unless the key is set to false or no.
                  if ( strTemp.Trim().ToLower() != "false" && strTemp.Trim().ToLower() != "no" )
                     this.strAuthenti = "WIN";
                  break;

               case "User Id":
                  this.strSQLAccnt = strTemp;
                  break;

               case "Password":
                  this.strPassword = strTemp;
                  break;

               default:
                  break;
            }
         }

      }  // End parseConn().


      /// <summary>
      /// Attempts to create the specified object through the instance's master database.
      /// </summary>
      /// <param name="blnIsExpressEd"></param>
      /// <param name="strObjType"></param>
      /// <param name="strObjName"></param>
      /// <param name="strObjPath"></param>
      /// <returns></returns>
      private bool objCreated( bool blnIsExpressEd, string  strObjType,
                               string strObjName, string    strObjPath )
      {
         bool blnCreated = false;

         string strCaption = "Unexpected Error",
                strErrObj = "",
                strErrMsg = "An unexpected error occurred in method objCreated()\n\n",
                strConn = "Data Source=" + strInstance + ";" +
                         "Initial Catalog=master;";


         SqlConnection conTest = new SqlConnection();
         SqlCommand cmdCreate = new SqlCommand();

         // Attempt to create the object.
         try
         {
            // Build the connection for the chosen authentication mode ....
            if ( strAuthenti == "WIN" )
               strConn = strConn + "Integrated Security=SSPI;";
            else
               strConn = strConn + "User Id=" + strSQLAccnt + ";" +
                        "Password=" + strPassword + ";";


            // Invoke the command to create the object ....
            conTest.ConnectionString = strConn;
            // The catalog is always master, whatever database the shared connection names. The
            // credentials come from the fields set by parseConn.
            conTest.Open();

            cmdCreate.CommandText = clsDBObjs.getCommand( strObjName, strObjPath );
            // Grows by 30 seconds after each timeout, as described at intNumTimeouts.
            cmdCreate.CommandTimeout = intSeconds;
            cmdCreate.Connection = conTest;

            cmdCreate.ExecuteNonQuery();

            conTest.Close();

            blnCreated = true;
         }
         catch ( SqlException sqlErr )
         {
            // If the SQL Server is blocking system stored procedure execution,
            //  allow it ....
            if ( sqlErr.Message.IndexOf( "SQL Server blocked access to" ) > -1 )
            {
               // Pulls the blocked component's name out of the error text, so it can be enabled
               // for the retry and disabled again afterward.
               strErrObj = this.extractComponent( sqlErr.Message );
               sqlOpAccess( strInstance, strAuthenti, strSQLAccnt, strPassword,
                            strErrObj, false );

               // Retries with the blocked component enabled, then disables it again whatever the
               // retry returned. The disable call must stay after the retry, or the component
               // would be left switched on.
               blnCreated = objCreated( blnIsExpressEd, strObjType, strObjName, strObjPath );

               sqlOpAccess( strInstance, strAuthenti, strSQLAccnt, strPassword,
                            strErrObj, true );

            }  // End if the SQL Server is blocking access to a component.
            else if ( sqlErr.Message.IndexOf( "already exists" ) > -1 )
            {
               // An object that already exists returns false with no message, so callers cannot
               // tell it apart from a silent failure.
               return blnCreated;
            }
            else
            {
               // Examine timeout error ....
               if ( sqlErr.Message.StartsWith( "Timeout expired" ) )
               {
                  intNumTimeouts++;
                  intSeconds += 30;

                  // The first three timeouts retry silently, each with a longer command timeout.
                  // From the fourth timeout on, the user is asked before every further try.
                  if ( intNumTimeouts < 4 )
                  {
                     blnCreated = objCreated( blnIsExpressEd, strObjType, strObjName, strObjPath );
                  }
                  else
                  {
                     strCaption = "Object " + strObjName;
                     strErrMsg = "The creation of this object is taking longer than expected. " +
                           "Do you want to continue waiting?\n\n" +
                           "Click [Yes] to continue or click [No] to stop the process.\n\n" +
                           "If you click [No], this object may need to be created manually. " +
                           "Contact Technical Support if you need assistance.";

                     MessageBoxResult msgRslt = MessageBox.Show( strErrMsg, strCaption,
                                                MessageBoxButton.YesNo, MessageBoxImage.Question,
                                                MessageBoxResult.Yes );

                     if ( msgRslt == MessageBoxResult.Yes )
                     {
                        // Resetting the count gives three more silent retries before the user is
                        // asked again. The timeout is not reset and keeps growing.
                        intNumTimeouts = 0;
                        blnCreated = objCreated( blnIsExpressEd, strObjType, strObjName, strObjPath );
                     }
                  }
               }
               else
               {
                  // All other errors display to the user ....
                  strErrMsg = strErrMsg +
                              "DESCRIPTION:\n" + sqlErr.Message + "\n\n" +
                              strObjType + ": " + strObjName;

                  MessageBox.Show( strErrMsg, strCaption, MessageBoxButton.OK,
                                   MessageBoxImage.Hand );
               }
            }
         }
         catch ( Exception genErr )
         {
            strErrMsg = strErrMsg +
                        "TYPE:\n" + genErr.GetType().ToString() + "\n\n" +
                        "DESCRIPTION:\n" + genErr.Message;

            MessageBox.Show( strErrMsg, strCaption, MessageBoxButton.OK,
                             MessageBoxImage.Hand );
         }
         finally
         {
            cmdCreate.Dispose();
            conTest.Dispose();
         }

         return blnCreated;

      }  // End objCreated().


      /// <summary>
      /// Enables or disables the Apply button.
      /// </summary>
      private void togApplyBtn()
      {
         // Enables Apply only when all three boxes are non-empty. Whether the new and confirm
         // values match is checked only on click.
         if ( ( pwdCurr.Password.Length > 0 && pwdNew.Password.Length > 0 ) &&
              pwdConfirm.Password.Length > 0 )
         {
            btnApply.IsEnabled = true;
         }
         else
         {
            btnApply.IsEnabled = false;
         }

      }  // End togApplyBtn().


      /// <summary>
      /// Extracts the object name from the SQL error message.
      /// </summary>
      /// <param name="strMsg"></param>
      /// <returns></returns>
      private string extractComponent( string strMsg )
      {
         const string strFTEXT = "of component '";

         // Skips past the marker text so the substring starts at the first character of the
         // component name quoted in the SQL Server message.
         int intFind = strMsg.IndexOf( strFTEXT ) + strFTEXT.Length;
         string strObj = strMsg.Substring( intFind );

         intFind = strObj.IndexOf( "'" );
         strObj = strObj.Substring( 0, intFind );

         return strObj;

      }  // End extractComponent().


      /// <summary>
      /// Opens a test connection to the Instance server to make sure
      /// the password entered is correct.
      /// </summary>
      /// <param name="strPwd"></param>
      /// <returns></returns>
      private bool validCurrPwd( string strPwd )
      {
         bool blnIsValid = false;

         string strCaption = "Change Password",
                strErrMsg = "Invalid password. Please try again.";


         SqlConnection conTest = new SqlConnection();

         // Attempt the connection.
         try
         {
            conTest.ConnectionString = getTestCon( pwdCurr.Password );
            conTest.Open();

            blnIsValid = true;
         }
         catch ( SqlException sqlErr )
         {
            strCaption = "SQL Error";

            // Unable to open the DB ....
            if ( sqlErr.Message.IndexOf( "Cannot open database" ) > -1 )
            {
               // A database that cannot be opened is reported with the same invalid-password text
               // as a failed login.
               MessageBox.Show( strErrMsg, strCaption, MessageBoxButton.OK,
                                MessageBoxImage.Hand );
            }
            else if ( sqlErr.Message.IndexOf( "Login failed for user" ) > -1 )
            {
               strCaption = "Change Password";
               strErrMsg = "Invalid password. Please try again.";

               MessageBox.Show( strErrMsg, strCaption, MessageBoxButton.OK,
                                MessageBoxImage.Asterisk );
            }
            else
            {
               strErrMsg = "A SQL error occurred in method validCurrPwd().\n\n" +
                           "TYPE:\n" + sqlErr.GetType().ToString() +
                           "\n\n" + "DESCRIPTION:\n" + sqlErr.Message;

               MessageBox.Show( sqlErr.Message, strCaption, MessageBoxButton.OK,
                                MessageBoxImage.Hand );
            }
         }
         catch ( Exception genErr )
         {
            strCaption = "Unexpected Error";
            strErrMsg = "An unexpected error occurred in method validCurrPwd().\n\n" +
                        "TYPE:\n" + genErr.GetType().ToString() +
                        "\n\n" + "DESCRIPTION:\n" + genErr.Message;


            MessageBox.Show( strErrMsg, strCaption, MessageBoxButton.OK,
                             MessageBoxImage.Hand );
         }
         finally
         {
            // Close is allowed on a connection that never opened, so this cleanup also runs when
            // Open fails.
            conTest.Close();
            conTest.Dispose();
         }

         return blnIsValid;

      }  // End validCurrPwd().


      /// <summary>
      /// Uses the supplied password to formulate a connection string that will
      /// be used to connect to the TargetInstance Database.
      /// </summary>
      /// <param name="strAcctPwd"></param>
      /// <returns></returns>
      private string getTestCon( string strAcctPwd )
      {
         int  intFind = -1;

         string strProp = "",
                strCaption = "",
                strServer = "",
                strDB = "",
                strCon = "",
                strValue = "",
                strErrMsg = "";


         // Get the current connection so we can rebuild it using
         //  the supplied password ....
         string[] strConn = RetroLibrary.clsConnSettings.strPubConn.Split( ';' );

         // Process each of the connection properties ....
         try
         {
            foreach ( string strProperty in strConn )
            {
               intFind = strProperty.IndexOf( '=' );

               // Requires at least one character before '='. Empty items, such as the one after a
               // trailing ';', and items starting with '=' are skipped.
               if ( intFind > 0 )
               {
                  strProp = strProperty.Substring( 0, intFind );
                  strValue = strProperty.Substring( intFind + 1 );

                  switch ( strProp )
                  {
                     case "Data Source":
                        strServer = strValue;
                        break;
                     case "Initial Catalog":
                        strDB = strValue;
                        break;
                     default:
                        break;
                  }
               }
            }

            // Only the server and database are kept from the shared connection. The login is
            // always SeldaTecUser with the given password, so the test proves that account's
            // password and not the caller's. If an exception is thrown, an empty string is
            // returned and the later Open fails.
            strCon = "Data Source=" + strServer + ";" +
                     "Initial Catalog=" + strDB + ";" +
                     "User Id=" + strRETRO_ERS_ACCOUNT + ";" +
                     "Password=" + strAcctPwd + ";";
         }
         catch ( Exception genErr )
         {
            strCaption = "Unexpected Error";
            strErrMsg = "An unexpected error occurred in method getTestCon().\n\n" +
                        "TYPE:\n" + genErr.GetType().ToString() +
                        "\n\n" + "DESCRIPTION:\n" + genErr.Message;

            MessageBox.Show( strErrMsg, strCaption, MessageBoxButton.OK,
                             MessageBoxImage.Hand );
         }

         return strCon;

      }  // End getTestCon().


      /// <summary>
      /// Changes the account password.
      /// </summary>
      /// <param name="strOldPwd"></param>
      /// <param name="strNewPwd"></param>
      private void updatePwd( string strOldPwd, string strNewPwd )
      {
         SqlConnection conTest = new SqlConnection();
         SqlCommand cmdChng = new SqlCommand();

         conTest.ConnectionString = RetroLibrary.clsConnSettings.strPubConn;
         try
         {
            conTest.Open();

            // Doubling single quotes keeps a quote inside a password within the T-SQL string literal.
            // OLD_PASSWORD makes the server check the current password again as part of the change.
            cmdChng.CommandText = "ALTER LOGIN SeldaTecUser " +
                                  "WITH PASSWORD = '" + strNewPwd.Replace( "'", "''" ) + "' " +
                                  "OLD_PASSWORD = '" + strOldPwd.Replace( "'", "''" ) + "'";

            cmdChng.Connection = conTest;

            cmdChng.ExecuteNonQuery();

            conTest.Close();
         }
         finally
         {
            cmdChng.Dispose();
            conTest.Dispose();
         }

      }  // End updatePwd().
   }
}
