namespace Talsarix.WebClient
{
    /// <summary>
    /// Hides System.ValueType inside this namespace. UNKNOWN and UNKNOW are distinct members with
    /// different ordinals.
    /// </summary>
    public enum ValueType
    {
        INTEGER,
        DOUBLE,
        LONG,
        STRING,
        DATE,
        TIME,
        DATETIME,
        ASCII,
        BINARY,
        SET,
        UNKNOWN,
        UNKNOW,
        /// <summary>
        /// Lower-case names used as the dateType of a date parameter. They differ from DATE and
        /// DATETIME, and ToString must give back the lower-case name.
        /// </summary>
        date,
        datetime
    }
}
