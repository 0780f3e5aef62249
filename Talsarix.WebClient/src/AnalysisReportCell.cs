namespace Talsarix.WebClient
{
    /// <summary>
    /// One value of an analysis result with the members that place it on the row and column axes.
    /// </summary>
    public class AnalysisReportCell
    {
        public IMember[] rowMembers;

        public IMember[] columnMembers;

        public double doubleValue;

        public AnalysisReportCell()
        {
        }
    }
}
