namespace Talsarix.WebClient.Forms
{
    partial class ServerConfigControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServerConfigControl));
            this.textBoxTimeOut = new System.Windows.Forms.TextBox();
            this.textBoxReadWriteTimeOut = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonPluginConfig = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.ListenOnSheetChange = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.talsarixComboBoxLanguage = new Talsarix.WebClient.Util.TalsarixComboBox();
            this.loginControl1 = new LoginControl();
            this.comboBoxAuth = new Talsarix.WebClient.Util.TalsarixComboBox();
            this.SuspendLayout();
            // 
            // textBoxTimeOut
            // 
            resources.ApplyResources(this.textBoxTimeOut, "textBoxTimeOut");
            this.textBoxTimeOut.Name = "textBoxTimeOut";
            // 
            // textBoxReadWriteTimeOut
            // 
            resources.ApplyResources(this.textBoxReadWriteTimeOut, "textBoxReadWriteTimeOut");
            this.textBoxReadWriteTimeOut.Name = "textBoxReadWriteTimeOut";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // buttonPluginConfig
            // 
            resources.ApplyResources(this.buttonPluginConfig, "buttonPluginConfig");
            this.buttonPluginConfig.Name = "buttonPluginConfig";
            this.buttonPluginConfig.UseVisualStyleBackColor = true;
            this.buttonPluginConfig.Click += new System.EventHandler(this.buttonPluginConfig_Click);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // ListenOnSheetChange
            // 
            resources.ApplyResources(this.ListenOnSheetChange, "ListenOnSheetChange");
            this.ListenOnSheetChange.Name = "ListenOnSheetChange";
            this.ListenOnSheetChange.UseVisualStyleBackColor = true;
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // talsarixComboBoxLanguage
            // 
            resources.ApplyResources(this.talsarixComboBoxLanguage, "talsarixComboBoxLanguage");
            this.talsarixComboBoxLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.talsarixComboBoxLanguage.FormattingEnabled = true;
            this.talsarixComboBoxLanguage.Name = "talsarixComboBoxLanguage";
            // 
            // loginControl1
            // 
            resources.ApplyResources(this.loginControl1, "loginControl1");
            this.loginControl1.Name = "loginControl1";
            // 
            // comboBoxAuth
            // 
            resources.ApplyResources(this.comboBoxAuth, "comboBoxAuth");
            this.comboBoxAuth.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxAuth.FormattingEnabled = true;
            this.comboBoxAuth.Name = "comboBoxAuth";
            this.comboBoxAuth.SelectedIndexChanged += new System.EventHandler(this.comboBoxAuth_SelectedIndexChanged);
            this.comboBoxAuth.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.comboBoxAuth_Format);
            // 
            // ServerConfigControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.talsarixComboBoxLanguage);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.ListenOnSheetChange);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.loginControl1);
            this.Controls.Add(this.comboBoxAuth);
            this.Controls.Add(this.buttonPluginConfig);
            this.Controls.Add(this.textBoxTimeOut);
            this.Controls.Add(this.textBoxReadWriteTimeOut);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Name = "ServerConfigControl";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private LoginControl loginControl1;
        private System.Windows.Forms.TextBox textBoxTimeOut;
        private System.Windows.Forms.TextBox textBoxReadWriteTimeOut;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonPluginConfig;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckBox ListenOnSheetChange;
        private Talsarix.WebClient.Util.TalsarixComboBox comboBoxAuth;
        private System.Windows.Forms.Label label5;
        private Talsarix.WebClient.Util.TalsarixComboBox talsarixComboBoxLanguage;
    }
}
