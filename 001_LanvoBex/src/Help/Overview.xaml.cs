using System.Windows;
using System.Windows.Controls;

namespace LanvoBex.Help
{
    /// <summary>
    /// Interaction logic for Overview.xaml
    /// </summary>
    public partial class Overview : Page
    {
        /// <summary>
        /// Builds the page from its XAML; the grid holds no content.
        /// </summary>
        public Overview()
        {
            InitializeComponent();
        }
    }
}
