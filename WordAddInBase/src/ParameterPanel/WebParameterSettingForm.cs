/*
 * Shows a server's parameter page for one resource in a WebBrowser control and passes back what
 * the page returns. initWebBrower builds the page address with the connection's session, copies
 * the session cookie into the browser's cookie store, installs Basic as the page's scripting
 * object and navigates. The page can then call back through Basic, and setFormSize resizes and
 * recenters the form. The OK handler runs the page script and keeps its result in paramvalues,
 * which callers read after DialogResult OK. Until initWebBrower has run, the browser is blank and
 * OK reports that the page has not loaded.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Web;
using System.Windows.Forms;
using NLog;
using Talsarix.WebClient;
using Talsarix.WebClient.Util;

namespace WordAddInBase.ParameterPanel
{
    /// <summary>
    /// 网页参数面板：在 WebBrowser 中打开服务器上资源的参数页面（带当前会话），
    /// 页面通过 window.external（Basic）调整窗口大小。确定时调用页面脚本 getParamValues，
    /// 取回参数值的 JSON 数组 [{id,name,alias,value,displayValue}]，存于 paramvalues。
    /// </summary>
    public class WebParameterSettingForm : FormBase
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 参数页面：资源页面只显示参数面板
        /// </summary>
        private const string ParamPagePath = "/vision/openresource.jsp";

        /// <summary>
        /// 页面中返回参数值 JSON 的脚本函数
        /// </summary>
        private const string GetValuesScript = "getParamValues";

        private WebBrowser webBrowser;
        private Panel panelButtons;
        private Button buttonOK;
        private Button buttonCancel;

        /// <summary>
        /// 确定后页面返回的参数值（JSON 数组）
        /// </summary>
        public string paramvalues;

        public WebParameterSettingForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 以 conn 的会话打开资源 resId 的参数页面
        /// </summary>
        public void initWebBrower(WebConnect conn, string resId)
        {
            string url = GetParamPageUrl(conn, resId);
            try
            {
                // The browser control keeps its cookies in WinINet, not in the connection's container.
                conn.InternetSetCookie(url);
            }
            catch (Exception ex)
            {
                // A cookie failure is only logged; the session id still travels in the query
                // string.
                logger.Warn(ex);
            }
            // Set before Navigate so the page's script finds window.external from its first load.
            webBrowser.ObjectForScripting = new Basic(this);
            webBrowser.Navigate(url);
        }

        /// <summary>
        /// 参数页面地址：资源 id、只显示参数面板、会话 id（和服务器序号）、界面语言
        /// </summary>
        private static string GetParamPageUrl(WebConnect conn, string resId)
        {
            StringBuilder url = new StringBuilder();
            url.Append(conn.getServerInfo().serverURL);
            url.Append(ParamPagePath);
            // Only the resource id is URL-encoded; the session id, server index and culture name
            // are appended as they are.
            url.Append("?resid=").Append(HttpUtility.UrlEncode(resId));
            url.Append("&showType=paramPanel");
            url.Append("&isWebBrowserCrl=true");
            url.AppendFormat("&talsarixCookie=JSESSIONID={0}", WebConnect.GetSessionID(conn.CookieContainer));
            // Added only when the connection holds a non-empty cookie of that name.
            string serverIndex = WebConnect.GetCookieByName(conn.CookieContainer, "FQServerIndex");
            if (!string.IsNullOrEmpty(serverIndex))
            {
                url.AppendFormat("&FQServerIndex={0}", serverIndex);
            }
            url.AppendFormat("&l={0}", CultureInfo.CurrentCulture.Name);
            return url.ToString();
        }

        /// <summary>
        /// 页面请求的大小（页面内容的宽高），按钮栏另加；不超过屏幕工作区
        /// </summary>
        public void setFormSize(int width, int height)
        {
            Rectangle area = Screen.FromControl(this).WorkingArea;
            // Width at least 200, height at least 100 plus the button bar, each no larger than the
            // working area: a request of 3000 by 50 on a 1920 by 1040 area gives 1920 by 140.
            int w = Math.Min(Math.Max(width, 200), area.Width);
            int h = Math.Min(Math.Max(height, 100) + panelButtons.Height, area.Height);
            ClientSize = new Size(w, h);
            // Centred using the outer size after the resize, and offset by the area's Left and
            // Top, since a working area need not start at zero.
            Location = new Point(area.Left + (area.Width - Width) / 2, area.Top + (area.Height - Height) / 2);
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            object values = null;
            try
            {
                if (webBrowser.Document != null)
                {
                    values = webBrowser.Document.InvokeScript(GetValuesScript);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            // Null covers no document yet, a failing script and a script that returns nothing; the
            // dialog then stays open.
            if (values == null)
            {
                MessageBox.Show("参数页面尚未加载完成，无法取得参数值。", StringResource.SystemTip);
                return;
            }
            // Stored as the page returned it; no parsing happens here.
            paramvalues = values.ToString();
            // buttonOK has no DialogResult of its own, so the form closes with OK only on this
            // path.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void InitializeComponent()
        {
            this.webBrowser = new WebBrowser();
            this.panelButtons = new Panel();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.panelButtons.SuspendLayout();
            this.SuspendLayout();

            this.webBrowser.Dock = DockStyle.Fill;
            this.webBrowser.IsWebBrowserContextMenuEnabled = false;
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.ScriptErrorsSuppressed = true;
            this.webBrowser.WebBrowserShortcutsEnabled = false;

            this.buttonOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonOK.Location = new Point(432, 7);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 25);
            this.buttonOK.Text = Resources.OK;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);

            this.buttonCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(513, 7);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 25);
            this.buttonCancel.Text = Resources.Cancel;

            this.panelButtons.Controls.Add(this.buttonOK);
            this.panelButtons.Controls.Add(this.buttonCancel);
            this.panelButtons.Dock = DockStyle.Bottom;
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Size = new Size(600, 40);

            this.CancelButton = this.buttonCancel;
            this.BackColor = GlobalConfig.DialogBackColor;
            this.ClientSize = new Size(600, 440);
            this.Controls.Add(this.webBrowser);
            this.Controls.Add(this.panelButtons);
            this.MinimizeBox = false;
            this.Name = "WebParameterSettingForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "参数设置";
            this.panelButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
