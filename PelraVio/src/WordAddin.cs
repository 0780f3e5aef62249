/*
 * Hosts the Word COM add-in. It chooses a UI culture from settings, hooks Office lifecycle events
 * and forwards ribbon callbacks and connection events to an AddinBase implementation that is
 * created on connection. The ribbon XML is chosen by Word version and culture, and its static
 * texts are moved into a dictionary that the OnGet* callbacks serve, so a language change only
 * refills that dictionary and invalidates the ribbon. Task panes requested before Office supplies
 * the pane factory are queued and created later in CTPFactoryAvailable. Plain saves of documents
 * linked to a remote node are intercepted: Word's save is cancelled, the file is saved locally and
 * then handed to the shared action handler for upload.
 */
using NLog;
using NetOffice;
using NetOffice.Tools;
using Talsarix.Core;
using Talsarix.WebClient;
using Talsarix.WebClient.Util;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using WordAddInBase;
using stdole;
using System.Drawing;

namespace PelraVio
{
  /// <summary>
  /// Exposed to COM under the ProgId and Guid below and registered under the local machine hive;
  /// Office activates it and then drives it through the lifecycle events hooked in the constructor
  /// and the ribbon callbacks named in the custom UI XML.
  /// </summary>
  [ComVisible(true)]
  [COMAddin("PelraVio", "Talsarix Word插件", 3)]
  [ProgId("PelraVio.WordAddin")]
  [Guid("ED50286F-AE4A-4076-80C3-5E4066CB6CF1")]
  [RegistryLocation(RegistrySaveLocation.LocalMachine)]
  public class WordAddin : NetOffice.WordApi.Tools.COMAddin, ITaskPaneFactory
  {
    /// <summary>
    /// Created in Addin_OnConnection and left null when Word's version is 11 or lower; startup,
    /// disconnection, task pane creation and most ribbon callbacks forward to it.
    /// </summary>
    private AddinBase _addInImpl;
    /// <summary>
    /// Null means no locale suffix, so the neutral ribbon XML files are loaded and the thread
    /// culture is left as Word set it.
    /// </summary>
    private CultureInfo CurrentCultureInfo = null;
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
    /// <summary>
    /// Set by OnRibbonLoaded and used after a language change to invalidate the ribbon so Office
    /// queries the OnGet* callbacks again.
    /// </summary>
    public NetOffice.OfficeApi.IRibbonUI RibbionUi { get; set; }
    //资源缓存
    Dictionary<string, List<Tuple<Size, Bitmap>>> imageCache = new Dictionary<string, List<Tuple<Size, Bitmap>>>();
    //声明一个可以存储logger实例的成员变量:
    private static Logger Log = LogManager.GetCurrentClassLogger();

    #region 构造函数
    /// <summary>
    /// 构造函数
    /// </summary>
    public WordAddin()
        : base()
    {
        // A setting of zh-TW maps to the neutral zh-Hant culture and en maps to en. Empty or
        // default falls back to the thread's UI culture, but only for those two exact names, so
        // zh-CN or en-US leaves CurrentCultureInfo null.
        string language = WordAddInBase.AddinSettings.Instance.Language;
        if (string.IsNullOrEmpty(language) || language == "default")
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
        else if (language == "zh-TW")
        {
            CurrentCultureInfo = new CultureInfo("zh-Hant");
            AutoUpdateTool.Culture = CurrentCultureInfo;
        }
        else if (language == "en")
        {
            CurrentCultureInfo = new CultureInfo("en");
            AutoUpdateTool.Culture = CurrentCultureInfo;
        }

        System.Windows.Forms.Application.EnableVisualStyles();

          // Handlers are attached here, before Office raises any lifecycle event, and the static
          // ThisAddin is published so other code can reach this instance.
          this.OnStartupComplete += new OnStartupCompleteEventHandler(Addin_OnStartupComplete);
          this.OnConnection += new OnConnectionEventHandler(Addin_OnConnection);
          this.OnDisconnection += new OnDisconnectionEventHandler(Addin_OnDisconnection);
          LogConfigUtil.Config("WordAddin.NLog.config");
          WordAddin.ThisAddin = this;
          AddinCommon.Config();
          ResourceService.LanguageChanged += ResourceService_LanguageChanged;
    }

