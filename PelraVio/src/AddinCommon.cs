using System.Threading;
using Talsarix.Core;
using WordAddInBase;

namespace PelraVio
{
    /// <summary>
    /// Process-wide set-up shared by the Word and PowerPoint add-ins, run from their constructors.
    /// </summary>
    static class AddinCommon
    {
        /// <summary>
        /// Sets the language of the add-in's texts (ResourceService) the way the add-ins choose their
        /// ribbon: the setting, or Office's UI language when it is empty or "default"; zh-TW gives
        /// zh-Hant, en gives en, any other language the neutral texts. From the constructors it runs
        /// before the add-in listens for language changes; after the settings dialog, a changed
        /// language reloads the ribbon's texts (ResourceService.LanguageChanged).
        /// </summary>
        public static void Config()
        {
            string language = AddinSettings.Instance.Language;
            if (string.IsNullOrEmpty(language) || language == "default")
            {
                language = Thread.CurrentThread.CurrentUICulture.Name;
            }
            if (language == "zh-TW")
            {
                ResourceService.Language = "zh-Hant";
            }
            else if (language == "en")
            {
                ResourceService.Language = "en";
            }
            else
            {
                ResourceService.Language = string.Empty;
            }
        }
    }
}
