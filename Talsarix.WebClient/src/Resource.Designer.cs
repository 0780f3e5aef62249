#pragma warning disable 1591

namespace Talsarix.WebClient {
    
    
    /// <summary>
    ///   一个强类型的资源类，用于查找本地化的字符串等。
    /// </summary>
    // 此类是由 StronglyTypedResourceBuilder
    // 类通过类似于 ResGen 或 Visual Studio 的工具自动生成的。
    // 若要添加或移除成员，请编辑 .ResX 文件，然后重新运行 ResGen
    // (以 /str 作为命令选项)，或重新生成 VS 项目。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource() {
        }
        
        /// <summary>
        ///   返回此类使用的缓存的 ResourceManager 实例。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Talsarix.WebClient.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   针对使用此强类型资源类的所有资源查找
        ///   重写当前线程的 CurrentUICulture 属性。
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
        ///   查找类似 数据包: {0} 的本地化字符串。
        /// </summary>
        internal static string AboutForm_PakageData {
            get {
                return ResourceManager.GetString("AboutForm_PakageData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 服务器版本: {0} 的本地化字符串。
        /// </summary>
        internal static string AboutForm_ServerVersion {
            get {
                return ResourceManager.GetString("AboutForm_ServerVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 未登录 的本地化字符串。
        /// </summary>
        internal static string AboutForm_UnLogin {
            get {
                return ResourceManager.GetString("AboutForm_UnLogin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 总激活用户数：{0} 的本地化字符串。
        /// </summary>
        internal static string License_AuthorizedUsersCount {
            get {
                return ResourceManager.GetString("License_AuthorizedUsersCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 内测版 的本地化字符串。
        /// </summary>
        internal static string License_Evaluation {
            get {
                return ResourceManager.GetString("License_Evaluation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 有效期至：{0} 的本地化字符串。
        /// </summary>
        internal static string License_Expiration {
            get {
                return ResourceManager.GetString("License_Expiration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 正式版 的本地化字符串。
        /// </summary>
        internal static string License_Formal {
            get {
                return ResourceManager.GetString("License_Formal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 授权客户：{0} 的本地化字符串。
        /// </summary>
        internal static string License_Licensee {
            get {
                return ResourceManager.GetString("License_Licensee", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 {0}并发手机用户数 的本地化字符串。
        /// </summary>
        internal static string License_MobileCount {
            get {
                return ResourceManager.GetString("License_MobileCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 未读取到授权文件 的本地化字符串。
        /// </summary>
        internal static string License_NoMessage {
            get {
                return ResourceManager.GetString("License_NoMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 {0}并发报表数 的本地化字符串。
        /// </summary>
        internal static string License_ReportCount {
            get {
                return ResourceManager.GetString("License_ReportCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 {0}并发用户数 的本地化字符串。
        /// </summary>
        internal static string License_SessionCount {
            get {
                return ResourceManager.GetString("License_SessionCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 授权类型：{0} 的本地化字符串。
        /// </summary>
        internal static string License_Type {
            get {
                return ResourceManager.GetString("License_Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 不限制 的本地化字符串。
        /// </summary>
        internal static string License_Unlimited {
            get {
                return ResourceManager.GetString("License_Unlimited", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 密码不能为空 的本地化字符串。
        /// </summary>
        internal static string LoginForm_Tip_PasswordIsEmpty {
            get {
                return ResourceManager.GetString("LoginForm_Tip_PasswordIsEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 错误代码：{0}
        ///错误信息：{1} 的本地化字符串。
        /// </summary>
        internal static string RemoteInvoker_LoginError {
            get {
                return ResourceManager.GetString("RemoteInvoker_LoginError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 错误代码：{0}
        ///错误信息：{1} 的本地化字符串。
        /// </summary>
        internal static string RemoteInvoker_UserError {
            get {
                return ResourceManager.GetString("RemoteInvoker_UserError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 服务器默认语言 的本地化字符串。
        /// </summary>
        internal static string ServerConfigControl_Default_language {
            get {
                return ResourceManager.GetString("ServerConfigControl_Default_language", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 English 的本地化字符串。
        /// </summary>
        internal static string ServerConfigControl_en {
            get {
                return ResourceManager.GetString("ServerConfigControl_en", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 服务器配置不正确，请联系您的管理员 的本地化字符串。
        /// </summary>
        internal static string ServerConfigControl_Url_Error {
            get {
                return ResourceManager.GetString("ServerConfigControl_Url_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 简体中文 的本地化字符串。
        /// </summary>
        internal static string ServerConfigControl_zh_cn {
            get {
                return ResourceManager.GetString("ServerConfigControl_zh_cn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 繁體中文 的本地化字符串。
        /// </summary>
        internal static string ServerConfigControl_zh_TW {
            get {
                return ResourceManager.GetString("ServerConfigControl_zh_TW", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 错误 的本地化字符串。
        /// </summary>
        internal static string System_Tip {
            get {
                return ResourceManager.GetString("System_Tip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 错误代码：{0}
        ///错误信息：{1} 的本地化字符串。
        /// </summary>
        internal static string WebConnect_UserError {
            get {
                return ResourceManager.GetString("WebConnect_UserError", resourceCulture);
            }
        }
    }
}

#pragma warning restore 1591
