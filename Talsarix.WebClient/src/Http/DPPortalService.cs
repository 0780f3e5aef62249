/*
 * Manages one server-side DP query session through remote calls named by SERVICE_NAME. openQuery
 * requests a ReportContext once and caches it, and records its parameter panel id and the resource
 * id. CloseSession closes that context by its clientId and clears the cache, so a later open
 * requests a new one.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talsarix.WebClient.Http;
using Newtonsoft.Json.Serialization;

namespace Talsarix.WebClient.Http
{
    public class DPPortalService : SessionService
    {
        public static readonly string SERVICE_NAME = "DPPortalService";
        public static readonly string METHOD_GETPARAMCATAOLGINFOBYREPORTID = "getParamCataolgInfoByReportId";

        private ReportContext reportContext;

         public DPPortalService(WebConnect webConnect)
            : base(webConnect)
         {
         }

        public override string ServiceName
        {
            get { return SERVICE_NAME; }
        }

        /// <summary>
        /// 获取DP类型的模板返回的所有DP参数的参数目录信息.
        /// </summary>
        /// <param name="id">模板Id.</param>
        /// <returns></returns>
        public JArray  getParamCataolgInfoByReportId(String id, String type)
        {
             // Passes id and type as two positional arguments and returns the server's reply as a
             // JArray.
             return InvokeMethod<JArray>(METHOD_GETPARAMCATAOLGINFOBYREPORTID, new Object[] { id, type });
        }
        
        public override void CloseSession()
        {
            if (reportContext != null)
            {
                closeQuery(reportContext.clientId);
                reportContext = null;
            }
        }

        public void closeQuery(string clientId)
        {
            InvokeMethod("closeQuery", clientId);
        }

        public override void OpenSession(string resId)
        {
            openQuery(resId);
        }

        public ReportContext openQuery(string id)
        {
            // A cached context wins over the id: after openQuery("A"), openQuery("B") still
            // returns A's context until CloseSession runs.
            if (reportContext != null)
            {
                return reportContext;
            }
            ReportContext ctx = InvokeMethod<ReportContext>("openQuery", id);
            ParameterPanelService.ParameterPanelId = ctx.parameterPanelClientId;
            ResId = id;
            reportContext = ctx;
            return ctx;
        }
    }
}
