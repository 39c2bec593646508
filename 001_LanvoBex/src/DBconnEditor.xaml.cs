using System;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using LanvoBex.Library;

namespace LanvoBex
{
	/// <summary>
	/// designed to fetch server instance name and create a connection string for the user or the dbsRetro database;
	/// any change to server or database requires a new connection string be generated
	/// </summary>
	public partial class DBconnEditor : Window
	{
		// the connection string as it was when the editor opened; Cancel puts it back
		private string strOpenedConn = clsConnSettings.strPubConn;

		public DBconnEditor()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Fills the controls from strPubConn by splitting on ';' and then at the first '='. For
		/// example, "Data Source=SRV1;Initial Catalog=dbsRetro;Integrated Security=SSPI;" sets
		/// instance SRV1 and database dbsRetro and checks Windows. Names must match exactly, so
		/// "User ID" or "Server" are ignored. The empty segment after a trailing ';' has no '=' and
		/// is skipped.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			int intEqual = 0;
			string strConnName = "";
			string strConnVal = "";

			foreach (string strSetting in clsConnSettings.strPubConn.Split(';'))
			{
				intEqual = strSetting.IndexOf('=');
				if (intEqual > -1)
				{
					strConnName = strSetting.Substring(0, intEqual);
					strConnVal = strSetting.Substring(intEqual + 1);

					switch (strConnName)
					{
						case "Data Source":
							txtSQLInstance.Text = strConnVal;
							break;

						case "Initial Catalog":
							txtDB.Text = strConnVal;
							break;

						// Order matters: if this key follows User Id or Password, checking rdbWin
						// unchecks rdbSQL, and rdbSQL_Unchecked clears the account and password
						// just loaded.
						case "Integrated Security":
							rdbWin.IsChecked = true;
							break;

						case "User Id":
							txtSQLAcct.Text = strConnVal;
							// Checking rdbSQL fires rdbSQL_Checked, which enables the account and
							// password boxes.
							rdbSQL.IsChecked = true;
							break;

						case "Password":
							pwdSQLAcct.Password = strConnVal;
							rdbSQL.IsChecked = true;
							break;

					}	// end switch
				}
			}

			// Falls back to the default database when the string names none.
			if (txtDB.Text == string.Empty)
				txtDB.Text = "dbsRetro";

			txtSQLInstance.Focus();
		}

		private void rdbSQL_Checked(object sender, RoutedEventArgs e)
		{
			txtSQLAcct.IsEnabled = (bool)rdbSQL.IsChecked;
			pwdSQLAcct.IsEnabled = (bool)rdbSQL.IsChecked;

		}

		/// <summary>
		/// This runs whenever SQL authentication is deselected, so switching back to it starts with
		/// blank credentials.
		/// </summary>
		private void rdbSQL_Unchecked(object sender, RoutedEventArgs e)
		{
			// clear sql acct and pwd settings
			txtSQLAcct.Text = "";
			pwdSQLAcct.Password = "";

			txtSQLAcct.IsEnabled = (bool)rdbSQL.IsChecked;
			pwdSQLAcct.IsEnabled = (bool)rdbSQL.IsChecked;
		}

		private void pwdSQLAcct_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				txtSQLAcct.Focus();

