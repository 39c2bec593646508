using System.Windows;
using RetroLibrary;

namespace SeldaTecMgr
{
    /// <summary>
    /// Interaction logic for App.xaml: a first run opens the configuration wizard; otherwise the
    /// trial check runs before the Backupsets window opens.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            double dblDaysLeft;

            if (!clsConnSettings.getConn())
            {
                MainWindow = new ConfigWiz();
            }
            else
            {
                dblDaysLeft = clsAppSettings.activationDays();
                if (dblDaysLeft <= 0)
                {
                    // The check's windows are modal; a successful activation opens Backupsets and
                    // makes it the MainWindow.
                    new ERSTrialExpired().ShowDialog();
                    new ActivateProd(dblDaysLeft).ShowDialog();

                    if (!(MainWindow is Backupsets))
                    {
                        Shutdown();
                        return;
                    }
                }
                else
                {
                    MainWindow = new Backupsets();
                }
            }

            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow.Show();
        }
    }
}
