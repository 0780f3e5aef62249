namespace Talsarix.WebClient.Http
{
    /// <summary>
    /// A plain data class, not an interface, describing one chart of a report: id is the chart's
    /// client id that getImage posts as chartClientId, and name is its caption.
    /// </summary>
    public class IChartBO
    {
        public string id;

        public string name;

        public IChartBO()
        {
        }
    }
}
