/*
 * A login panel that keeps the stored server profiles in an array parallel to the address combo's
 * items, so a selected index finds that profile's user and password. SetServInfo fills both the
 * array and the combo, getServerInfo reads the boxes back into a new profile, and the clear link
 * empties the settings store, the array and the boxes before raising OnDeleteAllUrl.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Talsarix.WebClient.Util;

namespace Talsarix.WebClient.Forms
{
    /// <summary>
    /// Server address (a combo of the stored addresses), user, password and "remember password".
    /// Choosing a stored address fills in its user and password. The clear link deletes every
    /// stored address from the settings and then raises OnDeleteAllUrl.
    /// </summary>
    [ToolboxItem(true)]
    public class LoginControl : UserControl
    {
        public delegate void DeleteAllUrl(object sender, EventArgs e);

        public event DeleteAllUrl OnDeleteAllUrl;

        public ComboBox comboBoxServUrl;
        private Label labelServUrl;
        private Label labelUser;
        private Label labelPassword;
        private TextBox textBoxUser;
        private TextBox textBoxPassword;
        private CheckBox checkBoxSavePassword;
        private LinkLabel linkLabelDeleteAll;

        /// <summary>
        /// Kept in the same order as comboBoxServUrl.Items and never null, since SetServInfo and
        /// the clear link both put an empty array in place of nothing.
        /// </summary>
        private ServerInfo[] _servList = new ServerInfo[0];

        public LoginControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Address and user are trimmed but the password is taken exactly as typed; addin stays
        /// unset on the returned profile.
        /// </summary>
        public ServerInfo getServerInfo()
        {
            ServerInfo info = new ServerInfo();
            info.serverURL = comboBoxServUrl.Text.Trim();
            info.userName = textBoxUser.Text.Trim();
            info.password = textBoxPassword.Text;
            return info;
        }

        public bool isSavePassword()
        {
            return checkBoxSavePassword.Checked;
        }

        public void setSavePassword(bool savePassword)
        {
            checkBoxSavePassword.Checked = savePassword;
        }

        /// <summary>
        /// Lists the stored addresses and shows current. A null list counts as empty.
        /// </summary>
        public void SetServInfo(ServerInfo current, ServerInfo[] list)
        {
            _servList = list ?? new ServerInfo[0];
            comboBoxServUrl.Items.Clear();
            foreach (ServerInfo info in _servList)
            {
                comboBoxServUrl.Items.Add(info.serverURL);
            }
            // current must not be null; its address is shown as free text whether or not it is one
            // of the listed addresses.
            comboBoxServUrl.Text = current.serverURL;
            textBoxUser.Text = current.userName;
            textBoxPassword.Text = current.password;
        }

        private void comboBoxServUrl_SelectedIndexChanged(object sender, EventArgs e)
        {
            int index = comboBoxServUrl.SelectedIndex;
            // The bounds check covers -1 (no selection) and any item added through the public
            // combo beyond the stored list.
            if (index >= 0 && index < _servList.Length)
            {
                textBoxUser.Text = _servList[index].userName;
                textBoxPassword.Text = _servList[index].password;
            }
        }

        private void linkLabelDeleteAll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (GlobalConfig.Settings != null)
            {
                // The finally makes EndUpdateConfig run even when a removal throws, so every Begin
                // is matched.
                GlobalConfig.Settings.BeginUpdateConfig();
                try
                {
                    foreach (ServerInfo info in GlobalConfig.Settings.GetServList())
                    {
                        GlobalConfig.Settings.RemoveServer(info.serverURL);
                    }
                }
                finally
                {
                    GlobalConfig.Settings.EndUpdateConfig();
                }
            }
            // The panel is emptied even when there is no settings store, and the event is raised
            // only afterwards, so handlers see the cleared boxes.
            _servList = new ServerInfo[0];
            comboBoxServUrl.Items.Clear();
            comboBoxServUrl.Text = string.Empty;
            textBoxUser.Text = string.Empty;
            textBoxPassword.Text = string.Empty;
            if (OnDeleteAllUrl != null)
            {
                OnDeleteAllUrl(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Tab order runs address, user, password, remember box, then the clear link; the password
        /// box shows '*' for each character.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelServUrl = new Label();
            this.comboBoxServUrl = new ComboBox();
            this.linkLabelDeleteAll = new LinkLabel();
            this.labelUser = new Label();
            this.textBoxUser = new TextBox();
            this.labelPassword = new Label();
            this.textBoxPassword = new TextBox();
            this.checkBoxSavePassword = new CheckBox();
            this.SuspendLayout();
            this.labelServUrl.AutoSize = true;
            this.labelServUrl.Location = new System.Drawing.Point(3, 7);
            this.labelServUrl.Name = "labelServUrl";
            this.labelServUrl.Text = "服务器地址：";
            this.comboBoxServUrl.Location = new System.Drawing.Point(90, 3);
            this.comboBoxServUrl.Name = "comboBoxServUrl";
            this.comboBoxServUrl.Size = new System.Drawing.Size(230, 20);
            this.comboBoxServUrl.TabIndex = 0;
            this.comboBoxServUrl.SelectedIndexChanged += new EventHandler(this.comboBoxServUrl_SelectedIndexChanged);
            this.linkLabelDeleteAll.AutoSize = true;
            this.linkLabelDeleteAll.Location = new System.Drawing.Point(326, 7);
            this.linkLabelDeleteAll.Name = "linkLabelDeleteAll";
            this.linkLabelDeleteAll.TabIndex = 4;
            this.linkLabelDeleteAll.TabStop = true;
            this.linkLabelDeleteAll.Text = "清除";
            this.linkLabelDeleteAll.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelDeleteAll_LinkClicked);
            this.labelUser.AutoSize = true;
            this.labelUser.Location = new System.Drawing.Point(3, 36);
            this.labelUser.Name = "labelUser";
            this.labelUser.Text = "用户名：";
            this.textBoxUser.Location = new System.Drawing.Point(90, 32);
            this.textBoxUser.Name = "textBoxUser";
            this.textBoxUser.Size = new System.Drawing.Size(230, 21);
            this.textBoxUser.TabIndex = 1;
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(3, 65);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Text = "密码：";
            this.textBoxPassword.Location = new System.Drawing.Point(90, 61);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new System.Drawing.Size(230, 21);
            this.textBoxPassword.TabIndex = 2;
            this.checkBoxSavePassword.AutoSize = true;
            this.checkBoxSavePassword.Location = new System.Drawing.Point(90, 90);
            this.checkBoxSavePassword.Name = "checkBoxSavePassword";
            this.checkBoxSavePassword.TabIndex = 3;
            this.checkBoxSavePassword.Text = "记住密码";
            this.checkBoxSavePassword.UseVisualStyleBackColor = true;
            this.Controls.Add(this.labelServUrl);
            this.Controls.Add(this.comboBoxServUrl);
            this.Controls.Add(this.linkLabelDeleteAll);
            this.Controls.Add(this.labelUser);
            this.Controls.Add(this.textBoxUser);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.checkBoxSavePassword);
            this.Name = "LoginControl";
            this.Size = new System.Drawing.Size(370, 115);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
