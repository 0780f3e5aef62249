/*
 * Shows the report's fields as a checked list and returns the keys of the checked ones. Init fills
 * the list and _fields in the same order, so a list index is also an index into _fields, and
 * SelectFields maps checked indices back to keys through GetKey. OK will not close while nothing
 * is checked.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Talsarix.WebClient;
using Talsarix.WebClient.Util;

namespace WordAddInBase
{
    /// <summary>
    /// 选择作图的字段。SelectFields 为勾选字段的 id（没有 id 的字段用其别名），按字段顺序排列。
    /// </summary>
    public class ChartFieldSelectForm : FormBase
    {
        private ReportField[] _fields = new ReportField[0];
        private CheckedListBox listFields;
        private Button buttonOK;
        private Button buttonCancel;

        public ChartFieldSelectForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 设置可选字段和已选字段；selectFields 为 null 时全部勾选。
        /// </summary>
        public void Init(ReportField[] fields, string[] selectFields)
        {
            // Null fields gives an empty list, and SelectFields then returns an empty array.
            _fields = fields ?? new ReportField[0];
            List<string> selected = selectFields == null ? null : new List<string>(selectFields);
            listFields.Items.Clear();
            foreach (ReportField field in _fields)
            {
                string key = GetKey(field);
                // An item shows the alias, or the key when the alias is empty; it starts checked
                // when selectFields is null or contains its key, e.g. selectFields {"f2"} checks
                // only the field whose id is "f2" (or, lacking an id, whose alias is "f2").
                listFields.Items.Add(string.IsNullOrEmpty(field.alias) ? key : field.alias, selected == null || selected.Contains(key));
            }
        }

        /// <summary>
        /// 勾选的字段
        /// </summary>
        public string[] SelectFields
        {
            get
            {
                List<string> list = new List<string>();
                // CheckedIndices come in ascending order, so the keys follow the field order, not
                // the order of clicking.
                foreach (int index in listFields.CheckedIndices)
                {
                    list.Add(GetKey(_fields[index]));
                }
                return list.ToArray();
            }
        }

        private static string GetKey(ReportField field)
        {
            // Init and SelectFields both use this key, so a field's key must compare equal to the
            // values kept in selectFields.
            return string.IsNullOrEmpty(field.id) ? field.alias : field.id;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            if (listFields.CheckedIndices.Count == 0)
            {
                MessageBox.Show("请至少选择一个字段。", StringResource.SystemTip);
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void InitializeComponent()
        {
            this.listFields = new CheckedListBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();

            this.listFields.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listFields.CheckOnClick = true;
            this.listFields.IntegralHeight = false;
            this.listFields.Location = new Point(12, 12);
            this.listFields.Name = "listFields";
            this.listFields.Size = new Size(296, 240);

            this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOK.Location = new Point(152, 262);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 25);
            this.buttonOK.Text = Resources.OK;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);

            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(233, 262);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 25);
            this.buttonCancel.Text = Resources.Cancel;

            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.BackColor = GlobalConfig.DialogBackColor;
            this.ClientSize = new Size(320, 299);
            this.Controls.Add(this.listFields);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChartFieldSelectForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "选择图形字段";
            this.ResumeLayout(false);
        }
    }
}
