/*
 * Hosts the add-in inside PowerPoint as a COM add-in: the constructor picks a UI culture from the
 * add-in settings or the thread's UI culture, and the connection handler applies that culture,
 * reads the host version and creates the Addin2007 implementation. Most ribbon callbacks are
 * passed on to that implementation, while the ribbon XML is localized here: text attributes are
 * moved into a dictionary and replaced with get* callbacks that read from it. Task panes are
 * queued until Office supplies its pane factory and are then created in one pass. The save
 * handlers sync presentations linked to a remote node, and the first login starts the auto-update
 * tool.
 */
using Microsoft.Win32;
using NLog;
using NLog.Config;
using NetOffice;
using NetOffice.Tools;
using Talsarix.Core;
using NetOffice.PowerPointApi;
using NetOffice.PowerPointApi.Tools;
using stdole;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using Talsarix.AutoUpdate;
using System.Globalization;
using System.Threading;
using WordAddInBase;
using Talsarix.WebClient;
using Talsarix.WebClient.Util;
namespace PelraVio
{
    [ProgId("PelraVio.PowerPointAddin"), Guid("BA9E9AD0-3283-48CB-981A-6532B7068692"), ComVisible(true), RegistryLocation(RegistrySaveLocation.LocalMachine), COMAddin("TalsarixPowerPointAddIn", "Talsarix PowerPoint插件", 3), CustomUI("PelraVio.Resource.RibbonUI.xml")]
    public class PowerPointAddin : NetOffice.PowerPointApi.Tools.COMAddin, ITaskPaneFactory
    {
        /// <summary>
        /// Passes the call to the RegTool singleton and returns its result.
        /// </summary>
        internal bool RegisterProduct()
        {
            return RegTool.Instance.Register();
        }

        public bool IsRegister
        {
            get
            {
                return RegTool.Instance.IsRegister;
            }
        }

        #region fields
        AddinBase _addInImpl;
        CultureInfo CurrentCultureInfo;
        /// <summary>
        /// Cache of Office built-in images, keyed by image id and then by requested size; filled
        /// lazily by GetMsoImage.
        /// </summary>
        Dictionary<string, List<Tuple<Size, Bitmap>>> imageCache = new Dictionary<string, List<Tuple<Size, Bitmap>>>();
        /// <summary>
        /// Relative HKCU path to PowerPoint add-in entries; AfterRegister appends the ProgId to it.
        /// </summary>
        readonly static string _addinOfficeRegistryKey = @"Software\Microsoft\Office\PowerPoint\AddIns\";
        static Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Stays at 9 until Addin_OnConnection parses the host's Application.Version; a failed
        /// parse sets it to 0. GetCustomUI and LoadCustomUIStrings choose the ribbon file by it.
        /// </summary>
        double version = 9;
        /// <summary>
        /// Lets the LOGIN handler start the auto-update tool only once per add-in instance.
        /// </summary>
        bool _isFirstLogin = true;
        #endregion

        #region Ctor
        public PowerPointAddin()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            // An empty or "default" setting follows the thread's UI culture; otherwise the stored
            // value decides. Only "zh-TW" (mapped to zh-Hant) and "en" set a culture; any other
            // value leaves CurrentCultureInfo null, which selects the ribbon files with no culture
            // suffix.
            string lang = AddinSettings.Instance.Language;
            if (string.IsNullOrEmpty(lang) || lang == "default")
            {
                if (Thread.CurrentThread.CurrentUICulture.Name == "zh-TW")
                {
                    CurrentCultureInfo = new CultureInfo("zh-Hant");
                    AutoUpdateTool.Culture = CurrentCultureInfo;
                }
                else if (Thread.CurrentThread.CurrentUICulture.Name == "en")
                {
                    CurrentCultureInfo = new CultureInfo("en");
                    AutoUpdateTool.Culture = CurrentCultureInfo;
                }
            }
            else
            {
                if (lang == "zh-TW")
                {
                    CurrentCultureInfo = new CultureInfo("zh-Hant");
                    AutoUpdateTool.Culture = CurrentCultureInfo;
                }
                else if (lang == "en")
                {
                    CurrentCultureInfo = new CultureInfo("en");
                    AutoUpdateTool.Culture = CurrentCultureInfo;
                }
            }
            base.OnStartupComplete += new OnStartupCompleteEventHandler(Addin_OnStartupComplete);
            base.OnConnection += new OnConnectionEventHandler(Addin_OnConnection);
            base.OnDisconnection += new OnDisconnectionEventHandler(Addin_OnDisconnection);
            // Exposes this instance through the static ThisAddin property for code that has no
            // reference to it.
            ThisAddin = this;

