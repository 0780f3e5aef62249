/*
 * Modal dialog that lets the user pick a catalog folder, a name and a description for saving a
 * document, and hands the choice back through public fields. It hosts a ResourceSelectControl and
 * listens to its list selection and double-click events. Picking a resource copies its name and
 * description into the text boxes, while picking a folder switches the OK button to Open, so the
 * button's text is the mode flag that buttonOKClick reads. OnSave checks the input, records the
 * target folder, name, description and any same-named element to overwrite, and closes the dialog
 * with OK.
 */
using System;

namespace WordAddInBase.DocEdit
{
    public class SaveDocDialog : Talsarix.WebClient.Util.FormBase
    {
        /// <summary>
        /// Folder chosen for the save, copied from the inner control by OnSave; the caller reads it
        /// after ShowDialog returns OK.
        /// </summary>
        public WordAddInBase.Tree.AsyncTreeNode selectNode;
        public string resName;
        public string resDesc;
        public bool overwirte;
        /// <summary>
        /// Same-named list element to be replaced, or null for a new save; OnSave sets it before
        /// asking, so it keeps its value even when the user answers No.
        /// </summary>
        public Talsarix.WebClient.Http.ICatalogElement overwriteNode;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.TextBox textBoxName;
        private System.Windows.Forms.Label fileNameLabel;
        private SeldeRia.ResourceSelectControl resourceSelectControl1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxDesc;

        /// <summary>
        /// Init runs only after InitializeComponent because it fills the tree and list that
        /// InitializeComponent creates; it also loads the catalog roots from the server through the
        /// given connection.
        /// </summary>
        public SaveDocDialog(Talsarix.WebClient.WebConnect addInStatusBase)
        {
            this.overwirte = false;
            this.InitializeComponent();
            this.buttonOK.Text = Resources.Save;
            this.resourceSelectControl1.Init(addInStatusBase);
            this.resourceSelectControl1.ResListView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.ResListView_ItemSelectionChanged);
            this.resourceSelectControl1.FolderDoubleClick += new SeldeRia.FolderDoubleClickDelegate(this.resourceSelectControl1_FolderDoubleClick);
            this.resourceSelectControl1.ResItemDoubleClick += new SeldeRia.ResItemDoubleClickDelegate(this.resourceSelectControl1_ResItemDoubleClick);
        }

        /// <summary>
        /// Double-clicking a resource saves at once, using the name and description that the
        /// selection handler already copied into the text boxes.
        /// </summary>
        private void resourceSelectControl1_ResItemDoubleClick(object sender, Talsarix.WebClient.Http.ICatalogElement ele)
        {
            this.OnSave();
        }

        /// <summary>
        /// The control has already opened the double-clicked folder and the list now shows its
        /// contents, so the button goes back to save mode.
        /// </summary>
        private void resourceSelectControl1_FolderDoubleClick(object sender, Talsarix.WebClient.Http.ICatalogElement ele)
        {
            this.buttonOK.Text = Resources.Save;
        }

        /// <summary>
        /// For a resource, its name and description prefill the text boxes, so saving without edits
        /// targets that element; for a folder the OK button becomes Open.
        /// </summary>
        private void ResListView_ItemSelectionChanged(object sender, System.Windows.Forms.ListViewItemSelectionChangedEventArgs e)
        {
            Talsarix.WebClient.Http.ICatalogElement element = e.Item.Tag as Talsarix.WebClient.Http.ICatalogElement;
            if (!this.resourceSelectControl1.IsDir(element))
            {
                this.textBoxName.Text = element.name;
                this.textBoxDesc.Text = element.desc;
                this.buttonOK.Text = Resources.Save;
                return;
            }
            this.buttonOK.Text = Resources.Open;
        }

        /// <summary>
        /// Also reached by the Enter key, since buttonOK is the form's AcceptButton; comparing the
        /// text with the Open string decides between entering the selected folder and saving.
        /// </summary>
        private void buttonOKClick(object sender, EventArgs e)
        {
            if (this.buttonOK.Text == Resources.Open)
            {
                this.resourceSelectControl1.OpenFolder();
                return;
            }
            this.OnSave();
        }

