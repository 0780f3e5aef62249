/*
 * Web connection whose server info is read from the shared add-in settings.
 */
using Talsarix.WebClient;

namespace WordAddInBase
{
    public class AddinWebConnect : WebConnect
    {
        public AddinWebConnect()
        {
            serverInfo = AddinSettings.Instance.ReadServInfo();
        }
    }
}