            LogConfigUtil.Config("PowerPointAddin.NLog.config");

            AddinCommon.Config();
            ResourceService.LanguageChanged += new EventHandler(ResourceService_LanguageChanged);
        }

        void ResourceService_LanguageChanged(object sender, EventArgs e)
        {
            // The ribbon's texts follow the new language, and the ribbon asks for them again.
            CurrentCultureInfo = ResourceService.Language.Length > 0 ? new CultureInfo(ResourceService.Language) : null;
            AutoUpdateTool.Culture = CurrentCultureInfo;
            LoadCustomUIStrings();
            if (RibbionUi != null)
                RibbionUi.Invalidate();
        }
        public static PowerPointAddin ThisAddin
        {
            get;
            set;
        }

        /// <summary>
        /// Returns an Office built-in image as a Bitmap, calling the host only when this id and
        /// size have not been fetched yet. Example: ("FileSave", 16x16) then ("FileSave", 32x32)
        /// makes two host calls and stores two entries under one key; a repeat of either size
        /// returns the stored Bitmap.
        /// </summary>
        internal Bitmap GetMsoImage(string id, Size size)
        {
            List<Tuple<Size, Bitmap>> sizedImages = null;
            if (!imageCache.TryGetValue(id, out sizedImages))
            {
                sizedImages = new List<Tuple<Size, Bitmap>>();
                imageCache.Add(id, sizedImages);
            }
            int i = 0;
            for (; i < sizedImages.Count; i++)
            {
                if (sizedImages[i].Item1 == size)
                    break;
            }
            if (i != sizedImages.Count)
            {
                return sizedImages[i].Item2;
            }

            // Late-bound call to CommandBars.GetImageMso with the id and pixel size. A null result
            // is not cached, so the next request for that size asks the host again.
            var images = Invoker.SingleMethodReturn(Application.CommandBars, "GetImageMso", new object[] { id, size.Width, size.Height });

            if (images != null)
            {
                var image = OleCreateConverter.PictureDispToImage(images as IPictureDisp);
                sizedImages.Add(Tuple.Create(size, image));

                // The picture has already been converted to a Bitmap, so the COM reference is
                // released here.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(images);
                return image;
            }
            return null;
        }

        /// <summary>
        /// Before Office has supplied the pane factory, the pane is only queued in TaskPanes, and
        /// the queued entry is returned; CTPFactoryAvailable creates it later. After that, the pane
        /// is created at once and its content is connected if it implements ITaskPane. Any
        /// exception goes to the shared handler and the method returns null.
        /// </summary>
        public object AddCustomTaskPane(Type ctrlType, string title, object parentWindow)
        {
            try
            {
                if (TaskPaneFactory == null)
                {
                    TaskPanes.Add(ctrlType, title);
                    return TaskPanes[TaskPanes.Count - 1];
                }
                else
                {
                    var customTaskPane = (NetOffice.OfficeApi.CustomTaskPane)TaskPaneFactory.CreateCTP(ctrlType.FullName, title, parentWindow);
                    var taskPane = customTaskPane.ContentControl as ITaskPane;
                    if (taskPane != null)
                    {
                        TaskPaneInstances.Add(taskPane);
                        taskPane.OnConnection(Application, new object[] { });
                    }
                    return customTaskPane;
                }
            }
            catch (Exception ex)
            {
                ExceptionUtil.Application_ThreadException(this, new System.Threading.ThreadExceptionEventArgs(ex));
            }
            return null;
        }

        public void RemoveCustomTaskPane(NetOffice.OfficeApi.CustomTaskPane pane)
        {
            pane.Delete();
        }