    /// <summary>
    /// An empty Language resets to the neutral files. The dictionary is then refilled from the new
    /// locale's XML, and the ribbon is invalidated so Office calls OnGetLabel and the other getters
    /// again.
    /// </summary>
    private void ResourceService_LanguageChanged(object sender, EventArgs e)
    {
        CurrentCultureInfo = ResourceService.Language.Length > 0 ? new CultureInfo(ResourceService.Language) : null;
        AutoUpdateTool.Culture = CurrentCultureInfo;
        LoadCustomUIStrings();
        RibbionUi.Invalidate();
    }
    #endregion
    public static WordAddin ThisAddin { get; set; }
    #region IDTExtensibility2 members
    /// <summary>
    /// Returns the Application COM object.
    /// </summary>
    public new NetOffice.WordApi.Application Application
    {
      get { return base.Application; }
    }

    public new NetOffice.OfficeApi.ICTPFactory TaskPaneFactory
    {
      get { return base.TaskPaneFactory; }
    }

    public new List<NetOffice.WordApi.Tools.ITaskPane> TaskPaneInstances
    {
      get { return base.TaskPaneInstances; }
    }

    public new NetOffice.OfficeApi.Tools.CustomTaskPaneCollection TaskPanes
    {
      get { return base.TaskPanes; }
    }

    #endregion IDTExtensibility2 members

    /// <summary>
    /// Caches Office built-in images per id and per exact size, so one id at 16x16 and at 32x32
    /// gives two entries in the same list. A hit is found by a linear scan. A miss calls
    /// CommandBars.GetImageMso late-bound, converts the returned IPictureDisp to a Bitmap and
    /// stores it. A null result is not cached, so later calls ask Office again, while the empty
    /// list stays in the dictionary.
    /// </summary>
    internal Bitmap GetMsoImage(string id, Size size)
    {
        List<Tuple<Size, Bitmap>> sizedImages;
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
            return sizedImages[i].Item2;

        //调用office接口
        var pdsp = NetOffice.Invoker.SingleMethodReturn(Application.CommandBars, "GetImageMso", new object[] { id, size.Width, size.Height });
        if (pdsp != null)
        {
            var img = OleCreateConverter.PictureDispToImage(pdsp as IPictureDisp);
            sizedImages.Add(Tuple.Create(size, img));
            // The picture has already been converted into a Bitmap, so the COM object can be
            // released before the image is returned.
            Marshal.ReleaseComObject(pdsp);
            return img;
        }
        return null;
    }

    /// <summary>
    /// The return type depends on timing. Before the factory exists the queued TaskPaneInfo comes
    /// back, afterwards the live pane, and null when creation throws, after the exception has been
    /// reported.
    /// </summary>
    public object AddCustomTaskPane(Type ctrlType, string title, object parentWindow)
    {
        try
        {
            // Until Office supplies the factory, the pane is only queued in TaskPanes and is
            // created later in CTPFactoryAvailable. The entry just queued is returned.
            if (TaskPaneFactory == null)
            {
                TaskPanes.Add(ctrlType, title);
                return TaskPanes[TaskPanes.Count - 1];
            }
            else
            {
                NetOffice.OfficeApi._CustomTaskPane taskPane = TaskPaneFactory.CreateCTP(ctrlType.FullName, title, parentWindow);
                // Only content controls that implement ITaskPane are tracked and receive
                // OnConnection, with the Word application and an empty custom array; other
                // controls are created but never connected.
                NetOffice.WordApi.Tools.ITaskPane addIn = taskPane.ContentControl as NetOffice.WordApi.Tools.ITaskPane;
                if (addIn != null)
                {
                    this.TaskPaneInstances.Add(addIn);
                    addIn.OnConnection(Application, new object[] { });
                }
                return taskPane;
            }
        }
        catch (Exception ex)
        {
            ExceptionUtil.Application_ThreadException(this, new ThreadExceptionEventArgs(ex));
        }
        return null;
    }

