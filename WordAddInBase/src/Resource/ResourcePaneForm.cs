/*
 * Shows a ResourcePane in a topmost window pinned to the right edge of the working area, and
 * passes the form's closing on to doClosingEvent subscribers. The constructor applies the designer
 * layout, then sizes, places and fills the pane, and sets the title and back colour last.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Talsarix.Core;
using Talsarix.WebClient;
using Talsarix.WebClient.Util;

namespace WordAddInBase.Resource
{
    public class ResourcePaneForm : FormBase
    {
        public event doClosingEventHandler doClosingEvent;

        public ResourcePane resPane;

        private IContainer components;

        public ResourcePaneForm(WebConnect addInStatus)
        {
            InitializeComponent();
            // Must follow InitializeComponent, because the pane's size and the form's position are
            // computed from the form's Width and Height.
            initResourcePane(addInStatus);
            this.FormClosing += new FormClosingEventHandler(doClosing);
            this.Text = ResourceService.GetString("ResourcePaneForm.Text", "Talsarix");
            this.BackColor = GlobalConfig.DialogBackColor;
        }

        private void doClosing(object sender, FormClosingEventArgs e)
        {
            // Subscribers get no sender or arguments, so they cannot see or cancel the close.
            doClosingEvent();
        }
        public ResourcePane getResourcePane()
        {
            return resPane;
        }
        private void initResourcePane(WebConnect addInStatus)
        {
            resPane = new ResourcePane();
            //不要改Size
            resPane.Width = this.Width - 8;
            resPane.Height = this.Height - 32;
            this.Controls.Add(resPane);

            //固定右对齐
            var screen = Screen.GetWorkingArea(this);
            // Puts the form's right edge at the working area's right edge, e.g. 1920 wide from
            // x = 0 with a 408-wide form gives x = 1512.
            int x = screen.Right - this.Width;
            int y = 120;
            this.Location = new System.Drawing.Point(x, y);

            resPane.addInStatus = addInStatus;
            // The connection is assigned before InitTree so that the tree can be built with it.
            resPane.InitTree();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ResourcePaneForm));
            this.SuspendLayout();
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.MaximizeBox = false;
            this.Name = "ResourcePaneForm";
            this.TopMost = true;
            this.ResumeLayout(false);
        }

        public delegate void doClosingEventHandler();

    }
}
