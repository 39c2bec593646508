/*
 * Shows a help tree and loads the page named by the selected item's Tag into a frame, relative to
 * a Help folder.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

namespace LanvoBex
{
    public partial class Navigation : NavigationWindow
    {
        public Navigation()
        {
            InitializeComponent();
        }

        private void treeHelp_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Every item in treeHelp must be a TreeViewItem with a non-null Tag.
            TreeViewItem itemSelected = (TreeViewItem)treeHelp.SelectedItem;
            string strFilename = itemSelected.Tag.ToString();

            // A Tag of "intro.xaml" gives the relative URI "Help/intro.xaml".
            Uri loadThis = new Uri("Help/" + strFilename, UriKind.Relative);
            frameHelp.Navigate(loadThis);
        }
    }
}
