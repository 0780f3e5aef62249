/*
 * Edits one column width in pixels through a spinner limited to 0 to 2000, where 0 means no width
 * is set; OK and Cancel close through their DialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Talsarix.WebClient.Util;

namespace WordAddInBase
{
    /// <summary>
    /// 设置列宽（像素）。0 表示不设置列宽。
    /// </summary>
    public class ColWidthForm : FormBase
    {
        private Label labelWidth;
        private NumericUpDown numericWidth;
        private Button buttonOK;
        private Button buttonCancel;

        public ColWidthForm()
        {
            InitializeComponent();
        }

        public int ColWidth
        {
            get { return (int)numericWidth.Value; }
            // Out-of-range values are clamped, e.g. 3000 becomes 2000 and -5 becomes 0, since
            // NumericUpDown throws on a value outside its range.
            set { numericWidth.Value = Math.Max(numericWidth.Minimum, Math.Min(numericWidth.Maximum, value)); }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Selecting the whole text lets typing replace the shown width at once.
            numericWidth.Select(0, numericWidth.Text.Length);
            numericWidth.Focus();
        }

        private void InitializeComponent()
        {
            this.labelWidth = new Label();
            this.numericWidth = new NumericUpDown();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.numericWidth)).BeginInit();
            this.SuspendLayout();

            this.labelWidth.AutoSize = true;
            this.labelWidth.Location = new Point(15, 19);
            this.labelWidth.Name = "labelWidth";
            this.labelWidth.Text = "列宽(像素)：";

            this.numericWidth.Location = new Point(100, 15);
            this.numericWidth.Maximum = 2000;
            this.numericWidth.Minimum = 0;
            this.numericWidth.Name = "numericWidth";
            this.numericWidth.Size = new Size(120, 21);

            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(64, 52);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 25);
            this.buttonOK.Text = Resources.OK;

            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(145, 52);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 25);
            this.buttonCancel.Text = Resources.Cancel;

            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.BackColor = GlobalConfig.DialogBackColor;
            this.ClientSize = new Size(240, 90);
            this.Controls.Add(this.labelWidth);
            this.Controls.Add(this.numericWidth);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ColWidthForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = Resources.PopupMenu_SetColWidth;
            ((System.ComponentModel.ISupportInitialize)(this.numericWidth)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
