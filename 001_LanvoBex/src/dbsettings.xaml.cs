/*
 * Provides a settings window that loads, edits and saves database-wide report and mail settings
 * plus per-console user-source settings, keyed by the console's local IP. On load it first fills
 * the mail profile and operator lists, then reads tblERSsettings and tblMGRsettings to fill the
 * controls, then snapshots what was loaded into the pstr fields. The radio-button handlers switch
 * between a local Windows group, an Active Directory group or neither, and they query the machine
 * or the domain for group names. On OK the input is validated and both tables are inserted into or
 * updated, depending on whether rows were found at load. The saved values are then copied into
 * static fields of clsDBObjects, and the window either closes or offers a restart when a value
 * differs from the snapshot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.DirectoryServices.AccountManagement;
using System.Windows;
using System.Windows.Media;

namespace LanvoBex
{
	public partial class DBsettings : Window
	{
		#region Public Variables
		/// <summary>
		/// Set by getAppSettings when tblERSsettings returned no row, so btnOK_Click uses INSERT
		/// instead of UPDATE; btnOK_Click also sets it when the configuration tool window is open,
		/// so the window closes without the restart prompt.
		/// </summary>
		public bool blnNewInstance = false;
		/// <summary>
		/// Set by getAppSettings when no tblMGRsettings row matched this console's IP, so
		/// btnOK_Click inserts a new console row instead of updating one.
		/// </summary>
		public bool blnNewIP = false;
		/// <summary>
		/// Replaced in Window_Loaded by the machine's local IP, which is the ConsoleIP key for both
		/// reading and saving the per-console row.
		/// </summary>
		public string strLocalIP = "0.0.0.0";
		public string pstrDBName = "dbsRetro";
		/// <summary>
		/// This field and the pstr fields after it hold the control values as they stood after
		/// loading; recordCurrSettings fills them and btnOK_Click compares against them to decide
		/// whether to offer a restart.
		/// </summary>
		public string pstrSQLEdition = "";
		public string pstrDBMailProfile = "";
		public string pstrMailOpName = "";
		public string pstrMailRecips = "";
		public string pstrRptMgrURL = "";
		public string pstrRptSvrURL = "";
		public string pstrRptDayRng = "";
		public string pstrAgentPath = "";
		public string pstrBackupUTX = "";
		public string pstrOpsLogUTX = "";
		public string pstrLocalGrp = "";
		public string pstrDomainName = "";
		public string pstrADsrvName = "";
		public string pstrADgrpName = "";
		#endregion

		/// <summary>
		/// Sets the initial group-box borders: black for the user-source and local-group boxes and
		/// blue for the AD box; each radio handler repaints all three borders so that only the
		/// active choice is blue.
		/// </summary>
		public DBsettings() {
			InitializeComponent();
			gbGetUsersFrom.BorderBrush = new LinearGradientBrush(Color.FromRgb(0, 0, 0), Color.FromRgb(0, 0, 0), 0);
			gbWinGrp.BorderBrush = new LinearGradientBrush(Color.FromRgb(0, 0, 0), Color.FromRgb(0, 0, 0), 0);
			gbAD.BorderBrush = new LinearGradientBrush(Color.FromRgb(0, 0, 254), Color.FromRgb(0, 0, 254), 0);
		}

		#region Events
		/// <summary>
		/// The order matters: the mail lists must be filled before getAppSettings sets their
		/// SelectedValue, and the snapshot must be taken after getAppSettings so that it holds the
		/// loaded values rather than empty controls.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e) {
			strLocalIP = LanvoBex.Library.clsAppSettings.getLocalIP();
			popMailProf();
			popMailOps();
			getAppSettings(strLocalIP);
			recordCurrSettings();
		}

		/// <summary>
		/// Enables only the local-group box and clears every AD entry, then refills the local group
		/// list; getAppSettings relies on this by selecting the saved group only after setting
		/// IsChecked, because this handler resets the selection to the blank first item.
		/// </summary>
		private void rbLocalMach_Checked(object sender, RoutedEventArgs e) {
			try {
				if (rbLocalMach.IsChecked == true) {
					lblRequiredLocal.Visibility = Visibility.Visible;
					lblRequiredAD.Visibility = Visibility.Hidden;
					lblWarning.Visibility = Visibility.Visible;
					gbWinGrp.IsEnabled = true;
					gbAD.IsEnabled = false;
					rbOther.Foreground = Brushes.Black;
					rbLocalMach.Foreground = Brushes.Blue;
					rbAD.Foreground = Brushes.Black;
					gbGetUsersFrom.Foreground = Brushes.Black;
					gbWinGrp.Foreground = Brushes.Blue;
					gbAD.Foreground = Brushes.Black;
					gbGetUsersFrom.BorderBrush = new LinearGradientBrush(Color.FromRgb(0, 0, 0), Color.FromRgb(0, 0, 0), 0);
					gbWinGrp.BorderBrush = new LinearGradientBrush(Color.FromRgb(0, 0, 254), Color.FromRgb(0, 0, 254), 0);
					gbAD.BorderBrush = new LinearGradientBrush(Color.FromRgb(0, 0, 0), Color.FromRgb(0, 0, 0), 0);
					// Index 0 is the blank entry that getLocalGrps puts first, so btnOK_Click
					// treats this as no group chosen.
					cmbLocalGrps.SelectedIndex = 0;
					txtDomainName.Text = "";
					txtADServer.Text = "";
					cmbADgrps.SelectedIndex = 0;
					getLocalGrps();
				}
			}
			catch (NullReferenceException) {
				// controls are not yet loaded
			}
		}

		/// <summary>
		/// Enables only the AD box and clears the local and AD entries; getAppSettings therefore
		/// fills the domain and server boxes only after checking this button, or this handler would
		/// blank them.
		/// </summary>
		private void rbAD_Checked(object sender, RoutedEventArgs e) {
			try {
				if (rbAD.IsChecked == true) {
					lblRequiredLocal.Visibility = Visibility.Hidden;
					lblRequiredAD.Visibility = Visibility.Visible;
					lblWarning.Visibility = Visibility.Hidden;
					gbWinGrp.IsEnabled = false;
					gbAD.IsEnabled = true;
					rbOther.Foreground = Brushes.Black;
					rbLocalMach.Foreground = Brushes.Black;
					rbAD.Foreground = Brushes.Blue;
					gbGetUsersFrom.Foreground = Brushes.Black;
					gbWinGrp.Foreground = Brushes.Black;
					gbAD.Foreground = Brushes.Blue;
					gbGetUsersFrom.BorderBrush = new LinearGradientBrush(Color.FromRgb(0, 0, 0), Color.FromRgb(0, 0, 0), 0);
					gbWinGrp.BorderBrush = new LinearGradientBrush(Color.FromRgb(0, 0, 0), Color.FromRgb(0, 0, 0), 0);
					gbAD.BorderBrush = new LinearGradientBrush(Color.FromRgb(0, 0, 254), Color.FromRgb(0, 0, 254), 0);
					cmbLocalGrps.SelectedIndex = 0;
					txtDomainName.Text = "";
					txtADServer.Text = "";
					cmbADgrps.SelectedIndex = 0;
				}
			}
			catch (NullReferenceException) {
				// controls are not yet loaded
			}
		}

		/// <summary>
		/// Disables both group boxes, so neither a local group nor AD is used and btnOK_Click saves
		/// the user resource as "N/A".
		/// </summary>
		private void rbOther_Checked(object sender, RoutedEventArgs e) {
			try {
				if (rbOther.IsChecked == true) {
					lblRequiredLocal.Visibility = Visibility.Hidden;
					lblRequiredAD.Visibility = Visibility.Hidden;
					gbWinGrp.IsEnabled = false;
					gbAD.IsEnabled = false;
					rbOther.Foreground = Brushes.Blue;
					rbLocalMach.Foreground = Brushes.Black;
					rbAD.Foreground = Brushes.Black;
					gbGetUsersFrom.Foreground = Brushes.Blue;
					gbWinGrp.Foreground = Brushes.Black;
					gbAD.Foreground = Brushes.Black;
					gbGetUsersFrom.BorderBrush = new LinearGradientBrush(Color.FromRgb(0, 0, 254), Color.FromRgb(0, 0, 254), 0);
					gbWinGrp.BorderBrush = new LinearGradientBrush(Color.FromRgb(0, 0, 0), Color.FromRgb(0, 0, 0), 0);
					gbAD.BorderBrush = new LinearGradientBrush(Color.FromRgb(0, 0, 0), Color.FromRgb(0, 0, 0), 0);
					cmbLocalGrps.SelectedIndex = 0;
					txtDomainName.Text = "";
					txtADServer.Text = "";
					cmbADgrps.SelectedIndex = 0;
					cmbADgrps.Text = "";
				}
			}
			catch (NullReferenceException) {
				// controls are not yet loaded
			}
		}

		/// <summary>
		/// Reloads the AD group list when the domain box loses focus, but only when both the domain
		/// and server boxes hold text.
		/// </summary>
		private void txtDomainName_LostFocus(object sender, RoutedEventArgs e) {
			// ItemsSource must be cleared first because getADgrps binds the list through
			// ItemsSource, and Items.Clear throws while a source is bound.
			cmbADgrps.ItemsSource = null;
			cmbADgrps.Items.Clear();
			if (txtDomainName.Text != null && txtDomainName.Text != "") {
				if (txtADServer.Text != null && txtADServer.Text != "") {
					getADgrps(txtDomainName.Text, txtADServer.Text);
				}
			}
		}

		/// <summary>
		/// Fills the domain box with the domain of the logged-on user, then loads the AD groups
		/// only if a server is already entered.
		/// </summary>
		private void btnDomain_Click(object sender, RoutedEventArgs e) {
			string strDomain = Environment.UserDomainName;
			txtDomainName.Text = strDomain;
			if (txtDomainName.Text != null && txtDomainName.Text != "") {
				if (txtADServer.Text != null && txtADServer.Text != "") {
					getADgrps(txtDomainName.Text, txtADServer.Text);
				}
			}
		}

		/// <summary>
		/// Asks the current domain for the server it connected to, puts that name in the server
		/// box, and then loads groups when a domain is also entered; failures are reported by
		/// message text instead of being thrown.
		/// </summary>
		private void btnADserver_Click(object sender, RoutedEventArgs e) {
			string strErrTitle = "";
			string strErrMessage = "";

			try {
				// The wait cursor object is held by the using block for the whole lookup and group
				// load.
				using (LanvoBex.Library.clsIO.waitCursor curWait = new LanvoBex.Library.clsIO.waitCursor()) {
					// A domain context created without a name binds to the domain of the current
					// user, so its ConnectedServer names the server that answered.
					using (PrincipalContext ctxDomain = new PrincipalContext(ContextType.Domain)) {
						txtADServer.Text = ctxDomain.ConnectedServer;
					}
					if (txtDomainName.Text != null && txtDomainName.Text != "") {
						if (txtADServer.Text != null && txtADServer.Text != "") {
							getADgrps(txtDomainName.Text, txtADServer.Text);
						}
					}
				}
			}
			catch (PrincipalServerDownException pse) {
				// A server-down error whose message says the server could not be contacted gets a
				// friendly hint; any other server-down message is shown in full.
				if (pse.Message.IndexOf("server could not be contacted") > -1) {
					strErrTitle = "Server Communication";
					strErrMessage = "The active directory server could not be contacted.\n\nVerify that the value in the 'Domain Name' box is valid and confirm that your computer is logged into the domain.";
					MessageBox.Show(strErrMessage, strErrTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
				} else {
					strErrTitle = "Principal Server Exception";
					strErrMessage = "The following unexpected princial server down exception occurred in event btnADserver_Click():\n\n" + pse.Message;
					MessageBox.Show(strErrMessage, strErrTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
				}
			}
			catch (System.Runtime.InteropServices.COMException cx) {
				// COM errors during the lookup are sorted the same way: a "could not be contacted"
				// message gets the domain hint, and anything else is shown with its text.
				if (cx.Message.IndexOf("could not be contacted") > -1) {
					strErrTitle = "Find Domain";
					strErrMessage = "Unable to communicate with the domain.\n\nVerify that the value in the 'Domain Name' box is valid and confirm that your computer is logged into the domain.";
					MessageBox.Show(strErrMessage, strErrTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
				} else {
					strErrTitle = "COM Exception";
					strErrMessage = "The following unexpected COM exception occurred in event btnADserver_Click():\n\n" + cx.Message;
					MessageBox.Show(strErrMessage, strErrTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
				}
			}
			catch (Exception ex) {
				strErrTitle = "Unexpected Error";
				strErrMessage = "An unexpected error occurred in event btnADserver_Click().\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
				MessageBox.Show(strErrMessage, strErrTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Fills the edition box with the server's SERVERPROPERTY('Edition') value, read from
		/// column 0; getSQLsetting returns "(unknown)" when there is no row or the query fails.
		/// </summary>
		private void btnSQLEdition_Click(object sender, RoutedEventArgs e) {
			int intCol = 0;
			string strSQL = "SELECT SERVERPROPERTY('Edition') AS Edition";
			txtSQLEdition.Text = getSQLsetting(strSQL, intCol);
		}

		private void btnDBMailProfile_Click(object sender, RoutedEventArgs e) {
		}

		private void btnMailOp_Click(object sender, RoutedEventArgs e) {
		}

		/// <summary>
		/// Validates in stages (required boxes, then the user-source choice, then the recipients
		/// and the day range), saves the shared row and this console's row, publishes the values to
		/// clsDBObjects, and finally closes, restarts or hands control back to the configuration
		/// tool.
		/// </summary>
		private void btnOK_Click(object sender, RoutedEventArgs e) {
			bool blnGrpValid = true;
			bool blnEmailsValid = true;
			bool blnDaysValid = false;
			MessageBoxResult uAnswer = MessageBoxResult.None;
			SqlConnection myConnection = new SqlConnection();
			SqlCommand myDataCommand = new SqlCommand();
			string strTitle = "";
			string strLastChar = "";
			string strRecips = txtMailRecips.Text;
			string strMessage = "";
			// Stays "N/A" when the Other option is chosen or no user-source button is checked.
			string strUserResource = "N/A";

			if (ctrlsAreFilled()) {
				if (rbLocalMach.IsChecked == true) {
					// Index 0 is the blank placeholder, so a real group must be at index 1 or
					// above.
					if (cmbLocalGrps.SelectedIndex > 0) {
						strUserResource = "Local";
					} else {
						// Tab index 3 holds the user-source settings, so the error is shown on the
						// tab that needs fixing.
						tabCtrlSettings.SelectedIndex = 3;
						blnGrpValid = false;
						strTitle = "Windows Local Group";
						strMessage = "Cannot save settings. A value must be selected from the Group dropdown list.\n\nSelect a group and click [OK] again. Or click [Cancel] to close without saving settings.";
						MessageBox.Show(strMessage, strTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
					}
				} else if (rbAD.IsChecked == true) {
					// All three AD values must be non-empty; an empty AD group box blocks the save
					// just like an empty domain or server.
					if (txtDomainName.Text.Length > 0 && txtADServer.Text.Length > 0 && cmbADgrps.Text.Length > 0) {
						strUserResource = "AD";
					} else {
						tabCtrlSettings.SelectedIndex = 3;
						blnGrpValid = false;
						strTitle = "Active Directory";
						strMessage = "Cannot save settings. To successfully access the active directory, each of the following boxes must have a valid value:\n\n\t* Domain Name\n\t* Active Directory Server\n\t* Organizational Unit\n\nEnter valid values in each box and click [OK] again. Or click [Cancel] to close without saving settings.";
						MessageBox.Show(strMessage, strTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
					}
				}

				if (blnGrpValid) {
					// ctrlsAreFilled has already rejected an empty recipients box, so this branch
					// always runs at this point; that matters because blnDaysValid starts false
					// and is set only here.
					if (strRecips.Length > 0) {
						// A single trailing semicolon is dropped so the split in validEmails gives
						// no empty last entry; for example "a;b;" is checked as "a;b". Only that
						// one character is removed, and the saved value is still the box text with
						// its semicolon.
						strLastChar = strRecips.Substring(strRecips.Length - 1);
						if (strLastChar == ";") strRecips = strRecips.Substring(0, strRecips.Length - 1);
						blnEmailsValid = validEmails(strRecips);
						blnDaysValid = validDayRange(txtRptDayRange.Text);
					}

					// The day range is validated separately from the emails, so a bad day range
					// blocks the save even when every address is valid.
					if (blnEmailsValid && blnDaysValid) {
						try {
							// save the database-wide settings
							if (blnNewInstance) {
								myDataCommand.CommandText = "INSERT INTO tblERSsettings(SQLEdition, DBMailProfile, MailOpName, MailRecips, RptMgrURL, RptSvrURL, RptDayRange) VALUES(@SQLEdition, @DBMailProfile, @MailOpName, @MailRecips, @RptMgrURL, @RptSvrURL, @RptDayRange)";
							} else {
								// This UPDATE has no WHERE clause, so it writes the same values
								// into every row of tblERSsettings.
								myDataCommand.CommandText = "UPDATE tblERSsettings SET SQLEdition = @SQLEdition, DBMailProfile = @DBMailProfile, MailOpName = @MailOpName, MailRecips = @MailRecips, RptMgrURL = @RptMgrURL, RptSvrURL = @RptSvrURL, RptDayRange = @RptDayRange";
							}
							myDataCommand.Parameters.AddWithValue("@SQLEdition", txtSQLEdition.Text);
							myDataCommand.Parameters.AddWithValue("@DBMailProfile", cmbMailProf.Text);
							myDataCommand.Parameters.AddWithValue("@MailOpName", cmbMailOps.Text);
							myDataCommand.Parameters.AddWithValue("@MailRecips", txtMailRecips.Text);
							myDataCommand.Parameters.AddWithValue("@RptMgrURL", txtRptMgrURL.Text);
							myDataCommand.Parameters.AddWithValue("@RptSvrURL", txtRptSvrURL.Text);
							// The day range has already passed validDayRange, so this parse gets a
							// positive integer.
							myDataCommand.Parameters.AddWithValue("@RptDayRange", int.Parse(txtRptDayRange.Text));
							myConnection.ConnectionString = LanvoBex.Library.clsConnSettings.strPubConn;
							myConnection.Open();
							myDataCommand.Connection = myConnection;
							myDataCommand.ExecuteNonQuery();
							myConnection.Close();
							myDataCommand.Dispose();
							myConnection.Dispose();

							// save the settings of this console
							myDataCommand.Parameters.Clear();
							if (blnNewIP) {
								myDataCommand.CommandText = "INSERT INTO tblMGRsettings(ConsoleIP, UserResource, LocalGroup, DomainName, ADserver, ADgroup, ADsPath) VALUES(@ConsoleIP, @UserResource, @LocalGroup, @DomainName, @ADserver, @ADgroup, @ADsPath)";
							} else {
								// ConsoleIP is matched with LIKE on the stored value, and the
								// ConsoleIP column itself is only written on INSERT.
								myDataCommand.CommandText = "UPDATE tblMGRsettings SET UserResource = @UserResource, LocalGroup = @LocalGroup, DomainName = @DomainName, ADserver = @ADserver, ADgroup = @ADgroup, ADsPath = @ADsPath WHERE ConsoleIP LIKE @ConsoleIP";
							}
							myDataCommand.Parameters.AddWithValue("@ConsoleIP", strLocalIP);
							myDataCommand.Parameters.AddWithValue("@UserResource", strUserResource);
							myDataCommand.Parameters.AddWithValue("@LocalGroup", cmbLocalGrps.Text);
							myDataCommand.Parameters.AddWithValue("@DomainName", txtDomainName.Text);
							myDataCommand.Parameters.AddWithValue("@ADserver", txtADServer.Text);
							myDataCommand.Parameters.AddWithValue("@ADgroup", cmbADgrps.Text);
							myDataCommand.Parameters.AddWithValue("@ADsPath", txtOU.Text);
							myConnection.ConnectionString = LanvoBex.Library.clsConnSettings.strPubConn;
							myConnection.Open();
							myDataCommand.Connection = myConnection;
							myDataCommand.ExecuteNonQuery();
							myConnection.Close();
							// Database is read after Close; it reports the catalog that the
							// connection string names.
							LanvoBex.Library.clsDBObjects.DBName = myConnection.Database;
							myDataCommand.Dispose();
							myConnection.Dispose();

							// Publishes the saved values to the static clsDBObjects fields, so
							// code elsewhere that reads them sees the new settings without reading
							// the database again.
							LanvoBex.Library.clsDBObjects.DomainName = txtDomainName.Text;
							LanvoBex.Library.clsDBObjects.ADServer = txtADServer.Text;
							LanvoBex.Library.clsDBObjects.OrgUnit = cmbADgrps.Text;
							LanvoBex.Library.clsDBObjects.SQLEdition = txtSQLEdition.Text;
							LanvoBex.Library.clsDBObjects.MailProfile = cmbMailProf.Text;
							LanvoBex.Library.clsDBObjects.MailOperator = cmbMailOps.Text;
							LanvoBex.Library.clsDBObjects.MailRecipient = txtMailRecips.Text;
							LanvoBex.Library.clsDBObjects.RptMgrURL = txtRptMgrURL.Text;
						} catch (Exception ex) {
							// the settings stay on screen, so the user can correct them and click [OK] again
							strTitle = "Unexpected Error";
							strMessage = "An unexpected error occurred while saving the settings.\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
							MessageBox.Show(strMessage, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
							// Returning here skips the window-closing logic below, so the user
							// stays in the dialog; the finally block still disposes the command
							// and the connection.
							return;
						} finally {
							myDataCommand.Dispose();
							myConnection.Dispose();
						}

						// let the configuration tool continue with the install
						foreach (Window wndOpen in Application.Current.Windows) {
							if (wndOpen.GetType() == typeof(DBconfigTool)) {
								DBconfigTool wndConfigTool = (DBconfigTool)wndOpen;
								wndConfigTool.btnSpecAppSettings.Visibility = Visibility.Hidden;
								wndConfigTool.btnCmplDBInstall.IsEnabled = true;
								blnNewInstance = true;
							}
						}

						// A new instance closes without asking; otherwise each control is compared
						// with the snapshot from load, and any difference (for example a day range
						// changed from "7" to "14") leads to the restart question.
						if (blnNewInstance) {
							this.Close();
						} else if (pstrSQLEdition != txtSQLEdition.Text || pstrDBMailProfile != cmbMailProf.Text || pstrMailOpName != cmbMailOps.Text ||
							pstrMailRecips != txtMailRecips.Text || pstrRptMgrURL != txtRptMgrURL.Text || pstrRptSvrURL != txtRptSvrURL.Text ||
							pstrRptDayRng != txtRptDayRange.Text || pstrAgentPath != txtRetroFile1.Text || pstrBackupUTX != txtRetroFile2.Text ||
							pstrOpsLogUTX != txtRetroFile3.Text || pstrLocalGrp != cmbLocalGrps.Text || pstrDomainName != txtDomainName.Text ||
							pstrADsrvName != txtADServer.Text || pstrADgrpName != cmbADgrps.Text) {
							strTitle = "Application Settings";
							strMessage = "Changes made to the application settings may require a restart before the changes can be applied. Do you want to restart the Manager now?";
							uAnswer = MessageBox.Show(strMessage, strTitle, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
							if (uAnswer == MessageBoxResult.Yes) {
								// The restart starts a new process from the application's assembly
								// path and then shuts down the current one.
								System.Diagnostics.Process.Start(Application.ResourceAssembly.Location);
								Application.Current.Shutdown();
							} else {
								this.Close();
							}
						} else {
							this.Close();
						}
					}
				}
			}
		}

		/// <summary>
		/// Closes without writing anything, so the values already in the database stay as they are.
		/// </summary>
		private void btnCancel_Click(object sender, RoutedEventArgs e) {
			this.Close();
		}
		#endregion

		#region Methods
		// FUNCTION: getLocalGrps() -- populates local group dropdown list
		//
		private void getLocalGrps() {
			// Local groups are found through local user accounts: each user returned by the
			// machine-wide user search adds the names of its groups, so a group that has no local
			// user as a member does not appear.
			List<string> lGrpMems = new List<string>();
			PrincipalContext ctxMachine = new PrincipalContext(ContextType.Machine);
			UserPrincipal uLocalPrin = new UserPrincipal(ctxMachine);
			PrincipalSearcher srchrPrincipal = new PrincipalSearcher(uLocalPrin);

			cmbLocalGrps.Items.Clear();
			// The blank first entry keeps index 0 as "no selection", which is the value
			// btnOK_Click rejects.
			cmbLocalGrps.Items.Add("");
			foreach (Principal curLocalUser in srchrPrincipal.FindAll()) {
				if (!lGrpMems.Contains(curLocalUser.Name)) lGrpMems.Add(curLocalUser.Name);
				foreach (Principal group in curLocalUser.GetGroups()) {
					// Checking Items before adding keeps each group name once, even when several
					// users belong to the same group.
					if (!cmbLocalGrps.Items.Contains(group.Name)) {
						cmbLocalGrps.Items.Add(group.Name);
					}
				}
			}
		}

		// FUNCTION: getADgrps() -- populates AD group dropdown list
		//
		private void getADgrps(string strDomain, string strADserver) {
			// Collects the names of domain groups, sorts them and binds them to the AD group list;
			// any failure is shown in a message box and the list is left as it was.
			ArrayList lGrpMems = new ArrayList();
			string strErrTitle = string.Empty;
			string strErrMessage = string.Empty;

			try {
				// The context is the AD server that was entered, or else the entered domain.
				PrincipalContext ctxDomain = new PrincipalContext(ContextType.Domain, string.IsNullOrEmpty(strADserver) ? strDomain : strADserver);
				GroupPrincipal findAllGrps = new GroupPrincipal(ctxDomain);
				// The name pattern "*" makes the query-by-example searcher match groups with any
				// name.
				findAllGrps.Name = "*";
				PrincipalSearcher srchrPrincipal = new PrincipalSearcher(findAllGrps);
				// populate list of domain groups
				foreach (Principal curD in srchrPrincipal.FindAll()) {
					// Only GroupPrincipal results are added, so the sorted list holds group names
					// alone.
					if (curD is GroupPrincipal) lGrpMems.Add(curD.Name);
				}
				lGrpMems.Sort();
				// The list is bound as the combo box's ItemsSource, which is why callers clear
				// ItemsSource before clearing Items.
				cmbADgrps.ItemsSource = lGrpMems;
			}
			catch (PrincipalServerDownException pse) {
				if (pse.Message.IndexOf("The server could not be contacted") > -1) {
					strErrTitle = "Active Directory";
					strErrMessage = "Cannot populate the 'AD Group' dropdown list. Please verify the 'Domain' and 'AD Server' settings, and try again.";
					// Focus moves to the tab that holds the AD settings before the message is
					// shown, so the user sees the values that need checking.
					tabBackupsetUsers.Focus();
					MessageBox.Show(strErrMessage, strErrTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
				} else {
					strErrTitle = "Server Error";
					strErrMessage = "A server error occurred while executing getADgrps() within the ERSsettings window.\n\nTYPE:\n" + pse.GetType().ToString() + "\n\nDESCRIPTION:\n" + pse.Message;
					MessageBox.Show(strErrMessage, strErrTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
				}
			}
			catch (Exception ex) {
				strErrTitle = "Unexpected Error";
				strErrMessage = "An unexpected error occurred in getADgrps() of the ERSsettings window.\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
				MessageBox.Show(strErrMessage, strErrTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		// FUNCTION: popMailProf() -- populates the list of database mail profiles
		//
		private void popMailProf() {
			// Reads the server's Database Mail profile-account list and adds the value in column 1
			// of each row to the profile combo box; an empty result leaves one "<not available>"
			// entry instead.
			SqlConnection myConnection = new SqlConnection();
			SqlCommand myDataCommand = new SqlCommand();
			SqlDataReader myDataReader = null;
			string strTitle = "SeldaTec Settings";
			string strMessage = "An unexpected error occurred in popMailProf() of ERSsettings window.\n\n";

			try {
				myConnection.ConnectionString = LanvoBex.Library.clsConnSettings.strPubConn;
				myConnection.Open();
				myDataCommand.CommandText = "EXECUTE msdb.dbo.sysmail_help_profileaccount_sp";
				myDataCommand.Connection = myConnection;
				myDataReader = myDataCommand.ExecuteReader();
				// Read is called once before HasRows, so the do-while handles the already-loaded
				// first row and then reads on until no rows remain.
				myDataReader.Read();
				if (myDataReader.HasRows) {
					do {
						cmbMailProf.Items.Add(myDataReader.GetSqlString(1).Value);
					} while (myDataReader.Read());
				}
				myDataReader.Close();
				myConnection.Close();
				// The placeholder is added only when the box ended up empty, so ctrlsAreFilled
				// still sees text and does not block the save.
				if (cmbMailProf.Items.Count == 0) cmbMailProf.Items.Add("<not available>");
			}
			catch (NullReferenceException) {
				// do nothing
			}
			catch (Exception ex) {
				strMessage += "TYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
				MessageBox.Show(strMessage, strTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			finally {
				if (myDataReader != null) myDataReader.Dispose();
				myDataCommand.Dispose();
				myConnection.Dispose();
			}
		}

		// FUNCTION: popMailOps() -- populates the list of database mail operators
		//
		private void popMailOps() {
			// Reads the operator names from msdb and adds each one to the operator combo box,
			// using the same read pattern as popMailProf and the same "<not available>"
			// placeholder when there are none.
			SqlConnection myConnection = new SqlConnection();
			SqlCommand myDataCommand = new SqlCommand();
			SqlDataReader myDataReader = null;
			string strTitle = "SeldaTec Settings";
			string strMessage = "An unexpected error occurred in getSQLsetting() of ERSsettings window.\n\n";

			try {
				myConnection.ConnectionString = LanvoBex.Library.clsConnSettings.strPubConn;
				myConnection.Open();
				myDataCommand.CommandText = "SELECT name FROM msdb.dbo.sysoperators";
				myDataCommand.Connection = myConnection;
				myDataReader = myDataCommand.ExecuteReader();
				myDataReader.Read();
				if (myDataReader.HasRows) {
					do {
						cmbMailOps.Items.Add(myDataReader.GetSqlString(0).Value);
					} while (myDataReader.Read());
				}
				myDataReader.Close();
				myConnection.Close();
				if (cmbMailOps.Items.Count == 0) cmbMailOps.Items.Add("<not available>");
			}
			catch (NullReferenceException) {
				// do nothing
			}
			catch (Exception ex) {
				strMessage += "TYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
				MessageBox.Show(strMessage, strTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			finally {
				if (myDataReader != null) myDataReader.Dispose();
				myDataCommand.Dispose();
				myConnection.Dispose();
			}
		}

		// FUNCTION: getAppSettings() -- query the database for the settings shown in this window
		//
		private void getAppSettings(string strIPAddress) {
			// Runs two queries on one open connection: the first row of the shared settings table
			// fills the report and mail controls, and the row for this console's IP chooses the
			// user source and fills its controls. A missing row in either table sets
			// blnNewInstance or blnNewIP so that btnOK_Click inserts instead of updating.
			SqlConnection myConnection = new SqlConnection();
			SqlCommand myDataCommand = new SqlCommand();
			SqlDataReader myDataReader = null;
			string strTitle = "Database Settings";
			string strMessage = "An unexpected error occurred in method getAppSettings().\n\n";

			try {
				myConnection.ConnectionString = LanvoBex.Library.clsConnSettings.strPubConn;
				myConnection.Open();
				myDataCommand.CommandText = "SELECT SQLEdition, DBMailProfile, MailOpName, MailRecips, RptMgrURL, RptSvrURL, RptDayRange FROM tblERSsettings";
				myDataCommand.Connection = myConnection;
				myDataReader = myDataCommand.ExecuteReader();
				// Only the first row is read, so when the table holds several rows the later ones
				// are ignored here.
				myDataReader.Read();
				if (myDataReader.HasRows) {
					if (!myDataReader.GetSqlString(0).IsNull) {
						txtSQLEdition.Text = myDataReader.GetSqlString(0).Value;
						txtSQLEdition.ToolTip = myDataReader.GetSqlString(0).Value;
					}
					// SelectedValue only finds a match if the lists were already filled, which
					// Window_Loaded does before calling this method.
					if (!myDataReader.GetSqlString(1).IsNull) cmbMailProf.SelectedValue = myDataReader.GetSqlString(1).Value;
					if (!myDataReader.GetSqlString(2).IsNull) cmbMailOps.SelectedValue = myDataReader.GetSqlString(2).Value;
					if (!myDataReader.GetSqlString(3).IsNull) txtMailRecips.Text = myDataReader.GetSqlString(3).Value;
					if (!myDataReader.GetSqlString(4).IsNull) {
						txtRptMgrURL.Text = myDataReader.GetSqlString(4).Value;
						txtRptMgrURL.ToolTip = myDataReader.GetSqlString(4).Value;
					}
					if (!myDataReader.GetSqlString(5).IsNull) {
						txtRptSvrURL.Text = myDataReader.GetSqlString(5).Value;
						txtRptSvrURL.ToolTip = myDataReader.GetSqlString(5).Value;
					}
					// The day range column is read as a 16-bit integer; a null value gives the
					// default of 7 days.
					if (myDataReader.GetSqlInt16(6).IsNull) {
						txtRptDayRange.Text = "7";
					} else {
						txtRptDayRange.Text = myDataReader.GetSqlInt16(6).Value.ToString();
					}
				} else {
					blnNewInstance = true;
				}
				myDataReader.Close();

				// The reader has to be closed before the command can run again on the same
				// connection.
				myDataCommand.CommandText = "SELECT UserResource, LocalGroup, DomainName, ADserver, ADgroup, ADsPath FROM tblMGRsettings WHERE ConsoleIP LIKE @ConsoleIP";
				myDataCommand.Parameters.AddWithValue("@ConsoleIP", strIPAddress);
				myDataReader = myDataCommand.ExecuteReader();
				myDataReader.Read();
				if (myDataReader.HasRows) {
					// UserResource chooses the radio button: "Local" and "AD" load their group
					// lists, and any other value, including "N/A", selects Other.
					if (myDataReader.GetSqlString(0).Value == "Local") {
						getLocalGrps();
						rbLocalMach.IsChecked = true;
						// This selection comes after IsChecked because checking the button runs
						// rbLocalMach_Checked, which resets the list to its blank first entry.
						cmbLocalGrps.SelectedItem = myDataReader.GetSqlString(1).Value;
					} else if (myDataReader.GetSqlString(0).Value == "AD") {
						rbAD.IsChecked = true;
						if (!myDataReader.GetSqlString(2).IsNull) txtDomainName.Text = myDataReader.GetSqlString(2).Value;
						if (!myDataReader.GetSqlString(3).IsNull) txtADServer.Text = myDataReader.GetSqlString(3).Value;
						// Groups are loaded with the domain and server just restored, and the
						// saved group is placed in the box afterwards.
						getADgrps(txtDomainName.Text, txtADServer.Text);
						if (!myDataReader.GetSqlString(4).IsNull) cmbADgrps.Text = myDataReader.GetSqlString(4).Value;
						if (!myDataReader.GetSqlString(5).IsNull) txtOU.Text = myDataReader.GetSqlString(5).Value;
					} else {
						rbOther.IsChecked = true;
					}
				} else {
					blnNewIP = true;
				}
				myDataReader.Close();
				myConnection.Close();
			}
			catch (SqlException sx) {
				// A login failure closes the window after the hint, because no settings could be
				// read; any other SQL error is shown and the window stays open.
				if (sx.Message.IndexOf("Login failed") > -1) {
					strTitle = "Application Error";
					strMessage = "Unable to display the application settings.\n\nDouble-check your Windows credentials or your SQL Server account and password. Also, from the 'Tools' menu, point at 'Database', point at 'Connection', and click on 'Change'. Ensure that the connection information is valid.";
					MessageBox.Show(strMessage, strTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
					this.Close();
				} else {
					strTitle = "SQL Error";
					strMessage = "An unexpected SQL error occurred in the getAppSettings() method.\n\nTYPE:\n" + sx.GetType().ToString() + "\n\nDESCRIPTION:\n" + sx.Message;
					MessageBox.Show(strMessage, strTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
				}
			}
			catch (Exception ex) {
				// Reading Value from a null SqlString throws an exception whose message contains
				// "Data is Null", which can happen here in the console row (for example a null
				// UserResource); that case is reported as missing settings rather than as an
				// error.
				if (ex.Message.IndexOf("Data is Null") > -1) {
					strTitle = "Application Settings";
					strMessage = "The Configuration Tool has detected that one or more settings are missing.\n\nPlease check the settings under each tab and ensure that any blank setting is assigned a valid value.";
					MessageBox.Show(strMessage, strTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
				} else {
					strMessage += "TYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
					MessageBox.Show(strMessage, strTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
				}
			}
			finally {
				if (myDataReader != null) myDataReader.Dispose();
				myDataCommand.Dispose();
				myConnection.Dispose();
			}
		}

		// FUNCTION: getSQLsetting() -- returns a single text value of a query's first row
		//
		private string getSQLsetting(string strSQL, int intCol) {
			// Returns the text in the given column of the query's first row; the "(unknown)"
			// default comes back when there is no row or when the query fails after its error
			// message is shown.
			string strRetVal = "(unknown)";
			SqlConnection myConnection = new SqlConnection();
			SqlCommand myDataCommand = new SqlCommand();
			SqlDataReader myDataReader = null;
			string strTitle = "Database Settings";
			string strMessage = "The following unexpected error occurred in method getSQLsetting():\n\n";

			try {
				myConnection.ConnectionString = LanvoBex.Library.clsConnSettings.strPubConn;
				myConnection.Open();
				myDataCommand.CommandText = strSQL;
				myDataCommand.Connection = myConnection;
				myDataReader = myDataCommand.ExecuteReader();
				myDataReader.Read();
				if (myDataReader.HasRows) strRetVal = myDataReader.GetSqlString(intCol).Value;
				myDataReader.Close();
				myConnection.Close();
			}
			catch (Exception ex) {
				strMessage += "TYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
				MessageBox.Show(strMessage, strTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			finally {
				if (myDataReader != null) myDataReader.Dispose();
				myDataCommand.Dispose();
				myConnection.Dispose();
			}

			return strRetVal;
		}

		// FUNCTION: recordCurrSettings() -- remembers the settings as loaded, to detect changes on save
		//
		private void recordCurrSettings() {
			// Copies each control's current text into its pstr field; btnOK_Click compares against
			// exactly these fourteen values, so a control that is not snapshotted here does not
			// trigger the restart question.
			pstrSQLEdition = txtSQLEdition.Text;
			pstrDBMailProfile = cmbMailProf.Text;
			pstrMailOpName = cmbMailOps.Text;
			pstrMailRecips = txtMailRecips.Text;
			pstrRptMgrURL = txtRptMgrURL.Text;
			pstrRptSvrURL = txtRptSvrURL.Text;
			pstrRptDayRng = txtRptDayRange.Text;
			pstrAgentPath = txtRetroFile1.Text;
			pstrBackupUTX = txtRetroFile2.Text;
			pstrOpsLogUTX = txtRetroFile3.Text;
			pstrLocalGrp = cmbLocalGrps.Text;
			pstrDomainName = txtDomainName.Text;
			pstrADsrvName = txtADServer.Text;
			pstrADgrpName = cmbADgrps.Text;
		}

		// FUNCTION: ctrlsAreFilled() -- verifies that each required box has a value
		//
		private bool ctrlsAreFilled() {
			// Checks the required boxes and reports only one missing value, with its tab selected
			// and its control focused, and returns false when any box is empty.
			bool blnFilled = true;
			int intTab = 0;
			string strCtrlName = "";

			// The checks run from the last control back to the first, so when several boxes are
			// empty the message, the tab and the focus all go to the earliest one; for example,
			// with both Report Server URL and Edition empty, tab 0 and "Edition" are shown.
			if (txtRptSvrURL.Text.Length == 0) {
				intTab = 1;
				txtRptSvrURL.Focus();
				strCtrlName = "Report Server URL";
				blnFilled = false;
			}
			if (txtRptMgrURL.Text.Length == 0) {
				intTab = 1;
				txtRptMgrURL.Focus();
				strCtrlName = "Report Manager URL";
				blnFilled = false;
			}
			if (txtMailRecips.Text.Length == 0) {
				intTab = 1;
				txtMailRecips.Focus();
				strCtrlName = "E-mail Recipients";
				blnFilled = false;
			}
			if (cmbMailOps.Text.Length == 0) {
				intTab = 0;
				cmbMailOps.Focus();
				strCtrlName = "E-Mail Operator";
				blnFilled = false;
			}
			if (cmbMailProf.Text.Length == 0) {
				intTab = 0;
				cmbMailProf.Focus();
				strCtrlName = "Database Mail Profile";
				blnFilled = false;
			}
			if (txtSQLEdition.Text.Length == 0) {
				intTab = 0;
				txtSQLEdition.Focus();
				strCtrlName = "Edition";
				blnFilled = false;
			}

			if (!blnFilled) {
				tabCtrlSettings.SelectedIndex = intTab;
				MessageBox.Show(strCtrlName + " must contain a value.", "Invalid Value", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}

			return blnFilled;
		}

		// FUNCTION: validEmails() -- validates a semicolon separated list of e-mail addresses
		//
		private bool validEmails(string strEmailAddresses) {
			// Splits the list on semicolons and tests each trimmed entry against the pattern; the
			// first entry that fails is shown in a message and false is returned.
			bool blnValid = false;
			string strTitle = "Email Address";
			string strMessage = "Cannot save settings, because the following e-mail address is invalid:\n\n";
			string[] aryAddresses = strEmailAddresses.Split(';');

			for (int i = 0; i < aryAddresses.Length; i++) {
				// The pattern accepts a local part of word and symbol characters in dot-separated
				// runs, then "@", then either dotted host labels ending in a 2-to-4-letter
				// top-level part or a four-part dotted number.
				blnValid = System.Text.RegularExpressions.Regex.IsMatch(aryAddresses[i].Trim(), @"^[\w!#$%&'*+\-/=?\^_`{|}~]+(\.[\w!#$%&'*+\-/=?\^_`{|}~]+)*@((([\-\w]+\.)+[a-zA-Z]{2,4})|(([0-9]{1,3}\.){3}[0-9]{1,3}))$");
				if (!blnValid) {
					strMessage += aryAddresses[i] + "\n\nMake the necessary corrections and try again.";
					// Setting the index past the end ends the loop after the first failure, so
					// blnValid stays false and only that address is reported.
					i = aryAddresses.Length + 1;
					MessageBox.Show(strMessage, strTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
				}
			}

			return blnValid;
		}

		// FUNCTION: validDayRange() -- validates the default report day range
		//
		private bool validDayRange(string strDayRange) {
			// Returns true only for text that parses as an integer above zero: "7" passes, "0" and
			// "-3" get the greater-than-zero message, and "abc" or an empty box get the invalid
			// message.
			bool blnValid = false;
			int intDays = 0;
			string strTitle = "Date Spread";
			string strMessage = "";

			if (int.TryParse(strDayRange, out intDays)) {
				if (intDays > 0) {
					blnValid = true;
				} else {
					strMessage = "A default date range must be greater than zero.";
				}
			} else {
				strMessage = "Invalid default date range. Please try again.";
			}

			if (!blnValid) {
				MessageBox.Show(strMessage, strTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
				// Focus goes back to the day range box after the message, so the user can correct
				// it and click OK again.
				txtRptDayRange.Focus();
			}

			return blnValid;
		}

		// FUNCTION: sqlAccess() -- enables or blocks a SQL Server component through sp_configure
		//
		public static void sqlAccess(string strCompoName, bool blnBlock) {
			// Runs on its own connection, with no exception handling, so any connection or SQL
			// error reaches the caller.
			SqlConnection myConnection = new SqlConnection();
			SqlCommand myDataCommand = new SqlCommand();
			string strConn = LanvoBex.Library.clsConnSettings.strPubConn;
			// To enable, advanced options are shown first and then the named component is set to
			// 1, because sp_configure only accepts advanced option names while advanced options
			// are visible.
			string strSQL = "EXEC sp_configure 'show advanced options', 1 RECONFIGURE EXEC sp_configure @CompoName, 1 RECONFIGURE";

			if (blnBlock) {
				// To block, the order is reversed: the component is set to 0 while advanced
				// options are still visible, and only then are advanced options hidden.
				strSQL = "EXEC sp_configure @CompoName, 0 RECONFIGURE EXEC sp_configure 'show advanced options', 0 RECONFIGURE";
			}

			myConnection.ConnectionString = strConn;
			myConnection.Open();
			myDataCommand.CommandText = strSQL;
			// The component name is passed as a parameter, so sp_configure receives it as a value
			// rather than as part of the command text.
			myDataCommand.Parameters.AddWithValue("@CompoName", strCompoName);
			myDataCommand.Connection = myConnection;
			myDataCommand.ExecuteNonQuery();
			myConnection.Close();
			myDataCommand.Dispose();
			myConnection.Dispose();
		}
		#endregion
	}
}
