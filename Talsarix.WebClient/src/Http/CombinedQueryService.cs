/*
 * SessionService is the base for services that open and close a server session on a resource. Its
 * constructor gives every subclass a ParameterPanelService on the same connection.
 * CombinedQueryService opens a combined query, keeps the returned array, and reads three ids from
 * positions 0, 1 and 8. createSimpleReport builds a report on the first call, passes its panel id
 * to ParameterPanelService, and returns the same view on later calls. The other methods send
 * ClientId, so openCombinedQuery or OpenSession must run first.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talsarix.WebClient.Http
{
    /// <summary>
    /// 即席查询的Session服务
    /// </summary>
    public abstract class SessionService : ServiceBase
    {
        public SessionService(WebConnect webConnect) : base(webConnect)
        {
            ParameterPanelService = new ParameterPanelService(null, webConnect);
        }

        public ParameterPanelService ParameterPanelService { get; set; }

        public string ResId { get; protected set; }

        public abstract void OpenSession(string resId);
        public abstract void CloseSession();
    }

    public class CombinedQueryService : SessionService
    {
        public static readonly string SERVICE_NAME = "CombinedQueryService";
        public override string ServiceName { get { return SERVICE_NAME; } }
        /// <summary>
        /// Kept separately from the base WebConnect property, so a later change to that property
        /// does not affect the ClientReportService created below.
        /// </summary>
        WebConnect webConnect;

        object[] _combineQuery;

        public CombinedQueryService(WebConnect webConnect):base(webConnect)
        {
            this.webConnect = webConnect;
        }

        public object[] openCombinedQuery(string queryId, string pageId)
        {
            _combineQuery = InvokeMethod<object[]>("openCombinedQuery", queryId, pageId);

            this.ClientId = _combineQuery[0].ToString();
            this.BizViewId = _combineQuery[1].ToString();
            // The reply needs at least nine elements, and ToString on a null element at 0, 1 or 8
            // throws NullReferenceException.
            this.BizViewCientId = _combineQuery[8].ToString();
            return _combineQuery;
        }
        public ClientReportView ReportView { get; protected set; }
        /// <summary>
        /// The server calls run in this order: create, pass the panel id, initialize from the
        /// business view id at position 1, and record the report client id. The view is then
        /// replaced by a "getQuery" call through a ClientReportService. If a later step throws,
        /// ReportView is already set and is returned unchanged on the next call.
        /// </summary>
        public ClientReportView createSimpleReport()
        {
            if(ReportView==null)
            {
                ReportView = InvokeMethod<ClientReportView>("createSimpleReport", this.ClientId);
                this.ParameterPanelService.ParameterPanelId = ReportView.parameterPanelId;
                InvokeMethod("initFromBizViewEx", this.ClientId, ReportView.clientId, this._combineQuery[1].ToString(), true);
                InvokeMethod("setSimpleReportClientId", this.ClientId, ReportView.clientId);

                var clientReport = new ClientReportService(webConnect, ReportView.clientId);
                this.ReportView = clientReport.InvokeMethod<ClientReportView>("getQuery", ReportView.clientId);
            }           
            return this.ReportView;
        }

        public void closeCombinedQuery()
        {
            InvokeMethod("closeCombinedQuery", this.ClientId);
        }

        public object initConditionPanel()
        {
            return InvokeMethod<object>("initConditionPanel", this.ClientId);
        }

        public string ClientId { get; protected set; }
        public string BizViewId { get; protected set; }
        public string BizViewCientId { get; protected set; }

        /// <summary>
        /// Opens with a null page id.
        /// </summary>
        public override void OpenSession(string resId)
        {
            this.openCombinedQuery(resId, null);
        }

        public override void CloseSession()
        {
            this.closeCombinedQuery();
        }

        public object[] CombineQuery { get {return this._combineQuery; } }
    }
}
