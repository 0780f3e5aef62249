// Stand-in for the report server that the add-in's web client talks to (the real one cannot be had
// here). An HttpListener on 127.0.0.1 answering the client's calls under /vision/ from the data folder
// and the JSESSIONID session: the RMI envelope, FileResource, catalogue icons, About logo and package
// info, update information.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ReportServer
{
    public class Session
    {
        public string Id;
        /// <summary>The logged-in user's name, or null.</summary>
        public string User;
    }

    public class Server : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private Thread thread;

        public int Port { get; private set; }
        public string Url { get { return "http://127.0.0.1:" + Port; } }
        public DataStore Data { get; private set; }

        /// <summary>
        /// dataDir defaults to the data folder beside the assembly (where it was loaded from, not a
        /// shadow copy), storeDir (where documents and folders made at run time are kept) to its
        /// store subfolder.
        /// </summary>
        public Server(int port, string dataDir = null, string storeDir = null)
        {
            Port = port;
            dataDir = dataDir ?? Path.Combine(Path.GetDirectoryName(new Uri(typeof(Server).Assembly.CodeBase).LocalPath), "data");
            Data = new DataStore(dataDir, storeDir ?? Path.Combine(dataDir, "store"));
            listener.Prefixes.Add(Url + "/");
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Start()
        {
            listener.Start();
            thread = new Thread(Listen) { IsBackground = true, Name = "ReportServer" };
            thread.Start();
        }

        public void Stop()
        {
            if (listener.IsListening)
            {
                listener.Stop();
            }
            listener.Close();
        }

        public void Dispose()
        {
            Stop();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        private Session GetSession(HttpListenerContext ctx)
        {
            Cookie cookie = ctx.Request.Cookies["JSESSIONID"];
            lock (sessions)
            {
                Session s;
                if (cookie != null && sessions.TryGetValue(cookie.Value, out s))
                {
                    return s;
                }
                s = new Session { Id = Guid.NewGuid().ToString("N").ToUpperInvariant() };
                sessions[s.Id] = s;
                ctx.Response.AppendHeader("Set-Cookie", "JSESSIONID=" + s.Id + "; Path=/");
                return s;
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            try
            {
                string path = ctx.Request.Url.AbsolutePath;
                if (path == "/vision/RMIServlet")
                {
                    Rmi.Handle(this, ctx, GetSession(ctx));
                }
                else if (path == "/vision/FileResource")
                {
                    FileResource.Handle(this, ctx, GetSession(ctx));
                }
                else if (path.StartsWith("/vision/img/catalogtree/") && path.EndsWith(".png"))
                {
                    string type = path.Substring("/vision/img/catalogtree/".Length);
                    Send(ctx, 200, "image/png", Pictures.Icon(Uri.UnescapeDataString(type.Substring(0, type.Length - 4))));
                }
                else if (path == "/vision/writeCustomBgImg.jsp" && ctx.Request.QueryString["theType"] == "AboutLogo")
                {
                    Send(ctx, 200, "image/png", Pictures.Logo((string)Data.ServerInfo["package"]["name"]));
                }
                else if (path == "/vision/packageinfo.txt")
                {
                    var p = Data.ServerInfo["package"];
                    SendText(ctx, 200, "text/plain", p["name"] + " " + p["version"] + "\r\n" + p["date"]);
                }
                else if (ReportServices.Handles(path))
                {
                    ReportServices.HandleExport(this, ctx, GetSession(ctx));
                }
                else if (path.StartsWith(Update.Path))
                {
                    Update.Handle(this, ctx);
                }
                else
                {
                    SendText(ctx, 404, "text/plain", "Not found: " + path);
                }
            }
            catch (Exception ex)
            {
                try
                {
                    SendText(ctx, 500, "text/plain", ex.ToString());
                }
                catch (Exception)
                {
                }
            }
        }

        public static void Send(HttpListenerContext ctx, int status, string contentType, byte[] body)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.OutputStream.Close();
        }

        public static void SendText(HttpListenerContext ctx, int status, string contentType, string text)
        {
            Send(ctx, status, contentType + "; charset=UTF-8", Encoding.UTF8.GetBytes(text));
        }

        public static byte[] ReadBody(HttpListenerRequest request)
        {
            var ms = new MemoryStream();
            request.InputStream.CopyTo(ms);
            return ms.ToArray();
        }

        /// <summary>
        /// Parts of a multipart/form-data body by name: the bytes, and the file name for a file part.
        /// A part's data ends before the CRLF that precedes the next boundary.
        /// </summary>
        public static Dictionary<string, KeyValuePair<string, byte[]>> ParseMultipart(byte[] body, string contentType)
        {
            var parts = new Dictionary<string, KeyValuePair<string, byte[]>>();
            string boundary = contentType.Substring(contentType.IndexOf("boundary=") + "boundary=".Length).Trim('"');
            byte[] marker = Encoding.ASCII.GetBytes("--" + boundary);
            int pos = IndexOf(body, marker, 0);
            while (pos >= 0)
            {
                int start = pos + marker.Length;
                if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-')
                {
                    break;
                }
                int next = IndexOf(body, marker, start);
                if (next < 0)
                {
                    break;
                }
                int headEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                string head = Encoding.UTF8.GetString(body, start, headEnd - start);
                int dataStart = headEnd + 4;
                int dataEnd = next;
                if (dataEnd - 2 >= dataStart && body[dataEnd - 2] == '\r' && body[dataEnd - 1] == '\n')
                {
                    dataEnd -= 2;
                }
                byte[] data = new byte[dataEnd - dataStart];
                Array.Copy(body, dataStart, data, 0, data.Length);
                parts[HeaderValue(head, "name")] = new KeyValuePair<string, byte[]>(HeaderValue(head, "filename"), data);
                pos = next;
            }
            return parts;
        }

        private static string HeaderValue(string head, string key)
        {
            string m = " " + key + "=\"";
            int i = head.IndexOf(m);
            if (i < 0)
            {
                return null;
            }
            i += m.Length;
            return head.Substring(i, head.IndexOf('"', i) - i);
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
