/*
 * Callback signature whose only argument is a System.Net WebException.
 */
using System.Net;

namespace Talsarix.WebClient.Http
{
    public delegate void ConnectionIssue(WebException ex);
}
