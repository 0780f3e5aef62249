/*
 * Gathers a folder name and description in a fixed dialog and passes them to the catalog service
 * when OK is pressed. The caller must set ParentNode and CatalogService before the user presses
 * OK, because the click handler reads both without checking them. Cancel closes the dialog through
 * the button's DialogResult and never calls the server.
 */
using System;

namespace SeldeRia
{
    /// <summary>
    /// Asks for a folder name and description and creates the folder under ParentNode through
    /// CatalogService. The new folder has the parent's type (MY_SPACE or MY_SELF_SPACE). The dialog
    /// closes with OK only when the server has created it; a server error keeps it open.
    /// </summary>
    public class MakeFolderForm : Talsarix.WebClient.Util.FormBase
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.TextBox textBoxName;
        private System.Windows.Forms.Label labelDesc;
        private System.Windows.Forms.TextBox textBoxDesc;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;

        public MakeFolderForm()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Folder the new folder is created in.
        /// </summary>
        public WordAddInBase.Tree.AsyncTreeNode ParentNode { get; set; }

        public Talsarix.WebClient.Http.CatalogService CatalogService { get; set; }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Trimming makes a name of only spaces count as empty: "   " gives length 0, so the
            // user is prompted again and the name box gets focus.
            string name = this.textBoxName.Text.Trim();
            if (name.Length == 0)
            {
                System.Windows.Forms.MessageBox.Show("请输入文件夹名称。", WordAddInBase.StringResource.SystemTip);
                this.textBoxName.Focus();
                return;
            }
            try
            {
                // The trimmed name fills both name arguments of createFolder, and the description
                // is trimmed the same way.
                this.CatalogService.createFolder(this.ParentNode.NodeId, name, name, this.textBoxDesc.Text.Trim(), this.ParentNode.NodeType, false);
            }
            catch (Talsarix.WebClient.Http.RemoteInvokerException ex)
            {
                logger.Error(ex);
                // Shows the server's detail text when it has one, otherwise the exception message.
                System.Windows.Forms.MessageBox.Show(string.IsNullOrEmpty(ex.ServerDetail) ? ex.Message : ex.ServerDetail, WordAddInBase.StringResource.SystemTip);
                return;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                System.Windows.Forms.MessageBox.Show(ex.Message, WordAddInBase.StringResource.SystemTip);
                return;
            }
            // Reached only when createFolder returned normally, because each catch returns first.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        private void InitializeComponent()
        {
            this.labelName = new System.Windows.Forms.Label();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.labelDesc = new System.Windows.Forms.Label();
            this.textBoxDesc = new System.Windows.Forms.TextBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();

            this.labelName.AutoSize = true;
            this.labelName.Location = new System.Drawing.Point(15, 18);
            this.labelName.Name = "labelName";
            this.labelName.Text = "名称：";

            this.textBoxName.Location = new System.Drawing.Point(70, 15);
            this.textBoxName.MaxLength = 100;
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size(250, 21);

            this.labelDesc.AutoSize = true;
            this.labelDesc.Location = new System.Drawing.Point(15, 48);
            this.labelDesc.Name = "labelDesc";
            this.labelDesc.Text = "描述：";

            this.textBoxDesc.Location = new System.Drawing.Point(70, 45);
            this.textBoxDesc.Multiline = true;
            this.textBoxDesc.Name = "textBoxDesc";
            this.textBoxDesc.Size = new System.Drawing.Size(250, 60);

            this.buttonOK.Location = new System.Drawing.Point(164, 117);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 25);
            this.buttonOK.Text = WordAddInBase.Resources.OK;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);

            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(245, 117);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 25);
            this.buttonCancel.Text = WordAddInBase.Resources.Cancel;

            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.BackColor = Talsarix.WebClient.Util.GlobalConfig.DialogBackColor;
            this.ClientSize = new System.Drawing.Size(335, 155);
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.labelDesc);
            this.Controls.Add(this.textBoxDesc);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MakeFolderForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "新建文件夹";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
