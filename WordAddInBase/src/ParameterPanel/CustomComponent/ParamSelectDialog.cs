/*
 * Lets the user pick values for one report parameter. SetParam fills the selected list from the
 * current value, decides from the component definition JSON whether candidates form a flat list, a
 * parent-linked tree or OLAP members, and loads the top level through the parameter's service.
 * Tree and OLAP nodes start with a blank placeholder child, so they show an expand sign.
 * BeforeExpand swaps that placeholder for children fetched from the service. The add button,
 * double-click and file import all go through AddSelected, which drops duplicates, and OK copies
 * the list into SelectValue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using NLog;
using Talsarix.WebClient;
using Talsarix.WebClient.Http;
using Talsarix.WebClient.Util;
using WordAddInBase.TalsarixClient;
using WordAddInBase.Tree;

namespace WordAddInBase.ParameterPanel.CustomComponent
{
    /// <summary>
    /// 参数值选择对话框：左边是参数的备选值（列表、树或 OLAP 成员树，子节点展开时再取），
    /// 右边是已选的值。上传文件参数还可以从文本文件导入值（每行 "值" 或 "值,显示值"）。
    /// 单选参数只保留最后加入的一个值。确定后已选的值在 SelectValue 中，每项为 [值, 显示值]。
    /// </summary>
    public class ParamSelectDialog : FormBase
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private enum SourceKind
        {
            List,
            Tree,
            Olap
        }

        /// <summary>
        /// Set by SetParam, which must run before the dialog is used, since loading, expanding and
        /// MultiSelect all read it.
        /// </summary>
        private ControlTag _tag;
        private SourceKind _kind;
        /// <summary>
        /// Field name passed when fetching tree children: standby_parent, replaced by
        /// customPid_idName when customPid is true.
        /// </summary>
        private string _parentField;
        /// <summary>
        /// Taken from hierarchy.id and passed when fetching OLAP member children.
        /// </summary>
        private string _hierId;

        private TreeView treeAvailable;
        private ListBox listSelected;
        private Button buttonAdd;
        private Button buttonRemove;
        private Button buttonImport;
        private Button buttonOK;
        private Button buttonCancel;

        public ParamSelectDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 确定后选中的值，每项为 [值, 显示值]
        /// </summary>
        public string[][] SelectValue { get; private set; }

        /// <summary>
        /// 设置要选择的参数和当前值（ParamStandByValueColloction、ParamStandByValue 或 null）
        /// </summary>
        public void SetParam(ControlTag tag, object currentValue)
        {
            _tag = tag;
            Parameter p = tag.Param;
            Text = p.alias;
            buttonImport.Visible = p.componentType == ComponentType.UploadFile;

            listSelected.Items.Clear();
            if (currentValue is ParamStandByValueColloction)
            {
                foreach (string[] v in ((ParamStandByValueColloction)currentValue).Value)
                {
                    // Entries with fewer than two elements or an empty value are skipped.
                    if (v.Length > 1 && !string.IsNullOrEmpty(v[0]))
                        AddSelected(v[0], v[1]);
                }
            }
            else if (currentValue is ParamStandByValue)
            {
                ParamStandByValue v = (ParamStandByValue)currentValue;
                if (!string.IsNullOrEmpty(v.paramValue))
                    AddSelected(v.paramValue, v.paramDisplayValue);
            }

            // List is the default, also when the definition is missing or is not valid JSON; a
            // "hierarchy" key takes precedence over "standby_parent".
            _kind = SourceKind.List;
            JObject def = null;
            if (!string.IsNullOrEmpty(p.componentDefine))
            {
                try
                {
                    def = JObject.Parse(p.componentDefine);
                }
                catch (Exception ex)
                {
                    logger.Warn(ex);
                }
            }
            if (def != null && def["hierarchy"] != null)
            {
                _kind = SourceKind.Olap;
                _hierId = (string)def.SelectToken("hierarchy.id");
            }
            else if (def != null && def["standby_parent"] != null)
            {
                _kind = SourceKind.Tree;
                _parentField = (string)def["standby_parent"];
                if (def["customPid"] != null && (bool)def["customPid"])
                {
                    _parentField = (string)def["customPid_idName"];
                }
            }
            LoadRoots();
        }

        private bool MultiSelect
        {
            // Upload-file parameters always accept many values, whatever multSelect says.
            get { return _tag.Param.multSelect || _tag.Param.componentType == ComponentType.UploadFile; }
        }

        #region 备选值
        private void LoadRoots()
        {
            treeAvailable.BeginUpdate();
            treeAvailable.Nodes.Clear();
            try
            {
                ParameterPanelService service = _tag.Service;
                string id = _tag.Param.id;
                string[][] values;
                // Tree sources fetch only root values here; list and OLAP sources share the
                // standby value call.
                switch (_kind)
                {
                    case SourceKind.Tree:
                        values = service.getParamRootValue(id);
                        break;
                    default:
                        values = service.getParamStandbyValue(id);
                        break;
                }
                AddValueNodes(treeAvailable.Nodes, values);
            }
            catch (Exception ex)
            {
                // A failed fetch is logged and leaves the tree empty instead of closing the
                // dialog.
                logger.Error(ex);
            }
            finally
            {
                treeAvailable.EndUpdate();
            }
        }

        /// <summary>
        /// Each row is [value, display, ...]; ["01","North"] shows "North", while ["01"] shows and
        /// stores "01" as both value and display.
        /// </summary>
        private void AddValueNodes(TreeNodeCollection nodes, string[][] values)
        {
            if (values == null)
                return;
            foreach (string[] value in values)
            {
                TreeNode node = new TreeNode(value.Length > 1 ? value[1] : value[0]);
                node.Tag = new ParamStandByValue(value[0], value.Length > 1 ? value[1] : value[0]);
                // 树和 OLAP 成员先放一个占位子节点，展开时再取；OLAP 第三列为 "0" 表示没有子成员
                bool mayHaveChildren = _kind == SourceKind.Tree
                    || (_kind == SourceKind.Olap && (value.Length < 3 || value[2] != "0"));
                if (mayHaveChildren)
                {
                    // The placeholder has no Tag, which is how BeforeExpand tells it apart from
                    // real children.
                    node.Nodes.Add(new TreeNode());
                }
                nodes.Add(node);
            }
        }

        private void treeAvailable_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            TreeNode node = e.Node;
            // Loads only once: a node is fetched only while its single child is a tagless
            // placeholder, and afterwards it has real children or none.
            if (node.Nodes.Count != 1 || node.Nodes[0].Tag != null)
                return;
            ParamStandByValue parent = (ParamStandByValue)node.Tag;
            string[][] values = null;
            try
            {
                if (_kind == SourceKind.Olap)
                    values = _tag.Service.getOlapParamMemberChildren(_tag.Param.id, _hierId, parent.paramValue, 0, 1000);
                else
                    values = _tag.Service.getParamChildValue(_tag.Param.id, _parentField, parent.paramValue);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            // If the fetch failed, values is null, so the placeholder is removed and the node ends
            // with no children; later expands do not retry.
            treeAvailable.BeginUpdate();
            node.Nodes.Clear();
            AddValueNodes(node.Nodes, values);
            treeAvailable.EndUpdate();
        }
        #endregion

        #region 已选值
        /// <summary>
        /// Duplicates are matched on value alone, so the display text added first is kept. The
        /// check runs before the single-select clear, so re-adding the current value changes
        /// nothing; otherwise the list is emptied and only the newest value stays.
        /// </summary>
        private void AddSelected(string value, string display)
        {
            foreach (ParamStandByValue item in listSelected.Items)
            {
                if (item.paramValue == value)
                    return;
            }
            if (!MultiSelect)
            {
                listSelected.Items.Clear();
            }
            listSelected.Items.Add(new ParamStandByValue(value, string.IsNullOrEmpty(display) ? value : display));
        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            TreeNode node = treeAvailable.SelectedNode;
            if (node == null || node.Tag == null)
                return;
            ParamStandByValue v = (ParamStandByValue)node.Tag;
            AddSelected(v.paramValue, v.paramDisplayValue);
        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            // Selected items are copied first so the removal does not change the collection being
            // enumerated.
            List<object> items = new List<object>();
            foreach (object item in listSelected.SelectedItems)
            {
                items.Add(item);
            }
            foreach (object item in items)
            {
                listSelected.Items.Remove(item);
            }
        }

        private void treeAvailable_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Only leaves are added on double-click; unexpanded nodes still hold a placeholder,
            // and a node that expands to no children becomes addable.
            if (e.Node.Tag != null && e.Node.Nodes.Count == 0)
            {
                treeAvailable.SelectedNode = e.Node;
                buttonAdd_Click(sender, e);
            }
        }

        private void listSelected_DoubleClick(object sender, EventArgs e)
        {
            buttonRemove_Click(sender, e);
        }

        /// <summary>
        /// 从文本文件导入值：每行一个 "值" 或 "值,显示值"（也可用制表符分隔），空行跳过。
        /// </summary>
        private void buttonImport_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = "文本文件(*.txt;*.csv)|*.txt;*.csv|所有文件(*.*)|*.*";
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                // Lines are read as UTF-8 and split at the first comma or tab only, so "A01,North,
                // East" gives value "A01" and display "North, East"; repeated values are dropped
                // by AddSelected.
                foreach (string line in File.ReadAllLines(dlg.FileName, Encoding.UTF8))
                {
                    string text = line.Trim();
                    if (text.Length == 0)
                        continue;
                    string[] parts = text.Split(new char[] { ',', '\t' }, 2);
                    AddSelected(parts[0].Trim(), parts.Length > 1 ? parts[1].Trim() : parts[0].Trim());
                }
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            List<string[]> values = new List<string[]>();
            foreach (ParamStandByValue item in listSelected.Items)
            {
                values.Add(new string[] { item.paramValue, item.paramDisplayValue });
            }
            // SelectValue is set only here, so after Cancel it keeps whatever it held before, null
            // if OK was never clicked.
            SelectValue = values.ToArray();
            DialogResult = DialogResult.OK;
            Close();
        }
        #endregion

        /// <summary>
        /// Cancel has no click handler; its DialogResult and CancelButton close the form.
        /// </summary>
        private void InitializeComponent()
        {
            this.treeAvailable = new TreeView();
            this.listSelected = new ListBox();
            this.buttonAdd = new Button();
            this.buttonRemove = new Button();
            this.buttonImport = new Button();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();

            this.treeAvailable.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.treeAvailable.HideSelection = false;
            this.treeAvailable.Location = new System.Drawing.Point(12, 12);
            this.treeAvailable.Name = "treeAvailable";
            this.treeAvailable.Size = new System.Drawing.Size(220, 300);
            this.treeAvailable.BeforeExpand += new TreeViewCancelEventHandler(this.treeAvailable_BeforeExpand);
            this.treeAvailable.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(this.treeAvailable_NodeMouseDoubleClick);

            this.buttonAdd.Location = new System.Drawing.Point(242, 110);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(50, 25);
            this.buttonAdd.Text = ">";
            this.buttonAdd.Click += new EventHandler(this.buttonAdd_Click);

            this.buttonRemove.Location = new System.Drawing.Point(242, 145);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size(50, 25);
            this.buttonRemove.Text = "<";
            this.buttonRemove.Click += new EventHandler(this.buttonRemove_Click);

            this.listSelected.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listSelected.IntegralHeight = false;
            this.listSelected.Location = new System.Drawing.Point(302, 12);
            this.listSelected.Name = "listSelected";
            this.listSelected.SelectionMode = SelectionMode.MultiExtended;
            this.listSelected.Size = new System.Drawing.Size(220, 300);
            this.listSelected.DoubleClick += new EventHandler(this.listSelected_DoubleClick);

            this.buttonImport.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.buttonImport.Location = new System.Drawing.Point(12, 325);
            this.buttonImport.Name = "buttonImport";
            this.buttonImport.Size = new System.Drawing.Size(90, 25);
            this.buttonImport.Text = "导入文件...";
            this.buttonImport.Click += new EventHandler(this.buttonImport_Click);

            this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOK.Location = new System.Drawing.Point(366, 325);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 25);
            this.buttonOK.Text = Resources.OK;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);

            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(447, 325);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 25);
            this.buttonCancel.Text = Resources.Cancel;

            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.BackColor = GlobalConfig.DialogBackColor;
            this.ClientSize = new System.Drawing.Size(534, 362);
            this.Controls.Add(this.treeAvailable);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.buttonRemove);
            this.Controls.Add(this.listSelected);
            this.Controls.Add(this.buttonImport);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(400, 250);
            this.Name = "ParamSelectDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
