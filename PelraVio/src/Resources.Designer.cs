namespace PelraVio {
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PelraVio.Resources", typeof(Resources).Assembly);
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
        ///   查找类似 错误代码不正确! 的本地化字符串。
        /// </summary>
        public static string AddinRegisterForm_Code_Not_Correct {
            get {
                return ResourceManager.GetString("AddinRegisterForm_Code_Not_Correct", resourceCulture);
            }
        }
        
        public static string AddinRegisterForm_No_Client {
            get {
                return ResourceManager.GetString("AddinRegisterForm_No_Client", resourceCulture);
            }
        }
        
        public static string AddinRegisterForm_Phone_Empty {
            get {
                return ResourceManager.GetString("AddinRegisterForm_Phone_Empty", resourceCulture);
            }
        }
        /// <summary>
        ///   查找类似 联系电话长度不能大于20! 的本地化字符串。
        /// </summary>
        public static string AddinRegisterForm_Phone_TooLong {
            get {
                return ResourceManager.GetString("AddinRegisterForm_Phone_TooLong", resourceCulture);
            }
        }
        /// <summary>
        ///   查找类似 注册失败! 的本地化字符串。
        /// </summary>
        public static string AddinRegisterForm_Result {
            get {
                return ResourceManager.GetString("AddinRegisterForm_Result", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 学校名称不能为空! 的本地化字符串。
        /// </summary>
        public static string AddinRegisterForm_SchoolName_Empty {
            get {
                return ResourceManager.GetString("AddinRegisterForm_SchoolName_Empty", resourceCulture);
            }
        }
        /// <summary>
        ///   查找类似 学校名称长度不能大于50! 的本地化字符串。
        /// </summary>
        public static string AddinRegisterForm_SchoolName_TooLong {
            get {
                return ResourceManager.GetString("AddinRegisterForm_SchoolName_TooLong", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 姓名不能为空! 的本地化字符串。
        /// </summary>
        public static string AddinRegisterForm_UserName_Empty {
            get {
                return ResourceManager.GetString("AddinRegisterForm_UserName_Empty", resourceCulture);
            }
        }
        /// <summary>
        ///   查找类似 姓名长度不能大于20! 的本地化字符串。
        /// </summary>
        public static string AddinRegisterForm_UserName_TooLong {
            get {
                return ResourceManager.GetString("AddinRegisterForm_UserName_TooLong", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 模板文件必须为ppt或pptx格式！ 的本地化字符串。
        /// </summary>
        public static string CheckFileFormat_MustBePPT {
            get {
                return ResourceManager.GetString("CheckFileFormat_MustBePPT", resourceCulture);
            }
        }
        /// <summary>
        ///   查找类似 模板文件必须为doc,docx格式！ 的本地化字符串。
        /// </summary>
        public static string CheckFileFormat_MustBeWord {
            get {
                return ResourceManager.GetString("CheckFileFormat_MustBeWord", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 {0} 没有office插件授权! 的本地化字符串。
        /// </summary>
        public static string CheckLicense_NOLicense {
            get {
                return ResourceManager.GetString("CheckLicense_NOLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 列索引必须为正整数。 的本地化字符串。
        /// </summary>
        public static string ConvertUtil_ToExcelColumnName_MustBePositive {
            get {
                return ResourceManager.GetString("ConvertUtil_ToExcelColumnName_MustBePositive", resourceCulture);
            }
        }
        /// <summary>
        ///   查找类似 在{0}下没有找到配置文件！请先安装AutoUpdater组件。 的本地化字符串。
        /// </summary>
        public static string ExcelAddin_AutoUpdate_ConfigFile_NotExist {
            get {
                return ResourceManager.GetString("ExcelAddin_AutoUpdate_ConfigFile_NotExist", resourceCulture);
            }
        }
        /// <summary>
        ///   查找类似 发生错误 的本地化字符串。
        /// </summary>
        public static string ExcelAddin_AutoUpdater_Error {
            get {
                return ResourceManager.GetString("ExcelAddin_AutoUpdater_Error", resourceCulture);
            }
        }
        /// <summary>
        ///   查找类似 已经是最新版本！ 的本地化字符串。
        /// </summary>
        public static string ExcelAddin_AutoUpdater_LatestVersion {
            get {
                return ResourceManager.GetString("ExcelAddin_AutoUpdater_LatestVersion", resourceCulture);
            }
        }
        /// <summary>
        ///   查找类似 查找服务地址出错！ 的本地化字符串。
        /// </summary>
        public static string ExceptionUtil_Application_ThreadException_ServerInfo {
            get {
                return ResourceManager.GetString("ExceptionUtil_Application_ThreadException_ServerInfo", resourceCulture);
            }
        }
        /// <summary>
        ///   查找类似 插入图表出错：\r\n {0} 的本地化字符串。
        /// </summary>
        public static string InsertOfficeChart_Error {
            get {
                return ResourceManager.GetString("InsertOfficeChart_Error", resourceCulture);
            }
        }
        /// <summary>
        ///   查找类似 此操作将删除所有已经插入的图片或图表或表格，是否确认刷新? 的本地化字符串。
        /// </summary>
        public static string InsertTable_Confirm {
            get {
                return ResourceManager.GetString("InsertTable_Confirm", resourceCulture);
            }
        }
        /// <summary>
        ///   查找类似 动态连接库{0}加载失败：{1} 的本地化字符串。
        /// </summary>
        public static string LoadDLL_Error {
            get {
                return ResourceManager.GetString("LoadDLL_Error", resourceCulture);
            }
        }
        /// <summary>
        ///   查找类似 加载配置文件出错! 的本地化字符串。
        /// </summary>
        public static string LogConfigUtil_Config_Err {
            get {
                return ResourceManager.GetString("LogConfigUtil_Config_Err", resourceCulture);
            }
        }
        /// <summary>
        ///   查找类似 office插件安装不正确，请重新安装完整版插件！ 的本地化字符串。
        /// </summary>
        public static string OfficeAddin_Installation_Uncorrect {
            get {
                return ResourceManager.GetString("OfficeAddin_Installation_Uncorrect", resourceCulture);
            }
        }
        /// <summary>
        ///   查找类似 含有引用的文本框，父对象只能为文档的Body，不能为内容控件！ 的本地化字符串。
        /// </summary>
        public static string ParentIsContentControl {
            get {
                return ResourceManager.GetString("ParentIsContentControl", resourceCulture);
            }
        }
        /// <summary>
        ///   查找类似 PPT模块的表格行数请不要超过75行！ 的本地化字符串。
        /// </summary>
        public static string PPT_More_75rows {
            get {
                return ResourceManager.GetString("PPT_More_75rows", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 单元格 的本地化字符串。
        /// </summary>
        public static string Ref_Cell {
            get {
                return ResourceManager.GetString("Ref_Cell", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 图表 的本地化字符串。
        /// </summary>
        public static string Ref_Chart {
            get {
                return ResourceManager.GetString("Ref_Chart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Excel文件 的本地化字符串。
        /// </summary>
        public static string Ref_ExcelFile {
            get {
                return ResourceManager.GetString("Ref_ExcelFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 参数 的本地化字符串。
        /// </summary>
        public static string Ref_Param {
            get {
                return ResourceManager.GetString("Ref_Param", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 图片 的本地化字符串。
        /// </summary>
        public static string Ref_Picture {
            get {
                return ResourceManager.GetString("Ref_Picture", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 报表参数 的本地化字符串。
        /// </summary>
        public static string Ref_Report_Param {
            get {
                return ResourceManager.GetString("Ref_Report_Param", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 表格 的本地化字符串。
        /// </summary>
        public static string Ref_Table {
            get {
                return ResourceManager.GetString("Ref_Table", resourceCulture);
            }
        }
        /// <summary>
        ///   查找类似 选择模板文件 的本地化字符串。
        /// </summary>
        public static string Select_PPT_File {
            get {
                return ResourceManager.GetString("Select_PPT_File", resourceCulture);
            }
        }
        /// <summary>
        ///   查找类似 选择模板文件 的本地化字符串。
        /// </summary>
        public static string Select_WordFile {
            get {
                return ResourceManager.GetString("Select_WordFile", resourceCulture);
            }
        }
        /// <summary>
        ///   查找类似 引用元素不能插入在文档主体末尾的段落标志符前! 的本地化字符串。
        /// </summary>
        public static string Word_LineEnd_CannotInsert {
            get {
                return ResourceManager.GetString("Word_LineEnd_CannotInsert", resourceCulture);
            }
        }
    }
}
