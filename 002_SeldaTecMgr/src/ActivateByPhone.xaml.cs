/*
 * Lets the user activate the product by phone: on load it shows this machine's MachineGuid, read
 * from the 64-bit registry view, and on Activate it decrypts the typed activation code and
 * compares the result with that value. On a match it stores an expiration date 100 years ahead
 * through clsCryptos.updateShift. It then either opens Backupsets as the new main window or, when
 * clsConnSettings.getConn returns false, shows ConnectionEditor modally. Finally it closes any
 * ActivateProd windows and itself. decryptSID returns null for any bad code, so a bad code ends in
 * the failure message.
 */
namespace SeldaTecMgr
{
    using System;
    using System.Linq;
    using System.Text;
    using System.IO;
    using System.Security.Cryptography;
    using RetroLibrary;
    using System.Windows;
    using System.Windows.Controls;

    public partial class ActivateByPhone : Window
    {
        /// <summary>
        /// Passcode and salt that Rfc2898DeriveBytes in decryptSID turns into the AES key; a code
        /// only decrypts correctly if it was made with this same pair.
        /// </summary>
        private const string strPASSCODE = "<PASSCODE_PLACEHOLDER>";
        static byte[] bytSalt = Encoding.ASCII.GetBytes("<SALT_PLACEHOLDER>");
        
        public ActivateByPhone()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The text placed here is the exact value the decrypted activation code must equal; the ==
        /// comparison is case-sensitive.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // NOTE:  the retrival of the SID from the registry is making the following assumption:
            //        - the OS of the machine running this program is x64
            txtInstallation.Text = clsReadReg64FromApp32.RegistryWOW6432.getRegKeyVal(clsReadReg64FromApp32.RegHive.HKEY_LOCAL_MACHINE,
                                                                                      @"SOFTWARE\Microsoft\Cryptography",
                                                                                      "MachineGuid");
        }

        /// <summary>
        /// Cancelling leaves the product inactive, so every open Backupsets window gets Activate
        /// enabled and Deactivate disabled before this window closes.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Backupsets bus;

            foreach (Window w in Application.Current.Windows)
            {
                if (w.GetType() == typeof(Backupsets))
                {
                    bus = (Backupsets)w;
                    bus.mnuTools_ProdReg_Act.IsEnabled = true;
                    bus.mnuTools_ProdReg_Deact.IsEnabled = false;
                }
            }

