namespace WordAddInBase.Tree
{
    partial class CalculateRuleForm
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CalculateRuleForm));
            this.row = new System.Windows.Forms.TextBox();
            this.rowLabel = new System.Windows.Forms.Label();
            this.columnLabel = new System.Windows.Forms.Label();
            this.column = new System.Windows.Forms.TextBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.parameterRadio = new System.Windows.Forms.RadioButton();
            this.parameterComboBox = new Talsarix.WebClient.Util.TalsarixComboBox();
            this.parameterLabel = new System.Windows.Forms.Label();
            this.gridRadio = new System.Windows.Forms.RadioButton();
            this.groupBoxParam = new System.Windows.Forms.GroupBox();
            this.groupBoxGrid = new System.Windows.Forms.GroupBox();
            this.checkBoxCol = new System.Windows.Forms.CheckBox();
            this.checkBoxRow = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.groupBoxParam.SuspendLayout();
            this.groupBoxGrid.SuspendLayout();
            this.SuspendLayout();
            // 
            // row
            // 
            resources.ApplyResources(this.row, "row");
            this.row.Name = "row";
            // 
            // rowLabel
            // 
            resources.ApplyResources(this.rowLabel, "rowLabel");
            this.rowLabel.Name = "rowLabel";
            // 
            // columnLabel
            // 
            resources.ApplyResources(this.columnLabel, "columnLabel");
            this.columnLabel.Name = "columnLabel";
            // 
            // column
            // 
            resources.ApplyResources(this.column, "column");
            this.column.Name = "column";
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
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancelClick);
            // 
            // parameterRadio
            // 
            resources.ApplyResources(this.parameterRadio, "parameterRadio");
            this.parameterRadio.Name = "parameterRadio";
            this.parameterRadio.UseVisualStyleBackColor = true;
            this.parameterRadio.CheckedChanged += new System.EventHandler(this.CheckedChanged);
            // 
            // parameterComboBox
            // 
            resources.ApplyResources(this.parameterComboBox, "parameterComboBox");
            this.parameterComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.parameterComboBox.FormattingEnabled = true;
            this.parameterComboBox.Name = "parameterComboBox";
            // 
            // parameterLabel
            // 
            resources.ApplyResources(this.parameterLabel, "parameterLabel");
            this.parameterLabel.Name = "parameterLabel";
            // 
            // gridRadio
            // 
            resources.ApplyResources(this.gridRadio, "gridRadio");
            this.gridRadio.Checked = true;
            this.gridRadio.Name = "gridRadio";
            this.gridRadio.TabStop = true;
            this.gridRadio.UseVisualStyleBackColor = true;
            this.gridRadio.CheckedChanged += new System.EventHandler(this.CheckedChanged);
            // 
            // groupBoxParam
            // 
            resources.ApplyResources(this.groupBoxParam, "groupBoxParam");
            this.groupBoxParam.Controls.Add(this.parameterComboBox);
            this.groupBoxParam.Controls.Add(this.parameterLabel);
            this.groupBoxParam.Name = "groupBoxParam";
            this.groupBoxParam.TabStop = false;
            // 
            // groupBoxGrid
            // 
            resources.ApplyResources(this.groupBoxGrid, "groupBoxGrid");
            this.groupBoxGrid.Controls.Add(this.checkBoxCol);
            this.groupBoxGrid.Controls.Add(this.checkBoxRow);
            this.groupBoxGrid.Controls.Add(this.column);
            this.groupBoxGrid.Controls.Add(this.columnLabel);
            this.groupBoxGrid.Controls.Add(this.rowLabel);
            this.groupBoxGrid.Controls.Add(this.row);
            this.groupBoxGrid.Name = "groupBoxGrid";
            this.groupBoxGrid.TabStop = false;
            // 
            // checkBoxCol
            // 
            resources.ApplyResources(this.checkBoxCol, "checkBoxCol");
            this.checkBoxCol.Name = "checkBoxCol";
            this.checkBoxCol.UseVisualStyleBackColor = true;
            this.checkBoxCol.CheckedChanged += new System.EventHandler(this.checkBoxCol_CheckedChanged);
            // 
            // checkBoxRow
            // 
            resources.ApplyResources(this.checkBoxRow, "checkBoxRow");
            this.checkBoxRow.Name = "checkBoxRow";
            this.checkBoxRow.UseVisualStyleBackColor = true;
            this.checkBoxRow.CheckedChanged += new System.EventHandler(this.checkBoxRow_CheckedChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // linkLabel1
            // 
            resources.ApplyResources(this.linkLabel1, "linkLabel1");
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.TabStop = true;
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // CalculateRuleForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.parameterRadio);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.gridRadio);
            this.Controls.Add(this.groupBoxGrid);
            this.Controls.Add(this.groupBoxParam);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "CalculateRuleForm";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.CalculateRuleForm_Load);
            this.groupBoxParam.ResumeLayout(false);
            this.groupBoxParam.PerformLayout();
            this.groupBoxGrid.ResumeLayout(false);
            this.groupBoxGrid.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.TextBox row;
        private System.Windows.Forms.Label rowLabel;
        private System.Windows.Forms.Label columnLabel;
        private System.Windows.Forms.TextBox column;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.RadioButton parameterRadio;
        private System.Windows.Forms.ComboBox parameterComboBox;
        private System.Windows.Forms.Label parameterLabel;
        private System.Windows.Forms.RadioButton gridRadio;
        private System.Windows.Forms.GroupBox groupBoxParam;
        private System.Windows.Forms.GroupBox groupBoxGrid;
        private System.Windows.Forms.CheckBox checkBoxCol;
        private System.Windows.Forms.CheckBox checkBoxRow;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.LinkLabel linkLabel1;
    }
}
