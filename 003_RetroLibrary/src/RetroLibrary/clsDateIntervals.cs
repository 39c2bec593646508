/*
 * Pairs a simple class holding one month name with a static, shared collection of twelve
 * instances, January through December, in calendar order.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Data.OleDb;

namespace RetroLibrary
{
    public class clsDateIntervals
    {
        string month;
        public clsDateIntervals()
        {

        }
        /// <summary>
        /// No check is made here, so any string, including null or empty, can be stored.
        /// </summary>
        public string Month
        {
            get { return month; }
            set { month = value; }
        }

        /// <summary>
        /// Built once when the type is first used and shared process-wide, so any Add or Remove is
        /// seen everywhere and raises the collection's change notifications.
        /// </summary>
        public static ObservableCollection<clsDateIntervals> months = new ObservableCollection<clsDateIntervals>()
        {
            new clsDateIntervals() {Month = "January"},
            new clsDateIntervals() {Month = "February"},
            new clsDateIntervals() {Month = "March"},
            new clsDateIntervals() {Month = "April"},
            new clsDateIntervals() {Month = "May"},
            new clsDateIntervals() {Month = "June"},
            new clsDateIntervals() {Month = "July"},
            new clsDateIntervals() {Month = "August"},
            new clsDateIntervals() {Month = "September"},
            new clsDateIntervals() {Month = "October"},
            new clsDateIntervals() {Month = "November"},
            new clsDateIntervals() {Month = "December"}
        };
    }
}
