/*
 * Tests for the library's configuration-file encryption, connection-setting edits, SQL command
 * builders, LDAP path building and registry reads. Each file-based test gets its own temporary
 * copy from TestFiles.write, so no test sees another's changes. Several tests assign static fields
 * on clsDBObjects first, because getCommand and getLDAPconnector read those fields rather than
 * taking them as arguments.
 */
using System.IO;
using System.Xml;
using Microsoft.Win32;
using RetroLibrary;
using Xunit;

namespace Backend.Tests
{
    public class RetroLibraryTests
    {
        /// <summary>
        /// The password holds an apostrophe so that the round trip also shows that quote characters
        /// come back unchanged.
        /// </summary>
        const string strManagerXml =
            "<Configuration><Manager><DataSource>SRV01\\SQL</DataSource><Database>dbsRetro</Database>"
            + "<Authentication>SQL</Authentication><UserID>SeldaTecUser</UserID><Password>p'w</Password></Manager></Configuration>";

        /// <summary>
        /// SelectSingleNode yields null when the path matches nothing, so a wrong path fails the
        /// test with an exception rather than with a value comparison.
        /// </summary>
        static string node(XmlDocument xDoc, string strPath)
        {
            return xDoc.SelectSingleNode(strPath).InnerText;
        }

        [Fact]
        public void accessXML_encrypts_every_connection_element_and_decrypts_them_back()
        {
            string strPath = TestFiles.write("RetroMGRconfig.xml", strManagerXml);

            // With the third argument true, the encrypted document is written back to the file,
            // which is why the saved text no longer contains the plain values.
            clsCryptos.accessXML("Encrypt", strPath, true);
            string strSaved = File.ReadAllText(strPath);
            Assert.DoesNotContain("SRV01", strSaved);
            Assert.DoesNotContain("SeldaTecUser", strSaved);

            // With false, the decrypted document is only returned; the last assert shows that the
            // file on disk stays encrypted.
            XmlDocument xDoc = clsCryptos.accessXML("Decrypt", strPath, false);
            Assert.Equal("SRV01\\SQL", node(xDoc, "/Configuration/Manager/DataSource"));
            Assert.Equal("dbsRetro", node(xDoc, "/Configuration/Manager/Database"));
            Assert.Equal("SQL", node(xDoc, "/Configuration/Manager/Authentication"));
            Assert.Equal("SeldaTecUser", node(xDoc, "/Configuration/Manager/UserID"));
            Assert.Equal("p'w", node(xDoc, "/Configuration/Manager/Password"));
            // Decrypting without saving leaves the file encrypted.
            Assert.Contains("EncryptedData", File.ReadAllText(strPath));
        }

        [Fact]
        public void setConn_changes_only_the_named_element()
        {
            string strPath = TestFiles.write("RetroMGRconfig.xml", strManagerXml);

            // Only DataSource should change; the other asserts check that the neighbouring
            // elements keep their values.
            clsConnSettings.setConn(strPath, "DataSource", "SRV02");

            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(strPath);
            Assert.Equal("SRV02", node(xDoc, "/Configuration/Manager/DataSource"));
            Assert.Equal("dbsRetro", node(xDoc, "/Configuration/Manager/Database"));
            Assert.Equal("SeldaTecUser", node(xDoc, "/Configuration/Manager/UserID"));
        }

        [Fact]
        public void openShift_round_trips_expiration_and_install_id()
        {
            string strPath = TestFiles.write("ERSshift.xml",
                "<Product><ERS><Expiration>2027-01-31</Expiration><InstallID>A1B2-C3</InstallID></ERS></Product>");

            // Same pattern as accessXML, but on the Product/ERS elements; true saves the encrypted
            // file and false returns the plain document.
            clsCryptos.openShift("Encrypt", strPath, true);
            Assert.DoesNotContain("2027-01-31", File.ReadAllText(strPath));

            XmlDocument xDoc = clsCryptos.openShift("Decrypt", strPath, false);
            Assert.Equal("2027-01-31", node(xDoc, "/Product/ERS/Expiration"));
            Assert.Equal("A1B2-C3", node(xDoc, "/Product/ERS/InstallID"));
        }

