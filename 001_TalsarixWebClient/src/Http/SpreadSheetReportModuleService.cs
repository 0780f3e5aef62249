using System;

namespace Talsarix.WebClient.Http
{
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
    public class SpreadSheetTemplate
    {
        public string id;
        public string type;
        public string template;
        public string thumb;
        public string html;
    }
    /// <summary>
    /// FingertipDataReportService caches one of these per open query and closes it by clientId, and
    /// parameterPanelClientId feeds its parameter panel service.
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
}