    public void RemoveCustomTaskPane(NetOffice.OfficeApi.CustomTaskPane pane)
    {
        pane.Delete();
    }
    /// <summary>
    /// Office supplies the factory, and then every pane queued by AddCustomTaskPane is created in
    /// queue order. Properties changed on a queued entry are replayed onto the real pane by
    /// reflection. Title is skipped because CreateCTP already received it. Each pane is then passed
    /// to the AddinBase implementation together with the active window.
    /// </summary>
    public override void CTPFactoryAvailable(Object CTPFactoryInst)
    {
        try
        {
            if (CTPFactoryInst != null)
            {
                // Assigned to base before the loop, because CreateCTP below goes through the
                // TaskPaneFactory property, which reads base.
                base.TaskPaneFactory = new NetOffice.OfficeApi.ICTPFactory(this.Application, CTPFactoryInst);
                foreach (NetOffice.OfficeApi.Tools.TaskPaneInfo info in TaskPanes)
                {
                    string title = info.Title;
                    NetOffice.OfficeApi._CustomTaskPane taskPane = TaskPaneFactory.CreateCTP(info.Type.FullName, title);

                    info.Pane = taskPane;
                    info.IsLoaded = true;
                    NetOffice.WordApi.Tools.ITaskPane addIn = taskPane.ContentControl as NetOffice.WordApi.Tools.ITaskPane;
                    if (addIn != null)
                    {
                        this.TaskPaneInstances.Add(addIn);
                        addIn.OnConnection(this.Application, new object[] { });
                    }
                    foreach (var prop in info.ChangedProperties)
                    {
                        if (prop.Key != "Title")
                        {
                            taskPane.GetType().InvokeMember(prop.Key,
                              BindingFlags.SetProperty,
                              null,
                              taskPane,
                              new object[1] { prop.Value },
                              null);
                        }
                    }
                    _addInImpl.OnPaneCreated(taskPane, this.Application.ActiveWindow);
                }
            }
        }
        catch (Exception ex)
        {
            // An exception also ends the loop, so panes later in the queue are not created.
            DebugConsole.WriteException(ex);
            this.RaiseErrorHandlerMethod(ErrorMethodKind.CTPFactoryAvailable, ex);
        }
    }

    #region private
    /// <summary>
    /// Looks up the method registered as error handler on this type and invokes it with the kind
    /// and the exception; when none is registered nothing further happens.
    /// </summary>
    private void RaiseErrorHandlerMethod(ErrorMethodKind methodKind, Exception exception)
    {
      MethodInfo method = AttributeHelper.GetRegisterErrorMethod(this.GetType());
      if (method != null)
        method.Invoke(this, new object[] { methodKind, exception });
    }
    #endregion private
    private void Addin_OnConnection(object Application, NetOffice.Tools.ext_ConnectMode ConnectMode, object AddInInst, ref Array custom)
    {
        // The chosen culture is applied to the thread first, so everything built during connection
        // uses that language.
        if (CurrentCultureInfo != null)
        {
            Thread.CurrentThread.CurrentUICulture = CurrentCultureInfo;
            Thread.CurrentThread.CurrentCulture = CurrentCultureInfo;
        }
        try
        {
          ExceptionUtil.InstallHandler();
          if (_addInImpl == null)
          {
            // version is parsed here and later decides which ribbon XML GetCustomUI loads.
            // Returning for 11 or lower leaves _addInImpl null and skips the subscriptions below.
            double.TryParse(this.Application.Version, out version);
            if (version <= 11)
              return;
            this._addInImpl = new Addin2007(this);
          }
          // These subscriptions run on every connection call, even when _addInImpl already exists.
          ActionBaseHandler.ThisActionHandler.ServerActionEvent += new EventHandler<ServerActionEventArgs>(ThisActionHandler_ServerActionEvent);
          _addInImpl.OnConnection(Application, ConnectMode, AddInInst, ref custom);
          this.Application.DocumentBeforeSaveEvent += Application_DocumentBeforeSaveEvent;
      }
      catch(Exception ex)
      {
        ExceptionUtil.Application_ThreadException(this, new ThreadExceptionEventArgs(ex));
      }
    }

