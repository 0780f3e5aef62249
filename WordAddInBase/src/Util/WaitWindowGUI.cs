/*
 * A window without a control box that shows a message label above a progress bar with Maximum 100.
 * SetMessage scales a fraction onto the bar, and Cancel closes the window with a Cancel result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WordAddInBase.Util
{
    /// <summary>
    /// WaitWindow 的窗口：一行提示信息和一个进度条（进度为 0 到 1 的比例）。
    /// 工作方法由 WaitWindow 在调用线程上执行，窗口只负责显示。
    /// </summary>
    public class WaitWindowGUI : Form
    {
        private Label messageLabel;
        private ProgressBar progressBar;

        public WaitWindowGUI(WaitWindow parent)
        {
            InitializeComponent();
        }

        /// <summary>
        /// 提示信息
        /// </summary>
        public Label MessageLabel
        {
            get { return messageLabel; }
        }

        /// <summary>
        /// 设置提示信息和进度
        /// </summary>
        public void SetMessage(string msg, double percent)
        {
            messageLabel.Text = msg;
            SetMessage(percent);
        }

        /// <summary>
        /// 设置进度，percent 为 0 到 1 的比例
        /// </summary>
        public void SetMessage(double percent)
        {
            // NaN is turned into 0 first, because Math.Min and Math.Max pass NaN through and the
            // cast would not give a usable bar value.
            if (double.IsNaN(percent))
            {
                percent = 0;
            }
            // Clamps to 0..1 and scales to the bar's Maximum: 0.456 gives 46, 1.7 gives 100 and
            // -0.2 gives 0.
            progressBar.Value = (int)Math.Round(Math.Max(0, Math.Min(1, percent)) * progressBar.Maximum);
        }

        /// <summary>
        /// 取消：关闭窗口
        /// </summary>
        public void Cancel()
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void InitializeComponent()
        {
            this.messageLabel = new Label();
            this.progressBar = new ProgressBar();
            this.SuspendLayout();

            this.messageLabel.AutoEllipsis = true;
            this.messageLabel.Location = new Point(15, 15);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new Size(330, 36);
            this.messageLabel.TextAlign = ContentAlignment.MiddleLeft;

            this.progressBar.Location = new Point(15, 58);
            this.progressBar.Maximum = 100;
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new Size(330, 16);

            this.BackColor = Talsarix.WebClient.Util.GlobalConfig.DialogBackColor;
            this.ClientSize = new Size(360, 90);
            this.ControlBox = false;
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "WaitWindowGUI";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = Resources.WaitWindow_Doing;
            this.ResumeLayout(false);
        }
    }
}
