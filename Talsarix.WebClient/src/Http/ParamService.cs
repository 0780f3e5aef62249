/*
 * Fetches parameter definitions by id from the remote ParamService and holds a PageId that starts
 * at -1 and is read and set only by callers.
 */
using System;
using Talsarix.WebClient.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Linq;
namespace Talsarix.WebClient.Http
{
    /// <summary>
    /// 参数服务.
    /// </summary>
    public class ParamService : ServiceBase
    {
        public static readonly String SERVICE_NAME = "ParamService";
        public override String ServiceName
        {
            get { return SERVICE_NAME; }
        }

        public ParamService(WebConnect webConnect)
            : base(webConnect)
        {
            // -1 is the value before any page is chosen.
            this.PageId = -1;
        }


        /// <summary>
        /// GetParamById does not send this value; it only holds the chosen page for whoever uses
        /// this service.
        /// </summary>
        public Int32 PageId { get; set; }

        public Parameter GetParamById(String paramId)
        {
            return InvokeMethod<Parameter>("getParamById", paramId);
        }

    }
}
