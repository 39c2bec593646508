/*
 * Helpers for a WPF desktop program: a scope that shows the wait cursor, a one-shot delayed call
 * on the dispatcher, a check that grants Everyone modify rights on the connection file beside the
 * executable, and a recursive file search. The search keeps its result in the static pstrPathFile.
 * That field is not reset between searches, so prepForSearch should be called before each new
 * searchForFile.
 */
using System;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace LanvoBex.Library
    {
    class clsIO
        {
        /// <summary>
        /// Meant for a using block: the constructor saves the current override cursor and shows the
        /// wait cursor, and Dispose puts the saved one back, so nested scopes unwind in reverse
        /// order.
        /// </summary>
        public class waitCursor : IDisposable
            {
            private Cursor csrPrev;

            public waitCursor()
                {
                csrPrev = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;
                }

            public void Dispose()
                {
                Mouse.OverrideCursor = csrPrev;
                }
            }

        /// <summary>
        /// Runs aMethod once, intDelay whole seconds later, on the dispatcher of the calling
        /// thread; for example, 2 gives a call about two seconds on.
        /// </summary>
        public static void delayAction(System.Action aMethod, int intDelay)
            {
            DispatcherTimer dTimer = new DispatcherTimer();
            // Declared before it is assigned so the lambda can unsubscribe itself.
            EventHandler eHandler = null;
            eHandler = (sender, e) =>
             {
                 // Detaching and stopping before the call keeps the timer one-shot even if aMethod
                 // throws.
                 dTimer.Tick -= eHandler;
                 dTimer.Stop();
                 aMethod();
             };

            dTimer.Tick += eHandler;
            dTimer.Interval = TimeSpan.FromSeconds(intDelay);
            dTimer.Start();
            }

        /// <summary>
        /// Adds an Allow rule for Everyone only if no matching rule is already on the file. Nothing
        /// here catches exceptions, so a missing file or refused access reaches the caller.
        /// </summary>
        public static void checkSetPermissions()
            {
            bool bolPermSet = false;
            string strConfigFile = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            // Every user may change the connection file beside the program, not the program
            // folder, so nobody but an administrator can replace the program's files.
            strConfigFile = System.IO.Path.GetDirectoryName(strConfigFile) + "\\SeldaTecconfig.xml";

            FileSecurity fileSecurity;
            fileSecurity = System.IO.File.GetAccessControl(strConfigFile);

            // Both explicit and inherited rules are read, with SIDs turned into account names so
            // they can be compared as text.
            AuthorizationRuleCollection acl = fileSecurity.GetAccessRules(true, true, typeof(System.Security.Principal.NTAccount));
            foreach (FileSystemAccessRule rule in acl)
                {
                if (rule.IdentityReference.Value == "Everyone")
                    {
                    // The flags enum prints "Modify, Synchronize" only for exactly that set, so a
                    // FullControl rule does not count as a match.
                    if (rule.FileSystemRights.ToString() == "Modify, Synchronize")
                        {
                        if (rule.InheritanceFlags.ToString() == "None")
                            {
                            if (rule.PropagationFlags.ToString() == "None")
                                {
                                if (rule.AccessControlType.ToString() == "Allow")
                                    bolPermSet = true;
                                }
                            }
                        }
                    }
                }

            if (bolPermSet != true)
                {
                // The rights listed below add up to exactly Modify plus Synchronize, so on the
                // next call the check above finds this rule and adds nothing.
                SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                fileSecurity.AddAccessRule(new FileSystemAccessRule(sid,
                     FileSystemRights.ReadData | FileSystemRights.WriteData |
                     FileSystemRights.AppendData | FileSystemRights.ReadExtendedAttributes |
                     FileSystemRights.WriteExtendedAttributes | FileSystemRights.ExecuteFile |
                     FileSystemRights.ReadAttributes | FileSystemRights.WriteAttributes |
                     FileSystemRights.Delete |
                     FileSystemRights.ReadPermissions |
                     FileSystemRights.Synchronize,
                     InheritanceFlags.None,
                     PropagationFlags.None,
                     AccessControlType.Allow));
                System.IO.File.SetAccessControl(strConfigFile, fileSecurity);
                }
            }

        /// <summary>
        /// Holds the result of the latest searchForFile call and keeps it between calls.
        /// </summary>
        public static string pstrPathFile = string.Empty;
        public static void prepForSearch()
            {
            pstrPathFile = string.Empty;
            }

        /// <summary>
        /// Each match overwrites pstrPathFile, so the result is the last file found in the walk. If
        /// a match is in both the root and a subfolder, the subfolder's path wins. With no match,
        /// the earlier value is returned. Each call catches its own errors, so a folder that cannot
        /// be read shows a message, and its parent goes on with the next folder.
        /// </summary>
        public static string searchForFile(string strParentDir, string strFindFile)
            {
            string strMessageTitle = String.Empty;
            string strSubDir = string.Empty;
            string strMessage = String.Empty;
            try
                {
                // the start folder's own files first, then each subfolder's, through the recursion
                foreach (string fileInDir in System.IO.Directory.GetFiles(strParentDir, strFindFile))
                    {
                    pstrPathFile = fileInDir;
                    }
                foreach (string strDir in System.IO.Directory.GetDirectories(strParentDir))
                    {
                    strSubDir = searchForFile(strDir, strFindFile);
                    }
                }
            catch (DirectoryNotFoundException errDirNot)
                {
                // A missing-path error whose message holds this phrase is passed over without a
                // message.
                if (errDirNot.Message.IndexOf("Could not find a part of the path") == -1)
                    {
                    strMessageTitle = "Directory Not Found";
                    strMessage = "A directory not found error occurred in method searchForFile() of LanvoBex library.\n\n" +
                        "TYPE:\n" + errDirNot.GetType().ToString() + "\n\n" +
                        "DESCRIPTION:\n" + errDirNot.Message;
                    MessageBox.Show(strMessage, strMessageTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            catch (Exception exError)
                {
                strMessageTitle = "Unexpected Error";
                strMessage = "An unexpected error occurred in method searchForFile() of LanvoBex library.\n\n" +
                    "TYPE:\n" + exError.GetType().ToString() + "\n\n" +
                    "DESCRIPTION:\n" + exError.Message;
                MessageBox.Show(strMessage, strMessageTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            return pstrPathFile;
            }
        }
    }
