/*
 * Builds T-SQL scripts that set up the application's SQL Server database: the database itself, its
 * tables, its stored procedures, a sysadmin login and a daily SQL Server Agent job. The settings
 * these scripts need sit in public static fields, each wrapped by a static property, and callers
 * fill them in before asking for a script. getCommand maps an object name to a single script and
 * reads those settings. For the account-lookup procedure it also calls getLDAPconnector, which
 * turns the AD server, domain and org unit into an LDAP path. The class only returns text and runs
 * nothing itself.
 */
using System;

namespace RetroLibrary
{
    /// <summary>
    /// All state is static, so every caller in the process shares one set of settings. A value set
    /// once is seen by every later getCommand or getLDAPconnector call until something overwrites
    /// it.
    /// </summary>
    public class clsDBObjects
    {
        /// <summary>
        /// Every setting starts as an empty string rather than null. This matters in
        /// getLDAPconnector, which calls ToUpper on ADServer and DomainName and would throw on
        /// null. It also matters in the job case, which compares DomainName with "" to choose the
        /// job owner.
        /// </summary>
        public static string strDomainName = "";
        public static string strADServer = "";
        public static string strOrgUnit = "";
        public static string strSQLEdition = "";
        public static string strMailProfile = "";
        public static string strMailOperator = "";
        public static string strMailRecipient = "";
        public static string strRptMgrURL = "";
        public static string strDBName = "";
        /// <summary>
        /// SQLAcct and SqlPassword are spliced into the login script and the job-owner fallback.
        /// Each is escaped for its context by sqlName or sqlLiteral.
        /// </summary>
        public static string strSQLAcct = "";
        public static string strSqlPassword = "";

        #region public properties

        /// <summary>
        /// The properties read and write the public fields above directly. Writing a field or its
        /// property changes the same value, and no setter checks or trims its input, so null can be
        /// stored through either path.
        /// </summary>
        public static string DomainName
        {
            get { return strDomainName; }
            set { strDomainName = value; }
        }
        public static string ADServer
        {
            get { return strADServer; }
            set { strADServer = value; }
        }
        public static string OrgUnit
        {
            get { return strOrgUnit; }
            set { strOrgUnit = value; }
        }
        public static string SQLEdition
        {
            get { return strSQLEdition; }
            set { strSQLEdition = value; }
        }
        public static string MailProfile
        {
            get { return strMailProfile; }
            set { strMailProfile = value; }
        }
        public static string MailOperator
        {
            get { return strMailOperator; }
            set { strMailOperator = value; }
        }
        public static string MailRecipient
        {
            get { return strMailRecipient; }
            set { strMailRecipient = value; }
        }
        public static string RptMgrURL
        {
            get { return strRptMgrURL; }
            set { strRptMgrURL = value; }
        }
        public static string DBName
        {
            get { return strDBName; }
            set { strDBName = value; }
        }
        public static string SQLAcct
        {
            get { return strSQLAcct; }
            set { strSQLAcct = value; }
        }
        public static string SqlPassword
        {
            get { return strSqlPassword; }
            set { strSqlPassword = value; }
        }
        #endregion

        // static methods ...
        #region public static methods

