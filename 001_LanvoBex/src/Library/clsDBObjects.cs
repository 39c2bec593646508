/*
 * Builds T-SQL text for creating the application's database, tables, stored procedures, a login
 * and a SQL Server Agent job; it returns the text and never runs it. Callers first fill the static
 * settings (account, password, domain, AD server, organisational unit, database name, mail
 * operator), then call getCommand once per object name. getCommand picks a switch case, escapes
 * each setting with sqlLiteral or sqlIdentPart according to where it lands in the SQL, and calls
 * getLDAPconnector for the procedure that queries Active Directory. Any name that matches no case
 * is taken as a database name.
 */
using System;

namespace LanvoBex.Library
{
    /// <summary>
    /// All members are static, so the settings are process-wide: a value set for one command stays
    /// in place for every later call until it is overwritten.
    /// </summary>
    public class clsDBObjects
    {
        /// <summary>
        /// Each field is public and also exposed through a property; reading or writing either one
        /// uses the same storage.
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
        /// Used as the login name in the SeldaTecUser command and as the job owner when DomainName
        /// is empty.
        /// </summary>
        public static string strSQLAcct = "";
        /// <summary>
        /// Goes into the CREATE LOGIN password as an N'...' literal, with its quotes doubled.
        /// </summary>
        public static string strSQLpwd = "";

        /// <summary>
        /// An empty value switches the job owner to SQLAcct. getLDAPconnector calls ToUpper on it,
        /// so a null value throws a NullReferenceException there.
        /// </summary>
        public static string DomainName
        {
            get { return strDomainName; }
            set { strDomainName = value; }
        }

        /// <summary>
        /// getLDAPconnector expects this to be a dotted host name that contains DomainName, for
        /// example "srv.ab.cd" with the domain "ab".
        /// </summary>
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

        public static string SQLpwd
        {
            get { return strSQLpwd; }
            set { strSQLpwd = value; }
        }

