/*
 * Supplies a fixed application name and default server-URL config file name through IAddinInfo.
 */
using Talsarix.WebClient.Util;

namespace WordAddInBase
{
    public class AddinInfo : IAddinInfo
    {
        public string ApplicationName
        {
            get { return "PelraVio"; }
        }

        public string DefaultServUrlConfigFileName
        {
            get { return "OfficeAddinConfig.xml"; }
        }
    }
}
