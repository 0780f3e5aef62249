/*
 * Four parameter kinds. Parameter stores one in its nullable paramType field.
 */
namespace Talsarix.WebClient
{
    public enum ParamType
    {
        OLTP,
        OLAP,
        PAGE,
        DP
    }
}
