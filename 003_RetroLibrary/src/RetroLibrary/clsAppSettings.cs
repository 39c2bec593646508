/*
 * Gathers machine identity and licensing data as static helpers: the executable's folder, the
 * first MAC address from WMI, the local host's first IPv4 address, and values read from SQL Server
 * through the shared connection string in clsConnSettings. The install ID and expiration come from
 * ERSshift.xml beside the executable, which clsCryptos.openShift decrypts into an XmlDocument.
 * activationDays turns that expiration into remaining days. Trial mode comes from the assembly's
 * configuration attribute. Each database method opens, closes and disposes its own connection, so
 * calls need no particular order.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;

using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Management;

namespace RetroLibrary
{
    public class clsAppSettings
    {
        #region APPLICATION CONSTANT VALUES CONFIGURATIONS

        public const int intACTIVATION_DAYS = 45;
        public const int intMAINTENANCE_DAYS = 90;

        #endregion

        #region FUNCTIONALITY INDEPENDENT ASSISTING METHODS CONFIGURATIONS


        /**********************************
        ****** APPLICATION HOMEPATH *******
        ***********************************/
        public static string appPath()
        {
            //Full path minus the Application executible file name.
            string strAppPath = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            // Cuts at the last backslash, so "C:\App\x.exe" gives "C:\App" with no trailing
            // separator, which is why callers append "\\ERSshift.xml".
            int intPointer = strAppPath.LastIndexOf('\\');
            strAppPath = strAppPath.Substring(0, intPointer);

            return strAppPath;
        }

        /**********************************
        ******* GET MAC ADDRESSING ********
        ***********************************/
        public static string getMACAddress(string strMachineName)
        {
            string strReturn = string.Empty;

            // Builds a scope such as \\PC1\root\cimv2, so the given machine name chooses which
            // computer's adapters are queried.
            ManagementScope mgmtScope = new ManagementScope("\\\\" + strMachineName + "\\root\\cimv2");
            StringBuilder strQuery = new StringBuilder();
            strQuery.Append("SELECT MACAddress FROM Win32_NetworkAdapter");
            ObjectQuery objQuery = new ObjectQuery(strQuery.ToString());
            ManagementObjectSearcher mgmtSearch = new ManagementObjectSearcher();
            mgmtSearch.Scope = mgmtScope;
            mgmtSearch.Query = objQuery;
            ManagementObjectCollection mgmtInfos = mgmtSearch.Get();

            // Adapters without a MAC return null and are skipped. Only the first non-null MAC is
            // kept and later ones are ignored, and an empty string comes back when no adapter has
            // one.
            foreach (ManagementObject mgmtInfo in mgmtInfos)
            {
                if ((mgmtInfo["MACAddress"] != null) && (strReturn == string.Empty))
                {
                    strReturn = mgmtInfo["MACAddress"].ToString();
                }
            }

            return strReturn;
        }

        /**********************************
        ******** GET LOCAL IP ADDR ********
        ***********************************/
        public static string getLocalIP()
        {
            string strMachineName = System.Net.Dns.GetHostName();

            string strReturn = "0.0.0.0";
            string strIPAddr = "0.0.0.0"; // Return value

            IPHostEntry ipHost = System.Net.Dns.GetHostEntry(strMachineName);
            IPAddress[] listAddress = ipHost.AddressList;
            foreach (IPAddress strAddress in listAddress)
            {
                strReturn = strAddress.ToString();
                // Compares enum names as text. AddressFamily.InterNetwork and
                // ProtocolFamily.InterNetwork both read "InterNetwork", so IPv4 addresses match
                // and IPv6 ("InterNetworkV6") does not.
                if (strAddress.AddressFamily.ToString() == ProtocolFamily.InterNetwork.ToString())
                {
                    // Keeps only the first IPv4 address in the DNS list, while strReturn is
                    // overwritten on every pass.
                    if (strIPAddr == "0.0.0.0") strIPAddr = strReturn;
                }
            }

            return strIPAddr;
        }

        /*****************************************************
        ******** GET SELDATEC LOCATION BY CONSOLE IP ********
        ******************************************************/
        public static string getSeldaTecpath(string strCurrIP)
        {
            // BUILD CONN
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            SqlDataReader dataReader = null;

            string strPathToERS = "";

            // Every database helper here reads the same shared connection string.
            conn.ConnectionString = clsConnSettings.strPubConn;
            conn.Open();

            // REQUEST
            cmd.CommandText =
                "SELECT SeldaTecpath FROM tblMGRsettings "
                + "WHERE ConsoleIP = @ConsoleIP";
            // A null IP is replaced by an empty string so the parameter always carries a value, in
            // which case only rows with an empty ConsoleIP can match.
            cmd.Parameters.Add("@ConsoleIP", SqlDbType.VarChar).Value = strCurrIP ?? string.Empty;
            cmd.Connection = conn;

            // READ DATA
            dataReader = cmd.ExecuteReader();
            // The result of Read is not checked, so with no matching row the next line throws; a
            // NULL SeldaTecpath also throws on .Value.
            dataReader.Read();

            // Takes the first column of the first row only; any further matching rows are ignored.
            strPathToERS = dataReader.GetSqlString(0).Value;

            //  CLOSE CONN
            dataReader.Close();
            // The reader is closed before the connection, then all three objects are disposed.
            conn.Close();

            dataReader.Dispose();
            cmd.Dispose();
            conn.Dispose();

            return strPathToERS;
        }

        /**************************************
        ******* CHECK IF PRODUCT IS REG ********
        ***************************************/
        public static bool isRegistered(string strSID)
        {
            bool blRet = false;

            /* BUILD CONN */
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            SqlDataReader dataReader = null;

            /* assignments */
            conn.ConnectionString = clsConnSettings.strPubConn;
            // The command text below runs as one batch: it opens the symmetric key, selects, and
            // closes the key, so the key stays open only for this select on this connection.
            conn.Open();

            // REQUEST
            cmd.CommandText =
                "OPEN SYMMETRIC KEY Sym_SeldaTec_Key DECRYPTION BY CERTIFICATE SeldaTec_Cert "
                + "SELECT CONVERT(VARCHAR(20), DECRYPTBYKEY(InstanceID)) AS MachSID, ProdKey "
                + "FROM tblProdReg "
                + "WHERE InstanceID = @InstanceID "
                + "CLOSE SYMMETRIC KEY Sym_SeldaTec_Key";
            // The parameter is compared with the stored InstanceID column as given. The decrypted
            // MachSID and ProdKey are selected, but only whether any row exists decides the
            // result.
            cmd.Parameters.Add("@InstanceID", SqlDbType.VarChar).Value = strSID ?? string.Empty;
            cmd.Connection = conn;

            // READ DATA


            dataReader = cmd.ExecuteReader();
            // Read's return value is ignored. HasRows on the next line is what decides
            // registration, being true when at least one row matched.
            dataReader.Read();

            // SID AND PROD KEY EXIST PAIRED
            if (dataReader.HasRows) blRet = true;
            // Cleanup mirrors getSeldaTecpath: reader, then connection, then dispose.
            dataReader.Close();

            conn.Close();

            dataReader.Dispose();
            cmd.Dispose();
            conn.Dispose();

            return blRet;
        }

        /***************************************
        ***** IS TRIAL VERSION OF RETROLIB *****
        ****************************************/
        public static bool isTrialVer()
        {
            System.Reflection.Assembly appAsm = System.Reflection.Assembly.GetExecutingAssembly();
            bool blRetBool = false;

            // Reads the value set by an assembly-level AssemblyConfiguration attribute. attrs[0]
            // requires that attribute to be declared on this assembly.
            object[] attrs = appAsm.GetCustomAttributes(
                typeof(System.Reflection.AssemblyConfigurationAttribute), false
                );

            string strConfig =
                ((System.Reflection.AssemblyConfigurationAttribute)attrs[0]).Configuration;
            // ToUpper makes the match case-insensitive, so "Trial" and "trial" both count as a
            // trial build.
            if (strConfig.ToUpper() == "TRIAL") blRetBool = true;

            return blRetBool;
        }

        /*******************************************************
        ******* GET INSTALL ID FROM ERSSHIFT.XML FILE ********
        ********************************************************/
        public static string getInstallID()
        {
            string strErrTitle = string.Empty;
            string strErrMessage = string.Empty;

            string strRetval = "";
            string strERSshiftPath = appPath() + "\\ERSshift.xml";
            XmlDocument xmlOpenShift = new XmlDocument();

            try
            {
                // openShift decrypts the file at strERSshiftPath and returns it as an XmlDocument.
                xmlOpenShift = clsCryptos.openShift("Decrypt", strERSshiftPath, false);
                // SelectSingleNode returns null when the node is absent, so InnerText then throws
                // the NullReferenceException handled below.
                strRetval = xmlOpenShift.SelectSingleNode("/Product/ERS/InstallID").InnerText;
            }

            catch (NullReferenceException)
            {
                strErrTitle = "Missing Components";
                strErrMessage = "There is a problem with your instance of "
                + "SeldaTec Manager. One or more of its components are "
                + "missing.\n\n"
                + "Recommendation:\n"
                + "Uninstall and reinstall SeldaTec Manager. If you are using "
                + "the Upgrade version of SeldaTec Manager, it will be necessary "
                + "to install the Retail version first, followed by the Upgrade "
                + "version.";
                System.Windows.Forms.MessageBox.Show(strErrMessage, strErrTitle,
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);

                // A missing node or component yields the literal text "Null". Any other exception
                // shows its type and message and leaves the result as an empty string.
                strRetval = "Null";
            }

            catch (Exception ex)
            {
                strErrTitle = "Unexpected Error";
                strErrMessage = "An unexpected error occurred in the openShift() method.\n\n"
                + "TYPE:\n" + ex.GetType().ToString() + "\n\n"
                + "DESCRIPTION:\n" + ex.Message;
                System.Windows.Forms.MessageBox.Show(strErrMessage, strErrTitle,
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
            }
            return strRetval;
        }

        /******************************************************
        ******* GET EXPIRATION FROM ERSSHIFT.XML FILE *********
        *******************************************************/
        public static double activationDays()
        {
            double dblRetval = 0;
            string strRetVal = "";
            string strErrMessage = "";

            string strERSshiftPath = appPath() + "\\ERSshift.xml";
            XmlDocument xmlOpenShift = new XmlDocument();

            try
            {
                // Uses the same decryption of ERSshift.xml as getInstallID.
                xmlOpenShift = clsCryptos.openShift("Decrypt", strERSshiftPath, false);
                strRetVal =
                    xmlOpenShift.SelectSingleNode("/Product/ERS/Expiration").InnerText;
                // Appending 23:59:59 counts the expiration day in full. For example, an Expiration
                // equal to today's date, read at 18:00, gives about 0.25 days, and the result
                // turns negative once that day has passed.
                dblRetval = Convert.ToDateTime(strRetVal + " 23:59:59").Subtract(DateTime.Now).TotalDays;
            }

            catch (FileNotFoundException)
            {
                // Returns -1 when ERSshift.xml is absent, the same value as a licence that expired
                // one day ago.
                dblRetval = -1;
            }

            catch (Exception ex)
            {
                // Any other failure, such as a missing node or an unparsable date, also yields -1
                // and shows no message.
                dblRetval = -1;
                strErrMessage = "An unexpected error occurred in method activationDays().\n\n"
                    + "TYPE:\n" + ex.GetType().ToString() + "\n\n"
                    + "DESCRIPTION:\n" + ex.Message;
            }
            return dblRetval;
        }
        #endregion
    }
}
