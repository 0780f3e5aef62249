/*
 * Builds a dialog where the user sets report parameters. initPanel stores the connection, node and
 * parameter array, sizes the form from the parameter count, and pushes values saved in the
 * document into the service. It then adds a label and a ParamControlBuilder control for each
 * displayed parameter, one 45-pixel row apiece, and finishes with OK and Cancel buttons. Later
 * lookups match a control's Name against a parameter id, and getParamValues reads the control
 * through ParamControlBuilder.GetValue. initPanel must run first, because reportParams stays null
 * until then.
 */
using System.Drawing;
using System.Windows.Forms;
using Talsarix.WebClient.Http;
using Talsarix.WebClient;
using System.Collections.Generic;

namespace WordAddInBase.ParameterPanel
{
    /// <summary>
    /// 参数设置界面，可配置参数
    /// </summary>
    public partial class ParameterPanelForm : Talsarix.WebClient.Util.FormBase, IParamContainer
    {
        /// <summary>
        /// Null until initPanel assigns it; getParamterById loops over it, and the form height and
        /// button row are computed from its full length, hidden entries included.
        /// </summary>
        private Parameter[] reportParams;
        /// <summary>
        /// Starts empty and is replaced in initPanel by the dictionary held by the document; the
        /// first two entries of each list are handed to setParamValue.
        /// </summary>
        private Dictionary<string, List<string>> paramDic = new Dictionary<string, List<string>>();
        public WebConnect addInStatus;

        /// <summary>
        /// Shared x coordinate for every parameter control; labels start at x 10 and are 150 wide,
        /// so controls sit to their right.
        /// </summary>
        private int paramComponentXPosition = 200;

        public Tree.AsyncTreeNode node;

