/*
 * Shows the running program's folder, a Reports folder beneath it and the local IP address, and
 * lets the user copy either folder path to the clipboard. On load, both paths come from the
 * executable's location, and the two copy buttons pass their box's text and a title to one shared
 * helper.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.IO;
using System.Diagnostics;

namespace LanvoBex
{
    /// <summary>
    /// Interaction logic for DefaultDirs.xaml
    /// </summary>
    public partial class DefaultDirs : Window
    {
        public DefaultDirs()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The full path of the running executable, so the directory below is where it runs
            // from, e.g. C:\Apps\Tool\app.exe gives C:\Apps\Tool.
            string me = Process.GetCurrentProcess().MainModule.FileName;
            string strDirName = System.IO.Path.GetDirectoryName(me);
            string strMyIP = LanvoBex.Library.clsAppSettings.getLocalIP();

            txtInstallDir.Text = strDirName;
            txtInstallDir.ToolTip = strDirName;
            // The path is only joined as text; the folder is not checked or created here.
            txtRptsDir.Text = strDirName + @"\Reports";
            txtRptsDir.ToolTip = strDirName + @"\Reports";
            txtIP.Text = strMyIP;

        }

        private void btnInstallDir_Click(object sender, RoutedEventArgs e)
        {
            // Copies whatever the box holds at click time.
            copyToClip("Installation Folder", txtInstallDir.Text);
        }

        private void btnRptsDir_Click(object sender, RoutedEventArgs e)
        {
            copyToClip("Reports Folder", txtRptsDir.Text);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void copyToClip(string strTitle, string strFolder)
        {
            string sMsg = "Path to " + strTitle + " copied to clipboard.";
            System.Windows.Clipboard.SetText(strFolder);
            MessageBox.Show(sMsg, strTitle, MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
