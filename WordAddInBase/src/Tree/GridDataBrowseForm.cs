/*
 * Fills a read-only grid from a Table and returns one chosen cell. RowIndex and ColIndex hold
 * 1-based positions both on entry and on exit: OnShown turns them into 0-based grid positions, and
 * Accept turns the current cell back. OK and a double-click on a data cell both go through Accept.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Talsarix.WebClient;
using Talsarix.WebClient.Data;
using Talsarix.WebClient.Util;

namespace WordAddInBase.Tree
{
    /// <summary>
    /// 浏览报表数据并选定一个单元格。RowIndex、ColIndex 从 1 开始，行只计数据行（不含表头）。
    /// 打开时定位到 RowIndex、ColIndex 所指的单元格；确定或双击单元格后为所选单元格的位置。
    /// </summary>
    public class GridDataBrowseForm : FormBase
    {
        private DataGridView dataGridView;
        private Label labelPosition;
        private Button buttonOK;
        private Button buttonCancel;

        public GridDataBrowseForm(Table dataTable)
        {
            InitializeComponent();
            // Runs after InitializeComponent because it needs the grid that call creates.
            DataTableUtil.InitGridView(this.dataGridView, dataTable);
        }

        public int RowIndex { get; set; }

        public int ColIndex { get; set; }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            int row = RowIndex - 1;
            int col = ColIndex - 1;
            // Unset or out-of-range indexes leave the grid's default current cell. For example,
            // RowIndex 0 gives row -1, which is skipped.
            if (row >= 0 && row < dataGridView.RowCount && col >= 0 && col < dataGridView.ColumnCount)
            {
                dataGridView.CurrentCell = dataGridView[col, row];
            }
            ShowPosition();
        }

        private void ShowPosition()
        {
            DataGridViewCell cell = dataGridView.CurrentCell;
            // Shows 1-based numbers: grid row 0, column 2 appears as 行：1 列：3.
            labelPosition.Text = cell == null ? string.Empty : string.Format("行：{0}  列：{1}", cell.RowIndex + 1, cell.ColumnIndex + 1);
        }

        private void dataGridView_CurrentCellChanged(object sender, EventArgs e)
        {
            ShowPosition();
        }

        private void dataGridView_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header cells report an index of -1, so double-clicking a header does not accept.
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                Accept();
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            Accept();
        }

        private void Accept()
        {
            DataGridViewCell cell = dataGridView.CurrentCell;
            // With no current cell, for example in an empty grid, OK does nothing and the dialog
            // stays open.
            if (cell == null)
            {
                return;
            }
            RowIndex = cell.RowIndex + 1;
            ColIndex = cell.ColumnIndex + 1;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void InitializeComponent()
        {
            this.dataGridView = new DataGridView();
            this.labelPosition = new Label();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            this.SuspendLayout();

            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.dataGridView.BackgroundColor = SystemColors.Window;
            this.dataGridView.Location = new Point(12, 12);
            this.dataGridView.MultiSelect = false;
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.ReadOnly = true;
            this.dataGridView.RowHeadersWidth = 50;
            this.dataGridView.SelectionMode = DataGridViewSelectionMode.CellSelect;
            this.dataGridView.Size = new Size(576, 330);
            this.dataGridView.CurrentCellChanged += new EventHandler(this.dataGridView_CurrentCellChanged);
            this.dataGridView.CellDoubleClick += new DataGridViewCellEventHandler(this.dataGridView_CellDoubleClick);

            this.labelPosition.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.labelPosition.AutoSize = true;
            this.labelPosition.Location = new Point(12, 358);
            this.labelPosition.Name = "labelPosition";

            this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOK.Location = new Point(432, 352);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 25);
            this.buttonOK.Text = Resources.OK;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);

            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(513, 352);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 25);
            this.buttonCancel.Text = Resources.Cancel;

            this.CancelButton = this.buttonCancel;
            this.BackColor = GlobalConfig.DialogBackColor;
            this.ClientSize = new Size(600, 389);
            this.Controls.Add(this.dataGridView);
            this.Controls.Add(this.labelPosition);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.MinimizeBox = false;
            this.Name = "GridDataBrowseForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = Resources.CalculateRuleForm_LocateCell;
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
