/*
 * Deletes backup reports and log entries older than a chosen date. It runs one parameterised SQL
 * batch on the shared connection after the user confirms. The date picker starts at today minus
 * the maintenance-days setting.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;

namespace SeldaTecMgr
{
    /// <summary>
    /// Interaction logic for PurgeData.xaml: deletes the report history older than the date picked.
    /// </summary>
    public partial class PurgeData : Window
    {
        public PurgeData()
        {
            InitializeComponent();
            dtpPurgeBefore.SelectedDate = DateTime.Today.AddDays(-RetroLibrary.clsAppSettings.intMAINTENANCE_DAYS);
        }

        private void btnPurge_Click(object sender, RoutedEventArgs e)
        {
            string strHeader = "Purge Data";
            string strMsg = "This will delete the backup reports and log entries dated before "
                          + dtpPurgeBefore.SelectedDate.Value.ToShortDateString() + ".\n\nAre you sure you want to continue?";

            // The prompt defaults to No, and any answer other than Yes leaves the data untouched.
            if (MessageBox.Show(strMsg, strHeader, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                return;

            try
            {
                using (SqlConnection sqlCon = new SqlConnection(RetroLibrary.clsConnSettings.strPubConn))
                using (SqlCommand sqlCmd = new SqlCommand("DELETE FROM tblBackupReports WHERE BackupDate < @PurgeBefore "
                                                        + "DELETE FROM tblSeldaTecLog WHERE RetroDateTime < @PurgeBefore", sqlCon))
                {
                    // Typed as Date, and the test is strictly less than, so rows dated on the
                    // chosen day itself are kept. For example, picking 10 March removes 9 March
                    // but not 10 March.
                    sqlCmd.Parameters.Add("@PurgeBefore", SqlDbType.Date).Value = dtpPurgeBefore.SelectedDate.Value;
                    sqlCon.Open();
                    sqlCmd.ExecuteNonQuery();
                }
                // The window closes only after a successful delete. On error it stays open so the
                // user can try again.
                this.Close();
            }
            catch (Exception ex)
            {
                strMsg = "An unexpected error occurred in btnPurge_Click() of PurgeData.\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
                MessageBox.Show(strMsg, "Unexpected Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
