/*
 * Collects a SQL account name and its password, entered twice, and stores them in
 * clsDBObjects.SQLAcct and clsDBObjects.SqlPassword. Continue is enabled only while both password
 * boxes hold text. Enter in either box moves focus to an empty box or submits. fetchCredentials
 * checks the two entries with pwdsMatch and closes the window only when they are equal; otherwise
 * it shows an error and the window stays open.
 */
namespace SeldaTecMgr
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Security;
    using RetroLibrary;

    public partial class DBAcct : Window
    {
        public DBAcct()
        {
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            pwdSQLAcct.Focus();
        }

        /// <summary>
        /// Continue stays disabled until both boxes contain at least one character.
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

        /// <summary>
        /// Enter with the confirm box still empty moves focus there; otherwise the form is
        /// submitted.
        /// </summary>
        private void pwdSQLAcct_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (pwdConfirm.SecurePassword.Length == 0)
                {
                    pwdConfirm.Focus();
                }
                else
                {
                    btnCont.Focus();
                    this.fetchCredentials(pwdSQLAcct.SecurePassword, pwdConfirm.SecurePassword);
                }
            }
        }

        /// <summary>
        /// Mirrors the handler above: Enter moves focus back to the first box when it is empty, or
        /// submits.
        /// </summary>
        private void pwdConfirm_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (pwdSQLAcct.SecurePassword.Length == 0)
                {
                    pwdSQLAcct.Focus();
                }
                else
                {
                    btnCont.Focus();
                    this.fetchCredentials(pwdSQLAcct.SecurePassword, pwdConfirm.SecurePassword);
                }
            }

        }

        private void btnCont_Click(object sender, RoutedEventArgs e)
        {
            this.fetchCredentials(pwdSQLAcct.SecurePassword, pwdConfirm.SecurePassword);
        }

        /// <summary>
        /// Although ssPwdMain is a parameter, the stored password is read directly from pwdSQLAcct.
        /// Every caller passes that same box's SecurePassword, so the values agree. Any exception,
        /// including one from the conversion, is shown as a message box and the window stays open.
        /// </summary>
        private void fetchCredentials(SecureString ssPwdMain, SecureString ssPwdConfirm)
        {
            IntPtr unManagedString = IntPtr.Zero;
            string strTitle = "";
            string strSQLpwd = "";
            string strSQLAcct = "";
            string strMsg = "";

            try
            {
                if (pwdsMatch(ssPwdMain, ssPwdConfirm))
                {
                    unManagedString = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(pwdSQLAcct.SecurePassword);
                    strSQLpwd = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(unManagedString);
                    strSQLAcct = txtSQLAcct.Text;
                    // Account and password are stored as plain strings in clsDBObjects only after
                    // the two entries match.
                    clsDBObjects.SQLAcct = strSQLAcct;
                    clsDBObjects.SqlPassword = strSQLpwd;

                    foreach (Window w in Application.Current.Windows)
                    {
                    }

                    Close();
                }

                else
                {
                    strTitle = "Confirm Password";
                    strMsg = "Password confirmation failed.\nPlease try again.";
                    MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                strTitle = "Unexpected Error";
                strMsg = "An unexpected error occurred in the fetchCredentials() method.\n\nTYPE:\n" +
                         ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Unequal lengths fail at once without converting either secret. Equal lengths are copied
        /// to managed strings and compared ordinally and case-sensitively, so "abc" against "abd"
        /// is false and "abc" against "abcd" never gets converted. Errors return false.
        /// </summary>
        private bool pwdsMatch(SecureString ssPwd, SecureString ssConfirm)
        {
            bool blnMatch = false;
            IntPtr unManagedString = IntPtr.Zero;
            IntPtr unManagedConfirm = IntPtr.Zero;
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();

            string strTitle, strPwd1, strPwd2, strMsg;

            try
            {
                if (ssPwd.Length == ssConfirm.Length)
                {
                    unManagedString = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(ssPwd);
                    unManagedConfirm = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(ssConfirm);
                    strPwd1 = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(unManagedString);
                    strPwd2 = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(unManagedConfirm);

                    blnMatch = strPwd1.Equals(strPwd2);
                }
            }
            catch (Exception ex)
            {
                strTitle = "Unexpected Error";
                strMsg = "The following unexpected error occurred in method pwdsMatch().\n\nTYPE\n" +
                         ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            finally
            {
                // ZeroFreeBSTR wipes and frees each unmanaged copy, and runs even if the
                // comparison threw.
                if (unManagedString != IntPtr.Zero)
                    System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(unManagedString);
                if (unManagedConfirm != IntPtr.Zero)
                    System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(unManagedConfirm);
            }

            return blnMatch;
        }
    }
}
