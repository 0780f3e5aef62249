using System;
using System.IO;
using System.Windows.Forms;
using NLog;
using NLog.Config;
using Talsarix.WebClient.Http;
using WordAddInBase;

namespace PelraVio
{
    /// <summary>
    /// Logging set-up of the add-ins: the NLog configuration file in the installation folder (the
    /// folder of this assembly), and the broadcast of the remote calls to a local log listener.
    /// </summary>
    static class LogConfigUtil
    {
        /// <summary>
        /// Loads the logging configuration from the file of that name in the installation folder.
        /// </summary>
        public static void Config(string nlogConfigFile)
        {
            string path = Path.Combine(Path.GetDirectoryName(typeof(LogConfigUtil).Assembly.Location), nlogConfigFile);
            try
            {
                LogManager.Configuration = new XmlLoggingConfiguration(path);
            }
            catch (Exception ex)
            {
                // Without a configuration nothing can be logged, so the user is told.
                MessageBox.Show(Resources.LogConfigUtil_Config_Err + "\r\n" + path + "\r\n" + ex.Message, StringResource.SystemTip);
            }
        }

        /// <summary>
        /// Broadcasts the remote calls and their answers to the local log listener when the logging
        /// configuration enables Debug for RemoteInvoker's logger. Run for each new or opened
        /// document, so a changed configuration applies from the next document on.
        /// </summary>
        public static void ConfigRemoteInvoker()
        {
            RemoteInvoker.EnableLog = LogManager.GetLogger(typeof(RemoteInvoker).FullName).IsDebugEnabled;
        }
    }
}
