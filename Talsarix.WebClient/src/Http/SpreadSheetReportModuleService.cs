/*
 * Client for the remote SpreadsheetReportModule, plus the data shapes it exchanges. The report and
 * template methods serialize a SpreadSheetReport or SpreadSheetTemplate with JObject.FromObject
 * and pass it to InvokeMethod. openQuery opens a report once and caches its ReportContext, whose
 * clientId and parameterPanelClientId feed ClientId and the parameter panel; CloseSession closes
 * that cache and clears it. The export methods need the open context and ResId. They post a form
 * to the ssreport servlet, follow one redirect themselves, report page totals through ref
 * arguments and stream the body into a temp file whose path they return.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.Web;

using Newtonsoft.Json.Linq;

namespace Talsarix.WebClient.Http
{
    /// <summary>
    /// JObject.FromObject serializes these fields under their own names, so renaming one changes
    /// the JSON the server receives.
    /// </summary>
    public class SpreadSheetReport
    {
        public string id;
        public string name;
        public string alias;
        public string desc;
        public string template;
        public string define;
        public string ECharts;
    }
    /// <summary>
    /// Sent whole through createSpreadSheetTemplate and updateSpreadSheetTemplate. thumb and html
    /// can also be updated on their own through the thumb and html methods.
    /// </summary>
    public class SpreadSheetTemplate
    {
        public string id;
        public string type;
        public string template;
        public string thumb;
        public string html;
    }
    /// <summary>
    /// Returned by openQuery in this service and in FingertipDataReportService. clientId keys the
    /// later calls and closeQuery, and parameterPanelClientId is handed to the parameter panel
    /// service.
    /// </summary>
    public class ReportContext
    {
        public string id;
        public string name;
        public string alias;
        public string clientId;
        public string parameterPanelClientId;
        public Object settings;
        public Object outputParameters;
        public bool autoRefresh;
        public Object htmls;
        public int activeSheetIndex;
        public string paramsInfo;
    }
    /// <summary>
    /// V6自适应报表服务模块 
    /// </summary>
    public class SpreadSheetReportModuleService : SessionService
    {
        public static readonly string SERVICE_NAME = "SpreadsheetReportModule";

        public static readonly string METHOD_CREATESPREADSHEETREPORT = "createSpreadsheetReport";
        public static readonly string METHOD_SAVEASSPREADSHEETREPORT = "saveAsSpreadsheetReport";
        public static readonly string METHOD_CREATESPREADSHEETTEMPLATE = "createSpreadsheetTemplate";
        public static readonly string METHOD_UPDATESPREADSHEETREPORT = "updateSpreadsheetReport";
        public static readonly string METHOD_SAVETEMPSPREADSHEETREPORT = "saveTempSpreadsheetReport";
        public static readonly string METHOD_UPDATESPREADSHEETTEMPLATE = "updateSpreadsheetTemplate";
        public static readonly string METHOD_UPDATESPREADSHEETTEMPLATETHUMB = "updateSpreadsheetTemplateThumb";
        public static readonly string METHOD_UPDATESPREADSHEETTEMPLATEHTML = "updateSpreadsheetTemplateHtml";
        public static readonly string METHOD_GETSPREADSHEETREPORT = "getSpreadsheetReport";
        public static readonly string METHOD_GETSPREADSHEETTEMPLATE = "getSpreadsheetTemplate";
        public static readonly string METHOD_GETCELLMACROGUIDES = "getCellMacroGuides";
        public static readonly string METHOD_GETSHAPEMACROGUIDES = "getShapeMacroGuides";
        public static readonly string METHOD_GETECHARTSMACROGUIDES = "getEChartsMacroGuides";
        public static readonly string METHOD_GETECHARTSIDS = "getEChartsIds";
        public static readonly string METHOD_CHECKSUBRESOURCEUSEPARENT = "checkSubResourceUseParent";
        public static readonly string METHOD_ISSUPPORTWRITEBACK = "isSupportWriteBack";
        public static readonly string METHOD_OVERWRITESPREADSHEETREPORT = "overwriteSpreadsheetReport";
        public static readonly string METHOD_FILEUPLOADCONFIG = "getWriteBackFileOptions";

        /// <summary>
        /// Null until openQuery succeeds, and null again after CloseSession. ClientId and the
        /// export methods read it.
        /// </summary>
        private ReportContext reportContext;

        public override String ServiceName
        {
            get { return SERVICE_NAME; }
        }

        public SpreadSheetReportModuleService(WebConnect webConnect)
            : base(webConnect)
        {
            // -1 keeps the page options out of export requests; any value of 0 or above adds op
            // and pageId to the body.
            PageId = -1;
        }

        /// <summary>
        /// 指定生成SSReport页索引
        /// </summary>
        public int PageId { get; set; }

        /// <summary>
        /// 创建V6报表
        /// </summary>
        /// <param name="parentId">父资源ID</param>
        /// <param name="report">V6报表</param>
        /// <returns>V6报表ID</returns>
        public String createSpreadsheetReport(String parentId, SpreadSheetReport report)
        {
            // The arguments reach InvokeMethod in this order: parentId, then the report as a JSON
            // object.
            return InvokeMethod<String>(METHOD_CREATESPREADSHEETREPORT, parentId, JObject.FromObject(report)); 
        }

        /// <summary>
        /// 报表另存
        /// </summary>
        /// <param name="parentId">父资源目录ID</param>
        /// <param name="report">新的报表参数</param>
        /// <returns>新的报表ID</returns>
        public String saveAsSpreadsheetReport(String parentId, SpreadSheetReport report)
        {
            return InvokeMethod<String>(METHOD_SAVEASSPREADSHEETREPORT, parentId, JObject.FromObject(report)); 
        }

        /// <summary>
        /// 报表覆盖
        /// </summary>
        /// <param name="parentId">父资源目录ID</param>
        /// <param name="srcReportId">原报表ID</param>
        /// <param name="report">新的报表参数</param>
        public bool overwriteSpreadsheetReport(String parentId, String srcReportId, SpreadSheetReport report)
        {
            // Sends the parent id, the source report id and the new content, in that order. The
            // bool result comes straight from the server.
            return InvokeMethod<bool>(METHOD_OVERWRITESPREADSHEETREPORT, parentId, srcReportId, JObject.FromObject(report));
        }

        /// <summary>
        /// 创建V6报表模板
        /// </summary>
        /// <param name="parentId">父资源ID</param>
        /// <param name="template">V6模板</param>
        /// <returns>V6报表模板ID</returns>
        public String createSpreadSheetTemplate(String parentId, SpreadSheetTemplate template)
        {
            return InvokeMethod<String>(METHOD_CREATESPREADSHEETTEMPLATE, parentId, JObject.FromObject(template));
        }

        /// <summary>
        /// 更新V6报表
        /// </summary>
        /// <param name="report">V6报表</param>
        public bool updateSpreadSheetReport(SpreadSheetReport report)
        {
            return InvokeMethod<bool>(METHOD_UPDATESPREADSHEETREPORT, JObject.FromObject(report));
        }

        public String saveTempSpreadSheetReport(SpreadSheetReport report)
        {
            // Uses the same JSON form as updateSpreadSheetReport, but the result is a string
            // instead of a bool.
            return InvokeMethod<String>(METHOD_SAVETEMPSPREADSHEETREPORT, JObject.FromObject(report));
        }

        /// <summary>
        /// 更新V6报表模板
        /// </summary>
        /// <param name="template">V6报表模板</param>
        public bool updateSpreadSheetTemplate(SpreadSheetTemplate template)
        {
            return InvokeMethod<bool>(METHOD_UPDATESPREADSHEETTEMPLATE, JObject.FromObject(template));
        }

        /// <summary>
        /// 更新V6报表模板封面图
        /// </summary>
        /// <param name="templateId">V6报表模板ID</param>
        /// <param name="thumb">封面图base64字符串</param>
        public bool updateSpreadSheetTemplateThumb(String templateId, String thumb)
        {
            // The thumb string is sent as it is; no encoding or size check happens here.
            return InvokeMethod<Boolean>(METHOD_UPDATESPREADSHEETTEMPLATETHUMB, templateId, thumb);
        }

        /// <summary>
        /// 更新V6报表模板快照
        /// </summary>
        /// <param name="templateId">V6报表模板ID</param>
        /// <param name="html">快照base64字符串</param>
        public bool updateSpreadSheetTemplateHtml(String templateId, String html)
        {
            return InvokeMethod<Boolean>(METHOD_UPDATESPREADSHEETTEMPLATEHTML, templateId, html);
        }

        /// <summary>
        /// Returns the nested dictionary exactly as InvokeMethod deserializes it; no keys are
        /// checked here.
        /// </summary>
        public Dictionary<int, Dictionary<int, String>> getEChartsIds(String id)
        {
            return InvokeMethod<Dictionary<int, Dictionary<int, String>>>(METHOD_GETECHARTSIDS, id);
        }

        /// <summary>
        /// 获取V6报表
        /// </summary>
        /// <param name="id">V6报表ID</param>
        public SpreadSheetReport getSpreadSheetReport(String id)
        {
            return InvokeMethod<SpreadSheetReport>(METHOD_GETSPREADSHEETREPORT, id);
        }

        /// <summary>
        /// 获取V6报表模板
        /// </summary>
        /// <param name="id">V6报表模板ID</param>
        public SpreadSheetTemplate getSpreadSheetTemplate(String id)
        {
            return InvokeMethod<SpreadSheetTemplate>(METHOD_GETSPREADSHEETTEMPLATE, id);
        }

        /// <summary>
        /// 权限检查，获取关联父资源
        /// </summary>
        /// <param name="id">V6报表或V6报表模板ID</param>
        /// <param name="subId">子资源ID</param>
        /// <returns> ICatalogElement 父资源</returns>
        public ICatalogElement checkSubResourceUseParent(String id, String subId)
        {
            return InvokeMethod<ICatalogElement>(METHOD_CHECKSUBRESOURCEUSEPARENT, id, subId);
        }

        /// <summary>
        /// 关联查询资源是否支持写回
        /// </summary>
        /// <param name="resid">查询资源ID</param>
        public bool isSupportWriteBack(String resid)
        {
            return InvokeMethod<bool>(METHOD_ISSUPPORTWRITEBACK, resid);
        }

        public ReportContext openQuery(String id) 
        {
            // A cached context wins over the id argument. A second openQuery for another report
            // returns the first context until CloseSession runs.
            if (this.reportContext != null)
            {
                return this.reportContext;
            }
            // If this call throws, nothing below runs and the cache stays empty, so a later
            // openQuery retries.
            ReportContext returnValue = InvokeMethod<ReportContext>("openQuery", id);

            this.ParameterPanelService.ParameterPanelId = returnValue.parameterPanelClientId;
            ResId = id;
            // The context is cached only after the parameter panel id and ResId are in place; the
            // export body later sends ResId as resid.
            reportContext = returnValue;
            return returnValue;
        }

        public void closeQuery(String clientId) 
        {
            // Does not clear reportContext; only CloseSession does both.
            InvokeMethod("closeQuery", clientId);
        }

        public override void OpenSession(string resId)
        {
            openQuery(resId);
        }

        public override void CloseSession()
        {
            // Guards against closing twice: with no open context, nothing is sent.
            if (this.reportContext != null)
            {
                closeQuery(reportContext.clientId);
                this.reportContext = null;
            }
        }

        public String ClientId
        {
            // Throws NullReferenceException when no query is open. That also stops exportToType
            // before any request is made.
            get { return reportContext.clientId; }
        }

        /// <summary>
        /// 导出Word当前sheet
        /// </summary>
        /// <param name="queryParams"></param>
        public string exportToWordActiveSheet(Dictionary<string, string[]> queryParams, string sheetIndex = null)
        {
            // A null or empty sheetIndex leaves the sheetIndex field out of the request.
            return exportToType(queryParams, "WORD_ACTIVESHEET", sheetIndex);
        }

        /// <summary>
        /// 导出Excel2003
        /// </summary>
        /// <param name="queryParams"></param>
        public string exportToExcel2003(Dictionary<string, string[]> queryParams)
        {
            // The Excel exports always send no sheetIndex; the Word and image wrappers pass one
            // through.
            return exportToType(queryParams, "EXCEL", null);
        }

        /// <summary>
        /// 导出Excel2007
        /// </summary>
        /// <param name="queryParams"></param>
        public string exportToExcel(Dictionary<string, string[]> queryParams)
        {
            return exportToType(queryParams, "EXCEL2007", null);
        }

        /// <summary>
        /// 导出图片格式png
        /// </summary>
        /// <param name="queryParams"></param>
        /// <param name="sheetIndex">sheet的下标</param>
        public string exportToImage(Dictionary<string, string[]> queryParams, string sheetIndex = null)
        {
            return exportToType(queryParams, "PNG", sheetIndex);
        }

        /// <summary>
        /// 导出类型
        /// </summary>
        /// <param name="type">EXCEL 2003,EXCEL2007,PNG,WORD_ACTIVESHEET,HTML</param>     
        /// <param name="queryParams">查询参数</param>
        public string exportToType(Dictionary<string, string[]> queryParams, string type, string sheetIndex = null)
        {
            // totalPage -1 keeps getTotalPages out of the request, and both page values are
            // discarded after the call.
            int totalPage = -1;
            bool endPage = false;
            return exportToType(queryParams, type, ref totalPage, ref endPage, sheetIndex);
        }

        /// <summary>
        /// 导出类型
        /// </summary>
        /// <param name="type">EXCEL 2003,EXCEL2007,PNG,WORD_ACTIVESHEET,HTML</param>     
        /// <param name="queryParams">查询参数</param>
        public string exportToType(Dictionary<string, string[]> queryParams, string type, ref int totalPage, ref bool endPage, string sheetIndex = null)
        {
            // The temp file is returned when the export worked, and the caller owns it and must
            // delete it. Any failure reaches the caller.
            String tempFile = Path.GetTempFileName();
            // GetTempFileName has already created an empty file, so OpenOrCreate opens it and the
            // bytes are written from its start.
            FileStream tempStream = new FileStream(tempFile, FileMode.OpenOrCreate);
            BinaryWriter writer = new BinaryWriter(tempStream);
            HttpWebResponse response = null;
            HttpWebRequest request = null;
            try
            {
                string url = WebConnect.getServerInfo().serverURL + "/vision/ssreportServlet";
                JArray paramsList = new JArray();
                // Each entry needs at least two strings, the value and then the display value, or
                // the indexing throws IndexOutOfRangeException; a null dictionary throws
                // NullReferenceException. For example {"region": ["N", "North"]} becomes
                // [{"id":"region","value":"N","displayValue":"North"}], and an empty dictionary
                // gives [].
                foreach (var queryParam in queryParams)
                {
                    JObject param = new JObject();
                    param.Add("id", queryParam.Key);
                    param.Add("value", queryParam.Value[0]);
                    param.Add("displayValue", queryParam.Value[1]);
                    paramsList.Add(param);
                }

                // paramsInfo is URL-encoded because its JSON holds characters that are reserved in
                // form bodies. ResId and ClientId come from the context that openQuery set.
                string body = "callByExcel=true" + "&resid=" + ResId + "&clientId=" + ClientId + "&refreshType=" + type + "&paramsInfo=" + HttpUtility.UrlEncode(paramsList.ToString());
                if (!string.IsNullOrEmpty(sheetIndex))
                {
                    body += "&sheetIndex=" + sheetIndex;
                }

                // Worked example: PageId 2 with totalPage int.MaxValue gives op
                // {"sheetListPages":[2],"getTotalPages":true} plus &pageId=2. Any other totalPage
                // leaves getTotalPages out.
                if (PageId >= 0)
                {
                    JObject op = new JObject();
                    JArray sheetListPages = new JArray();
                    sheetListPages.Add(PageId);
                    op["sheetListPages"] = sheetListPages;
                    if (totalPage == int.MaxValue)
                    {
                        op["getTotalPages"] = true;
                    }
                    body += "&op=" + HttpUtility.UrlEncode(op.ToString()) + "&pageId=" + PageId;
                }

                byte[] requestBytes = System.Text.Encoding.UTF8.GetBytes(body);
                request = HttpWebRequestUtil.CreateWebRequest(WebConnect, url);
                // Redirects are turned off so that a 302 reaches the code below, which rewrites
                // relative ssreport locations before following them.
                request.AllowAutoRedirect = false;
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = requestBytes.Length;
                // The request Timeout is given in seconds and converted to milliseconds, so
                // TimeOut 30 gives 30000. It is set only for bodies under 1024 bytes; larger
                // bodies keep whatever timeout the request already has.
                if (RemoteInvoker.TimeOut > 0 && requestBytes.Length < 1024)
                {
                    request.Timeout = RemoteInvoker.TimeOut * 1000;
                }
                // ReadWriteTimeout is also converted from seconds, and it is set whatever the body
                // size.
                if (RemoteInvoker.ReadWriteTimeout > 0)
                {
                    request.ReadWriteTimeout = RemoteInvoker.ReadWriteTimeout * 1000;
                }
                Stream requestStream = request.GetRequestStream();
                requestStream.Write(requestBytes, 0, requestBytes.Length);
                requestStream.Close();

                // GetResponse throws WebException on error statuses, so only success and redirect
                // responses reach the header and body handling.
                response = request.GetResponse() as HttpWebResponse;
                // The page headers are read from this first response, so after a redirect they
                // still come from the servlet's answer. A missing header leaves the caller's value
                // unchanged.
                var totalPageStr = response.Headers["SSReport_TotalPage"];
                if (!string.IsNullOrEmpty(totalPageStr))
                {
                    // int.Parse throws on text that is not a number, and that ends the export.
                    totalPage = int.Parse(totalPageStr);
                }
                var endPageStr = response.Headers["SSReport_EndPage"];
                if (!string.IsNullOrEmpty(endPageStr))
                {
                    // Only the exact text "true" sets endPage; any other non-empty value, such as
                    // "TRUE", sets it false.
                    endPage = endPageStr == "true";
                }

                // Only 302 Found is followed here, once, with a fresh request built by
                // HttpWebRequestUtil.
                if (response.StatusCode == HttpStatusCode.Found)
                {
                    string redirectUrl = response.Headers["Location"];
                    //ssreport目录下的资源一律使用重定向到vision目录
                    if (redirectUrl.StartsWith("ssreport/htmls/")) 
                    {
                        // For example, Location ssreport/htmls/a.html becomes
                        // serverURL/vision/ssreport/htmls/a.html. Other locations are requested
                        // unchanged.
                        redirectUrl = WebConnect.getServerInfo().serverURL + "/vision/" + redirectUrl;
                    }
                    // The first response and request are released before the variables are
                    // replaced, since the finally block only sees the last pair.
                    response.Close();
                    request.Abort();
                    request = HttpWebRequestUtil.CreateWebRequest(WebConnect, redirectUrl);
                    response = request.GetResponse() as HttpWebResponse;
                }
                Stream responseStream = response.GetResponseStream();
                Byte[] tempBuffer = new Byte[1024];
                int byteRead = 0;
                // Copies the body in 1024-byte chunks until Read returns 0.
                while ((byteRead = responseStream.Read(tempBuffer, 0, tempBuffer.Length)) > 0)
                {
                    writer.Write(tempBuffer, 0, byteRead);
                }
            }
            finally
            {
                // Closing the writer also closes the temp file stream. The response and the
                // request are released after it on every path.
                writer.Close();

                if (response != null)
                {
                    response.Close();
                }
                if (request != null)
                {
                    request.Abort();
                }
            }
            return tempFile;
        }

        /// <summary>
        /// 通过单元格名称获取单元格里用户录入的宏引导语
        /// </summary>
        /// <param name="reportId">报表id</param>
        /// <param name="name">单元格名称，例如B2</param>
        public string[] getCellMacroGuides(String reportId, String name)
        {
            return InvokeMethod<string[]>(METHOD_GETCELLMACROGUIDES, reportId, name);
        }

        /// <summary>
        /// 通过shape名称获取shape里用户录入的宏引导语
        /// </summary>
        /// <param name="reportId">报表id</param>
        /// <param name="sheetName">sheet名称</param>
        /// <param name="shapeName">shape名称</param>
        public string[] getShapeMacroGuides(String reportId, String sheetName, String shapeName)
        {
            return InvokeMethod<string[]>(METHOD_GETSHAPEMACROGUIDES, reportId, sheetName, shapeName);
        }

        /// <summary>
        /// 获取图表里用宏配置的宏引导语
        /// </summary>
        /// <param name="reportId">报表id</param>
        /// <param name="sheetName">sheet名称</param>
        /// <param name="shapeName">图表名称</param>
        public string[] getEChartsMacroGuides(String reportId, String sheetName, String shapeName)
        {
            return InvokeMethod<string[]>(METHOD_GETECHARTSMACROGUIDES, reportId, sheetName, shapeName);
        }

        /// <summary>
        /// Returns the server's string as it is; nothing here parses it.
        /// </summary>
        public string GetFileUploadConfigs()
        {
            return InvokeMethod<string>(METHOD_FILEUPLOADCONFIG);
        }
    }
}