    /// <summary>
    /// Takes over plain saves, not Save As, of documents linked to a remote node, and only while
    /// logged in, not already saving and when the format check passes. If any check fails, Word
    /// saves normally.
    /// </summary>
    public void Application_DocumentBeforeSaveEvent(NetOffice.WordApi.Document Doc, ref bool SaveAsUI, ref bool Cancel)
    {
        if (SaveAsUI)
        {
            return;
        }
        WordActionHandler actionHandler = ActionBaseHandler.ThisActionHandler as WordActionHandler;
        if (string.IsNullOrEmpty(actionHandler.CurrentDoc.RemoteFileNodeId))
        {
            return;
        }
        if (!actionHandler.WebConnect.hasLogging)
        {
            return;
        }
        if (actionHandler.Saving)
        {
            return;
        }
        if (!actionHandler.CheckFileFormat())
        {
            return;
        }
        // Word's own save is cancelled, and the flag is set before Doc.Save because that call
        // raises this event again. The nested call sees Saving, returns early and leaves Cancel
        // false, so Word performs the local save.
        Cancel = true;
        actionHandler.Saving = true;
        try
        {
            actionHandler.RemoveMissingResources();
            Doc.Save();

            // The document is handed to doSaveDoc only when the local save left it marked as
            // saved.
            if (Doc.Saved)
            {
                actionHandler.doSaveDoc();       
            }
        }
        catch (Exception ex)
        {
            // Word's save is already cancelled, so a failure in the local save or the upload is
            // shown to the user. finally still clears the Saving flag.
            ExceptionUtil.Application_ThreadException(this, new ThreadExceptionEventArgs(ex));
            return;
        }
        finally
        {
            actionHandler.Saving = false;
        }
    }


    /// <summary>
    /// Makes AutoUpdateTool.Init run only on the first login event; later logins in the same
    /// session skip it.
    /// </summary>
    private bool _isFirstLogin = true;
    private void ThisActionHandler_ServerActionEvent(object sender, ServerActionEventArgs e)
    {
        if (e.Action == ServerAction.Login && _isFirstLogin)
        {
            AutoUpdateTool.Init();
            _isFirstLogin = false;
        }
    }

    private void Addin_OnStartupComplete(ref Array custom)
    {
        try
        {
          // The interface is created before OnStartupComplete is forwarded. Any exception is
          // reported through the shared handler rather than returned to Office.
          this._addInImpl.CreateUserInterface();
          _addInImpl.OnStartupComplete();
      }
      catch (Exception ex)
      {
        ExceptionUtil.Application_ThreadException(this, new ThreadExceptionEventArgs(ex));
      }
    }

    private void Addin_OnDisconnection(NetOffice.Tools.ext_DisconnectMode RemoveMode, ref Array custom)
    {
        // Removing with a new delegate instance works because delegate equality compares target
        // and method. It runs outside the try, before the interface is removed and the exception
        // handler uninstalled.
        ActionBaseHandler.ThisActionHandler.ServerActionEvent -= new EventHandler<ServerActionEventArgs>(ThisActionHandler_ServerActionEvent);
        try
        {
          this._addInImpl.RemoveUserInterface();
          ExceptionUtil.UninstallHandler();
      }
      catch(Exception ex)
      {
        ExceptionUtil.Application_ThreadException(this, new ThreadExceptionEventArgs(ex));
      }
    }

    /// <summary>
    /// 获取自定义UI的memu等等的图片
    /// </summary>
    public IPictureDisp OnGetImage(string resName)
    {
        return ResourceUtil.GetImageAsIPictureDisp(resName);
    }

    public void OnRibbonLoaded(NetOffice.OfficeApi.IRibbonUI ribbon)
    {
        this.RibbionUi = ribbon;
    }

    public void OnAction(NetOffice.OfficeApi.IRibbonControl control)
    {
        try
        {
          // Ribbon callbacks delegate to _addInImpl and report exceptions instead of letting them
          // reach Office; the getter variants return false after reporting.
          this._addInImpl.OnAction(control);
      }
      catch (Exception ex)
      {
        ExceptionUtil.Application_ThreadException(this, new ThreadExceptionEventArgs(ex));
      }
    }

        public void OnPressedAction(NetOffice.OfficeApi.IRibbonControl control, bool pressed)
    {
      try
      {
          this._addInImpl.OnPressedAction(control, pressed);
      }
      catch (Exception ex)
      {
        ExceptionUtil.Application_ThreadException(this, new ThreadExceptionEventArgs(ex));
      }
    }