        /// <summary>
        /// Office calls this with its pane factory. Each pane queued by AddCustomTaskPane is
        /// created, marked loaded and connected. Property values set while the pane was only queued
        /// are then applied to the real pane by reflection. Title is skipped because CreateCTP
        /// already received it.
        /// </summary>
        public override void CTPFactoryAvailable(object CTPFactoryInst)
        {
            try
            {
                if (CTPFactoryInst != null)
                {
                    base.TaskPaneFactory = new NetOffice.OfficeApi.ICTPFactory(Application, CTPFactoryInst);
                    foreach (NetOffice.OfficeApi.Tools.TaskPaneInfo entry in TaskPanes)
                    {
                        var title = entry.Title;
                        var taskPaneView = TaskPaneFactory.CreateCTP(entry.Type.FullName, title);
                        entry.Pane = taskPaneView;
                        entry.IsLoaded = true;
                        var taskPane = taskPaneView.ContentControl as ITaskPane;
                        if (taskPane != null)
                        {
                            TaskPaneInstances.Add(taskPane);
                            taskPane.OnConnection(Application, new object[] { });
                        }
                        foreach (var changedPropertyEntry in entry.ChangedProperties)
                        {
                            if (changedPropertyEntry.Key != "Title")
                                taskPaneView.GetType().InvokeMember(changedPropertyEntry.Key, System.Reflection.BindingFlags.SetProperty, null, taskPaneView, new object[] { changedPropertyEntry.Value });
                        }
                        // The active presentation is passed only when a window is open; otherwise
                        // null is passed.
                        _addInImpl.OnPaneCreated(taskPaneView as NetOffice.OfficeApi.CustomTaskPane, Application.Windows.Count > 0 ? Application.ActivePresentation : null);
                    }
                }
            }
            catch (Exception exception)
            {
                DebugConsole.WriteException(exception);
                RaiseErrorHandlerMethod(ErrorMethodKind.CTPFactoryAvailable, exception);
            }
        }

        /// <summary>
        /// Finds the method registered on this type as the error handler and calls it with the
        /// failing step and the exception; nothing happens if none is registered.
        /// </summary>
        private void RaiseErrorHandlerMethod(ErrorMethodKind methodKind, Exception exception)
        {
            var method = AttributeHelper.GetRegisterErrorMethod(this.GetType());
            if (method != null)
                method.Invoke(this, new object[] { methodKind, exception });
        }

        public new NetOffice.PowerPointApi.Application Application
        {
            get { return base.Application; }
        }

        public new NetOffice.OfficeApi.ICTPFactory TaskPaneFactory
        {
            get { return base.TaskPaneFactory; }
        }

        public new List<ITaskPane> TaskPaneInstances
        {
            get { return base.TaskPaneInstances; }
        }

        public new NetOffice.OfficeApi.Tools.CustomTaskPaneCollection TaskPanes
        {
            get { return base.TaskPanes; }
        }
        #endregion

        #region 事件
        public NetOffice.OfficeApi.IRibbonUI RibbionUi { get; set; }

