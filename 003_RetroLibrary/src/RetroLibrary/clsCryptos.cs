/*
 * Encrypts and decrypts selected elements of XML files in place with XML Encryption, using an AES
 * key and IV derived by PBKDF2 from a passphrase and salt. accessXML and openShift each derive
 * their own key, load the file and pass the document to encrypt or decrypt, and those two write it
 * back when asked. They also set the shared static rmKey, which encrypt reads to choose the
 * algorithm URL and which they clear on exit. updateShift chains a decrypting openShift, an edit,
 * a save and an encrypting openShift. xmlStatus reports whether the config file holds any
 * encrypted element.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;

namespace RetroLibrary
{
    public class clsCryptos
    {
        /// <summary>
        /// Returns "E" when the config file holds at least one EncryptedData element and "D" when
        /// it holds none, so a single encrypted node is enough for "E". Load errors are not caught
        /// here and reach the caller.
        /// </summary>
        public static string xmlStatus()
        {
            string strStatus = "";
            string strXMLfile = clsAppSettings.appPath() + "\\RetroMGRconfig.xml";
            XmlDocument xkeyDoc = new XmlDocument();
            XmlElement xEl = null;
            xkeyDoc.PreserveWhitespace = true;

            xkeyDoc.Load(strXMLfile);
            // XmlNodeList's indexer returns null for an empty list, so a missing element falls
            // through to the null check instead of throwing.
            xEl = xkeyDoc.GetElementsByTagName("EncryptedData")[0] as System.Xml.XmlElement;
            if(xEl == null)
                strStatus = "D"; //Decrypted
            else
                strStatus = "E"; //Encrypted
            return strStatus;
        }

        /// <summary>
        /// Decrypts or encrypts the config file's connection nodes and returns the loaded document;
        /// any value other than "Encrypt" selects decryption. On a swallowed XmlException or a
        /// reported error, the document comes back in whatever state it reached: empty, plain or
        /// partly encrypted.
        /// </summary>
        public static XmlDocument accessXML(string strCryptType, string strXMLfile, bool blnShouldSave)
        {
            string strTitle = "";
            string strMsg = "";
            XmlDocument xkeyDoc = new XmlDocument();
            try
            {
                byte[] salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                var aes = Rijndael.Create();
                var k = new Rfc2898DeriveBytes("CONFIG_PASSPHRASE_PLACEHOLDER", salt);
                // Key and IV come from one PBKDF2 stream in order, the first 32 bytes for the key
                // and the next 16 for the IV, so swapping these calls changes both values and the
                // existing file no longer decrypts.
                aes.Key = k.GetBytes(32);
                aes.IV = k.GetBytes(16);

                // rmKey is never used to encrypt; encrypt reads only its KeySize to choose the
                // EncryptionMethod URL, and throws if it is null.
                rmKey = new RijndaelManaged();
                xkeyDoc.PreserveWhitespace = true;
                xkeyDoc.Load(strXMLfile);

                if (strCryptType == "Encrypt")
                {
                    // Encrypt replaces only the first element with each of these five names; if
                    // one is absent, the XmlException below is swallowed and the file is not
                    // saved.
                    string[] strNodes = new string[] { "DataSource", "Database", "Authentication", "UserID", "Password" };
                    encrypt(aes, xkeyDoc, strXMLfile, strNodes, blnShouldSave);
                }
                else
                {
                    decrypt(aes, xkeyDoc, strXMLfile, blnShouldSave);
                }
            }
            catch (XmlException dataError)
            {
                //nothing
            }
            catch (Exception e)
            {
                // Any other failure, including a crypto error from a wrong key, is shown in a
                // dialog and not rethrown.
                strTitle = "Unexpected Error";
                strMsg = "An unexpected error occurred in the accessXML() method.\n\nTYPE:\n" + e.GetType().ToString() + "\n\nDESCRIPTION:\n" + e.Message;
                MessageBox.Show(strMsg, strTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs on every path, so the shared rmKey is cleared after each call even when an
                // exception was swallowed.
                if (rmKey != null)
                    rmKey.Clear();
            }
            return xkeyDoc;
        }

        /// <summary>
        /// Works like accessXML with its own passphrase and node list. A missing file is reported
        /// with a message that depends on the file name.
        /// </summary>
        public static XmlDocument openShift(string strCryptType, string strXMLfile, bool blnShouldSave)
        {
            string strTitle = "";
            string strMsg = "";
            XmlDocument xkeyDoc = new XmlDocument();
            try
            {
                byte[] salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                var aes = Rijndael.Create();
                var k = new Rfc2898DeriveBytes("SHIFT_PASSPHRASE_PLACEHOLDER", salt);
                aes.Key = k.GetBytes(32);
                aes.IV = k.GetBytes(16);

                rmKey = new RijndaelManaged();
                xkeyDoc.PreserveWhitespace = true;
                xkeyDoc.Load(strXMLfile);
                if (strCryptType == "Encrypt")
                {
                    string[] strNodes = new string[] { "Expiration", "InstallID" };
                    encrypt(aes, xkeyDoc, strXMLfile, strNodes, blnShouldSave);
                }
                else
                {
                    decrypt(aes, xkeyDoc, strXMLfile, blnShouldSave);
                }
            }
            catch (XmlException dataError)
            {
                //nothing
            }
            catch (System.IO.FileNotFoundException e)
            {
                // Tests whether the exception message contains the shift file's name to tell a
                // missing shift file from any other missing file.
                if (e.Message.IndexOf("ERSshift.xml") > -1)
                {
                    strTitle = "Missing Components";
                    strMsg = "There is a problem with your instance of SeldaTec Manager. One or more of its components are missing.\n\nRecommendation:\nUninstall and reinstall SeldaTec Manager. If you are using the Upgrade version of SeldaTec Manager, it will be necessary to install the Retail version first, followed by the Upgrade version.";
                    MessageBox.Show(strMsg, strTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    strTitle = "File Not Found";
                    strMsg = "A necessary file was not found by openShift() of class clsCryptos.\n\nTYPE:\n" + e.GetType().ToString() + "\n\nDESCRIPTION:\n" + e.Message;
                    MessageBox.Show(strMsg, strTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception e)
            {
                strTitle = "Unexpected Error";
                strMsg = "An unexpected error occurred in the openShift() method.\n\nTYPE:\n" + e.GetType().ToString() + "\n\nDESCRIPTION:\n" + e.Message;
                MessageBox.Show(strMsg, strTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                if (rmKey != null)
                    rmKey.Clear();
            }
            return xkeyDoc;
        }

        /// <summary>
        /// Changes one child of /Product/ERS. The first openShift call decrypts and saves to disk,
        /// the edit is saved, and the second openShift reloads the file and encrypts Expiration and
        /// InstallID again.
        /// </summary>
        public static void updateShift(string strNode, string strValue)
        {
            string strXMLfile = clsAppSettings.appPath() + "\\ERSshift.xml";
            XmlDocument xkeyDoc = new XmlDocument();
            xkeyDoc = openShift("Decrypt", strXMLfile, true);
            xkeyDoc.SelectSingleNode("/Product/ERS/" + strNode).InnerText = strValue;
            xkeyDoc.Save(strXMLfile);
            xkeyDoc = openShift("Encrypt", strXMLfile, true);
        }

        /// <summary>
        /// Encrypts each named element as a whole, content flag false, and replaces it with an
        /// EncryptedData element of type Element. Saving happens only once, after all names
        /// succeed.
        /// </summary>
        public static void encrypt(SymmetricAlgorithm saKey, XmlDocument xDoc, string strXMLfile, string[] strNodes, bool blnSaveChanges)
        {
            string strAlgKey = null;

            // Check the arguments.  
            if (xDoc == null)
                throw new ArgumentNullException("XML document does not exist.");
            if (saKey == null)
                throw new ArgumentNullException("Symmetric key does not exist.");
            if (strXMLfile == null)
                throw new ArgumentNullException("XML path and filename does not exist.");

            foreach(string strElmName in strNodes)
            {
                // Find the specified element in the XmlDocument object.
                XmlElement strElmKey = xDoc.GetElementsByTagName(strElmName)[0] as System.Xml.XmlElement;
                // A missing name throws before the save; elements already replaced stay encrypted
                // only in the in-memory document.
                if (strElmKey == null)
                    throw new XmlException("The XML elment could not be located.");

                // Create a new instance of the EncryptedXml class  
                // and use it to encrypt the XmlElement with the  
                // symmetric key.
                EncryptedXml exKey = new EncryptedXml();
                byte[] btEncryptedElement = exKey.EncryptData(strElmKey, saKey, false);

                // Construct an EncryptedData object and populate  
                // it with the desired encryption information.
                EncryptedData edKey = new EncryptedData();
                edKey.Type = EncryptedXml.XmlEncElementUrl;

                // Create an  EncryptionMethod element so that the   
                // receiver knows which algorithm to use for decryption.
                // Determine what kind of algorithm is being used and   
                // supply the appropriate URL to the EncryptionMethod element.
                if (rmKey != null)
                {
                    // The URL is taken from rmKey's size, not from saKey's. A size other than 128,
                    // 192 or 256 leaves strAlgKey null.
                    switch (rmKey.KeySize)
                    {
                        case 128:
                            strAlgKey = EncryptedXml.XmlEncAES128Url;
                            break;
                        case 192:
                            strAlgKey = EncryptedXml.XmlEncAES192Url;
                            break;
                        case 256:
                            strAlgKey = EncryptedXml.XmlEncAES256Url;
                            break;
                    }
                }
                else
                    throw new CryptographicException("The specified algorithm is not supported for XML encryption.");

                edKey.EncryptionMethod = new EncryptionMethod(strAlgKey);

                // Set the CipherData element to the  
                // byte array that contains the encrypted data
                edKey.CipherData.CipherValue = btEncryptedElement;

                // Replace the element from the original XmlDocument  
                // object with the EncryptedData element.
                EncryptedXml.ReplaceElement(strElmKey, edKey, false);
            }
            // Nothing is written when blnSaveChanges is false; updateShift relies on true to store
            // the result.
            if (blnSaveChanges)
                xDoc.Save(strXMLfile);
        }

        /// <summary>
        /// Replaces EncryptedData elements one at a time with their plaintext, first match each
        /// pass, and saves in finally whatever was decrypted, even after an error.
        /// </summary>
        public static void decrypt(SymmetricAlgorithm saKey, XmlDocument xDoc, string strXMLfile, bool blnSaveChanges)
        {
            int x = 0;
            string strTitle = "";
            string strMsg = "";

            // Check the arguments.  
            if (xDoc == null)
                throw new ArgumentNullException("The XML document does not exist.");
            if (saKey == null)
                throw new ArgumentNullException("The symmetric key does not exist.");
            if (strXMLfile == null)
                throw new ArgumentNullException("XML path and filename not be specified.");

            try
            {
                // Decrypts at most five elements per call. For the shift file's two encrypted
                // nodes, passes 0 and 1 decrypt, pass 2 finds none and throws XmlException, and
                // that exception ends the loop silently.
                while (x < 5)
                {
                    // Find the EncryptedData element in the XmlDocument. 
                    XmlElement encryptedElement = xDoc.GetElementsByTagName("EncryptedData")[0] as System.Xml.XmlElement;
                    if (encryptedElement == null)
                        throw new XmlException("XML element was not found.");

                    // Create an EncryptedData object and populate it.
                    EncryptedData edElement = new EncryptedData();
                    edElement.LoadXml(encryptedElement);

                    // Create a new EncryptedXml object.
                    EncryptedXml exml = new EncryptedXml();

                    // Decrypt the element using the symmetric key. 
                    byte[] plainText = exml.DecryptData(edElement, saKey);

                    // Replace the encryptedData element with the plaintext XML element.
                    exml.ReplaceData(encryptedElement, plainText);

                    x += 1; //increment counter
                }
            }
            catch(XmlException dataError)
            {
                //nothing to do
            }
            catch (Exception e)
            {
                // A wrong key or corrupted cipher text ends up here, and any elements decrypted
                // before it still get saved by finally.
                strTitle = "Unexpected Error";
                strMsg = "An unexpected error occurred in the decrypt() method.\n\nTYPE:\n" + e.GetType().ToString() + "\n\nDESCRIPTION:\n" + e.Message;
                MessageBox.Show(strMsg, strTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                //Save decrypted XML data
                if (blnSaveChanges)
                    xDoc.Save(strXMLfile);
            }
        }

        /// <summary>
        /// Shared by every caller; accessXML and openShift set it before they call encrypt, and
        /// encrypt throws CryptographicException while it is null.
        /// </summary>
        public static RijndaelManaged rmKey = null;
    }
}