				using (clsIO.waitCursor cursor = new clsIO.waitCursor())
					testCon();
			}

			// show Caps Lock alert if caps are on
			if (Keyboard.GetKeyStates(Key.CapsLock) == KeyStates.Toggled)
			{ lblCapsLockOn.Visibility = System.Windows.Visibility.Visible; }
			else
			{ lblCapsLockOn.Visibility = System.Windows.Visibility.Hidden; }

		}

		private void btnTestCon_Click(object sender, RoutedEventArgs e)
		{
			using (clsIO.waitCursor cursor = new clsIO.waitCursor())
				testCon();
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			// error control
			string strTitle = "";
			string strMsg = "";

			// Close sits in finally, so the window closes even after an error message.
			// DBconfigTool is switched over before the settings are saved.
			try
			{
				// prepare the DBconfigTool window to receive the new connection string
				foreach (Window wind in System.Windows.Application.Current.Windows)
				{
					if (wind.GetType() == typeof(DBconfigTool))
					{
						DBconfigTool config = (DBconfigTool)wind;
						config.btnConSQLSvr.IsEnabled = false;
						config.btnConSQLSvr.Visibility = Visibility.Hidden;
						config.btnSecureAcct.IsEnabled = true;
						config.btnCancel.Content = "Cancel";
					}
				}

				// call method to update connections settings in XML and clsConnSettings
				updateConnInfo();

				// find any Backupsets window and force it to refresh
				foreach (Window wind in Application.Current.Windows)
				{
					if (wind.GetType() == typeof(Backupsets))
					{
						Backupsets winBU = (Backupsets)wind;
						winBU.refreshGrid();
					}
				}

			}
			catch (Exception ex)
			{
				strTitle = "Unexpected Error";
				strMsg = "An unexpected error occurred in event btnOK_Click(().\n\nTYPE:\n" +
					ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
				MessageBox.Show(strMsg, strTitle,
					MessageBoxButton.OK, MessageBoxImage.Hand);

			}
			finally
			{
				this.Close();
			}

		}	// end btnOK

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			clsConnSettings.strPubConn = strOpenedConn;
			this.Close();
		}

		private string getConnector()
		{
			// error control
			string strTitle = "";
			string strMsg = "";

			string conn = "";
			string dataSource = "";
			// The test always targets master, so it does not depend on the database existing;
			// txtDB is not part of this string.
			string initCatalog = "master";	// connect to the system database until there's a db to connect to

			try
			{
				// construct the connstring to be tested
				dataSource = txtSQLInstance.Text;
				// For example, instance "SRV1\SQLEXPRESS" with Windows authentication gives "Data
				// Source=SRV1\SQLEXPRESS;Initial Catalog=master;Integrated Security=SSPI;".
				conn = "Data Source=" + dataSource + ";Initial Catalog=" + initCatalog;

				// determine Authentication Type
				if ((bool)rdbWin.IsChecked)
				{
					conn += ";Integrated Security=SSPI;";
				}
				else
				{
                    conn += ";User Id=" + txtSQLAcct.Text + ";Password=" + pwdSQLAcct.Password + ";";
				}
			}	// end try
			catch (Exception ex)
			{
				strTitle = "Unexpected Error";
				strMsg = "An unexpected error occurred in method getConnector().\n\nTYPE:\n" +
					ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
				MessageBox.Show(strMsg, strTitle,
					MessageBoxButton.OK, MessageBoxImage.Hand);
			}	// end catch

			return conn;

		}	// end getConn()

		private void testCon()
		{

            // connection string info, sql connection and error control strings
			string strConn = "";
			string strTitle = "Connection Test";
			string strMsg = "";
            string strConfirm = "Test connection succeeded.";
			SqlConnection sqlConn = new SqlConnection();

			// test the connection
			try
			{
				// fetch the connection string and test the connection
                strConn = getConnector();
				sqlConn.ConnectionString = strConn;
				sqlConn.Open();

				// if we make it to here, access succeeded
                MessageBox.Show(strConfirm, strTitle,
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);

                // replace the 'master' intial catalog with the chosen database and update the conn string property
                strConn = strConn.Replace("Initial Catalog=master", "Initial Catalog=" + txtDB.Text);
                clsConnSettings.strPubConn = strConn;

                btnOK.IsEnabled = true;

            }	// end try
			catch (SqlException SQLexc)
			{
                // if dbsRetro doesn't exist, we're still cool since we are not trapping for any
                // additional attributes at this point
                if (SQLexc.Message.IndexOf("Cannot open database") > -1)
                {
                    btnOK.IsEnabled = true;
                }
                else
                {
				    MessageBox.Show(SQLexc.Message, strTitle,
					    MessageBoxButton.OK, MessageBoxImage.Hand);

                    btnOK.IsEnabled = false;
                }
			}
			catch (Exception ex)
			{
				// e.g. a malformed connection string
				MessageBox.Show(ex.Message, strTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
				btnOK.IsEnabled = false;
			}
			finally
			{
				// These run whether or not Open succeeded; Close on an unopened connection does
				// nothing.
				sqlConn.Close();
				sqlConn.Dispose();
			}

		}	// end testCon();

		/// <summary>
		/// Decrypts the file, writes each setting, then encrypts it again. If any setConn throws,
		/// the encrypt step is skipped and the file is left as it was after decryption. The
		/// returned XmlDocument is not used.
		/// </summary>
		private void updateConnInfo()
		{
			// error control
			string strTitle = "";
			string strMsg = "";

			string strPath = clsAppSettings.appPath() + @"\SeldaTecconfig.xml";

			XmlDocument xmlDoc = new XmlDocument();

			try									
			{
				// need to decrypt the connection strings before we manipulate them
				xmlDoc = clsCryptos.accessXML("Decrypt", strPath, true);

				// update the sql connection settings collection
				clsConnSettings.setConn(strPath, "DataSource", txtSQLInstance.Text);
				clsConnSettings.setConn(strPath, "Database", txtDB.Text);

				if ((bool)rdbWin.IsChecked)
				{
                    // using Windows authentication
                    clsConnSettings.setConn(strPath, "Authentication", "Windows");
					
                    // clear the user id and password setting
                    clsConnSettings.setConn(strPath, "UserID", "");   
					clsConnSettings.setConn(strPath, "Password", "");
				}
				else
				{
                    // using SQL authentication
                    clsConnSettings.setConn(strPath, "Authentication", "SQL");
                
                    // SQL Server authentication using user id/password credentials
					clsConnSettings.setConn(strPath, "UserID", txtSQLAcct.Text);   
					clsConnSettings.setConn(strPath, "Password", pwdSQLAcct.Password);
				}

				// re-encrypt the connection settings in the file
				xmlDoc = clsCryptos.accessXML("Encrypt", strPath, true);
			}	// end try
			catch (System.NullReferenceException nre)
			{
				strTitle = "Null Reference";
				strMsg = "A null reference occurred in the updateConnInfo() method.";

				// A NullReferenceException with the standard message is swallowed without any
				// notice; only other messages are shown.
				if (nre.Message.IndexOf("Object reference not set to an instance of an object") == -1)
				{
					strMsg += "\n\nTYPE:\n" + nre.GetType().ToString() + "\n\nDESCRIPTION:\n" + nre.Message;
					MessageBox.Show(strMsg, strTitle,
						MessageBoxButton.OK, MessageBoxImage.Hand);
				}
			}	// end catch
			catch (Exception ex)
			{
				strTitle = "Unexpected Error";
				strMsg = "An unexpected error occurred in method updateConnInfo().\n\nTYPE:\n" +
					ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
				MessageBox.Show(strMsg, strTitle,
					MessageBoxButton.OK, MessageBoxImage.Hand);
			}	// end catch
		}	// end updateConnInfo()

	}	// end Window
}