    public bool OnGetVisible(NetOffice.OfficeApi.IRibbonControl control)
    {
        // Only the locate control has computed visibility: it shows when the selection lies inside
        // a content control with a non-empty Tag. Any COM error while reading the selection hides
        // it, and every other id is visible.
        switch (control.Id)
        {
            case "PelraVio2007.locate":
                try
                {
                    NetOffice.WordApi.ContentControl contentControl = Application.Selection.Range.ParentContentControl;
                    return contentControl != null && !string.IsNullOrEmpty(contentControl.Tag);
                }
                catch
                {
                    return false;
                }
            default:
                return true;

        }

    }

    public bool OnGetEnabled(NetOffice.OfficeApi.IRibbonControl control)
    {
      try
      {
          return this._addInImpl.OnGetEnabled(control);
      }
      catch (Exception ex)
      {
        ExceptionUtil.Application_ThreadException(this, new ThreadExceptionEventArgs(ex));
        return false;
      }
    }

        public bool OnGetPressed(NetOffice.OfficeApi.IRibbonControl control)
    {
      try
      {
          return this._addInImpl.OnGetPressed(control);
      }
      catch (Exception ex)
      {
        ExceptionUtil.Application_ThreadException(this, new ThreadExceptionEventArgs(ex));
        return false;
      }
    }

        /// <summary>
        /// Stays 9.0 until Addin_OnConnection parses Application.Version. With that value
        /// GetCustomUI picks RibbonUI.xml and the namespace-rewrite branch.
        /// </summary>
        double version = 9.0;
    /// <summary>
    /// Reads a text resource embedded in the add-in assembly; an unknown resource name gives an
    /// IOException.
    /// </summary>
    private string ReadRessourceFile(string fileName)
    {
        System.IO.Stream stream = this.Type.Assembly.GetManifestResourceStream(fileName);
        if (stream == null)
        {
            throw new IOException("Error accessing resource Stream.");
        }
        StreamReader reader = new StreamReader(stream);
        if (reader == null)
        {
            throw new IOException("Error accessing resource File.");
        }
        string contents = reader.ReadToEnd();
        stream.Close();
        reader.Close();
        return contents;
    }

    public override string GetCustomUI(string RibbonID)
    {
        string resourceName = null;
        // RibbonUI2013.xml is used for version 15 and up, otherwise RibbonUI.xml. The locale goes
        // before the extension: with zh-Hant, LastIndexOf('.') in RibbonUI.xml is 8, so the name
        // becomes RibbonUI.zh-Hant.xml. ResourceService then maps that name to a file path.
        if (version >= 15)
            resourceName= "RibbonUI2013.xml";
        else
            resourceName = "RibbonUI.xml";

        if (CurrentCultureInfo != null)
        {
            string localeName = CurrentCultureInfo.Name;
            resourceName = resourceName.Substring(0, resourceName.LastIndexOf('.') + 1) + localeName + ".xml";
        }
        try
        {
            var xmlDoc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while loading.
            xmlDoc.XmlResolver = null;
            resourceName = ResourceService.GetFilePath(resourceName);
            // Version 12 and below get the file rewritten to the 2006 customUI namespace, with the
            // last contextMenus block cut out because that schema has no contextMenus element.
            // Version 14, for example, loads the file unchanged.
            if (version > 12)
            {
                xmlDoc.Load(resourceName);
            }
            else
            {
                string xml = File.ReadAllText(resourceName, System.Text.Encoding.UTF8);
                xml = xml.Replace("http://schemas.microsoft.com/office/2009/07/customui",
                    "http://schemas.microsoft.com/office/2006/01/customui");
                int start = xml.LastIndexOf("<contextMenus>");
                int end = xml.LastIndexOf("</contextMenus>") + "</contextMenus>".Length;
                xml = xml.Substring(0, start) + xml.Substring(end);
                xmlDoc.LoadXml(xml);
            }

            // This parse strips static texts so that only the get* callbacks supply them.
            // LoadCustomUIStrings then rereads the current culture's file to refill the
            // dictionary.
            ParseCustomUIStrings(xmlDoc, true);

            LoadCustomUIStrings();

            return xmlDoc.OuterXml;

        }
        catch (Exception ex)
        {
          DebugConsole.WriteException(ex);
          this.RaiseErrorHandlerMethod(ErrorMethodKind.GetCustomUI, ex);
          // Office receives an empty string on failure, so no custom ribbon is shown.
          return string.Empty;
        }
    }
    
