using System;
using System.Net;
using System.Net.Sockets; //need this to get ProtocolFamily

namespace LanvoBex.Library
{
    class clsAppSettings
    {
        //Method used to return directory where the executing assembly is located.
        public static string appPath()
        {
            string strPath = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            int intPos = strPath.LastIndexOf('\\');
            // Cuts at the last backslash, so "C:\Apps\Tool.exe" gives "C:\Apps" with no trailing
            // separator.
            strPath = strPath.Substring(0, intPos);
            return strPath;
        }

        //Method used to extract IP address from DNS Host Entry.
        public static string getLocalIP()
        {
            string strHostName = Dns.GetHostName();
            string strTemp = "0.0.0.0";
            string strAns = "0.0.0.0";
            IPHostEntry ipEntry = Dns.GetHostEntry(strHostName);
            IPAddress[] addr = ipEntry.AddressList;
            // get first IPv4 address
            foreach (IPAddress ipAddress in addr)
            {
                strTemp = ipAddress.ToString();
                if (ipAddress.AddressFamily.ToString() == ProtocolFamily.InterNetwork.ToString())
                {
                    if (strAns == "0.0.0.0") strAns = strTemp;
                }
            }
            return strAns;
        }
    }
}
