using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LanvoBex.Library;

namespace LanvoBex
{
	/// <summary>
	/// UI allowing the configuration of the SQL account used to access the database in lieu of 
	/// exposing Windows accounts with db_owner privileges via service accounts running the 
	/// SQL Server engine.
	/// Interaction logic for DBAcct.xaml
	/// </summary>
	public partial class DBAcct : Window
	{
		public DBAcct()
		{
			InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			pwdSQLAcct.Focus();
		}

		/// <summary>
		/// Both password boxes share this handler. Continue is enabled only while both boxes hold
		/// at least one character; whether they match is checked later, in pwdsMatch.
		/// </summary>
		private void pwdSQLAcct_PasswordChanged(object sender, RoutedEventArgs e)
		{
			if (pwdSQLAcct.SecurePassword.Length > 0 && pwdConfirm.SecurePassword.Length > 0)
			{
				btnCont.IsEnabled = true;
			}
			else
			{
				btnCont.IsEnabled = false;
			}
		}

		private void pwdSQLAcct_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			// Return moves to the confirm box while it is still empty. Otherwise it focuses
			// Continue and submits, just as clicking it would.
			if (e.Key == Key.Return)
			{
				if (pwdConfirm.SecurePassword.Length == 0)
				{
					pwdConfirm.Focus();
				}
				else
				{
					btnCont.Focus();
					fetchCredentials(pwdSQLAcct.SecurePassword, pwdConfirm.SecurePassword);
				}
			}
		}

		private void pwdConfirm_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			// This mirrors the handler above, with the roles of the two boxes swapped.
			if (e.Key == Key.Return)
			{
				if (pwdSQLAcct.SecurePassword.Length == 0)
				{
					pwdSQLAcct.Focus();
				}
				else
				{
					btnCont.Focus();
					fetchCredentials(pwdSQLAcct.SecurePassword, pwdConfirm.SecurePassword);
				}
			}
		}

		private void btnCont_Click(object sender, RoutedEventArgs e)
		{
			fetchCredentials(pwdSQLAcct.SecurePassword, pwdConfirm.SecurePassword);
		}

		private void fetchCredentials(SecureString ssPwdMain, SecureString ssPwdConfirm)
		{
			IntPtr ptr1 = IntPtr.Zero;
			string strTitle = "";
			string strPwd = "";
			string strAcct = "";
			string strMsg = "";

			try
			{
				// On a mismatch the window stays open and clsDBObjects is left untouched.
				if (pwdsMatch(ssPwdMain, ssPwdConfirm))
				{
					// fetch the password; memory cleanup is required 
					// memory cleanup is required
					ptr1 = Marshal.SecureStringToBSTR(pwdSQLAcct.SecurePassword);
					// ptr1 stays IntPtr.Zero until the BSTR exists, so finally frees only memory
					// that was actually allocated.
					strPwd = Marshal.PtrToStringBSTR(ptr1);
					strAcct = txtSQLAcct.Text;

					// assign the password and account to their respective public props in clsDBObjects
					clsDBObjects.SQLAcct = strAcct;
					clsDBObjects.SQLpwd = strPwd;

					// get a reference to the DBconfigTool window
					foreach (Window wind in Application.Current.Windows)
					{
						// This is an exact type match, so a subclass of DBconfigTool would not be
						// updated.
						if (wind.GetType() == typeof(DBconfigTool))
						{
							DBconfigTool config = (DBconfigTool)wind;
							config.btnSecureAcct.Visibility = System.Windows.Visibility.Hidden;
							config.btnInitDBInstall.IsEnabled = true;
						}
					}

					// The window closes only after the credentials are stored and every open
					// DBconfigTool is updated.
					this.Close();
				}
				else
				{
					strTitle = "Confirm Password";
					strMsg = "Password confirmation failed.\nPlease try again.";
					MessageBox.Show(strMsg, strTitle,
						MessageBoxButton.OK, MessageBoxImage.Hand);
				}
			}	// end try
			catch (Exception ex)
			{
				strTitle = "Unexpected Error";
				strMsg = "An unexpected error occurred in the fetchCredentials() method.\n\nTYPE:\n" +
					ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
				MessageBox.Show(strMsg, strTitle,
					MessageBoxButton.OK, MessageBoxImage.Hand);
			}	// end catch
			finally
			{
				// zero out unmanaged memory
				if (ptr1 != IntPtr.Zero)
					Marshal.ZeroFreeBSTR(ptr1);
			}	// end finally

		}	// end fetchCredentials()

		private bool pwdsMatch(SecureString ssPwd, SecureString ssConfirm)
		{
			bool bolMatch = false;
			IntPtr ptr1 = IntPtr.Zero;
			IntPtr ptr2 = IntPtr.Zero;
			RuntimeHelpers.PrepareConstrainedRegions();

			// informational error message objects
			string strTitle = "";
			string strMsg = "";
			string strPwd1 = "";
			string strPwd2 = "";

			try
			{
				// Different lengths return false without copying either password into unmanaged
				// memory.
				if (ssPwd.Length == ssConfirm.Length)
				{
					// get the password strings equivalent
					ptr1 = Marshal.SecureStringToBSTR(ssPwd);
					ptr2 = Marshal.SecureStringToBSTR(ssConfirm);

					strPwd1 = Marshal.PtrToStringBSTR(ptr1);
					strPwd2 = Marshal.PtrToStringBSTR(ptr2);

					// The comparison is ordinal and case-sensitive.
					bolMatch = strPwd1.Equals(strPwd2);

				}
			}	// try
			catch (Exception ex)
			{
				strTitle = "Unexpected Error";
				strMsg = "The following unexpected error occurred in method pwdsMatch().\n\n" +
					"TYPE\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
				MessageBox.Show(strMsg, strTitle,
					MessageBoxButton.OK, MessageBoxImage.Hand);
			}	// catch
			finally
			{
				// zero out unmanaged memory
				if (ptr1 != IntPtr.Zero)
					Marshal.ZeroFreeBSTR(ptr1);

				if (ptr2 != IntPtr.Zero)
					Marshal.ZeroFreeBSTR(ptr2);
			}	// finally

			// This is also false after an exception, so the caller then shows its mismatch message
			// as well.
			return bolMatch;

		}	// end pwdsMatch()

	}	// end Window
}
