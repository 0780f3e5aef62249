/*
 * A settings panel that shows server, timeout, authentication plugin, language and sheet-change
 * options, and moves them between the controls and GlobalConfig.Settings. The constructor fills
 * the auth combo with a blank placeholder string at index 0 followed by each plugin from
 * AuthManager.Plugins, so index 0 means "no plugin" everywhere below. LoadConfig copies stored
 * settings into the controls and remembers the stored language code. SaveConfig reads the controls
 * back inside a BeginUpdateConfig/EndUpdateConfig pair and also pushes the timeouts into
 * RemoteInvoker. Server URL and password handling is delegated to the embedded LoginControl, and
 * choosing a URL there reselects the plugin recorded for that server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using Talsarix.WebClient.Authentication;
using Talsarix.WebClient.Util;
using Talsarix.WebClient.Http;


namespace Talsarix.WebClient.Forms
{
    [ToolboxItem(true)]
    public partial class ServerConfigControl : UserControl
    {
        /// <summary>
        /// Stored language code captured by LoadConfig; it stays null until LoadConfig runs, and
        /// isLanguageChange compares against it.
        /// </summary>
        public string oldLanguage { get; private set; }

        /// <summary>
        /// Maps the display name shown in the language combo to the code stored in settings; if two
        /// resource strings were equal, the initializer would throw ArgumentException on the
        /// duplicate key.
        /// </summary>
        private Dictionary<string, string> language =  new Dictionary<string, string>(){
            {
                Resource.ServerConfigControl_Default_language,
                "default"
            },
            {
                Resource.ServerConfigControl_zh_cn,
                "zh-cn"
            },
            {
                Resource.ServerConfigControl_zh_TW,
                "zh-TW"
            },
            {
                Resource.ServerConfigControl_en,
                "en"
            }
        };

        public ServerConfigControl()
        {
            // Must run first, because every following line uses controls it creates.
            InitializeComponent();
            loginControl1.OnDeleteAllUrl += new LoginControl.DeleteAllUrl(loginControl1_OnDeleteAllUrl);
            textBoxTimeOut.Text = RemoteInvoker.TimeOut.ToString();
            textBoxReadWriteTimeOut.Text = RemoteInvoker.ReadWriteTimeout.ToString();
            // Placeholder kept at index 0 so plugin indices start at 1; comboBoxAuth_Format
            // displays it unchanged because it is a string.
            comboBoxAuth.Items.Add("     ");
            foreach (IAuthPlugin plugin in AuthManager.Plugins)
            {
                comboBoxAuth.Items.Add(plugin);
            }
            loginControl1.comboBoxServUrl.SelectedIndexChanged += new System.EventHandler(comboBoxServUrl_SelectedIndexChanged);
            talsarixComboBoxLanguage.Items.AddRange(language.Keys.ToArray());
        }
        
        /// <summary>
        /// Maps the selected display name back to its code, e.g. with oldLanguage "en" and the
        /// zh-TW entry selected, newLanguage becomes "zh-TW" and the result is true. A language
        /// must be selected, since SelectedItem.ToString() is called directly.
        /// </summary>
        public bool isLanguageChange(out string newLanguage)
        {
            newLanguage = string.Empty;
            language.TryGetValue(talsarixComboBoxLanguage.SelectedItem.ToString(), out newLanguage);
            return newLanguage != oldLanguage;
        }

        /// <summary>
        /// -1 clears the selection entirely, unlike index 0, which selects the placeholder.
        /// </summary>
        private void loginControl1_OnDeleteAllUrl(object sender, EventArgs e)
        {
            comboBoxAuth.SelectedIndex = -1;
        }

        /// <summary>
        /// Looks up every stored server whose URL equals the text now in the login combo and
        /// selects the plugin whose Name matches its addin, falling back to the placeholder; if
        /// several entries share the URL, the last one processed decides.
        /// </summary>
        private void comboBoxServUrl_SelectedIndexChanged(object sender, EventArgs e)
        {
            ServerInfo[] infoes = GlobalConfig.Settings.GetServList();
            foreach (ServerInfo info in infoes)
            {
                if (info.serverURL == loginControl1.comboBoxServUrl.Text)
                {
                    bool find = false;
                    foreach (object item in comboBoxAuth.Items)
                    {
                        if (item is IAuthPlugin)
                        {
                            IAuthPlugin plugin = (IAuthPlugin)item;
                            if (plugin.Name == info.addin)
                            {
                                comboBoxAuth.SelectedItem = item;
                                find = true;
                                break;
                            }
                        }
                    }
                    if (!find)
                    {
                        comboBoxAuth.SelectedIndex = 0;
                    }
                }
            }
        }

        public void LoadConfig()
        {
            ServerInfo info = GlobalConfig.Settings.ReadServInfo();
            SetServInfo(info, GlobalConfig.Settings.GetServList());

            TimeOut = GlobalConfig.Settings.TimeOut;
            ReadWriteTimeOut = GlobalConfig.Settings.ReadWriteTimeOut;
            comboBoxAuth.SelectedIndex = 0;
            ListenOnSheetChange.Checked = GlobalConfig.Settings.ListenOnSheetChange;

            oldLanguage = GlobalConfig.Settings.Language;
            // A stored code not found in the map selects the first combo entry instead.
            if (language.Values.ToList().Contains(oldLanguage))
            {
                foreach (KeyValuePair<string, string> item in language)
                {
                    if (item.Value == oldLanguage)
                    {
                        talsarixComboBoxLanguage.SelectedItem = item.Key;
                    }
                }
            }
            else
            {
                talsarixComboBoxLanguage.SelectedIndex = 0;
            }

            setSavePassword(GlobalConfig.Settings.IsSavePassword);

            if (AuthManager.CurrentPlugin != null)
            {
                foreach (IAuthPlugin plugin in AuthManager.Plugins)
                {
                    if (plugin == AuthManager.CurrentPlugin)
                    {
                        comboBoxAuth.SelectedItem = plugin;
                        break;
                    }
                }
            }
            // Called directly so the config button state matches the final selection even when no
            // SelectedIndexChanged event fired.
            comboBoxAuth_SelectedIndexChanged(null, null);
        }

        /// <summary>
        /// 保存配置
        /// </summary>
        public bool SaveConfig()
        {
            // The finally block guarantees EndUpdateConfig runs on the early false return and on
            // exceptions.
            GlobalConfig.Settings.BeginUpdateConfig();
            try
            {
                ServerInfo newInfo = getServerInfo();
                // A URL containing this page path is refused before anything is written, and the
                // caller gets false.
                if (newInfo.serverURL != null && newInfo.serverURL.Contains("/vision/index.jsp"))
                {                
                    MessageBox.Show(Resource.ServerConfigControl_Url_Error);
                    return false;
                }
                GlobalConfig.Settings.SaveServerInfo(newInfo, isSavePassword());
                GlobalConfig.Settings.TimeOut = TimeOut;
                GlobalConfig.Settings.ReadWriteTimeOut = ReadWriteTimeOut;
                GlobalConfig.Settings.ListenOnSheetChange = ListenOnSheetChange.Checked;
                GlobalConfig.Settings.IsSavePassword = isSavePassword();
                // The language is only overwritten when the selected display name is a known key.
                if (language.ContainsKey(talsarixComboBoxLanguage.SelectedItem.ToString()))
                {
                    GlobalConfig.Settings.Language = language[talsarixComboBoxLanguage.SelectedItem.ToString()];
                }

                // Applying the timeouts to RemoteInvoker makes them take effect immediately rather
                // than only on the next load.
                RemoteInvoker.TimeOut = TimeOut;
                RemoteInvoker.ReadWriteTimeout = ReadWriteTimeOut;

                // Index above 0 means a plugin is selected; its assembly name and type name are
                // recorded. The placeholder or no selection (-1) clears both.
                if (comboBoxAuth.SelectedIndex > 0)
                {
                    IAuthPlugin plugin = comboBoxAuth.SelectedItem as IAuthPlugin;
                    AuthManager.AssemlbyName = plugin.GetType().Assembly.GetName().Name;
                    AuthManager.ClassName = plugin.GetType().Name;
                }
                else
                {
                    AuthManager.AssemlbyName = string.Empty;
                    AuthManager.ClassName = string.Empty;
                }
            }
            finally
            {
                GlobalConfig.Settings.EndUpdateConfig();
            }
            return true;
        }

        /// <summary>
        /// addin is overwritten only when a plugin is selected; otherwise it keeps whatever
        /// LoginControl returned.
        /// </summary>
        public ServerInfo getServerInfo()
        {
            ServerInfo info = loginControl1.getServerInfo();
            IAuthPlugin plugin = comboBoxAuth.SelectedItem as IAuthPlugin;
            if (plugin != null)
            {
                info.addin = plugin.Name;
            }
            return info;
        }

        public bool isSavePassword()
        {
            return loginControl1.isSavePassword();
        }

        public void setSavePassword(bool savePassword)
        {
            loginControl1.setSavePassword(savePassword);
        }

        /// <summary>
        /// If no plugin's Name matches info.addin, the auth selection is left unchanged.
        /// </summary>
        public void SetServInfo(ServerInfo info, ServerInfo[] servList)
        {
            loginControl1.SetServInfo(info, servList);
            foreach (object item in comboBoxAuth.Items)
            {
                if (item is IAuthPlugin)
                {
                    IAuthPlugin plugin = (IAuthPlugin)item;
                    if (plugin.Name == info.addin)
                    {
                        comboBoxAuth.SelectedItem = item;
                        break;
                    }
                }
            }         
        }

        public void setListenOnSheetChange(bool listen)
        {
            ListenOnSheetChange.Checked = listen;
        }

        public bool getListenOnSheetChange()
        {
            return ListenOnSheetChange.Checked;
        }

        /// <summary>
        /// Unparsable text yields 0, because TryParse sets its out value to 0 on failure: "abc"
        /// gives 0, while "-5" gives -5. SaveConfig does not validate, so CheckTimeOutValue is the
        /// only check against such values.
        /// </summary>
        public int TimeOut
        {
            get {
                int timeOut = 0;
                int.TryParse(textBoxTimeOut.Text, out timeOut);
                return timeOut;
            }

            set {
                textBoxTimeOut.Text = value.ToString();
            }
        }

        /// <summary>
        /// Same parsing rules as TimeOut: unparsable text reads as 0, and negatives pass through
        /// unchanged.
        /// </summary>
        public int ReadWriteTimeOut
        {
            get {
                int timeOut = 0;
                int.TryParse(textBoxReadWriteTimeOut.Text, out timeOut);
                return timeOut;
            }

            set {
                textBoxReadWriteTimeOut.Text =value.ToString();
            }
        }

        /// <summary>
        /// 检查是否输入了正确的超时时间
        /// </summary>
        public bool CheckTimeOutValue()
        {
            // "30" passes; "-1" and "" fail.
            int timeOut = 0;
            return (int.TryParse(textBoxTimeOut.Text, out timeOut) && timeOut >= 0);
        }

        /// <summary>
        /// 检查是否输入了正确的读写超时时间
        /// </summary>
        public bool CheckReadWriteTimeOutValue()
        {
            // Same rule as CheckTimeOutValue, applied to the read/write timeout box.
            int timeOut = 0;
            return (int.TryParse(textBoxReadWriteTimeOut.Text, out timeOut) && timeOut >= 0);
        }

        /// <summary>
        /// Sets the displayed text: the placeholder string is shown as is, and plugins by their
        /// Name.
        /// </summary>
        private void comboBoxAuth_Format(object sender, ListControlConvertEventArgs e)
        {
            if (e.ListItem is string)
            {
                e.Value = e.ListItem;
            }
            else if (e.ListItem is IAuthPlugin)
            {
                e.Value = (e.ListItem as IAuthPlugin).Name;
            }
        }

        private void buttonPluginConfig_Click(object sender, EventArgs e)
        {
            // Only plugin indices open a dialog, so the placeholder or an empty selection does
            // nothing.
            if (comboBoxAuth.SelectedIndex > 0)
            {
                (comboBoxAuth.SelectedItem as IAuthPlugin).ShowConfigDialog();
            }
        }

        private void comboBoxAuth_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The button is disabled only for the placeholder; any other index, including -1,
            // enables it.
            if (comboBoxAuth.SelectedIndex == 0)
            {
                if (buttonPluginConfig.Enabled == true)
                {
                    buttonPluginConfig.Enabled = false;
                }
            }
            else
            {
                if (buttonPluginConfig.Enabled == false)
                {
                    buttonPluginConfig.Enabled = true;
                }
            }
        }
    }
}
