/*
 * Registration dialog. MachineCode is set from outside, since its box is read-only, and OK fails
 * while it is empty. Clicking 注册 runs Validation, then RegTool.SNMatch on the trimmed name and
 * code. Any failure is shown in a message box and the dialog stays open. Success sets
 * DialogResult.OK, after which the caller reads the trimmed properties. Cancel returns
 * DialogResult.Cancel through its button's DialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Talsarix.WebClient.Util;
using WordAddInBase;

namespace PelraVio
{
    /// <summary>
    /// 插件注册: shows the machine code and takes the user's name, registration code, school and
    /// phone. OK closes the dialog only when every field is valid and the code matches the name.
    /// </summary>
    class AddinRegisterForm : FormBase
    {
        private Label labelMachineCode;
        private Label labelUserName;
        private Label labelSN;
        private Label labelSchoolName;
        private Label labelPhone;
        private TextBox textMachineCode;
        private TextBox textUserName;
        private TextBox textSN;
        private TextBox textSchoolName;
        private TextBox textPhone;
        private Button buttonOK;
        private Button buttonCancel;

        public AddinRegisterForm()
        {
            InitializeComponent();
        }

        /// <summary>The code of this machine, which the registration code is issued for.</summary>
        public string MachineCode
        {
            get { return textMachineCode.Text; }
            set { textMachineCode.Text = value; }
        }

        public string UserName
        {
            // Trimmed, so a name of only spaces counts as empty, and the 20-character limit
            // applies to the trimmed text.
            get { return textUserName.Text.Trim(); }
        }

        /// <summary>The registration code.</summary>
        public string SN
        {
            get { return textSN.Text.Trim(); }
        }

        public string SchoolName
        {
            get { return textSchoolName.Text.Trim(); }
        }

        public string Phone
        {
            get { return textPhone.Text.Trim(); }
        }

        /// <summary>The first rule the fields break, or null when they are all valid.</summary>
        private string Validation()
        {
            // Checks stop at the first failure, so an empty name together with an empty phone
            // reports only the name.
            if (string.IsNullOrEmpty(MachineCode))
                return Resources.AddinRegisterForm_No_Client;
            if (UserName.Length == 0)
                return Resources.AddinRegisterForm_UserName_Empty;
            if (UserName.Length > 20)
                return Resources.AddinRegisterForm_UserName_TooLong;
            // An empty code reuses the not-correct message, the same text buttonOK_Click shows for
            // a mismatch.
            if (SN.Length == 0)
                return Resources.AddinRegisterForm_Code_Not_Correct;
            if (SchoolName.Length == 0)
                return Resources.AddinRegisterForm_SchoolName_Empty;
            if (SchoolName.Length > 50)
                return Resources.AddinRegisterForm_SchoolName_TooLong;
            if (Phone.Length == 0)
                return Resources.AddinRegisterForm_Phone_Empty;
            if (Phone.Length > 20)
                return Resources.AddinRegisterForm_Phone_TooLong;
            return null;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            string error = Validation();
            if (error == null)
            {
                try
                {
                    // Runs only once every field passes; a non-zero result means the code does not
                    // match this name.
                    if (RegTool.SNMatch(UserName, SN) != 0)
                        error = Resources.AddinRegisterForm_Code_Not_Correct;
                }
                catch (DllNotFoundException ex)
                {
                    // The message names the library matching the process's bitness,
                    // OfficeAddin64.dll in a 64-bit process.
                    error = string.Format(Resources.LoadDLL_Error, Environment.Is64BitProcess ? "OfficeAddin64.dll" : "OfficeAddin.dll", ex.Message);
                }
                catch (Exception ex)
                {
                    error = Resources.AddinRegisterForm_Result + "\r\n" + ex.Message;
                }
            }
            if (error != null)
            {
                MessageBox.Show(error, StringResource.SystemTip);
                return;
            }
            // Reached only with no error; the OK result is what tells the caller that registration
            // passed.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void InitializeComponent()
        {
            this.labelMachineCode = new Label();
            this.labelUserName = new Label();
            this.labelSN = new Label();
            this.labelSchoolName = new Label();
            this.labelPhone = new Label();
            this.textMachineCode = new TextBox();
            this.textUserName = new TextBox();
            this.textSN = new TextBox();
            this.textSchoolName = new TextBox();
            this.textPhone = new TextBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();

            Label[] labels = { labelMachineCode, labelUserName, labelSN, labelSchoolName, labelPhone };
            TextBox[] boxes = { textMachineCode, textUserName, textSN, textSchoolName, textPhone };
            string[] names = { "MachineCode", "UserName", "SN", "SchoolName", "Phone" };
            string[] texts = { "机器码：", "姓名：", "注册码：", "学校名称：", "联系电话：" };
            for (int i = 0; i < labels.Length; i++)
            {
                labels[i].AutoSize = true;
                labels[i].Location = new Point(12, 17 + i * 32);
                labels[i].Name = "label" + names[i];
                labels[i].Text = texts[i];
                boxes[i].Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                boxes[i].Location = new Point(96, 14 + i * 32);
                boxes[i].Name = "text" + names[i];
                boxes[i].Size = new Size(272, 21);
                boxes[i].TabIndex = i;
                this.Controls.Add(labels[i]);
                this.Controls.Add(boxes[i]);
            }
            this.textMachineCode.ReadOnly = true;
            this.textMachineCode.TabStop = false;

            this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOK.Location = new Point(212, 180);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 25);
            this.buttonOK.TabIndex = 5;
            this.buttonOK.Text = "注册";
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);

            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(293, 180);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 25);
            this.buttonCancel.TabIndex = 6;
            this.buttonCancel.Text = "取消";

            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.BackColor = GlobalConfig.DialogBackColor;
            this.ClientSize = new Size(380, 217);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddinRegisterForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "插件注册";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