        private void Addin_OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom)
        {
            // A culture chosen in the constructor is applied to both the UI culture and the
            // formatting culture of the thread that runs the add-in's callbacks.
            if (CurrentCultureInfo != null)
            {
                Thread.CurrentThread.CurrentUICulture = CurrentCultureInfo;
                Thread.CurrentThread.CurrentCulture = CurrentCultureInfo;
            }
            ExceptionUtil.InstallHandler();
            if (_addInImpl == null)
            {
                // On hosts whose version is 11 or lower, no implementation is created and the
                // method returns before any events are hooked, so the other handlers that check
                // _addInImpl for null do nothing.
                double.TryParse(this.Application.Version, out version);
                if (version <= 11)
                {
                    return;
                }
                _addInImpl = new Addin2007(this);
            }
            ActionBaseHandler.ThisActionHandler.ServerActionEvent += new EventHandler<ServerActionEventArgs>(ThisActionHandler_ServerActionEvent);
            _addInImpl.OnConnection(Application, ConnectMode, AddInInst, ref custom);
            this.Application.PresentationBeforeSaveEvent += new Application_PresentationBeforeSaveEventHandler(Application_PresentationBeforeSaveEvent);
            this.Application.PresentationSaveEvent += new Application_PresentationSaveEventHandler(Application_PresentationSaveEvent);
        }

        /// <summary>
        /// After a save, the presentation is uploaded through doSaveDoc, but only when a user is
        /// logged in, the file format passes the check, no save is already running and the document
        /// is linked to a remote node.
        /// </summary>
        public void Application_PresentationSaveEvent(Presentation Pres)
        {
            ActionBaseHandler handler = ActionBaseHandler.ThisActionHandler;
            if (!handler.WebConnect.hasLogging)
                return;

            if (!handler.CheckFileFormat())
                return;
            if (handler.Saving)
                return;
            if (!string.IsNullOrEmpty(handler.CurrentDoc.RemoteFileNodeId))
                handler.doSaveDoc();
        }

        /// <summary>
        /// Before a save, RemoveMissingResources runs under the same four conditions as the upload
        /// after the save.
        /// </summary>
        public void Application_PresentationBeforeSaveEvent(Presentation Pres, ref bool Cancel)
        {
            ActionBaseHandler handler = ActionBaseHandler.ThisActionHandler;
            if (!handler.WebConnect.hasLogging)
                return;

            if (string.IsNullOrEmpty(handler.CurrentDoc.RemoteFileNodeId))
                return;
            if (!handler.CheckFileFormat())
                return;
            if (handler.Saving)
                return;
            handler.RemoveMissingResources();
        }

        void ThisActionHandler_ServerActionEvent(object sender, ServerActionEventArgs e)
        {
            // Only the first LOGIN action starts AutoUpdateTool; the flag then stops later logins
            // from starting it again.
            if (e.Action == Talsarix.WebClient.ServerAction.LOGIN && _isFirstLogin)
            {
                AutoUpdateTool.Init();
                _isFirstLogin = false;
            }
        }

        private void Addin_OnStartupComplete(ref Array custom)
        {
            if (_addInImpl == null)
                return;
            _addInImpl.CreateUserInterface();
        }
        private void Addin_OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom)
        {
            if (_addInImpl == null)
                return;
            // A new delegate with the same target and method removes the one added in
            // Addin_OnConnection.
            ActionBaseHandler.ThisActionHandler.ServerActionEvent -= new EventHandler<ServerActionEventArgs>(ThisActionHandler_ServerActionEvent);
            try
            {
                _addInImpl.RemoveUserInterface();
                ExceptionUtil.UninstallHandler();
            }
            catch (Exception exception)
            {
                ExceptionUtil.Application_ThreadException(this, new System.Threading.ThreadExceptionEventArgs(exception));
            }
        }

        /// <summary>
        /// Registration hook run before and after COM registration. When the add-in registers under
        /// LocalMachine, it deletes any per-user entry for the same ProgId under HKCU. On a 64-bit
        /// process it also deletes the entry in the 64-bit registry view. A missing key is ignored
        /// because the throw flag is false, and other errors are only logged.
        /// </summary>
        [RegisterFunction(RegisterMode.CallBeforeAndAfter)]
        static void AfterRegister(Type type, RegisterMode m)
        {
            if (m == RegisterMode.CallBeforeAndAfter)
            {
                try
                {
                    RegistryLocationAttribute attr = AttributeHelper.GetRegistryLocationAttribute(type);
                    ProgIdAttribute pg = AttributeHelper.GetProgIDAttribute(type);
                    if (attr.Value == RegistrySaveLocation.LocalMachine)
                    {
                        Registry.CurrentUser.DeleteSubKey(_addinOfficeRegistryKey + pg.Value, false);
                        if (IntPtr.Size == 8)
                        {//64系统删除 Regristry64Key
                            RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                            key.DeleteSubKey(_addinOfficeRegistryKey + pg.Value, false);
                        }
                    }

                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }
        #endregion

        #region Office接口实现
        public IPictureDisp OnGetImage(string resName)
        {
            return ResourceUtil.GetImageAsIPictureDisp(resName);
        }
        /// <summary>
        /// Returns false for every control bound to this callback, so those controls are always
        /// hidden.
        /// </summary>
        public bool OnGetVisible(NetOffice.OfficeApi.IRibbonControl control)
        {
            return false;
        }

        public void OnAction(NetOffice.OfficeApi.IRibbonControl control)
        {
            try
            {
                _addInImpl.OnAction(control);
            }
            catch (Exception exception)
            {
                ExceptionUtil.Application_ThreadException(this, new System.Threading.ThreadExceptionEventArgs(exception));
            }
        }

        public bool OnGetEnabled(NetOffice.OfficeApi.IRibbonControl control)
        {
            return _addInImpl.OnGetEnabled(control);
        }

        public void OnPressedAction(NetOffice.OfficeApi.IRibbonControl control, bool pressed)
        {
            try
            {
                _addInImpl.OnPressedAction(control, pressed);
            }
            catch (Exception exception)
            {
                ExceptionUtil.Application_ThreadException(this, new System.Threading.ThreadExceptionEventArgs(exception));
            }
        }

        /// <summary>
        /// If the implementation throws, the error goes to the shared handler and the control is
        /// shown as not pressed.
        /// </summary>
        public bool OnGetPressed(NetOffice.OfficeApi.IRibbonControl control)
        {
            try
            {
                return _addInImpl.OnGetPressed(control);
            }
            catch (Exception exception)
            {
                ExceptionUtil.Application_ThreadException(this, new System.Threading.ThreadExceptionEventArgs(exception));
                return false;
            }
        }

        /// <summary>
        /// Stores the ribbon so that a language change can call Invalidate on it.
        /// </summary>
        public void OnRibbonLoaded(NetOffice.OfficeApi.IRibbonUI ribbon)
        {
            RibbionUi = ribbon;
        }

        /// <summary>
        /// Reads an embedded resource of this assembly as text and throws IOException when no
        /// resource has that name.
        /// </summary>
        string ReadRessourceFile(string fileName)
        {
            var Stream = this.Type.Assembly.GetManifestResourceStream(fileName);
            if (Stream == null)
                throw new System.IO.IOException("Error accessing resource Stream.");

            var SReader = new System.IO.StreamReader(Stream);

            if (SReader == null)
                throw new System.IO.IOException("Error accessing resource File.");

            string Contents = SReader.ReadToEnd();
            Stream.Close();
            SReader.Close();
            return Contents;
        }

        /// <summary>
        /// Returns the ribbon XML for the host. Version 15 or above uses RibbonUI2013, earlier
        /// versions use RibbonUI, and a chosen culture adds a suffix. Example: "RibbonUI2013.xml"
        /// with culture "en" keeps "RibbonUI2013." and becomes "RibbonUI2013.en.xml"; with zh-Hant
        /// it becomes "RibbonUI2013.zh-Hant.xml". Any failure is reported and an empty string is
        /// returned.
        /// </summary>
        public override string GetCustomUI(string RibbonID)
        {
            string resourceName = null;
            if (version >= 15)
                resourceName = "RibbonUI2013.xml";
            else
                resourceName = "RibbonUI.xml";
            string customUI;
            if (CurrentCultureInfo != null)
            {
                var cultureName = CurrentCultureInfo.Name;
                resourceName = resourceName.Substring(0, resourceName.LastIndexOf('.') + 1) + cultureName + ".xml";
            }

            try
            {
                XmlDocument doc = new XmlDocument();

                resourceName = ResourceService.GetFilePath(resourceName);
                if (version > 12)
                    doc.Load(resourceName);
                else
                {
                    // For version 12 and below, the 2009 customUI namespace is replaced by the
                    // 2006 one and the last contextMenus block is cut out. The text must contain
                    // that block; otherwise LastIndexOf gives -1, Substring throws, and the catch
                    // returns an empty string.
                    customUI = System.IO.File.ReadAllText(resourceName, System.Text.Encoding.UTF8);
                    customUI = customUI.Replace(@"http://schemas.microsoft.com/office/2009/07/customui", @"http://schemas.microsoft.com/office/2006/01/customui");
                    var start = customUI.LastIndexOf("<contextMenus>");
                    var end = customUI.LastIndexOf("</contextMenus>") + "</contextMenus>".Length;
                    customUI = customUI.Substring(0, start) + customUI.Substring(end);
                    doc.LoadXml(customUI);
                }
                // Passing true strips the static text attributes from the returned XML so that the
                // get* callbacks supply the text.
                ParseCustomUIStrings(doc, true);
                LoadCustomUIStrings();
                return doc.OuterXml;
            }
            catch (Exception ex)
            {
                DebugConsole.WriteException(ex);
                RaiseErrorHandlerMethod(ErrorMethodKind.GetCustomUI, ex);
                return string.Empty;
            }
        }
        /// <summary>
        /// Rebuilds the string dictionary from the ribbon file for the current version and culture,
        /// using the same naming rule as GetCustomUI. The document is read only for its strings
        /// (createUI false) and is then discarded. Errors from loading the file are not caught
        /// here.
        /// </summary>
        void LoadCustomUIStrings()
        {
            string resourceName = null;
            string fnameBegin = null;
            if (version >= 15)
                fnameBegin = "RibbonUI2013";
            else
                fnameBegin = "RibbonUI";
            if (CurrentCultureInfo != null)
            {
                var cultureName = CurrentCultureInfo.Name;
                resourceName = fnameBegin + "." + cultureName + ".xml";
            }
            else
                resourceName = fnameBegin + ".xml";
            XmlDocument doc = new XmlDocument();

            resourceName = ResourceService.GetFilePath(resourceName);
            doc.Load(resourceName);
            ParseCustomUIStrings(doc, false);
        }
        Dictionary<string, string> _customUIDict = new Dictionary<string, string>();
        /// <summary>
        /// Binds the prefix "ns" to the root element's namespace, so the XPath works with both the
        /// 2006 and the 2009 customUI namespace. It selects groups, buttons, toggle buttons, check
        /// boxes, galleries, combo boxes, menus and menu separators at any depth. The dictionary is
        /// cleared first, so it holds only the strings of this document.
        /// </summary>
        void ParseCustomUIStrings(XmlDocument doc, bool createUI)
        {
            _customUIDict.Clear();
            XmlNamespaceManager nsMgr = new XmlNamespaceManager(doc.NameTable);
            nsMgr.AddNamespace("ns", doc.DocumentElement.NamespaceURI);
            XmlNodeList nodeList = doc.DocumentElement.SelectNodes(
                "//ns:group|//ns:button|//ns:toggleButton|//ns:checkBox|//ns:gallery|//ns:comboBox|//ns:menu|"
                + "//ns:menuSeparator", nsMgr);
            if (nodeList != null)
            {
                foreach (XmlElement element in nodeList)
                {
                    var id = element.GetAttribute("id");
                    ParseElement(createUI, element, id);
                }
            }
        }

        /// <summary>
        /// For each of title, label, screentip, supertip and description that has a value, stores
        /// the text under "id.attribute" and points the matching get* attribute at its callback.
        /// Example: a button with id "btnSave" and label "Save" stores "btnSave.label" → "Save" and
        /// gets getLabel="OnGetLabel". When createUI is true, the static attribute is removed,
        /// because ribbon XML does not allow an attribute together with its get* form. Two elements
        /// with the same id and attribute make Add throw.
        /// </summary>
        private void ParseElement(bool createUI, XmlElement n, string id)
        {
            var title = n.GetAttribute("title");
            if (!string.IsNullOrEmpty(title))
            {
                if (createUI)
                {
                    n.RemoveAttribute("title");
                }
                _customUIDict.Add(id + ".title", title);
                n.SetAttribute("getTitle", "OnGetTitle");
            }
            var label = n.GetAttribute("label");
            if (!string.IsNullOrEmpty(label))
            {
                if (createUI)
                {
                    n.RemoveAttribute("label");
                }
                _customUIDict.Add(id + ".label", label);
                n.SetAttribute("getLabel", "OnGetLabel");
            }
            var screentip = n.GetAttribute("screentip");
            if (!string.IsNullOrEmpty(screentip))
            {
                if (createUI)
                {
                    n.RemoveAttribute("screentip");
                }
                _customUIDict.Add(id + ".screentip", screentip);
                n.SetAttribute("getScreentip", "OnGetScreentip");
            }
            var supertip = n.GetAttribute("supertip");
            if (!string.IsNullOrEmpty(supertip))
            {
                if (createUI)
                {
                    n.RemoveAttribute("supertip");
                }
                _customUIDict.Add(id + ".supertip", supertip);
                n.SetAttribute("getSupertip", "OnGetSupertip");
            }
            var desc = n.GetAttribute("description");
            if (!string.IsNullOrEmpty(desc))
            {
                if (createUI)
                {
                    n.RemoveAttribute("description");
                }
                _customUIDict.Add(id + ".description", desc);
                n.SetAttribute("getDescription", "OnGetDescription");
            }
        }
        /// <summary>
        /// The five getters answer the callbacks set in ParseElement by looking up the control's Id
        /// plus the attribute suffix in the current dictionary.
        /// </summary>
        public string OnGetTitle(NetOffice.OfficeApi.IRibbonControl control)
        {
            string title = string.Empty;
            _customUIDict.TryGetValue(control.Id + ".title", out title);
            return title;
        }
        public string OnGetLabel(NetOffice.OfficeApi.IRibbonControl control)
        {
            string label = string.Empty;
            _customUIDict.TryGetValue(control.Id + ".label", out label);
            return label;
        }
        public string OnGetScreentip(NetOffice.OfficeApi.IRibbonControl control)
        {
            string screentip = string.Empty;
            _customUIDict.TryGetValue(control.Id + ".screentip", out screentip);
            return screentip;
        }
        public string OnGetSupertip(NetOffice.OfficeApi.IRibbonControl control)
        {
            string supertip = string.Empty;
            _customUIDict.TryGetValue(control.Id + ".supertip", out supertip);
            return supertip;
        }
        public string OnGetDescription(NetOffice.OfficeApi.IRibbonControl control)
        {
            string description = string.Empty;
            _customUIDict.TryGetValue(control.Id + ".description", out description);
            return description;
        }
        #endregion
    }
}
