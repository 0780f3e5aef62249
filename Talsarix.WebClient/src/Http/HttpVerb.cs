/*
 * The six HTTP request methods. Get comes first, so it is the default value.
 */
namespace Talsarix.WebClient.Http
{
    public enum HttpVerb
    {
        Get,
        Head,
        Post,
        Put,
        Delete,
        Patch
    }
}
