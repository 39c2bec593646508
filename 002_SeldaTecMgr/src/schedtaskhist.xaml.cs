using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Windows;
using System.Windows.Controls;

namespace SeldaTecMgr
{
    public partial class SchedTaskHist : Window
    {
        public const string strSCHEDULED_TASK_NAME = "SynoVo_Solutions_SeldaTec";

        public SchedTaskHist()
        {
            InitializeComponent();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            List<EventRecord> colEvents_RowValues = new List<EventRecord>();
            // Matches the task's full path in the TaskName event data, here a task in the root
            // folder.
            string strTaskName = @"\" + strSCHEDULED_TASK_NAME;
            string strPath = "Microsoft-Windows-TaskScheduler/Operational";
            // Exact match on TaskName, so history of a task with any other path is not listed.
            string strQuery = "*[EventData[Data[@Name=\"TaskName\"]=\"" + strTaskName + "\"]]";
            EventLogQuery logQuery = new EventLogQuery(strPath, PathType.LogName, strQuery);
            EventLogReader logReader = new EventLogReader(logQuery);

            // ReadEvent returns null once the query results are used up.
            for (EventRecord iEvent = logReader.ReadEvent(); null != iEvent; iEvent = logReader.ReadEvent())
            {
                // Add to the List now
                colEvents_RowValues.Add(iEvent);
            }

            if (colEvents_RowValues.Count > 0)
            {
                // Sort the items in reverse order so that the most current activities are at the top
                colEvents_RowValues.Reverse();

                dgSchedTaskHist.ItemsSource = colEvents_RowValues;
            }
            else
            {
                // No history has been found, so let's inform the user
                lblAsterick.Visibility = System.Windows.Visibility.Visible;
                txtNoHist.Visibility = System.Windows.Visibility.Visible;
            }
        }
        private void dgSchedTaskHist_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Headers start as the EventRecord property names, which the switch below relies on.
            string strName;
            strName = e.Column.Header.ToString();

            // My business operations don't use every field in the query dataset, so
            // let's strip out the fields we don't want.
            //
            // To determine the possibilities of the fields that we are going to keep,
            // look at this (hopefully-delivered-instead-of-current) web page:
            // http://msdn.microsoft.com/en-us/library/dd875315(v=VS.85).aspx

            switch (strName)
            {
                case "LevelDisplayName":
                    e.Column.Header = "Description";
                    break;
                case "TimeCreated":
                    e.Column.Header = "Date/Time";
                    break;
                case "TaskDisplayName":
                    e.Column.Header = "Activity";
                    break;
                case "OpcodeDisplayName":
                    e.Column.Header = "Operation";
                    break;
                default:
                    // Every property not named above is left out of the grid.
                    e.Cancel = true;
                    break;
            }
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
