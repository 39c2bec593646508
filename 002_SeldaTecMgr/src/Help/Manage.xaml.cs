using System.Windows;
using System.Windows.Controls;

namespace SeldaTecMgr.Help
{
    /// <summary>
    /// Interaction logic for Manage.xaml
    /// </summary>
    public partial class Manage : Page
    {
        public Manage()
        {
            // Builds the page from Manage.xaml; the page has no other logic.
            InitializeComponent();
        }

    }
}
