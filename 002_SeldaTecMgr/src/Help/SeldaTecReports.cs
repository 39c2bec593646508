/*
 * A help page whose code only loads its markup-defined layout through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;

namespace SeldaTecMgr.Help
{
    public partial class SeldaTecReports : Page
    {
        public SeldaTecReports()
        {
            InitializeComponent();
        }
    }
}
