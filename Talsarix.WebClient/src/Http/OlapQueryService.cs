/*
 * Runs one OLAP report session on the server. openOlapReport stores the returned bean, whose
 * client id, cube id and parameter panel id the later calls reuse. ExecuteQuery turns the server's
 * cell grid and axes into an IResult and adds level metadata to it, and getImage streams a chart
 * rendered by the export servlet into a temp file. The I-prefixed classes are filled by
 * deserializing the server's JSON. Calls that read QueryBean need openOlapReport first, and
 * closeQuery ends the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Talsarix.WebClient.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System.Web;


namespace Talsarix.WebClient.Http
{

    /// <summary>
    /// One position on an axis; ExecuteQuery reads the members of the first row position to build
    /// one LevelInfo per member.
    /// </summary>
    public class IPosition
    {
        public IMember[] members;
    }
    
    /// <summary>
    /// One cell of the result grid; columnsPosition and rowsPosition tie it to a position on each
    /// of the two axes.
    /// </summary>
    public class ICell
    {
        public String text { get; set; }
        public String groupName { get; set; }
        public Object value { get; set; }
        public Object formattedValue { get; set; }
        /// <summary>
        /// The property names use @ so that they match the JSON keys "double" and "long", which are
        /// C# keywords.
        /// </summary>
        public Double @double { get; set; }
        public Int64 @long { get; set; }
        public String valueType { get; set; }
        public IPosition columnsPosition { get; set; }
        public IPosition rowsPosition { get; set; }
    }

    /// <summary>
    /// ExecuteQuery calls Count on positions for both axes it uses, so positions must be present in
    /// the server response for those axes.
    /// </summary>
    public class IAxis
    {
        public List<IPosition> positions {get; set;}
    } 

    /// <summary>
    /// result是一个result响应包
    /// </summary>
    public class IResult
    {
        public List<ICell> cells { get; set; }
        public IAxis[] axes { get; set; }
        public int rowSize { get; set; }
        public int columnSize { get; set; }
        public int rowCount { get; set; }
        /// <summary>
        /// A field rather than a property, filled on the client by ExecuteQuery with one entry per
        /// member of the first row position, in member order.
        /// </summary>
        public LevelInfo[] levelInfos;
    }

    /// <summary>
    /// Returned by openOlapReport: clientId addresses the server session, cubeId scopes member
    /// metadata lookups and parameterPanelId is passed on to the parameter panel.
    /// </summary>
    public class OlapQueryBean
    {
        public String clientId;
        public String cubeId;
        public String parameterPanelId;
    }

    public class LevelInfo
    {
        public String name;
        public String alias;
        public String desc;
    }

    /// <summary>
    /// <para>OLAP联机分析模块.</para>
    /// </summary>
    public class OlapQueryService : SessionService
    {

        public static readonly String SERVICE_NAME = "OlapQueryService";

        public override String ServiceName
        {
            get { return SERVICE_NAME; }
        }

        public OlapQueryService(WebConnect webConnect)
            : base(webConnect)
        {
        }

        /// <summary>
        /// Null until openOlapReport succeeds; getCharts, ExecuteQuery, executeQueryToTableBean and
        /// getLevelInfoListByMemberName read it and throw a null reference before then.
        /// </summary>
        public OlapQueryBean QueryBean;

        public OlapQueryBean openOlapReport(String resId)
        {
            // The open request is sent to OlapQueryClientService by name through RemoteInvoker.
            this.QueryBean = RemoteInvoker.InvokeMethod<OlapQueryBean>(WebConnect, "OlapQueryClientService", "openOlapReport", resId);
            ParameterPanelService.ParameterPanelId = this.QueryBean.parameterPanelId;
            ResId = resId;
            // getImage uses this copy, while the other calls use QueryBean.clientId; ClientId has
            // a public setter, so the two can differ if a caller sets it.
            ClientId = this.QueryBean.clientId;
            return this.QueryBean;
        }

        /// <summary>
        /// 获取内置图形.
        /// </summary>
        /// <returns></returns>
        public IChartBO[] getCharts()
        {
            return InvokeMethod<IChartBO[]>("getCharts", this.QueryBean.clientId);
        }

        /// <summary>
        /// Posts a form asking OlapExportServlet for a PNG of one chart and writes the response
        /// body to a new temp path, which it returns. The default width and height of -1 are sent
        /// as the text "-1"; for example, chart "c1" at index 0 gives
        /// "...&amp;width=-1&amp;height=-1&amp;chartClientId=c1&amp;chartIndex=0".
        /// </summary>
        public String getImage(String chartId, int index, int width = -1, int height = -1)
        {
            String path = DashboardService.getRandomPath();

            // The file is created before the try block, so a failure here makes no request; after
            // that, the finally block closes the writer and the file whether or not the download
            // succeeds.
            FileStream fs = new FileStream(path, FileMode.CreateNew);
            BinaryWriter w = new BinaryWriter(fs);

            WebResponse resp = null;
            HttpWebRequest webReq = null;
            try
            {
                String charset = "UTF-8";
                String url = WebConnect.getServerInfo().serverURL + "/vision/OlapExportServlet";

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
                    // Read returns 0 at the end of the body, which ends the copy loop; each pass
                    // writes only the len bytes that were actually read.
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
        
        public void closeQuery()
        {
            // Does nothing when no report was opened, so closing twice or before opening makes no
            // call.
            if (this.QueryBean != null)
            {
                InvokeMethod("closeQuery", this.QueryBean.clientId);
            }
        }

        public String ClientId { get; set; }

        /// <summary>
        /// <para>执行OLAP报表.</para>
        /// </summary>
        /// <returns></returns>
        public IResult ExecuteQuery()
        {
            // The server result must have at least two axes, or the index below throws.
            IResult result = InvokeMethod<IResult>("executeQuery", this.QueryBean.clientId);
            // Axis 0 holds the columns and axis 1 the rows. The sizes are recomputed from the
            // position counts, and the server's values are overwritten.
            result.columnSize = result.axes[0].positions.Count;
            result.rowCount = result.rowSize = result.axes[1].positions.Count;
            List<LevelInfo> infos = new List<LevelInfo>();
            // Level info is taken from the members of the first row position only; an empty row
            // axis throws here.
            foreach (IMember mem in result.axes[1].positions[0].members)
            {
                try
                {
                    // Each row member costs one remote metadata call, so a position with three
                    // members makes three calls.
                    infos.Add(getLevelInfoListByMemberName(mem.uniqueName));
                }
                catch (Exception)
                {
                    // When the metadata lookup fails, the member caption stands in for name and
                    // alias, so there is still one entry per row member.
                    infos.Add(new LevelInfo() { alias = mem.caption, desc = String.Empty, name = mem.caption });
                }
            }
            result.levelInfos = infos.ToArray();
            return result;
        }

        public JObject executeQueryToTableBean()
        {
            // Returns the server's JSON as is, without the size and level info processing that
            // ExecuteQuery adds.
            return InvokeMethod<JObject>("executeQueryToTableBean", this.QueryBean.clientId);
        }

        public LevelInfo getLevelInfoListByHierarchyIdAndMemberName(String hierId, String uniqueName)
        {
            // This lookup and the next one take their hierarchy or cube ids as arguments, so
            // neither needs an open report.
            return RemoteInvoker.InvokeMethod<LevelInfo>(WebConnect , "OlapMetadataService", "getLevelInfoListByHierarchyIdAndMemberName", hierId, uniqueName);
        }

        public JObject getHierarchyByCubeIdAndName(String cubeId, String hierName)
        {
            return RemoteInvoker.InvokeMethod<JObject>(WebConnect, "OlapMetadataService", "getHierarchyByCubeIdAndName", cubeId, hierName);
        }

        public LevelInfo getLevelInfoListByMemberName(String uniqueName)
        {
            // The lookup is scoped to the cube of the open report, so it needs openOlapReport to
            // run first.
            return RemoteInvoker.InvokeMethod<LevelInfo>(WebConnect, "OlapMetadataService", "getLevelInfoListByCubeAndMemberName", this.QueryBean.cubeId, uniqueName);
        }

        public override void OpenSession(string resId)
        {
            openOlapReport(resId);
        }

        public override void CloseSession()
        {
            closeQuery();
        }
    }
}
