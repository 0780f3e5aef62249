namespace Talsarix.WebClient
{
    /// <summary>
    /// The report behind a ClientReportView: its resource id and its output fields in column order.
    /// </summary>
    public class ClientReportBean
    {
        public string id;

        public ReportField[] fields;

        public ClientReportBean()
        {
        }
    }
}
