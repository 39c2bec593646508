/*
 * Shows help pages: choosing an item in the treeHelp tree makes frameHelp navigate to a relative
 * page under Help/ named by that item's Tag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace SeldaTecMgr
{
    /// <summary>
    /// Interaction logic for Navigation.xaml
    /// </summary>
    public partial class Navigation : NavigationWindow
    {
        public Navigation()
        {
            InitializeComponent();
        }

        private void treeHelp_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem itemSelected = (TreeViewItem)treeHelp.SelectedItem;

            string tagValue = itemSelected.Tag.ToString();
        
            Uri uriPage = new Uri("Help/" + tagValue, UriKind.Relative);
            frameHelp.Navigate(uriPage);
        }
    }
}
