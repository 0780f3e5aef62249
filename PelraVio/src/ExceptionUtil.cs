using System;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using NLog;
using WordAddInBase;

namespace PelraVio
{
    /// <summary>
    /// The add-in's handler of unexpected errors: it logs them and tells the user. It is installed
    /// for the errors of the add-in's windows while the add-in is connected, and the add-in's
    /// entry points pass it what they catch.
    /// </summary>
    static class ExceptionUtil
    {
        static Logger Log = LogManager.GetCurrentClassLogger();

        public static void InstallHandler()
        {
            // Removed first so that an add-in connected again is not called twice.
            System.Windows.Forms.Application.ThreadException -= Application_ThreadException;
            System.Windows.Forms.Application.ThreadException += Application_ThreadException;
        }

        public static void UninstallHandler()
        {
            System.Windows.Forms.Application.ThreadException -= Application_ThreadException;
        }

        public static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Exception ex = e.Exception;
            Log.Error(ex);
            // A missing licence has already been shown to the user by the check that threw.
            if (ex is ValbenixLicenseExcetpion)
            {
                return;
            }
            string message = ex.Message;
            if (IsServerInfoError(ex))
            {
                message = Resources.ExceptionUtil_Application_ThreadException_ServerInfo + "\r\n" + ex.Message;
            }
            MessageBox.Show(message, StringResource.SystemTip, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Whether the error comes from the server address: one that is not a valid address, or a
        /// server that cannot be found or reached.
        /// </summary>
        private static bool IsServerInfoError(Exception ex)
        {
            for (Exception inner = ex; inner != null; inner = inner.InnerException)
            {
                if (inner is UriFormatException)
                {
                    return true;
                }
                WebException webException = inner as WebException;
                if (webException != null && (webException.Status == WebExceptionStatus.NameResolutionFailure || webException.Status == WebExceptionStatus.ConnectFailure))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
