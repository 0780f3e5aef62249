/*
 * Holds one cell of the rows that getRawReportData returns, with typed value fields, a display
 * text, a null flag and a type.
 */
using System;

namespace Talsarix.WebClient.Http
{
    public class CellData
    {
        public DateTime? dateValue;
        public string displayValue;
        public double doubleValue;
        public int intValue;
        public long longValue;
        public bool @null;
        public string stringValue;
        public ValueType? type;
        public object value;
    }
}
