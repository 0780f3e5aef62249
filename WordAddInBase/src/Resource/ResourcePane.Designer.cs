namespace WordAddInBase.Resource
{
    partial class ResourcePane
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResourcePane));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.systemResourceTree = new System.Windows.Forms.TreeView();
            this.catalogImageList = new System.Windows.Forms.ImageList(this.components);
            this.textBoxResName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.systemResourceTabPage = new System.Windows.Forms.TabPage();
            this.importReportTabPage = new System.Windows.Forms.TabPage();
            this.importResourceTree = new System.Windows.Forms.TreeView();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.tabControl1.SuspendLayout();
            this.systemResourceTabPage.SuspendLayout();
            this.importReportTabPage.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.systemResourceTree);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.panel2);
            this.splitContainer1.Panel2.Controls.Add(this.panel1);
            // 
            // systemResourceTree
            // 
            resources.ApplyResources(this.systemResourceTree, "systemResourceTree");
            this.systemResourceTree.HideSelection = false;
            this.systemResourceTree.ImageList = this.catalogImageList;
            this.systemResourceTree.Name = "systemResourceTree";
            // 
            // catalogImageList
            // 
            this.catalogImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(this.catalogImageList, "catalogImageList");
            this.catalogImageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // textBoxResName
            // 
            resources.ApplyResources(this.textBoxResName, "textBoxResName");
            this.textBoxResName.Name = "textBoxResName";
            this.textBoxResName.ReadOnly = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridView1.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            resources.ApplyResources(this.dataGridView1, "dataGridView1");
            this.dataGridView1.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.dataGridView1.MultiSelect = false;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowTemplate.Height = 23;
            // 
            // tabControl1
            // 
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Controls.Add(this.systemResourceTabPage);
            this.tabControl1.Controls.Add(this.importReportTabPage);
            this.tabControl1.ImageList = this.catalogImageList;
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // systemResourceTabPage
            // 
            this.systemResourceTabPage.Controls.Add(this.splitContainer1);
            resources.ApplyResources(this.systemResourceTabPage, "systemResourceTabPage");
            this.systemResourceTabPage.Name = "systemResourceTabPage";
            this.systemResourceTabPage.UseVisualStyleBackColor = true;
            // 
            // importReportTabPage
            // 
            this.importReportTabPage.Controls.Add(this.importResourceTree);
            resources.ApplyResources(this.importReportTabPage, "importReportTabPage");
            this.importReportTabPage.Name = "importReportTabPage";
            this.importReportTabPage.UseVisualStyleBackColor = true;
            // 
            // importResourceTree
            // 
            resources.ApplyResources(this.importResourceTree, "importResourceTree");
            this.importResourceTree.HideSelection = false;
            this.importResourceTree.ImageList = this.catalogImageList;
            this.importResourceTree.Name = "importResourceTree";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.textBoxResName);
            this.panel1.Controls.Add(this.label1);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.dataGridView1);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // ResourcePane
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl1);
            this.Name = "ResourcePane";
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.tabControl1.ResumeLayout(false);
            this.systemResourceTabPage.ResumeLayout(false);
            this.importReportTabPage.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ImageList catalogImageList;
        public System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage systemResourceTabPage;
        private System.Windows.Forms.TabPage importReportTabPage;
        private System.Windows.Forms.TreeView systemResourceTree;
        private System.Windows.Forms.TreeView importResourceTree;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxResName;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel1;
    }
}
