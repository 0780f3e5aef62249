using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using NetOffice.OfficeApi;
using NetOffice.Tools;
using Newtonsoft.Json.Linq;
using Talsarix.WebClient;
using Talsarix.WebClient.Http;
using WordAddInBase;
using WordAddInBase.Tree;
using Xunit;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Tests
{
    /// <summary>
    /// The in-process stand-in report server, started once for the test collection, and the tests'
    /// own settings folder: the add-in keeps its settings (LoginInfo.xml) under ApplicationData,
    /// which Mono takes from XDG_CONFIG_HOME, so no test changes the user's settings.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        private const string SettingsPrefix = "PelraVioTests-";
        private readonly string store = Path.Combine(Path.GetTempPath(), "ServerFixture-" + Guid.NewGuid().ToString("N"));

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void UseOwnSettings()
        {
            // One folder per test process, so runs side by side keep apart; those of ended runs go.
            foreach (string old in Directory.GetDirectories(Path.GetTempPath(), SettingsPrefix + "*"))
            {
                int pid;
                if (int.TryParse(Path.GetFileName(old).Substring(SettingsPrefix.Length), out pid) && !Running(pid))
                    Directory.Delete(old, true);
            }
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), SettingsPrefix + Process.GetCurrentProcess().Id));
        }

        private static bool Running(int pid)
        {
            try
            {
                return !Process.GetProcessById(pid).HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        public ServerFixture()
        {
            Server = new ReportServer.Server(ReportServer.Server.FreePort(), null, store);
            Server.Start();
            // A first connect under a cold runtime can outlast the add-in's one-second connection test.
            using (var client = new System.Net.Sockets.TcpClient())
                client.EndConnect(client.BeginConnect("127.0.0.1", Server.Port, null, null));
        }

        public ReportServer.Server Server { get; private set; }

        public void Dispose()
        {
            Server.Stop();
            Directory.Delete(store, true);
        }
    }

    [CollectionDefinition("ActionBaseHandler")]
    public class ActionBaseHandlerCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>
    /// Office's part for one add-in: the in-memory Word or PowerPoint, the add-in loaded through
    /// IDTExtensibility2, its ribbon (callbacks called by the names the ribbon XML gives) and the
    /// task-pane list. Every call records and closes the modal dialogs it shows (Dialogs).
    /// </summary>
    public sealed class AddinHost : IDisposable, IRibbonUI
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private AddinHost(object application, IDTExtensibility2 addin, ReportServer.Server server)
        {
            // As a user would in the settings: the server, user and password, saved for the add-in.
            AddinSettings.Instance.SaveServerInfo(new ServerInfo { serverURL = server.Url, userName = "admin", password = "admin123" }, true);
            Application = application;
            Addin = addin;
            Record(() =>
            {
                Array custom = new object[0];
                addin.OnConnection(application, ext_ConnectMode.ext_cm_Startup, addin, ref custom);
                Ribbon = new XmlDocument();
                Ribbon.LoadXml((string)Callback("GetCustomUI", "Microsoft.Document"));
                Callback(Ribbon.DocumentElement.GetAttribute("onLoad"), this);
                Callback("CTPFactoryAvailable", Panes);
                addin.OnStartupComplete(ref custom);
            });
        }

        /// <summary>Word with one new document, and the Word add-in loaded.</summary>
        public static AddinHost Word(ServerFixture fixture)
        {
            var word = new NetOffice.WordApi.Application();
            word.Documents.Add();
            return new AddinHost(word, new PelraVio.WordAddin(), fixture.Server);
        }

        /// <summary>PowerPoint with one presentation of one slide, selected, and the PowerPoint add-in loaded.</summary>
        public static AddinHost PowerPoint(ServerFixture fixture, string version = "16.0")
        {
            var ppt = new NetOffice.PowerPointApi.Application { Version = version };
            ppt.Presentations.Add().Slides.Add(1, NetOffice.PowerPointApi.Enums.PpSlideLayout.ppLayoutBlank).Select();
            return new AddinHost(ppt, new PelraVio.PowerPointAddin(), fixture.Server);
        }

        public object Application { get; private set; }
        public IDTExtensibility2 Addin { get; private set; }
        public XmlDocument Ribbon { get; private set; }
        public List<_CustomTaskPane> Panes { get; } = new List<_CustomTaskPane>();
        public List<string> Dialogs { get; } = new List<string>();
        /// <summary>The answer given to each dialog (a message box's button) unless OnDialog gives one.</summary>
        public DialogResult Answer { get; set; } = DialogResult.Cancel;
        /// <summary>Called with each dialog before it is answered: a test may fill it in and set its DialogResult.</summary>
        public Action<Form> OnDialog { get; set; }
        public int Invalidations { get; private set; }
        public string ActiveTab { get; private set; }
        public ActionBaseHandler Handler { get { return ActionBaseHandler.ThisActionHandler; } }

        /// <summary>The ids of the ribbon's controls.</summary>
        public IEnumerable<string> ControlIds
        {
            get { return Ribbon.SelectNodes("//*[@id]").Cast<XmlElement>().Select(e => e.GetAttribute("id")); }
        }

        /// <summary>
        /// Clicks an enabled button (a toggle button into the given state) and returns the texts
        /// of the dialogs the click showed.
        /// </summary>
        public List<string> Click(string id, bool pressed = true)
        {
            XmlElement control = Control(id);
            var ribbonControl = new RibbonControl(id);
            if (control.HasAttribute("getEnabled") && !(bool)Callback(control.GetAttribute("getEnabled"), ribbonControl))
                throw new InvalidOperationException(id + " is disabled");
            int shown = Dialogs.Count;
            Record(() =>
            {
                if (control.LocalName == "toggleButton")
                    Callback(control.GetAttribute("onAction"), ribbonControl, pressed);
                else
                    Callback(control.GetAttribute("onAction"), ribbonControl);
            });
            return Dialogs.Skip(shown).ToList();
        }

        /// <summary>The value of a get* callback (getEnabled, getPressed, getLabel...) for a control.</summary>
        public object Get(string id, string callback)
        {
            return Callback(Control(id).GetAttribute(callback), new RibbonControl(id));
        }

        /// <summary>
        /// The node of the pane's catalogue (import: of its import tree) at this path of texts,
        /// each node on the way opened as the user opens it (children load then).
        /// </summary>
        public AsyncTreeNode Node(bool import, params string[] path)
        {
            var pane = Handler.getResourcePane();
            TreeView tree = (TreeView)typeof(CatalogTree).GetField("treeView", Any).GetValue(import ? (CatalogTree)pane.importResourceCatalogTree : pane.systemCatalogTree);
            TreeNodeCollection nodes = tree.Nodes;
            AsyncTreeNode node = null;
            foreach (string text in path)
            {
                node = nodes.Cast<AsyncTreeNode>().Single(n => n.Text == text);
                node.Expand();
                nodes = node.Nodes;
            }
            return node;
        }

        /// <summary>
        /// Double-clicks a tree node (or right-clicks it and clicks that item of the tree's menu,
        /// which must be shown); returns the texts of the dialogs shown.
        /// </summary>
        public List<string> Insert(AsyncTreeNode node, TreeContextMenuCommand? command = null)
        {
            TreeView tree = node.TreeView;
            return Shown(() =>
            {
                tree.SelectedNode = node;
                if (command == null)
                    Raise(tree, "OnNodeMouseDoubleClick", new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 2, 0, 0));
                else
                {
                    node.EnsureVisible();
                    Raise(tree, "OnMouseClick", new MouseEventArgs(MouseButtons.Right, 1, node.Bounds.X + 2, node.Bounds.Y + 2, 0));
                    ToolStripItem item = tree.ContextMenuStrip.Items[command.ToString()];
                    Assert.True(item.Available, command + " is not in the menu");
                    Raise(tree.ContextMenuStrip, "OnItemClicked", new ToolStripItemClickedEventArgs(item));
                }
            });
        }

        /// <summary>Double-clicks a cell (0-based) of the pane's data grid, which a Pick-data item filled.</summary>
        public List<string> Pick(int row, int column)
        {
            var grid = (DataGridView)typeof(WordAddInBase.Resource.ResourcePane).GetField("dataGridView1", Any).GetValue(Handler.getResourcePane());
            return Shown(() => Raise(grid, "OnCellDoubleClick", new DataGridViewCellEventArgs(column, row)));
        }

        private List<string> Shown(Action action)
        {
            int shown = Dialogs.Count;
            Record(action);
            return Dialogs.Skip(shown).ToList();
        }

        private static void Raise(object control, string method, EventArgs e)
        {
            try
            {
                control.GetType().GetMethod(method, Any, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        private XmlElement Control(string id)
        {
            return Ribbon.SelectNodes("//*[@id]").Cast<XmlElement>().Single(e => e.GetAttribute("id") == id);
        }

        /// <summary>
        /// Gets behind the licence check: logs in through the add-in's own WebConnect to the
        /// stand-in server, then does what ActionBaseHandler.Login does once its check has passed
        /// (the stand-in server lists no add-in licence, so a real login never gets there).
        /// </summary>
        public void LogIn()
        {
            ActionBaseHandler handler = Handler;
            AddinWebConnect conn = handler.WebConnect;
            Assert.True(conn.TestServerConnect(1000) && conn.login());
            string[] licenses = new UserManagerService(conn).InvokeMethod<JObject>("getMyAccountInfo")["licenses"].ToObject<string[]>();
            handler.HasChartLicense = licenses.Contains("Chart");
            handler.HasMapLicense = licenses.Contains("Map");
            handler.HasAnalysisLicense = licenses.Contains("Analysis");
            handler.HasLicense = true;
            Record(() =>
            {
                conn.hasLogging = true;
                handler.OnUpateUI();
                var images = new CatalogElementImageCache();
                images.Cache(conn);
                typeof(ActionBaseHandler).GetProperty("CatalogElementImageCache").SetValue(handler, images);
                if (handler.CatalogElementCache == null)
                    typeof(ActionBaseHandler).GetProperty("CatalogElementCache").SetValue(handler, new CatalogElementCache());
                AddinSettings.Instance.UpdateServUrl(conn.getServerInfo().serverURL);
                handler.showCustomTaskPane();
                typeof(ActionBaseHandler).GetMethod("OnServerAction", Any).Invoke(handler, new object[] { new ServerActionEventArgs(ServerAction.Login, conn.getServerInfo()) });
            });
        }

        /// <summary>
        /// Runs action; each modal dialog it shows on this thread is recorded (a message box by its
        /// message, any other form by its title) and closed.
        /// </summary>
        public void Record(Action action)
        {
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (!form.Modal || !form.Visible || form.InvokeRequired || form.DialogResult != DialogResult.None)
                            continue;
                        FieldInfo text = form.GetType().GetField("msgbox_text", Any);
                        Dialogs.Add(text != null ? (string)text.GetValue(form) : form.Text);
                        OnDialog?.Invoke(form);
                        if (form.DialogResult == DialogResult.None)
                            form.DialogResult = Answer;
                    }
                };
                timer.Start();
                action();
            }
        }

        /// <summary>Calls the add-in's method of that name, as Office calls the ribbon's callbacks.</summary>
        public object Callback(string name, params object[] args)
        {
            MethodInfo method = Addin.GetType().GetMethods(Any).Single(m => m.Name == name && m.GetParameters().Length == args.Length);
            try
            {
                return method.Invoke(Addin, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        public void Dispose()
        {
            Array custom = new object[0];
            Record(() => Addin.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom));
            foreach (_CustomTaskPane pane in Panes.ToList())
                pane.Delete();
        }

        void IRibbonUI.Invalidate()
        {
            Invalidations++;
        }

        void IRibbonUI.ActivateTab(string controlID)
        {
            ActiveTab = controlID;
        }

        private class RibbonControl : IRibbonControl
        {
            public RibbonControl(string id)
            {
                Id = id;
            }

            public string Id { get; private set; }
        }
    }
}
