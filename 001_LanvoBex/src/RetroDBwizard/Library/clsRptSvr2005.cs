/*
 * Reads the report server address saved in tblERSsettings and points a ReportingService2005
 * web-service proxy at it. initRptSvr must run before RptSvr is used. It copies
 * clsConnSettings.strPubConn, gives the proxy the current Windows user's default credentials, and
 * appends /ReportService2005.asmx to the address from getRptSvrURL.
 */
using System;
using System.Windows;
using System.Data.SqlClient;
using System.Net;
using RetroDBwizard.webRefRptSvr2005;
using LanvoBex.Library;

namespace RetroDBwizard.Library
{
    class clsRptSvr2005
    {
        #region Declarations
        /// <summary>
        /// Created with the object; its Url and Credentials are set only by initRptSvr.
        /// </summary>
        public ReportingService2005 RptSvr = new ReportingService2005();
        public string pstrConnection = string.Empty;
        #endregion
        #region Functions
        public void initRptSvr()
        {
            pstrConnection = clsConnSettings.strPubConn;

            RptSvr.Credentials = CredentialCache.DefaultCredentials;
            // If getRptSvrURL returns an empty address, Url is just /ReportService2005.asmx.
            RptSvr.Url = getRptSvrURL(pstrConnection) + "/ReportService2005.asmx";
        }

        /// <summary>
        /// Returns RptSvrURL from the first row of tblERSsettings. It returns an empty string when
        /// the table has no rows, the value is NULL, or any error occurs. Errors are shown in
        /// message boxes, not thrown.
        /// </summary>
        public string getRptSvrURL(string strConnection)
        {
            string strRptSvrURL = string.Empty;
            SqlConnection sqlStgSys = new SqlConnection();
            SqlCommand cmdStgSys = new SqlCommand();
            SqlDataReader rdrStgSys = null;
            string strCptn = "Database Settings";
            string strMsg = "An unexpected error occurred in method getRptSvrURL().\n\n";

            try
            {
                sqlStgSys.ConnectionString = strConnection;
                sqlStgSys.Open();

                cmdStgSys.CommandText = "SELECT RptSvrURL FROM tblERSsettings";
                cmdStgSys.Connection = sqlStgSys;

                rdrStgSys = cmdStgSys.ExecuteReader();
                rdrStgSys.Read();

                if (rdrStgSys.HasRows)
                {
                    // IsNull is checked first, because reading Value of a NULL SqlString throws.
                    if (!rdrStgSys.GetSqlString(0).IsNull) strRptSvrURL = rdrStgSys.GetSqlString(0).Value;
                }

                rdrStgSys.Close();
                sqlStgSys.Close();
            }
            catch (SqlException sqle)
            {
                if (sqle.Message.IndexOf("Login failed") > -1)
                {
                    strCptn = "Application Error";
                    strMsg = "Lost connection to the SQL Server.\n\nDouble-check your Windows credentials or SQL Server account and password.";
                    MessageBox.Show(strMsg, strCptn, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    strCptn = "SQL Error";
                    strMsg = "An unexpected SQL error occurred in the getRptSvrURL() method.\n\nTYPE:\n" + sqle.GetType().ToString() + "\n\nDESCRIPTION:\n" + sqle.Message;
                    MessageBox.Show(strMsg, strCptn, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                // Data is Null is the message of a SqlTypes null-value exception; it is reported
                // here as a missing report server address.
                if (ex.Message.IndexOf("Data is Null") > -1)
                {
                    strCptn = "Application Settings";
                    strMsg = "The Configuration Tool has detected that the URL to the Report Server has not been provided. This step will not be completed.\n\nPlease review the online FAQ for steps on how to manually deploy the SeldaTec reports.";
                    MessageBox.Show(strMsg, strCptn, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    strMsg = strMsg + "TYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                    MessageBox.Show(strMsg, strCptn, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            finally
            {
                // The reader is still null when the connection or the query failed, hence the
                // check before disposing it.
                if (rdrStgSys != null) rdrStgSys.Dispose();
                cmdStgSys.Dispose();
                sqlStgSys.Dispose();
            }

            return strRptSvrURL;
        }
        #endregion
    }
}
