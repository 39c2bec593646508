/*
 * On load, shows the running executable's install folder and the local IP address. Each copy
 * button puts its value on the clipboard and confirms it with a message box, and Close dismisses
 * the window.
 */
using System.Windows;
using System.Diagnostics;
using System.IO;

namespace SeldaTecMgr
{
    public partial class DefaultDirs : Window
    {
        public DefaultDirs()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The install folder is the folder of the running executable, e.g. a path ending in
            // \SeldaTecMgr.exe gives its parent folder.
            string strPath = Process.GetCurrentProcess().MainModule.FileName;
            string strInstallDir = Path.GetDirectoryName(strPath);
            // The IP comes from the same settings helper the activation dialog uses when reporting
            // the local IP.
            string strIP = RetroLibrary.clsAppSettings.getLocalIP();

            this.txtInstallDir.Text = strInstallDir;
            // The tooltip repeats the full folder path.
            this.txtInstallDir.ToolTip = strInstallDir;
            this.txtIP.Text = strIP;
        }

        private void btnInstallDir_Click(object sender, RoutedEventArgs e)
        {
            this.copyToClip("Installation Folder", this.txtInstallDir.Text);
        }

        private void btnIP_Click(object sender, RoutedEventArgs e)
        {
            this.copyToClip("IP Address", this.txtIP.Text);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Both copy buttons route here. The title is used for the message box caption and inside
        /// the text, so IP Address gives "Path to IP Address copied to clipboard."
        /// </summary>
        private void copyToClip(string strTitle, string strFolder)
        {
            string strMsg = "Path to " + strTitle + " copied to clipboard.";

            Clipboard.SetText(strFolder);
            MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
    }
}
