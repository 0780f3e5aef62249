/*
 * An exception whose message is the default; the server detail, server stack trace and result are
 * set through properties after construction.
 */
using System;
using System.Net;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talsarix.WebClient.Util;
using Newtonsoft.Json.Serialization;

namespace Talsarix.WebClient.Http
{
    public class RemoteInvokerException : Exception
    {
        public RemoteInvokerException()
            : base()
        {
        }

        public String ServerDetail { get; set; }
        public String ServerStackTrace { get; set; }
        public String Result { get; set; }
    }
}
