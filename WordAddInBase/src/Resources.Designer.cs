namespace WordAddInBase {
    /// <summary>
    ///   一个强类型的资源类，用于查找本地化的字符串等。
    /// </summary>
    // 此类是由 StronglyTypedResourceBuilder
    // 类通过类似于 ResGen 或 Visual Studio 的工具自动生成的。
    // 若要添加或移除成员，请编辑 .ResX 文件，然后重新运行 ResGen
    // (以 /str 作为命令选项)，或重新生成 VS 项目。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   返回此类使用的缓存的 ResourceManager 实例。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("WordAddInBase.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   使用此强类型资源类，为所有资源查找
        ///   替代当前线程的 CurrentUICulture 属性。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   查找类似 正在清除数据... 的本地化字符串。
        /// </summary>
        public static string ActionBaseHandler_Clearing {
            get {
                return ResourceManager.GetString("ActionBaseHandler_Clearing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 报表引用的数据集已经不存在！ 的本地化字符串。
        /// </summary>
        public static string ActionBaseHandler_DataSet_NotExist {
            get {
                return ResourceManager.GetString("ActionBaseHandler_DataSet_NotExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 将清除文档中所有报表的数据，是否继续？ 的本地化字符串。
        /// </summary>
        public static string ActionBaseHandler_doClearData {
            get {
                return ResourceManager.GetString("ActionBaseHandler_doClearData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 正在获取参数... 的本地化字符串。
        /// </summary>
        public static string ActionBaseHandler_GetParaming {
            get {
                return ResourceManager.GetString("ActionBaseHandler_GetParaming", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 该报表没有可插入的图表！ 的本地化字符串。
        /// </summary>
        public static string ActionBaseHandler_NO_CHART {
            get {
                return ResourceManager.GetString("ActionBaseHandler_NO_CHART", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 该资源不属于当前登录的服务器，不能插入！ 的本地化字符串。
        /// </summary>
        public static string ActionBaseHandler_OnDragDrop_Disable {
            get {
                return ResourceManager.GetString("ActionBaseHandler_OnDragDrop_Disable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 提示信息 的本地化字符串。
        /// </summary>
        public static string ActionBaseHandler_Prompt_Information {
            get {
                return ResourceManager.GetString("ActionBaseHandler_Prompt_Information", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 文档尚未发布到服务器，请先发布后再刷新！ 的本地化字符串。
        /// </summary>
        public static string ActionBaseHandler_Refresh_Publish {
            get {
                return ResourceManager.GetString("ActionBaseHandler_Refresh_Publish", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 表格没有数据！ 的本地化字符串。
        /// </summary>
        public static string ActionBaseHandler_TableNoData {
            get {
                return ResourceManager.GetString("ActionBaseHandler_TableNoData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 浇注为静态数据后,将无法通过点击刷新数据来更新数据,是否浇注? 的本地化字符串。
        /// </summary>
        public static string ActionBaseHandler_ToStaticData {
            get {
                return ResourceManager.GetString("ActionBaseHandler_ToStaticData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Bitmap BI3OLAP_REPORT {
            get {
                object obj = ResourceManager.GetObject("BI3OLAP_REPORT", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Bitmap BI3OLAP_REPORT_CHECK {
            get {
                object obj = ResourceManager.GetObject("BI3OLAP_REPORT_CHECK", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Bitmap BI3OLAP_REPORT_DEL {
            get {
                object obj = ResourceManager.GetObject("BI3OLAP_REPORT_DEL", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Bitmap button_bgicon_newFolder {
            get {
                object obj = ResourceManager.GetObject("button_bgicon_newFolder", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Bitmap CALC_FIELDS {
            get {
                object obj = ResourceManager.GetObject("CALC_FIELDS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Bitmap CALC_FIELDS_DEL {
            get {
                object obj = ResourceManager.GetObject("CALC_FIELDS_DEL", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 引用参数 的本地化字符串。
        /// </summary>
        public static string CalculateRuleForm_ImportParam {
            get {
                return ResourceManager.GetString("CalculateRuleForm_ImportParam", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 定位单元格 的本地化字符串。
        /// </summary>
        public static string CalculateRuleForm_LocateCell {
            get {
                return ResourceManager.GetString("CalculateRuleForm_LocateCell", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 列不能为空！ 的本地化字符串。
        /// </summary>
        public static string CalculateRuleForm_Tip_ColumnCannotEmpty {
            get {
                return ResourceManager.GetString("CalculateRuleForm_Tip_ColumnCannotEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 列必须大于0！ 的本地化字符串。
        /// </summary>
        public static string CalculateRuleForm_Tip_ColumnGreateZero {
            get {
                return ResourceManager.GetString("CalculateRuleForm_Tip_ColumnGreateZero", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 行不能为空！ 的本地化字符串。
        /// </summary>
        public static string CalculateRuleForm_Tip_RowCannotEmpty {
            get {
                return ResourceManager.GetString("CalculateRuleForm_Tip_RowCannotEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 行必须大于0！ 的本地化字符串。
        /// </summary>
        public static string CalculateRuleForm_Tip_RowGreateZero {
            get {
                return ResourceManager.GetString("CalculateRuleForm_Tip_RowGreateZero", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 取消 的本地化字符串。
        /// </summary>
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Bitmap Chart {
            get {
                object obj = ResourceManager.GetObject("Chart", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Bitmap Chart_DEL {
            get {
                object obj = ResourceManager.GetObject("Chart_DEL", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Bitmap check {
            get {
                object obj = ResourceManager.GetObject("check", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 无法连接到服务器，请检查网络和服务器地址！ 的本地化字符串。
        /// </summary>
        public static string CheckConnect_Error_Connect {
            get {
                return ResourceManager.GetString("CheckConnect_Error_Connect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 服务器出错： 的本地化字符串。
        /// </summary>
        public static string CheckConnect_Error_Server {
            get {
                return ResourceManager.GetString("CheckConnect_Error_Server", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 未知错误： 的本地化字符串。
        /// </summary>
        public static string CheckConnect_Error_Unknown {
            get {
                return ResourceManager.GetString("CheckConnect_Error_Unknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Bitmap DEFAULT_TREENODE {
            get {
                object obj = ResourceManager.GetObject("DEFAULT_TREENODE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 开发版 的本地化字符串。
        /// </summary>
        public static string Develop_Version {
            get {
                return ResourceManager.GetString("Develop_Version", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 正在登录... 的本地化字符串。
        /// </summary>
        public static string DoLogin_Doing {
            get {
                return ResourceManager.GetString("DoLogin_Doing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 已经登录！ 的本地化字符串。
        /// </summary>
        public static string Err_hasLogin {
            get {
                return ResourceManager.GetString("Err_hasLogin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 取数 的本地化字符串。
        /// </summary>
        public static string ExtractNum {
            get {
                return ResourceManager.GetString("ExtractNum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Bitmap FREE_REPORT {
            get {
                object obj = ResourceManager.GetObject("FREE_REPORT", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Bitmap FREE_REPORT_CHECK {
            get {
                object obj = ResourceManager.GetObject("FREE_REPORT_CHECK", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Bitmap Import {
            get {
                object obj = ResourceManager.GetObject("Import", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 删除 的本地化字符串。
        /// </summary>
        public static string ImportResourceTree_Delete_Caption {
            get {
                return ResourceManager.GetString("ImportResourceTree_Delete_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 从文档中删除该项 的本地化字符串。
        /// </summary>
        public static string ImportResourceTree_Delete_Desc {
            get {
                return ResourceManager.GetString("ImportResourceTree_Delete_Desc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 清除数据 的本地化字符串。
        /// </summary>
        public static string ImportResourceTree_DeleteData_Caption {
            get {
                return ResourceManager.GetString("ImportResourceTree_DeleteData_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 清除文档中该项插入的数据 的本地化字符串。
        /// </summary>
        public static string ImportResourceTree_DeleteData_Desc {
            get {
                return ResourceManager.GetString("ImportResourceTree_DeleteData_Desc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 删除报表 的本地化字符串。
        /// </summary>
        public static string ImportResourceTree_DeleteReport_Caption {
            get {
                return ResourceManager.GetString("ImportResourceTree_DeleteReport_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 从文档中删除该报表及其插入的全部内容 的本地化字符串。
        /// </summary>
        public static string ImportResourceTree_DeleteReport_Desc {
            get {
                return ResourceManager.GetString("ImportResourceTree_DeleteReport_Desc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 编辑 的本地化字符串。
        /// </summary>
        public static string ImportResourceTree_Edit_Caption {
            get {
                return ResourceManager.GetString("ImportResourceTree_Edit_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 修改引用的单元格或参数 的本地化字符串。
        /// </summary>
        public static string ImportResourceTree_Edit_Desc {
            get {
                return ResourceManager.GetString("ImportResourceTree_Edit_Desc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 重命名 的本地化字符串。
        /// </summary>
        public static string ImportResourceTree_ModifyName_Caption {
            get {
                return ResourceManager.GetString("ImportResourceTree_ModifyName_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 修改名称 的本地化字符串。
        /// </summary>
        public static string ImportResourceTree_ModifyName_Desc {
            get {
                return ResourceManager.GetString("ImportResourceTree_ModifyName_Desc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 刷新数据 的本地化字符串。
        /// </summary>
        public static string ImportResourceTree_Refresh_Caption {
            get {
                return ResourceManager.GetString("ImportResourceTree_Refresh_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 从服务器重新取数 的本地化字符串。
        /// </summary>
        public static string ImportResourceTree_Refresh_Desc {
            get {
                return ResourceManager.GetString("ImportResourceTree_Refresh_Desc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 刷新数据和样式 的本地化字符串。
        /// </summary>
        public static string ImportResourceTree_RefreshDataAndStyle_Caption {
            get {
                return ResourceManager.GetString("ImportResourceTree_RefreshDataAndStyle_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 从服务器重新取数，并更新表格样式 的本地化字符串。
        /// </summary>
        public static string ImportResourceTree_RefreshDataAndStyle_Desc {
            get {
                return ResourceManager.GetString("ImportResourceTree_RefreshDataAndStyle_Desc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 转为静态数据 的本地化字符串。
        /// </summary>
        public static string ImportResourceTree_Static_Caption {
            get {
                return ResourceManager.GetString("ImportResourceTree_Static_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 转为静态数据后不能再刷新 的本地化字符串。
        /// </summary>
        public static string ImportResourceTree_Static_Desc {
            get {
                return ResourceManager.GetString("ImportResourceTree_Static_Desc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Bitmap Invalid {
            get {
                object obj = ResourceManager.GetObject("Invalid", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 无法连接到服务器，请检查服务器地址！ 的本地化字符串。
        /// </summary>
        public static string Login_ConnectErr {
            get {
                return ResourceManager.GetString("Login_ConnectErr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 连接服务器失败，请检查网络！ 的本地化字符串。
        /// </summary>
        public static string Login_Err_connect {
            get {
                return ResourceManager.GetString("Login_Err_connect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 登录失败，服务器出错： 的本地化字符串。
        /// </summary>
        public static string Login_Err_Server {
            get {
                return ResourceManager.GetString("Login_Err_Server", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 登录失败： 的本地化字符串。
        /// </summary>
        public static string Login_Err_Unknown {
            get {
                return ResourceManager.GetString("Login_Err_Unknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 用户名或密码错误！ 的本地化字符串。
        /// </summary>
        public static string Login_Err_UsernameOrPass {
            get {
                return ResourceManager.GetString("Login_Err_UsernameOrPass", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 确定 的本地化字符串。
        /// </summary>
        public static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 打开 的本地化字符串。
        /// </summary>
        public static string Open {
            get {
                return ResourceManager.GetString("Open", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 请选择要打开的文档！ 的本地化字符串。
        /// </summary>
        public static string OpenDocDialog_MustSelectReport {
            get {
                return ResourceManager.GetString("OpenDocDialog_MustSelectReport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 不支持打开该类型的文件！ 的本地化字符串。
        /// </summary>
        public static string OpenDocDialog_Open_NotSupportType {
            get {
                return ResourceManager.GetString("OpenDocDialog_Open_NotSupportType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Bitmap Parameter {
            get {
                object obj = ResourceManager.GetObject("Parameter", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 只能合并同一行的单元格！ 的本地化字符串。
        /// </summary>
        public static string ParamLayoutForm_Err_Merge {
            get {
                return ResourceManager.GetString("ParamLayoutForm_Err_Merge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Bitmap PICKDATA {
            get {
                object obj = ResourceManager.GetObject("PICKDATA", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 删除列 的本地化字符串。
        /// </summary>
        public static string PopupMenu_DeleteColumn {
            get {
                return ResourceManager.GetString("PopupMenu_DeleteColumn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 删除行 的本地化字符串。
        /// </summary>
        public static string PopupMenu_DeleteRow {
            get {
                return ResourceManager.GetString("PopupMenu_DeleteRow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 插入列 的本地化字符串。
        /// </summary>
        public static string PopupMenu_InsertColumn {
            get {
                return ResourceManager.GetString("PopupMenu_InsertColumn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 插入行 的本地化字符串。
        /// </summary>
        public static string PopupMenu_InsertRow {
            get {
                return ResourceManager.GetString("PopupMenu_InsertRow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 合并单元格 的本地化字符串。
        /// </summary>
        public static string PopupMenu_MergeCell {
            get {
                return ResourceManager.GetString("PopupMenu_MergeCell", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 设置列宽 的本地化字符串。
        /// </summary>
        public static string PopupMenu_SetColWidth {
            get {
                return ResourceManager.GetString("PopupMenu_SetColWidth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 拆分单元格 的本地化字符串。
        /// </summary>
        public static string PopupMenu_SplitCell {
            get {
                return ResourceManager.GetString("PopupMenu_SplitCell", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 正在刷新 {0}/{1}，已用时 {2:0.0} 秒... 的本地化字符串。
        /// </summary>
        public static string RefreshNode_Process {
            get {
                return ResourceManager.GetString("RefreshNode_Process", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Bitmap REPORT_GRID {
            get {
                object obj = ResourceManager.GetObject("REPORT_GRID", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Bitmap REPORT_GRID_DEL {
            get {
                object obj = ResourceManager.GetObject("REPORT_GRID_DEL", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 报表“{0}”在服务器上已经不存在！ 的本地化字符串。
        /// </summary>
        public static string Report_IsNotExist {
            get {
                return ResourceManager.GetString("Report_IsNotExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Bitmap Resource {
            get {
                object obj = ResourceManager.GetObject("Resource", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 资源面板初始化失败！ 的本地化字符串。
        /// </summary>
        public static string ResourcePane_InitFailed {
            get {
                return ResourceManager.GetString("ResourcePane_InitFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 请先选择一个文件夹！ 的本地化字符串。
        /// </summary>
        public static string ResourceSelectControl_buttonMakeFolder_Click {
            get {
                return ResourceManager.GetString("ResourceSelectControl_buttonMakeFolder_Click", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 根目录 的本地化字符串。
        /// </summary>
        public static string RootDir {
            get {
                return ResourceManager.GetString("RootDir", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 保存 的本地化字符串。
        /// </summary>
        public static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 该文件夹中已有同名的其他资源，请换一个名称！ 的本地化字符串。
        /// </summary>
        public static string SaveDocDialog_OnSave_HasSameName {
            get {
                return ResourceManager.GetString("SaveDocDialog_OnSave_HasSameName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 请选择保存到的文件夹！ 的本地化字符串。
        /// </summary>
        public static string SaveDocDialog_OnSave_MustSelectDir {
            get {
                return ResourceManager.GetString("SaveDocDialog_OnSave_MustSelectDir", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 名称不能为空！ 的本地化字符串。
        /// </summary>
        public static string SaveDocDialog_OnSave_NameErr {
            get {
                return ResourceManager.GetString("SaveDocDialog_OnSave_NameErr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 已有同名的文档，是否覆盖？ 的本地化字符串。
        /// </summary>
        public static string SaveDocDialog_OnSave_TipOverwrite {
            get {
                return ResourceManager.GetString("SaveDocDialog_OnSave_TipOverwrite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Bitmap SelectRes {
            get {
                object obj = ResourceManager.GetObject("SelectRes", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 所选单元格取不到值！ 的本地化字符串。
        /// </summary>
        public static string SelectRule_Error {
            get {
                return ResourceManager.GetString("SelectRule_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Bitmap SELF_TREENODE {
            get {
                object obj = ResourceManager.GetObject("SELF_TREENODE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Bitmap SIMPLE_REPORT {
            get {
                object obj = ResourceManager.GetObject("SIMPLE_REPORT", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Bitmap SIMPLE_REPORT_CHECK {
            get {
                object obj = ResourceManager.GetObject("SIMPLE_REPORT_CHECK", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Bitmap SPREADSHEET_REPORT {
            get {
                object obj = ResourceManager.GetObject("SPREADSHEET_REPORT", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Bitmap SPREADSHEET_REPORT_CHECK {
            get {
                object obj = ResourceManager.GetObject("SPREADSHEET_REPORT_CHECK", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 报表资源 的本地化字符串。
        /// </summary>
        public static string System_PanelName {
            get {
                return ResourceManager.GetString("System_PanelName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 请先退出单元格编辑状态！ 的本地化字符串。
        /// </summary>
        public static string System_ShouldExitEditCell {
            get {
                return ResourceManager.GetString("System_ShouldExitEditCell", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 提示 的本地化字符串。
        /// </summary>
        public static string System_Tip {
            get {
                return ResourceManager.GetString("System_Tip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 表格 的本地化字符串。
        /// </summary>
        public static string Table {
            get {
                return ResourceManager.GetString("Table", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 正在处理，请稍候... 的本地化字符串。
        /// </summary>
        public static string Tip_Doing {
            get {
                return ResourceManager.GetString("Tip_Doing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 数据超过100行，生成图表可能较慢，是否继续？ 的本地化字符串。
        /// </summary>
        public static string Tip_LargeData {
            get {
                return ResourceManager.GetString("Tip_LargeData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 没有Office插件的授权！ 的本地化字符串。
        /// </summary>
        public static string Tip_NoLicense {
            get {
                return ResourceManager.GetString("Tip_NoLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 当前用户没有使用Office插件的权限！ 的本地化字符串。
        /// </summary>
        public static string Tip_NoPermission {
            get {
                return ResourceManager.GetString("Tip_NoPermission", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 名称不能为空！ 的本地化字符串。
        /// </summary>
        public static string TreeNodeLabel_CannnotBeNull {
            get {
                return ResourceManager.GetString("TreeNodeLabel_CannnotBeNull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 图表 的本地化字符串。
        /// </summary>
        public static string Type_Chart {
            get {
                return ResourceManager.GetString("Type_Chart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 图片 的本地化字符串。
        /// </summary>
        public static string Type_Picture {
            get {
                return ResourceManager.GetString("Type_Picture", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        public static System.Drawing.Bitmap UNKNOWN_FILE_TYPE {
            get {
                object obj = ResourceManager.GetObject("UNKNOWN_FILE_TYPE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 正在处理... 的本地化字符串。
        /// </summary>
        public static string WaitWindow_Doing {
            get {
                return ResourceManager.GetString("WaitWindow_Doing", resourceCulture);
            }
        }
    }
}
