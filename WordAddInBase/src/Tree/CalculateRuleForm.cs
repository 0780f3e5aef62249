/*
 * Dialog that builds a CalculateRule, which is either a cell position in dataTable or a report
 * parameter picked from a drop-down. For an existing rule, the constructor loads the row and
 * column; a non-positive stored index means counting from the end, and it is shown as a positive
 * number with the matching check box ticked. The check box handlers and the link to
 * GridDataBrowseForm switch between the two counting directions with one formula, using the
 * table's row, header and column counts. After the dialog closes with OK, which needs
 * isInputCorrect to pass, the caller reads the result from getCalculateRule.
 */
using System;
using Talsarix.WebClient.Data;
using Talsarix.WebClient.Util;
using NLog;
using System.Windows.Forms;
using WordAddInBase.Resource;
using Talsarix.WebClient;

namespace WordAddInBase.Tree
{
    public partial class CalculateRuleForm : FormBase
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Supplies RowCount, HeadRowCount and ColCount for every switch between counting from the
        /// start and from the end. It is assigned before the constructor ticks any check box,
        /// because those ticks run the handlers that read it.
        /// </summary>
        public Table dataTable;

        /// <summary>
        /// Set only by getCalculateRule, and only in parameter mode; in grid mode it keeps its
        /// previous value.
        /// </summary>
        public Parameter SelectParam { get; set; }

        public CalculateRuleForm(AsyncTreeNode reportNode, AsyncTreeNode ruleNode, Parameter[] reportParams, Table dataTable)
        {
            // Callers may set this to true after construction; CalculateRuleForm_Load reads it to
            // switch the dialog to parameter mode.
            IsEditParam = false;
            this.dataTable = dataTable;
            InitializeComponent();
            
            ParamValue defaultParamValue = null;
            // The first parameter becomes the default selection, unless one has an id equal to the
            // rule's parameterName, in which case that one is selected. A null array adds nothing.
            foreach (Parameter param in reportParams ?? new Parameter[0])
            {
                ParamValue paramValue = new ParamValue(param);
                if (defaultParamValue == null)
                {
                    defaultParamValue = paramValue;
                }
                parameterComboBox.Items.Add(paramValue);
                if (ruleNode != null && ruleNode.Rule != null && StringUtil.equals(ruleNode.Rule.parameterName, param.id))
                {
                    defaultParamValue = paramValue;
                }
            }
            if (defaultParamValue != null)
            {
                parameterComboBox.SelectedItem = defaultParamValue;
            }
            if (ruleNode != null && ruleNode.Rule != null)
            {
                //设置计算方式设置所选中的单元格
                if (ruleNode.Rule.rowIndex > 0)
                    row.Text = Convert.ToString(ruleNode.Rule.rowIndex);
                else
                {
                    // With RowCount 10, HeadRowCount 2 and rowIndex -3, this gives -3 + 10 + 1 - 2
                    // = 6. Ticking the box below turns 6 into 10 - 2 + 1 - 6 = 3, so the text
                    // shows 3 and getCalculateRule later returns -3.
                    int rowIndex = ruleNode.Rule.rowIndex + dataTable.RowCount + 1 - this.dataTable.HeadRowCount;
                    row.Text = Convert.ToString(rowIndex);
                    // This raises CheckedChanged only because the box starts unticked; the handler
                    // then rewrites row.Text.
                    checkBoxRow.Checked = true;
                }

                if (ruleNode.Rule.columnIndex > 0)
                    column.Text = Convert.ToString(ruleNode.Rule.columnIndex);
                else
                {
                    // This works the same way as the row. For example, with ColCount 6 and
                    // columnIndex -2, this gives 5, and checkBoxCol_CheckedChanged turns it into 2.
                    int colIndex = ruleNode.Rule.columnIndex + dataTable.ColCount + 1;
                    column.Text = Convert.ToString(colIndex);
                    checkBoxCol.Checked = true;
                }

                // gridRadio is already checked by the designer, so only the parameter branch
                // raises CheckedChanged, which updates the group boxes and the title. Both radios
                // sit directly on the form, so checking one unchecks the other.
                if (ruleNode.Rule.type == CalculateRuleType.GRID)
                {
                    gridRadio.Checked = true;
                }
                else if (ruleNode.Rule.type == CalculateRuleType.PARAMETER)
                {
                    parameterRadio.Checked = true;
                }
            }

            // Only digits and backspace (character code 8) can be typed into either box.
            row.KeyPress += new KeyPressEventHandler(textBox_page_KeyPress);
            column.KeyPress += new KeyPressEventHandler(textBox_page_KeyPress);
            linkLabel1.Text = reportNode.NodeAlias;
            this.Load += new EventHandler(CalculateRuleForm_Load);

            BackColor = GlobalConfig.DialogBackColor;

            // With no parameters, the user cannot choose parameter mode.
            if (reportParams == null || reportParams.Length == 0)
            {
                groupBoxParam.Enabled = false;
                parameterRadio.Enabled = false;
                parameterComboBox.Enabled = false;
            }
            // The title is also set here because CheckedChanged does not run when the grid radio
            // keeps its designer default.
            if (gridRadio.Checked)
            {
                Text = Resources.CalculateRuleForm_LocateCell;
            }
            else
            {
                Text = Resources.CalculateRuleForm_ImportParam;
            }

            // For a "DashboardMap" report node, the grid radio and the link to the data browser
            // are disabled.
            if (reportNode.NodeType == "DashboardMap")
            {
                gridRadio.Enabled = false;
                linkLabel1.Enabled = false;
            }

        }

