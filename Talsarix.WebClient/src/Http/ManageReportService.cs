/*
 * Opens a managed report on the server, remembers its bean and type, and exports it to a local
 * Excel file. openQuery loads the report by id and asks for its type by name. For any type other
 * than COMPLEX_REPORT it also fetches the parameter panel client id. exportToExcel downloads the
 * export into a temp file, and for complex reports it first sends a separate read request.
 * openComplexReport fetches batched results and picks out the simple report beans and the
 * parameter defaults.
 */
using System;
using System.IO;
using System.Net;
using Talsarix.WebClient.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talsarix.WebClient.Http
{
    public class ManageReportBean
    {
        public String clientId;
        public String id;
        public String name;
        public String alias;
        public String desc;
        public String mapTable;
    }

    /// <summary>
    /// One simple report inside a complex report, deserialized from the getSimpleReportBeanList
    /// result.
    /// </summary>
    public class ManageSimpleReportBean
    {
        public String clientId;
        public String parameterPanelId;
        public Parameter[] @params;
    }

    /// <summary>
    /// 表格管理服务.
    /// </summary>
    public class ManageReportService : SessionService
    {

        public static readonly String SERVICE_NAME = "ManageReportService";


        public override String ServiceName
        {
            get { return SERVICE_NAME; }
        }


        public ManageReportBean ReportBean { get; protected set; }


        /// <summary>
        /// Null until openQuery runs; then it holds the type string returned by
        /// getReportTypeByName.
        /// </summary>
        private String reportType;

        public ManageReportService(WebConnect webConnect)
            : base(webConnect)
        {
        }

        public ManageReportBean openQuery(String resId)
        {
            this.ReportBean = InvokeMethod<ManageReportBean>("openReportByReportId", resId);
            // The type lookup uses the name from the bean just loaded, so ReportBean must be set
            // first.
            reportType = InvokeMethod<String>("getReportTypeByName", this.ReportBean.name);
            if (this.reportType != "COMPLEX_REPORT")
            {
                // Complex reports skip this call and leave the panel id as it was.
                ParameterPanelService.ParameterPanelId = InvokeMethod<String>("getParamPanelClientId", this.ClientId);
            }

            ResId = resId;
            return this.ReportBean;
        }

        public String ClientId
        {
            get { return this.ReportBean.clientId; }
        }

        public String getReportType()
        {
            return reportType;
        }

        /// <summary>
        /// 导出Excel.
        /// </summary>
        /// <returns>导出成xls文件在本地的临时路径</returns>
        public String exportToExcel()
        {
            String type = getReportType();
            if (type == "COMPLEX_REPORT")
            {
                // For complex reports, a GET to the simplewrite__readcontent operation for report
                // index 0 is sent before the export runs, and its reply is not used.
                String url = WebConnect.getServerInfo().serverURL + "/vision/ReportServer?op=simplewrite__readcontent&sessionID=" + this.ClientId + "&reportIndex=0";
                RemoteInvoker.HttpGet(WebConnect.CookieContainer, url, "GET", null);
            }
            return exportToExcel(WebConnect, this.ClientId);
        }

        public void closeReport()
        {
            InvokeMethod("closeReport", this.ClientId);
        }

        public static String exportToExcelByResId(WebConnect webConnect, String resId)
        {
            // A fresh service instance opens and closes the report around a single export.
            // openQuery runs before the try, so only a successful open is paired with closeReport,
            // and the finally block closes the report even when the export throws.
            ManageReportService service = new ManageReportService(webConnect);
            service.openQuery(resId);
            try
            {
                return service.exportToExcel();
            }
            finally
            {
                service.closeReport();
            }
        }

        /// <summary>
        /// GetTempFileName already creates an empty file, so OpenOrCreate is used. Errors during
        /// download reach the caller.
        /// </summary>
        protected static String exportToExcel(WebConnect conn, String sessionId)
        {
            String savePath = Path.GetTempFileName();
            FileStream fs = new FileStream(savePath, FileMode.OpenOrCreate);
            BinaryWriter w = new BinaryWriter(fs);

            WebResponse resp = null;
            HttpWebRequest webReq = null;

            try
            {
                // Example: session id s1 gives
                // <serverURL>/vision/ReportServer?op=export&sessionID=s1&format=excel.
                String url = conn.getServerInfo().serverURL + "/vision/ReportServer?op=export" + "&sessionID=" + sessionId + "&format=excel";

                webReq = HttpWebRequestUtil.CreateWebRequest(conn, url);
                resp = webReq.GetResponse();
                Stream receStream = resp.GetResponseStream();
                byte[] buffer = new byte[1024];
                int len = 0;
                // Copies the reply in chunks of up to 1024 bytes until Read returns 0.
                while ((len = receStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    w.Write(buffer, 0, len);
                }
            }
            finally
            {
                w.Close();
                if (resp != null)
                {
                    resp.Close();
                }
                if (webReq != null)
                {
                    webReq.Abort();
                }
            }

            return savePath;
        }

        public override void OpenSession(string resId)
        {
            openQuery(resId);
        }

        public override void CloseSession()
        {
            closeReport();
        }

        public JArray ComplexReport {get; set;}
        public ManageSimpleReportBean[] simpleReportBeanList { get; set; }
        public String[] defaultVals { get; set; }
        public JArray openComplexReport()
        {
            ComplexReport = RemoteInvoker.InvokeMethod<JArray>(WebConnect, "CompositeService", "openComplexReport", ClientId);
            // Entries that are not JSON objects, or that carry another methodName, are ignored;
            // when a methodName repeats, the later result overwrites the earlier one.
            for (int i = 0; i < ComplexReport.Count; i++)
            {
                JObject obj = ComplexReport[i] as JObject;
                if (obj != null && obj["methodName"].ToString() == "getSimpleReportBeanList")
                {
                    JArray arr = obj["result"] as JArray;
                    if (arr != null)
                    {
                        // Left unchanged when the result is not an array, so a value from an
                        // earlier call can remain.
                        simpleReportBeanList = arr.ToObject<ManageSimpleReportBean[]>();
                    }
                }
                else if (obj != null && obj["methodName"].ToString() == "getParamDefaultValue")
                {
                    JArray arr = obj["result"] as JArray;
                    if (arr != null)
                    {
                        defaultVals = arr.ToObject<String[]>();
                    }
                }
            }
            return ComplexReport;
        }
    }
}
