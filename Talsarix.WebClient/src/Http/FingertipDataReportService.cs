/*
 * Wraps the remote FingerTipsDataModule. The template and report methods serialize a
 * FingertipDataTemplate with JObject.FromObject and send it with InvokeMethod. openQuery opens a
 * report once and caches its ReportContext. Repeat openQuery calls return that same context until
 * CloseSession closes it by its clientId and clears it, so OpenSession and CloseSession work as a
 * pair.
 */
using System.Net;
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json.Linq;

namespace Talsarix.WebClient.Http
{
    /// <summary>
    /// Plain data sent to and read from the module. JObject.FromObject turns each public field into
    /// a JSON property of the same name.
    /// </summary>
    public class FingertipDataTemplate
    {
        public string id;

        public string name;

        public string alias;

        public string desc;

        public string type;

        public string template;

        public string thumb;

        public string seriestype;

        public string author;

        public string scenes;
    }
    public class FingertipDataReportService : SessionService
    {       
        public static readonly string SERVICE_NAME = "FingerTipsDataModule";

        static readonly string METHOD_GETFINGERTIPDATAREPORT = "getFingertipDataReport";

        public static readonly string METHOD_CREATEFINGERTIPDATATEMPLATE = "createFingertipDataTemplate";

        public static readonly string MERHOD_GETFINGERTIPDATACHARTTEMPLATE = "getFingertipDataChartTemplate";

        public static readonly string MERHOD_GETFINGERTIPDATAREPORTTEMPLATELIST = "getReportTemplatePreviewPictureList";

        public static readonly string METHOD_UPDATEFINGERTIPREPORT = "updateFingertipDataReport";

        static readonly string METHOD_SAVETEMPFINGERTIPREPORT = "saveTempFingertipDataReport";

        static readonly string METHOD_SAVEASFINGERTIPREPORT = "saveAsFingertipDataReport";

        /// <summary>
        /// Set only by openQuery after a successful call, and cleared only by CloseSession. A
        /// non-null value means a query is open.
        /// </summary>
        private ReportContext reportContext;

        public override string ServiceName
        {
            get
            {
                return SERVICE_NAME;
            }
        }

        public FingertipDataReportService(WebConnect webConnect)
            : base(webConnect)
        {
            this.PageId = -1;
        }
        public int PageId
        {
            get;
            set;
        }


        public FingertipDataTemplate getSpreadSheetReport(string id)
        {
            return this.InvokeMethod<FingertipDataTemplate>(METHOD_GETFINGERTIPDATAREPORT, new object[] { id });
        }
        public string createFingertipDataTemplate(string parentId, FingertipDataTemplate template)
        {
            // parentId goes first, then the template as a JSON object. The string result is passed
            // back unchanged.
            return this.InvokeMethod<string>(METHOD_CREATEFINGERTIPDATATEMPLATE, new object[] { parentId, JObject.FromObject(template) });
        }

        public FingertipDataTemplate getFingertipDataChartTemplate(string id)
        {
            return this.InvokeMethod<FingertipDataTemplate>(MERHOD_GETFINGERTIPDATACHARTTEMPLATE, new object[] { id });
        }

        public Dictionary<string, string> getReportTemplatePreviewPictureList(string type)
        {
            return this.InvokeMethod<Dictionary<string, string>>(MERHOD_GETFINGERTIPDATAREPORTTEMPLATELIST, new object[] { type });
        }

        public bool updateFingertipDataReport(FingertipDataTemplate report)
        {
            return this.InvokeMethod<bool>(METHOD_UPDATEFINGERTIPREPORT, new object[] { JObject.FromObject(report) });
        }

        public string saveTempFingertipDataReport(FingertipDataTemplate report)
        {
            return this.InvokeMethod<string>(METHOD_SAVETEMPFINGERTIPREPORT, new object[] { JObject.FromObject(report) });
        }

        public string saveAsFingertipDataReport(string parentId, FingertipDataTemplate report)
        {
            return this.InvokeMethod<string>(METHOD_SAVEASFINGERTIPREPORT, new object[] { parentId, JObject.FromObject(report) });
        }

        public ReportContext openQuery(string id)
        {
            // A cached context is returned whatever id is given, so opening another resource first
            // needs CloseSession.
            if(reportContext != null)
            {
                return reportContext;
            }
            ReportContext report = this.InvokeMethod<ReportContext>("openQuery", new object[] { id });
            this.ParameterPanelService.ParameterPanelId = report.parameterPanelClientId;
            this.ResId = id;
            // The context is cached last, after the parameter panel id and ResId are set. If the
            // remote call throws, nothing is cached and the next openQuery tries again.
            reportContext = report;
            return report;
        }

        /// <summary>
        /// Takes the client id explicitly and does not touch the cache. CloseSession is the path
        /// that also clears reportContext.
        /// </summary>
        public void closeQuery(string clientId)
        {
            this.InvokeMethod("closeQuery", new object[] { clientId });
        }


        public override void OpenSession(string resId)
        {
            openQuery(resId);
        }

        public override void CloseSession()
        {
            // Does nothing when no query is open, so calling it twice sends only one closeQuery.
            if(reportContext != null)
            {
                closeQuery(reportContext.clientId);
                reportContext = null;
            }
        }
    }

   
}
