using System;
using System.Data.SqlClient;
using System.Windows;
using System.Xml;

namespace LanvoBex.Library
{
    /// <summary>
    /// Holds the shared connection string and the helpers that read, write and test connection
    /// details.
    /// </summary>
    class clsConnSettings
    {
        /*
		 ******************************************************************************
		 * Contains the connection string to the Retro database, methods to get, set and
		 * test it.
		 ******************************************************************************
		 */
        public static string strPubConn = "";

        // strPubConn
        public static bool getConn()
        {
            /*
			 ****************************************************************************
			 * Using the variables defined in the configuration file, SeldaTecconfig.xml,
			 * build the connection string. This variable, strPubConn, will be used
			 *  by all the calling routines to connect to the Retro database.
			 ****************************************************************************
			 */
            bool blnRtnVal = true;
            string strMssg = "", strCaption = "", strAuthType = "", strSQLAcct = "", strSQLpwd = "";
            string strDataSrce = "", strDBname = "";
            string strAppPath = clsAppSettings.appPath() + @"\SeldaTecconfig.xml";
            // Settings come from the decrypted SeldaTecconfig.xml next to the application.
            XmlDocument xmlTmp = clsCryptos.accessXML("Decrypt", strAppPath, false);

            try
            {
                // pull together the connection string
                strDataSrce = xmlTmp.SelectSingleNode("/Configuration/ERS/DataSource").InnerText;
                strDBname = xmlTmp.SelectSingleNode("/Configuration/ERS/Database").InnerText;
                strAuthType = xmlTmp.SelectSingleNode("/Configuration/ERS/Authentication").InnerText;
                strSQLAcct = xmlTmp.SelectSingleNode("/Configuration/ERS/UserID").InnerText;
                strSQLpwd = xmlTmp.SelectSingleNode("/Configuration/ERS/Password").InnerText;

                if (strDataSrce == "")
                {
                    // With no data source strPubConn is left as it was, so a value from an earlier
                    // call can remain.
                    blnRtnVal = false; // This is the only thing *required*
                }
                else
                {
                    strPubConn = "Data Source=" + strDataSrce + ";Initial Catalog=" + strDBname + ";";
                    // Any value other than "SQL" falls back to Windows authentication.
                    if (strAuthType == "SQL")
                    {
                        strPubConn = strPubConn + "User Id=" + strSQLAcct + ";Password=" + strSQLpwd + ";";
                    }
                    else
                    {
                        strPubConn = strPubConn + "Integrated Security=SSPI;";
                    }
                }
            } // try
            catch (NullReferenceException)
            {
                //
                //	Invalid xml structure -- can't get DataSource group
                //
                blnRtnVal = false;
            } // catch NullReferenceException
            catch (Exception genEx)
            {
                // An unexpected error is only shown in a message box. The result stays true, so
                // callers cannot tell this case from success.
                strCaption = "Unexpected Error";
                strMssg = "An unexpected error occurred in getConn() of class clsConnSettings.\n\n" +
                          "TYPE:\n" + genEx.GetType() + "\n\nDESCRIPTION:\n" + genEx.Message;
                MessageBox.Show(strMssg, strCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
            } // catch Exception

            return blnRtnVal;
        } // getConn


        /// <summary>
        /// Replaces the text of one element under /Configuration/ERS and saves the file. A missing
        /// element throws a NullReferenceException.
        /// </summary>
        public static void setConn(string strXMLfile, string strElement, string strValue)
        {
            /*
			 ****************************************************************************
			 * Argument(s):
			 *	strXMLfile		The fully qualified file spec for the SeldaTecconfig.xml
			 *	strElement		The tag element being sought in the xml
			 *	strValue		The new value for that element
			 ****************************************************************************
			 */
            XmlDocument xmlTmp = new XmlDocument();
            // Keeps the file's existing layout when it is saved back.
            xmlTmp.PreserveWhitespace = true;

            xmlTmp.Load(strXMLfile);
            XmlNode xmlParentNode = xmlTmp.SelectSingleNode("/Configuration/ERS/" + strElement);
            xmlParentNode.InnerText = strValue;
            xmlTmp.Save(strXMLfile);
        } // setConn


        public static bool isExpressEd(string strSQLInstance, string strAuthType, string strSQLAcct, string strSQLpwd)
        {
            /*
			 ****************************************************************************
			 * Determine whether the selected SQL instance is hosting <SQL Server Express>.
			 * Returns:	TRUE		SQL Server instance is Express Edition
			 * 			FALSE		SQL Edition is not express
			 ****************************************************************************
			 */
            bool blnRtnVal = false;

            SqlConnection objConn = new SqlConnection();
            SqlCommand objCmd = new SqlCommand();
            SqlDataReader objRdr = null;

            string strCaption = "SQL Server Edition";
            string strConn = "Data Source=" + strSQLInstance + ";Initial Catalog=master;";
            string strEdition = "";
            string strMssg = "An unexpected error occurred in method isExpressEd().\n\n";

            try
            {
                // Here "WIN" selects Windows authentication and anything else means SQL, the
                // reverse of the test in getConn.
                if (strAuthType == "WIN")
                    strConn = strConn + "Integrated Security=SSPI;";
                else
                    strConn = strConn + "User Id=" + strSQLAcct + ";Password=" + strSQLpwd + ";";
                objConn.ConnectionString = strConn;
                objConn.Open();

                objCmd.CommandText = "SELECT SERVERPROPERTY('Edition') AS Edition";
                objCmd.Connection = objConn;
                objRdr = objCmd.ExecuteReader();
                // The Read result is not checked; SERVERPROPERTY always returns one row.
                objRdr.Read();

                strEdition = objRdr.GetSqlString(0).Value;
                // The match is case-sensitive, on the edition text containing "Express".
                if (strEdition.IndexOf("Express") > -1) blnRtnVal = true;

                objRdr.Close();
                objConn.Close();
            }
            catch (Exception genEx)
            {
                strMssg = strMssg + "TYPE:\n" + genEx.GetType().ToString() + "\n\nDESCRIPTION:\n" + genEx.Message;
                // Connection or query errors are shown in a message box and the method returns
                // false, the same as a non-Express edition.
                MessageBox.Show(strMssg, strCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
            } // catch exception
            finally
            {
                //
                //	Clean up not by calling their Close methods, but directly calling Dispose
                //
                if (objRdr != null) objRdr.Dispose();
                objCmd.Dispose();
                objConn.Dispose();
            } // finally

            return blnRtnVal;
        } // isExpressEd


        /// <summary>
        /// Turns one sp_configure option on, or off when blnBlock is true. Exceptions are not
        /// caught; the connection is closed either way.
        /// </summary>
        public static void sqlOpAccess(string strSQLInstance, string strAuthType, string strSQLAcct, string strSQLpwd, string strCompoName, bool blnBlock)
        {
            /*
			 ****************************************************************************
			 * Call SQL Server to unblock operating system access, e.g., 'xp_cmdshell'.
			 ****************************************************************************
			 */
            SqlConnection objConn = new SqlConnection();
            SqlCommand objCmd = new SqlCommand();
            string strConn = "Data Source=" + strSQLInstance + ";Initial Catalog=master;";
            string strCompoLit = (strCompoName ?? "").Replace("'", "''");
            // 'show advanced options' is enabled first so that an advanced option can be changed.
            string strSQLCmd = "EXEC sp_configure 'show advanced options', 1 RECONFIGURE EXEC sp_configure '" + strCompoLit + "', 1 RECONFIGURE";


            if (strAuthType == "WIN")
                strConn = strConn + "Integrated Security=SSPI;";
            else
            {
                strConn = strConn + "User Id=" + strSQLAcct + ";Password=" + strSQLpwd + ";";
            }

            if (blnBlock)
            {
                // In the reverse order: the option is cleared before advanced options are hidden
                // again.
                strSQLCmd = "EXEC sp_configure '" + strCompoLit + "', 0 RECONFIGURE EXEC sp_configure 'show advanced options', 0 RECONFIGURE";
            } // if blnBlock

            objConn.ConnectionString = strConn;
            try
            {
                objConn.Open();

                objCmd.CommandText = strSQLCmd;
                objCmd.Connection = objConn;
                objCmd.ExecuteNonQuery();
            }
            finally
            {
                objConn.Close();
                objCmd.Dispose();
                objConn.Dispose();
            }
        } // sqlOpAccess
    } // clsConnSettings
}
