using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RetroLibrary;
using System.Xml;

namespace SeldaTecMgr
{
    public partial class ERSTrialDate : Window
    {
        public ERSTrialDate()
        {
            InitializeComponent();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            setControls();
        }

        /// <summary>
        /// Encrypts or decrypts the shift file, as shown on the button.
        /// </summary>
        private void btnCryption_Click(object sender, RoutedEventArgs e)
        {
            // The button caption names the action still to be taken, so passing it to openShift
            // always flips the file's current state.
            string strFile = clsAppSettings.appPath() + "\\ERSshift.xml";
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc = clsCryptos.openShift(btnCryption.Content.ToString(), strFile, true);
            // Re-reads the file so the caption and the shown content match the new state.
            setControls();
        }
        /// <summary>
        /// Enables/Disables the APPLY button based on whether or not the user has entered a new expiration date.
        /// </summary>
        private void txtExpireDate_TextChanged(object sender, TextChangedEventArgs e)
        {
            /* If the user has keyed a new date, then enable the "Apply" button.
             * If the user has cleared out the entire textbox, then disable the "Apply" button.
             */
            string strCaption = "";
            string strMsg = "";

            // TextChanged can fire while InitializeComponent is still building the window, before
            // btnApply exists; the NullReferenceException catch below covers that.
            try
            {
                if (txtNewDate.Text.Length == 0)
                    btnApply.IsEnabled = false;
                else
                    btnApply.IsEnabled = true;
            }
            catch (NullReferenceException)
            {
                // Do a quiet return, just waiting for the form to finish loading.
                return;
            }
            catch (Exception exc)
            {
                strCaption = "Unexpected Error";
                strMsg = "An unexpected error occurred in txtExpireDate_TextChanged() event." +
                         "\n\nTYPE:\n" + exc.GetType().ToString() +
                         "\n\nDESCRIPTION:\n" + exc.Message;
                MessageBox.Show(strMsg, strCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void txtExpireDate_KeyUp(object sender, KeyEventArgs e)
        {

            // The user has keyed in ENTER to submit the new expiration date, so let's update the XML file.
            if (e.Key == Key.Return)
            {
                // updateXML must run before setControls, because it reads the caption to learn
                // whether the file was encrypted before the edit.
                updateXML();
                setControls();

                // Clear out the new expiration date and disable the "Apply" button.
                txtNewDate.Text = "";
                // Clearing the text also raises TextChanged, which disables the button; this line
                // keeps it disabled either way.
                btnApply.IsEnabled = false;
            }
        }
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            updateXML();
            setControls();

            // Clear out the new expiration date and disable the "Apply" button.
            txtNewDate.Text = "";
            btnApply.IsEnabled = false;
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult mbResponse = MessageBoxResult.None;

            // Check to see if we are clear to close.
            string strCaption = "Expiration Date";
            string strMessage = "The expiration date is currently stored in a decrypted format. The trial version of SeldaTec should not be deployed with a decrypted expiration date.\n\nDo you want to go back and encrypt the expiration date?";

            // The caption "Encrypt" means setControls found no EncryptedData element, so the file
            // is plain. Yes is the default and keeps the window open; only No closes it.
            if (btnCryption.Content.ToString() == "Encrypt")
            {
                mbResponse = MessageBox.Show(strMessage, strCaption, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
                if (mbResponse == MessageBoxResult.No)
                {
                    this.Close();
                }

            }
            else /* in an encrypted state - close the window */
            {
                this.Close();
            }
        }

        // show the shift file and its encryption state
        private void setControls()
        {
            string strFile;
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement xml_element = null;

            strFile = clsAppSettings.appPath() + "\\ERSshift.xml";

            txtFile.Text = strFile;
            txtFile.ToolTip = strFile;

            // Keeps the file's own whitespace so the content box shows its layout unchanged.
            xmlDoc.PreserveWhitespace = true;
            xmlDoc.Load(strFile);

            // locate the element node in the xml file to determine if it is encrypted (<EncryptedData>)
            xml_element = xmlDoc.GetElementsByTagName("EncryptedData")[0] as XmlElement;

            // retrieve the xml content
            txtContent.Text = xmlDoc.InnerXml;

            // No EncryptedData element means the file is plain, so the next action offered is to
            // encrypt it.
            if (xml_element == null)
                btnCryption.Content = "Encrypt";
            else
                btnCryption.Content = "Decrypt";
        }
        // validate date entered
        private bool dateIsValid(string strDate)
        {
            bool blnIsDateValid = false;
            DateTime dt;
            string strCaption = "";
            string strMessage = "";
            // TryParse uses the current culture, so the MM/DD/YYYY hint matches only where that
            // culture reads dates that way.
            if (DateTime.TryParse(strDate, out dt))
            {
                blnIsDateValid = true;
            }
            else
            {
                strCaption = "Invalid Date";
                strMessage = "An invalid date has been provided. Please try again.";
                MessageBox.Show(strMessage, strCaption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            return blnIsDateValid;
        }

        // set expiration date
        private void updateXML()
        {
            string strFile = clsAppSettings.appPath() + "\\ERSshift.xml";
            XmlDocument xmlDoc = new XmlDocument();

            // open a decrypted shift document
            xmlDoc = clsCryptos.openShift("Decrypt", strFile, true);

            XmlNode expirationNode = null;
            // The expiry date is stored as the text of /Product/ERS/Expiration.
            expirationNode = xmlDoc.SelectSingleNode("/Product/ERS/Expiration");
            expirationNode.InnerText = txtNewDate.Text;

            // This writes the decrypted document to disk, so the file stays plain until the
            // re-encryption below runs.
            xmlDoc.Save(strFile);

            // The caption still shows the state from before this edit. "Decrypt" means the file
            // was encrypted, so it is encrypted again to restore that state.
            if (btnCryption.Content.ToString() == "Decrypt")
            {
                xmlDoc = clsCryptos.openShift("Encrypt", strFile, true);
            }
        }
    }
}
