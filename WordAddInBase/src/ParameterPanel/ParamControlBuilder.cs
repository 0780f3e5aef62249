/*
 * Builds the Windows Forms controls that edit report parameters and reads their values back. Each
 * Create method names its control after the parameter id, puts a ControlTag with the container,
 * service and parameter in Tag, fills choices from ParameterPanelService and wires events. Tree
 * nodes load lazily: a node with hasFetch false holds a placeholder child so it can expand, and
 * the BeforeExpand handlers swap that placeholder for fetched rows. doParamChange pushes a changed
 * value to the service and reloads the choices of dependent controls. GetValue turns a control
 * back into a value and display-text pair, chosen by componentType.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Talsarix.WebClient;
using System.Drawing;
using Talsarix.WebClient.Http;
using Newtonsoft.Json.Linq;
using Talsarix.WebClient.Util;
using WordAddInBase.ParameterPanel.CustomComponent;
using WordAddInBase.TalsarixClient;
using WordAddInBase.Tree;

namespace WordAddInBase.ParameterPanel
{
    /// <summary>
    /// Holds only static methods and no fields. All state lives in the controls, their nodes and
    /// the ControlTag in each Tag.
    /// </summary>
    public class ParamControlBuilder
    {
        #region 创建OLAP参数
        /// <summary>
        /// Builds the OLAP member tree. The standByType picks how the first level is filled:
        /// Specified_Value uses a stored list of pairs, Method adds one LEVEL or HIERARCHY root
        /// plus default members, and Func merges default rows with standby rows. Any other
        /// standByType leaves the tree empty.
        /// </summary>
        public static Control CreateOlapDropDownTree(IParamContainer container, ParameterPanelService simpleService, Parameter p, Size size, string[] defaultValue)
        {
            ComboTreeBox comboTree = new ComboTreeBox();
            comboTree.Size = size;
            // The expand and change handlers read the service and the parameter back from this
            // tag, so it must be set before the control is shown.
            comboTree.Tag = new ControlTag { ParamContainer = container, Service = simpleService, Param = p };
            // doParamChange treats the control name as the parameter id when it pushes a new
            // value.
            comboTree.Name = p.id;
            if (p.type.Equals("MemberSet"))
            {
                // A MemberSet parameter gets checkboxes with cascading turned off, so several
                // members can be checked.
                comboTree.CascadeCheckState = false;
                comboTree.ShowCheckBoxes = true;
            }
            // Expanding fetches children on demand, and closing the drop-down pushes the selection
            // through doParamChange.
            comboTree.BeforeExpand += new EventHandler<ComboTreeNodeEventArgs>(treeCom_OlapBeforeExpand);
            comboTree.DropDownClosed += new EventHandler(doParamChange);
            // Every node carries this hierarchy id so that treeCom_OlapBeforeExpand can query the
            // right hierarchy at any depth.
            string hierId = JsonUtil.GetJVal(p.componentDefine, "hierarchy.id").ToString();            
            if (p.standByType == ParamExprType.Specified_Value)
            {
                // standByValue is a JSON object whose "value" member is itself a JSON string of
                // [id, alias] pairs, so it is parsed twice. For a value of [["a","A"]], one MEMBER
                // node with id "a" and text "A" is built.
                JObject defJson = JObject.Parse(p.standByValue);
                JArray kvList = JArray.Parse(defJson.Value<string>("value"));

                container.getParamValuesByParameterId(p.id);

                // Stays null when no pair matches, and then nothing is selected.
                AsyncComboTreeNode selectedNode = null;
                for (int i = 0; i < kvList.Count; i++)
                {
                    AsyncComboTreeNode node = new AsyncComboTreeNode();
                    node.NodeId = (string)kvList[i][0];
                    node.Text = node.NodeAlias = (string)kvList[i][1];
                    node.NodeType = "MEMBER";
                    node.hasFetch = false;
                    // The empty child gives the node an expander. Since hasFetch is false, the
                    // first expand clears it and loads real children.
                    node.Nodes.Add(new ComboTreeNode());
                    node.hierId = hierId;
                    node.param = p;

                    // Only the first default is compared. The loop does not stop on a match, so if
                    // two pairs share that id the later node is selected.
                    if (defaultValue != null && defaultValue.Length > 0 && node.NodeId == defaultValue[0])
                    {
                        selectedNode = node;
                    }
                    comboTree.Nodes.Add(node);
                }
                comboTree.SelectedNode = selectedNode;
            }
            else if (p.standByType == ParamExprType.Method)
            {
                // For Method, standByValue holds an isLimitLevel flag and, when it is set, a level
                // object.
                JObject jobj = JObject.Parse(p.standByValue);
                if (jobj.Value<bool>("isLimitLevel"))
                {
                    // The root is the level itself: its name becomes NodeId and its alias the
                    // text. NodeType LEVEL sends the first expand to the level-members lookup.
                    JObject jlevel = jobj.Value<JObject>("level");
                    AsyncComboTreeNode node = new AsyncComboTreeNode();
                    node.NodeId = jlevel.Value<string>("name");
                    node.Text = node.NodeAlias = jlevel.Value<string>("alias");
                    // hasChildern is always true here, so the root starts unfetched and gets a
                    // placeholder.
                    bool hasChildern =true;
                    node.hasFetch = !hasChildern;
                    node.hierId = hierId;
                    node.NodeType = "LEVEL";
                    node.param = p;
                    if (hasChildern)
                    {
                        node.Nodes.Add(new AsyncComboTreeNode());
                    }
                    comboTree.Nodes.Add(node);
                }
                else
                {
                    // Without a level limit the root is the whole hierarchy: NodeId is the
                    // hierarchy id and the text comes from hierarchy.name.
                    AsyncComboTreeNode node = new AsyncComboTreeNode();
                    node.NodeId = hierId;
                    node.Text = node.NodeAlias = JsonUtil.GetJVal(p.componentDefine, "hierarchy.name").ToString();

                    bool hasChildern =true;
                    node.hasFetch = !hasChildern;
                    node.hierId = hierId;
                    node.NodeType = "HIERARCHY";
                    node.param = p;
                    if (hasChildern)
                    {
                        node.Nodes.Add(new AsyncComboTreeNode());
                    }
                    comboTree.Nodes.Add(node);
                }

                //添加默认值
                string[][] values = simpleService.getOlapParamDefaultValue(p.id);

                // Default members from the service become extra top-level nodes next to the root.
                // Each row is [id, alias]. They are marked fetched and get no placeholder, so they
                // cannot expand.
                if (values != null)
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        AsyncComboTreeNode node = new AsyncComboTreeNode();
                        node.NodeId = values[i][0];
                        node.Text = node.NodeAlias = values[i][1];
                        node.NodeType = "MEMBER";
                        JObject defJson = JObject.Parse(p.standByValue);
                        node.hasFetch = true;
                        node.hierId = hierId;
                        node.param = p;
                        comboTree.Nodes.Add(node);
                    }
                }
            }
            else if (p.standByType == ParamExprType.Func)
            {
                // Both lists are rows starting with [id, alias]. Standby rows also carry a child
                // count at index 2.
                string[][] otherDefaultValues = simpleService.getParamStandbyValue(p.id);
                string[][] defaultValues = simpleService.getOlapParamDefaultValue(p.id);
                if (defaultValues != null)
                {
                    // Defaults missing from the standby list are added first. For defaults
                    // [["x","X"]] and standby [["x","X","0"],["y","Y","3"]], x is skipped here and
                    // both x and y come from the standby loop below.
                    for (int i = 0; i < defaultValues.Length; i++)
                    {
                        int j = 0;
                        // Looks for this default in the standby list. The loop ends with j equal
                        // to the list length only if no entry matched; without a list, none did.
                        for (; otherDefaultValues != null && j < otherDefaultValues.Length; j++)
                        {
                            if (defaultValues[i][0]==otherDefaultValues[j][0])
                            {
                                break;
                            }
                        }
                        if (otherDefaultValues == null || j==otherDefaultValues.Length)
                        {
                            // A default added this way is a leaf: hasChildern is false, so it is
                            // marked fetched and gets no placeholder.
                            AsyncComboTreeNode node = new AsyncComboTreeNode();
                            node.NodeId = defaultValues[i][0];
                            node.Text = node.NodeAlias = defaultValues[i][1];

                            JObject defJson = JObject.Parse(p.standByValue);
                            bool hasChildern = false;
                            node.hasFetch = !hasChildern;
                            if (hasChildern)
                            {
                                node.Nodes.Add(new AsyncComboTreeNode());
                            }
                            node.hierId = hierId;
                            node.param = p;
                            node.NodeType = "MEMBER";
                            comboTree.Nodes.Add(node);
                        }
                    }
                }
                if (otherDefaultValues != null)
                {
                    // Standby rows are added after the defaults, in service order.
                    for (int i = 0; i < otherDefaultValues.Length; i++)
                    {
                        AsyncComboTreeNode node = new AsyncComboTreeNode();
                        node.NodeId = otherDefaultValues[i][0];
                        node.Text = node.NodeAlias = otherDefaultValues[i][1];

                        JObject defJson = JObject.Parse(p.standByValue);
                        // A standby node is expandable only if isDisplayChild is set and its count
                        // at index 2 is non-zero. With the flag set, ["y","Y","3"] gets a
                        // placeholder and ["z","Z","0"] stays a leaf. int.Parse throws on a
                        // non-numeric count.
                        bool isDisplayChild = defJson.Value<bool>("isDisplayChild");
                        bool hasChildern = (isDisplayChild && int.Parse(otherDefaultValues[i][2]) != 0) ;
                        node.hasFetch = !hasChildern;
                        if (hasChildern)
                        {
                            node.Nodes.Add(new AsyncComboTreeNode());
                        }
                        node.hierId = hierId;
                        node.param = p;
                        node.NodeType = "MEMBER";

                        comboTree.Nodes.Add(node);
                    }
                }
            }

            simpleService.getParamDefaultValue(p.id);

            return comboTree;
        }

        /// <summary>
        /// Loads the children of an OLAP node on its first expand. It expects an
        /// AsyncComboTreeNode, a ComboTreeBox sender and a ControlTag in Tag. It returns at once
        /// for a node that is already fetched.
        /// </summary>
        protected static void treeCom_OlapBeforeExpand(object sender, ComboTreeNodeEventArgs e)
        {
            AsyncComboTreeNode node = e.Node as AsyncComboTreeNode;
            if (node.hasFetch)
            {
                return;
            }
            ComboTreeBox comboTree = sender as ComboTreeBox;
            // BeginUpdate and EndUpdate hold off redrawing while the children are replaced.
            comboTree.BeginUpdate();
            // Drops the placeholder child before the real children are added.
            node.Nodes.Clear();
            ControlTag tag = (sender as Control).Tag as ControlTag;
            ParameterPanelService service = tag.Service;
            // A HIERARCHY root loads its members through the member-children lookup, with the
            // hierarchy id as its NodeId, like a MEMBER node.
            switch (node.NodeType)
            {
                case "HIERARCHY":
                case "MEMBER":
                    // Each returned row is [id, alias, flag]. A flag of "0" marks a leaf; any
                    // other value gets a placeholder so it can be expanded later.
                    string[][] values = service.getOlapParamMemberChildren(node.param.id, node.hierId, node.NodeId, 0, 1000);
                    for (int i = 0; i < values.GetLength(0); i++)
                    {
                        AsyncComboTreeNode newNode = new AsyncComboTreeNode();
                        newNode.NodeId = values[i][0];
                        newNode.Text = newNode.NodeAlias = values[i][1];
                        // The row ["m1","M1","0"] gives a leaf with hasFetch true, while
                        // ["m2","M2","5"] gives an expandable node.
                        newNode.hasFetch = (values[i][2] == "0");
                        newNode.NodeType = "MEMBER";
                        newNode.hierId = node.hierId;
                        newNode.param = node.param;
                        if (!newNode.hasFetch)
                        {
                            newNode.Nodes.Add(new AsyncComboTreeNode());
                        }
                        node.Nodes.Add(newNode);
                    }
                    break;
                case "LEVEL":
                    // Children of a LEVEL node are members. Expanding them again therefore calls
                    // the member-children lookup, not the level-members lookup.
                    string[][] levelMembers = service.getOlapParamLevelMembers(node.param.id, node.hierId, node.NodeId, 0, 1000);
                    for (int i = 0; i < levelMembers.GetLength(0); i++)
                    {
                        AsyncComboTreeNode newNode = new AsyncComboTreeNode();
                        newNode.NodeId = levelMembers[i][0];
                        newNode.Text = newNode.NodeAlias = levelMembers[i][1];
                        newNode.hasFetch = (levelMembers[i][2] == "0");
                        newNode.NodeType = "MEMBER";
                        newNode.hierId = node.hierId;
                        newNode.param = node.param;
                        if (!newNode.hasFetch)
                        {
                            newNode.Nodes.Add(new AsyncComboTreeNode());
                        }
                        node.Nodes.Add(newNode);
                    }
                    break;
            }
            // Set after loading so that later expands skip the service. A node of any other
            // NodeType also ends up here: its placeholder is gone and it has no children.
            node.hasFetch = true;
            comboTree.EndUpdate();
        }
        #endregion

        #region 创建OLAP参数对话框版
        /// <summary>
        /// Builds an OLAP parameter that is picked in a dialog, not in the tree list. It shows no
        /// checkboxes and no selection. The dialog result is kept in DefaultValue, and no
        /// DropDownClosed handler is wired.
        /// </summary>
        public static Control CreateOlapDialog(IParamContainer container, ParameterPanelService simpleService, Parameter p, Size size)
        {
            ComboTreeBox comboOlap = new ComboTreeBox();
            comboOlap.Size = size;
            comboOlap.Tag = new ControlTag { ParamContainer = container, Service = simpleService, Param = p };
            comboOlap.Name = p.id;
            if (comboOlap.ShowCheckBoxes)
            {
                comboOlap.ShowCheckBoxes = false;
            }
            if (comboOlap.SelectedNode != null)
            {
                comboOlap.SelectedNode = null;
            }
            comboOlap.BeforeDropDown += new EventHandler<ComboTreeCancelEventArgs>(comboOlap_BeforeDropDown);
            return comboOlap;
        }

        /// <summary>
        /// Replaces the drop-down with ParamSelectDialog, which is seeded from the current
        /// DefaultValue.
        /// </summary>
        private static void comboOlap_BeforeDropDown(object sender, ComboTreeCancelEventArgs e)
        {
            // Cancels the drop-down before the dialog opens, so the empty tree list never shows,
            // even when the dialog is dismissed.
            e.Cancel = true;
            using (ParamSelectDialog selectForm = new ParamSelectDialog())
            {
                ControlTag tag = (sender as Control).Tag as ControlTag;
                ComboTreeBox comboOlap = sender as ComboTreeBox;
                selectForm.SetParam(tag, comboOlap.DefaultValue);
                if (selectForm.ShowDialog() == DialogResult.OK)
                {
                    // Only OK replaces the stored selection. GetValue later joins these pairs into
                    // one value string and one display string.
                    comboOlap.DefaultValue = new ParamStandByValueColloction(selectForm.SelectValue);
                }
            }
        }
        #endregion
        #region 循环树参数
        /// <summary>
        /// Loads the children of a plain parameter tree on first expand. It looks them up by the
        /// parent's NodeId, in the column named by standby_parent, or in customPid_idName when
        /// customPid is true. If the sender is not a ComboTreeBox, redraw is not suspended, but the
        /// sender must still be a Control that carries a ControlTag.
        /// </summary>
        public static void treeCom_BeforeExpand(object sender, ComboTreeNodeEventArgs e)
        {
            AsyncComboTreeNode node = e.Node as AsyncComboTreeNode;
            if (node.hasFetch)
            {
                return;
            }
            ComboTreeBox comboTree = sender as ComboTreeBox;
            if (comboTree != null)
            {
                comboTree.BeginUpdate();
            }
            node.Nodes.Clear();
            ControlTag tag = (sender as Control).Tag as ControlTag;
            Parameter reportParam = tag.Param;
            ParameterPanelService simpleService = tag.Service;
            JObject defJson = JObject.Parse(reportParam.componentDefine);
            string name = (string)defJson["standby_parent"];
            if ((bool)defJson["customPid"])
            {
                name = (string)defJson["customPid_idName"];
            }
            string[][] values = simpleService.getParamChildValue(reportParam.id, name, node.NodeId);
            // Each row is [id, text]. Every child gets a placeholder, so it always looks
            // expandable until it is expanded. A fetch that returns no rows leaves the node empty.
            foreach (string[] value in values)
            {
                AsyncComboTreeNode newNode = new AsyncComboTreeNode();
                newNode.Text = newNode.NodeAlias = value[1];
                // Children copy Name, NodeDesc and bookmarkName from their parent. All of them
                // keep the values set on the root in CreateDropDownTree.
                newNode.Name = node.Name;
                newNode.NodeId = value[0];
                newNode.NodeDesc = node.NodeDesc;
                newNode.bookmarkName = node.bookmarkName;
                newNode.Nodes.Add(new AsyncComboTreeNode());
                node.Nodes.Add(newNode);
            }
            node.hasFetch = true;
            if (comboTree != null)
            {
                comboTree.EndUpdate();
            }
        }
        #endregion

        #region 创建复选框comboBox
        /// <summary>
        /// Builds a multi-select list as a flat ComboTreeBox with checkboxes. An UploadFile
        /// parameter instead works as a dialog button: it has no checkboxes and its value is kept
        /// in DefaultValue.
        /// </summary>
        public static Control CreateCheckBoxComboBox(IParamContainer container, ParameterPanelService simpleService, Parameter p, Size size, string[] defaultValue)
        {
            ComboTreeBox checkCombox = new ComboTreeBox();
            checkCombox.Size = size;
            checkCombox.Name = p.id;
            checkCombox.DropDownClosed += new EventHandler(doParamChange);
            checkCombox.ShowCheckBoxes = true;
            checkCombox.ShowLine = false;
            // This handler acts only for UploadFile and DateTreeSelect; for other types the list
            // drops down as usual.
            checkCombox.BeforeDropDown += checkCombox_BeforeDropDown;
            checkCombox.Tag = new ControlTag
            {
                ParamContainer = container,
                Service = simpleService,
                Param = p
            };
            if (p.componentType == ComponentType.UploadFile)
            {
                if (checkCombox.ShowCheckBoxes) checkCombox.ShowCheckBoxes = false;
                if (checkCombox.SelectedNode != null) checkCombox.SelectedNode = null;
                checkCombox.DefaultValue = new ParamStandByValueColloction(defaultValue);
            }           
            else 
            {
                // initCheckBoxComboBox has already checked the service defaults. The loop below
                // adds the passed default on top and never unchecks a node.
                initCheckBoxComboBox(simpleService, checkCombox);
                if (defaultValue != null && defaultValue.Length > 0)
                {
                    // defaultValue[0] holds comma-separated ids: "a,b" checks nodes "a" and "b".
                    string[] defaultValues = (defaultValue[0]).Split(',');

                    foreach (AsyncComboTreeNode node in checkCombox.Nodes)
                    {
                        foreach (string tempValue in defaultValues)
                        {
                            if (tempValue == node.NodeId)
                            {
                                node.Checked = true;
                            }
                        }
                    }
                }
            }



            return checkCombox;
        }

        /// <summary>
        /// Turns off checkboxes and selection for the two dialog-driven types, even after
        /// multSelect has turned checkboxes on.
        /// </summary>
        private static void SetDropDown(ComboTreeBox comboTree)
        {
            var tag = comboTree.Tag as ControlTag;
            if(tag.Param.componentType == ComponentType.UploadFile || tag.Param.componentType == ComponentType.DateTreeSelect)
            {
                if (comboTree.ShowCheckBoxes) comboTree.ShowCheckBoxes = false;
                if (comboTree.SelectedNode != null) comboTree.SelectedNode = null;
            }
        }

        /// <summary>
        /// Both branches do the same thing: cancel the drop-down and store the dialog's OK result
        /// in DefaultValue. For any other componentType the drop-down opens as usual.
        /// </summary>
        private static void checkCombox_BeforeDropDown(object sender, ComboTreeCancelEventArgs e)
        {
            var tag = (sender as Control).Tag as ControlTag;
            if (tag.Param.componentType == ComponentType.UploadFile)
            {
                e.Cancel = true;
                using (ParamSelectDialog selectForm = new ParamSelectDialog())
                {
                    ComboTreeBox comboTree = sender as ComboTreeBox;
                    selectForm.SetParam(tag, comboTree.DefaultValue);
                    if (selectForm.ShowDialog() == DialogResult.OK)
                    {
                        comboTree.DefaultValue = new ParamStandByValueColloction(selectForm.SelectValue);
                    }
                }
            }
            else if (tag.Param.componentType == ComponentType.DateTreeSelect)
            {
                e.Cancel = true;
                using (ParamSelectDialog selectForm = new ParamSelectDialog())
                {
                    ComboTreeBox comboTree = sender as ComboTreeBox;
                    selectForm.SetParam(tag, comboTree.DefaultValue);
                    if (selectForm.ShowDialog() == DialogResult.OK)
                    {
                        comboTree.DefaultValue = new ParamStandByValueColloction(selectForm.SelectValue);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Builds a lazily loaded tree whose single root is the first row of getParamRootValue, so
        /// at least one row is required. The root keeps the parameter id in bookmarkName and the
        /// standby_parent column in Name, and its children copy both.
        /// </summary>
        internal static Control CreateDropDownTree(IParamContainer container, ParameterPanelService simpleService, Parameter tempParam, string resId, Size size, string[] defaultValue)
        {
            JObject defJson = JObject.Parse(tempParam.componentDefine);
            string name = (string)defJson["standby_parent"];
            string[][] values = simpleService.getParamRootValue(tempParam.id);
            // Only row 0, as [id, text], is used.
            AsyncComboTreeNode node = new AsyncComboTreeNode(values[0][1]);
            node.NodeId = values[0][0];
            node.bookmarkName = tempParam.id;
            node.Name = name;
            // This placeholder makes the root expandable until treeCom_BeforeExpand replaces it.
            node.Nodes.Add(new AsyncComboTreeNode("temp"));
            ComboTreeBox comboTree = new ComboTreeBox();
            comboTree.Size = size;
            comboTree.Name = tempParam.id;
            comboTree.BeforeExpand += new EventHandler<ComboTreeNodeEventArgs>(treeCom_BeforeExpand);
            // Shares the dialog handler, so a DateTreeSelect tree is edited through
            // ParamSelectDialog, not by expanding.
            comboTree.BeforeDropDown += new EventHandler<ComboTreeCancelEventArgs>(checkCombox_BeforeDropDown);
            comboTree.Tag = new ControlTag
            {
                ParamContainer = container,
                Service = simpleService,
                Param = tempParam
            };
            comboTree.Nodes.Add(node);
            if (tempParam.multSelect)
            {
                // These checkboxes are removed again by SetDropDown for the UploadFile and
                // DateTreeSelect types.
                comboTree.ShowCheckBoxes = true;
            }
            // A default holds the id at index 0 and the display text at index 1. The root is
            // preselected only if both match it.
            if (defaultValue != null && defaultValue.Length > 1 && node.NodeId == defaultValue[0] && node.Text == defaultValue[1])
            {
                comboTree.SelectedNode = node;
            }
            else if (defaultValue != null && defaultValue.Length > 1)
            {
                // A default that is not the root is kept as a ParamStandByValue. GetValue falls
                // back to it while no node is selected. For ["d1","Day 1"] and a root of "r", the
                // pair is stored and not selected.
                comboTree.DefaultValue = new ParamStandByValue(defaultValue);
            }
            // Runs last so that it overrides the ShowCheckBoxes set above.
            SetDropDown(comboTree);
            return comboTree;
        }

        /// <summary>
        /// 参数改变时，先赋值参数。将相依赖参数加载其可选值。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected static void doParamChange(object sender, EventArgs e)
        {
            // The sender's name must be the parameter id and its Tag a ControlTag.
            // getParamValuesByParameterId must return at least two entries, the value and the
            // display text.
            Control control = (Control)sender;
            // List-panel buttons are named with the parameter id too, so a checkbox or radio
            // button works as the sender.
            string parameterId = control.Name;
            ControlTag tag = (ControlTag)control.Tag;
            List<string> values = tag.ParamContainer.getParamValuesByParameterId(parameterId);
            ParameterPanelService simpleService = tag.Service;
            simpleService.setParamValue(parameterId, values[0], values[1]);
            //加载参数依赖
            string[] dependencies = simpleService.getRelatedOutputParameterIdList(parameterId);
            foreach (string dependParamId in dependencies)
            {
                Control c = tag.ParamContainer.getControlById(dependParamId);
                if (c is ComboTreeBox)
                {
                    ComboTreeBox checkCombox = (ComboTreeBox)c;
                    // Reloads the box as a flat checkbox list from the standby values, so any
                    // lazily loaded tree nodes are lost.
                    initCheckBoxComboBox(simpleService, checkCombox);
                }
                else if (c is ComboBox)
                {
                    ComboBox combox = (ComboBox)c;
                    initComboBox(simpleService, combox);
                }
                else if (c is TableLayoutPanel)
                {//列表加载参数依赖
                    // Layout stays suspended while the buttons are rebuilt. The finally block
                    // resumes it even when the service throws.
                    Form selfForm = control.FindForm();
                    selfForm.SuspendLayout();
                    c.SuspendLayout();
                    try
                    {
                        ControlTag passingTag = (ControlTag)c.Tag;
                        // The panel is rebuilt from the service default, not from its current
                        // checks, so what the user had checked there is lost.
                        InitListPanel(c as TableLayoutPanel, passingTag.Service, passingTag.Param,
                                      passingTag.Service.getParamDefaultValue(passingTag.Param.id),
                                      passingTag.ParamContainer);
                    }
                    finally
                    {
                        c.ResumeLayout();
                        selfForm.ResumeLayout();
                    }
                }
            }
        }

        #region 初始化ComboBox
        /// <summary>
        /// Refills the items from the standby rows, each [value, display]. After Clear, nothing is
        /// selected unless an item matches defaultValues[0]. No break is used, so the last match
        /// wins. When the box is already wired to doParamChange, setting SelectedItem can raise
        /// SelectedIndexChanged and carry the change on to its own dependents.
        /// </summary>
        protected static void initComboBox(ParameterPanelService simpleService, ComboBox combox)
        {
            string paramId = combox.Name;
            string[] defaultValues = simpleService.getParamDefaultValue(paramId);
            string[][] values = simpleService.getParamStandbyValue(paramId);
            combox.Items.Clear();
            foreach (string[] value in values)
            {
                combox.Items.Add(new ParamStandByValue(value[0], value[1]));
            }
            if (defaultValues != null && defaultValues.Length > 0)
            {
                foreach (object item in combox.Items)
                {
                    if (((ParamStandByValue)item).paramValue == defaultValues[0])
                    {
                        combox.SelectedItem = item;
                    }
                }
            }
        }
        #endregion
        #region 创建ComboBox
        /// <summary>
        /// Builds a single-select drop-down. The service default is applied first, and the passed
        /// default then wins when it matches an item.
        /// </summary>
        public static Control CreateComboBox(IParamContainer container, ParameterPanelService simpleService, Parameter tempParam, Size size, string[] defaultValue)
        {
            ComboBox combox = new ComboBox();
            combox.Size = size;
            combox.Name = tempParam.id;
            initComboBox(simpleService, combox);
            //设置默认值
            if (defaultValue != null && defaultValue.Length > 0)
            {
                foreach (object item in combox.Items)
                {
                    // Unlike initComboBox, this stops at the first match.
                    if (((ParamStandByValue)item).paramValue == defaultValue[0])
                    {
                        combox.SelectedItem = item;
                        break;
                    }
                }
            }
            // Wired after the defaults are set, so building the box does not push a value to the
            // service.
            combox.SelectedIndexChanged += new EventHandler(doParamChange);
            combox.Tag = new ControlTag
            {
                ParamContainer = container,
                Service = simpleService,
                Param = tempParam
            };
            return combox;
        }
        #endregion
        #region 初始化复选框Combox
        /// <summary>
        /// Rebuilds the box as one level of nodes. Only NodeId and Text are set, which is all that
        /// GetValue reads for a multi-select ComboBox.
        /// </summary>
        protected static void initCheckBoxComboBox(ParameterPanelService simpleService, ComboTreeBox checkCombox)
        {
            string paramId= checkCombox.Name;
            checkCombox.Nodes.Clear();
            string[][] values = simpleService.getParamStandbyValue(paramId);
            foreach (string[] value in values)
            {
                checkCombox.Nodes.Add(new AsyncComboTreeNode() { NodeId = value[0], Text = value[1] });
            }
            string[] defalutValues = simpleService.getParamDefaultValue(paramId);
            // An empty first default is skipped, so no node with an empty id gets checked.
            if (defalutValues != null && defalutValues.Length > 0 && defalutValues[0].Length > 0)
            {

                foreach (AsyncComboTreeNode node in checkCombox.Nodes)
                {
                        // Matches the node id against the comma-separated ids of the default. For
                        // a default of "North,South", the nodes "North" and "South" are both
                        // checked.
                        if (Array.IndexOf(defalutValues[0].Split(','), node.NodeId) != -1)
                        {
                            node.Checked = true;
                        }
                }
            }
        }
        #endregion

        #region 创建日期周期快速选择控件
        /// <summary>
        /// FreqDatePick reads its own default through SetValue. The tag has no Param and no change
        /// handler is wired; GetValue reads DateString.
        /// </summary>
        public static FreqDatePick CreateFreqDatePick(IParamContainer container, ParameterPanelService simpleService, Parameter tempParam, Size size, string[] defaultValue)
        {
            FreqDatePick freqDatePick = new FreqDatePick();
            freqDatePick.Name = tempParam.id;
            freqDatePick.Size = size;
            freqDatePick.SetValue(tempParam, defaultValue);
            freqDatePick.Tag = new ControlTag { ParamContainer = container, Service = simpleService };
            return freqDatePick;
        }
        #endregion
        #region 创建日期选择器
        internal static DateTimePicker CreateDataPicker(IParamContainer container, ParameterPanelService simpleService, Parameter tempParam, Size size, string[] defaultValue)
        {
            DateTimePicker datePicker = new DateTimePicker();
            datePicker.Name = tempParam.id;
            datePicker.Size = size;
            // A dateType other than date or datetime sets no custom format string.
            datePicker.Format = DateTimePickerFormat.Custom;
            string dateType = JsonUtil.GetJVal(tempParam.componentDefine, "dateType").ToString();
            if (dateType == Talsarix.WebClient.ValueType.date.ToString())
            {
                datePicker.CustomFormat = "yyyy-MM-dd";
            }
            else if (dateType == Talsarix.WebClient.ValueType.datetime.ToString())
            {
                datePicker.CustomFormat = "yyyy-MM-dd HH:mm";
            }


            //自己修改系统默认日期
            if (defaultValue != null && defaultValue.Length > 0)
            {
                // Setting Text parses the default. If that throws, the exception is swallowed and
                // the picker keeps its current date.
                try
                {
                datePicker.Text = defaultValue[0];
                }
                catch (Exception)
                {

                }
            }
            datePicker.Tag = new ControlTag { ParamContainer = container, Service = simpleService };
            return datePicker;
        }
        #endregion

        #region  创建文本框
        /// <summary>
        /// Builds a free-text parameter box.
        /// </summary>
        public static Control CreateTextBox(IParamContainer container, ParameterPanelService simpleService, Parameter tempParam, Size size, string[] defaultValue)
        {
            TextBox textBox = new TextBox();
            textBox.Name = tempParam.id;
            textBox.Text = "";
            textBox.Size = size;
            if (defaultValue != null && defaultValue.Length > 0)
                textBox.Text = defaultValue[0];
            // Wired after the default text is set, so the initial value is not pushed. After that,
            // each edit pushes the text and reloads the dependents.
            textBox.TextChanged += new EventHandler(doParamChange);
            textBox.Tag = new ControlTag
            {
                ParamContainer = container,
                Service = simpleService,
                Param = tempParam
            };
            return textBox;
        }
        #endregion

        #region 创建列表参数
        /// <summary>
        /// Builds a grid of checkboxes or radio buttons. panelColumns must be positive, because
        /// InitListPanel divides by the column count.
        /// </summary>
        internal static Control CreateListPanel(IParamContainer container, ParameterPanelService simpleService, Parameter param, Size size, string[] defaultValue)
        {
            TableLayoutPanel listPanel = new TableLayoutPanel();
            listPanel.Size = size;
            listPanel.Dock = DockStyle.Fill;
            listPanel.AutoSize = true;
            JObject jobj = JObject.Parse(param.componentDefine);
            listPanel.ColumnCount = jobj.Value<int>("panelColumns");
            // Filled before the panel's own tag is set. Each button carries its own tag with value
            // and displayValue for GetValue.
            InitListPanel(listPanel, simpleService, param, defaultValue, container);
            listPanel.Tag = new ControlTag { ParamContainer = container, Service = simpleService, Param = param };
         
            return listPanel;
        }

        /// <summary>
        /// Fills the grid row by row from the standby rows, each [value, display]. multSelect picks
        /// checkboxes; otherwise radio buttons are used, which Windows Forms keeps exclusive within
        /// this panel.
        /// </summary>
        private static void InitListPanel(TableLayoutPanel panel, ParameterPanelService simpleService, Parameter param, string[] defaultValue, IParamContainer container)
        {
            string[][] datas = simpleService.getParamStandbyValue(param.id);

            // Rounds up: 7 items in 3 columns give 7/3 = 2 full rows plus 1 for the remainder, so
            // 3 rows.
            panel.RowCount = datas.Length / panel.ColumnCount + (datas.Length % panel.ColumnCount == 0 ? 0 : 1);
            foreach (ColumnStyle style in panel.ColumnStyles)
            {
                style.SizeType = SizeType.AutoSize;
            }
            foreach (RowStyle style in panel.RowStyles)
            {
                style.SizeType = SizeType.AutoSize;
            }
            // Clearing first lets doParamChange rebuild the panel without doubling the buttons.
            panel.Controls.Clear();
            // The first entry of defaultValue, if any, is a comma-separated list of the
            // preselected values.
            string[] defaultValues = defaultValue != null && defaultValue.Length > 0 ? defaultValue[0].Split(',') : new string[0];
            int row = 0;
            int col = 0;
            foreach (string[] item in datas)
            {
                if (param.multSelect)
                {
                    CheckBox cb = new CheckBox();
                    cb.Name = param.id;
                    cb.Text = item[1];
                    cb.Tag = new ControlTag { ParamContainer = container, Service = simpleService, Param = param, value = item[0], displayValue = item[1] };
                    foreach (string tempValue in defaultValues)
                    {
                        // Checkboxes and radio buttons are preselected by value (item[0]).
                        if (tempValue == item[0])
                        {
                            cb.Checked = true;
                            break;
                        }
                    }
                    // Wired after the preset check, so preselection does not push a value.
                    cb.CheckedChanged += new EventHandler(doParamChange);
                    // col steps right and wraps to the next row at ColumnCount, so in 3 columns
                    // item 4 lands at column 0, row 1.
                    panel.Controls.Add(cb, col++, row);
                    if (col == panel.ColumnCount)
                    {
                        col = 0;
                        row++;
                    }
                }
                else
                {
                    RadioButton rb = new RadioButton();
                    rb.Name = param.id;
                    rb.Text = item[1];
                    rb.Tag = new ControlTag { ParamContainer = container, Service = simpleService, Param = param, value = item[0], displayValue = item[1] };
                    foreach (string tempValue in defaultValues)
                    {
                        if (tempValue == item[0])
                        {
                            rb.Checked = true;
                            break;
                        }
                    }
                    // Switching radio buttons raises CheckedChanged on both the old and the new
                    // button, so doParamChange runs twice.
                    rb.CheckedChanged += new EventHandler(doParamChange);
                    panel.Controls.Add(rb, col++, row);
                    if (col == panel.ColumnCount)
                    {
                        col = 0;
                        row++;
                    }
                }
            }
        }
        #endregion
        #region 获取参数
        /// <summary>
        /// Reads a control back into a list whose entry 0 is the value and entry 1 the display
        /// text, chosen by componentType. An unknown type, a DateTime with another dateType, or a
        /// single-select tree with nothing selected or stored returns an empty list.
        /// </summary>
        public static List<string> GetValue(Parameter reportParam, Control ctrl)
        {
            var valueList = new List<string>();

            switch (reportParam.componentType)
            {
                // Text parameters use the raw text for both entries.
                case ComponentType.Text:
                    var textBox = (TextBox)ctrl;
                    valueList.Add(textBox.Text);
                    valueList.Add(textBox.Text);
                    break;
                case ComponentType.DateTime:
                    var datatimePicker = (DateTimePicker)ctrl;
                    var dateType = JsonUtil.GetJVal(reportParam.componentDefine, "dateType").ToString();
                    if (dateType == Talsarix.WebClient.ValueType.date.ToString())
                    {
                        valueList.Add(datatimePicker.Value.ToString("yyyy-MM-dd"));
                        valueList.Add(datatimePicker.Value.ToString("yyyy-MM-dd"));
                    }
                    else if (dateType == Talsarix.WebClient.ValueType.datetime.ToString())
                    {
                        valueList.Add(datatimePicker.Value.ToString("yyyy-MM-dd HH:mm"));
                        valueList.Add(datatimePicker.Value.ToString("yyyy-MM-dd HH:mm"));
                    }
                    break;
                // Joins the stored dialog pairs with commas: [["1","A"],["2","B"]] gives "1,2" and
                // "A,B".
                case ComponentType.UploadFile:
                    var checkedBox = (ComboTreeBox)ctrl;
                    var selection = checkedBox.DefaultValue as ParamStandByValueColloction;
                    var id = "";
                    var text = "";
                    for (int i = 0; i < selection.Value.Length; i++)
                    {
                        if (id != "")
                        {
                            id += ",";
                        }
                        id += selection.Value[i][0];
                        if (text != "")
                        {
                            text += ",";
                        }
                        text += selection.Value[i][1];
                    }
                    valueList.Add(id);
                    valueList.Add(text);
                    break;
                case ComponentType.ComboBox:
                    // A multi-select combo is the flat ComboTreeBox from initCheckBoxComboBox.
                    // Only top-level nodes in the Checked state count.
                    if (reportParam.multSelect)
                    {
                        var checkCombox = (ComboTreeBox)ctrl;
                        var checkedIds = "";
                        var checkedTexts = "";
                        for (int i = 0; i < checkCombox.Nodes.Count; i++)
                        {
                            var node = checkCombox.Nodes[i] as AsyncComboTreeNode;
                            if (node.CheckState == CheckState.Checked)
                            {
                                if (checkedIds != "")
                                {
                                    checkedIds += ",";
                                }
                                checkedIds += node.NodeId;
                                if (checkedTexts != "")
                                {
                                    checkedTexts += ",";
                                }
                                checkedTexts += node.Text;
                            }
                        }
                        valueList.Add(checkedIds);
                        valueList.Add(checkedTexts);
                    }
                    else
                    {
                        var comboBox = (ComboBox)ctrl;
                        var itemValue = (ParamStandByValue)comboBox.SelectedItem;
                        if (itemValue != null)
                        {
                            valueList.Add(itemValue.paramValue);
                            valueList.Add(itemValue.paramDisplayValue);
                        }
                        else
                        {
                            valueList.Add("");
                            valueList.Add("");
                        }
                    }

                    break;
                case ComponentType.MemberSelectTree:
                case ComponentType.DropDownSelectTree:
                case ComponentType.DateTreeSelect:
                    var comboTreeBox = (ComboTreeBox)ctrl;
                    if (comboTreeBox.ShowCheckBoxes)//多选
                    {
                        var treeIds = "";
                        var treeTexts = "";
                        // Every node is scanned in tree order, also under a collapsed branch. Only
                        // fetched nodes are entered, so expand placeholders are left out.
                        var allNodes = new List<ComboTreeNode>(comboTreeBox.Nodes);
                        // InsertRange puts a node's children right after it. Root R with children
                        // A and B, where A was fetched with child A1, becomes R, A, A1, B.
                        for (int k = 0; k < allNodes.Count; k++)
                            if (((AsyncComboTreeNode)allNodes[k]).hasFetch)
                                allNodes.InsertRange(k + 1, allNodes[k].Nodes);
                        foreach (ComboTreeNode record in allNodes)
                        {
                            var node = record as AsyncComboTreeNode;
                            if (node.Checked)
                            {
                                if (treeIds != "")
                                {
                                    treeIds += ",";
                                }
                                treeIds += node.NodeId;
                                if (treeTexts != "")
                                {
                                    treeTexts += ",";
                                }
                                treeTexts += node.Text;
                            }
                        }
                        valueList.Add(treeIds);
                        valueList.Add(treeTexts);
                    }
                    else//单选
                    {
                        // A selected node gives its NodeAlias as the display text, not its current
                        // Text.
                        if (comboTreeBox.SelectedNode != null)
                        {
                            var itemValue = (AsyncComboTreeNode)comboTreeBox.SelectedNode;

                            valueList.Add(itemValue.NodeId);
                            valueList.Add(itemValue.NodeAlias);
                        }
                        else if (comboTreeBox.DefaultValue is ParamStandByValue)
                        {
                            var itemValue = comboTreeBox.DefaultValue as ParamStandByValue;
                            valueList.Add(itemValue.paramValue);
                            valueList.Add(itemValue.paramDisplayValue);
                        }
                        else if (comboTreeBox.DefaultValue is ParamStandByValueColloction)
                        {
                            var standByValues = (ParamStandByValueColloction)comboTreeBox.DefaultValue;
                            var values = new StringBuilder();
                            var displays = new StringBuilder();
                            foreach (string[] p in standByValues.Value)
                            {
                                values.Append(p[0]).Append(',');
                                displays.Append(p[1]).Append(',');
                            }
                            if (values.Length > 0)
                            {
                                values.Length--;
                            }
                            if (displays.Length > 0)
                            {
                                displays.Length--;
                            }
                            valueList.Add(values.ToString());
                            valueList.Add(displays.ToString());
                        }
                    }

                   

                    break;
                case ComponentType.FreqDatePick:
                case ComponentType.FreqDatePickRange:
                    FreqDatePick freqDatePick = (FreqDatePick)ctrl;
                    string dateString = freqDatePick.DateString;
                    //不保存界面显示值
                    valueList.Add(dateString);
                    valueList.Add(dateString);
                    break;
                case ComponentType.radio:

                    var listPanel = (TableLayoutPanel)ctrl;
                    // The checked boxes, or the checked radio button, give one pair: the values
                    // and the display texts, each joined with commas. With nothing checked, both
                    // are empty.
                    var listIds = "";
                    var listTexts = "";
                    // Controls are read in the order they were added, which is row-major, so the
                    // joined ids follow the grid layout.
                    foreach (Control control in ctrl.Controls)
                    {
                        if (control is CheckBox)
                        {
                            CheckBox cb = (CheckBox)control;
                            if (cb.Checked)
                            {
                                ControlTag tag = (ControlTag)cb.Tag;
                                listIds += (listIds != "" ? "," : "") + tag.value;
                                listTexts += (listTexts != "" ? "," : "") + tag.displayValue;
                            }
                        }
                        else if (control is RadioButton)
                        {
                            RadioButton rb = (RadioButton)control;
                            if (rb.Checked)
                            {
                                ControlTag tag = (ControlTag)rb.Tag;
                                listIds += (listIds != "" ? "," : "") + tag.value;
                                listTexts += (listTexts != "" ? "," : "") + tag.displayValue;
                            }
                        }
                    }
                    valueList.Add(listIds);
                    valueList.Add(listTexts);
                    break;
            }
            return valueList;
        }
        #endregion
    }
}