    /// <summary>
    /// 加载Custom UI中的字符串
    /// </summary>
    private void LoadCustomUIStrings()
    {
        // Builds the same file name as GetCustomUI but loads it without the version 12 rewrite.
        // Only the refilled dictionary is kept; the parsed document is discarded.
        string customUIName = null;
        string resName = null;

        if (version >= 15)
        {
            resName = "RibbonUI2013";
        }
        else
        {
            resName = "RibbonUI";
        }
        if (CurrentCultureInfo != null)
        {
            string localeName = CurrentCultureInfo.Name;
            customUIName = resName + "." + localeName + ".xml";
        }
        else
        {
            customUIName = resName + ".xml";
        }

        var xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        customUIName = ResourceService.GetFilePath(customUIName);
        xmlDoc.Load(customUIName);

        ParseCustomUIStrings(xmlDoc, false);
    }

    /// <summary>
    /// Keys are the control id plus the attribute. A button with id save and label Save gives
    /// save.label mapped to Save. The dictionary is cleared at the start of each parse.
    /// </summary>
    private Dictionary<string, string> _customUIDict = new Dictionary<string, string>();
        /// <summary>
        /// 处理Custom UI元素：1.设置属性获取函数；2.将自定义字符串加入字典；3.将自定义字符串从UI元素先删除
        /// </summary>
        private void ParseCustomUIStrings(XmlDocument doc, bool createUI)
    {
        _customUIDict.Clear();
        var nsmgr = new XmlNamespaceManager(doc.NameTable);
        // The ns prefix is bound to the root element's namespace, so the same XPath matches both
        // the 2006 and the 2009 customUI documents.
        nsmgr.AddNamespace("ns", doc.DocumentElement.NamespaceURI);
        // Only these element kinds are scanned; texts on tabs or any other elements stay static.
        XmlNodeList nodeList = doc.DocumentElement.SelectNodes(
                "//ns:group|//ns:button|//ns:toggleButton|//ns:checkBox|//ns:gallery|//ns:comboBox|//ns:menu|//ns:menuSeparator", nsmgr);
        if (nodeList != null)
        {
            foreach (XmlElement element in nodeList)
            {
                string id = element.GetAttribute("id");
                ParseElement(createUI, element, id);
            }
        }
    }

    private void ParseElement(bool createUI, XmlElement n, string id)
    {
        // For each of title, label, screentip, supertip and description with a non-empty value,
        // the text is stored under id.attribute and the element gets the matching get* callback.
        // With createUI the static attribute is also removed, since a customUI element cannot
        // carry both forms. Add throws when two scanned elements share an id and attribute.
        string title = n.GetAttribute("title");
        if (!string.IsNullOrEmpty(title))
        {
            if (createUI)
                n.RemoveAttribute("title");
            _customUIDict.Add(id + ".title", title);
            n.SetAttribute("getTitle", "OnGetTitle");                       
        }
        string label = n.GetAttribute("label");
        if (!string.IsNullOrEmpty(label))
        {
            if (createUI)
                n.RemoveAttribute("label");
            _customUIDict.Add(id + ".label", label);
            n.SetAttribute("getLabel", "OnGetLabel");
        }
        string screentip = n.GetAttribute("screentip");
        if (!string.IsNullOrEmpty(screentip))
        {
            if (createUI)
                n.RemoveAttribute("screentip");
            _customUIDict.Add(id + ".screentip", screentip);
            n.SetAttribute("getScreentip", "OnGetScreentip");
        }
        string supertip = n.GetAttribute("supertip");
        if (!string.IsNullOrEmpty(supertip))
        {
            if (createUI)
                n.RemoveAttribute("supertip");
            _customUIDict.Add(id + ".supertip", supertip);
            n.SetAttribute("getSupertip", "OnGetSupertip");
        }
        string description = n.GetAttribute("description");
        if (!string.IsNullOrEmpty(description))
        {
            if (createUI)
                n.RemoveAttribute("description");
            _customUIDict.Add(id + ".description", description);
            n.SetAttribute("getDescription", "OnGetDescription");
        }
    }

    #region on get customui strings
    public string OnGetTitle(NetOffice.OfficeApi.IRibbonControl control)
    {
        string title = string.Empty;
        // When the key is absent, TryGetValue sets the out value to null, so these getters return
        // null rather than the initial empty string.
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
