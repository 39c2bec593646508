/*
 * Tests helpers of the configuration tool's library, reached through the ConfigTool extern alias
 * so that its LanvoBex.Library types are taken from that assembly. The tests cover an
 * encrypt-then-decrypt round trip of the configuration file and saving a password that holds
 * markup characters. They also cover the SQL text built for a stored procedure and for a login,
 * and the LDAP path built from a server and a domain.
 */
extern alias ConfigTool;

using System.IO;
using System.Xml;
using ConfigTool::LanvoBex.Library;
using Xunit;

namespace Backend.Tests
{
    public class LanvoBexLibraryTests
    {
        [Fact]
        public void accessXML_encrypts_the_ers_connection_and_decrypts_it_back()
        {
            string strPath = TestFiles.write("SeldaTecconfig.xml",
                "<Configuration><ERS><DataSource>SRV01</DataSource><Database>dbsRetro</Database>"
                + "<Authentication>SQL</Authentication><UserID>SeldaTecUser</UserID><Password>secret</Password></ERS></Configuration>");

            // After this call with true, the file text must hold neither the server name nor the
            // password; the decrypt call passes false and is checked only through the document it
            // returns.
            clsCryptos.accessXML("Encrypt", strPath, true);
            string strSaved = File.ReadAllText(strPath);
            Assert.DoesNotContain("SRV01", strSaved);
            Assert.DoesNotContain("secret", strSaved);

            XmlDocument xDoc = clsCryptos.accessXML("Decrypt", strPath, false);
            Assert.Equal("SRV01", xDoc.SelectSingleNode("/Configuration/ERS/DataSource").InnerText);
            Assert.Equal("dbsRetro", xDoc.SelectSingleNode("/Configuration/ERS/Database").InnerText);
            Assert.Equal("SQL", xDoc.SelectSingleNode("/Configuration/ERS/Authentication").InnerText);
            Assert.Equal("SeldaTecUser", xDoc.SelectSingleNode("/Configuration/ERS/UserID").InnerText);
            Assert.Equal("secret", xDoc.SelectSingleNode("/Configuration/ERS/Password").InnerText);
        }

        [Fact]
        public void setConn_saves_a_password_with_markup_characters_as_text()
        {
            string strPath = TestFiles.write("SeldaTecconfig.xml",
                "<Configuration><ERS><DataSource>SRV01</DataSource><Password></Password></ERS></Configuration>");

            // The value holds & and <, and the assert expects it back unchanged as element text,
            // with the sibling DataSource untouched.
            clsConnSettings.setConn(strPath, "Password", "p&w<1>");

            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(strPath);
            Assert.Equal("p&w<1>", xDoc.SelectSingleNode("/Configuration/ERS/Password").InnerText);
            Assert.Equal("SRV01", xDoc.SelectSingleNode("/Configuration/ERS/DataSource").InnerText);
        }

        [Fact]
        public void getCommand_builds_the_begin_date_procedure_and_the_login()
        {
            Assert.StartsWith("CREATE PROC [dbo].[uspGet_New_BegDate](@prmUserAcct AS NVARCHAR(20))",
                clsDBObjects.getCommand("uspGet_New_BegDate", ""));

            // Each value holds the character that must be doubled: ] inside the bracketed login
            // name and ' inside the N-quoted password.
            clsDBObjects.SQLAcct = "Selda]Tec";
            clsDBObjects.SQLpwd = "pa'ss";
            string strSql = clsDBObjects.getCommand("SeldaTecUser", "");

            Assert.StartsWith("CREATE LOGIN [Selda]]Tec] WITH PASSWORD = N'pa''ss'", strSql);
            Assert.EndsWith("ALTER LOGIN [Selda]]Tec] ENABLE", strSql);
        }

        [Fact]
        public void getLDAPconnector_takes_a_domain_that_ends_the_server_name_or_is_empty()
        {
            clsDBObjects.OrgUnit = "Users";
            clsDBObjects.ADServer = "srv01.sales";

            clsDBObjects.DomainName = "sales";
            Assert.Equal("LDAP://srv01/CN=Users, DC=sales", clsDBObjects.getLDAPconnector());

            clsDBObjects.DomainName = "";
            Assert.Equal("LDAP://srv01.sales/CN=Users, DC=", clsDBObjects.getLDAPconnector());
        }
    }
}
