// Stand-in for the report server's RMI servlet (the real server cannot be had here): reads the
// envelope (className, methodName, params as a JSON array; form-urlencoded or, for large calls,
// multipart) and answers {"retCode":"0","result":...} or an error retCode with detail, stackTrace and
// result strings. Only the services and methods the add-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ReportServer
{
    public static class Rmi
    {
        /// <summary>The plugin licences that would grant the add-in; this server never lists them.</summary>
        private static readonly string[] PluginLicenses = { "WordPlugin", "PowerPointPlugin", "RegisteredWord", "RegisteredPowerPoint" };

        private static readonly string[] FolderTypes = { "PROJECT", "FOLDER", "MY_SPACE", "MY_SELF_SPACE", "CATALOG_FOLDER" };

        public static void Handle(Server server, HttpListenerContext ctx, Session session)
        {
            byte[] body = Server.ReadBody(ctx.Request);
            string className, methodName, paramText;
            string contentType = ctx.Request.ContentType ?? "";
            if (contentType.StartsWith("multipart/form-data"))
            {
                var parts = Server.ParseMultipart(body, contentType);
                className = Encoding.UTF8.GetString(parts["className"].Value);
                methodName = Encoding.UTF8.GetString(parts["methodName"].Value);
                paramText = Encoding.UTF8.GetString(parts["params"].Value);
            }
            else
            {
                var form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body), Encoding.UTF8);
                className = form["className"];
                methodName = form["methodName"];
                paramText = form["params"];
            }
            JObject reply;
            try
            {
                JArray args = string.IsNullOrEmpty(paramText) ? new JArray() : JArray.Parse(paramText);
                reply = new JObject { ["retCode"] = "0", ["result"] = Call(server.Data, session, className, methodName, args) };
            }
            catch (Exception ex)
            {
                reply = new JObject
                {
                    ["retCode"] = "1",
                    ["detail"] = ex.Message,
                    ["stackTrace"] = ex.ToString(),
                    ["result"] = ex.Message,
                };
            }
            Server.SendText(ctx, 200, "application/json", reply.ToString(Formatting.None));
        }

        private static JToken Call(DataStore data, Session session, string className, string methodName, JArray args)
        {
            string call = className + "." + methodName;
            switch (call)
            {
                case "UserService.login":
                    {
                        JObject user = data.FindUser((string)args[0]);
                        bool ok = user != null && (string)user["password"] == (string)args[1];
                        session.User = ok ? (string)user["name"] : null;
                        return ok;
                    }
                case "UserService.logout":
                    session.User = null;
                    return true;
                case "UserService.isLogged":
                    return session.User != null;
                case "UserService.isNeedEnforceChangePassword":
                    {
                        JObject user = data.FindUser((string)args[0]);
                        return user != null && ((bool?)user["mustChangePassword"] ?? false);
                    }
            }
            if (session.User == null)
            {
                throw new InvalidOperationException("Not logged in: " + call);
            }
            switch (call)
            {
                case "UserService.getMyAccountInfo":
                    {
                        JObject user = data.FindUser(session.User);
                        var ids = user["functions"].ToObject<string[]>();
                        return new JObject
                        {
                            ["id"] = user["name"],
                            ["name"] = user["name"],
                            ["alias"] = user["alias"],
                            ["licenses"] = new JArray(data.ServerInfo["licenses"].ToObject<string[]>().Except(PluginLicenses)),
                            ["allFunctionsOfCurrentUser"] = new JArray(data.ServerInfo["functions"].Where(f => ids.Contains((string)f["id"]))),
                        };
                    }
                case "CommonService.getLicenseInfo":
                    return data.ServerInfo["licenseInfo"].DeepClone();
                case "CommonService.getSystemProperties":
                    return JArray.FromObject(new[]
                    {
                        new[] { "os.name", Environment.OSVersion.Platform.ToString() },
                        new[] { "os.version", Environment.OSVersion.Version.ToString() },
                        new[] { "runtime.version", Environment.Version.ToString() },
                        new[] { "processor.count", Environment.ProcessorCount.ToString() },
                        new[] { "server.package", (string)data.ServerInfo["package"]["version"] },
                    });
                case "CatalogService.getRootElements":
                    return data.Children(null, session.User);
                case "CatalogService.getChildElements":
                    {
                        string pid = (string)args[0];
                        return data.Get(pid, session.User) == null ? null : data.Children(pid, session.User);
                    }
                case "CatalogService.getCatalogElementById":
                    {
                        JObject e = data.Get((string)args[0], session.User);
                        return e == null ? null : data.ToClient(e);
                    }
                case "CatalogService.createFolder":
                    {
                        string pid = (string)args[0], name = (string)args[1];
                        JObject parent = data.Get(pid, session.User);
                        if (parent == null || !FolderTypes.Contains((string)parent["type"]))
                        {
                            throw new ArgumentException("No folder " + pid);
                        }
                        if (data.Children(pid, session.User).Any(c => (string)c["name"] == name))
                        {
                            throw new ArgumentException("The name " + name + " is already used in " + parent["alias"]);
                        }
                        var e = new JObject
                        {
                            ["id"] = DataStore.NewId(),
                            ["pid"] = pid,
                            ["name"] = name,
                            ["alias"] = string.IsNullOrEmpty((string)args[2]) ? name : (string)args[2],
                            ["desc"] = args[3],
                            ["type"] = args[4],
                            ["hiddenInBrowse"] = args[5],
                            ["author"] = session.User,
                            ["createdDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                        };
                        data.Save(e, null);
                        return data.ToClient(e);
                    }
                case "UrlLinkService.getFileResource":
                    {
                        JObject e = data.Get((string)args[0], session.User);
                        if (e == null || e["document"] == null)
                        {
                            throw new ArgumentException("No document " + args[0]);
                        }
                        return new JObject
                        {
                            ["id"] = e["id"],
                            ["orgname"] = e["document"]["orgname"],
                            ["setting"] = e["document"]["setting"],
                        };
                    }
            }
            return ReportServices.Call(data, session, className, methodName, args);
        }
    }
}
