using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using NLog;
using Talsarix.WebClient;
using Talsarix.WebClient.Http;

namespace Talsarix.AutoUpdate
{
    /// <summary>
    /// Result of an update check: whether the server offers a newer version, or the error that
    /// stopped the check.
    /// </summary>
    public class UpdateInfoEventArgs : EventArgs
    {
        public bool IsUpdateAvailable { get; set; }

        public Exception Exception { get; set; }
    }

    /// <summary>
    /// 自动更新: reads the update information the server offers for the add-in
    /// (&lt;item&gt;&lt;version/&gt;&lt;url/&gt;&lt;changelog/&gt;&lt;/item&gt;), compares its version with the
    /// installed one, and lets the user download the offered file.
    /// </summary>
    public static class AutoUpdater
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

        /// <summary>
        /// Raised with the result of a check the user asked for.
        /// </summary>
        public static event CheckForUpdateEventHandler CheckForUpdateEvent;

        /// <summary>
        /// The installed product's name, as its uninstall entry shows it.
        /// </summary>
        public static string ProductName;

        /// <summary>
        /// Folder the offered file is downloaded to.
        /// </summary>
        public static string UpdateInstallerLocation;

        /// <summary>
        /// Address of the report server; a relative file url is taken from it.
        /// </summary>
        public static string ServerUrl;

        /// <summary>
        /// Language of the update dialog (English for en, Chinese otherwise).
        /// </summary>
        public static CultureInfo Culture;

        private static Version installedVersion;
        private static Version currentVersion;
        private static string downloadUrl;
        private static string changelog;
        private static WebConnect connect;

        /// <summary>
        /// The installed version: DisplayVersion of the uninstall entry named ProductName, else the
        /// version of this assembly.
        /// </summary>
        public static Version ReadVersion()
        {
            foreach (RegistryKey hive in new[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                using (RegistryKey uninstall = hive.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall"))
                {
                    foreach (string name in uninstall?.GetSubKeyNames() ?? new string[0])
                    {
                        using (RegistryKey key = uninstall.OpenSubKey(name))
                        {
                            if (ProductName != null && ProductName.Equals(key?.GetValue("DisplayName")) && key.GetValue("DisplayVersion") != null)
                            {
                                return new Version(key.GetValue("DisplayVersion").ToString());
                            }
                        }
                    }
                }
            }
            return typeof(AutoUpdater).Assembly.GetName().Version;
        }

        /// <summary>
        /// Reads the update information at url with the connection's cookies. checkNewVersion: the
        /// user asked, and the result goes to CheckForUpdateEvent; otherwise (the check at start)
        /// the update dialog opens only when a newer version is offered.
        /// </summary>
        public static void Start(string url, bool checkNewVersion, WebConnect conn)
        {
            var args = new UpdateInfoEventArgs();
            try
            {
                connect = conn;
                var ms = new MemoryStream();
                RemoteInvoker.getBOFResource(url, ms, conn?.CookieContainer);
                ms.Position = 0;
                var doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(ms);
                currentVersion = new Version(doc.SelectSingleNode("/item/version").InnerText.Trim());
                downloadUrl = new Uri(new Uri(ServerUrl ?? url), doc.SelectSingleNode("/item/url").InnerText.Trim()).ToString();
                changelog = doc.SelectSingleNode("/item/changelog")?.InnerText;
                installedVersion = ReadVersion();
                args.IsUpdateAvailable = currentVersion > installedVersion;
            }
            catch (Exception ex)
            {
                args.Exception = ex;
            }
            if (checkNewVersion && CheckForUpdateEvent != null)
            {
                CheckForUpdateEvent(args);
            }
            else if (args.IsUpdateAvailable)
            {
                OpenUpdateDialog();
            }
            else if (args.Exception != null)
            {
                logger.Error(args.Exception);
            }
        }

        /// <summary>
        /// Shows the offered version and its changes; Download saves the offered file in
        /// UpdateInstallerLocation and starts it.
        /// </summary>
        public static void OpenUpdateDialog()
        {
            bool en = Culture != null && Culture.TwoLetterISOLanguageName == "en";
            using (var form = new Form())
            {
                form.Text = ProductName;
                form.ClientSize = new Size(400, 240);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MinimizeBox = form.MaximizeBox = false;
                var label = new Label { Location = new Point(12, 12), Size = new Size(376, 20) };
                label.Text = string.Format(en ? "Version {0} is available (installed: {1})." : "有新版本 {0}（当前版本 {1}）。", currentVersion, installedVersion);
                var notes = new TextBox { Location = new Point(12, 38), Size = new Size(376, 150), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Text = changelog };
                var download = new Button { Location = new Point(232, 200), Size = new Size(75, 25), Text = en ? "Download" : "下载" };
                var cancel = new Button { Location = new Point(313, 200), Size = new Size(75, 25), Text = en ? "Cancel" : "取消", DialogResult = DialogResult.Cancel };
                download.Click += (s, e) =>
                {
                    try
                    {
                        string folder = UpdateInstallerLocation ?? Path.GetTempPath();
                        Directory.CreateDirectory(folder);
                        string file = Path.Combine(folder, Path.GetFileName(new Uri(downloadUrl).LocalPath));
                        using (var stream = File.Create(file))
                        {
                            RemoteInvoker.getBOFResource(downloadUrl, stream, connect?.CookieContainer);
                        }
                        form.DialogResult = DialogResult.OK;
                        Process.Start(file);
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                        MessageBox.Show(ex.Message, form.Text);
                    }
                };
                form.Controls.AddRange(new Control[] { label, notes, download, cancel });
                form.CancelButton = cancel;
                form.ShowDialog();
            }
        }
    }
}
