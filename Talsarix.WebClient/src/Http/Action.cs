/*
 * Void callback type taking two typed arguments, declared in the Http namespace.
 */
namespace Talsarix.WebClient.Http
{
    public delegate void Action<T1, T2>(T1 arg1, T2 arg2);
}
