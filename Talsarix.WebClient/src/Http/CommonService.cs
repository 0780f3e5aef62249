/*
 * Sends two calls to the "CommonService" endpoint through ServiceBase.InvokeMethod, one returning
 * license info as a JObject and one returning system properties as a list of string lists.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;


namespace Talsarix.WebClient.Http
{
    public class CommonService : ServiceBase
    {
        public static readonly string SERVICE_NAME = "CommonService";
        public override string ServiceName { get { return SERVICE_NAME; } }

        public CommonService(WebConnect webConnect) : base(webConnect) { }

        public JObject getLicenseInfo()
        {
            return InvokeMethod<JObject>("getLicenseInfo");
        }

        public List<List<string>> getSystemProperties()
        {
            return InvokeMethod<List<List<string>>>("getSystemProperties");
        }
    }
}