            Close();
        }

        private void btnActivate_Click(object sender, RoutedEventArgs e)
        {
            string strTitle = "Product Activation";
            string strExpDate, strMsg, strDecryptedSID;
            Backupsets bus;
            ConnectionEditor dbWin;
            ActivateProd actWin;

            // the following adds 100 years to the date.
            DateTime dtExpDate = System.DateTime.Now;
            // For example, activating on 5 March 2024 stores 5 March 2124; ToShortDateString uses
            // the current culture's short date format, so the stored text follows the user's
            // locale.
            dtExpDate = dtExpDate.AddYears(100);
            strExpDate = dtExpDate.ToShortDateString();
            strMsg = "";

            // Surrounding spaces are trimmed because they are not base-64 characters and would
            // make decoding fail.
            strDecryptedSID = this.decryptSID(txtActivateCode.Text.Trim());
            if (strDecryptedSID == txtInstallation.Text)
            {
                // The wait cursor is shown only while the new expiration is written.
                using (new clsMousePointers.waitCursor())
                {
                    clsCryptos.updateShift("Expiration", strExpDate);
                }

                strMsg = "Product activation has completed successfully.\n\nThank you for using SynoVo Solutions SeldaTec (Enterprise Reporting System).";
                MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);

                //  Product was activated, so start the Backupsets window and close all windows opened during the activation.
                if (clsConnSettings.getConn())
                {
                    // Backupsets opens with Activate disabled and Deactivate enabled, which
                    // matches the activated state just stored.
                    bus = new Backupsets();
                    // MainWindow is switched to the new window before the ActivateProd windows and
                    // this one are closed below.
                    App.Current.MainWindow = bus;
                    bus.mnuTools_ProdReg_Act.IsEnabled = false;
                    bus.mnuTools_ProdReg_Deact.IsEnabled = true;
                    bus.Show();
                }
                else
                {
                    // this makes the ConnectionEditor the session's MainWindow.
                    dbWin = new ConnectionEditor();
                    App.Current.MainWindow = dbWin;
                    // ShowDialog blocks until ConnectionEditor closes, so the ActivateProd windows
                    // and this window stay open until then.
                    dbWin.ShowDialog();
                }

                foreach (Window w in Application.Current.Windows)
                {
                    if (w.GetType() == typeof(ActivateProd))
                    {
                        actWin = (ActivateProd)w;
                        actWin.Close();
                    }
                }

                Close();
            }
            else
            {
                strMsg = "Product activation failed to complete.\n\nPlease double-check the product key and activation code, and try again.";
                MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// The key is derived with PBKDF2 from the passcode and salt, using the 1000-iteration
        /// default, and is sized to KeySize (256 bits, 32 bytes, by default). The base-64 code
        /// decodes to a length-prefixed IV followed by ciphertext. The ciphertext is decrypted with
        /// PKCS7 padding and read back as text. Any exception leaves strText null. Expected
        /// bad-input errors stay silent; others also show a message box, and the caller then shows
        /// its failure message as well.
        /// </summary>
        private string decryptSID(string strCipheredSID)
        {
            RijndaelManaged algorithm = null;
            string strTitle = "";
            string strText = null;
            string strMsg = "";

            try
            {
                Rfc2898DeriveBytes passBytes = new Rfc2898DeriveBytes(strPASSCODE, bytSalt);
                byte[] bytesToBeDecrypted = Convert.FromBase64String(strCipheredSID);

                using (MemoryStream ms = new MemoryStream(bytesToBeDecrypted))
                {
                    algorithm = new RijndaelManaged();
                    algorithm.Key = passBytes.GetBytes(algorithm.KeySize / 8);
                    // readByteArray moves the stream past the IV, so the CryptoStream below starts
                    // reading at the first ciphertext byte.
                    algorithm.IV = readByteArray(ms);
                    ICryptoTransform decryptor = algorithm.CreateDecryptor(algorithm.Key, algorithm.IV);

                    using (CryptoStream csDecrypt = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            strText = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
            catch (ArgumentException ex)
            {
                // Exceptions whose message contains this text return null without a dialog; other
                // argument errors are reported.
                if (ex.Message.IndexOf("Value cannot be null") > -1)
                {
                    ;
                }
                else
                {
                    strTitle = "Argument Error";
                    strMsg = "An unexpected argument in method decryptSID() of the Activate by Phone process.\n\nTYPE:\n" +
                             ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                    MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (CryptographicException ex)
            {
                // An IV of the wrong length, for example a prefix of 8 followed by 8 bytes against
                // the 16-byte block, is treated as a mistyped code with no dialog.
                if (ex.Message.IndexOf("Specified initialization vector (IV) does not match the block size for this algorithm") > -1)
                {
                    ;
                }
                else
                {
                    strTitle = "Cryptographic Error";
                    strMsg = "An unexpected decryption error occurred in method decryptSID() of the Activate by Phone process.\n\nTYPE:\n" +
                             ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                    MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }

            }
            catch (System.FormatException ex)
            {
                // Both base-64 decoding errors for typed input count as a wrong code and stay
                // silent.
                if (ex.Message.IndexOf("The input is not a valid Base-64 string as it contains a non-base 64 character") > -1)
                {
                    ;
                }
                else if (ex.Message.IndexOf("Invalid length for a Base-64 char array or string") > -1)
                {
                    ;
                }
                else
                {
                    strTitle = "Format Error";
                    strMsg = "An unexpected formatting error occurred in method decryptSID() of the Activate by Phone process.\n\nTYPE:\n" +
                             ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                    MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                strTitle = "Unexpected Error";
                strMsg = "An unexpected error occurred in method decryptSID() of the Activate by Phone process.\n\nTYPE:\n" +
                         ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Clear releases the algorithm's resources whether decryption succeeded or not.
                if (algorithm != null)
                    algorithm.Clear();
            }

            return strText;
        }

        /// <summary>
        /// Reads a 4-byte length, converted by BitConverter in machine byte order (little-endian on
        /// x86 and x64), and then that many bytes. For example, 10 00 00 00 gives 16, so the next
        /// 16 bytes are returned. A short read of either part throws. A negative length makes the
        /// array allocation throw instead.
        /// </summary>
        private byte[] readByteArray(Stream strm)
        {
            byte[] rawLength = new byte[sizeof(int)];
            if (strm.Read(rawLength, 0, rawLength.Length) != rawLength.Length)
            {
                throw new SystemException("Activation Code did not contain properly formatted value.");
            }

            byte[] buffer = new byte[BitConverter.ToInt32(rawLength, 0)];
            if (strm.Read(buffer, 0, buffer.Length) != buffer.Length)
            {
                throw new SystemException("Unable to read the Activation Code.");
            }

            return buffer;
        }
    }
}
