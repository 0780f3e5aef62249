/*
 * Lists the report's charts and returns the chosen one as a ChartInfo holding its id and its
 * position in the list. Setting Charts fills the list in array order and selects the first item,
 * so list index i is always _charts[i]. OK or a double click closes with OK only when an item is
 * selected, and ChartIndex is read afterwards.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Talsarix.WebClient.Http;
using Talsarix.WebClient.Util;
using WordAddInBase.Tree;

namespace WordAddInBase
{
    /// <summary>
    /// 从报表的图形中选择一个。ChartIndex 为所选图形的 id 和它在列表中的序号。
    /// </summary>
    public class ChartSelectForm : FormBase
    {
        private IChartBO[] _charts = new IChartBO[0];
        private ListBox listCharts;
        private Button buttonOK;
        private Button buttonCancel;

        public ChartSelectForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 可选的图形，第一个默认选中
        /// </summary>
        public IChartBO[] Charts
        {
            set
            {
                _charts = value ?? new IChartBO[0];
                listCharts.Items.Clear();
                for (int i = 0; i < _charts.Length; i++)
                {
                    string name = _charts[i].name;
                    // A chart without a name shows as the chart type text plus its 1-based
                    // position, e.g. the third chart, if unnamed, ends in 3.
                    listCharts.Items.Add(string.IsNullOrEmpty(name) ? Resources.Type_Chart + (i + 1) : name);
                }
                if (listCharts.Items.Count > 0)
                {
                    listCharts.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// 所选的图形；没有选中时为 null
        /// </summary>
        public ChartInfo ChartIndex
        {
            get
            {
                int index = listCharts.SelectedIndex;
                // SelectedIndex is -1 when nothing is selected, so this gives null instead of
                // reading past the array.
                if (index < 0 || index >= _charts.Length)
                {
                    return null;
                }
                // Index is the 0-based list position, which is also the chart's position in
                // _charts.
                return new ChartInfo { ID = _charts[index].id, Index = index };
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // With no selection the dialog stays open and its result is left unset.
            if (listCharts.SelectedIndex < 0)
            {
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void listCharts_DoubleClick(object sender, EventArgs e)
        {
            // A double click goes through the same selection check as OK.
            buttonOK_Click(sender, e);
        }

        private void InitializeComponent()
        {
            this.listCharts = new ListBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();

            this.listCharts.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listCharts.IntegralHeight = false;
            this.listCharts.Location = new Point(12, 12);
            this.listCharts.Name = "listCharts";
            this.listCharts.Size = new Size(296, 200);
            this.listCharts.DoubleClick += new EventHandler(this.listCharts_DoubleClick);

            this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOK.Location = new Point(152, 222);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 25);
            this.buttonOK.Text = Resources.OK;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);

            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(233, 222);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 25);
            this.buttonCancel.Text = Resources.Cancel;

            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.BackColor = GlobalConfig.DialogBackColor;
            this.ClientSize = new Size(320, 259);
            this.Controls.Add(this.listCharts);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChartSelectForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "选择图形";
            this.ResumeLayout(false);
        }
    }
}
