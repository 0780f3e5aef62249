/*
 * Keeps per-user client settings in LoginInfo.xml under the user's application-data folder, and
 * reads defaults from a config file in the add-in's install directory. The constructor derives the
 * working folders from the add-in info. Readers go through LoadLoginDoc, which loads the login
 * document into _loginDoc once and upgrades the older layout. Writers edit that cached document
 * and finish with SaveXml. Saved servers are server elements under serverlist, identified by their
 * text, carrying userName, encrypted password and addin attributes, while the serverlist attribute
 * last holds the most recent URL; EncryptUtil converts passwords to Base64 DES ciphertext and
 * back.
 */
using System;
using System.IO;
using System.Xml;
using NLog;
using System.Collections.Generic;

namespace Talsarix.WebClient.Util {
    /// <summary>
    /// Generic over the add-in info type so each add-in gets its own folders and default-config
    /// file name; T needs a parameterless constructor because the base class builds it.
    /// </summary>
    public class AddinSettingsBase<T> : IAddinSettings where T : IAddinInfo, new() {

        private static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Built in the constructor; its ApplicationName names the folders, and its
        /// DefaultServUrlConfigFileName names the install-dir config read by the default getters.
        /// </summary>
        protected T _addinInfo;

        /// <summary>
        /// Null until the first LoadLoginDoc call. After a failed first load it stays an empty
        /// XmlDocument, so later loads report success and callers must also check DocumentElement.
        /// </summary>
        public XmlDocument _loginDoc;
        /// <summary>
        /// Placeholder returned by GetDefualtServInfo when the install-dir config has no default
        /// URL or cannot be read.
        /// </summary>
        private static ServerInfo _emptyInfo = new ServerInfo { serverURL = "http://server-ip:port/appName", userName = string.Empty, password = string.Empty };

        protected AddinSettingsBase() {
            // For a reference type default(T) is null, so a new T is built; for a value type the
            // zero-initialised default(T) is used as it is.
            _addinInfo = default(T) == null ? new T() : default(T);
            //恢复之前客户端文件的目录
            AppDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + _addinInfo.ApplicationName;
            // The folder must exist before SaveXml can write LoginInfo.xml into it.
            if (!Directory.Exists(AppDataDir)) {
                Directory.CreateDirectory(AppDataDir);
            }

            // Folder of the assembly that defines T, so the default-config file is looked up next
            // to that assembly.
            InstallDir = Path.GetDirectoryName(_addinInfo.GetType().Assembly.Location);

            // Only the path is set; unlike the temp and document folders, this folder is not
            // created here.
            UpdateInstallerLocation = Path.Combine(AppDataDir, @"AutoUpdate");

            TempDocDir = Path.Combine(AppDataDir, @"Temp");
            if (!Directory.Exists(TempDocDir)) {
                Directory.CreateDirectory(TempDocDir);
            }

            // Uses the Personal folder with the same application-name suffix and creates it when
            // missing.
            MyDocumentDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + _addinInfo.ApplicationName;
            if (!Directory.Exists(MyDocumentDir)) {
                Directory.CreateDirectory(MyDocumentDir);
            }
        }

        #region IAddinSettings 成员

        public IAddinInfo AddinInfo {
            get { return _addinInfo; }
        }
  
        public string AppDataDir { get; private set; }

        public string InstallDir { get; private set; }

        public string MyDocumentDir { get; private set; }

        public string UpdateInstallerLocation { get; private set; }

        /// <summary>
        /// Unlike the other folder properties, derived classes may reassign this one.
        /// </summary>
        public string TempDocDir { get; protected set; }

        #endregion


