using System;
using System.Windows;

namespace SeldaTecMgr
{
    /// <summary>
    /// Interaction logic for ActivateProd.xaml: shows the trial days left and opens activation by
    /// Internet or by telephone.
    /// </summary>
    public partial class ActivateProd : Window
    {
        public ActivateProd(double daysLeft)
        {
            InitializeComponent();

            if (daysLeft > 0)
                txtDaysLeft.Text = "Days left in the trial period: " + Math.Ceiling(daysLeft);
            else
                txtDaysLeft.Text = "The trial period has expired.";
        }

        /// <summary>
        /// A successful activation closes this window itself.
        /// </summary>
        private void btnCont_Click(object sender, RoutedEventArgs e)
        {
            if (rbInternet.IsChecked == true)
                new ActivateByInternet().ShowDialog();
            else
                new ActivateByPhone().ShowDialog();
        }

        /// <summary>
        /// Cancelling leaves the product unactivated: Activate stays enabled and Deactivate disabled.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            foreach (Window appWindow in Application.Current.Windows)
            {
                if (appWindow.GetType() == typeof(Backupsets))
                {
                    Backupsets backupsetsWindow = (Backupsets)appWindow;
                    backupsetsWindow.mnuTools_ProdReg_Act.IsEnabled = true;
                    backupsetsWindow.mnuTools_ProdReg_Deact.IsEnabled = false;
                }
            }
            this.Close();
        }
    }
}
