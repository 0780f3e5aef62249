/*
 * Runs the web client's session, catalogue and document calls against a ReportServer.Server that
 * each test starts on a free port and stops afterwards. xUnit builds a new instance for every
 * test, so the constructor and Dispose give each test its own server and its own temporary store
 * folder, deleted with its contents. Connect only sets the address and credentials, and each test
 * logs in itself.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Talsarix.WebClient;
using Talsarix.WebClient.Http;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The web client's session, catalogue and document calls, made against the stand-in report
    /// server started in this process.
    /// </summary>
    public class ReportServerTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form is 32 hex digits without hyphens, so concurrent instances do not
        /// share a folder.
        /// </summary>
        private readonly string store = Path.Combine(Path.GetTempPath(), "ReportServerTests-" + Guid.NewGuid().ToString("N"));
        private readonly ReportServer.Server server;

        public ReportServerTests()
        {
            server = new ReportServer.Server(ReportServer.Server.FreePort(), null, store);
            server.Start();
        }

        public void Dispose()
        {
            server.Stop();
            Directory.Delete(store, true);
        }

        private WebConnect Connect(string password = "admin123")
        {
            var conn = new WebConnect();
            conn.updateServerInfo(new ServerInfo { serverURL = server.Url, userName = "admin", password = password });
            return conn;
        }

        [Fact]
        public void LogsInAndOut()
        {
            // A wrong password makes login return false instead of throwing.
            Assert.False(Connect("wrong").login());
            WebConnect conn = Connect();
            Assert.True(conn.TestServerConnect(1000));
            Assert.True(conn.login());
            Assert.True(conn.isLogged());
            Assert.False(conn.isNeedEnforceChangePassword());
            Assert.True(conn.logout());
            Assert.False(conn.isLogged());
        }

        [Fact]
        public void ListsTheCatalogue()
        {
            WebConnect conn = Connect();
            conn.login();
            var catalog = new CatalogService(conn);
            ICatalogElement project = catalog.getRootElements().Single(e => e.type == "PROJECT");
            ICatalogElement[] folders = catalog.getChildElements(project.id);
            Assert.All(folders, f => Assert.Equal("FOLDER", f.type));
            // Gathers the types of every grandchild of the project and sorts them. The check
            // therefore holds whatever order the server lists them in, and it demands exactly one
            // element of each type.
            string[] types = folders.SelectMany(f => catalog.getChildElements(f.id)).Select(e => e.type).OrderBy(t => t).ToArray();
            Assert.Equal(new[] { "DashboardChart", "DashboardMap", "EXCELREPORT", "GRID", "HYPERLINK", "PARAMREPORT", "QUERY", "WORDREPORT" }, types);
            Assert.Equal(project.alias, catalog.getCatalogElementById(project.id).alias);
        }

        [Fact]
        public void UploadsAndDownloadsADocument()
        {
            WebConnect conn = Connect();
            conn.login();
            ICatalogElement space = new CatalogService(conn).getRootElements().Single(e => e.type == "MY_SELF_SPACE");
            // 5000 bytes of i*7 cut to a byte by the cast; for example, i=37 gives 259, stored as
            // 3. The shifting pattern catches a truncated or reordered transfer.
            byte[] bytes = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
            var fields = new NameValueCollection { { "_fileName", "Upload" }, { "_fileAlias", "Upload" }, { "_fileDesc", "" }, { "_pResID", space.id }, { "_fileSetting", "<settings/>" } };
            // The part is sent as "Upload.docx" although the fields name it "Upload"; the orgname
            // check below shows the server keeps the part's file name.
            string resp = RemoteInvoker.postMultipartData(conn.CookieContainer, server.Url + "/vision/FileResource?op=CREATE&resType=COM_EXCEL_2007_FILE", "_file", "Upload.docx", new MemoryStream(bytes), fields);
            string id = new Regex("'(I[0-9a-zA-Z]{32,})'").Match(resp).Groups[1].Value;

            JObject resource = RemoteInvoker.InvokeMethod<JObject>(conn, "UrlLinkService", "getFileResource", new JArray(id));
            Assert.Equal("Upload.docx", resource.Value<string>("orgname"));
            Assert.Equal("<settings/>", resource.Value<string>("setting"));
            var download = new MemoryStream();
            RemoteInvoker.InvokeBIOfficeDownload(conn.CookieContainer, server.Url + "/vision/FileResource?resId=" + id + "&resType=COM_EXCEL_2007_FILE", "GET", download);
            Assert.Equal(bytes, download.ToArray());
            // The new resource also appears among the children of the personal space it was filed
            // under.
            Assert.Contains(new CatalogService(conn).getChildElements(space.id), e => e.id == id);
        }

        [Fact]
        public void SendsALargeCallAsMultipart()
        {
            WebConnect conn = Connect();
            conn.login();
            var catalog = new CatalogService(conn);
            ICatalogElement space = catalog.getRootElements().Single(e => e.type == "MY_SELF_SPACE");
            // A 600,000-character description makes the createFolder call large, and it must come
            // back unchanged.
            string desc = new string('x', 600000);
            ICatalogElement folder = catalog.createFolder(space.id, "Large", "Large", desc, "MY_SELF_SPACE", false);
            Assert.Equal(desc, catalog.getCatalogElementById(folder.id).desc);
        }

        [Fact]
        public void AccountInfoHoldsNoPluginLicence()
        {
            WebConnect conn = Connect();
            conn.login();
            JObject info = conn.userService.InvokeMethod<JObject>("getMyAccountInfo");
            string[] licenses = info["licenses"].ToObject<string[]>();
            // None of the four plugin licences may be present, while the function list still
            // grants the custom office report.
            Assert.Empty(licenses.Intersect(new[] { "WordPlugin", "PowerPointPlugin", "RegisteredWord", "RegisteredPowerPoint" }));
            Assert.Contains("CUSTOM_DISPLAYCUSTOM_OFFICEREPORT", info["allFunctionsOfCurrentUser"].Select(f => (string)f["id"]));
        }
    }
}
