namespace Talsarix.WebClient
{
    /// <summary>
    /// An analysis result: rowCount rows of columnSize cells stored row-major, so the cell at row r
    /// and column c is cells[r * columnSize + c]. Empty cells are null.
    /// </summary>
    public class AnalysisReportData
    {
        public AnalysisReportCell[] cells;

        public int columnSize;

        public int rowCount;

        public AnalysisReportData()
        {
        }
    }
}
