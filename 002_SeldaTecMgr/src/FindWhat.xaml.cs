/*
 * Runs a find-next search over the client credential rows shown in the Backupsets window. The
 * first click after the search text or column changes queries the database once and keeps every
 * matching user name and backup set pair in static fields. Later clicks step through that cached
 * list, asking Backupsets to select each pair in turn. Any change to the text or the column clears
 * the cache and the grid selection, so the next click searches again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;

namespace SeldaTecMgr
{
    /// <summary>
    /// Interaction logic for FindWhat.xaml
    /// </summary>
    public partial class FindWhat : Window
    {
        /// <summary>
        /// Cached matches, with UName in column 0 and BackupSet in column 1, ordered by UName then
        /// BackupSet; null means no search has run since the last change.
        /// </summary>
        public static string[,] strFoundRows;

        /// <summary>
        /// intRowNum is the index of the next match to select, and intTotRows is the number of
        /// cached matches.
        /// </summary>
        public static int intRowNum = 0;
        public static int intTotRows = 0;

        public FindWhat()
        {
            InitializeComponent();
        }

        private void txtFindWhat_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Find Next can be clicked only while the search text is not empty.
            if (txtFindWhat.Text.Length > 0)
                btnFindNext.IsEnabled = true;
            else
                btnFindNext.IsEnabled = false;

            foreach (Window win in Application.Current.Windows)
            {
                if (win.GetType() == typeof(Backupsets))
                {
                    Backupsets window = (Backupsets)win;
                    window.dgBackupsets.SelectedIndex = -1;
                }
            }

            // Zeroing the counters and nulling the cache makes the next Find Next run a fresh
            // query.
            FindWhat.intRowNum = 0;
            FindWhat.intTotRows = 0;
            FindWhat.strFoundRows = null;
        }

        private void cmbColumns_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (Window win in Application.Current.Windows)
            {
                if (win.GetType() == typeof(Backupsets))
                {
                    Backupsets window = (Backupsets)win;
                    window.dgBackupsets.SelectedIndex = -1;
                }
            }

            FindWhat.intRowNum = 0;
            FindWhat.intTotRows = 0;
            FindWhat.strFoundRows = null;
        }

        private void btnFindNext_Click(object sender, RoutedEventArgs e)
        {
            ComboBoxItem comboBoxItem = (ComboBoxItem)cmbColumns.SelectedItem;

            int intArchiveVal = -1;
            string strMsgBoxHeader = "";
            string strMsgBoxContent = "";

            foreach (Window win in Application.Current.Windows)
            {
                if (win.GetType() == typeof(Backupsets))
                {
                    Backupsets window = (Backupsets)win;

                    // The Active view searches rows whose Archive is 0; any other view searches
                    // rows whose Archive is 1.
                    if (window.rdbActive.IsChecked == true)
                        intArchiveVal = 0;
                    else
                        intArchiveVal = 1;

                    if (FindWhat.strFoundRows == null)
                    {
                        if (rowsFound(comboBoxItem.Tag.ToString(), txtFindWhat.Text, intArchiveVal.ToString()))
                        {
                            // Length of a rectangular array counts every cell, so halving it gives
                            // the rows: 3 matches give a Length of 6 and an intTotRows of 3.
                            FindWhat.intTotRows = (FindWhat.strFoundRows.Length / 2);                    }
                        }

                    if (FindWhat.intRowNum < FindWhat.intTotRows)
                        {
                            window.selectRow(FindWhat.strFoundRows[FindWhat.intRowNum, 0], FindWhat.strFoundRows[FindWhat.intRowNum, 1]);
                            FindWhat.intRowNum++;
                        }
                        else
                        {
                            // If intRowNum is still 0 here, the search found nothing; above 0,
                            // earlier matches were already shown and the list is used up.
                            if(FindWhat.intRowNum == 0)
                            {
                                strMsgBoxHeader = "No Match";
                                strMsgBoxContent = "No match was found.";
                            }
                            else
                            {
                                strMsgBoxHeader = "No Additional Match";
                                strMsgBoxContent = "Reached the end of the search.\nNo additional match was found.";
                            }

                            MessageBox.Show(strMsgBoxContent, strMsgBoxHeader, MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                }
            }

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private bool rowsFound(string strColumn, string strValue, string strArchive)
        {
            bool rowsAreFound = false;
            int numberOfRows = -1;
            int intRowCount = 0;

            SqlConnection myConnection = new SqlConnection();
            SqlCommand myCommand = new SqlCommand();
            SqlDataReader myReader = null;

            myConnection.ConnectionString = RetroLibrary.clsConnSettings.strPubConn;
            myConnection.Open();

            // Counting first sizes the array before the rows are read; the search text is a
            // parameter wrapped in % wildcards, so it matches any value that contains it.
            myCommand.CommandText = ("SELECT COUNT(*) FROM tblClientCreds WHERE " + strColumn + " LIKE '%' + @Value + '%' AND Archive = " + strArchive);
            myCommand.Parameters.AddWithValue("@Value", strValue);
            myCommand.Connection = myConnection;

            numberOfRows = (int)myCommand.ExecuteScalar();

            myCommand.CommandText = ("SELECT UName, BackupSet FROM tblClientCreds WHERE " + strColumn + " LIKE '%' + @Value + '%' AND Archive = " + strArchive + " ORDER BY UName ASC, BackupSet ASC");
            myReader = myCommand.ExecuteReader();

            // Read is called before HasRows, so the do-while loop's first pass stores the row
            // already read, and each later Read advances to the next row.
            myReader.Read();
            if (myReader.HasRows)
            {
                rowsAreFound = true;
                FindWhat.strFoundRows = new string[numberOfRows, 2];
                do
                {
                    FindWhat.strFoundRows[intRowCount, 0] = myReader.GetSqlString(0).Value;
                    FindWhat.strFoundRows[intRowCount, 1] = myReader.GetSqlString(1).Value;

                    intRowCount++;
                } while (myReader.Read());
            }

            myReader.Close();
            myConnection.Close();

            myReader.Dispose();
            myCommand.Dispose();
            myConnection.Dispose();

            return rowsAreFound;

        }
    }
}
