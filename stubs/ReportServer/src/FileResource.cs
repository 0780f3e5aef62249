// Stand-in for the report server's FileResource servlet (the real server cannot be had here):
// GET ?resId= sends a document kept in the catalogue; POST ?op=CREATE|EDIT&resType= takes the
// multipart upload (_file, _fileName, _fileAlias, _fileDesc, _pResID or _resID, _fileSetting) and keeps
// it. The reply page names the document's id in single quotes; a refusal is the page's
// "var obj={title,msg};" message.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ReportServer
{
    public static class FileResource
    {
        private static readonly string[] FolderTypes = { "PROJECT", "FOLDER", "MY_SPACE", "MY_SELF_SPACE" };

        public static void Handle(Server server, HttpListenerContext ctx, Session session)
        {
            DataStore data = server.Data;
            if (ctx.Request.HttpMethod == "GET")
            {
                JObject e = session.User == null ? null : data.Get(ctx.Request.QueryString["resId"], session.User);
                if (e == null || e["document"] == null || !File.Exists(data.FilePath((string)e["id"])))
                {
                    Server.SendText(ctx, session.User == null ? 403 : 404, "text/plain", "No document " + ctx.Request.QueryString["resId"]);
                    return;
                }
                string orgname = (string)e["document"]["orgname"];
                ctx.Response.AddHeader("Content-Disposition", "attachment; filename=\"" + Uri.EscapeDataString(orgname) + "\"");
                Server.Send(ctx, 200, ContentType(orgname), File.ReadAllBytes(data.FilePath((string)e["id"])));
                return;
            }
            var parts = Server.ParseMultipart(Server.ReadBody(ctx.Request), ctx.Request.ContentType);
            Func<string, string> field = k => parts.ContainsKey(k) ? Encoding.UTF8.GetString(parts[k].Value) : null;
            string op = ctx.Request.QueryString["op"];
            string name = field("_fileName");
            JObject element;
            if (session.User == null)
            {
                Refuse(ctx, "Not logged in.");
                return;
            }
            if (!parts.ContainsKey("_file") || string.IsNullOrEmpty(name))
            {
                Refuse(ctx, "The upload names no file.");
                return;
            }
            if (op == "CREATE")
            {
                string pid = field("_pResID");
                JObject parent = data.Get(pid, session.User);
                if (parent == null || !FolderTypes.Contains((string)parent["type"]))
                {
                    Refuse(ctx, "No folder " + pid + ".");
                    return;
                }
                if (data.Children(pid, session.User).Any(c => (string)c["name"] == name))
                {
                    Refuse(ctx, "The name " + name + " is already used in " + parent["alias"] + ".");
                    return;
                }
                element = new JObject
                {
                    ["id"] = DataStore.NewId(),
                    ["pid"] = pid,
                    ["type"] = "RPT_REPORT",
                    ["author"] = session.User,
                    ["createdDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    ["document"] = new JObject(),
                };
            }
            else if (op == "EDIT")
            {
                element = data.Get(field("_resID"), session.User);
                if (element == null || element["document"] == null)
                {
                    Refuse(ctx, "No document " + field("_resID") + ".");
                    return;
                }
                element = (JObject)element.DeepClone();
            }
            else
            {
                Refuse(ctx, "Unknown operation " + op + ".");
                return;
            }
            string ext = Path.GetExtension(parts["_file"].Key).ToLowerInvariant();
            element["name"] = name;
            element["alias"] = string.IsNullOrEmpty(field("_fileAlias")) ? name : field("_fileAlias");
            if (field("_fileDesc") != null)
            {
                element["desc"] = field("_fileDesc");
            }
            element["extended"] = new JObject { ["customImage"] = ext.TrimStart('.') + ".png" }.ToString(Formatting.None);
            element["document"]["orgname"] = name + ext;
            element["document"]["setting"] = field("_fileSetting");
            element["document"]["resType"] = ctx.Request.QueryString["resType"];
            data.Save(element, parts["_file"].Value);
            Server.SendText(ctx, 200, "text/html", "<html><body><script type=\"text/javascript\">parent.onFileSaved('" + element["id"] + "');</script></body></html>");
        }

        private static void Refuse(HttpListenerContext ctx, string msg)
        {
            string obj = new JObject { ["title"] = "Save", ["msg"] = msg }.ToString(Formatting.None);
            Server.SendText(ctx, 200, "text/html", "<html><body><script type=\"text/javascript\">var obj=" + obj + ";if(parent.dialog){parent.dialog(obj);}</script></body></html>");
        }

        private static string ContentType(string fileName)
        {
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".docx": return "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
                case ".pptx": return "application/vnd.openxmlformats-officedocument.presentationml.presentation";
                case ".doc": return "application/msword";
                case ".ppt": return "application/vnd.ms-powerpoint";
                default: return "application/octet-stream";
            }
        }
    }
}
