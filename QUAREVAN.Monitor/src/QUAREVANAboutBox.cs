/*
 * Fills the about dialog at construction. The title is the localized About text plus the product
 * name, and the labels show that name and the executing assembly's version.
 */
using System.Reflection;
using System.Windows.Forms;

namespace QUAREVAN.Monitor
{
    /// <summary>
    /// Shows the product's name and version, from the assembly.
    /// </summary>
    public partial class QUAREVANAboutBox : Form
    {
        public QUAREVANAboutBox()
        {
            InitializeComponent();

            Assembly assembly = Assembly.GetExecutingAssembly();
            AssemblyProductAttribute product = (AssemblyProductAttribute)assembly.GetCustomAttribute(typeof(AssemblyProductAttribute));

            this.Text = Utils.Localization.GetString("Launcher.ContextMenu.About") + " " + product.Product;
            lblProduct.Text = product.Product;
            // The version prints in four parts, such as 1.2.0.0.
            lblVersion.Text = assembly.GetName().Version.ToString();
            btnOK.Text = Utils.Localization.GetString("Button.OK");
        }
    }
}