        [Fact]
        public void getCommand_builds_the_login_from_the_sql_account_and_password()
        {
            // The ] and ' are there to show escaping: inside brackets ] is doubled, so the name
            // becomes [Selda]]Tec], and inside N'…' each ' is doubled, so the password becomes
            // N'pa''ss'.
            clsDBObjects.SQLAcct = "Selda]Tec";
            clsDBObjects.SqlPassword = "pa'ss";

            // The second argument is a folder; it is empty here because the login command takes
            // nothing from it.
            string strSql = clsDBObjects.getCommand("SeldaTecUser", "");

            Assert.StartsWith("CREATE LOGIN [Selda]]Tec] WITH PASSWORD = N'pa''ss'", strSql);
            Assert.Contains("@loginame = N'Selda]Tec', @rolename = N'sysadmin'", strSql);
            Assert.EndsWith("ALTER LOGIN [Selda]]Tec] ENABLE", strSql);
        }

        [Fact]
        public void getCommand_builds_a_table_or_else_the_database_in_the_given_folder()
        {
            string strSql = clsDBObjects.getCommand("tblClientCreds", "");

            // The key is composite, so the same UName may appear once per BackupSet.
            Assert.Contains("CREATE TABLE dbo.tblClientCreds(UName NVARCHAR(20) NOT NULL, BackupSet NVARCHAR(50) NOT NULL", strSql);
            Assert.Contains("PRIMARY KEY CLUSTERED ( UName ASC, BackupSet ASC )", strSql);
            // The folder and the database name are joined into the file path, so D:\Data gives
            // D:\Data\dbsRetro.mdf.
            Assert.Contains("FILENAME = N'D:\\Data\\dbsRetro.mdf'", clsDBObjects.getCommand("dbsRetro", "D:\\Data"));
        }

        [Fact]
        public void getLDAPconnector_splits_a_qualified_server_name_into_domain_components()
        {
            clsDBObjects.DomainName = "sales";
            clsDBObjects.OrgUnit = "Users";

            // The first label becomes the host and each later label becomes a DC part, with the
            // label that matches DomainName written in its case.
            clsDBObjects.ADServer = "srv01.SALES.corp.local";
            Assert.Equal("LDAP://srv01/CN=Users, DC=sales, DC=corp, DC=local", clsDBObjects.getLDAPconnector());

            clsDBObjects.ADServer = "dc01";
            // A name without dots gives a single DC part, taken from DomainName.
            Assert.Equal("LDAP://dc01/CN=Users, DC=sales", clsDBObjects.getLDAPconnector());

            clsDBObjects.ADServer = "srv01.sales";
            Assert.Equal("LDAP://srv01/CN=Users, DC=sales", clsDBObjects.getLDAPconnector());

            clsDBObjects.DomainName = "";
            // With an empty DomainName, the whole server name is kept as the host and the DC part
            // stays empty.
            Assert.Equal("LDAP://srv01.sales/CN=Users, DC=", clsDBObjects.getLDAPconnector());
        }

        [Fact]
        public void getRegKeyVal_reads_a_value_and_gives_null_when_it_is_missing()
        {
            const string strKey = @"Software\BackendTests";
            // The key is disposed before the reads, and the finally block deletes it even when an
            // assert fails.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(strKey))
                key.SetValue("MachineGuid", "0f1e2d3c");
            try
            {
                Assert.Equal("0f1e2d3c", clsReadReg64FromApp32.RegistryWOW6432.getRegKeyVal(
                    clsReadReg64FromApp32.RegHive.HKEY_CURRENT_USER, strKey, "MachineGuid"));
                // Both a missing value and a missing subkey give null rather than an exception.
                Assert.Null(clsReadReg64FromApp32.RegistryWOW6432.getRegKeyVal(
                    clsReadReg64FromApp32.RegHive.HKEY_CURRENT_USER, strKey, "ProductId"));
                Assert.Null(clsReadReg64FromApp32.RegistryWOW6432.getRegKeyVal(
                    clsReadReg64FromApp32.RegHive.HKEY_CURRENT_USER, strKey + @"\Missing", "ProductId"));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(strKey);
            }
        }
    }
}
