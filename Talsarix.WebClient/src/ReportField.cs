namespace Talsarix.WebClient
{
    /// <summary>
    /// An output field of a report. alias is the column header; id is what the multi-header
    /// entries name as fieldid.
    /// </summary>
    public class ReportField
    {
        public string id;

        public string @alias;

        public ReportField()
        {
        }
    }
}
