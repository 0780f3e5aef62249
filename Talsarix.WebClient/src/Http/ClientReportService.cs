/*
 * Drives a server-side report query. openQuery opens it through InvokeMethod, keeps the returned
 * ClientReportView and records the client id that later calls send, so it has to run first;
 * OpenSession and CloseSession route the base class lifecycle to openQuery and closeQuery. The
 * data, row count, paging and chart calls are each a single remote call keyed by ClientId.
 * getImage is the one direct HTTP path: it posts form fields to the export servlet and streams the
 * PNG response into a new local file, then returns that file's path.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;

using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace Talsarix.WebClient.Http
{
    public class ClientReportService : SessionService
    {
        public static readonly string SERVICE_NAME = "ClientReportService";
        public override string ServiceName
        {
            get { return SERVICE_NAME; }
        }

        /// <summary>
        /// Holds the last view returned by openQuery. It is null before the first call, and
        /// closeQuery leaves it in place.
        /// </summary>
        public ClientReportView ReportView
        {
            get;
            protected set;
        }


        public ClientReportService(WebConnect webConnect)
            : base(webConnect)
        {
        }
        /// <summary>
        /// Sets ClientId directly, so the keyed calls below can run without openQuery.
        /// </summary>
        public ClientReportService(WebConnect webConnect, string clientId)
            : base(webConnect)
        {
            this.ClientId = clientId;
        }


        /// <summary>
        /// 图片下载到本地指定目录
        /// </summary>
        public string getImage(string chartId, int index, int width = -1, int height = -1)
        {
            string savePath = DashboardService.getRandomPath();
            // CreateNew makes the FileStream constructor throw IOException if a file already
            // exists at that path. The stream is opened before the try, so such a failure leaves
            // nothing to close.
            FileStream storeStream = new FileStream(savePath, FileMode.CreateNew);
            BinaryWriter bw = new BinaryWriter(storeStream);

            WebResponse response = null;
            HttpWebRequest webRequest = null;
            try
            {
                string charset = "UTF-8";
                string resources = WebConnect.getServerInfo().serverURL + "/vision/ExportServlet";
                // With the default width and height the body carries width=-1&height=-1. The chart
                // is chosen by chartClientId and chartIndex within this ClientId's query.
                string postStr = "clientId=" + ClientId + "&type=" + "PNG" + "&width=" + width + "&height=" + height + "&chartClientId=" + chartId + "&chartIndex=" + index;
                byte[] bytes = Encoding.GetEncoding(charset).GetBytes(postStr);
                webRequest = HttpWebRequestUtil.CreateWebRequest(this.WebConnect, resources);
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";
                webRequest.ContentLength = bytes.Length;
                Stream outstream = webRequest.GetRequestStream();
                outstream.Write(bytes, 0, bytes.Length);
                outstream.Close();
                response = webRequest.GetResponse();
                Stream readStream = response.GetResponseStream();
                byte[] buffer = new byte[1024];
                // Copies the response in 1024-byte chunks until Read returns 0 at the end of the
                // stream.
                while (true)
                {
                    int read = readStream.Read(buffer, 0, buffer.Length);
                    if (read <= 0)
                    {
                        break;
                    }
                    bw.Write(buffer, 0, read);
                }
                bw.Flush();
            }
            finally
            {
                // Closing the BinaryWriter also closes the FileStream under it, on success and on
                // failure alike. The response and the request are released after it.
                bw.Close();
                if (response != null)
                {
                    response.Close();
                }
                if (webRequest != null)
                {
                    webRequest.Abort();
                }
            }
            // This line is reached only when no exception escaped, so the path names a file whose
            // copy loop finished and was flushed.
            return savePath;
        }

        public ClientReportView openQuery(string resId)
        {
            // ReportView is stored first. Its parameterPanelId then goes to the parameter panel
            // service, and its clientId becomes the key that the later calls send.
            ReportView = InvokeMethod<ClientReportView>("openQuery", new object[] { resId });
            this.ParameterPanelService.ParameterPanelId = ReportView.parameterPanelId;
            this.ResId = resId;
            ClientId = ReportView.clientId;
            return ReportView;
        }

        /// <summary>
        /// Null until openQuery or the two-argument constructor sets it. Every call below except
        /// getBusinessViewParams passes it as the first argument.
        /// </summary>
        public string ClientId { get; protected set; }

        public void closeQuery()
        {
            // Closes by ClientId only; ClientId and ReportView keep their values afterward.
            InvokeMethod("closeQuery", new object[] { ClientId });
        }

        public CellData[][] getRawReportData(int pageNum)
        {
            // pageNum is passed as it is; no range check happens here.
            return InvokeMethod<CellData[][]>("getRawReportData", new object[] { ClientId, pageNum });
        }

        public bool setRowsPerPage(int rowsPerPage)
        {
            return InvokeMethod<bool>("setRowsPerPage", new object[] { ClientId, rowsPerPage });
        }

        public int getTotalRows()
        {
            return InvokeMethod<int>("getTotalRows", new object[] { ClientId });
        }

        public override void OpenSession(string resId)
        {
            openQuery(resId);
        }

        public override void CloseSession()
        {
            closeQuery();
        }

        public List<Parameter> getBusinessViewParams(string bizViewId)
        {
            // The one call in this class that sends no ClientId.
            return InvokeMethod<List<Parameter>>("getBusinessViewParams", new object[] { bizViewId });
        }
        public List<Object> getReportDataWithFuture(int pageNum)
        {
            return InvokeMethod<List<Object>>("getReportDataWithFuture", new object[] { ClientId, pageNum });
        }


        public IChartBO[] getCharts()
        {
            return InvokeMethod<IChartBO[]>("getCharts", new object[] { ClientId });
        }

        public string[] getChartOptions()
        {
            return InvokeMethod<string[]>("getChartOptions", new object[] { ClientId });
        }

        public string getSvg(string chartId, int chartIndex)
        {
            return InvokeMethod<string>("getSvg", new object[] { ClientId, chartId, chartIndex });
        }
    }
}
