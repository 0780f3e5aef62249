/*
 * Builds HttpWebRequest objects with a fixed User-Agent and caching turned off, and can attach a
 * cookie container so that requests share a WebConnect's session cookies.
 */
using System;
using System.Windows.Forms;
using Talsarix.WebClient.Http;
using Talsarix.WebClient.Util;
using System.Net;
using System.IO;

namespace Talsarix.WebClient.Http
{
    public static class HttpWebRequestUtil
    {
        public const String User_Agent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 6.1; Trident/6.0;)";

        public static HttpWebRequest CreateWebRequest(WebConnect conn, String url)
        {
            // Passes the connection's own CookieContainer, so cookies set by responses are stored
            // there and sent with later requests on the same connection.
            return CreateWebRequest(conn.CookieContainer,url);
        }

        public static HttpWebRequest CreateWebRequest(CookieContainer cookie, String url)
        {
            HttpWebRequest webreq = CreateWebRequest(url);
            webreq.CookieContainer = cookie;
            return webreq;
        }

        public static HttpWebRequest CreateWebRequest(String url)
        {
            HttpWebRequest webreq = (HttpWebRequest)HttpWebRequest.Create(url);
            webreq.UserAgent = User_Agent;
            // NoCacheNoStore sends every request to the server and keeps responses out of the
            // cache.
            webreq.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
            return webreq;
        }
    }
}