        public static string getCommand(string strObjectName, string strLocation)
        {
            // Each branch of the switch assigns this variable, and the default branch catches
            // every name not listed, so the method never returns the empty initial value.
            // Statements in a script are joined by single spaces with no GO separators, so each
            // script must run as one batch. That is also why each CREATE PROCEDURE script contains
            // nothing but the procedure: SQL Server requires it to be first in its batch and takes
            // the rest of the batch as its body. strLocation is read only by the default
            // (database) branch.
            string strSqlCommand = "";

            // The strObjectName can be: a table name, a stored proc name, 
            // or other types of SQL objects ...
            switch(strObjectName)
            {
                // Creates a SQL login from SQLAcct and SqlPassword with expiration and password
                // policy checks off, adds it to the sysadmin server role, then enables it. The
                // login name is escaped with sqlName inside [ ], and with sqlLiteral where it
                // appears as N'...' text. The default database is fixed in the script and does not
                // follow DBName.
                case "SeldaTecUser":
                    strSqlCommand = "CREATE LOGIN [" + sqlName(SQLAcct) + "] WITH PASSWORD = N'" + sqlLiteral(SqlPassword) + "', DEFAULT_DATABASE = dbsRetro, DEFAULT_LANGUAGE = us_english, CHECK_EXPIRATION = OFF, CHECK_POLICY = OFF " +
                                    "EXEC sys.sp_addsrvrolemember @loginame = N'" + sqlLiteral(SQLAcct) + "', @rolename = N'sysadmin' "   +
                                    "ALTER LOGIN [" + sqlName(SQLAcct) + "] ENABLE";
                    break;

                // The unique constraint on (BackupDate, BackupTime, MachineName, SourceName) uses
                // IGNORE_DUP_KEY = OFF. A second row with the same four values therefore fails
                // with an error instead of being skipped. ConsoleHost is the only nullable column,
                // and it gets a default value when an insert leaves it out.
                case "tblBackupReports":
                    strSqlCommand = "SET ANSI_NULLS ON " +
                                    "SET QUOTED_IDENTIFIER ON " +
                                    "CREATE TABLE dbo.tblBackupReports" +
                                    "(" +
                                        "BackupDate DATE NOT NULL, " +
                                        "BackupTime NVARCHAR(20) NOT NULL, " +
                                        "MachineName NVARCHAR(200) NOT NULL, " +
                                        "SourceName NVARCHAR(200) NOT NULL, " +
                                        "BackupSetName NVARCHAR(256) NOT NULL, " +
                                        "ActionType NVARCHAR(256) NOT NULL, " +
                                        "NonFatalErrors INT NOT NULL, " +
                                        "FatalError INT NOT NULL, " +
                                        "ErrorName NVARCHAR(256) NOT NULL, " +
                                        "KBStored INT NOT NULL, " +
                                        "KBTransferred INT NOT NULL, " +
                                        "FilesCopied INT NOT NULL, " +
                                        "Duration NVARCHAR(256) NOT NULL, " +
                                        "ScriptName NVARCHAR(256) NOT NULL, " +
                                        "ScriptStartDate NVARCHAR(256) NOT NULL, " +
                                        "ScriptStartTime DATE NOT NULL, " +
                                        "SubvolumeParent NVARCHAR(256) NOT NULL, " +
                                        "ClientAddress NVARCHAR(256) NOT NULL, " +
                                        "ConsoleHost NVARCHAR(256) NULL, " +

                                        "CONSTRAINT IX_tblBackupReports UNIQUE NONCLUSTERED " +
                                        "( " +
                                            "BackupDate ASC, " +
                                            "BackupTime ASC, " +
                                            "MachineName ASC, " +
                                            "SourceName ASC " +
                                        ")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY] " +
                                    ") ON [PRIMARY] " +

                                    "EXEC sys.sp_addextendedproperty @name = N'MS_Description', @value = N'Compound index', @level0type = N'SCHEMA', @level0name = N'dbo', @level1type = N'TABLE', @level1name = N'tblBackupReports', @level2type = N'CONSTRAINT', @level2name = N'IX_tblBackupReports' " +

                                    "ALTER TABLE dbo.tblBackupReports ADD CONSTRAINT " +
                                    "DF_tblBackupReports_ConsoleHost DEFAULT (N'0.0.0.0') FOR ConsoleHost";
                    break;

                // Rows are keyed by the pair (BackupID, DetailID), so one backup can have many
                // detail rows. No foreign key to tblBackupSets is declared here.
                case "tblBackupSetDetails":
                    strSqlCommand = "SET ANSI_NULLS ON " +
                                    "SET QUOTED_IDENTIFIER ON " +
                                    "CREATE TABLE dbo.tblBackupSetDetails" +
                                    "(" +
                                        "BackupID BIGINT NOT NULL, " +
                                        "DetailID BIGINT NOT NULL, " +
                                        "Detail NVARCHAR(512) NULL, " +

                                        "CONSTRAINT PK_tblBackupSetDetails PRIMARY KEY CLUSTERED " +
                                        "( " +
                                            "BackupID ASC, " +
                                            "DetailID ASC " +
                                        ")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY] " +
                                    ") ON [PRIMARY]";
                    break;

                // BackupID is an identity that starts at 1 and rises by 1. Inserts must leave it
                // out, and the server assigns 1, 2, 3 and so on.
                case "tblBackupSets":
                    strSqlCommand = "SET ANSI_NULLS ON " +
                                    "SET QUOTED_IDENTIFIER ON " +
                                    "CREATE TABLE dbo.tblBackupSets" +
                                    "(" +
                                        "BackupID BIGINT IDENTITY(1, 1) NOT NULL, " +
                                        "Client NVARCHAR(50) NOT NULL, " +
                                        "BackupAt DATETIME NOT NULL, " +
                                        "BackupSet NVARCHAR(50) NULL, " +

                                        "CONSTRAINT PK_tblBackupSets PRIMARY KEY CLUSTERED " +
                                        "( " +
                                            "BackupID ASC " +
                                        ")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY] " +
                                    ") ON [PRIMARY]";
                    break;

                // The key is (UName, BackupSet), so a user may hold many backup sets and a set may
                // belong to many users, but each pair appears once. Archive defaults to 0 when an
                // insert omits it. The stored procedures below test this table to decide whether a
                // backup set is already known.
                case "tblClientCreds":
                    strSqlCommand = "SET ANSI_NULLS ON " +
                                    "SET QUOTED_IDENTIFIER ON " +
                                    "CREATE TABLE dbo.tblClientCreds" +
                                    "(" +
                                        "UName NVARCHAR(20) NOT NULL, " +
                                        "BackupSet NVARCHAR(50) NOT NULL, " +
                                        "Archive BIT NOT NULL, " +
                                        "Client NVARCHAR(50) NULL, " +

                                        "CONSTRAINT PK_tblClientCreds PRIMARY KEY CLUSTERED " +
                                        "( " +
                                            "UName ASC, " +
                                            "BackupSet ASC " +
                                        ")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY] " +
                                    ") ON [PRIMARY] " +

                                    "ALTER TABLE dbo.tblClientCreds ADD CONSTRAINT " +
                                        "DF_tblClientCreds_Archive DEFAULT (0) FOR Archive";
                    break;

                // Declares no key or constraint, so duplicate ClientID rows are accepted.
                case "tblClients":
                    strSqlCommand = "SET ANSI_NULLS ON " +
                                    "SET QUOTED_IDENTIFIER ON " +
                                    "CREATE TABLE dbo.tblClients" +
                                    "(" +
                                        "ClientID NVARCHAR(10) NOT NULL, " +
                                        "Client NVARCHAR(50) NULL, " +
                                        "BackupSet NVARCHAR(50) NULL" +
                                    ") ON [PRIMARY]";
                    break;

                // This table and tblMGRsettings are created without the dbo prefix, so they land
                // in the default schema of the login that runs the script.
                // uspCount_Num_New_BackupSets reads RptSvrURL, DBMailProfile and MailRecips from
                // here through scalar subqueries. Those subqueries expect at most one row.
                case "tblERSsettings":
                    strSqlCommand = "SET ANSI_NULLS ON " +
                                    "SET QUOTED_IDENTIFIER ON " +
                                    "CREATE TABLE tblERSsettings" +
                                    "(" +
                                        "SQLEdition NVARCHAR(512) NULL, " +
                                        "DBMailProfile NVARCHAR(50) NULL, " +
                                        "MailOpName NVARCHAR(50) NULL, " +
                                        "MailRecips NVARCHAR(MAX) NULL, " +
                                        "RptMgrURL NVARCHAR(2000) NULL, " +
                                        "RptSvrURL NVARCHAR(2000) NULL, " +
                                        "RptDayRange SMALLINT NULL" +
                                    ") ON [PRIMARY]";
                    break;


                // Keyed by ConsoleIP, so there is one settings row per console address.
                // NVARCHAR(15) fits a dotted IPv4 address of at most 15 characters. UserResource
                // falls back to a default text when an insert omits it.
                case "tblMGRsettings":
                    strSqlCommand = "SET ANSI_NULLS ON " +
                                    "SET QUOTED_IDENTIFIER ON " +
                                    "CREATE TABLE tblMGRsettings" +
                                        "(" +
                                            "ConsoleIP NVARCHAR(15) NOT NULL, " +
                                            "UserResource NVARCHAR(5) NULL, " +
                                            "LocalGroup NVARCHAR(50) NULL, " +
                                            "DomainName NVARCHAR(50) NULL, " +
                                            "ADserver NVARCHAR(50) NULL, " +
                                            "ADgroup NVARCHAR(50) NULL, " +
                                            "ADsPath NVARCHAR(256) NULL, " +
                                            "SeldaTecpath NVARCHAR(512) NULL, " +
                                            "BackupRptUTX NVARCHAR(512) NULL, " +
                                            "OpsLogUTX NVARCHAR(512) NULL, " +

                            "CONSTRAINT PK_tblMGRsettings PRIMARY KEY CLUSTERED " +
                            "( " +
                                "ConsoleIP ASC " +
                            ")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY] " +
                        ") ON [PRIMARY] " +

                        "ALTER TABLE tblMGRsettings ADD CONSTRAINT " +
                            "DF_tblMGRsettings_UserResource DEFAULT (N'N/A') FOR UserResource ";
                    break;

                // ANSI_PADDING is switched on only around the CREATE TABLE, so the VARBINARY and
                // NCHAR columns are created with padding on. The setting is turned off again for
                // the rest of the batch.
                case "tblProdReg":
                    strSqlCommand = "SET ANSI_NULLS ON " +
                                    "SET QUOTED_IDENTIFIER ON " +
                                    "SET ANSI_PADDING ON " +
                                    "CREATE TABLE dbo.tblProdReg" +
                                    "(" +
                                        "InstanceID VARBINARY(128) NULL, " +
                                        "ProdKey NCHAR(29) NULL" +
                                    ") ON [PRIMARY] " +
                                    "SET ANSI_PADDING OFF";
                    break;

                // A log table with no key, so repeated entries are all kept. Success defaults to 0
                // when an insert omits it.
                case "tblSeldaTecLog":
                    strSqlCommand = "SET ANSI_NULLS ON " +
                                    "SET QUOTED_IDENTIFIER ON " +
                                    "CREATE TABLE dbo.tblSeldaTecLog" +
                                    "(" +
                                        "RetroIP NVARCHAR(15) NOT NULL, " +
                                        "RetroDateTime SMALLDATETIME NOT NULL, " +
                                        "RetroProcess NVARCHAR(50) NOT NULL, " +
                                        "RetroDescrip NVARCHAR(1000) NOT NULL, " +
                                        "Success BIT NOT NULL" +
                                    ") ON [PRIMARY] " +

                                    "ALTER TABLE dbo.tblSeldaTecLog ADD  CONSTRAINT " +
                                    "DF_tblSeldaTecLog_Success  DEFAULT ((0)) FOR Success";
                    break;

                // Same columns as tblBackupReports, but BackupTime, MachineName and SourceName are
                // wider, ConsoleHost is NOT NULL, and there is no unique constraint. Rows that
                // would clash in tblBackupReports can therefore sit here side by side.
                case "tmpBackupReports":
                    strSqlCommand = "SET ANSI_NULLS ON " +
                                    "SET QUOTED_IDENTIFIER ON " +
                                    "CREATE TABLE dbo.tmpBackupReports" +
                                    "(" +
                                        "BackupDate DATE NOT NULL, " +
                                        "BackupTime NVARCHAR(256) NOT NULL, " +
                                        "MachineName NVARCHAR(256) NOT NULL, " +
                                        "SourceName NVARCHAR(256) NOT NULL, " +
                                        "BackupSetName NVARCHAR(256) NOT NULL, " +
                                        "ActionType NVARCHAR(256) NOT NULL, " +
                                        "NonFatalErrors INT NOT NULL, " +
                                        "FatalError INT NOT NULL, " +
                                        "ErrorName NVARCHAR(256) NOT NULL, " +
                                        "KBStored INT NOT NULL, " +
                                        "KBTransferred INT NOT NULL, " +
                                        "FilesCopied INT NOT NULL, " +
                                        "Duration NVARCHAR(256) NOT NULL, " +
                                        "ScriptName NVARCHAR(256) NOT NULL, " +
                                        "ScriptStartDate NVARCHAR(256) NOT NULL, " +
                                        "ScriptStartTime DATE NOT NULL, " +
                                        "SubvolumeParent NVARCHAR(256) NOT NULL, " +
                                        "ClientAddress NVARCHAR(256) NOT NULL, " +
                                        "ConsoleHost NVARCHAR(256) NOT NULL " +
                                    ") ON [PRIMARY] " +

                                    "ALTER TABLE dbo.tmpBackupReports ADD CONSTRAINT " +
                                    "DF_tmpBackupReports_ConsoleHost DEFAULT (N'0.0.0.0') FOR ConsoleHost";
                    break;

                // Counts distinct non-empty BackupSetName values in tblBackupReports that are not
                // yet a BackupSet in tblClientCreds. When the count is above zero, it builds an
                // HTML message with two report links under RptSvrURL and sends it through Database
                // Mail using the profile and recipients from tblERSsettings. All four input
                // parameters are overwritten inside the body, so values passed for them have no
                // effect. Example: sets A, A, B and '' in reports, with only B in tblClientCreds,
                // gives @NumRows = 1 and one mail.
                case "uspCount_Num_New_BackupSets":
                    strSqlCommand = "CREATE PROCEDURE [dbo].[uspCount_Num_New_BackupSets] " +
                                    "@NumRows   INT = 0,            " +
                                    "@RptURL    NVARCHAR(MAX) = '', " +
                                    "@MailProf  NVARCHAR(255) = '', " +
                                    "@MailRecips NVARCHAR(4000) = '', " +
                                    "@MailMsg   NVARCHAR(MAX) = '' OUTPUT " +

                                    "AS " +

                                    "WITH RecordCount AS " +
                                    "(" +
                                        "SELECT DISTINCT BackupSetName FROM tblBackupReports " +
                                        "WHERE BackupSetName NOT LIKE '' AND BackupSetName NOT IN(SELECT BackupSet FROM tblClientCreds) " +
                                    ") " +
                                    "SELECT @NumRows = COUNT(*) FROM RecordCount " +

                                    "SET @RptURL = (SELECT RptSvrURL FROM tblERSsettings) " +
                                    "SET @MailProf = (SELECT DBMailProfile FROM tblERSsettings) " +
                                    "SET @MailRecips = (SELECT MailRecips FROM tblERSsettings) " +

                                    "IF @NumRows > 0 " +
                                        "BEGIN " +
                                            "SET @MailMsg = N'There are *' + CONVERT(NVARCHAR(3), @NumRows) + N'* new Retrospect backupsets that are currently <I>not included</I> in the <b>Retrospect Backup Report</b>.<br><br>View <a href=\"' + @RptURL + '/Pages/ReportViewer.aspx?%2fRetrospect_Reports%2fDashboard&rs:Command=Render\">New Backupsets</a><br>View <a href=\"' + @RptURL + '/Pages/ReportViewer.aspx?%2fRetrospect_Reports%2fAdmin_Backup_Report&rs:Command=Render\">Administrator''s Backup Report</a>' " +

                                            "EXEC msdb.dbo.sp_send_dbmail " +
                                                "@profile_name  = @MailProf, " +
                                                "@recipients    = @MailRecips, " +
                                                "@subject       = 'New Unassigned Backupsets', " +
                                                "@body          = @MailMsg, " +
                                                "@body_format   = 'HTML'; " +
                                        "END";
                    break;

                // Returns the backup sets reported on a single day. The date test covers
                // @BeginDate up to, but not including, the next day. Because ConsoleHost is
                // matched with LIKE, a caller can pass '%' for every console or an exact address
                // for one. The inner join drops backup sets that have no row in tblClientCreds.
                // GROUP BY over all four selected columns collapses duplicate report rows into
                // one.
                case "uspFetch_BackupSets_by_Date":
                    strSqlCommand = "CREATE PROCEDURE [dbo].[uspFetch_BackupSets_by_Date] " +
                                        "@BeginDate AS DATE, " +
                                        "@IPAddress AS NVARCHAR(15) " + 

                                    "AS " +

                                    "SELECT " +
                                        "tblBackupReports.BackupDate, " +
                                        "tblBackupReports.BackupSetName, " +
                                        "tblClientCreds.UName, " +
                                        "tblBackupReports.ConsoleHost " +

                                    "FROM tblBackupReports INNER JOIN " +
                                    "     tblClientCreds ON tblClientCreds.BackupSet = tblBackupReports.BackupSetName " +

                                    "WHERE (tblBackupReports.BackupDate >= @BeginDate) AND (tblBackupReports.BackupDate < DATEADD(D, 1, @BeginDate)) AND (tblBackupReports.ConsoleHost LIKE @IPAddress) " +

                                    "GROUP BY " +
                                        "tblBackupReports.BackupDate, " +
                                        "tblBackupReports.BackupSetName, " +
                                        "tblClientCreds.UName, " +
                                        "tblBackupReports.ConsoleHost";
                    break;

                // Every new row gets an empty UName and Archive 0. Because the key is (UName,
                // BackupSet), the candidates are grouped so that each new backup set is inserted
                // once, with the first of its clients.
                case "uspInsert_New_Client_and_Creds":
                    // The two SELECTs gather candidates from tblBackupSets (Client) and
                    // tblBackupReports (ScriptName as the client). Each skips any row whose client
                    // or whose backup set already appears in tblClientCreds. UNION also removes
                    // exact duplicates between the two sources before the outer grouping.
                    strSqlCommand = "CREATE PROCEDURE [dbo].[uspInsert_New_Client_and_Creds] " +
                                    "AS " +

                                    "INSERT INTO tblClientCreds(UName, BackupSet, Archive, Client) " +
                                    "SELECT '' AS UName, BackupSet, 0, MIN(Client) AS Client FROM (" +

                                    "SELECT " +
                                        "'' AS UName, " +
                                        "BackupSet, " +
                                        "0 AS Archive, " +
                                        "Client " +

                                    "FROM tblBackupSets " +
                                    "WHERE Client NOT IN(SELECT Client FROM tblClientCreds) AND BackupSet NOT IN(SELECT BackupSet FROM tblClientCreds) " +
                                    "GROUP BY BackupSet, Client " +

                                    "UNION " +

                                    "SELECT " +
                                        "'' AS UName, " +
                                        "BackupSetName AS BackupSet, " +
                                        "0 AS Archive, " +
                                        "ScriptName AS Client " +

                                    "FROM tblBackupReports " +
                                    "WHERE ScriptName NOT IN(SELECT Client FROM tblClientCreds) AND BackupSetName NOT IN(SELECT BackupSet FROM tblClientCreds) " +
                                    "GROUP BY BackupSetName, ScriptName " +
                                    ") AS tblNew GROUP BY BackupSet " +
                                    "ORDER BY Client ASC, BackupSet ASC";
                    break;

                case "uspSAM_Account_Name":
                    // Built before the procedure text because the LDAP path is fixed into the
                    // procedure body when it is created. Later changes to ADServer, DomainName or
                    // OrgUnit do not reach an already created procedure.
                    string strLDAP = getLDAPconnector();

                    // The LDAP path sits inside a quoted query that is itself inside a quoted
                    // OPENROWSET argument, which is why it is wrapped in doubled quotes. The first
                    // SELECT adds one fixed '-- All --' row to the accounts returned from the
                    // directory. ORDER BY then sorts the combined list.
                    strSqlCommand = "CREATE PROCEDURE [dbo].[uspSAM_Account_Name] " +
                                    "AS " +
                                    "SELECT '-- All --' AS SAMAccountName UNION SELECT SAMAccountName FROM OPENROWSET('ADSDSOObject', 'adsdatasource;', 'SELECT SAMAccountName FROM ''" + strLDAP + "''') WHERE NOT SAMAccountName IS NULL ORDER BY SAMAccountName";
                    break;

                case "Check_for_New_Backupsets":
                    // The job-owner and operator fragments are built first because their quoting
                    // differs: the owner fragment carries its own N'...' and trailing comma, while
                    // the operator text is placed inside quotes that the script already supplies.
                    string strProxy = string.Empty;
                    string strOper = string.Empty;

                    // With no domain set, the job is owned by the SQL login from SQLAcct.
                    // Otherwise it is owned by the domain's Administrator account, written as
                    // domain\Administrator. The backslash is doubled only because this is a C#
                    // string literal.
                    if (DomainName == "") 
                        strProxy = "N'" + sqlLiteral(SQLAcct) + "', ";
                    else
                        strProxy = "N'" + sqlLiteral(DomainName) + "\\Administrator', ";

                    // The exact text "<not available>" means no operator and becomes an empty
                    // operator name. Any other value, including an empty one, is escaped and used
                    // as given.
                    if (MailOperator == "<not available>")
                        strOper = "";
                    else
                        strOper = sqlLiteral(MailOperator);

                    // Every Agent call stores its result in @ReturnCode and is followed by a check
                    // of @@ERROR and @ReturnCode. The first failure jumps to QuitWithRollback,
                    // which undoes the category, job, step and schedule together, so no half-built
                    // job is left behind. On success, GOTO EndSave skips the rollback. The
                    // schedule values follow the msdb conventions: freq_type 4 with interval 1
                    // runs daily, subday type 1 runs once at the start time, and 70000 is 07:00:00
                    // in HHMMSS. The start date is today's local date, formatted yyyyMMdd when the
                    // script is built.
                    strSqlCommand = "BEGIN TRANSACTION " +
                        "DECLARE @ReturnCode INT " +
                        "SELECT @ReturnCode = 0 " +

                        "IF NOT EXISTS (SELECT name FROM msdb.dbo.syscategories WHERE name=N'[Uncategorized (Local)]' AND category_class=1) " +
                            "BEGIN " +
                                "EXEC @ReturnCode = msdb.dbo.sp_add_category @class=N'JOB', @type=N'LOCAL', @name=N'[Uncategorized (Local)]' " +
                                "IF (@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback " +
                            "END " +

                        "DECLARE @jobId BINARY(16) " +
                        "EXEC @ReturnCode =  msdb.dbo.sp_add_job @job_name=N'Check_for_New_Backupsets', " +
                                "@enabled=1, " +
                                "@notify_level_eventlog=0, " +
                                "@notify_level_email = 2, " + // on fail
                                "@notify_level_netsend=0, " +
                                "@notify_level_page=0, " +
                                "@delete_level=0, " +
                                "@description=N'Check whether any new backupset names were extracted from the Retrospect logs.', " +
                                "@category_name=N'[Uncategorized (Local)]', " +
                                "@owner_login_name = " + strProxy +
                                "@notify_email_operator_name = N'" + strOper + "', " +
                                "@job_id = @jobId OUTPUT " +

                        "IF(@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback " +

                        "EXEC @ReturnCode = msdb.dbo.sp_add_jobstep @job_id=@jobId, @step_name=N'Check_For_New_Backupsets', " +
                            "@step_id=1, " +
                            "@cmdexec_success_code=0, " +
                            "@on_success_action=1, " +
                            "@on_success_step_id=0, " +
                            "@on_fail_action=2, " +
                            "@on_fail_step_id=0, " +
                            "@retry_attempts=0, " +
                            "@retry_interval=0, " +
                            "@os_run_priority=0, @subsystem=N'TSQL', " +
                            "@command=N'EXEC uspCount_Num_New_BackupSets', " +
                            "@database_name = N'" + sqlLiteral(DBName) + "', " +
                            "@flags = 0 " +

                        "IF(@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback " +

                        "EXEC @ReturnCode = msdb.dbo.sp_update_job @job_id = @jobId, @start_step_id = 1 " +

                        "IF(@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback " +

                        "EXEC @ReturnCode = msdb.dbo.sp_add_jobschedule @job_id = @jobId, @name = N'Check_New_Backujpset_Sched', " +
                                "@enabled=1, " +
                                "@freq_type=4, " +
                                "@freq_interval=1, " +
                                "@freq_subday_type=1, " +
                                "@freq_subday_interval=0, " +
                                "@freq_relative_interval=0, " +
                                "@freq_recurrence_factor=0, " +
                                "@active_start_date=" + System.DateTime.Now.ToString("yyyyMMdd") + ", " +
                                "@active_end_date=99991231, " +
                                "@active_start_time=70000, " +
                                "@active_end_time=235959, " +
                                // this is the unique identifier of the job schedule.
                                "@schedule_uid=N'50c0950e-1c43-4f72-a305-338c03055580' " +

                        "IF(@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback " +

                        "EXEC @ReturnCode = msdb.dbo.sp_add_jobserver @job_id = @jobId, @server_name = N'(local)' " +

                        "IF(@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback " +

                        "COMMIT TRANSACTION " +
                        "GOTO EndSave " +

                        "QuitWithRollback: " +

                        "IF (@@TRANCOUNT > 0) ROLLBACK TRANSACTION " +

                        "EndSave:";
                        
                    break;

                // Any name that no case above matches is treated as a database name. Data and log
                // files are placed in strLocation as name.mdf and name.ldf. For example, the name
                // dbsX with location L gives L\dbsX.mdf and L\dbsX_log as the log file's logical
                // name. The data file starts at 4096 KB and grows by 1024 KB with no cap. The log
                // grows by 10% up to 2048 GB.
                default: // create the database
                    // create database clause
                    strSqlCommand = "CREATE DATABASE [" + strObjectName + "] " +
                                        "ON PRIMARY " +
                                        "(NAME = N'" + strObjectName + "', FILENAME = N'" + strLocation + "\\" + strObjectName + ".mdf', SIZE = 4096KB, MAXSIZE = UNLIMITED, FILEGROWTH = 1024KB) " +
                                        "LOG ON " +
                                        "(NAME = N'" + strObjectName + "_log', FILENAME = N'" + strLocation + "\\" + strObjectName + ".ldf', SIZE = 4096KB, MAXSIZE = 2048GB, FILEGROWTH = 10%)";

                    // rest of command to create the database ...
                    strSqlCommand += " ALTER DATABASE [" + strObjectName + "] SET COMPATIBILITY_LEVEL = 100 " +

                                    "IF (1 = FULLTEXTSERVICEPROPERTY('IsFullTextInstalled')) " +
                                    "BEGIN EXEC [" + strObjectName + "].[dbo].[sp_fulltext_database] @action = 'enable' END " +

                                    "ALTER DATABASE [" + strObjectName + "] SET ANSI_NULL_DEFAULT OFF " +
                                    "ALTER DATABASE [" + strObjectName + "] SET ANSI_NULLS OFF " +
                                    "ALTER DATABASE [" + strObjectName + "] SET ANSI_PADDING OFF " +
                                    "ALTER DATABASE [" + strObjectName + "] SET ANSI_WARNINGS OFF " +
                                    "ALTER DATABASE [" + strObjectName + "] SET ARITHABORT OFF " +
                                    "ALTER DATABASE [" + strObjectName + "] SET AUTO_CLOSE OFF " +
                                    "ALTER DATABASE [" + strObjectName + "] SET AUTO_CREATE_STATISTICS ON " +
                                    "ALTER DATABASE [" + strObjectName + "] SET AUTO_SHRINK OFF " +
                                    "ALTER DATABASE [" + strObjectName + "] SET AUTO_UPDATE_STATISTICS ON " +
                                    "ALTER DATABASE [" + strObjectName + "] SET CURSOR_CLOSE_ON_COMMIT OFF " +
                                    "ALTER DATABASE [" + strObjectName + "] SET CURSOR_DEFAULT  GLOBAL " +
                                    "ALTER DATABASE [" + strObjectName + "] SET CONCAT_NULL_YIELDS_NULL OFF " +
                                    "ALTER DATABASE [" + strObjectName + "] SET NUMERIC_ROUNDABORT OFF " +
                                    "ALTER DATABASE [" + strObjectName + "] SET QUOTED_IDENTIFIER OFF " +
                                    "ALTER DATABASE [" + strObjectName + "] SET RECURSIVE_TRIGGERS OFF " +
                                    "ALTER DATABASE [" + strObjectName + "] SET DISABLE_BROKER " +
                                    "ALTER DATABASE [" + strObjectName + "] SET AUTO_UPDATE_STATISTICS_ASYNC OFF " +
                                    "ALTER DATABASE [" + strObjectName + "] SET DATE_CORRELATION_OPTIMIZATION OFF " +
                                    "ALTER DATABASE [" + strObjectName + "] SET TRUSTWORTHY OFF " +
                                    "ALTER DATABASE [" + strObjectName + "] SET ALLOW_SNAPSHOT_ISOLATION OFF " +
                                    "ALTER DATABASE [" + strObjectName + "] SET PARAMETERIZATION SIMPLE " +
                                    "ALTER DATABASE [" + strObjectName + "] SET READ_COMMITTED_SNAPSHOT OFF " +
                                    "ALTER DATABASE [" + strObjectName + "] SET HONOR_BROKER_PRIORITY OFF " +
                                    "ALTER DATABASE [" + strObjectName + "] SET READ_WRITE " +
                                    "ALTER DATABASE [" + strObjectName + "] SET RECOVERY FULL " +
                                    "ALTER DATABASE [" + strObjectName + "] SET MULTI_USER " +
                                    "ALTER DATABASE [" + strObjectName + "] SET PAGE_VERIFY CHECKSUM " +
                                    "ALTER DATABASE [" + strObjectName + "] SET DB_CHAINING OFF";
                    break;
            }

            // Returns the single script chosen above. Unknown names have already been handled as
            // database creation, so the result is never empty.
            return strSqlCommand;
        }

