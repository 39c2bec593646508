/*
 * A help navigation page whose only code loads its markup-defined content in the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SeldaTecMgr.Help
{
    /// <summary>
    /// Interaction logic for NavMain.xaml
    /// </summary>
    public partial class NavMain : Page
    {
        public NavMain()
        {
            InitializeComponent();
        }
    }
}
