/*
 * Opens a dashboard on the server, keeps its definition and client id, and reads the chart size,
 * the chart data and a rendered PNG of the chart. openQuery must run first, because it stores the
 * dashboard JSON that ChartSize reads and the ClientId that getChartData, getImage and closeQuery
 * send. getChartData asks for the chart options, fetches the raw data through a separate chart
 * service, and reorders columns to follow the options' field list. Images are streamed into new
 * files in the temp directory, and their paths are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talsarix.WebClient.Util;
using System.Drawing;

namespace Talsarix.WebClient.Http
{
    public class ChartDataField
    {
        public String alias;
        public DataFormat dataFormat;
        public String id;
    }

    public class ChartCellData
    {
        public Object value;
        public String displayValue;
    }

    public class KeyValuePair
    {
        public String key;
        public String value;
    }

    /// <summary>
    /// Raw chart data as deserialized: data holds one list per row, and each row is indexed in the
    /// same order as fields.
    /// </summary>
    public class BaseChartData
    {
        public List<ChartDataField> fields;
        public List<List<ChartCellData>> data;
        public List<KeyValuePair> paramsData;
    }

    /// <summary>
    /// Flattened result of getChartData: data is row-major with colCount cells per row, so cell (r,
    /// c) sits at data[r * colCount + c].
    /// </summary>
    public class DashboardCharData
    {
        public ChartDataField[] fields { get; set; }
        public ChartCellData[] data { get; set; }
        public KeyValuePair[] paramsData { get; set; }
        public int colCount { get; set; }
        public int rowCount { get; set; }
    }

    /// <summary>
    /// 仪表板.
    /// </summary>
    public class DashboardService : SessionService
    {

        public static readonly String SERVICE_NAME = "DashboardService";

        public override String ServiceName
        {
            get { return SERVICE_NAME; }
        }

        private JObject _dashboard = null;

        public DashboardService(WebConnect webConnect)
            : base(webConnect)
        {
        }

        /// <summary>
        /// 获取随机路径.
        /// </summary>
        /// <returns></returns>
        public static String getRandomPath()
        {
            Guid guid = Guid.NewGuid();
            // A GUID without dashes gives a 32-character name, so paths do not repeat between
            // calls; getImage depends on this because it opens the file with FileMode.CreateNew,
            // which fails if the file already exists.
            return Path.Combine(Path.GetTempPath(), guid.ToString().Replace("-", String.Empty) + ".jpg");
        }

        public ClientReportView openQuery(String resId)
        {
            ClientReportView view = new ClientReportView();
            _dashboard = InvokeMethod<JObject>("getDashboard", resId);
            ClientId = _dashboard.Value<String>("clientId");
            view.clientId = this.ClientId;

            view.reportBean = new ClientReportBean();
            view.reportBean.id = resId;

            this.ParameterPanelService.ParameterPanelId = _dashboard.Value<String>("paramPanelId");
            ResId = resId;
            return view;
        }

        /// <summary>
        /// 获取仪表板里图形的尺寸.
        /// </summary>
        public Size ChartSize
        {
            get
            {
                // Both values come from the dashboard JSON stored by openQuery and are parsed as
                // integers, so this property is only usable after openQuery.
                String width = JsonUtil.GetJVal(_dashboard, "chartDefine.chartDefine.chart.width").ToString();
                String height = JsonUtil.GetJVal(_dashboard, "chartDefine.chartDefine.chart.height").ToString();
                return new Size(Convert.ToInt32(width), Convert.ToInt32(height));
            }
        }

        public void closeQuery()
        {
            InvokeMethod("removeFromSession", this.ClientId);
        }

        public String ClientId { get; protected set; }

        public DashboardCharData getChartData()
        {
            JObject chartOptions = null;
            try
            {
                // Any failure to fetch or parse the options yields an empty result with zero rows
                // and columns and paramsData left null, instead of an exception.
                chartOptions = JObject.Parse(InvokeMethod<String>("getChartOptions", this.ClientId));
            }
            catch
            {
                return new DashboardCharData()
                {
                    fields = new ChartDataField[0]
                    ,
                    data = new ChartCellData[0]
                    ,
                    colCount = 0
                    ,
                    rowCount = 0
                };
            }

            // 根据字段的顺序，把数据取出来
            List<Int32> idx = new List<Int32>();
            // The raw data comes from ChartService using the client id found inside the chart
            // options, not this dashboard's ClientId.
            BaseChartData chartData = RemoteInvoker.InvokeMethod<BaseChartData>(WebConnect, "ChartService", "getChartData", chartOptions.Value<String>("clientId"));
            List<ChartDataField> fileds = new List<ChartDataField>();
            // Each field-list entry is matched to the first raw field with the same id, and ids
            // with no match are skipped. Example: raw fields [a, b, c] and field list [c, a] give
            // idx [2, 0] and colCount 2.
            foreach (JsonPath.JsonPathNode item in JsonUtil.SelectNodes(chartOptions, "$..fieldList.*"))
            {
                String id = JsonUtil.GetJVal(item.Value, "id").ToString();
                for (int i = 0; i < chartData.fields.Count; i++)
                {
                    if (chartData.fields[i].id == id)
                    {
                        idx.Add(i);
                        fileds.Add(chartData.fields[i]);
                        break;
                    }
                }
            }

            List<ChartCellData> data = new List<ChartCellData>();

            // Each row emits its cells in idx order; with idx [2, 0], row [x, y, z] contributes z,
            // then x.
            for (int i = 0; i < chartData.data.Count; i++)
            {
                foreach (int t in idx)
                {
                    data.Add(chartData.data[i][t]);
                }
            }
            return new DashboardCharData() { fields = fileds.ToArray(), data = data.ToArray(), colCount = idx.Count, rowCount = chartData.data.Count };
        }

        public String getImage(int width, int height)
        {
            String path = getRandomPath();
            FileStream fs = new FileStream(path, FileMode.CreateNew);
            BinaryWriter w = new BinaryWriter(fs);

            WebResponse resp = null;
            HttpWebRequest webReq = null;

            try
            {
                String charset = "UTF-8";
                // Posts form fields to the export servlet over plain HTTP rather than through a
                // remote method call; the request carries WebConnect's cookie container.
                String url = WebConnect.getServerInfo().serverURL + "/vision/DpExportServlet";

                String postString = "clientId=" + this.ClientId + "&type=" + "PNG" + "&width=" + width + "&height=" + height + "&flashBasePath=" + "&hideCataName=true";
                byte[] postData = Encoding.GetEncoding(charset).GetBytes(postString);

                webReq = HttpWebRequestUtil.CreateWebRequest(WebConnect, url);
                webReq.Method = "POST";
                webReq.ContentType = "application/x-www-form-urlencoded";
                webReq.ContentLength = postData.Length;

                // 突破读取/回写的限流

                if (RemoteInvoker.TimeOut > 0)
                {
                    // Timeouts are configured in seconds and converted to milliseconds, so 30
                    // becomes 30000; values of zero or less leave the request defaults.
                    webReq.Timeout = RemoteInvoker.TimeOut * 1000;
                }
                if (RemoteInvoker.ReadWriteTimeout > 0)
                {
                    webReq.ReadWriteTimeout = RemoteInvoker.ReadWriteTimeout * 1000;
                }

                Stream reqStream = webReq.GetRequestStream();
                reqStream.Write(postData, 0, postData.Length);
                reqStream.Close();

                resp = webReq.GetResponse();
                Stream receStream = resp.GetResponseStream();
                byte[] buffer = new byte[1024];
                while (true)
                {
                    // Read returns 0 at the end of the stream, which ends the copy; each chunk is
                    // at most 1024 bytes.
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
                // Closing the writer also closes the file. This runs even when the request fails,
                // in which case the exception reaches the caller and no path is returned.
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

        public static String getBlankImage(int width, int height)
        {
            String path = getRandomPath();
            // Builds an image of the requested size without contacting the server, through
            // Watermark with a fixed text, and writes it to a fresh temp path.
            Watermark wm = new Watermark();
            wm.Height = height;
            wm.Width = width;
            wm.Text = "Talsarix";
            wm.ResultImage = path;
            wm.Create();

            return path;
        }

        public override void OpenSession(string resId)
        {
            openQuery(resId);
        }

        public override void CloseSession()
        {
            closeQuery();
        }
    }
}
