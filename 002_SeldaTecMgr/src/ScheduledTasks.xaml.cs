/*
 * Shows and changes the time of day at which the agent's scheduled task starts. The load handler
 * and the OK handler each open their own TaskService and fetch the task through getAgentTask,
 * which throws when the task or its trigger is missing. On load such an error closes the window;
 * on OK it leaves the window open so the user can try again.
 */
using System;
using System.Globalization;
using System.Windows;
using Microsoft.Win32.TaskScheduler;

namespace SeldaTecMgr
{
    /// <summary>
    /// Interaction logic for ScheduledTasks.xaml: shows and changes the daily start time of the
    /// agent's scheduled task through the Task Scheduler.
    /// </summary>
    public partial class ScheduledTasks : Window
    {
        public ScheduledTasks()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                using (TaskService tsService = new TaskService())
                {
                    // Only the first trigger is read, and its start boundary is shown in 24-hour
                    // form, for example 23:30.
                    txtStartTime.Text = getAgentTask(tsService).Definition.Triggers[0].StartBoundary.ToString("HH:mm");
                }
            }
            catch (Exception ex)
            {
                showError(ex);
                Close();
            }
        }

        /// <summary>
        /// Keeps the trigger's start date and replaces its time of day.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DateTime dtStartTime;

            // Exact parsing with the invariant culture accepts only the HH:mm pattern, so 23:30
            // passes and 11:30 PM is rejected.
            if (!DateTime.TryParseExact(txtStartTime.Text, "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out dtStartTime))
            {
                MessageBox.Show("Enter the start time as HH:mm, e.g. 23:30.", "Scheduled Task", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            try
            {
                using (TaskService tsService = new TaskService())
                {
                    Task tskAgent = getAgentTask(tsService);
                    Microsoft.Win32.TaskScheduler.Trigger trgDaily = tskAgent.Definition.Triggers[0];
                    // Date keeps the original day: a boundary at 02:00 on some day, with 23:30
                    // entered, becomes 23:30 on that same day.
                    trgDaily.StartBoundary = trgDaily.StartBoundary.Date + dtStartTime.TimeOfDay;
                    // The edited definition is written back to the Task Scheduler only by this
                    // call.
                    tskAgent.RegisterChanges();
                }
                Close();
            }
            catch (Exception ex)
            {
                showError(ex);
            }
        }

        private Task getAgentTask(TaskService tsService)
        {
            // The task is looked up by name; the next check turns a null result, or a task with no
            // triggers, into an exception.
            Task tskAgent = tsService.GetTask(SchedTaskHist.strSCHEDULED_TASK_NAME);
            if (tskAgent == null || tskAgent.Definition.Triggers.Count == 0)
                throw new InvalidOperationException("The scheduled task " + SchedTaskHist.strSCHEDULED_TASK_NAME + " was not found, or it has no trigger.");
            return tskAgent;
        }

        private void showError(Exception ex)
        {
            string strMsg = "An error occurred with the scheduled task of the SeldaTec Agent.\n\nTYPE:\n" + ex.GetType().ToString() + "\n\nDESCRIPTION:\n" + ex.Message;
            MessageBox.Show(strMsg, "Scheduled Task", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
