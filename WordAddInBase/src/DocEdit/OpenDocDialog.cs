/*
 * A modal dialog lets the user pick a catalog element in a resource picker and accept it with OK,
 * Enter or a double-click. Each route runs Open. Open stores the pick and rejects a null one. For
 * document and URL-link elements, Open asks the server for the original file name and checks its
 * ending against the configured extensions. Only a pick that passes sets DialogResult to OK, and
 * callers then read selectResource.
 */
using System;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Talsarix.WebClient;
using Talsarix.WebClient.Http;
using Talsarix.WebClient.Util;

namespace WordAddInBase.DocEdit
{
	/// <summary>
	/// Lets the user pick a server resource. DialogResult becomes OK only for a pick that passes
	/// the checks.
	/// </summary>
	public class OpenDocDialog : FormBase
	{
        /// <summary>
        /// Read this only after the dialog returns OK, because a rejected pick also stays here.
        /// </summary>
        public ICatalogElement selectResource;
        private WebConnect addInStatus;
        private ConfigInfo configInfo;
        private System.ComponentModel.IContainer components;
        private Button buttonOK;
        private Button buttonCancel;
        private SeldeRia.ResourceSelectControl resourceSelectControl1;
        
        public OpenDocDialog(WebConnect status, ConfigInfo configInfo)
		{
			InitializeComponent();
            this.addInStatus = status;
            // The picker and the server call in Open use the same connection.
            resourceSelectControl1.Init(status);
            this.configInfo = configInfo;
            // A double-click takes the same checks as the OK button.
            resourceSelectControl1.ResItemDoubleClick += new SeldeRia.ResItemDoubleClickDelegate(resourceSelectControl1_ResItemDoubleClick);            
		}

        void resourceSelectControl1_ResItemDoubleClick(object sender, ICatalogElement ele)
        {
            Open(ele);
        }

        private void Open(ICatalogElement ele)
        {
            // The pick is stored even when it is rejected below.
            selectResource = ele;            
            if (selectResource == null)
            {
                MessageBox.Show(Resources.OpenDocDialog_MustSelectReport, StringResource.SystemTip);
                return;
            }
            // Only documents and URL links get the extension check. Other element types are
            // accepted as they are.
            if (ele.type.Equals(CatalogElementType.Document.ToString()) || ele.type.Equals(CatalogElementType.UrlLink.ToString()))
            {
                // Fetches the original file name from the server.
                JObject rs = RemoteInvoker.InvokeMethod<JObject>(addInStatus, "UrlLinkService", "getFileResource", ele.id);
                string name = rs.Value<string>("orgname");
                bool extensionMatches = false;
                // An empty extension list leaves extensionMatches false, so it rejects every
                // document and URL link.
                string[] extNames = configInfo.getExtNames().ToArray();
                foreach (string extName in extNames)
                {
                    // EndsWith here is case-sensitive, so ".DOCX" does not match ".docx".
                    if (name.EndsWith(extName))
                    {
                        extensionMatches = true;
                        break;
                    }
                }
                if (!extensionMatches)
                {
                    MessageBox.Show(Resources.OpenDocDialog_Open_NotSupportType, StringResource.SystemTip);
                    return;
                }                
            }            
            // In a modal dialog, setting this closes it.
            this.DialogResult = DialogResult.OK;
        }

		private void buttonOKClick(object sender, EventArgs e)
		{
			Open(resourceSelectControl1.SelectResouce);
		}
		
		void buttonCancelClick(object sender, EventArgs e)
		{
			// The button's own DialogResult is already Cancel, so this line sets the same value
			// again.
			this.DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// The designer container is disposed only on an explicit dispose, not from a finalizer.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// AcceptButton sends Enter through the OK checks, and CancelButton lets Escape close the
		/// dialog with Cancel.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OpenDocDialog));
			this.buttonOK = new Button();
			this.buttonCancel = new Button();
			this.resourceSelectControl1 = new SeldeRia.ResourceSelectControl();
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			resources.ApplyResources(this.buttonOK, "buttonOK");
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new EventHandler(this.buttonOKClick);
			// 
			// buttonCancel
			// 
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new EventHandler(this.buttonCancelClick);
			// 
			// resourceSelectControl1
			// 
			resources.ApplyResources(this.resourceSelectControl1, "resourceSelectControl1");
			this.resourceSelectControl1.Name = "resourceSelectControl1";
			// 
			// OpenDocDialog
			// 
			this.AcceptButton = this.buttonOK;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.Controls.Add(this.resourceSelectControl1);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.MinimizeBox = false;
			this.Name = "OpenDocDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
		}
	}
}
