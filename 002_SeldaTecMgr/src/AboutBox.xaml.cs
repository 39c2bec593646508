using System.Reflection;
using System.Windows;

namespace SeldaTecMgr
{
    /// <summary>
    /// Interaction logic for AboutBox.xaml: the product name, version and copyright of this assembly.
    /// </summary>
    public partial class AboutBox : Window
    {
        public AboutBox(Window owner)
        {
            InitializeComponent();
            Owner = owner;

            Assembly appAsm = Assembly.GetExecutingAssembly();
            txtProduct.Text = appAsm.GetCustomAttribute<AssemblyProductAttribute>().Product;
            txtVersion.Text = "Version " + appAsm.GetName().Version.ToString();
            txtCopyright.Text = appAsm.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright;
        }
    }
}
