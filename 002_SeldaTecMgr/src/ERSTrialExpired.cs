/*
 * A trial-expired notice that sounds a console beep when it loads and closes when OK is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SeldaTecMgr
{
    /// <summary>
    /// Interaction logic for ERSTrialExpired.xaml
    /// </summary>
    public partial class ERSTrialExpired : Window
    {
        public ERSTrialExpired()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The beep fires once per load, before the user can act.
            System.Console.Beep();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
