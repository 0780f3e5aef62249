/*
 * Runs the auto-update check. Init sets the product name and installer location from
 * AddinSettings, then starts a silent check against the configured server URL. AutoUpdate reads
 * OfficeAddinConfig.xml, takes the update URL template from the AutoUpdate url attribute, puts in
 * the server URL and passes the result to AutoUpdater.Start. When checkNewVersion is true the
 * check is manual: a missing file and errors are shown to the user, and a one-shot handler reports
 * whether an update exists.
 */
using System;
using Talsarix.AutoUpdate;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Globalization;
using Talsarix.WebClient;
using WordAddInBase;
using NLog;

namespace PelraVio
{
    class AutoUpdateTool
    {
        static Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Passed to AutoUpdater on each check; it stays null unless something sets it before
        /// AutoUpdate runs.
        /// </summary>
        public static CultureInfo Culture;
        public static void Init()
        {
            AutoUpdater.ProductName = "Talsarix Office for MS";
            AutoUpdater.UpdateInstallerLocation = AddinSettings.Instance.UpdateInstallerLocation;
            AutoUpdate(false, AddinSettings.Instance.ReadServInfo().serverURL);
        }

        /**
         * 自动更新程序.
         * checkNewVersion 是否是手动检测新版本。主动显示无可用版本或新版本
         * */
        public static void AutoUpdate(bool checkNewVersion, string serverUrl)
        {
            try
            {
                string configFile = "";
                // The config file is looked up beside the assembly that holds LogConfigUtil, not
                // in the working directory.
                string assemblyLocation = Path.GetDirectoryName(typeof(LogConfigUtil).Assembly.Location);
                configFile = Path.Combine(assemblyLocation, "OfficeAddinConfig.xml");
                if (!File.Exists(configFile))
                {
                    if (checkNewVersion)
                        MessageBox.Show(string.Format(Resources.ExcelAddin_AutoUpdate_ConfigFile_NotExist, configFile), StringResource.SystemTip);
                    return;
                }
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(configFile);
                // Without an AutoUpdate url attribute nothing happens and no message is shown,
                // even for a manual check.
                var autoUpdateUrl = xmlDoc.DocumentElement.SelectSingleNode("//AutoUpdate/@url");
                if (autoUpdateUrl != null)
                {
                    var productName = xmlDoc.DocumentElement.SelectSingleNode("//ProductName/@value");
                    if (productName != null)
                        AutoUpdater.ProductName = productName.Value;
                    string strAutoUpdateUrl = autoUpdateUrl.Value;
                    // For example, a template {server_url}/update.xml with server URL S becomes
                    // S/update.xml.
                    strAutoUpdateUrl = strAutoUpdateUrl.Replace("{server_url}", serverUrl);

                    // The handler is attached only for manual checks, so automatic checks stay
                    // silent.
                    if (checkNewVersion)
                        AutoUpdater.CheckForUpdateEvent += new Talsarix.AutoUpdate.AutoUpdater.CheckForUpdateEventHandler(AutoUpdater_CheckForUpdateEvent);

                    AutoUpdater.ServerUrl = serverUrl;
                    AutoUpdater.Culture = Culture;
                    AutoUpdater.Start(strAutoUpdateUrl, checkNewVersion, ActionBaseHandler.ThisActionHandler.WebConnect);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                if (checkNewVersion)
                    MessageBox.Show(Resources.ExcelAddin_AutoUpdater_Error + ex.Message, StringResource.SystemTip);
            }
        }

        static void AutoUpdater_CheckForUpdateEvent(UpdateInfoEventArgs args)
        {
            // Unsubscribing first stops handlers from piling up across repeated manual checks, so
            // each check reports only once.
            Talsarix.AutoUpdate.AutoUpdater.CheckForUpdateEvent -= new Talsarix.AutoUpdate.AutoUpdater.CheckForUpdateEventHandler(AutoUpdater_CheckForUpdateEvent);
            if (args.Exception != null)
            {
                Log.Error(args.Exception);
                MessageBox.Show(Resources.ExcelAddin_AutoUpdater_Error + args.Exception.Message, StringResource.SystemTip);
                return;
            }
            if (args.IsUpdateAvailable)
                Talsarix.AutoUpdate.AutoUpdater.OpenUpdateDialog();
            else
                MessageBox.Show(Resources.ExcelAddin_AutoUpdater_LatestVersion, StringResource.SystemTip);
        }
    }
}
