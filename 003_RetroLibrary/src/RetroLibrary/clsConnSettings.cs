/*
 * Builds and edits the SQL Server connection settings used by the program. getConn reads the
 * Manager section of RetroMGRconfig.xml in the application folder through clsCryptos.accessXML,
 * then stores a connection string in the static strPubConn for other code to read once getConn
 * returns true. setConn rewrites one element of that Manager section in a given XML file.
 * isExpressEd and sqlOpAccess each open their own connection to the master database of a given
 * instance, either to test the edition name for "Express" or to turn an sp_configure option on or
 * off.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Xml;

namespace RetroLibrary
{
    public class clsConnSettings
    {
        /// <summary>
        /// Stays empty until getConn succeeds, and keeps its previous value when a later getConn
        /// call finds an empty DataSource.
        /// </summary>
        public static string strPubConn = "";

        public static bool getConn()
        {
            bool blnStatus = true;
            string strDataSrc = "";
            string strDBN = "";
            string strAuthTyp = "";
            string strSQLAcct = "";
            string strSQLpwd = "";
            string strPath = clsAppSettings.appPath() + "\\RetroMGRconfig.xml";
            XmlDocument xDoc;

            // Each Manager child selected below must exist in the returned document, since a
            // missing node makes SelectSingleNode return null and the InnerText access then
            // throws.
            xDoc = clsCryptos.accessXML("Decrypt", strPath, false);

            strDataSrc = xDoc.SelectSingleNode("/Configuration/Manager/DataSource").InnerText;
            strDBN = xDoc.SelectSingleNode("/Configuration/Manager/Database").InnerText;
            strAuthTyp = xDoc.SelectSingleNode("/Configuration/Manager/Authentication").InnerText;
            strSQLAcct = xDoc.SelectSingleNode("/Configuration/Manager/UserID").InnerText;
            strSQLpwd = xDoc.SelectSingleNode("/Configuration/Manager/Password").InnerText;

            // An empty DataSource is the only failure this method reports through its return
            // value.
            if (strDataSrc == "")
            {
                blnStatus = false;
            }
            else
            {
                strPubConn = "Data Source=" + strDataSrc + ";Initial Catalog=" + strDBN + ";";

                // Any Authentication value other than exactly "SQL", compared case-sensitively and
                // including an empty value, falls back to Windows integrated security.
                if (strAuthTyp == "SQL")
                    strPubConn = strPubConn + "User Id=" + strSQLAcct + ";Password=" + strSQLpwd + ";";
                else
                    strPubConn = strPubConn + "Integrated Security=SSPI;";
            }
            return blnStatus;
        }

        /// <summary>
        /// The file is saved back to the same path it was loaded from, and PreserveWhitespace keeps
        /// its existing layout. If the named element is absent, xNode is null and the assignment
        /// throws before anything is saved.
        /// </summary>
        public static void setConn(string strXMLfile, string strElement, string strValue)
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.PreserveWhitespace = true;
            xDoc.Load(strXMLfile);
            XmlNode xNode = xDoc.SelectSingleNode("/Configuration/Manager/" + strElement);
            xNode.InnerText = strValue;
            xDoc.Save(strXMLfile);
        }

        public static bool isExpressEd(string strSQLInstance, string strAuthType, string strSQLAcct, string strSQLpwd)
        {
            bool blnResult = false;
            SqlConnection SQLCnn = new SqlConnection();
            SqlCommand SQLCmd = new SqlCommand();
            SqlDataReader SQLRdr = null;
            string strTitle = "SQL Server Edition";
            string strConn = "Data Source=" + strSQLInstance + ";Initial Catalog=master;";
            string strResults = "";
            string strMsg = "An unexpected error occurred in method isExpressEd().\n\n";

            try
            {
                // This test is the reverse of the one in getConn: only "WIN" selects integrated
                // security, and every other value uses the SQL account.
                if (strAuthType == "WIN")
                    strConn = strConn + "Integrated Security=SSPI;";
                else
                    strConn = strConn + "User Id=" + strSQLAcct + ";Password=" + strSQLpwd + ";";

                SQLCnn.ConnectionString = strConn;
                SQLCnn.Open();
                SQLCmd.CommandText = "SELECT SERVERPROPERTY('Edition') AS Edition";
                SQLCmd.Connection = SQLCnn;

                SQLRdr = SQLCmd.ExecuteReader();
                SQLRdr.Read();
                strResults = SQLRdr.GetSqlString(0).Value;
                // The match is a case-sensitive substring test, so an edition such as "Express
                // Edition (64-bit)" gives true.
                if (strResults.IndexOf("Express") > -1)
                    blnResult = true;

                SQLRdr.Close();
                SQLCnn.Close();
            }
            catch (Exception ex)
            {
                // Any connection or query error is shown in a message box and the method still
                // returns false, so false can mean either that the edition is not Express or that
                // the check failed.
                strMsg = strMsg + "TYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                MessageBox.Show(strMsg, strTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // The reader is still null when the failure happened before ExecuteReader ran.
                if (SQLRdr != null)
                    SQLRdr.Dispose();
                SQLCmd.Dispose();
                SQLCnn.Dispose();
            }
            return blnResult;
        }

        public static void sqlOpAccess(string strSQLInstance, string strAuthType, string strSQLAcct, string strSQLpwd, string strCompoName, bool blnBlock)
        {
            SqlConnection SQLCnn = new SqlConnection();
            SqlCommand SQLCmd = new SqlCommand();
            string strConn = "Data Source=" + strSQLInstance + ";Initial Catalog=master;";
            // When enabling, 'show advanced options' is switched on first so that the named option
            // can then be set to 1.
            string strSQLcmd = "EXEC sp_configure 'show advanced options', 1 RECONFIGURE EXEC sp_configure @CompoName, 1 RECONFIGURE";

            if (strAuthType == "WIN")
                strConn = strConn + "Integrated Security=SSPI;";
            else
                strConn = strConn + "User Id=" + strSQLAcct + ";Password=" + strSQLpwd + ";";

            //check whether enable or disable
            if (blnBlock)
            {
                // When disabling, the steps run in reverse: the option is set to 0 before the
                // advanced options are hidden again.
                strSQLcmd = "EXEC sp_configure @CompoName, 0 RECONFIGURE EXEC sp_configure 'show advanced options', 0 RECONFIGURE";
            }

            SQLCnn.ConnectionString = strConn;
            // There is no catch block here, so connection or sp_configure errors reach the caller
            // after finally disposes the command and connection.
            try
            {
                SQLCnn.Open();
                SQLCmd.CommandText = strSQLcmd;
                // The single parameter supplies the option name to both sp_configure calls in the
                // batch.
                SQLCmd.Parameters.AddWithValue("@CompoName", strCompoName);
                SQLCmd.Connection = SQLCnn;
                SQLCmd.ExecuteNonQuery();
                SQLCnn.Close();
            }
            finally
            {
                SQLCmd.Dispose();
                SQLCnn.Dispose();
            }
        }
    }
}
