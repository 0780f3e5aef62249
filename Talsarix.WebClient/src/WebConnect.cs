/*
 * Keeps a client session with the server: the server address, a CookieContainer carrying the
 * session cookies, and a UserManagerService built around this instance. Logging in runs the
 * current IAuthPlugin's Login first and then the user service. Logging out calls the plugin, then
 * the service, and then swaps in an empty CookieContainer. The navigation methods check the login,
 * build a server URL, append the JSESSIONID and FQServerIndex cookie values so a browser outside
 * this process can join the session, and hand the URL to OpenBrowse. The cookie helpers list the
 * container's contents by reflecting over its non-public fields.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Net;
using Talsarix.WebClient.Http;
using System.Windows.Forms;
using Talsarix.WebClient.Util;
using System.Drawing;
using System.Web;

using System.IO;
using Talsarix.Core;
using Microsoft.Win32;
using System.Globalization;
using System.Diagnostics;
using Talsarix.WebClient.Authentication;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Talsarix.WebClient
{
    public class WebConnect
    {
        /// <summary>
        /// Replaced wholesale by updateServerInfo. URLs are built from getServerInfo(), which is
        /// virtual, so a subclass can supply a different one.
        /// </summary>
        protected ServerInfo serverInfo;
        
        /// <summary>
        /// Win32 call that writes one cookie into the WinINet store for a URL and returns true on
        /// success. SetLastError lets Marshal.GetLastWin32Error report why it failed.
        /// </summary>
        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool InternetSetCookie(string lpszUrlName, string lbszCookieName, string lpszCookieData);

        public WebConnect()
        {
            serverInfo = new ServerInfo();
            this.CookieContainer = new CookieContainer();

            // doCheckLogin rebuilds this service if it is later set to null.
            userService = new UserManagerService(this);
            this.hasLogging = false;
        }

        public virtual ServerInfo getServerInfo()
        {
            return serverInfo;
        }

        public CookieContainer CookieContainer
        {
            get;
            set;
        }
        public virtual string PluginType
        {
            get;
            set;
        }
        public bool hasLogging
        {
            get;
            set;
        }

        public UserManagerService userService
        {
            get;
            set;
        }

        /// <summary>
        /// 判断网络是否正常
        /// </summary>
        /// <returns></returns>
        public bool TestServerConnect(int milisecondsTimeout)
        {
            // An invalid serverURL throws UriFormatException here, outside the try, so it reaches
            // the caller instead of returning false. When no port is given, Uri.Port supplies the
            // scheme's default, for example 80 for an http URL.
            Uri uri = new Uri(getServerInfo().serverURL);

            using (System.Net.Sockets.TcpClient tcpClient = new System.Net.Sockets.TcpClient())
            {
                IAsyncResult ar = tcpClient.BeginConnect(uri.Host, uri.Port, null, null);
                System.Threading.WaitHandle wh = ar.AsyncWaitHandle;
                try
                {
                    // Waits at most milisecondsTimeout milliseconds for the TCP handshake. Only
                    // whether the host and port are reachable is tested; no HTTP request is sent.
                    if (!ar.AsyncWaitHandle.WaitOne(milisecondsTimeout, false))
                    {
                        tcpClient.Close();
                        return false;
                    }

                    // EndConnect throws if the connection was refused or failed, and the catch
                    // turns that into false.
                    tcpClient.EndConnect(ar);
                }
                catch (Exception)
                {
                    return false;
                }
                finally
                {
                    // The wait handle is closed on every path. The using block then disposes the
                    // client, which drops the test connection.
                    wh.Close();
                }
                return true;
            }
        }

        /// <summary>
        /// 自动登录
        /// </summary>
        /// <returns></returns>
        public bool CheckLogin(bool showTip)
        {
            try
            {
                // IsCheckLogin is false only while doCheckLogin runs. It is set to true afterwards
                // even if it was false before the call or the check threw.
                RemoteInvoker.IsCheckLogin = false;
                return doCheckLogin(showTip);
            }
            finally
            {
                RemoteInvoker.IsCheckLogin = true;
            }
        }

        protected bool AuthLogin()
        {
            // With no plugin installed, the step is skipped and counts as success.
            IAuthPlugin plugin = AuthManager.CurrentPlugin;
            if (plugin != null)
            {
                return plugin.Login(this);
            }
            return true;
        }

        protected bool AuthLogout()
        {
            IAuthPlugin plugin = AuthManager.CurrentPlugin;
            if (plugin != null)
            {
                return plugin.Logout(this);
            }
            return true;
        }

        /// <summary>
        /// 检查用户是否已登录
        /// </summary>
        /// <returns>如果已登录返回true，否则返回false</returns>
        public bool CheckLogin()
        {
            // The plugin runs here, and again inside doCheckLogin when the user is not yet logged
            // in.
            if (!AuthLogin())
            {
                return false;
            }
            return CheckLogin(true);
        }

        /// <summary>
        /// 检查用户是否已登录
        /// </summary>
        /// <returns>如果已登录返回true，否则返回false</returns>
        protected virtual bool doCheckLogin(bool showTip)
        {
            // If the user is already logged in, nothing else runs, not even the plugin.
            if (!isLogged())
            {
                if (userService == null)
                {
                    userService = new UserManagerService(this);
                }

                if (!AuthLogin())
                {
                    return false;
                }

                if (!userService.login())
                {
                    // Passing false keeps the failure silent; the navigation methods call
                    // CheckLogin(false) for this reason.
                    if (showTip)
                    {
                        MessageBox.Show(Resource.WebConnect_UserError, Resource.System_Tip);
                    }
                    return false;
                }

                return true;
            }
            return true;
        }

        public bool isLogged()
        {
            try
            {
                // Any failure, including a null userService, is read as not logged in.
                return userService.isLogged();
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool login()
        {
            if (!AuthLogin())
            {
                return false;
            }
            return this.userService.login();
        }

        public bool isNeedEnforceChangePassword()
        {
            return this.userService.isNeedEnforceChangePassword();
        }

        public bool logout()
        {
            // The plugin's result is ignored, and the server logout runs either way.
            AuthLogout();

            bool logouted = this.userService.logout();
            // A fresh container drops every session cookie, so GetSessionID returns an empty
            // string until the next login.
            this.CookieContainer = new CookieContainer();
            return logouted;
        }

        public virtual void updateServerInfo(ServerInfo info)
        {
            // Only the reference is swapped; cookies and login state stay as they are.
            this.serverInfo = info;
        }

        /// <summary>
        /// 在浏览器中打开一个资源
        /// </summary>
        /// <param name="nodeId">资源的ID</param>
        /// <returns>true:成功 false:失败</returns>
        public bool NavigateResource(String nodeId)
        {
            ServerInfo info = this.getServerInfo();

            try
            {
                // The result of CheckLogin is not used; only an exception makes this method return
                // false.
                this.CheckLogin(false);
            }
            catch (Exception)
            {
                return false;
            }

            // nodeId is appended as given, so it must already be URL-safe.
            String urlStr = info.serverURL + "/vision/openresource.jsp?refresh=true&resid=" + nodeId;

            // The browser does not share this CookieContainer, so the session id travels in the
            // query, e.g. "&talsarixCookie=JSESSIONID=ABC123". With no session cookie, the value
            // is empty.
            urlStr += String.Format("&talsarixCookie=JSESSIONID={0}", GetSessionID(this.CookieContainer));
            // GetCookieByName returns an empty string, not null, when the cookie is absent, and
            // the parameter is then left out.
            String cookieServerIndex = GetCookieByName(this.CookieContainer, "FQServerIndex");
            if (cookieServerIndex != null && cookieServerIndex != string.Empty)
            {
                urlStr += String.Format("&FQServerIndex={0}", cookieServerIndex);
            }
            OpenBrowse(urlStr);
            return true;
        }

        private void OpenBrowse(String url)
        {
            // The culture is appended before any flags added below, for example
            // "...&FQServerIndex=2&l=en-US".
            url = SetUrlCulture(url);

            // The bundled viewer is tried only when PropertyService is initialized and
            // UseSystemBrowse is false or unset. Otherwise the system handler opens the URL.
            if (PropertyService.Initialized == true && PropertyService.Get<bool>("UseSystemBrowse", false) == false)
            {

                RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Internet Explorer");


                // If the key or the svcVersion value is missing, the code goes straight to the
                // system handler.
                Object value = key != null ? key.GetValue("svcVersion") : null;
                if (key != null)
                {
                    key.Close();
                }
                if (value != null)
                {
                    String ver = value.ToString();
                    // Only the major part of the version counts: "11.0.9600.18665" gives 11 and
                    // "9" gives 9. A non-numeric major part makes int.Parse throw.
                    int end = ver.IndexOf('.');
                    int svcVer;
                    if (end >= 0)
                    {
                        svcVer = int.Parse(ver.Substring(0, end));
                    }
                    else
                    {
                        svcVer = int.Parse(ver);
                    }

                    if (svcVer >= 11)
                    {
                        url += string.Format("&isWebBrowserCrl={0}", "true");

                        String assmLocation = GetType().Assembly.Location;
                        String browserApp = Path.Combine(Path.GetDirectoryName(assmLocation), "WebBrowser.exe");
                        // If WebBrowser.exe is absent, the code falls through to
                        // Process.Start(url).
                        if (File.Exists(browserApp))
                        {
                            //Cookie传给浏览器
                            Dictionary<string, string> cookieDic = GetCookies(this.CookieContainer);
                            string cookiesStr = string.Empty;
                            // Cookies are passed as unescaped name:value pairs joined by ';', for
                            // example "JSESSIONID:ABC;FQServerIndex:2".
                            foreach (KeyValuePair<string, string> keyValue in cookieDic)
                            {
                                if (!string.IsNullOrEmpty(cookiesStr))
                                {
                                    cookiesStr = cookiesStr + ";";
                                }
                                cookiesStr = cookiesStr + keyValue.Key + ":" + keyValue.Value;
                            }
                            if (!string.IsNullOrEmpty(cookiesStr))
                            {
                                url = url + "&webConnectCookies=" + cookiesStr;
                            }

                            // The whole URL becomes the viewer's command-line argument string.
                            Process.Start(browserApp, url);
                            return;
                        }
                    }
                }
            }
            // Starting a URL opens it with the system's registered handler, usually the default
            // browser.
            Process.Start(url);
        }
        /// <summary>
        /// 增加地址栏语言信息
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private string SetUrlCulture(string url)
        {
            string separator = "&";
            string urlLangInfo = CultureInfo.CurrentCulture.Name;
            // A '?' starts the query when url has none; otherwise '&' adds to it. "/a.jsp" becomes
            // "/a.jsp?l=en-US", and "/a.jsp?id=1" becomes "/a.jsp?id=1&l=en-US".
            if (!url.Contains("?"))
            {
                separator = "?";
            }
            return string.Format("{0}{1}l={2}", url, separator, urlLangInfo);
        }

        /// <summary>
        /// 返回URL中结尾的SessionID
        /// </summary>
        public static string GetSessionID(CookieContainer cookies)
        {
            // CookieContainer has no public way to list every cookie. So its non-public
            // m_domainTable, which maps a domain key to that domain's path list, is read by
            // reflection. This depends on the runtime's field names and throws where they are
            // absent.
            Hashtable table = (Hashtable)cookies.GetType().InvokeMember("m_domainTable", BindingFlags.NonPublic |
               BindingFlags.GetField | BindingFlags.Instance, null, cookies, new object[] { });

            foreach (object pathList in table.Keys)
            {
                string domain = (string)pathList;
                // Domain cookies are keyed with a leading '.'. The dot is dropped so the remainder
                // can serve as a host in the Uri below.
                if (domain[0] == '.')
                {
                    domain = domain.Substring(1);
                }
                SortedList lstCookieCol = (SortedList)(table[pathList].GetType().InvokeMember("m_list", BindingFlags.NonPublic |
                                                BindingFlags.GetField | BindingFlags.Instance, null, table[pathList], new object[] { }));


                foreach (object pathKeys in lstCookieCol.Keys)
                {
                    // Each stored path is turned back into a URL. https is used so that cookies
                    // marked Secure match as well as plain ones.
                    string urlForDomain = "https://" + domain + (string)pathKeys;
                    foreach (Cookie cookie in cookies.GetCookies(new Uri(urlForDomain)))
                    {
                        // The first JSESSIONID found wins. Which domain is searched first follows
                        // Hashtable order, which is unspecified.
                        if (cookie.Name == "JSESSIONID")
                        {
                            return cookie.Value;
                        }
                    }
                }

            }
            // Falls back to an empty string, never null.
            return string.Empty;
        }

        /// <summary>
        /// 返回指定名称的Cookie值
        /// </summary>
        public static string GetCookieByName(CookieContainer cookies, string cookiesName)
        {
            Hashtable table = (Hashtable)cookies.GetType().InvokeMember("m_domainTable",
               BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.Instance, null, cookies, new object[] { });

            foreach (object pathList in table.Keys)
            {
                string domain = (string)pathList;
                if (domain[0] == '.')
                {
                    domain = domain.Substring(1);
                }
                SortedList lstCookieCol = (SortedList)(table[pathList].GetType().InvokeMember("m_list",
                                                BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.Instance,
                                                null, table[pathList], new object[] { }));


                foreach (object pathKeys in lstCookieCol.Keys)
                {
                    string urlForDomain = "https://" + domain + (string)pathKeys;
                    foreach (Cookie cookie in cookies.GetCookies(new Uri(urlForDomain)))
                    {
                        // Same walk as GetSessionID, but matching cookiesName exactly and
                        // case-sensitively. The first match wins; otherwise the result is an empty
                        // string.
                        if (cookie.Name == cookiesName)
                        {
                            return cookie.Value;
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 返回所有Cookie的名称和值
        /// </summary>
        public static Dictionary<string, string> GetCookies(CookieContainer cookies)
        {
            Dictionary<string, string> cookieDict = new Dictionary<string, string>();

            Hashtable table = (Hashtable)cookies.GetType().InvokeMember("m_domainTable",
               BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.Instance, null, cookies, new object[] { });

            foreach (object pathList in table.Keys)
            {
                string domain = (string)pathList;
                if (domain[0] == '.')
                {
                    domain = domain.Substring(1);
                }
                SortedList lstCookieCol = (SortedList)(table[pathList].GetType().InvokeMember("m_list",
                                                BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.Instance,
                                                null, table[pathList], new object[] { }));


                foreach (object pathKeys in lstCookieCol.Keys)
                {
                    string urlForDomain = "https://" + domain + (string)pathKeys;
                    foreach (Cookie cookie in cookies.GetCookies(new Uri(urlForDomain)))
                    {
                        // A cookie on a parent path is returned again for every child path, and
                        // same-named cookies from other domains also meet here. Only the first
                        // value seen for each name is kept.
                        if (cookieDict.ContainsKey(cookie.Name) == false)
                        {
                            cookieDict.Add(cookie.Name, cookie.Value);
                        }
                    }
                }
            }
            return cookieDict;
        }

        /// <summary>
        /// 在浏览器中打开一个资源
        /// </summary>
        /// <param name="id">资源的ID</param>
        /// <param name="paramDict">指定页面参数</param>
        /// <returns>true:成功 false:失败</returns>
        public bool NavigateResource(String id, Dictionary<String, String> paramDict)
        {
            ServerInfo info = this.getServerInfo();

            try
            {
                // As in the other overload, a failed login shows up only through an exception.
                this.CheckLogin(false);
            }
            catch (Exception)
            {
                return false;
            }

            StringBuilder url = new StringBuilder();
            url.Append(info.serverURL);
            url.Append("/vision/openresource.jsp?");

            if (paramDict != null)
            {
                foreach (KeyValuePair<String, String> param in paramDict)
                {
                    // url already holds the server address, so this test is always true and '&'
                    // precedes every pair. For example, {a: "x y"} with id "7" gives
                    // "...openresource.jsp?&a=x+y&resid=7".
                    if (url.Length > 0)
                    {
                        url.Append("&");
                    }
                    url.Append(param.Key);
                    url.Append("=");
                    // UrlEncode turns spaces into '+'. Keys are appended unencoded.
                    url.Append(HttpUtility.UrlEncode(param.Value));
                }
            }

            url.Append("&");
            url.Append("resid");
            url.Append("=");
            // resid is always added after the caller's pairs, so a caller key named resid would
            // appear twice.
            url.Append(HttpUtility.UrlEncode(id));

            String cookieServerIndex = GetCookieByName(this.CookieContainer, "FQServerIndex");
            if (cookieServerIndex != null && cookieServerIndex != string.Empty)
            {
                url.AppendFormat("&FQServerIndex={0}", cookieServerIndex);
            }

            url.AppendFormat("&talsarixCookie=JSESSIONID={0}", GetSessionID(this.CookieContainer));

            OpenBrowse(url.ToString());
            return true;
        }

        /// <summary>
        /// 在浏览器中打开一个模块
        /// </summary>
        /// <param name="moduleId">资源的ID</param>
        /// <returns>true:成功 false:失败</returns>
        public bool OpenModule(string moduleId)
        {
            ServerInfo info = this.getServerInfo();

            try
            {
                this.CheckLogin(false);
            }
            catch (Exception)
            {
                return false;
            }
            // moduleId is appended unencoded after id=.
            string urlStr = info.serverURL + "/vision/openmodule.jsp?id=" + moduleId;

            urlStr += string.Format("&talsarixCookie=JSESSIONID={0}", GetSessionID(this.CookieContainer));
            String cookieServerIndex = GetCookieByName(this.CookieContainer, "FQServerIndex");
            if (cookieServerIndex != null && cookieServerIndex != string.Empty)
            {
                urlStr += String.Format("&FQServerIndex={0}", cookieServerIndex);
            }

            OpenBrowse(urlStr);
            return true;
        }

        /// <summary>
        /// 导航到地址
        /// </summary>
        /// <param name="path">地址，如：/frames/datamining.jsp</param>
        /// <param name="paramDict">参数集合</param>
        /// <returns></returns>
        public bool NavigateUrl(String path, Dictionary<String, String> paramDict = null)
        {
            ServerInfo info = this.getServerInfo();

            try
            {
                this.CheckLogin(false);
            }
            catch (Exception)
            {
                return false;
            }

            StringBuilder url = new StringBuilder();
            url.Append(info.serverURL);
            // path must start with '/'. Everything after it is joined with '&', after a '?' that
            // is added when path has none.
            url.Append(path.Contains("?") ? path : path + "?");

            if (paramDict != null)
            {
                foreach (KeyValuePair<String, String> param in paramDict)
                {
                    // As in NavigateResource, this test always holds, so "/x.jsp" with {a: "1"}
                    // yields "/x.jsp?&a=1".
                    if (url.Length > 0)
                    {
                        url.Append("&");
                    }
                    url.Append(param.Key);
                    url.Append("=");
                    url.Append(HttpUtility.UrlEncode(param.Value));
                }
            }

            url.AppendFormat("&talsarixCookie=JSESSIONID={0}", GetSessionID(this.CookieContainer));
            string cookieServerIndex = GetCookieByName(this.CookieContainer, "FQServerIndex");
            if (cookieServerIndex != null && cookieServerIndex != string.Empty)
            {
                url.AppendFormat("&FQServerIndex={0}", cookieServerIndex);
            }

            OpenBrowse(url.ToString());
            return true;
        }

        public Image GetCatalogTeeNodeImage(string type, bool addGifExt = true)
        {
            Image img;
            try
            {
                MemoryStream ms = new MemoryStream();
                // When addGifExt is true, ".png" is appended to type, so "report" fetches
                // ".../vision/img/catalogtree/report.png". When it is false, type is used as the
                // full file name.
                RemoteInvoker.getBOFResource(this.getServerInfo().serverURL + "/vision/img/catalogtree/" + type + (addGifExt ? ".png" : ""), ms, this.CookieContainer);
                // ms is left open because GDI+ needs the source stream for the whole life of an
                // Image made by FromStream.
                img = Image.FromStream(ms);
            }
            catch (Exception)
            {
                // Any failure, whether in the download or in decoding the bytes, yields null, so
                // callers must handle a missing icon.
                img = null;
            }
            return img;
        }

        public void InternetSetCookie(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            Dictionary<string, string> cookieDict = GetCookies(this.CookieContainer);
            foreach (string cookieName in cookieDict.Keys)
            {
                // The three-string call binds to the static extern, not to this method. It copies
                // each cookie into the WinINet store for url, and the success flag of each call is
                // not checked.
                InternetSetCookie(url, cookieName, cookieDict[cookieName]);
            }
        }
    }
}