        /// <summary>
        /// Doubles every single quote so the value cannot end an enclosing '...' literal. For
        /// example O'Neil becomes O''Neil, and null becomes an empty string. It is only correct
        /// inside quoted literals, not inside identifiers.
        /// </summary>
        private static string sqlLiteral(string strValue)
        {
            // Escape a value placed inside a quoted T-SQL string literal
            return (strValue ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Doubles every closing bracket so the value stays inside [...]. For example a]b becomes
        /// a]]b. Null becomes an empty name.
        /// </summary>
        private static string sqlIdentPart(string strValue)
        {
            // Escape a value placed inside a bracketed T-SQL identifier
            return (strValue ?? "").Replace("]", "]]");
        }

        /// <summary>
        /// Maps an object name to the T-SQL that creates it. strLocation is read only in the
        /// default case, which builds a database; the other cases ignore it. Every path assigns
        /// strRtn, so the result is never empty.
        /// </summary>
        public static string getCommand(string strObjectName, string strLocation)
        {
            /*
	 ****************************************************************************
	 * strObjectName:	A table, SP, job or User Command object
	 * strLocation :	The location of the Subordinate databases
	 ****************************************************************************
	 */
            string strRtn = "";
            // The match is exact and case-sensitive: "tblclients" falls through to the default
            // case and produces a CREATE DATABASE for that name.
            switch (strObjectName)
            {
                // The login name appears in two forms: bracket-escaped where it is an identifier,
                // and quote-escaped inside @loginame. The login is added to the sysadmin role and
                // then enabled. Its default database is fixed as dbsRetro, whatever DBName holds.
                case "SeldaTecUser":
                    //
                    //**************************************************************
                    //	Create a login named by <strSQLAcct>
                    //**************************************************************
                    // 
                    strRtn = "CREATE LOGIN [" + sqlIdentPart(SQLAcct) + "] WITH PASSWORD = N'" + sqlLiteral(SQLpwd) + "', DEFAULT_DATABASE = dbsRetro, DEFAULT_LANGUAGE = us_english, CHECK_EXPIRATION = OFF, CHECK_POLICY = OFF EXEC sys.sp_addsrvrolemember @loginame = N'" + sqlLiteral(SQLAcct) + "', @rolename = N'sysadmin' ALTER LOGIN [" + sqlIdentPart(SQLAcct) + "] ENABLE";
                    break;

                case "tblBackupReports":
                    //
                    //***************************************************************
                    //	Create table, tblBackupReports 
                    //***************************************************************
                    // 
                    strRtn = "SET ANSI_NULLS ON SET QUOTED_IDENTIFIER ON CREATE TABLE dbo.tblBackupReports(BackupDate DATE NOT NULL, BackupTime NVARCHAR(20) NOT NULL, MachineName NVARCHAR(200) NOT NULL, SourceName NVARCHAR(200) NOT NULL, BackupSetName NVARCHAR(256) NOT NULL, ActionType NVARCHAR(256) NOT NULL, NonFatalErrors INT NOT NULL, FatalError INT NOT NULL, ErrorName NVARCHAR(256) NOT NULL, KBStored INT NOT NULL, KBTransferred INT NOT NULL, FilesCopied INT NOT NULL, Duration NVARCHAR(256) NOT NULL, ScriptName NVARCHAR(256) NOT NULL, ScriptStartDate NVARCHAR(256) NOT NULL, ScriptStartTime DATE NOT NULL, SubvolumeParent NVARCHAR(256) NOT NULL, ClientAddress NVARCHAR(256) NOT NULL, ConsoleHost NVARCHAR(256) NULL, CONSTRAINT IX_tblBackupReports UNIQUE NONCLUSTERED(BackupDate ASC, BackupTime ASC, MachineName ASC, SourceName ASC)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]) ON [PRIMARY] EXEC sys.sp_addextendedproperty @name = N'MS_Description', @value = N'Compound index', @level0type = N'SCHEMA', @level0name = N'dbo', @level1type = N'TABLE', @level1name = N'tblBackupReports', @level2type = N'CONSTRAINT', @level2name = N'IX_tblBackupReports' ALTER TABLE dbo.tblBackupReports ADD CONSTRAINT DF_tblBackupReports_ConsoleHost DEFAULT (N'0.0.0.0') FOR ConsoleHost";
                    break;

                // The key is the pair (BackupID, DetailID), so one backup can have many detail
                // rows. No foreign key to tblBackupSets is declared.
                case "tblBackupSetDetails":
                    //
                    //***************************************************************
                    //	Create table, tblBackupSetDetails 
                    //***************************************************************
                    // 
                    strRtn = "SET ANSI_NULLS ON SET QUOTED_IDENTIFIER ON CREATE TABLE dbo.tblBackupSetDetails( BackupID BIGINT NOT NULL, DetailID BIGINT NOT NULL, Detail NVARCHAR(512) NULL, CONSTRAINT PK_tblBackupSetDetails PRIMARY KEY CLUSTERED( BackupID ASC, DetailID ASC) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]) ON [PRIMARY]";
                    break;

                // BackupID is an identity column starting at 1 and rising by 1; inserts must not
                // supply it.
                case "tblBackupSets":
                    //
                    //***************************************************************
                    //	Create table, tblBackupSets 
                    //***************************************************************
                    strRtn = "SET ANSI_NULLS ON SET QUOTED_IDENTIFIER ON CREATE TABLE dbo.tblBackupSets( BackupID BIGINT IDENTITY(1, 1) NOT NULL, Client NVARCHAR(50) NOT NULL, BackupAt DATETIME NOT NULL, BackupSet NVARCHAR(50) NULL, CONSTRAINT PK_tblBackupSets PRIMARY KEY CLUSTERED( BackupID ASC) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]) ON [PRIMARY]";
                    break;

                // The key (UName, BackupSet) lets one backup set be assigned to several user
                // names. BackupSet is NOT NULL, which lets the NOT IN filters in the procedures
                // below work as plain exclusion. Archive defaults to 0.
                case "tblClientCreds":
                    //
                    //***************************************************************
                    //	Create table, tblClientCreds
                    //***************************************************************
                    // 
                    strRtn = "SET ANSI_NULLS ON SET QUOTED_IDENTIFIER ON CREATE TABLE dbo.tblClientCreds( UName NVARCHAR(20) NOT NULL, BackupSet NVARCHAR(50) NOT NULL, Archive BIT NOT NULL, Client NVARCHAR(50) NULL, CONSTRAINT PK_tblClientCreds PRIMARY KEY CLUSTERED( UName ASC, BackupSet ASC) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]) ON [PRIMARY] ALTER TABLE dbo.tblClientCreds ADD CONSTRAINT DF_tblClientCreds_Archive DEFAULT(0) FOR Archive";
                    break;

                // No key or constraint is declared, so duplicate rows are accepted.
                case "tblClients":
                    //
                    //***************************************************************
                    //	Create table, tblClients
                    //***************************************************************
                    // 
                    strRtn = "SET ANSI_NULLS ON SET QUOTED_IDENTIFIER ON CREATE TABLE dbo.tblClients( ClientID NVARCHAR(10) NOT NULL, Client NVARCHAR(50) NULL, BackupSet NVARCHAR(50) NULL) ON [PRIMARY]";
                    break;

                // The procedures read this table through scalar subqueries such as SET @x =
                // (SELECT ...). They therefore expect at most one row; a second row makes those
                // assignments raise an error.
                case "tblERSsettings":
                    //
                    //***************************************************************
                    //	Create table, tblERSsettings
                    //***************************************************************
                    // 
                    strRtn = "SET ANSI_NULLS ON SET QUOTED_IDENTIFIER ON CREATE TABLE tblERSsettings(SQLEdition NVARCHAR(512) NULL, DBMailProfile NVARCHAR(50) NULL, MailOpName NVARCHAR(50) NULL, MailRecips NVARCHAR(MAX) NULL, RptMgrURL NVARCHAR(2000) NULL, RptSvrURL NVARCHAR(2000) NULL, RptDayRange SMALLINT NULL) ON [PRIMARY]";
                    break;

                // One row per console address; NVARCHAR(15) is wide enough for a dotted IPv4
                // address such as 255.255.255.255. UserResource defaults to 'N/A'.
                case "tblMGRsettings":
                    //
                    //***************************************************************
                    //	Create table, tblMGRsettings
                    //***************************************************************
                    // 
                    strRtn = "SET ANSI_NULLS ON SET QUOTED_IDENTIFIER ON CREATE TABLE tblMGRsettings(ConsoleIP NVARCHAR(15) NOT NULL, UserResource NVARCHAR(5) NULL, LocalGroup NVARCHAR(50) NULL, DomainName NVARCHAR(50) NULL, ADserver NVARCHAR(50) NULL, ADgroup NVARCHAR(50) NULL, ADsPath NVARCHAR(256) NULL, SeldaTecpath NVARCHAR(512) NULL, BackupRptUTX NVARCHAR(512) NULL, OpsLogUTX NVARCHAR(512) NULL, CONSTRAINT PK_tblMGRsettings PRIMARY KEY CLUSTERED(ConsoleIP ASC) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS =  ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]) ON [PRIMARY] ALTER TABLE tblMGRsettings ADD CONSTRAINT DF_tblMGRsettings_UserResource DEFAULT (N'N/A') FOR UserResource";
                    break;

                // ANSI_PADDING is ON while the table is created, which fixes padding behaviour for
                // the VARBINARY column, and is turned OFF again afterwards. ProdKey is a fixed
                // 29-character NCHAR.
                case "tblProdReg":
                    //
                    //***************************************************************
                    //	Create table, tblProdReg
                    //***************************************************************
                    // 
                    strRtn = "SET ANSI_NULLS ON SET QUOTED_IDENTIFIER ON SET ANSI_PADDING ON CREATE TABLE dbo.tblProdReg( InstanceID VARBINARY(128) NULL, ProdKey NCHAR(29) NULL) ON [PRIMARY] SET ANSI_PADDING OFF";
                    break;

                // SMALLDATETIME keeps only minutes, so entries logged within the same minute get
                // the same RetroDateTime. Success defaults to 0.
                case "tblSeldaTecLog":
                    //
                    //***************************************************************
                    //	Create table, tblSeldaTecLog 
                    //***************************************************************
                    // 
                    strRtn = "SET ANSI_NULLS ON SET QUOTED_IDENTIFIER ON CREATE TABLE dbo.tblSeldaTecLog( RetroIP NVARCHAR(15) NOT NULL, RetroDateTime SMALLDATETIME NOT NULL, RetroProcess NVARCHAR(50) NOT NULL, RetroDescrip NVARCHAR(1000) NOT NULL, Success BIT NOT NULL) ON [PRIMARY] ALTER TABLE dbo.tblSeldaTecLog ADD  CONSTRAINT DF_tblSeldaTecLog_Success DEFAULT(0) FOR Success";
                    break;

                // Same columns in the same order as tblBackupReports, but with no unique
                // constraint, so duplicate rows are accepted here. BackupTime, MachineName and
                // SourceName are 256 wide here against 20, 200 and 200 there, and ConsoleHost is
                // NOT NULL here.
                case "tmpBackupReports":
                    //
                    //***************************************************************
                    //	Create table, tmpBackupReports 
                    //***************************************************************
                    // 
                    strRtn = "SET ANSI_NULLS ON SET QUOTED_IDENTIFIER ON CREATE TABLE dbo.tmpBackupReports( BackupDate DATE NOT NULL, BackupTime NVARCHAR(256) NOT NULL, MachineName NVARCHAR(256) NOT NULL, SourceName NVARCHAR(256) NOT NULL, BackupSetName NVARCHAR(256) NOT NULL, ActionType NVARCHAR(256) NOT NULL, NonFatalErrors INT NOT NULL, FatalError INT NOT NULL, ErrorName NVARCHAR(256) NOT NULL, KBStored INT NOT NULL, KBTransferred INT NOT NULL, FilesCopied INT NOT NULL, Duration NVARCHAR(256) NOT NULL, ScriptName NVARCHAR(256) NOT NULL, ScriptStartDate NVARCHAR(256) NOT NULL, ScriptStartTime DATE NOT NULL, SubvolumeParent NVARCHAR(256) NOT NULL, ClientAddress NVARCHAR(256) NOT NULL, ConsoleHost NVARCHAR(256) NOT NULL) ON [PRIMARY] ALTER TABLE dbo.tmpBackupReports ADD CONSTRAINT DF_tmpBackupReports_ConsoleHost DEFAULT(N'0.0.0.0') FOR ConsoleHost";
                    break;

                // Counts distinct non-empty backup set names in tblBackupReports that
                // tblClientCreds does not list, then reads the report URL, mail profile and
                // recipients from tblERSsettings. Mail is sent only when the count is above zero;
                // for 3 new names the body starts "There are *3* new ...". In the C# text, \" is a
                // literal double quote for the HTML links, and '' in Administrator''s is the T-SQL
                // escape for an apostrophe.
                case "uspCount_Num_New_BackupSets":
                    //
                    //***************************************************************
                    //	Create stored procedure, uspCount_Num_New_BackupSets
                    //***************************************************************
                    // 
                    strRtn = "CREATE PROCEDURE [dbo].[uspCount_Num_New_BackupSets] @NumRows INT = 0, @RptURL NVARCHAR(MAX) = '', @MailProf NVARCHAR(255) = '', @MailRecips NVARCHAR(4000) = '', @MailMsg NVARCHAR(MAX) = '' OUTPUT AS WITH RecordCount AS (SELECT DISTINCT BackupSetName FROM tblBackupReports WHERE BackupSetName NOT LIKE '' AND BackupSetName NOT IN(SELECT BackupSet FROM tblClientCreds)) SELECT @NumRows = COUNT(*) FROM RecordCount SET @RptURL = (SELECT RptSvrURL FROM tblERSsettings) SET @MailProf = (SELECT DBMailProfile FROM tblERSsettings) SET @MailRecips = (SELECT MailRecips FROM tblERSsettings) IF @NumRows > 0 BEGIN SET @MailMsg = N'There are *' + CONVERT(NVARCHAR(3), @NumRows) + N'* new Retrospect backupsets that are currently <I>not included</I> in the <b>Retrospect Backup Report</b>.<br><br>View <a href=\"' + @RptURL + '/Pages/ReportViewer.aspx?%2fRetrospect_Reports%2fDashboard&rs:Command=Render\">New Backupsets</a><br>View <a href=\"' + @RptURL + '/Pages/ReportViewer.aspx?%2fRetrospect_Reports%2fAdmin_Backup_Report&rs:Command=Render\">Administrator''s Backup Report</a>' EXEC msdb.dbo.sp_send_dbmail @profile_name = @MailProf, @recipients = @MailRecips, @subject = 'New Unassigned Backupsets', @body = @MailMsg, @body_format = 'HTML'; END";
                    break;

                // Returns one day, [BeginDate, BeginDate + 1 day), for the given console. Because
                // @IPAddress is matched with LIKE, '%' selects every console. The GROUP BY over
                // all output columns removes duplicate rows, as DISTINCT would.
                case "uspFetch_BackupSets_by_Date":
                    //
                    //***************************************************************
                    //	Create stored procedure, uspFetch_BackupSets_by_Date
                    //***************************************************************
                    // 
                    strRtn = "CREATE PROCEDURE [dbo].[uspFetch_BackupSets_by_Date] @BeginDate AS DATE, @IPAddress AS NVARCHAR(15) AS SELECT tblBackupReports.BackupDate, tblBackupReports.BackupSetName, tblClientCreds.UName, tblBackupReports.ConsoleHost FROM tblBackupReports INNER JOIN tblClientCreds ON tblClientCreds.BackupSet = tblBackupReports.BackupSetName WHERE (tblBackupReports.BackupDate >= @BeginDate AND tblBackupReports.BackupDate < DATEADD(D, 1, @BeginDate)) AND tblBackupReports.ConsoleHost LIKE @IPAddress GROUP BY tblBackupReports.BackupDate, tblBackupReports.BackupSetName, tblClientCreds.UName, tblBackupReports.ConsoleHost";
                    break;

                // @NDays is -(RptDayRange - 1). With RptDayRange 7 it is -6, so the start date is
                // six days before the user's latest BackupDate and the range covers seven days
                // including both ends. UName is matched with LIKE, and a NULL RptDayRange gives a
                // NULL date.
                case "uspGet_New_BegDate":
                    strRtn = "CREATE PROC [dbo].[uspGet_New_BegDate](@prmUserAcct AS NVARCHAR(20)) AS DECLARE @NDays AS INT SET @NDays = ((SELECT RptDayRange FROM tblERSsettings) - 1) * -1 SELECT DATEADD(DD, @NDays, MAX([BackupDate])) AS NewBegDate FROM tblBackupReports INNER JOIN tblClientCreds ON tblClientCreds.BackupSet = tblBackupReports.BackupSetName WHERE tblClientCreds.UName LIKE @prmUserAcct";
                    break;

                // New rows come from two sources: client and backup set pairs in tblBackupSets,
                // and script and backup set pairs in tblBackupReports. UNION removes rows repeated
                // across the two. A pair is taken only when neither its client nor its backup set
                // already appears in tblClientCreds. Each inserted row has an empty UName and
                // Archive 0.
                case "uspInsert_New_Client_and_Creds":
                    //
                    //***************************************************************
                    //	Create stored procedure, uspInsert_New_Client_and_Creds
                    //***************************************************************
                    // 
                    // grouped by backup set, so that two clients of one new set do not both get the key ('', BackupSet)
                    strRtn = "CREATE PROCEDURE [dbo].[uspInsert_New_Client_and_Creds] AS INSERT INTO tblClientCreds(UName, BackupSet, Archive, Client) SELECT '' AS UName, BackupSet, 0, MIN(Client) AS Client FROM (SELECT '' AS UName, BackupSet, 0 AS Archive, Client FROM tblBackupSets WHERE Client NOT IN(SELECT Client FROM tblClientCreds) AND BackupSet NOT IN(SELECT BackupSet FROM tblClientCreds) GROUP BY BackupSet, Client UNION SELECT '' AS UName, BackupSetName AS BackupSet, 0 AS Archive, ScriptName AS Client FROM tblBackupReports WHERE ScriptName NOT IN(SELECT Client FROM tblClientCreds) AND BackupSetName NOT IN(SELECT BackupSet FROM tblClientCreds) GROUP BY BackupSetName, ScriptName) AS tblNew GROUP BY BackupSet ORDER BY Client ASC, BackupSet ASC";
                    break;

                // The procedure returns a fixed '-- All --' row together with every non-null
                // SAMAccountName read through OPENROWSET, all sorted into one list.
                case "uspSAM_Account_Name":
                    //
                    //***************************************************************
                    //	Create stored procedure, uspSAM_Account_Name
                    //***************************************************************
                    // 
                    string strArg = getLDAPconnector();
                    // The LDAP path sits inside a quoted ADSI query, which itself sits inside a
                    // T-SQL literal, so it is escaped once for each level. A single quote in the
                    // path becomes '' after the first sqlLiteral call and '''' after the second.
                    strRtn = "CREATE PROCEDURE [dbo].[uspSAM_Account_Name] AS SELECT '-- All --' AS SAMAccountName UNION SELECT SAMAccountName FROM OPENROWSET('ADSDSOObject', 'adsdatasource;', 'SELECT SAMAccountName FROM ''" + sqlLiteral(sqlLiteral(strArg)) + "''') WHERE NOT SAMAccountName IS NULL ORDER BY SAMAccountName";
                    break;

                case "Check_for_New_Backupsets":
                    //
                    //***************************************************************
                    //	Create job, Check_for_New_Backupsets
                    //***************************************************************
                    // 
                    string strAttr = string.Empty;
                    string strMlOpr = string.Empty;
                    // With no domain the job is owned by the SQL login from SQLAcct. Otherwise the
                    // owner is DomainName\Administrator.
                    if (DomainName == "")
                        strAttr = "N'" + sqlLiteral(SQLAcct) + "', ";
                    else
                        strAttr = "N'" + sqlLiteral(DomainName) + @"\Administrator', ";

                    // The value "<not available>" means no operator, and it becomes an empty
                    // operator name N''.
                    if (MailOperator == "<not available>")
                        strMlOpr = "";
                    else
                        strMlOpr = sqlLiteral(MailOperator);

                    // All steps run in one transaction; after each call a nonzero @@ERROR or
                    // return code jumps to QuitWithRollback, so a partly created job is undone.
                    // Email is sent on failure only (@notify_level_email = 2). The single step
                    // runs uspCount_Num_New_BackupSets in DBName. The schedule runs daily
                    // (@freq_type 4) at 07:00:00 (70000), starting on today's date formatted as
                    // yyyyMMdd.
                    strRtn = "BEGIN TRANSACTION DECLARE @ReturnCode INT SELECT @ReturnCode = 0 IF NOT EXISTS (SELECT name FROM msdb.dbo.syscategories WHERE name=N'[Uncategorized (Local)]' AND category_class=1) BEGIN EXEC @ReturnCode = msdb.dbo.sp_add_category @class=N'JOB', @type=N'LOCAL', @name=N'[Uncategorized (Local)]' IF (@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback END DECLARE @jobId BINARY(16) EXEC @ReturnCode = msdb.dbo.sp_add_job @job_name = N'Check_for_New_Backupsets', @enabled = 1, @notify_level_eventlog = 0, @notify_level_email = 2, @notify_level_netsend = 0, @notify_level_page = 0, @delete_level = 0, @description = N'Check whether any new backupset names were extracted from the Retrospect logs.', @category_name = N'[Uncategorized (Local)]', @owner_login_name = " + strAttr + "@notify_email_operator_name = N'" + strMlOpr + "', @job_id = @jobId OUTPUT IF (@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback EXEC @ReturnCode = msdb.dbo.sp_add_jobstep @job_id = @jobId, @step_name = N'Check_For_New_Backupsets', @step_id = 1, @cmdexec_success_code = 0, @on_success_action = 1, @on_success_step_id = 0, @on_fail_action = 2, @on_fail_step_id = 0, @retry_attempts = 0, @retry_interval = 0, @os_run_priority = 0, @subsystem = N'TSQL', @command = N'EXEC uspCount_Num_New_BackupSets', @database_name = N'" + sqlLiteral(DBName) + "', @flags = 0 IF (@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback EXEC @ReturnCode = msdb.dbo.sp_update_job @job_id = @jobId, @start_step_id = 1 IF (@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback EXEC @ReturnCode = msdb.dbo.sp_add_jobschedule @job_id = @jobId, @name = N'Check_New_Backujpset_Sched', @enabled = 1, @freq_type = 4, @freq_interval = 1, @freq_subday_type = 1, @freq_subday_interval = 0, @freq_relative_interval = 0, @freq_recurrence_factor = 0, @active_start_date = " + System.DateTime.Now.ToString("yyyyMMdd") + ", @active_end_date = 99991231, @active_start_time = 70000, @active_end_time = 235959, @schedule_uid = N'50c0950e-1c43-4f72-a305-338c03055580' IF (@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback EXEC @ReturnCode = msdb.dbo.sp_add_jobserver @job_id = @jobId, @server_name = N'(local)' IF (@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback COMMIT TRANSACTION GOTO EndSave QuitWithRollback: IF (@@TRANCOUNT > 0) ROLLBACK TRANSACTION EndSave:";
                    break;

                default:
                    //
                    //***************************************************************
                    //	Create database, and return command string to caller
                    //***************************************************************
                    // 
                    string strDBIdent = sqlIdentPart(strObjectName);
                    // The same name is escaped twice: once as a bracketed identifier for CREATE
                    // and ALTER DATABASE, and once as a literal for the logical and physical file
                    // names.
                    string strDBLit = sqlLiteral(strObjectName);
                    // strLocation is joined to the file names with a backslash, so "D:\Data" with
                    // the name "dbsX" gives D:\Data\dbsX.mdf and D:\Data\dbsX.ldf.
                    string strLocLit = sqlLiteral(strLocation);
                    // Data and log files both start at 4096KB. The data file grows by 1024KB, and
                    // the log grows by 10% up to 2048GB. Full-text is enabled only when
                    // FULLTEXTSERVICEPROPERTY reports it installed. The remaining statements fix
                    // compatibility level 100, FULL recovery, CHECKSUM page verification and the
                    // ANSI options.
                    strRtn = "CREATE DATABASE [" + strDBIdent + "] ON PRIMARY(NAME = N'" + strDBLit + "', FILENAME = N'" + strLocLit + @"\" + strDBLit + ".mdf', SIZE = 4096KB, MAXSIZE = UNLIMITED, FILEGROWTH = 1024KB) LOG ON(NAME = N'" + strDBLit + "_log', FILENAME = N'" + strLocLit + @"\" + strDBLit + ".ldf', SIZE = 4096KB, MAXSIZE = 2048GB, FILEGROWTH = 10%) ALTER DATABASE [" + strDBIdent + "] SET COMPATIBILITY_LEVEL = 100 IF (1 = FULLTEXTSERVICEPROPERTY('IsFullTextInstalled')) BEGIN EXEC [" + strDBIdent + "].[dbo].[sp_fulltext_database] @action = 'enable' END ALTER DATABASE [" + strDBIdent + "] SET ANSI_NULL_DEFAULT OFF ALTER DATABASE [" + strDBIdent + "] SET ANSI_NULLS OFF ALTER DATABASE [" + strDBIdent + "] SET ANSI_PADDING OFF ALTER DATABASE [" + strDBIdent + "] SET ANSI_WARNINGS OFF ALTER DATABASE [" + strDBIdent + "] SET ARITHABORT OFF ALTER DATABASE [" + strDBIdent + "] SET AUTO_CLOSE OFF ALTER DATABASE [" + strDBIdent + "] SET AUTO_CREATE_STATISTICS ON ALTER DATABASE [" + strDBIdent + "] SET AUTO_SHRINK OFF ALTER DATABASE [" + strDBIdent + "] SET AUTO_UPDATE_STATISTICS ON ALTER DATABASE [" + strDBIdent + "] SET CURSOR_CLOSE_ON_COMMIT OFF ALTER DATABASE [" + strDBIdent + "] SET CURSOR_DEFAULT  GLOBAL ALTER DATABASE [" + strDBIdent + "] SET CONCAT_NULL_YIELDS_NULL OFF ALTER DATABASE [" + strDBIdent + "] SET NUMERIC_ROUNDABORT OFF ALTER DATABASE [" + strDBIdent + "] SET QUOTED_IDENTIFIER OFF ALTER DATABASE [" + strDBIdent + "] SET RECURSIVE_TRIGGERS OFF ALTER DATABASE [" + strDBIdent + "] SET DISABLE_BROKER ALTER DATABASE [" + strDBIdent + "] SET AUTO_UPDATE_STATISTICS_ASYNC OFF ALTER DATABASE [" + strDBIdent + "] SET DATE_CORRELATION_OPTIMIZATION OFF ALTER DATABASE [" + strDBIdent + "] SET TRUSTWORTHY OFF ALTER DATABASE [" + strDBIdent + "] SET ALLOW_SNAPSHOT_ISOLATION OFF ALTER DATABASE [" + strDBIdent + "] SET PARAMETERIZATION SIMPLE ALTER DATABASE [" + strDBIdent + "] SET READ_COMMITTED_SNAPSHOT OFF ALTER DATABASE [" + strDBIdent + "] SET HONOR_BROKER_PRIORITY OFF ALTER DATABASE [" + strDBIdent + "] SET READ_WRITE ALTER DATABASE [" + strDBIdent + "] SET RECOVERY FULL ALTER DATABASE [" + strDBIdent + "] SET MULTI_USER ALTER DATABASE [" + strDBIdent + "] SET PAGE_VERIFY CHECKSUM ALTER DATABASE [" + strDBIdent + "] SET DB_CHAINING OFF";
                    break;
            }
            return strRtn;
        } // getCommand


        public static string getLDAPconnector()
        {
            // A case-insensitive search that finds only the first occurrence. With ADServer
            // "ab1.ab.cd" and domain "ab" the match is at 0, so the else branch keeps the whole
            // host name as the server.
            int intLoc = ADServer.ToUpper().IndexOf(DomainName.ToUpper());
            string strServer = string.Empty;
            string strDomain = string.Empty;
            string strLDAPCon = string.Empty;

            // An empty domain name, or one at position 0, leaves no server part before it.
            if (intLoc > 0)
            {
                // Expects a separator just before the domain name. A domain name at the very end
                // leaves no labels after it.
                strServer = ADServer.Substring(0, intLoc - 1);
                // Skips the domain name and the separator after it. Math.Min keeps the start
                // inside the string, so "srv.ab" with domain "ab" gives an empty remainder instead
                // of an exception.
                strDomain = ADServer.Substring(Math.Min(intLoc + DomainName.Length + 1, ADServer.Length));
                strLDAPCon = "LDAP://" + strServer + "/CN=" + OrgUnit + ", DC=" + DomainName;

                while (strDomain.Length > 0)
                {
                    intLoc = strDomain.IndexOf(".");
                    if (intLoc > -1)
                    {
                        // More than one domain part remains
                        strLDAPCon = strLDAPCon + ", DC=" + strDomain.Substring(0, intLoc);
                        // Drops the label just added and its dot. A trailing dot such as "cd."
                        // leaves an empty remainder, which ends the loop without an empty DC.
                        strDomain = strDomain.Substring(intLoc + 1);
                    }
                    else
                    {
                        // One domain part remains
                        strLDAPCon = strLDAPCon + ", DC=" + strDomain;
                        // all done, so force the exit
                        strDomain = "";
                    }
                } // while
            } // if
            else
            {
                // Used when DomainName is missing from ADServer, empty, or found at position 0.
                // The whole ADServer becomes the server, followed by a single DC; when DomainName
                // is empty that DC is empty.
                strLDAPCon = "LDAP://" + ADServer + "/CN=" + OrgUnit + ", DC=" + DomainName;
            } // else

            return strLDAPCon;
        } // getLDAPconnector
    }
}