        public ParameterPanelForm()
        {
            InitializeComponent();
            // initPanel later replaces this colour with Lavender.
            this.BackColor = Talsarix.WebClient.Util.GlobalConfig.DialogBackColor;
        }
        /// <summary>
        /// 显示并初始化参数设置界面
        /// </summary>
        /// <param name="paramService">参数设置服务，用于获取参数相关信息</param>
        /// <param name="doc">文档数据，保存参数值</param>
        /// <param name="initReportParams">参数设置</param>
        /// <param name="addInStatus">当前连接</param>
        /// <param name="node">节点</param>
        public void initPanel(ParameterPanelService paramService, DocumentData doc, Parameter[] initReportParams, WebConnect addInStatus, Tree.AsyncTreeNode node)
        {
            this.addInStatus = addInStatus;
            this.node = node;
            this.reportParams = initReportParams;
            
            this.Width = 400;
            // One 45-pixel row per parameter plus one row for the buttons and 30 extra; for
            // example, 3 parameters give 45 * 4 + 30 = 210.
            this.Height = 45 * (reportParams.Length + 1) + 30;
            this.BackColor = Color.Lavender;
            this.paramDic = doc.parametersValueDic;
            // This pass runs before the layout loop, which reads values back from the service
            // through getParamDefaultValue.
            foreach (Parameter item in this.reportParams)
            {
                if (item.display == false)
                    continue;
                List<string> paramValues = null;
                if (this.paramDic.TryGetValue(item.id, out paramValues))
                {
                    // Reads indices 0 and 1, so a stored list with fewer than two entries throws
                    // ArgumentOutOfRangeException here.
                    paramService.setParamValue(item.id, paramValues[0], paramValues[1]);
                }
            }
            // Counts only displayed parameters, so hidden ones leave no gap; row r puts its label
            // at y 15 + 45r and its control at y 10 + 45r, so row 2 gives 105 and 100.
            int index=0;
            foreach (Parameter item in this.reportParams)
            {
                
                
                if (item.display == false)
                {
                    continue;
                }
                string[] paramValue = paramService.getParamDefaultValue(item.id);
                Label lbl = new Label();
                lbl.Width = 150;
                string itemAlias=item.alias;
                
             
                // Aliases longer than 10 characters keep their first 9 plus "..", so a
                // 12-character alias shows as 11 characters; a full-width colon is then appended.
                lbl.Text = (itemAlias.Length > 10 ? itemAlias.Substring(0, 9) + ".." : itemAlias) + "：";
				
                int row = index++;
                lbl.Location = new System.Drawing.Point(10, 15 + row * 45);
                this.Controls.Add(lbl);
                if (item.componentType == ComponentType.Text)
                {
                    addTextBox(paramService, item, row, paramValue);
                }
                else if (item.componentType == ComponentType.List)
                {
                    // List parameters get a multi-select checkbox combo only when multSelect is
                    // true, otherwise a single-select combo; CASCADELIST always uses the checkbox
                    // combo, and Drill shares the Tree control.
                    if (item.multSelect==true)
                        this.addCheckBoxComboBox(paramService, item, row, paramValue);
                    else
                        addComboBox(paramService, item, row, paramValue);                    
                }
                else if (item.componentType == ComponentType.Date)
                {
                    this.addDataPicker(paramService, item, row, paramValue);
                }
                else if (item.componentType == ComponentType.Tree)
                {
                    this.addDropDownTree(paramService, item, row, paramValue);
                }
                else if (item.componentType == ComponentType.OLAP)
                {
                    // Unlike the other types, OLAP looks up standby values and fetches defaults
                    // again instead of using paramValue, and passes no group box.
                    addOlapDropDownTree(paramService, item, this.node, null, row, paramService.getParamStandbyValue(item.id), paramService.getParamDefaultValue(item.id));
                }
                else if (item.componentType == ComponentType.Drill)
                {
                    this.addDropDownTree(paramService, item, row, paramValue);
                }
                else if (item.componentType == ComponentType.CASCADELIST)
                {
                    this.addCheckBoxComboBox(paramService, item, row, paramValue);
                }
            }

            Button btnOk = new Button();
            // The DialogResult makes a modal ShowDialog return OK or Cancel, while closeForm
            // closes the form on either click.
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Click += new System.EventHandler(this.closeForm);
            btnOk.Text = Resources.OK;
            // The button y uses the full parameter count, so with 3 parameters both buttons sit at
            // y 135, below the last control at y 100.
            btnOk.Location = new System.Drawing.Point(100, 45 * reportParams.Length);

            this.Controls.Add(btnOk);


            Button btnCancle = new Button();
            btnCancle.DialogResult = DialogResult.Cancel;
            btnCancle.Click += new System.EventHandler(this.closeForm);
            btnCancle.Text = Resources.Cancel;
            btnCancle.Location = new System.Drawing.Point(200, 45 * reportParams.Length);
            this.Controls.Add(btnCancle);

            this.StartPosition = FormStartPosition.CenterScreen;

        }
        /// <summary>
        /// Places the OLAP control in the given row like the other add methods, and also returns it
        /// to the caller.
        /// </summary>
        protected Control addOlapDropDownTree(ParameterPanelService paramService, Parameter tempParam, Tree.AsyncTreeNode resNode, GroupBox groupBox, int yPosition, string[][] paramVals, string[] defVals)
        {
            Control paramConrol = ParamControlBuilder.CreateOlapDropDownTree(this, paramService, tempParam, new Size(150, 21), defVals);
            paramConrol.Location = new Point(this.paramComponentXPosition, 10 + yPosition * 45);
            this.Controls.Add(paramConrol);
            return paramConrol;
        }
        private void treeCom_OlapAfterSelect(object sender, TreeViewEventArgs e)
        {

        }
       
        /// <summary>
        /// 根据ID返回参数
        /// </summary>
        /// <param name="paramId"></param>
        /// <returns></returns>
        protected Parameter getParamterById(string paramId)
        {
            // Linear search that returns the first parameter with a matching id, or null when none
            // matches.
            foreach (Parameter item in this.reportParams)
            {
                if (item.id == paramId)
                {
                    return item;
                }
            }
            return null;
        }
        /// <summary>
        /// 添加文本框到参数界面
        /// </summary>
        /// <param name="tempParam">参数信息</param>
        /// <param name="index">参数序号</param>
        /// <param name="defaultValue">参数默认值</param>
        protected void addTextBox(ParameterPanelService simpleService, Parameter tempParam, int index, string[] defaultValue)
        {
            // Each add method builds a 150 by 21 control, places it at x 200 and y 10 + 45 *
            // index, five pixels above its label's row, and adds it to the form.
            Control paramConrol = ParamControlBuilder.CreateTextBox(this, simpleService, tempParam, new Size(150, 21), defaultValue);
            paramConrol.Location = new Point(this.paramComponentXPosition, 10+index * 45);
            this.Controls.Add(paramConrol);
        }

