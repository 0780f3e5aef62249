namespace Talsarix.WebClient
{
    /// <summary>
    /// An open simple report as the server returns it. multiHeaders is JSON text holding one array
    /// per column, from the top header level down to the leaf; it is empty when the report has a
    /// single header row.
    /// </summary>
    public class ClientReportView
    {
        public string clientId;

        public string parameterPanelId;

        public Http.IChartBO[] charts;

        public ClientReportBean reportBean;

        public string multiHeaders;

        public ClientReportView()
        {
        }
    }
}
