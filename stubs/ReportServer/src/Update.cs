// Stand-in for the report server's add-in update information (the real server cannot be had here).
// OfficeAddinConfig.xml names it as <AutoUpdate url="{server_url}/vision/officeaddin/update.xml"/>.
//
// GET /vision/officeaddin/update.xml answers, from server.json's update entry:
//   <?xml version="1.0" encoding="UTF-8"?>
//   <item>
//     <version>1.0.1.0</version>                      the version on offer (System.Version text)
//     <url>http://127.0.0.1:PORT/vision/officeaddin/FILE</url>   where to download it
//     <changelog>text</changelog>                     what changed
//   </item>
// An update is available when <version> is above the installed add-in's version.
// GET /vision/officeaddin/FILE sends the file on offer: a zip holding version.txt (product, version,
// changelog).
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace ReportServer
{
    public static class Update
    {
        public const string Path = "/vision/officeaddin/";

        public static void Handle(Server server, HttpListenerContext ctx)
        {
            JToken update = server.Data.ServerInfo["update"];
            string file = (string)update["file"];
            string name = ctx.Request.Url.AbsolutePath.Substring(Path.Length);
            if (name == "update.xml")
            {
                var xml = new XDocument(new XDeclaration("1.0", "UTF-8", null), new XElement("item",
                    new XElement("version", (string)update["version"]),
                    new XElement("url", server.Url + Path + file),
                    new XElement("changelog", (string)update["changelog"])));
                Server.SendText(ctx, 200, "text/xml", xml.Declaration + "\r\n" + xml);
            }
            else if (name == file)
            {
                var ms = new MemoryStream();
                using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                using (var writer = new StreamWriter(zip.CreateEntry("version.txt").Open(), Encoding.UTF8))
                {
                    writer.Write((string)update["product"] + " update\r\nversion " + update["version"] + "\r\n" + update["changelog"] + "\r\n");
                }
                Server.Send(ctx, 200, "application/zip", ms.ToArray());
            }
            else
            {
                Server.SendText(ctx, 404, "text/plain", "Not found: " + name);
            }
        }
    }
}