        /// <summary>
        /// Loads the file only on the first call and returns true on every later call. It returns
        /// false only when the load or upgrade throws during that first call.
        /// </summary>
        private bool LoadLoginDoc() {
            if (_loginDoc == null) {
                _loginDoc = new XmlDocument();
                try {
                    _loginDoc.Load(AppDataDir + "/LoginInfo.xml");
                    // In the old layout, userName, password and savePassword are direct children
                    // of the root; a userName child is what triggers the upgrade.
                    XmlNode root = _loginDoc.DocumentElement; //如果保存的是之前的旧格式数据, 可以兼容
                    XmlElement userNameNode = (XmlElement)root.SelectSingleNode("userName");
                    if (userNameNode != null) {
                        XmlElement passwordNode = (XmlElement)root.SelectSingleNode("password");
                        string userName = userNameNode.InnerText;
                        string password = passwordNode == null ? null : passwordNode.InnerText;
                        XmlElement serverList = (XmlElement)root.SelectSingleNode("serverlist");
                        // Copies the single old user name, and the password when it is non-empty,
                        // onto every server element as attributes. If serverlist is missing this
                        // throws, and the method returns false.
                        foreach (XmlNode node in serverList.SelectNodes("server")) {
                            XmlAttribute userNameAttr = _loginDoc.CreateAttribute("userName");
                            node.Attributes.Append(userNameAttr);
                            userNameAttr.Value = userName;
                            if (!string.IsNullOrEmpty(password)) {
                                XmlAttribute passwordAttr = _loginDoc.CreateAttribute("password");
                                node.Attributes.Append(passwordAttr);
                                passwordAttr.Value = password;
                            }
                        }
                        //删掉旧格式相关数据
                        userNameNode.ParentNode.RemoveChild(userNameNode);
                        if (passwordNode != null) {
                            passwordNode.ParentNode.RemoveChild(passwordNode);
                        }
                        // The save-password choice is no longer kept as an element, so that old
                        // node is dropped as well.
                        XmlNode savePasswordNode = root.SelectSingleNode("savePassword");
                        if (savePasswordNode != null) {
                            savePasswordNode.ParentNode.RemoveChild(savePasswordNode);
                        }
                        // Writes the upgraded layout at once so the upgrade runs only once;
                        // SaveXml skips the write while an update batch is open.
                        SaveXml();
                    }
                }
                catch (Exception) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        ///由之前定义好的配置文件构造结构体
        /// </summary>
        public ServerInfo ReadServInfo() {
            // Both checks are needed because a failed first load leaves a document with no root.
            if (LoadLoginDoc() && _loginDoc.DocumentElement != null) {
                try {
                    XmlNode root = _loginDoc.DocumentElement;
                    ServerInfo info = new ServerInfo();
                    // Every field starts as empty, so missing nodes give empty strings rather than
                    // nulls.
                    info.serverURL = info.userName = info.password = string.Empty;

                    //获取最近一次连接的服务器的URL并设置为URL
                    XmlElement serverList = (XmlElement)root.SelectSingleNode("serverlist");
                    // GetAttribute returns an empty string when last is absent; then no server
                    // matches and an info with all fields empty is returned.
                    info.serverURL = serverList.GetAttribute("last");

                    //根据所得的URL，找到该节点，读取用户名和密码
                    XmlNodeList nodelist = serverList.ChildNodes;

                    foreach (XmlNode node in nodelist) {
                        if (info.serverURL == node.InnerText) {
                            XmlAttribute attribute = node.Attributes["userName"];
                            info.userName = attribute == null ? "" : attribute.Value;

                            attribute = node.Attributes["password"];
                            // Decrypt throws on text that is not Base64 or does not decrypt; the
                            // catch below then falls back to the default server info.
                            info.password = attribute == null ? "" : EncryptUtil.Decrypt(attribute.Value);

                            break;
                        }
                    }

                    //去掉末尾斜杠，即使输入时未去除也可以享受自动补全斜杠的功能
                    if (info.serverURL.EndsWith("/")) {
                        info.serverURL = info.serverURL.Substring(0, info.serverURL.Length - 1);
                    }
                    return info;

                }
                catch (Exception e) {
                    Log.Error(e);
                }
            }
            // Reached when the login document is unusable or reading it threw.
            return GetDefualtServInfo();
        }

        public ServerInfo[] GetServList() {
            if (LoadLoginDoc()) {
                try {
                    {
                        XmlNode root = _loginDoc.DocumentElement;
                        List<ServerInfo> serverInfos = new List<ServerInfo>();

                        XmlElement serverList = (XmlElement)root.SelectSingleNode("serverlist");

                        //读取每个服务器节点的用户名、密码和插件
                        XmlNodeList nodelist = serverList.ChildNodes;

                        foreach (XmlNode node in nodelist) {
                            // Trimmed here, unlike ReadServInfo and SaveServerInfo, which compare
                            // the raw InnerText.
                            string serverURL = node.InnerText.Trim();
                            //去掉末尾斜杠，即使输入时未去除也可以享受自动补全斜杠的功能
                            if (serverURL.EndsWith("/")) {
                                serverURL = serverURL.Substring(0, serverURL.Length - 1);
                            }
                            {
                                XmlAttribute attribute = node.Attributes["userName"];
                                string userName = attribute == null ? "" : attribute.Value;


                                attribute = node.Attributes["password"];
                                // A single password attribute that fails to decrypt throws out of
                                // the loop, and the catch then makes the whole call return an
                                // empty array.
                                string password = attribute == null ? "" : EncryptUtil.Decrypt(attribute.Value);

                                attribute = node.Attributes["addin"];
                                // addin stays null when absent, whereas userName and password
                                // default to empty strings.
                                string addin = attribute == null ? null : attribute.Value;
                                serverInfos.Add(new ServerInfo { serverURL = serverURL, userName = userName, password = password, addin = addin });
                            }


                        }
                        return serverInfos.ToArray();
                    }

                }
                catch (Exception e) {
                    Log.Error(e);
                }
            }

            return new ServerInfo[] { };
        }

		/// <summary>
		/// 获取单点登录的URL
		/// </summary>
		/// <returns></returns>
		public string GetCASLoginUrl() {
			// Reads the url attribute of a CASLoginUrl element anywhere in the install-dir config;
			// a missing element or any load error gives an empty string. This is separate from
			// CASUrl, which is kept in LoginInfo.xml.
			try {
				XmlDocument doc = new XmlDocument();
				doc.Load(Path.Combine(InstallDir, _addinInfo.DefaultServUrlConfigFileName));
				XmlNode defaultServNode = doc.DocumentElement.SelectSingleNode("//CASLoginUrl/@url");
				if (defaultServNode != null) {
					return defaultServNode.Value;
				}
				return string.Empty;
			}
			catch (Exception e) {
				Log.Error(e);
			}
			return string.Empty;
		}

		/// <summary>
		/// Only overwrites an existing url attribute and never creates one; the install-dir file is
		/// rewritten in place, and errors are logged.
		/// </summary>
		public void SetCASLoginUrl(string casLoginUrl) {
			try {
				XmlDocument doc = new XmlDocument();
				String filePath = Path.Combine(InstallDir, _addinInfo.DefaultServUrlConfigFileName);
				doc.Load(filePath);
				XmlNode defaultServNode = doc.DocumentElement.SelectSingleNode("//CASLoginUrl/@url");
				if (defaultServNode != null) {
					defaultServNode.Value = casLoginUrl;
					doc.Save(filePath);
				}
			}
			catch (Exception e) {
				Log.Error(e);
			}
		}

        public ServerInfo GetDefualtServInfo() {
            try {
                XmlDocument doc = new XmlDocument();
                doc.Load(Path.Combine(InstallDir, _addinInfo.DefaultServUrlConfigFileName));
                XmlNode defaultServNode = doc.DocumentElement.SelectSingleNode("//DefualtServUrl/@url");
                if (defaultServNode != null) {
                    return new ServerInfo { serverURL = defaultServNode.Value, userName = string.Empty, password = string.Empty };
                }
                return _emptyInfo;
            }
            catch (Exception e) {
                Log.Error(e);
            }
            return _emptyInfo;
        }

        /// <summary>
        /// Nesting depth of open update batches; SaveXml writes only at depth zero.
        /// </summary>
        int _updateCount = 0;
        /// <summary>
        /// Example: Begin, Begin, SaveServerInfo, End leaves the depth at 1 with nothing written;
        /// the second End brings it to 0 and writes once.
        /// </summary>
        public void BeginUpdateConfig() {
            _updateCount++;
        }
        public void EndUpdateConfig() {
            _updateCount--;
            SaveXml();
        }
        /// <summary>
        /// Uses the same path LoadLoginDoc reads; does nothing before a document exists.
        /// </summary>
        protected void SaveXml() {
            if (_updateCount == 0 && _loginDoc != null) {
                _loginDoc.Save(AppDataDir + "/LoginInfo.xml");
            }
        }

        /// <summary>
        /// 保存服务器相关信息到XML
        /// </summary>
        /// <param name="info">服务器信息</param>
        /// <param name="savePassword">是否保存密码</param>
        public void SaveServerInfo(ServerInfo info,  bool savePassword) {
            // Whether the load failed or the root is missing, the cached document is reset to an
            // empty logininfo root before editing.
            if (!LoadLoginDoc() || _loginDoc.DocumentElement == null) {
                _loginDoc.LoadXml("<logininfo></logininfo>");
            }

            XmlElement root = _loginDoc.DocumentElement;

            //保存服务器列表
            XmlElement serverList = XmlUtil.CheckExist(root, "serverlist") as XmlElement;

            //去掉末尾斜杠，即使输入时未去除也可以享受自动补全斜杠的功能
            if (info.serverURL.EndsWith("/")) {
                info.serverURL = info.serverURL.Substring(0, info.serverURL.Length - 1);
            }

            //记录最近连接地址
            serverList.SetAttribute("last", info.serverURL);

            //根据所得的URL，找到该节点，更新用户名、密码和插件
            bool isExist = false;
            XmlNodeList nodelist = serverList.ChildNodes;
            // Only the first child whose raw text equals the normalised URL is updated.
            foreach (XmlNode node in nodelist) {
                if (info.serverURL == node.InnerText) {
                    XmlAttribute attribute = node.Attributes["userName"];
                    if (attribute == null) {
                        attribute = _loginDoc.CreateAttribute("userName");
                        node.Attributes.Append(attribute);
                    }
                    attribute.Value = info.userName;
                    // When savePassword is false, any password stored earlier for this server is
                    // removed rather than kept.
                    if (savePassword) {
                        attribute = node.Attributes["password"];
                        if (attribute == null) {
                            attribute = _loginDoc.CreateAttribute("password");
                            node.Attributes.Append(attribute);
                        }
                        attribute.Value = EncryptUtil.Encrypt(info.password);
                    }
                    else {
                        node.Attributes.RemoveNamedItem("password");
                    }

                    // Null clears addin here. The new-entry branch below also skips an empty
                    // addin, whereas this branch stores an empty string.
                    if (info.addin == null) {
                        ((XmlElement)node).RemoveAttribute("addin");
                    }
                    else { 
						attribute = node.Attributes["addin"];
                        if (attribute == null) {
                            attribute = _loginDoc.CreateAttribute("addin");
                            node.Attributes.Append(attribute);
                        }
                        attribute.Value = info.addin;
                    }
                    isExist = true;
                    break;
                }
            }
            //如果原来不存在，就新增
            if (!isExist && info.serverURL!="") {
                // Reached only for a URL not yet listed; an empty URL is still recorded as last
                // but is never added as an entry.
                XmlElement server = _loginDoc.CreateElement("server");
                server.InnerText = info.serverURL;

                XmlAttribute userName = _loginDoc.CreateAttribute("userName");
                server.Attributes.Append(userName);
                userName.Value = info.userName;

                if (!string.IsNullOrEmpty(info.addin)) {
                    XmlAttribute addinAttr = _loginDoc.CreateAttribute("addin");
                    addinAttr.Value = info.addin;
                    server.Attributes.Append(addinAttr);
                }

                if (savePassword) {
                    XmlAttribute password = _loginDoc.CreateAttribute("password");
                    password.Value = EncryptUtil.Encrypt(info.password);
                    server.Attributes.Append(password);
                }

                serverList.AppendChild(server);
            }

            //末尾添加斜杠的URL都视为之前的URL已经失效
            RemoveServer(info.serverURL + "/");

            SaveXml();
        }

        /// <summary>
        /// Evaluates an XPath relative to the root and returns the node's Value, which is the text
        /// for attribute paths and null for element nodes. A missing node or a thrown error gives
        /// an empty string.
        /// </summary>
        protected string GetValueInLoginXml(string xmlPath) {            
            if (LoadLoginDoc()) {
                try {
                    XmlNode root = _loginDoc.DocumentElement;
                    XmlNode node = root.SelectSingleNode(xmlPath);
                    if (node != null) {
                        return node.Value;
                    } 
                }
                catch (Exception e) {
                    Log.Error(e);
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Bools are stored as "True" or "False", which bool.TryParse reads back regardless of
        /// case; ints are stored as decimal text.
        /// </summary>
        protected void UpdateValueInLoginXml(string xmlPath, object value) {
            if (!LoadLoginDoc() || _loginDoc.DocumentElement == null) {
                _loginDoc.LoadXml("<logininfo></logininfo>");
            }

            XmlElement root = _loginDoc.DocumentElement;
            // The node that XmlUtil.CheckExist returns for xmlPath gets its Value set.
            XmlNode node = XmlUtil.CheckExist(root, xmlPath);
            node.Value = value.ToString();
            
            SaveXml();
        }

        /// <summary>
        /// 超时设置
        /// </summary>
        public int TimeOut {
            get {
                int result = 0;
                string value = GetValueInLoginXml("TimeOutConfig/@timeout");
                // Empty or "0" means use the install default: a stored "0" with DefualtTimeout
                // value="60" gives 60. Unparsable stored text such as "abc" gives 0 with no
                // fallback, and errors loading the default file are not caught here.
                if (string.IsNullOrEmpty(value) || value=="0") {
                    string defaultConfigFilePath = Path.Combine(InstallDir, _addinInfo.DefaultServUrlConfigFileName);
                    XmlDocument doc = new XmlDocument();
                    if (File.Exists(defaultConfigFilePath)) {
                        doc.Load(defaultConfigFilePath);
                        XmlNode node = doc.DocumentElement.SelectSingleNode("//DefualtTimeout/@value");
                        if (node != null) {
                            int.TryParse(node.Value, out result);
                        }
                    }
                }
                else {
                    int.TryParse(value, out result);
                }
                return result;
            }
            set {
                UpdateValueInLoginXml("TimeOutConfig/@timeout", value);
            }
        }

        /// <summary>
        /// 读写超时设置
        /// </summary>
        public int ReadWriteTimeOut {
            get {
                int result = 0;
                string value = GetValueInLoginXml("TimeOutConfig/@readwrite_timeout");
                // Same fallback rule as TimeOut, using readwrite_timeout and
                // DefualtReadWriteTimeout.
                if (string.IsNullOrEmpty(value) || value == "0") {
                    string defaultConfigFilePath = Path.Combine(InstallDir, _addinInfo.DefaultServUrlConfigFileName);
                    XmlDocument doc = new XmlDocument();
                    if (File.Exists(defaultConfigFilePath)) {
                        doc.Load(defaultConfigFilePath);
                        XmlNode node = doc.DocumentElement.SelectSingleNode("//DefualtReadWriteTimeout/@value");
                        if (node != null) {
                            int.TryParse(node.Value, out result);
                        }
                    }
                }
                else {
                    int.TryParse(value, out result);
                }
                return result;
            }
            set {
                UpdateValueInLoginXml("TimeOutConfig/@readwrite_timeout", value);
            }
        }

        /// <summary>
        /// 数据链接配置文件中的选项是否“监听工作表数据访问变化”
        /// </summary>
        public bool ListenOnSheetChange {
            get {
                string value = GetValueInLoginXml("TimeOutConfig/@listenon_sheet_change");
                // An absent attribute means true; text that is present but not a bool gives false.
                if (string.IsNullOrEmpty(value)) {
                    return true;
                }
                bool result = false;
                bool.TryParse(value, out result);
                return result;
            }
            set {
                UpdateValueInLoginXml("TimeOutConfig/@listenon_sheet_change", value);
            }
        }

        /// <summary>
        /// 加载插件语言
        /// </summary>
        public string Language {
            get {
                string value = GetValueInLoginXml("TimeOutConfig/@language");
                // Unset language reads as "default".
                if (string.IsNullOrEmpty(value)) {
                    return "default";
                }
                return value;
            }
            set {
                UpdateValueInLoginXml("TimeOutConfig/@language", value);
            }
        }

        /// <summary>
        /// 是否保存密码
        /// </summary>
        public bool IsSavePassword {
            get {
                string value = GetValueInLoginXml("TimeOutConfig/@is_save_password");
                // Same rule as ListenOnSheetChange: unset means true, unparsable means false.
                if (string.IsNullOrEmpty(value)) {
                    return true;
                }
                bool result = false;
                bool.TryParse(value, out result);
                return result;
            }
            set {
                UpdateValueInLoginXml("TimeOutConfig/@is_save_password", value);
            }
        }

		/// <summary>
		/// Stored under a CAS element instead of TimeOutConfig; unset or unparsable reads as false.
		/// </summary>
		public bool UseCAS {
			get {
				bool result = false;
				bool.TryParse(GetValueInLoginXml("CAS/@enable"), out result);
				return result;
			}
			set {
				UpdateValueInLoginXml("CAS/@enable", value);
			}
		}

		/// <summary>
		/// Kept in LoginInfo.xml, apart from the install-dir CASLoginUrl that GetCASLoginUrl reads.
		/// </summary>
		public string CASUrl {
			get {
				return GetValueInLoginXml("TimeOutConfig/@url");
			}
			set {
				UpdateValueInLoginXml("TimeOutConfig/@url", value);
			}
		}

        /// <summary>
        /// 更新当前登录URL，一般是登陆成功时调用
        /// </summary>
        /// <param name="serverURL"></param>
        public void UpdateServUrl(string serverURL) {
            if (!LoadLoginDoc() || _loginDoc.DocumentElement == null) {
                _loginDoc.LoadXml("<logininfo></logininfo>");
            }

            XmlElement root = _loginDoc.DocumentElement;

            //保存服务器列表
            XmlNode serverList = XmlUtil.CheckExist(root, "serverlist");

            bool isExist = false;

            //比较新输入的服务器URL是否存在，包括末尾斜杠
            XmlNodeList nodelist = serverList.ChildNodes;
            foreach (XmlNode node in nodelist) {
                if (serverURL == node.InnerText) {
                    isExist = true;
                    break;
                }
            }

            //如果原来不存在，就新增，不用更改最近连接地址，因为登录成功时会调用
            if (!isExist) {
                // Added without credential attributes.
                XmlElement server = _loginDoc.CreateElement("server");
                server.InnerText = serverURL;
                serverList.AppendChild(server);
            }

            SaveXml();
        }

        /// <summary>
        /// 从服务器列表中移除已失效的URL
        /// </summary>
        /// <param name="serverURL"></param>
        public void RemoveServer(string serverURL) {
            if (!LoadLoginDoc() || _loginDoc.DocumentElement == null) {
                _loginDoc.LoadXml("<logininfo></logininfo>");
            }

            XmlElement root = _loginDoc.DocumentElement;

            //保存服务器列表
            XmlNode serverList = XmlUtil.CheckExist(root, "serverlist");

            XmlNodeList nodelist = serverList.ChildNodes;
            foreach (XmlNode node in nodelist) {
                // Matches the URL as given or with one extra slash; the loop stops after the first
                // removal.
                if (serverURL == node.InnerText || serverURL + "/" == node.InnerText) {
                    node.ParentNode.RemoveChild(node);
                    break;
                }
            }

            SaveXml();
        }
    }

    /// <summary>
    /// Encrypt yields Base64 text that Decrypt accepts; both use DES with the library's default
    /// mode and padding.
    /// </summary>
    internal class EncryptUtil {
        /// <summary>
        /// Both methods derive the key and the IV from this field; changing it makes passwords
        /// already saved in LoginInfo.xml fail to decrypt, and GetServList then returns an empty
        /// array.
        /// </summary>
        static string encryptKey = "KEY0";

        public static string Encrypt(string str) {
            System.Security.Cryptography.DESCryptoServiceProvider des = new System.Security.Cryptography.DESCryptoServiceProvider();
            // The UTF-16 bytes of the key field act as both key and IV; Decrypt builds the same
            // pair.
            byte[] rgbKey = System.Text.Encoding.Unicode.GetBytes(encryptKey);
            // The plaintext is encoded as UTF-16, so Decrypt must decode it with Encoding.Unicode.
            byte[] data = System.Text.Encoding.Unicode.GetBytes(str);
            MemoryStream ms = new MemoryStream();
            System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, des.CreateEncryptor(rgbKey, rgbKey), System.Security.Cryptography.CryptoStreamMode.Write);
            cs.Write(data, 0, data.Length);
            // Writes the padded final block; without it the MemoryStream would lack the last bytes
            // of ciphertext.
            cs.FlushFinalBlock();
            return Convert.ToBase64String(ms.ToArray());
        }

        public static string Decrypt(string str) {
            System.Security.Cryptography.DESCryptoServiceProvider des = new System.Security.Cryptography.DESCryptoServiceProvider();
            byte[] rgbKey = System.Text.Encoding.Unicode.GetBytes(encryptKey);
            byte[] rgbIV = System.Text.Encoding.Unicode.GetBytes(encryptKey);
            // Non-Base64 input throws FormatException here; a wrong key or corrupt data throws at
            // FlushFinalBlock.
            byte[] rgbData = System.Convert.FromBase64String(str);
            MemoryStream ms = new MemoryStream();
            System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, des.CreateDecryptor(rgbKey, rgbIV), System.Security.Cryptography.CryptoStreamMode.Write);
            cs.Write(rgbData, 0, rgbData.Length);
            cs.FlushFinalBlock();
            return System.Text.Encoding.Unicode.GetString(ms.ToArray());
        }
    }

}
