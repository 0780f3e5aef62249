/*
 * Keeps one lazily created settings object, registered in GlobalConfig.Settings on first access,
 * and builds paths for files under the temp document directory.
 */
using System.IO;
using Talsarix.WebClient.Util;

namespace WordAddInBase
{
    public class AddinSettings : AddinSettingsBase<AddinInfo>
    {
        private static AddinSettings _instance;

        public static AddinSettings Instance
        {
            get 
            {
                if (_instance == null)
                {
                    _instance = new AddinSettings();
                    // The instance is registered once, when it is first created.
                    GlobalConfig.Settings = _instance;
                }
                return _instance;
            }
        }

        public string GetTempFilePath(string fileName)
        {
            if (!Directory.Exists(TempDocDir))
            {
                Directory.CreateDirectory(TempDocDir);
            }
            return Path.Combine(TempDocDir, fileName);
        }
    }
}
