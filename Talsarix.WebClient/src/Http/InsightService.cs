/*
 * Drives an insight query on the server. openQuery stores the returned InsightBO, whose clientId
 * every later call sends, and points the parameter panel at its paramPanelId. After opening,
 * callers can page data, read cell grids and headers, switch paging and download a chart image
 * over HTTP; closeQuery ends the server session. Every call other than openQuery dereferences
 * InsightBO, so openQuery must run first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Talsarix.WebClient.Util;
using Talsarix.WebClient.Http;

namespace Talsarix.WebClient.Http
{
    /// <summary>
    /// Field description as deserialized from openQuery's reply; every value except positionNum
    /// arrives as a string.
    /// </summary>
    public class InsightFieldBO
    {
        public String id;
        public String name;
        public String alias;
        public String dataType;
        public String sqlPart;
        public String fieldType;
        public String position;
        public String paramId;
        public String paramAlias;
        public String aggregate;
        public Int32 positionNum;
        public String dataFormat;
        public String hasSubTotal;
        public String showFunc;
        public String transformRule;
    }

    /// <summary>
    /// One grid cell from getCellData; the span defaults of 1 and the positions of -1 stay in place
    /// when the reply omits those fields.
    /// </summary>
    public class CellWrapper
    {
        public Int32 rowSpan = 1;
        public Int32 colSpan = 1;

        public Int32 rowNum = -1;
        public Int32 colNum = -1;

        public bool show = true;
        public Int32 styleNo;

        // 表头背景颜色
        public String headerBackColor;
        // 告警文字颜色
        public String warningFontColor;
        // 告警背景颜色
        public String warningBackColor;
        // 告警文字样式
        public String warningFontStyle;
        // 告警文字大小
        public String warningFontSize;
        // 告警文字字体
        public String warningFontFamily;
        // 是否代表网格的行表头行
        public bool isGridRowHeader;

        public CellData cellData;

    }

    /// <summary>
    /// Server state for an open insight query: clientId is sent with every later call, and
    /// paramPanelId becomes the parameter panel id.
    /// </summary>
    public class InsightBO
    {
        public String clientId;
        public InsightFieldBO[] fieldList;
        public String originalBusinessViewId;
        public String clientConfig;
        public String paramPanelId;

        public IChartBO[] charts;

        public Parameter[] outputParameters;

        public Dictionary<String, Parameter[]> conditionInitModifiedParams;
        public Dictionary<String, Parameter[]> conditionInitParams;
    }

    public class InsightService : SessionService
    {

        public static readonly String SERVICE_NAME = "InsightService";

        public InsightBO InsightBO { get; protected set; }

        public InsightService(WebConnect webConnect) : base(webConnect) { }

        public override String ServiceName
        {
            get { return SERVICE_NAME; }
        }

        public InsightBO openQuery(String queryId, String pageId)
        {
            // Order matters: InsightBO must be assigned before ClientId or the panel id is read,
            // since both come from it.
            InsightBO = InvokeMethod<InsightBO>("openQuery", queryId, pageId);
            this.ParameterPanelService.ParameterPanelId = InsightBO.paramPanelId;
            return InsightBO;
        }

        public void closeQuery()
        {
            InvokeMethod("closeQuery", this.ClientId);
        }

        /// <summary>
        /// pageNum is passed to the server unchanged, and the reply is returned as an array of
        /// strings.
        /// </summary>
        public String[] refreshData(Int32 pageNum)
        {
            return InvokeMethod<String[]>("refreshData", this.ClientId, pageNum);
        }

        public int getTotalRows()
        {
            return InvokeMethod<int>("getTotalRows", this.ClientId);
        }

        public void setPaging(bool isPaging, int pagingRow)
        {
            // The flag is sent as text, "True" or "False", from bool.ToString, while pagingRow
            // stays a number.
            InvokeMethod("setPaging", this.ClientId, isPaging.ToString(), pagingRow);
        }

        public CellWrapper[][] getCellData(Int32 pageNum)
        {
            return InvokeMethod<CellWrapper[][]>("getCellData", this.ClientId, pageNum);
        }

        public Object getMultiHeader()
        {
            return InvokeMethod<Object>("getMultiHeader", this.ClientId);
        }

        /// <summary>
        /// Reads through InsightBO on every access, so it throws NullReferenceException before
        /// openQuery and follows any InsightBO set by a later openQuery.
        /// </summary>
        public String ClientId
        {
            get { return this.InsightBO.clientId; }
        }

        public override void OpenSession(string resId)
        {
            // The session interface carries only a resource id, so the page id is sent as an empty
            // string.
            openQuery(resId, String.Empty);
        }

        public override void CloseSession()
        {
            closeQuery();
        }

        /// <summary>
        /// Downloads a chart as PNG into a new temp file and returns its path. A failed request or
        /// read reaches the caller; a width or height of -1 is sent as is.
        /// </summary>
        public String getImage(String chartId, int index, int width = -1, int height = -1)
        {
            // The random temp path is opened with CreateNew, which fails rather than overwrite an
            // existing file.
            String path = DashboardService.getRandomPath();
           
            FileStream fs = new FileStream(path, FileMode.CreateNew);
            BinaryWriter w = new BinaryWriter(fs);

            WebResponse resp = null;
            HttpWebRequest webReq = null;
            try
            {
                String charset = "UTF-8";
                String url = WebConnect.getServerInfo().serverURL + "/vision/InsightExportServlet";

                // Example: chartId "c1", index 2 and the default sizes give
                // clientId=<id>&type=PNG&width=-1&height=-1&chartClientId=c1&chartIndex=2.
                String postString = "clientId=" + this.ClientId + "&type=PNG&width=" + width + "&height=" + height + "&chartClientId=" + chartId + "&chartIndex=" + index;
                byte[] postData = Encoding.GetEncoding(charset).GetBytes(postString);

                webReq = HttpWebRequestUtil.CreateWebRequest(WebConnect, url);
                webReq.Method = "POST";
                webReq.ContentType = "application/x-www-form-urlencoded";
                webReq.ContentLength = postData.Length;
                Stream reqStream = webReq.GetRequestStream();
                reqStream.Write(postData, 0, postData.Length);
                reqStream.Close();

                resp = webReq.GetResponse();
                Stream receStream = resp.GetResponseStream();
                byte[] buffer = new byte[1024];
                while (true)
                {
                    // Copies the response in chunks of up to 1024 bytes until Read returns 0.
                    int len = receStream.Read(buffer, 0, buffer.Length);
                    if (len <= 0)
                    {
                        break;
                    }
                    w.Write(buffer, 0, len);
                }
                w.Flush();
            }
            finally
            {
                // Runs even on failure: it closes the writer and its file, the response and the
                // request before the exception continues.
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

            return path;
        }
    }
}