        /// <summary>
        /// Grid mode parses both boxes and negates an index whose check box is ticked, so row 3
        /// counted from the end becomes -3. Convert.ToInt32 throws on empty text, and
        /// isInputCorrect rules that out before OK. Parameter mode casts the selected combo item,
        /// so an item must be selected; the constructor selects one when parameters exist.
        /// </summary>
        public CalculateRule getCalculateRule()
        {
            CalculateRule calculateRule = null;
            if (gridRadio.Checked)
            {
                int rowIndex = Convert.ToInt32(row.Text);
                int colIndex = Convert.ToInt32(column.Text);
                calculateRule = new CalculateRule(checkBoxRow.Checked ? -rowIndex : rowIndex, checkBoxCol.Checked ? -colIndex : colIndex);
            }
            else
            {
                ParamValue param = (ParamValue)parameterComboBox.SelectedItem;
                calculateRule = new CalculateRule(param.Param.id, param.Param.alias);
                SelectParam = param.Param;
            }

            return calculateRule;
        }

        private void buttonCancelClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void buttonOKClick(object sender, EventArgs e)
        {
            // On invalid input the dialog stays open; isInputCorrect has already shown the message
            // and focused the field.
            if (isInputCorrect())
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        void CalculateRuleForm_Load(object sender, EventArgs e)
        {
            // This runs at load, so IsEditParam set to true after the constructor can still force
            // parameter mode.
            if (IsEditParam)
            {
                parameterRadio.Checked = true;
            }

        }

        private void hiddenAll()
        {
            parameterLabel.Visible = false;
            parameterComboBox.Visible = false;
            rowLabel.Visible = false;
            row.Visible = false;
            columnLabel.Visible = false;
            column.Visible = false;
        }

        /// <summary>
        /// Only grid mode is checked. A leading "0" rejects both "0" and padded values such as
        /// "05".
        /// </summary>
        private bool isInputCorrect()
        {
            if (gridRadio.Checked)
            {
                if (row.Text == "")
                {
                    MessageBox.Show(Resources.CalculateRuleForm_Tip_RowCannotEmpty, StringResource.SystemTip);
                    row.Focus();
                    return false;
                }
                if (row.Text.StartsWith("0"))
                {
                    MessageBox.Show(Resources.CalculateRuleForm_Tip_RowGreateZero, StringResource.SystemTip);
                    row.Focus();
                    return false;
                }
                if (column.Text == "")
                {
                    MessageBox.Show(Resources.CalculateRuleForm_Tip_ColumnCannotEmpty, StringResource.SystemTip);
                    column.Focus();
                    return false;
                }
                if (column.Text.StartsWith("0"))
                {
                    MessageBox.Show(Resources.CalculateRuleForm_Tip_ColumnGreateZero, StringResource.SystemTip);
                    column.Focus();
                    return false;
                }
            }
            return true;
        }

        private void textBox_page_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!Char.IsDigit(e.KeyChar) && e.KeyChar != 8)
            {
                e.Handled = true;
            }
        }

        public bool IsEditParam { get; set; }

        private void CheckedChanged(object sender, EventArgs e)
        {
            // Only the group for the checked mode stays enabled, and the title follows the mode.
            groupBoxGrid.Enabled = gridRadio.Checked;
            groupBoxParam.Enabled = parameterRadio.Checked;
            if (gridRadio.Checked)
            {
                Text = Resources.CalculateRuleForm_LocateCell;
            }
            else
            {
                Text = Resources.CalculateRuleForm_ImportParam;
            }
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The browse form is given positions counted from the top, so a ticked from-end value
            // is converted before the form is shown and converted back after OK. With RowCount 10
            // and HeadRowCount 2, from-end row 3 is passed as 6; if the user then picks row 7, the
            // box shows 2. TryParse leaves 0 for empty text.
            using (GridDataBrowseForm gridDataBrowseForm = new GridDataBrowseForm(this.dataTable))
            {
                int.TryParse(row.Text, out int rowIndex);
                int.TryParse(column.Text, out int colIndex);
                if (checkBoxRow.Checked)
                {
                    rowIndex = dataTable.RowCount - dataTable.HeadRowCount + 1 - rowIndex;
                }
                if (checkBoxCol.Checked)
                {
                    colIndex = dataTable.ColCount + 1 - colIndex;
                }
                gridDataBrowseForm.RowIndex = rowIndex;
                gridDataBrowseForm.ColIndex = colIndex;
                if (gridDataBrowseForm.ShowDialog() == DialogResult.OK)
                {
                    if (checkBoxRow.Checked)
                    {
                        row.Text = (dataTable.RowCount - dataTable.HeadRowCount + 1 - gridDataBrowseForm.RowIndex).ToString();
                    }
                    else
                    {
                        row.Text = gridDataBrowseForm.RowIndex.ToString();
                    }
                    if (checkBoxCol.Checked)
                    {
                        column.Text = (dataTable.ColCount + 1 - gridDataBrowseForm.ColIndex).ToString();
                    }
                    else
                    {
                        column.Text = gridDataBrowseForm.ColIndex.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// The formula is its own inverse, so ticking and unticking flip the shown number between
        /// the two counting directions. With RowCount 10 and HeadRowCount 2, 6 becomes 3 and 3
        /// becomes 6. Empty text is skipped because Convert.ToInt32 would throw on it.
        /// </summary>
        private void checkBoxRow_CheckedChanged(object sender, EventArgs e)
        {
            if (row.Text == "")
                return;
            int rowIndex = Convert.ToInt32(row.Text);
            rowIndex = dataTable.RowCount - dataTable.HeadRowCount + 1 - rowIndex;
            row.Text = rowIndex.ToString();
        }

        private void checkBoxCol_CheckedChanged(object sender, EventArgs e)
        {
            // Same empty-text guard as the row handler, which keeps Convert.ToInt32 from throwing.
            if (column.Text == "")
                return;
            int colIndex = Convert.ToInt32(column.Text);
            // This works the same way as the row. With ColCount 6, 2 becomes 5 and 5 becomes 2.
            colIndex = dataTable.ColCount + 1 - colIndex;
            column.Text = colIndex.ToString();
        }
    }
}
