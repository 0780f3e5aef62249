namespace Talsarix.WebClient
{
    /// <summary>
    /// Number format of a chart field: the format pattern and how numbers are shown.
    /// </summary>
    public class DataFormat
    {
        public string format;

        public DataFormatViewType viewType;

        public DataFormat()
        {
        }
    }
}
