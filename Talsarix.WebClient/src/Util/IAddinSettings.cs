/*
 * Declares the add-in's settings surface: folder paths, stored server entries, timeouts, flags and
 * language. It exposes the add-in's info object and declares BeginUpdateConfig and EndUpdateConfig
 * as a pair.
 */
namespace Talsarix.WebClient.Util
{
    public interface IAddinSettings
    {
        IAddinInfo AddinInfo { get; }

        //文件夹位置
        string AppDataDir { get; }
        string InstallDir { get; }
        string TempDocDir { get; }
        string MyDocumentDir { get; }

        /// <summary>
        /// Nothing in this interface enforces calling EndUpdateConfig after this.
        /// </summary>
        void BeginUpdateConfig();

        void EndUpdateConfig();

        ServerInfo GetDefualtServInfo();

        ServerInfo[] GetServList();

        ServerInfo ReadServInfo();

        /// <summary>
        /// The savePassword argument is passed per call, separately from the IsSavePassword
        /// property.
        /// </summary>
        void SaveServerInfo(ServerInfo info, bool savePassword);

        void UpdateServUrl(string serverURL);

        /// <summary>
        /// These timeouts are plain ints, and their units are not stated here.
        /// </summary>
        int TimeOut { get; set; }

        int ReadWriteTimeOut { get; set; }

        string UpdateInstallerLocation { get; }

        void RemoveServer(string server);

        bool ListenOnSheetChange { get; set; }

        bool IsSavePassword{ get;set; }

        string Language { get; set; }
    }
}
