using System;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Windows.Forms;


namespace LanvoBex.Library
{
    public class clsCryptos
    {
        //To keep the key object in scope.
        public static RijndaelManaged rmKey = null;


        /// <summary>
        /// Returns "E" when the config file holds at least one EncryptedData element and "D"
        /// otherwise; a missing or malformed file throws to the caller.
        /// </summary>
        public static string xmlStatus()
        {
            string xmlStatus = "";

            //Determine whether the XML document is encrypted or decrypted--encrypted is default.
            string xmlPath = clsAppSettings.appPath() + "\\" + "SeldaTecconfig.xml";
            XmlDocument doc = new XmlDocument();
            XmlElement encryptedElement = null;
            
            doc.PreserveWhitespace = true;
            doc.Load(xmlPath);
            // The indexer yields null when no element matches, which the null test below relies
            // on.
            encryptedElement = doc.GetElementsByTagName("EncryptedData")[0] as XmlElement;

            if (encryptedElement == null)
            {
                //It's decrypted
                xmlStatus = "D";
            }
            else
            {
                //It's encrypted
                xmlStatus = "E";
            }

            return xmlStatus;
        }


        /// <summary>
        /// Encrypt or decrypt specified elements in an XML document.
        /// </summary>
        /// <param name="strCryptType">Can be "Encrypt" or "Decrypt".</param>
        /// <param name="strXMLfile">Full path and filename of database field nodes.</param>
        /// <param name="blnShouldSave">True to save the changes to file.</param>
        /// <returns>XmlDocument</returns>
        public static XmlDocument accessXML(string strCryptType, string strXMLfile, bool blnShouldSave)
        {
            string strCaption = "";
            string strMessage = "";

            //Load the specified XML file.
            XmlDocument doc = new XmlDocument();

            // An XmlException from a malformed file, or from encrypt() when an element is missing,
            // is swallowed. Nothing is saved then, but the returned document may be empty or
            // already hold some encrypted elements.
            try
            {
                //A fixed salt (a block of data) and a password.
                byte[] salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                string password = "PASSWORD_PLACEHOLDER";

                Rijndael encAlgorithm = Rijndael.Create();
                // Key and IV come from one derivation stream: Key takes the first 32 bytes, IV the
                // next 16. The same password and salt always give the same pair, which is how
                // decrypt() rebuilds the key. Reordering these calls changes both, and files
                // encrypted earlier would no longer decrypt.
                Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(password, salt);

                //Create an encryption key from the password and salt.
                encAlgorithm.Key = pdb.GetBytes(32);
                encAlgorithm.IV = pdb.GetBytes(16);
                    
                // encrypt() picks the algorithm URI from rmKey.KeySize, not from encAlgorithm. The
                // default 256-bit size here matches the 32-byte key above. It must be set before
                // encrypt() runs, and it is cleared in finally.
                rmKey = new RijndaelManaged();

                doc.PreserveWhitespace = true;
                doc.Load(strXMLfile);

                // This is an exact, case-sensitive match; any other value decrypts.
                if (strCryptType == "Encrypt" )
                {
                    //The element(s) that will be encrypted.
                    string[] xElements = { "DataSource", "Database", "Authentication", "UserID", "Password" };

                    encrypt(encAlgorithm, doc, strXMLfile, xElements, blnShouldSave);
                }
                else
                {
                    decrypt(encAlgorithm, doc, strXMLfile, blnShouldSave);
                }
            }
            catch (XmlException)
            {
                //Don't alert about this. See decrypt().
            }
            catch (UnauthorizedAccessException UAE)
            {
                //Happens when you attempt to access a folder without the proper permissions.
                strCaption = "Unauthorized Access";
                strMessage = "Unauthorized acess occurred in the accessXML() method.";

                // Path permission errors are told apart by the exception text and get install
                // guidance; other errors show the raw type and message.
                if (UAE.Message.IndexOf("Access to the path") > -1)
                {
                    strMessage = UAE.Message + "\n\nClick [Cancel] to rollback this installation. Give user '" + Environment.UserDomainName + @"\" + Environment.UserName + "' full access to the above folder and restart the installation.";
                    MessageBox.Show(strMessage, strCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    strMessage += "\n\nTYPE:\n" + UAE.GetType().ToString() + "\n\nDESCRIPTION:\n" + UAE.Message;
                    MessageBox.Show(strMessage, strCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (System.IO.FileNotFoundException FNF)
            {
                //Determine which file was not found and provide a recommendation.
                if (FNF.Message.IndexOf("SeldaTecconfig.xml") > -1)
                {
                    strCaption = "Missing Components";
                    strMessage = @"There is a problem with your instance of the SeldaTec Configuration Tool. One or more of its components are missing." + "\n\nRecommendation:\nUninstall and reinstall the Configuration Tool. If you are using the Upgrade version of the Configuration Tool, it will be necessary to install the Retail version first, followed by the Upgrade version.";
                    MessageBox.Show(strMessage, strCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    strCaption = "File Not Found";
                    strMessage = "A necessary file was not found by openShift() of class clsCryptos.\n\nTYPE:\n" + FNF.GetType().ToString() + "\n\nDESCRIPTION:\n" + FNF.Message;
                    MessageBox.Show(strMessage, strCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);

                }
            }
            catch (Exception ex)
            {
                //Provide details about all other exceptions and give the user some options.
                strCaption = "Unexpected Error";
                strMessage = "An unexpected error occurred in the accessXML() method.\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;

                MessageBox.Show(strMessage, strCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                if (rmKey != null)
                    rmKey.Clear();

            }

            // The document is returned on every path, even after a failure.
            return doc;
        }//accessXML()


        /// <summary>
        /// Encrypt the specified elements in an <code>XmlDocument</code> using the specified encryption algorithm(<code>SymmetricAlgorithm</code>).
        /// </summary>
        /// <param name="saKey">Encryption type.</param>
        /// <param name="xDoc">An XML document to be encrypted.</param>
        /// <param name="strXMLfile">Full path and filename of the XML document.</param>
        /// <param name="strNodes">An array of elements that will be encrypted.</param>
        /// <param name="blnSaveChanges">True if changes should be saved to file.</param>
        public static void encrypt(SymmetricAlgorithm saKey, XmlDocument xDoc, string strXMLfile, string[] strNodes, bool blnSaveChanges)
        {
            //Specify the rijndaelKeySize, the path and filename of the XML document, the encryption provider and properties, and the element(s) that will be encrypted.
            string rijndaelKeySize = null;
            if (xDoc == null) throw new ArgumentNullException("XML document does not exist.");
            if (saKey == null) throw new ArgumentNullException("Symmetric key does not exist.");
            if (strXMLfile == null) throw new ArgumentNullException("XML path and filename does not exist.");


            //Find the particular node, store it in memory as an XmlElement, and encrypt it.
            foreach (string strNode in strNodes)
            {
                //Element to encrypt.
                XmlElement outputElement = xDoc.GetElementsByTagName(strNode)[0] as XmlElement;
                // Only the first element with each name is handled. A missing one aborts the loop
                // before Save, but elements already replaced stay encrypted in xDoc.
                if (outputElement == null) throw new XmlException("The XML elment could not be located.");

                //Create an EncryptedXml object.
                EncryptedXml exml = new EncryptedXml();

                //Encrypt the element using the symmetric key.  The last parameter defines whether to encrypt the element or the element's child nodes.  Setting to "false" encrypts only the actual data and leaves the XML element unencrypted.
                byte[] encryptedElement = exml.EncryptData(outputElement, saKey, false);

                //Create an EncryptedData object and populate it.
                EncryptedData ed = new EncryptedData();
                // Passing false to EncryptData encrypts the whole element, tag included. The
                // Element type here and the false in ReplaceElement must stay in step with that.
                ed.Type = EncryptedXml.XmlEncElementUrl;

                // With rmKey unset this throws even when saKey is valid, so any caller other than
                // accessXML() must set rmKey first.
                if (rmKey != null)
                {
                    //Specify encryption algorithm.
                    switch (rmKey.KeySize)
                    {
                        // These are the only key sizes Rijndael accepts, so a valid rmKey always
                        // sets rijndaelKeySize.
                        case 128:
                            rijndaelKeySize = EncryptedXml.XmlEncAES128Url;
                            break;
                        case 192:
                            rijndaelKeySize = EncryptedXml.XmlEncAES192Url;
                            break;
                        case 256:
                            rijndaelKeySize = EncryptedXml.XmlEncAES256Url;
                            break;
                    }
                }
                else
                {
                    throw new CryptographicException("The specified algorithm is not supported for XML encryption.");
                }

                ed.EncryptionMethod = new EncryptionMethod(rijndaelKeySize);

                //Add the encrypted element data to the EncryptedData object.
                ed.CipherData.CipherValue = encryptedElement;

                //Replace the element from the original XML document with the new EncryptedData element.
                EncryptedXml.ReplaceElement(outputElement, ed, false);
            }

            //Save the in-memory doc to file.
            if (blnSaveChanges)
                xDoc.Save(strXMLfile);
        }//encrypt()


        /// <summary>
        /// Replaces up to five EncryptedData elements with their plaintext. It saves only if no
        /// error other than "none left" occurred.
        /// </summary>
        public static void decrypt(SymmetricAlgorithm saKey, XmlDocument xDoc, string strXMLfile, bool blnSaveChanges)
        {
            bool blnFailed = false;
            int i = 0;
            string strCaption = "";
            string strMessage = "";

            if (xDoc == null) throw new ArgumentNullException("The XML document does not exist.");
            if (saKey == null) throw new ArgumentNullException("The symmetric key does not exist.");
            if (strXMLfile == null) throw new ArgumentNullException("XML path and filename not be specified.");

            try
            {
                //The loop runs once for each EncryptedData element--at most 5 loops, one for each encrypted database element. It ends early when no EncryptedData element remains.

                while (i < 5)
                {
                    // This always takes the first match because ReplaceData removes it, so the
                    // next pass finds the next one.
                    XmlElement encryptedElement = xDoc.GetElementsByTagName("EncryptedData")[0] as XmlElement;
                    // This is the normal exit once none remain. The XmlException catch leaves
                    // blnFailed false, so the file is still saved.
                    if (encryptedElement == null) throw new XmlException("XML element was not found.");

                    EncryptedData ed = new EncryptedData();
                    ed.LoadXml(encryptedElement);

                    EncryptedXml exml = new EncryptedXml();

                    //Decrypt the element using the symmetric key.
                    byte[] rgbOutput = exml.DecryptData(ed, saKey);

                    //Replace the encryptedData element with the plaintext XML element.
                    exml.ReplaceData(encryptedElement, rgbOutput);

                    i += 1;
                }
            }
            catch (XmlException)
            {
                //Don't alert about this. Normally, it means nothing (more) is encrypted and that's fine.
            }
            catch (Exception ex)
            {
                //Provide details about all other exceptions.
                strCaption = "Unexpected Error";
                strMessage = "An unexpected error occurred in the decrypt() method.\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                // A wrong key or damaged cipher value lands here. The file is left unsaved, but
                // elements already decrypted stay plaintext in xDoc.
                blnFailed = true;

                MessageBox.Show(strMessage, strCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                //Save the in-memory doc to file, unless decryption failed part way.
                if (blnSaveChanges && !blnFailed)
                    xDoc.Save(strXMLfile);
            }
        }//decrypt()
    }//end class
}//end namespace
