using System.Windows;
using LanvoBex.Library;

namespace LanvoBex
{
    /// <summary>
    /// Interaction logic for App.xaml: reads the connection from SeldaTecconfig.xml, then opens the
    /// configuration wizard.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            clsConnSettings.getConn();

            DBconfigTool frmConfigTool = new DBconfigTool();
            MainWindow = frmConfigTool;
            frmConfigTool.Show();
        }
    }
}
