using System.Windows.Forms;

namespace QUAREVAN.Monitor
{
    /// <summary>
    /// The popup that asks the user to approve a Shopper's connect request: Yes or No.
    /// </summary>
    public partial class frmApprove : Form
    {
        public frmApprove()
        {
            InitializeComponent();

            this.Text = Utils.Localization.GetString("Approve.Title");
            lblMessage.Text = Utils.Localization.GetString("Approve.Message");
            btnYes.Text = Utils.Localization.GetString("Approve.Yes");
            btnNo.Text = Utils.Localization.GetString("Approve.No");
        }
    }
}
