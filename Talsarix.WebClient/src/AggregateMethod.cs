/*
 * Lists six aggregation names plus NULL, numbered from zero in declaration order.
 */
namespace Talsarix.WebClient
{
    public enum AggregateMethod
    {
        SUM,
        MIN,
        MAX,
        COUNT,
        DISTINCT_COUNT,
        AVG,
        NULL
    }
}
