/*
 * Four named index states, with no explicit numeric values assigned.
 */
namespace Talsarix.WebClient.Http
{
    public enum IndexStatus
    {
        INVALID,

        EMPTY,

        REINDEXING,

        AVAILABLE
    }
}
