/*
 * Sends remote method calls to a server over HTTP and mirrors their traffic as UDP log packets.
 * The public InvokeMethod overloads turn the arguments into a JSON array and take the server URL
 * from the connection. They then pass through a private wrapper that calls InvokeMethod_ once and,
 * after any exception, runs the login check and tries once more. InvokeMethod_ posts the call as a
 * form, parses the JSON reply and either returns its result or throws RemoteInvokerException; when
 * EnableLog is set it hands request and reply to BroadLog, whose packets Decode turns back into
 * LogMessage objects. Timeouts and the text encoding are static settings shared by all callers,
 * while the login flag and the UDP client are per thread, and the remaining methods do plain
 * downloads, multipart uploads and percent-encoding.
 */
namespace Talsarix.WebClient.Http
{
    /// <summary>
    /// Decoded form of one UDP log packet; Decode fills it from the 24-byte header and the payload
    /// that follows, in the layout BroadLog writes.
    /// </summary>
    public class LogMessage
    {
        public int Length { get; set; }
        public int Version { get; set; }
        public int ThreadId { get; set; }
        public uint Seq { get; set; }
        public int Count { get; set; }
        /// <summary>
        /// Filled from header bytes 13–14, where BroadLog writes the 1-based number of this packet
        /// within its message; Count holds how many packets that message has.
        /// </summary>
        public int PK { get; set; }
        /// <summary>
        /// Built from header bytes 15–23: a two-byte year, then month, day, hour, minute and
        /// second, then two-byte milliseconds; unlike its neighbours this is a field, not a
        /// property.
        /// </summary>
        public System.DateTime Time;
        public byte[] Data { get; set; }
    }

    public class RemoteInvoker
    {
        /// <summary>
        /// invoke remote method encode;
        /// </summary>
        public static string encode = "UTF-8";

        /// <summary>
        /// Whether or not when calling the method after check login(for some no check Login,it is very difficulty.
        /// </summary>
        internal static bool IsCheckLogin
        {
            get { return !noCheckLogin; }
            // The setting only affects the calling thread, so code that turns the check off must
            // do so on the same thread that then makes the call.
            set { noCheckLogin = !value; }
        }

        /// <summary>
        /// Per thread and false on every new thread, so each thread starts with the check on.
        /// </summary>
        [System.ThreadStatic]
        private static bool noCheckLogin;

        /// <summary>
        /// Seconds; InvokeMethod_ converts it to milliseconds for HttpWebRequest.Timeout, and only
        /// for small request bodies.
        /// </summary>
        private static int timeOut = 180;

        /// <summary>
        /// Seconds; 0 means InvokeMethod_ leaves the request's own read/write timeout in place.
        /// </summary>
        private static int readWriteTimeout = 0;

        /// <summary>
        /// One client per thread, created on first use by the UdpClient property, so BroadLog calls
        /// on different threads never share a socket.
        /// </summary>
        [System.ThreadStatic]
        private static System.Net.Sockets.UdpClient _udpClient;

        private static System.Net.Sockets.UdpClient UdpClient
        {
            get
            {
                if (_udpClient == null)
                {
                    _udpClient = new System.Net.Sockets.UdpClient();
                }
                return _udpClient;
            }
        }




        /// <summary>
        /// Every log packet goes to port 11001 on the loopback address, so only a listener on the
        /// same machine receives them.
        /// </summary>
        private static System.Net.IPEndPoint LocalPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 11001);

        /// <summary>
        /// Largest payload per log packet; with the 24-byte header a full packet is 2072 bytes.
        /// </summary>
        private static int PackSize = 2048;

        /// <summary> 日志消息包的流水号,同一个线程发出来的消息包必须有相同的流水号 </summary>
        private static long Seq = 0;

        /// <summary>
        /// 是否输出日志
        /// </summary>
        public static bool EnableLog = false;

        /// <summary>
        /// 类初始化时执行一次
        /// </summary>
        static RemoteInvoker()
        {
            // Process-wide setting for HttpWebRequest connections: a server certificate is
            // accepted only when no SSL policy error is reported, and any callback set earlier is
            // replaced.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = delegate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
            {
                return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
            };
        }

