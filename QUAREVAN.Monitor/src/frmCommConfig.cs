using System;
using System.Configuration;
using System.Windows.Forms;

namespace QUAREVAN.Monitor
{
    /// <summary>
    /// Shows the launcher's listening port; OK applies a new one to the live launcher and stores
    /// it in the program's config for the next start.
    /// </summary>
    public partial class frmCommConfig : Form
    {
        private readonly MonitorLauncher _ml;

        public frmCommConfig(MonitorLauncher ml)
        {
            InitializeComponent();
            _ml = ml;

            this.Text = Utils.Localization.GetString("CommConfig.Title");
            lblPort.Text = Utils.Localization.GetString("CommConfig.Port");
            btnOK.Text = Utils.Localization.GetString("Button.OK");
            btnCancel.Text = Utils.Localization.GetString("Button.Cancel");
            txtPort.Text = _ml.Port.ToString();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            Int32 port;

            // A refused port leaves the dialog open.
            if (!Int32.TryParse(txtPort.Text.Trim(), out port) || (port < 1) || (port > 65535))
            {
                MessageBox.Show(Utils.Localization.GetString("CommConfig.InvalidPort"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            _ml.Port = port;
            _ml.RestartUDP();

            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove(MonitorLauncher.PORT_SETTING);
            config.AppSettings.Settings.Add(MonitorLauncher.PORT_SETTING, port.ToString());
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");

            this.DialogResult = DialogResult.OK;
        }
    }
}