        private void OnSave()
        {
            // The checks run in this order, and each one shows a message and leaves the dialog
            // open: an empty name after trimming, a clash with a same-named element in the current
            // folder that is neither a report nor a question, then no folder selected. For example
            // "  Q1  " becomes "Q1", and if the folder holds "Q1" of another type the save is
            // refused.
            string name = this.textBoxName.Text.Trim();
            if (name.Length == 0)
            {
                System.Windows.Forms.MessageBox.Show(Resources.SaveDocDialog_OnSave_NameErr, StringResource.SystemTip);
                return;
            }
            foreach (Talsarix.WebClient.Http.ICatalogElement element in this.resourceSelectControl1.currentList)
                if (element.name == name && element.type != Talsarix.WebClient.CatalogElementType.RPT_REPORT.ToString() && element.type != Talsarix.WebClient.CatalogElementType.QUESTION.ToString())
                {
                    System.Windows.Forms.MessageBox.Show(Resources.SaveDocDialog_OnSave_HasSameName, StringResource.SystemTip);
                    return;
                }
            if (this.resourceSelectControl1.selectNode == null)
            {
                System.Windows.Forms.MessageBox.Show(Resources.SaveDocDialog_OnSave_MustSelectDir, StringResource.SystemTip);
                return;
            }
            this.selectNode = this.resourceSelectControl1.selectNode;
            this.resName = name;
            this.resDesc = this.textBoxDesc.Text.Trim();
            // FindByName searches only the list items, which hold folders and report or question
            // elements, so a same-named report or question leads to the overwrite prompt rather
            // than an error.
            this.overwriteNode = this.resourceSelectControl1.FindByName(this.resName);
            if (this.overwriteNode != null)
            {
                // Answering No returns without setting DialogResult, so the dialog stays open
                // while the result fields keep the values just set.
                if (System.Windows.Forms.MessageBox.Show(Resources.SaveDocDialog_OnSave_TipOverwrite, StringResource.SystemTip, System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                {
                    this.DialogResult = System.Windows.Forms.DialogResult.OK;
                    return;
                }
                return;
            }
            // Setting DialogResult on a modal form closes it and returns this value from
            // ShowDialog.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void buttonCancelClick(object sender, EventArgs e)
        {
            // buttonCancel also carries DialogResult.Cancel and is the form's CancelButton, so the
            // Escape key closes the dialog the same way.
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        public WordAddInBase.Tree.AsyncTreeNode getSelectNode()
        {
            return this.selectNode;
        }

        /// <summary>
        /// Every path leaves selectNode null. The name box is disabled when a node of either space
        /// type is selected and enabled for any other node.
        /// </summary>
        private void doAfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            WordAddInBase.Tree.AsyncTreeNode node = (WordAddInBase.Tree.AsyncTreeNode)e.Node;
            if (node.NodeType.Equals(Talsarix.WebClient.CatalogElementType.MY_SPACE.ToString()) || node.NodeType.Equals(Talsarix.WebClient.CatalogElementType.MY_SELF_SPACE.ToString()))
            {
                this.selectNode = node;
                this.textBoxName.Enabled = false;
                if (node.NodeType.Equals(Talsarix.WebClient.CatalogElementType.RPT_REPORT.ToString()) || node.NodeType.Equals(Talsarix.WebClient.CatalogElementType.QUESTION.ToString()))
                {
                    this.textBoxName.Enabled = false;
                }
            }
            else
            {
                this.textBoxName.Enabled = true;
            }
            this.selectNode = null;
        }

        private void SaveDocDialog_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Focusing either text box puts the OK button back into save mode, so pressing Enter after
        /// typing saves instead of opening a folder.
        /// </summary>
        private void textBoxName_Enter(object sender, EventArgs e)
        {
            this.buttonOK.Text = Resources.Save;
        }

        private void textBoxDesc_Enter(object sender, EventArgs e)
        {
            this.buttonOK.Text = Resources.Save;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SaveDocDialog));
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.fileNameLabel = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxDesc = new System.Windows.Forms.TextBox();
            this.resourceSelectControl1 = new SeldeRia.ResourceSelectControl();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOKClick);
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancelClick);
            // 
            // textBoxName
            // 
            resources.ApplyResources(this.textBoxName, "textBoxName");
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Enter += new System.EventHandler(this.textBoxName_Enter);
            // 
            // fileNameLabel
            // 
            resources.ApplyResources(this.fileNameLabel, "fileNameLabel");
            this.fileNameLabel.Name = "fileNameLabel";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // textBoxDesc
            // 
            resources.ApplyResources(this.textBoxDesc, "textBoxDesc");
            this.textBoxDesc.Name = "textBoxDesc";
            this.textBoxDesc.Enter += new System.EventHandler(this.textBoxDesc_Enter);
            // 
            // resourceSelectControl1
            // 
            resources.ApplyResources(this.resourceSelectControl1, "resourceSelectControl1");
            this.resourceSelectControl1.Name = "resourceSelectControl1";
            // 
            // SaveDocDialog
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.resourceSelectControl1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.fileNameLabel);
            this.Controls.Add(this.textBoxDesc);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MinimizeBox = false;
            this.Name = "SaveDocDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.SaveDocDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
