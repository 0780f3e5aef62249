namespace WordAddInBase.Properties {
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
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   返回此类使用的缓存的 ResourceManager 实例。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("WordAddInBase.Properties.Resources", typeof(Resources).Assembly);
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
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   查找类似 图表 的本地化字符串。
        /// </summary>
        internal static string SystemResourceTree_Chart {
            get {
                return ResourceManager.GetString("SystemResourceTree_Chart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 单元格 的本地化字符串。
        /// </summary>
        internal static string SystemResourceTree_ImportCell {
            get {
                return ResourceManager.GetString("SystemResourceTree_ImportCell", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 参数 的本地化字符串。
        /// </summary>
        internal static string SystemResourceTree_ImportParam {
            get {
                return ResourceManager.GetString("SystemResourceTree_ImportParam", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 图片 的本地化字符串。
        /// </summary>
        internal static string SystemResourceTree_ImportPic {
            get {
                return ResourceManager.GetString("SystemResourceTree_ImportPic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 表格 的本地化字符串。
        /// </summary>
        internal static string SystemResourceTree_ImportTable {
            get {
                return ResourceManager.GetString("SystemResourceTree_ImportTable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 插入 的本地化字符串。
        /// </summary>
        internal static string SystemResourceTree_Insert_Caption {
            get {
                return ResourceManager.GetString("SystemResourceTree_Insert_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 插入到文档中 的本地化字符串。
        /// </summary>
        internal static string SystemResourceTree_Insert_Desc {
            get {
                return ResourceManager.GetString("SystemResourceTree_Insert_Desc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 取数 的本地化字符串。
        /// </summary>
        internal static string SystemResourceTree_PickCell {
            get {
                return ResourceManager.GetString("SystemResourceTree_PickCell", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 预览 的本地化字符串。
        /// </summary>
        internal static string SystemResourceTree_Preview_Caption {
            get {
                return ResourceManager.GetString("SystemResourceTree_Preview_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 在浏览器中预览报表 的本地化字符串。
        /// </summary>
        internal static string SystemResourceTree_Preview_Desc {
            get {
                return ResourceManager.GetString("SystemResourceTree_Preview_Desc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 引用单元格 的本地化字符串。
        /// </summary>
        internal static string SystemResourceTree_RefCell_Caption {
            get {
                return ResourceManager.GetString("SystemResourceTree_RefCell_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 引用报表单元格或参数的值 的本地化字符串。
        /// </summary>
        internal static string SystemResourceTree_RefCell_Desc {
            get {
                return ResourceManager.GetString("SystemResourceTree_RefCell_Desc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 刷新 的本地化字符串。
        /// </summary>
        internal static string SystemResourceTree_Refresh_Caption {
            get {
                return ResourceManager.GetString("SystemResourceTree_Refresh_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 重新读取服务器上的资源目录 的本地化字符串。
        /// </summary>
        internal static string SystemResourceTree_Refresh_Desc {
            get {
                return ResourceManager.GetString("SystemResourceTree_Refresh_Desc", resourceCulture);
            }
        }
    }
}