        /// <summary>
        /// Builds the LDAP path used by uspSAM_Account_Name from ADServer, DomainName and OrgUnit.
        /// It reads only the shared static settings and takes no parameters. A null ADServer or
        /// DomainName makes the ToUpper calls throw.
        /// </summary>
        public static string getLDAPconnector()
        {
            // The search ignores case because both sides are upper-cased. The substrings below are
            // then cut from the original ADServer, so the case of the result follows the setting
            // as it was entered.
            int nIndex = ADServer.ToUpper().IndexOf(DomainName.ToUpper());
            string strADorg = string.Empty;
            string strADdc = string.Empty;

            string strReturn = string.Empty;

            // findout if the domain name already included in AD server name, 
            //      if so then get it out and , split them with the dot
            // An empty domain, or one at the start of the name, has no server part before it.
            if (nIndex > 0 )
            {
                // Takes the server part before the domain. nIndex - 1 drops the separator that is
                // assumed to sit just before the domain. Example: ADServer "ads.dom.x" with
                // DomainName "dom" gives nIndex 4, so this part is "ads".
                strADorg = ADServer.Substring(0, nIndex - 1);
                // Takes what follows the domain and its separator. Math.Min keeps the start index
                // within the string when the domain ends the server name, so the result is then
                // empty. In the example, 4 + 3 + 1 = 8, which is below the length of 9, so the
                // remainder is "x".
                strADdc = ADServer.Substring(Math.Min(nIndex + DomainName.Length + 1, ADServer.Length));

                strReturn = "LDAP://" + strADorg + "/CN=" + OrgUnit + ", DC=" + DomainName;

                while (strADdc.Length > 0)
                {
                    nIndex = strADdc.IndexOf(".");

                    if (nIndex > -1)
                    {
                        strReturn += ", DC=" + strADdc.Substring(0, nIndex);
                        strADdc = strADdc.Substring(nIndex + 1);
                    }
                    else
                    {
                        strReturn += ", DC=" + strADdc;
                        strADdc = "";
                    }
                }
            }
            else
                strReturn = "LDAP://" + ADServer + "/CN=" + OrgUnit + ", DC=" + DomainName;

            return strReturn;
        }
        #endregion

        // escapes a value for use inside a N'...' string literal
        private static string sqlLiteral(string strValue)
        {
            // Doubles each single quote so the value cannot end the N'...' literal early. For
            // example, a'b becomes a''b. A null value becomes an empty string instead of throwing.
            return strValue == null ? "" : strValue.Replace("'", "''");
        }

        // escapes a value for use inside a [...] identifier
        private static string sqlName(string strValue)
        {
            // Doubles each closing bracket so the value stays inside a [...] identifier. For
            // example, a]b becomes a]]b. A null value becomes an empty string.
            return strValue == null ? "" : strValue.Replace("]", "]]");
        }
    }
}