        /// <summary>
        /// 解码byte[]为消息包对象
        /// </summary>
        /// <param name="receiveBytes"></param>
        /// <returns></returns>
        public static LogMessage Decode(byte[] receiveBytes)
        {
            // Header layout, big-endian: length(2), version(1), thread id(4), sequence(4), packet
            // count(2), packet number(2), then the 9-byte timestamp, 24 bytes in all.
            int i = 0;
            int length = (receiveBytes[i++] << 8) + receiveBytes[i++];
            // The declared length must equal the array length and leave at least one payload byte,
            // so a truncated or padded datagram yields null.
            if (length != receiveBytes.Length || length <= 24)
                return null;

            try
            {
                LogMessage msg = new LogMessage();
                msg.Length = length;
                msg.Version = receiveBytes[i++];
                msg.ThreadId = (receiveBytes[i++] << 24) + (receiveBytes[i++] << 16) + (receiveBytes[i++] << 8) + receiveBytes[i++];
                // The cast keeps 32 bits; BroadLog sends only the low 32 bits of its 64-bit
                // counter, so sequence values wrap past 4294967295.
                msg.Seq = (uint)((receiveBytes[i++] << 24) + (receiveBytes[i++] << 16) + (receiveBytes[i++] << 8) + receiveBytes[i++]);
                msg.Count = (receiveBytes[i++] << 8) + receiveBytes[i++];
                msg.PK = (receiveBytes[i++] << 8) + receiveBytes[i++];
                // An invalid date, for example month 13, makes the DateTime constructor throw, and
                // the catch below then returns null.
                msg.Time = new System.DateTime(receiveBytes[i++] * 256 + receiveBytes[i++], receiveBytes[i++], receiveBytes[i++], receiveBytes[i++], receiveBytes[i++], receiveBytes[i++], (receiveBytes[i++] * 256 + receiveBytes[i++]));

                // The payload is everything after the header; a 928-byte packet gives 904 data
                // bytes.
                msg.Data = new byte[receiveBytes.Length - i];
                int j = 0;
                while (i < receiveBytes.Length)
                {
                    msg.Data[j] = receiveBytes[i];
                    i++;
                    j++;
                }
                return msg;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 将msg字符串转换URF-8编码的byte[],然后分包发送
        /// </summary>
        /// <param name="message"></param>
        /// <param name="version"></param>
        public static void BroadLog(string message, int version)
        {
            // One timestamp is taken up front so every packet of this message carries the same
            // time.
            System.DateTime now = System.DateTime.Now;
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(message);
            byte[] sendBytes = new byte[PackSize + 24];
            // Incremented once per call with Interlocked, so concurrent threads get distinct
            // values and all packets of one message share one value.
            long seq = System.Threading.Interlocked.Increment(ref Seq);
            // Ceiling division: a 5000-byte message gives 2 full packets plus 904 bytes, so count
            // is 3; an empty message gives 0 and nothing is sent.
            int count = bytes.Length / PackSize;
            if (bytes.Length % PackSize != 0)
                count++;

            int i = 0;
            // Length bytes are placeholders; the loop below writes the real length for each
            // packet.
            sendBytes[i++] = 0;
            sendBytes[i++] = 0;
            sendBytes[i++] = (byte)version;
            int threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            sendBytes[i++] = (byte)(threadId >> 24);
            sendBytes[i++] = (byte)(threadId >> 16 & 0xff);
            sendBytes[i++] = (byte)(threadId >> 8 & 0xff);
            sendBytes[i++] = (byte)(threadId & 0xff);
            sendBytes[i++] = (byte)(seq >> 24);
            sendBytes[i++] = (byte)(seq >> 16 & 0xff);
            sendBytes[i++] = (byte)(seq >> 8 & 0xff);
            sendBytes[i++] = (byte)(seq & 0xff);
            // Only 16 bits of count are sent, so a message of more than 65535 packets wraps.
            sendBytes[i++] = (byte)(count >> 8 & 0xff);
            sendBytes[i++] = (byte)(count & 0xff);
            // Bytes 13–14 hold the packet number, written per packet in the loop.
            sendBytes[i++] = 0;
            sendBytes[i++] = 0;
            sendBytes[i++] = (byte)(now.Year >> 8);
            sendBytes[i++] = (byte)(now.Year & 0xff);
            sendBytes[i++] = (byte)(now.Month);
            sendBytes[i++] = (byte)(now.Day);
            sendBytes[i++] = (byte)(now.Hour);
            sendBytes[i++] = (byte)(now.Minute);
            sendBytes[i++] = (byte)(now.Second);
            sendBytes[i++] = (byte)(now.Millisecond >> 8);
            sendBytes[i++] = (byte)(now.Millisecond & 0xff);
            int j = 0;
            int k = 1;
            // The same buffer is reused, and only the length, packet number and payload change
            // between packets, so the header fields written above carry over to every packet.
            while (j < bytes.Length)
            {
                sendBytes[13] = (byte)(k >> 8 & 0xff);
                sendBytes[14] = (byte)(k & 0xff);
                for (i = 0; i < PackSize && j < bytes.Length; i++, j++)
                    sendBytes[24 + i] = bytes[j];
                // For the 5000-byte example the lengths are 2072, 2072 and 928; only the first
                // length bytes are sent, so leftover bytes from a longer earlier packet never go
                // out.
                int length = 24 + i;
                sendBytes[0] = (byte)((length) >> 8);
                sendBytes[1] = (byte)((length) & 0xff);
                // Send hands the datagram to the socket and returns; no reply or acknowledgement
                // is awaited.
                UdpClient.Send(sendBytes, length, LocalPoint);
                k++;
            }
        }

        /// <summary>
        /// 设置超时时间
        /// </summary>
        public static int TimeOut
        {
            set
            {
                // Negative values are ignored and the previous timeout stays.
                if (value >= 0)
                {
                    RemoteInvoker.timeOut = value;
                }
            }
            get
            {
                return RemoteInvoker.timeOut;
            }
        }

        /// <summary>
        /// 设置Super读写超时时间
        /// </summary>
        public static int ReadWriteTimeout
        {
            set
            {
                // As with TimeOut, negative values are ignored; 0 turns the setting off.
                if (value >= 0)
                {
                    readWriteTimeout = value;
                }
            }
            get
            {
                return readWriteTimeout;
            }
        }
        /// <summary>
        /// 设置调用编码
        /// </summary>
        /// <param name="settingEncode"></param>
        public static void setEncode(string settingEncode)
        {
            // Read by InvokeMethod_ for the form-urlencoded body and by postMultipartData for its
            // headers, fields and response; an unknown name makes Encoding.GetEncoding throw
            // there, not here.
            encode = settingEncode;
        }


        /// <summary>
        /// Runs only after a failed call; when conn.CheckLogin(false) reports false it throws with
        /// the login messages, so the retry never happens, and when the check is off on this thread
        /// it returns and the retry goes ahead.
        /// </summary>
        private static void CheckLogin(WebConnect conn)
        {
            if (!IsCheckLogin)
                return;
            if (!conn.CheckLogin(false))
            {
                throw new RemoteInvokerException{ServerDetail=Resource.RemoteInvoker_UserError,ServerStackTrace=Resource.RemoteInvoker_LoginError};
            }
        }


        /// <summary>
        /// invoke remote mothod
        /// </summary>
        /// <param name="conn">conn</param>
        /// <param name="serviceName">serviceName</param>
        /// <param name="methodName">methodName</param>
        /// <param name="paramArray">param</param>
        public static object InvokeMethod(WebConnect conn, string serviceName, string methodName, Newtonsoft.Json.Linq.JArray paramArray)
        {
            // The whole JArray is serialized into one JSON text that becomes the params form
            // field.
            string serviceUrl = conn.getServerInfo().serverURL;
            return InvokeMethod<object>(conn, serviceUrl, serviceName, methodName, paramArray.ToString());
        }
         /// <summary>
        /// invoke remote mothod
        /// </summary>
        /// <param name="conn">conn</param>
        /// <param name="serviceName">serviceName</param>
        /// <param name="methodName">methodName</param>
        /// <param name="paramArray">param</param>
        public static T InvokeMethod<T>(WebConnect conn, string serviceName, string methodName, Newtonsoft.Json.Linq.JArray paramArray)
        {
            string serviceUrl = conn.getServerInfo().serverURL;
            return InvokeMethod<T>(conn, serviceUrl, serviceName, methodName, paramArray.ToString());
        }

        /// <summary>
        /// invoke remote mothod
        /// </summary>
        /// <param name="conn">conn</param>
        /// <param name="serviceName">serviceName</param>
        /// <param name="methodName">methodName</param>
        /// <param name="methodParams">param</param>
        public static object InvokeMethod(WebConnect conn, string serviceName, string methodName, params object[] methodParams)
        {
            // Each argument becomes one element: array arguments are converted with
            // JArray.FromObject so they nest as JSON arrays, and other values, null included, are
            // added as they are.
            Newtonsoft.Json.Linq.JArray jarray = new Newtonsoft.Json.Linq.JArray();
            for (int i = 0; i < methodParams.Length; i++)
            {
                object obj = methodParams[i];
                if (obj != null && obj.GetType().IsArray)
                    obj = Newtonsoft.Json.Linq.JArray.FromObject(obj);
                jarray.Add(obj);
            }
            string serviceUrl = conn.getServerInfo().serverURL;
            return InvokeMethod<object>(conn, serviceUrl, serviceName, methodName, jarray.ToString());
        }

        /// <summary>
        /// invoke remote mothod
        /// </summary>
        /// <param name="conn">conn</param>
        /// <param name="serviceName">serviceName</param>
        /// <param name="methodName">methodName</param>
        /// <param name="methodParams">param</param>
        public static T InvokeMethod<T>(WebConnect conn, string serviceName, string methodName, params object[] methodParams)
        {
            // Same as the non-generic overload, except that array arguments are wrapped with the
            // JArray constructor.
            Newtonsoft.Json.Linq.JArray jarray = new Newtonsoft.Json.Linq.JArray();
            for (int i = 0; i < methodParams.Length; i++)
            {
                object obj = methodParams[i];

                if (obj != null && obj.GetType().IsArray)
                    jarray.Add(new Newtonsoft.Json.Linq.JArray(obj));
                else
                    jarray.Add(obj);
            }
            string serviceUrl = conn.getServerInfo().serverURL;
            return InvokeMethod<T>(conn, serviceUrl, serviceName, methodName, jarray.ToString());
        }   
        /// <summary>
        /// Any exception from the first attempt, including a RemoteInvokerException carrying a
        /// server error, triggers the login check and then one more attempt with the same
        /// arguments; an exception from the second attempt reaches the caller.
        /// </summary>
        private static T InvokeMethod<T>(WebConnect conn, string serviceUrl, string serviceName, string methodName, string paramInfo)
        {

            try
            {
                return InvokeMethod_<T>(conn.CookieContainer, serviceUrl, serviceName, methodName, paramInfo, conn.PluginType);
            }
            catch (System.Exception)
            {
                CheckLogin(conn);
                return InvokeMethod_<T>(conn.CookieContainer, serviceUrl, serviceName, methodName, paramInfo, conn.PluginType);
            }
        }


        /// <summary>
        /// Invoke remote method by using web Http
        /// </summary>
        /// <param name="cookieContainer">cookieContainer</param>
        /// <param name="serviceUrl">serviceName</param>
        /// <param name="serviceName">serviceName</param>
        /// <param name="methodName">methodName</param>
        /// <param name="paramInfo">param</param>
        private static T InvokeMethod_<T>(System.Net.CookieContainer cookieContainer, string serviceUrl, string serviceName, string methodName, string paramInfo, string pluginType)
        {
            // The request is logged before the HTTP call, so it is sent even if the call then
            // fails.
            if (EnableLog)
            {
                Newtonsoft.Json.Linq.JObject content = new Newtonsoft.Json.Linq.JObject();
                content.Add("Type", "Request");
                Newtonsoft.Json.Linq.JObject request = new Newtonsoft.Json.Linq.JObject();
                request.Add("serviceName", serviceName);
                request.Add("methodName", methodName);
                request.Add("paramInfo", paramInfo);
                content.Add("Content", request);
                BroadLog(content.ToString(), 1);
            }


            System.Net.WebResponse response = null;
            System.Net.HttpWebRequest httpWebRequest = null;
            try
            {
                // All calls go to one servlet path; the service and method are named in the body.
                string urlString = serviceUrl + "/vision/RMIServlet";
                byte[] postData = null;



                httpWebRequest = HttpWebRequestUtil.CreateWebRequest(cookieContainer, urlString);



                // Only params is URL-encoded; the service and method names are inserted as given.
                string postString =
                    "className="
                    + serviceName
                    + "&methodName="
                    + methodName
                    + "&params="
                    + System.Web.HttpUtility.UrlEncode(paramInfo);
                postData = System.Text.Encoding.GetEncoding(encode).GetBytes(postString);
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";


                // Bodies over 500000 bytes are rebuilt as multipart/form-data, with the three
                // fields written as UTF-8 and params not URL-encoded, replacing the
                // form-urlencoded data built above.
                if (postData.Length > 500000)
                {
                    //设置POST表单类型
                    System.IO.MemoryStream memStream = new System.IO.MemoryStream();
                    // The boundary is the current tick count in hex, so it changes from call to
                    // call.
                    string boundary = "---------------" + System.DateTime.Now.Ticks.ToString("x");
                    byte[] beginBoundary = System.Text.Encoding.ASCII.GetBytes("--" + boundary + "\r\n");
                    byte[] endBoundary = System.Text.Encoding.ASCII.GetBytes("--" + boundary + "--\r\n");
                    httpWebRequest.ContentType = "multipart/form-data; boundary=" + boundary;
                    string formDataTemplate = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}\r\n";
                    string item = string.Format(formDataTemplate, "className", serviceName);
                    byte[] itemBytes = System.Text.Encoding.UTF8.GetBytes(item);
                    memStream.Write(itemBytes, 0, itemBytes.Length);
                    item = string.Format(formDataTemplate, "methodName", methodName);
                    itemBytes = System.Text.Encoding.UTF8.GetBytes(item);
                    memStream.Write(itemBytes, 0, itemBytes.Length);
                    item = string.Format(formDataTemplate, "params", paramInfo);
                    itemBytes = System.Text.Encoding.UTF8.GetBytes(item);
                    memStream.Write(itemBytes, 0, itemBytes.Length);
                    memStream.Write(endBoundary, 0, endBoundary.Length);
                    postData = memStream.ToArray();
                }

                // The plugin type is appended to whatever user agent CreateWebRequest set.
                httpWebRequest.UserAgent = httpWebRequest.UserAgent + ";" + pluginType;

                // The connection timeout is set only for bodies under 1024 bytes; larger ones,
                // including every multipart body, keep the request's default.
                if (TimeOut > 0 && postData.Length < 1024)
                {
                    httpWebRequest.Timeout = TimeOut * 1000;
                }

                if (ReadWriteTimeout > 0)
                {
                    httpWebRequest.ReadWriteTimeout = ReadWriteTimeout * 1000;
                }

                httpWebRequest.Method = "POST";
                // ContentLength must be set before GetRequestStream, since the body is then
                // written in one piece.
                httpWebRequest.ContentLength = postData.Length;
                System.IO.Stream postStream = httpWebRequest.GetRequestStream();
                postStream.Write(postData, 0, postData.Length);
                postStream.Close();
                response = httpWebRequest.GetResponse();

                System.IO.Stream responseStream = response.GetResponseStream();
                System.IO.BufferedStream streamResponse = new System.IO.BufferedStream(responseStream);


                // The whole response is collected before decoding, so a multi-byte UTF-8 character
                // split across two reads stays intact.
                int count = 0;
                byte[] bytes = new byte[20480];
                System.Collections.Generic.List<byte> blist = new System.Collections.Generic.List<byte>(); 
                while ((count = streamResponse.Read(bytes, 0, bytes.Length)) > 0)
                {
                    for (int i = 0; i < count; ++i)
                    {
                        blist.Add(bytes[i]);
                    }
                }
                string s = System.Text.Encoding.UTF8.GetString(blist.ToArray(), 0, blist.Count);
                // A reply that is not a JSON object makes Parse throw, and the retry wrapper in
                // the caller then sees that exception.
                Newtonsoft.Json.Linq.JObject retValue = Newtonsoft.Json.Linq.JObject.Parse(s);
                if (EnableLog)
                {
                    try
                    {
                        // The reply is logged before retCode is checked, so error replies are
                        // logged too; if building the log object fails, the raw reply text is
                        // wrapped by hand instead.
                        BroadLog(new Newtonsoft.Json.Linq.JObject() { { "Type", "Response" }, { "Content", retValue } }.ToString(), 1);
                    }
                    catch (System.Exception)
                    {
                        string con = "{\"Type\":\"Response\",\"Content\"," + s + "}";
                        BroadLog(con, 1);
                    }
                }

                //如果没有异常
                if (retValue.Value<string>("retCode") == "0")
                {
                    //结果为Null,返回默认值
                    if (retValue.GetValue("result") == null)
                        return default(T);
                    // ToObject<T> converts the JSON token to T, and a token that cannot be
                    // converted throws.
                    return retValue.GetValue("result").ToObject<T>();
                }
                //如果有异常
                else
                {
                    // Any retCode other than "0", a missing one included, becomes a
                    // RemoteInvokerException carrying the server's stack trace, detail and result
                    // as text.
                    throw new RemoteInvokerException
                    {
                        ServerStackTrace = retValue.Value<string>("stackTrace"),
                        ServerDetail = retValue.Value<string>("detail"),
                         Result = retValue.Value<string>("result")
                    };
                }
            }
            finally
            {
                //response流关闭,httpWebRequest至为Abort状态
                if (response!=null)
                    response.Close();
                // Runs on success and on every exception, so the response and connection are
                // released either way.
                if (httpWebRequest != null)
                    httpWebRequest.Abort();
            }
        }



        /// <summary>
        /// Invoke remote method by using web Http
        /// </summary>
        /// <param name="cookieContainer">cookieContainer</param>
        /// <param name="serviceUrl">serviceName</param>
        /// <param name="serviceName">serviceName</param>
        /// <param name="methodName">methodName</param>
        /// <param name="paramInfo">param</param>
        private static object InvokeMethod(System.Net.CookieContainer cookieContainer, string serviceUrl, string serviceName, string methodName, string paramInfo, string pluginType)
        {
            // Goes straight to InvokeMethod_, so there is no login check and no retry.
            return InvokeMethod_<object>(cookieContainer, serviceUrl, serviceName, methodName, paramInfo, pluginType);
        }

        /// <summary>
        /// Invoke remote method by using web Http
        /// </summary>
        /// <param name="cookieContainer">cookieContainer</param>
        /// <param name="serviceUrl">serviceName</param>
        /// <param name="serviceName">serviceName</param>
        /// <param name="methodName">methodName</param>
        /// <param name="paramInfo">param</param>
        public static object InvokeMethodOld(System.Net.CookieContainer cookieContainer, string serviceUrl, string serviceName, string methodName, string paramInfo, string pluginType)
        {
            // Like the private overload above, this skips the login check and retry that the
            // WebConnect-based calls get.
            return InvokeMethod_<object>(cookieContainer, serviceUrl, serviceName, methodName, paramInfo, pluginType);
        }


        #region url encode
        /// <summary>
        /// 返回编码后的Url
        /// </summary>
        /// <param name="str"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public static string UrlEncode(string str, System.Text.Encoding e)
        {
            // Null in gives null out; the encoded bytes are plain ASCII, so decoding them as ASCII
            // loses nothing.
            if (str == null)
                return null;

            return System.Text.Encoding.ASCII.GetString(UrlEncodeToBytes(str, e));
        }

        /// <summary>
        /// UrlEncode
        /// </summary>

        /// <param name="str"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public static byte[] UrlEncodeToBytes(string str, System.Text.Encoding e)
        {
            // The string is first turned into bytes with the given encoding, so a multi-byte
            // character becomes several escapes.
            if (str == null)
                return null;

            byte[] bytes = e.GetBytes(str);
            return UrlEncodeBytesToBytesInternal(bytes, 0, bytes.Length, false);
        }

        /// <summary>
        /// Two passes: the first counts spaces and bytes that need escaping to size the output, and
        /// the second writes it; with neither and alwaysCreateReturnValue false, the input array
        /// itself is returned, not a copy.
        /// </summary>
        private static byte[] UrlEncodeBytesToBytesInternal(byte[] bytes, int offset, int count,bool alwaysCreateReturnValue)
        {
            int spaceCount = 0;
            int unsafeCount = 0;
            for (int i = 0; i < count; i++)
            {
                char ch = (char)bytes[offset + i];
                if (ch == ' ')
                {
                    spaceCount++;
                }
                else if (!IsSafe(ch))
                {
                    unsafeCount++;
                }
            }
            if ((!alwaysCreateReturnValue && (spaceCount == 0)) && (unsafeCount == 0))
            {
                return bytes;
            }
            // An escaped byte grows from one slot to three (%xx) while a space stays one slot as
            // '+', hence count plus twice the escaped count; the UTF-8 bytes C3 A9 give 2 + 4 = 6
            // bytes, "%c3%a9".
            byte[] buffer = new byte[count + (unsafeCount * 2)];
            int pos = 0;
            for (int j = 0; j < count; j++)
            {
                byte b = bytes[offset + j];
                char ch = (char)b;
                if (IsSafe(ch))
                {
                    buffer[pos++] = b;
                }
                else if (ch == ' ')
                {
                    buffer[pos++] = 0x2b;
                }
                else
                {
                    buffer[pos++] = 0x25;
                    // The high nibble goes first: byte 0xA9 gives '%', 'a', '9'.
                    buffer[pos++] = (byte)IntToHex((b >> 4) & 15);
                    buffer[pos++] = (byte)IntToHex(b & 15);
                }
            }
            return buffer;
        }

        internal static bool IsSafe(char c) 
        {
            return false;
        }

        /// <summary>
        /// Maps 0–9 to '0'–'9' and 10–15 to lowercase 'a'–'f'; 11 gives 0x61 + 1 = 'b'. Inputs
        /// outside 0–15 are not checked.
        /// </summary>
        internal static char IntToHex(int n)
        {
            if (n <= 9)
            {
                return (char)(n + 0x30);
            }
            return (char)((n - 10) + 0x61);
        }
        #endregion url encode

        /// <summary>
        /// Sends a request with the given verb and copies the response body into stream when one is
        /// given; with no stream the body is discarded.
        /// </summary>
        public static void HttpGet(System.Net.CookieContainer cookieContainer, string requestUrl, string method, System.IO.Stream stream = null)
        {
            System.Net.WebResponse response = null;
            try
            {
                System.Net.HttpWebRequest httpWebRequest = HttpWebRequestUtil.CreateWebRequest(cookieContainer, requestUrl);
                httpWebRequest.Method = method;

                //取返回值
                response = httpWebRequest.GetResponse();

                if (stream != null)
                {
                    CopyStream(response.GetResponseStream(), stream);
                }
                httpWebRequest.Abort();

            }
            finally
            {
                // The empty catch also covers a null response when GetResponse threw, so the
                // original exception is the one that propagates.
                try
                {
                    response.Close();
                }
                catch { }
            }
        }


        /// <summary>
        /// Same flow as HttpGet, but the output stream is required.
        /// </summary>
        public static void InvokeBIOfficeDownload(System.Net.CookieContainer cookieContainer, string requestUrl, string method, System.IO.Stream stream)
        {
            System.Net.WebResponse response = null;
            try
            {
                System.Net.HttpWebRequest httpWebRequest = HttpWebRequestUtil.CreateWebRequest(cookieContainer, requestUrl);
                httpWebRequest.Method = method;

                //取返回值
                response = httpWebRequest.GetResponse();
                CopyStream(response.GetResponseStream(), stream);
                httpWebRequest.Abort();
            }
            finally
            {
                try
                {
                    response.Close();
                }
                catch { }
            }
        }

        /// <summary>
        /// 获取Dashboard资源
        /// </summary>
        /// <param name="resourceUrl">资源URL</param>
        /// <param name="outputStream">输出流</param>
        /// <param name="cookieContainer">Cookie</param>
        public static void getBOFResource(string resourceUrl, System.IO.Stream outputStream,
            System.Net.CookieContainer cookieContainer = null)
        {
            System.Net.WebResponse webResponse = null;

            try
            {
                // Uses the CreateWebRequest overload without cookies; a container is attached only
                // when one is passed.
                System.Net.HttpWebRequest httpWebRequest = HttpWebRequestUtil.CreateWebRequest(resourceUrl);
                if (cookieContainer != null)
                    httpWebRequest.CookieContainer = cookieContainer;
                httpWebRequest.Method = "GET";

                webResponse = httpWebRequest.GetResponse();

                System.IO.Stream responseStream = webResponse.GetResponseStream();

                CopyStream(responseStream, outputStream);


                httpWebRequest.Abort();
            }
            finally
            {
                if (webResponse != null)
                    webResponse.Close();
            }
        }
        /// <summary>
        /// Copies in 32 KB chunks from each stream's current position until Read returns 0; neither
        /// stream is flushed, rewound or closed.
        /// </summary>
        public static void CopyStream(System.IO.Stream input, System.IO.Stream output)
        {
            byte[] buffer = new byte[32768];
            while (true)
            {
                int read = input.Read(buffer, 0, buffer.Length);
                if (read <= 0)
                    return;
                output.Write(buffer, 0, read);
            }
        }
        /// <summary>
        /// Post上传表单文件
        /// </summary>
        /// <param name="serviceUrl">serviceUrl</param>
        /// <param name="fileKeyName">fileKeyName</param>
        /// <param name="fileName">文件名称</param>
        /// <param name="stream">文件流</param>
        ///  <param name="nameValues"></param>
        /// <returns></returns>
        public static string postMultipartData(System.Net.CookieContainer cookieContainer, string serviceUrl, string fileKeyName, string fileName, System.IO.Stream fileStream, System.Collections.Specialized.NameValueCollection nameValues)
        {
            // The whole body is built in a MemoryStream first so ContentLength is known before the
            // request stream opens; nameValues must not be null, since its Count is read below.
            string returnString;
            System.IO.Stream postDataStream = new System.IO.MemoryStream();
            System.Net.HttpWebRequest httpWebRequest = HttpWebRequestUtil.CreateWebRequest(cookieContainer, serviceUrl);

            System.Text.Encoding encodingObj = System.Text.Encoding.GetEncoding(encode);
            string boundaryString = "---------------" + System.DateTime.Now.Ticks.ToString("x"); // 分割符
            byte[] beginBoundary = System.Text.Encoding.ASCII.GetBytes("--" + boundaryString + "\r\n");
            byte[] endBoundary = System.Text.Encoding.ASCII.GetBytes((nameValues.Count == 0 ? "\r\n" : "") + "--" + boundaryString + "--\r\n");

            //设置属性
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "multipart/form-data; boundary=" + boundaryString;

            // Part headers and fields use the encoding named by encode, while the boundaries are
            // ASCII.
            string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n";
            string header = string.Format(formdataTemplate, fileKeyName, fileName);
            byte[] headerbytes = encodingObj.GetBytes(header);

            postDataStream.Write(beginBoundary, 0, beginBoundary.Length);
            postDataStream.Write(headerbytes, 0, headerbytes.Length);

            byte[] buffer = new byte[1024];
            int bytesRead = 0;
            // The file is read from its current position to the end in 1 KB chunks; the caller's
            // stream is not rewound or closed.
            while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                postDataStream.Write(buffer, 0, bytesRead);
            }

            //FormData数据
            string formDataTemplate = "--" + boundaryString + "\r\nContent-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}\r\n";
            // Name/value parts come after the file content. The first of them carries the CRLF
            // that ends the file part; with none, the closing boundary carries it.
            for (int i = 0; i < nameValues.Keys.Count; i++)
            {
                var name = nameValues.Keys.Get(i);
                // For a key with several values the indexer returns them joined with commas, sent
                // as one field.
                var formItem = string.Format(formDataTemplate, name, nameValues[name]);
                if (i == 0)
                {
                    formItem = "\r\n" + formItem;
                }
                var formItemBytes = encodingObj.GetBytes(formItem);
                postDataStream.Write(formItemBytes, 0, formItemBytes.Length);
            }

            postDataStream.Write(endBoundary, 0, endBoundary.Length);
            // Set before GetRequestStream, as HttpWebRequest requires for a body of fixed length.
            httpWebRequest.ContentLength = postDataStream.Length;

            //设置请求数据
            System.IO.Stream postStream = httpWebRequest.GetRequestStream();
            // Rewinds the buffer, which the writes above left at its end.
            postDataStream.Position = 0;
            byte[] formData = new byte[postDataStream.Length];
            postDataStream.Read(formData, 0, formData.Length);
            postDataStream.Close();

            // 提交请求数据  
            postStream.Write(formData, 0, formData.Length);
            postStream.Close();
            System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)httpWebRequest.GetResponse();

            // The reply is decoded with the configured encoding, not with any charset the server
            // declares.
            System.Text.Encoding responseEncoding = System.Text.Encoding.GetEncoding(encode);
            using (System.IO.StreamReader readStream = new System.IO.StreamReader(response.GetResponseStream(), responseEncoding))
            {
                returnString = readStream.ReadToEnd();

            }
            response.Close();
            httpWebRequest.Abort();
            // Returns the raw response text; no status or JSON check is made here.
            return returnString;
        }
    }
}
