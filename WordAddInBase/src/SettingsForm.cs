/*
 * Hosts ServerConfigControl in a fixed dialog. OnLoad points GlobalConfig.Settings at the add-in
 * settings before the control loads them. On OK, both timeout fields are checked before anything
 * is saved.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Talsarix.WebClient.Forms;
using Talsarix.WebClient.Util;

namespace WordAddInBase
{
    /// <summary>
    /// 设置：服务器地址、用户、超时、语言等，由 ServerConfigControl 读写配置。
    /// 确定时保存配置；未登录时当前连接随即改用新的服务器信息。
    /// </summary>
    public class SettingsForm : FormBase
    {
        private ServerConfigControl serverConfigControl;
        private Button buttonOK;
        private Button buttonCancel;

        public SettingsForm()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The control reads and writes the settings through GlobalConfig.
            GlobalConfig.Settings = AddinSettings.Instance;
            serverConfigControl.LoadConfig();
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // If either timeout check fails, nothing is saved and the dialog stays open.
            if (!serverConfigControl.CheckTimeOutValue() || !serverConfigControl.CheckReadWriteTimeOutValue())
            {
                MessageBox.Show("超时时间必须是不小于 0 的整数。", StringResource.SystemTip);
                return;
            }
            // A failed save returns here without a message of its own and leaves the dialog open.
            if (!serverConfigControl.SaveConfig())
            {
                return;
            }
            ActionBaseHandler handler = ActionBaseHandler.ThisActionHandler;
            // Each link of this chain may be null, and then the update is skipped. A connection
            // that is already logged in keeps its current server info.
            if (handler != null && handler.WebConnect != null && !handler.WebConnect.hasLogging)
            {
                handler.WebConnect.updateServerInfo(AddinSettings.Instance.ReadServInfo());
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void InitializeComponent()
        {
            this.serverConfigControl = new ServerConfigControl();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();

            this.serverConfigControl.Location = new Point(10, 10);
            this.serverConfigControl.Name = "serverConfigControl";
            this.serverConfigControl.Size = new Size(400, 280);

            this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOK.Location = new Point(254, 300);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 25);
            this.buttonOK.Text = Resources.OK;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);

            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(335, 300);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 25);
            this.buttonCancel.Text = Resources.Cancel;

            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.BackColor = GlobalConfig.DialogBackColor;
            this.ClientSize = new Size(420, 335);
            this.Controls.Add(this.serverConfigControl);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "设置";
            this.ResumeLayout(false);
        }
    }
}