        /// <summary>
        /// 添加多选下拉列表到参数界面
        /// </summary>
        /// <param name="tempParam">参数信息</param>
        /// <param name="index">参数序号</param>
        /// <param name="defaultValue">参数默认值</param>
        protected void addCheckBoxComboBox(ParameterPanelService paramService, Parameter tempParam, int index, string[] defaultValue)
        {
            Control paramConrol = ParamControlBuilder.CreateCheckBoxComboBox(this, paramService, tempParam, new Size(150, 21), defaultValue);
            paramConrol.Location = new Point(this.paramComponentXPosition, 10 + index * 45);
            this.Controls.Add(paramConrol);
        }

        /// <summary>
        /// 添加下拉列表到参数界面
        /// </summary>
        /// <param name="tempParam">参数信息</param>
        /// <param name="index">参数序号</param>
        /// <param name="defaultValue">参数默认值</param>
        protected void addComboBox(ParameterPanelService simpleService, Parameter tempParam, int index, string[] defaultValue)
        {
            Control paramConrol = ParamControlBuilder.CreateComboBox(this, simpleService, tempParam, new Size(150, 21), defaultValue);
            paramConrol.Location = new Point(this.paramComponentXPosition, 10 + index * 45);
            this.Controls.Add(paramConrol);
        }

        /// <summary>
        /// 添加日期选择框到参数界面
        /// </summary>
        /// <param name="tempParam">参数信息</param>
        /// <param name="index">参数序号</param>
        /// <param name="defaultValue">参数默认值</param>
        protected void addDataPicker(ParameterPanelService simpleService, Parameter tempParam, int index, string[] defaultValue)
        {
            Control paramConrol = ParamControlBuilder.CreateDataPicker(this, simpleService, tempParam, new Size(150, 21), defaultValue);
            paramConrol.Location = new Point(this.paramComponentXPosition, 10 + index * 45);
            this.Controls.Add(paramConrol);
        }
        /// <summary>
        /// 添加下拉树列表到界面
        /// </summary>
        /// <param name="tempParam">参数信息</param>
        /// <param name="index">参数序号</param>
        /// <param name="defaultValue">参数默认值</param>
        protected void addDropDownTree(ParameterPanelService simpleService, Parameter tempParam, int index, string[] defaultValue)
        {
            Control paramConrol = ParamControlBuilder.CreateDropDownTree(this, simpleService, tempParam, null, new Size(150, 21), defaultValue);
            paramConrol.Location = new Point(this.paramComponentXPosition, 10 + index * 45);
            this.Controls.Add(paramConrol);
        }

        /// <summary>
        /// 根据参数ID得到参数界面的参数控件
        /// </summary>
        /// <param name="paramId">参数ID</param>
        /// <returns></returns>
        public Control getControlById(string paramId)
        {
            // Searches only the form's direct children and returns the first control whose Name
            // equals the id, or null.
            foreach (Control item in this.Controls)
            {
                if (item.Name == paramId)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// 根据参数id，获取控件上的参数值
        /// </summary>
        /// <param name="paramId"></param>
        /// <returns></returns>
        public List<string> getParamValuesByParameterId(string paramId)
        {
            // Resolves the id to its Parameter, then reads the matching control through
            // getParamValues.
            Parameter reportParam = getParamterById(paramId);
            return getParamValues(reportParam);
        }


        private void closeForm(object sender, System.EventArgs e)
        {
            // The button's DialogResult is already set when this runs, so closing keeps the OK or
            // Cancel result.
            this.Close();                       
        }


        /// <summary>
        /// 得到参数和参数值的对应关系
        /// </summary>
        public Dictionary<string, List<string>> ParametersValue
        {
            get
            {
                // Returns the dictionary taken from the document; nothing in this class writes the
                // controls' values back into it.
                return this.paramDic;
            }
        }
        /// <summary>
        /// 获取参数的值
        /// </summary>
        /// <param name="reportParam"></param>
        /// <returns></returns>
        public List<string> getParamValues(Parameter reportParam)
        {
            // Uses the first control whose Name equals the parameter id; hidden parameters get no
            // control, so they return an empty list.
            foreach (Control item in this.Controls)
            {
                if (item.Name == reportParam.id)
                {
                    return ParamControlBuilder.GetValue(reportParam, item);
                }
            }
            return new List<string>();


        }
    }
}
