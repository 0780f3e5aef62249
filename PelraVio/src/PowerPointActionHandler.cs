/*
 * Connects PowerPoint to the report add-in. It wires application and window events to a task pane
 * manager and the resource pane, and turns the base handler's report operations into shapes on
 * slides. Each inserted item becomes a shape whose Name is its bookmark name and whose "talsarix"
 * tag holds a JSON ContentControlTag. Sync, refresh, clear, delete, select and static conversion
 * find those shapes again by scanning every slide. Init must run after Application and Addin are
 * set, because it uses both to build the TaskPaneManager and subscribe the events. Below version
 * 14, getResourcePane binds panes through the single cached TaskPane control; otherwise it takes
 * the active window's pane from the manager.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NetOffice.PowerPointApi;
using NetOffice.PowerPointApi.Enums;
using NetOffice.OfficeApi.Enums;
using NetOffice.OfficeApi;
using Application = NetOffice.PowerPointApi.Application;
using Font = NetOffice.PowerPointApi.Font;
using Table = Talsarix.WebClient.Data.Table;
using VMerge = Talsarix.WebClient.Data.VMerge;
using Workbook = NetOffice.ExcelApi.Workbook;
using Worksheet = NetOffice.ExcelApi.Worksheet;
using PelraVio;
using PelraVio.OLE;
using Talsarix.WebClient.Http;
using Talsarix.WebClient;
using Talsarix.WebClient.Util;
using WordAddInBase.Util;
using WordAddInBase.Resource;
using WordAddInBase.DocEdit;
using WordAddInBase;
using WordAddInBase.Tree;
using WordAddInBase.Models;
using WordAddInBase.Models.ContentControls;
using PelraVio.OLE.Chart;
using Chart = NetOffice.PowerPointApi.Chart;
using StringResource = WordAddInBase.StringResource;


namespace PelraVio
{
    /// <summary>
    /// Registers itself as ThisActionHandler on construction. While CustomTaskPanes is null, each
    /// pane member below (show, hide, visibility and getResourcePane) defers to the base class.
    /// </summary>
    class PowerPointActionHandler : ActionBaseHandler
    {
        /// <summary>
        /// Set before Init. Every window, presentation and slide lookup goes through it, so it must
        /// be non-null before any event or operation runs.
        /// </summary>
        public Application Application { get; set; }

        /// <summary>
        /// Holds the slide range from the latest SlideSelectionChanged event.
        /// </summary>
        private NetOffice.PowerPointApi.SlideRange selectedSldRange = null;

        public PowerPointActionHandler()
            : base()
        {
            ThisActionHandler = this;
        }

        /// <summary>
        /// A null value sends pane show, hide, visibility and resource-pane lookups to the base
        /// class instead of the TaskPaneManager.
        /// </summary>
        public NetOffice.OfficeApi.Tools.CustomTaskPaneCollection CustomTaskPanes { get; set; }

        /// <summary>
        /// Cache of DocumentData per document window. GetWindowStatus and ActiveReport add to it
        /// and prune entries whose COM window can no longer be read.
        /// </summary>
        private List<DocumentData> _paneList = new List<DocumentData>();

        public PowerPointAddin Addin { get; set; }

        /// <summary>
        /// A drop is allowed only while at least one presentation is open.
        /// </summary>
        public override bool CanDrop()
        {
            return Application.Presentations.Count > 0;
        }

        /// <summary>
        /// Last window whose pane the activate handler bound. Comparing against it skips rebinding
        /// when the same window is activated again.
        /// </summary>
        private NetOffice.PowerPointApi.DocumentWindow _lastWin = null;

        /// <summary>
        /// Null when no window is open; otherwise the cached or newly created DocumentData for the
        /// active window.
        /// </summary>
        public override DocumentData CurrentDoc
        {
            get
            {
                if (Application.Windows.Count == 0)
                {
                    return null;
                }
                return GetWindowStatus(Application.ActiveWindow);
            }
        }


        /// <summary>
        /// Created in Init. Every pane lookup, hide and close goes through it, so no pane member
        /// may run before Init.
        /// </summary>
        private TaskPaneManager _taskPaneMgr;

        /// <summary>
        /// Subscribes to presentation and window events and builds the pane manager.
        /// CreatePaneEvent is hooked right after the manager exists, so panes it makes later are
        /// set up by _taskPaneMgr_CreatePaneEvent. Calling Init more than once adds each handler
        /// again.
        /// </summary>
        public void Init()
        {
            Application.PresentationBeforeSaveEvent += new Application_PresentationBeforeSaveEventHandler(Application_PresentationBeforeSaveEvent);
            Application.NewPresentationEvent += new Application_NewPresentationEventHandler(Application_NewPresentationEvent);
            Application.PresentationOpenEvent += new Application_PresentationOpenEventHandler(Application_PresentationOpenEvent);
            Application.WindowSelectionChangeEvent += new Application_WindowSelectionChangeEventHandler(Application_WindowSelectionChangeEvent);
            Application.PresentationCloseFinalEvent += new Application_PresentationCloseFinalEventHandler(Application_PresentationCloseFinalEvent);
            Application.WindowActivateEvent += new Application_WindowActivateEventHandler(Application_WindowActivateEvent);
            Application.WindowDeactivateEvent += new Application_WindowDeactivateEventHandler(Application_WindowDeactivateEvent);
            Application.PresentationCloseEvent += new NetOffice.PowerPointApi.Application_PresentationCloseEventHandler(Application_PresentationCloseEvent);
            
            // The second argument is whether the version is below 14, the same split that
            // getResourcePane uses to choose SetPane.
            _taskPaneMgr = new TaskPaneManager(Addin, ApplicationVersion < 14);
            _taskPaneMgr.CreatePaneEvent += new EventHandler<TaskPaneEvent>(_taskPaneMgr_CreatePaneEvent);

            // After-open runs the same UI update and log setup as a new presentation.
            Application.AfterPresentationOpenEvent += new Application_AfterPresentationOpenEventHandler(Application_AfterPresentationOpenEvent);
            Application.SlideSelectionChangedEvent += new Application_SlideSelectionChangedEventHandler(Application_SlideSelectionChangedEvent);
        }

        void Application_SlideSelectionChangedEvent(SlideRange SldRange)
        {
            this.selectedSldRange = SldRange;
        }
        void Application_AfterPresentationOpenEvent(Presentation Pres)
        {
            Application_NewPresentationEvent(Pres);
        }

        void Application_PresentationCloseEvent(Presentation Pres)
        {
        }

        /// <summary>
        /// The presentation's panes are closed before the UI update, so the update no longer sees
        /// them.
        /// </summary>
        void Application_PresentationCloseFinalEvent(Presentation Pres)
        {
            _taskPaneMgr.CloseByDocument(Pres);
            OnUpateUI();
        }

        internal void OnStartupComplete()
        {
        }

        /// <summary>
        /// Runs for each pane the manager creates: docks it on the right, hidden and 285 wide, and
        /// turns any visibility change into a UI update. It then gives the pane's ResourcePane the
        /// current WebConnect as its addInStatus before its callbacks are registered.
        /// </summary>
        void _taskPaneMgr_CreatePaneEvent(object sender, TaskPaneEvent e)
        {
            CustomTaskPane pane = e.Pane;
            pane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
            pane.Visible = false;
            pane.Width = 285;

            pane.VisibleStateChangeEvent += new CustomTaskPane_VisibleStateChangeEventHandler(PaneVisibleStateChangeEvent);

            TaskPaneControl ctrl = (TaskPaneControl)pane.ContentControl;
            ResourcePane resourcePane = ctrl.ResourcePane;
            resourcePane.addInStatus = WebConnect;
            RegistCallbackEvent(resourcePane);
        }

        /// <summary>
        /// Only below version 14: the shared control runs CheckAndDispose, then the UI is updated.
        /// Later versions do nothing here.
        /// </summary>
        void Application_WindowDeactivateEvent(Presentation Pres, DocumentWindow Wn)
        {
            if (ApplicationVersion < 14)
            {
                TaskPane.CheckAndDispose();
                OnUpateUI();
            }
        }

        void Application_WindowActivateEvent(Presentation Pres, DocumentWindow Wn)
        {
            // powerpoint2003单窗口模式决定了每次切换文档的时候都需要重新计算当前panel
            if (WebConnect.hasLogging && ApplicationVersion < 14 && _lastWin != Wn)
            {
                // SetPane binds this window's resource pane into the shared control, and the
                // window is remembered so activating it again does not rebind.
                SetPane(Wn);
                _lastWin = Wn;
            }
        }

        void Application_WindowSelectionChangeEvent(Selection Sel)
        {

        }

        /// <summary>
        /// Opening first runs the new-presentation handling, then the base open hook. The import
        /// catalog tree is reloaded only when logged in and the version is above 12.
        /// </summary>
        void Application_PresentationOpenEvent(Presentation Pres)
        {
            Application_NewPresentationEvent(Pres);

            OnOpenDocuemnt();

            if (!WebConnect.hasLogging)
            {
                return;
            }

            if (ApplicationVersion > 12)
            {
                getResourcePane().getImportResourceCatalogTree().initTree(WebConnect, null);
            }

        }

        /// <summary>
        /// Shared by the new, open and after-open events: each time it refreshes the UI and runs
        /// the remote log configuration again.
        /// </summary>
        void Application_NewPresentationEvent(Presentation Pres)
        {
            OnUpateUI();
            LogConfigUtil.ConfigRemoteInvoker();
        }

        /// <summary>
        /// Cancel is never set here, so the save goes ahead after doDocumentBeforeSave.
        /// </summary>
        void Application_PresentationBeforeSaveEvent(Presentation Pres, ref bool Cancel)
        {
            doDocumentBeforeSave();
        }

        /// <summary>
        /// Returns the cached entry whose window is this one, reading Caption as a liveness probe.
        /// An entry whose COM window throws is collected and removed after the loop, because
        /// removing from a List during its foreach would throw. An entry that is not a Document2007
        /// gives a null from the cast, so its access throws and it is dropped the same way. With no
        /// match, a new Document2007 is created and cached, so a window gets one entry while it
        /// lives.
        /// </summary>
        private DocumentData GetWindowStatus(NetOffice.PowerPointApi.DocumentWindow window)
        {
            List<DocumentData> deleteList = new List<DocumentData>();
            foreach (DocumentData dd in _paneList)
            {
                try
                {
                    Document2007 docData = dd as Document2007;
                    NetOffice.PowerPointApi.DocumentWindow dwin = docData.Window as NetOffice.PowerPointApi.DocumentWindow;
                    // com对象可访问性测试
                    if (dwin == window && dwin.Caption != null)
                    {
                        return dd;
                    }
                }
                catch (Exception)
                {
                    // 如果访问dwin实现失败说明该对象无效，移除无效对象
                    deleteList.Add(dd);
                }
            }

            //清除无效对象
            foreach (DocumentData o in deleteList)
                _paneList.Remove(o);

            Document2007 doc = new Document2007(window);
            _paneList.Add(doc);
            return doc;
        }

        /// <summary>
        /// Registration state comes from the shared RegTool instance.
        /// </summary>
        protected override bool CheckRegister()
        {
            return RegTool.Instance.CheckRegister();
        }

        protected override void HideAllPanel()
        {
            _taskPaneMgr.HideAllPanel();
        }

        /// <summary>
        /// Activates the window whose document's RemoteFileNodeId equals resId and returns true.
        /// Reading Caption first makes dead windows throw, so they are pruned as in
        /// GetWindowStatus. A match returns at once, so dead entries met earlier in that pass stay
        /// cached until a later scan. Windows never passed through CurrentDoc are not in the cache
        /// and cannot match.
        /// </summary>
        protected override bool ActiveReport(string resId)
        {
            List<DocumentData> deleteList = new List<DocumentData>();
            foreach (DocumentData dd in _paneList)
            {
                try
                {
                    Document2007 docData = dd as Document2007;
                    NetOffice.PowerPointApi.DocumentWindow dwin = docData.Window as NetOffice.PowerPointApi.DocumentWindow;
                    // com对象可访问性测试
                    string caption = dwin.Caption;
                    if (docData.RemoteFileNodeId == resId)
                    {
                        dwin.Activate();
                        return true;
                    }
                }
                catch (Exception)
                {
                    // 如果访问dwin实现失败说明该对象无效，移除无效对象
                    deleteList.Add(dd);
                }
            }

            //清除无效对象
            foreach (DocumentData o in deleteList)
                _paneList.Remove(o);

            return false;
        }

        private void CloseWindowData(NetOffice.PowerPointApi.DocumentWindow window)
        {
            _taskPaneMgr.CloseByWindow(window);
        }

        /// <summary>
        /// Returns the manager's pane for window; whether it is created or reused is decided by
        /// TaskPaneManager.GetPane.
        /// </summary>
        CustomTaskPane InstallPane(NetOffice.PowerPointApi.DocumentWindow window)
        {
            return _taskPaneMgr.GetPane(window);
        }

        void PaneVisibleStateChangeEvent(_CustomTaskPane CustomTaskPaneInst)
        {
            OnUpateUI();
        }

        /// <summary>
        /// With no window open nothing happens. Otherwise the active window's pane is fetched, the
        /// resource tree initialised and the pane shown; doShowResourcePane below takes the same
        /// steps.
        /// </summary>
        public override void showCustomTaskPane()
        {
            if (CustomTaskPanes == null)
            {
                base.showCustomTaskPane();
                return;
            }

            if (Application.Windows.Count == 0)
            {
                return;
            }
            CustomTaskPane pane = InstallPane(Application.ActiveWindow);
            // getResourcePane resolves the same active window as InstallPane, so the tree
            // initialised belongs to the pane about to be shown.
            getResourcePane().InitTree();
            pane.Visible = true;
        }

        public override void doShowResourcePane()
        {
            if (CustomTaskPanes == null)
            {
                base.doShowResourcePane();
                return;
            }

            if (Application.Windows.Count == 0)
            {
                return;
            }
            CustomTaskPane pane = InstallPane(Application.ActiveWindow);
            getResourcePane().InitTree();
            pane.Visible = true;
        }

        /// <summary>
        /// Only the active window's pane is hidden; panes of other windows keep their visibility.
        /// </summary>
        public override void hideResourcePane()
        {
            if (CustomTaskPanes == null)
            {
                base.hideResourcePane();
                return;
            }

            if (Application.Windows.Count == 0)
            {
                return;
            }
            CustomTaskPane pane = InstallPane(Application.ActiveWindow);
            pane.Visible = false;
        }

        /// <summary>
        /// 资源面板是否可见
        /// </summary>
        public override bool IsPaneVisible
        {
            // Reports the active window's pane only, and false when no window is open.
            get
            {
                if (CustomTaskPanes == null)
                {
                    return base.IsPaneVisible;
                }

                if (Application.Windows.Count == 0)
                {
                    return false;
                }
                CustomTaskPane pane = InstallPane(Application.ActiveWindow);
                return pane.Visible;
            }
        }

        /// <summary>
        /// Filled on first TaskPane access from the active window's pane, then kept. Later accesses
        /// reuse that one control whatever window is active.
        /// </summary>
        private TaskPaneControl _taskPane = null;
        public TaskPaneControl TaskPane
        {
            get
            {
                if (_taskPane == null)
                {
                    CustomTaskPane pane = InstallPane(Application.ActiveWindow);
                    _taskPane = (TaskPaneControl)pane.ContentControl;
                }
                return _taskPane;
            }
        }

        /// <summary>
        /// Binds win's resource pane into the shared control. When registered comes back false, the
        /// pane has no callbacks yet, so they are hooked and its trees are loaded here once.
        /// </summary>
        public ResourcePane SetPane(DocumentWindow win)
        {
            bool registered;
            ResourcePane resourcePane = TaskPane.SetResoucePane(win, WebConnect, out registered);
            if (!registered)
            {
                RegistCallbackEvent(resourcePane);
                // A window's new resource pane loads its trees, as the pane of each window does after 2007.
                resourcePane.InitTree();
            }

            return resourcePane;
        }

        /// <summary>
        /// With no window, the result is null. Below version 14 the pane comes through SetPane on
        /// the shared control. Otherwise it is the active window's custom pane, and its tree is
        /// initialised on every call.
        /// </summary>
        public override ResourcePane getResourcePane()
        {
            if (CustomTaskPanes == null)
            {
                return base.getResourcePane();
            }

            if (ApplicationVersion < 14)
            {
                if (Application.Windows.Count == 0)
                {
                    return null;
                }
                return SetPane(Application.ActiveWindow);
            }
            else
            {
                if (Application.Windows.Count == 0)
                {
                    return null;
                }
                CustomTaskPane pane = InstallPane(Application.ActiveWindow);
                TaskPaneControl ctrl = (TaskPaneControl)pane.ContentControl;
                ctrl.ResourcePane.InitTree();
                return ctrl.ResourcePane;
            }
        }

        /// <summary>
        /// Carries a rename in the import tree over to the document. A null Label, meaning the text
        /// was left unchanged, or a cancelled edit does nothing. Every tagged shape on every slide
        /// whose Name equals the node's BookmarkName is rewritten, so several shapes with that name
        /// all change.
        /// </summary>
        public override void ImportResourceLabel_AfterEdit(object sender, NodeLabelEditEventArgs e)
        {
          
            string label = e.Label;
            if (label == null || e.CancelEdit)
                return;
            var importResourceNode = (AsyncTreeNode)e.Node;
                  Slides slides = Application.ActivePresentation.Slides;
       
            foreach (Slide slide in slides)
            {
                
                // Shape indexes in these collections start at 1, so i runs from 1 to Count.
                for (int i = 1; i <= slide.Shapes.Count; ++i)
                {
                    Shape shape = slide.Shapes[i];
                    string tagvalue=shape.Tags["talsarix"];

                    if (!string.IsNullOrEmpty(tagvalue) && shape.Name == importResourceNode.BookmarkName)
                    {

                        // The renamed item's tagged shape takes the new label as both its text and
                        // its alias, and its tag is rewritten.
                        ContentControlNode ctrl = DeserializeCtrl(tagvalue);
                  
                        // A null result skips the rewrite and leaves that shape's tag as it was.
                        if (ctrl != null)
                        {

                            ctrl.NodeText=ctrl.NodeAlias = label;

                            ContentControlTag<ContentControlNode> tag = new ContentControlTag<ContentControlNode>();
                            tag.BookmarkName = ctrl.BookmarkName;
                            tag.ContentControl = ctrl;
                            var tagValue=Newtonsoft.Json.JsonConvert.SerializeObject(tag);
                            // Deleting and then adding under the same key replaces the tag's
                            // value; the other tag writes in this class follow the same pattern.
                            shape.Tags.Delete("talsarix");
                            shape.Tags.Add("talsarix", tagValue);
                           

                        }

                    }



                }

            }
        }

        /// <summary>
        /// Rebuilds the import tree from the presentation. Each named shape with a parsable tag
        /// becomes a node, and its parent node is read from the same JSON. Shapes named "#" are the
        /// ones OnConvertToStatic detached, and they are skipped along with unnamed ones.
        /// </summary>
        public override void OnSync()
        {
            HashSet<string> guids = new HashSet<string>();
            ResourcePane resourcePane = getResourcePane();
            Slides slides = Application.ActivePresentation.Slides;
            foreach (Slide slide in slides)
            {

                for (int i = 1; i <= slide.Shapes.Count; ++i)
                {
                    Shape shape = slide.Shapes[i];
                    if (string.IsNullOrEmpty(shape.Name) || shape.Name == "#")
                        continue;
                    string tagvalue=shape.Tags["talsarix"];

                    if (!string.IsNullOrEmpty(tagvalue))
                    {
                        
                        if (!ContentControlTag.IsCanParse(tagvalue))
                            continue;
                        AsyncTreeNode node = new AsyncTreeNode();
                        AsyncTreeNode parentNode = new AsyncTreeNode();
                       
                        ContentControlNode ctrl = node.ReadFromJson(tagvalue, ref parentNode);
                        // GUIDs must be unique within one pass. For example, if two shapes' tags
                        // hold the same GUID, the first keeps it and the later one gets a new
                        // Guid.NewGuid value on both the control and the node. The GUID is
                        // reserved even when AddNode then rejects the node.
                        if(!guids.Add(ctrl.GUID))
                        {
                            //发生重复
                            ctrl.GUID=node.GUID = Guid.NewGuid().ToString(); 
                        }

                        // Only when AddNode accepts the node is the shape renamed and its tag
                        // rewritten. GetBookmarkName2 derives the name from the old name and the
                        // GUID, and that name goes to the control, node, shape and tag alike,
                        // keeping them in step.
                        if (AddNode(parentNode, node, resourcePane))
                        {

                            ctrl.BookmarkName = GetBookmarkName2(ctrl.BookmarkName, ctrl.GUID);


                            node.BookmarkName = ctrl.BookmarkName;
                            shape.Name = ctrl.BookmarkName;

                            ContentControlTag<ContentControlNode> tag = new ContentControlTag<ContentControlNode>();
                            tag.BookmarkName = ctrl.BookmarkName;
                            tag.ContentControl = ctrl;
                            var tagValue = Newtonsoft.Json.JsonConvert.SerializeObject(tag);
                            shape.Tags.Delete("talsarix");
                            shape.Tags.Add("talsarix", tagValue);

                        }

                    }



                }

            }
        }

        /// <summary>
        /// Rewrites the tag of every shape whose Name matches a node one level under a head node in
        /// the import tree, serialising that node's control afresh. Shapes without a tag gain one
        /// if their name matches. Each shape is checked against every such node.
        /// </summary>
        public override void InitContentControls()
        {
            ResourcePane resourcePane = getResourcePane();
            TreeView treeView = resourcePane.getImportResourceTree();
            Slides slides = Application.ActivePresentation.Slides;
            foreach (Slide slide in slides)
            {
   
                for (int i = 1; i <= slide.Shapes.Count; ++i)
                {
                    Shape shape = slide.Shapes[i];
                    foreach (AsyncTreeNode headNode in treeView.Nodes)
                    {
                        foreach (AsyncTreeNode node in headNode.Nodes)
                        {

                            if (shape.Name == node.BookmarkName)
                            {
                                // Here the control is built from the tree node, not from an
                                // existing tag string.
                                ContentControlNode ctrl = DeserializeCtrl(node);
                                ContentControlTag<ContentControlNode> tag = new ContentControlTag<ContentControlNode>();
                                tag.BookmarkName = ctrl.BookmarkName;
                                tag.ContentControl = ctrl;
                                var tagValue = Newtonsoft.Json.JsonConvert.SerializeObject(tag);
                                shape.Tags.Delete("talsarix");
                                shape.Tags.Add("talsarix", tagValue);
                            }

                        }

                    }

                }
            }

        }

        /// <summary>
        /// Detaches every shape named bookmarkName: its tag is deleted and its name becomes "#".
        /// OnSync skips that name and lookups by bookmark name no longer find the shape, so its
        /// content stays but is no longer refreshed, cleared or deleted with the report.
        /// </summary>
        protected override void OnConvertToStatic(string bookmarkName)
        {
            Slides slides = Application.ActivePresentation.Slides;
            foreach (Slide slide in slides)
            {
                for (int i = 1; i <= slide.Shapes.Count; ++i)
                {
                    Shape shape = slide.Shapes[i];
                    if (shape.Name == bookmarkName)
                    {
                        shape.Tags.Delete("talsarix");
                        shape.Name = "#";

                    }

                }
            }
        }

        /// <summary>
        /// Returns null without touching the presentation.
        /// </summary>
        protected override string ImportFragment(OperationContex ctx)
        {
            return null;
        }


        /// <summary>
        /// Adds ctx's image for its ChartIndex on the selected slide and names it with a free
        /// bookmark name. It then tags it with an ImageContentControl built only after
        /// ctx.BookmarkName holds that unique name.
        /// </summary>
        protected override string InsertImage(OperationContex ctx)
        {

            string fileName = ctx.GetImageFile(ctx.ChartIndex);

            Presentation pp = Application.ActivePresentation;

            if (ctx.InsertCount > 0)
            {
                // The new slide goes right after the slide selected now, which is the previous
                // sheet's slide. It is then selected so the following insert lands on it.
                Slide slide = Application.ActivePresentation.Slides.Add(Application.ActiveWindow.Selection.SlideRange.SlideIndex + 1, PpSlideLayout.ppLayoutTitle);
                // 新增的幻灯片要选中
                slide.Select();
            }

            Selection ss = Application.ActiveWindow.Selection;
            Shapes shps = ss.SlideRange.Shapes;

            // Only left 40 and top 120 are given, so the picture keeps its own size.
            Shape shp = shps.AddPicture(fileName, MsoTriState.msoCTrue, MsoTriState.msoCTrue, 40, 120);
            ctx.BookmarkName = GetBookmakrName(ctx.BookmarkName);
            shp.Name = ctx.BookmarkName;

            ImageContentControl ctrl = new ImageContentControl(ctx);
            ContentControlTag<ContentControlNode> tag = new ContentControlTag<ContentControlNode>
            {
                BookmarkName = ctrl.BookmarkName,
                ContentControl = ctrl
            };
            shp.Tags.Add("talsarix", Newtonsoft.Json.JsonConvert.SerializeObject(tag));

            return ctx.BookmarkName;
        }

        /// <summary>
        /// Builds a table with one header row per multiHeads[0] entry above the data rows, and one
        /// column per field. Data cells are filled first, then head labels. Runs of equal Id are
        /// then merged down each column, and after that across each head row. Any COM error during
        /// filling or merging is swallowed, and the partly built shape is still returned.
        /// </summary>
        private Shape generateMultiHeadTable(CellData[][] cellData, ReportField[] fields, List<MultiHead[]> multiHeads)
        {
            Presentation pp = Application.ActivePresentation;
            Selection ss = Application.ActiveWindow.Selection;
            Shapes shps = ss.SlideRange.Shapes;

            Shape shp = shps.AddTable(cellData.GetLength(0) + multiHeads[0].Length, fields.Length, 40, 120, pp.PageSetup.SlideWidth - 100, 300);
            NetOffice.PowerPointApi.Table tb = shp.Table;
            try
            {
                //第一次处理表格的内容
                for (int i = 0; i < cellData.GetLength(0); ++i)
                {
                    for (int j = 0; j < fields.Length; ++j)
                    {
                        // Data rows start below the head rows. Row i of cellData goes to 1-based
                        // table row i + head count + 1; with 2 head rows, data row 0 lands in row
                        // 3.
                        TextFrame tf = tb.Cell(i + multiHeads[0].Length + 1, j + 1).Shape.TextFrame;
                        tf.TextRange.Text = cellData[i][j].displayValue;

                    }
                }

                //第二次处理表头的内容，需要将多个单元格合并起来，此时的文本都是Empty的
                int mergeBegin = -1;
                int mergeEnd = -1;
                for (int i = 0; i < multiHeads[0].Length; i++)
                {
                    for (int j = 0; j < multiHeads.Count; j++)
                    {
                        // multiHeads is indexed [column][level]: entry j,i labels head row i+1 and
                        // column j+1. Leaves show Fieldlabel, other entries show Label.
                        TextFrame tf = tb.Cell(i + 1, j + 1).Shape.TextFrame;
                        if (multiHeads[j][i].Isleaf)
                            tf.TextRange.Text = multiHeads[j][i].Fieldlabel;
                        else
                            tf.TextRange.Text = multiHeads[j][i].Label;
                    }
                }

                // Walks each column's head levels from the bottom, with i = -1 as a sentinel that
                // closes a run reaching the top. Example with 3 levels and Ids A, A, B: i=2 is
                // skipped, i=1 sees A≠B and sets mergeEnd 1, i=0 sees A=A and sets mergeBegin 0,
                // and at i=-1 rows 1 to 2 are merged.
                for (int j = multiHeads.Count - 1; j >= 0; --j)
                {
                    mergeEnd = multiHeads[0].Length - 1;
                    mergeBegin = -1;
                    for (int i = multiHeads[0].Length - 1; i >= -1; --i)
                    {
                        if (i == -1 && mergeBegin != -1)//最后了
                        {

                            // The top cell's text is saved before Merge and written back
                            // afterwards, so the merged cell shows that one label.
                            TextFrame t1 = tb.Cell(mergeBegin + 1, j + 1).Shape.TextFrame;
                            String s = t1.TextRange.Text;
                            tb.Cell(mergeBegin + 1, j + 1).Merge(tb.Cell(mergeEnd + 1, j + 1));
                            tb.Cell(mergeBegin + 1, j + 1).Shape.TextFrame.TextRange.Text = s;
                        }
                        if (i != -1 && i != multiHeads[0].Length - 1)//中间非首、尾
                        {
                            if (multiHeads[j][i].Id == multiHeads[j][i + 1].Id)
                            {
                                mergeBegin = i;
                            }
                            else
                            {
                                if (mergeBegin != -1)
                                {

                                    // This branch keeps the text of the run's bottom cell
                                    // (mergeEnd) and writes it into the merged cell.
                                    TextFrame t1 = tb.Cell(mergeEnd + 1, j + 1).Shape.TextFrame;
                                    String s = t1.TextRange.Text;
                                    tb.Cell(mergeBegin + 1, j + 1).Merge(tb.Cell(mergeEnd + 1, j + 1));
                                    tb.Cell(mergeBegin + 1, j + 1).Shape.TextFrame.TextRange.Text = s;
                                }
                                mergeEnd = i;
                                mergeBegin = -1;
                            }
                        }
                    }
                }

                // 列方向的合并
                for (int i = 0; i < multiHeads[0].Length; ++i)
                {
                    mergeEnd = multiHeads.Count - 1;
                    mergeBegin = -1;
                    // The same run-closing walk as above, across the columns of head row i, with j
                    // = -1 as the sentinel.
                    for (int j = multiHeads.Count - 1; j >= -1; --j)
                    {
                        if (j == -1 && mergeBegin != -1)//最后了
                        {
                            tb.Cell(i + 1, mergeBegin + 1).Merge(tb.Cell(i + 1, mergeEnd + 1));
                            // At j == -1, j + 1 is 0, so the label comes from the first column's
                            // entry for this row.
                            tb.Cell(i + 1, mergeBegin + 1).Shape.TextFrame.TextRange.Text = multiHeads[j + 1][i].Label;

                        }
                        if (j != -1 && j != multiHeads.Count - 1)//中间非首、尾
                        {
                            if (multiHeads[j][i].Id == multiHeads[j + 1][i].Id)
                            {
                                mergeBegin = j;
                            }
                            else
                            {
                                if (mergeBegin != -1)
                                {

                                    tb.Cell(i + 1, mergeBegin + 1).Merge(tb.Cell(i + 1, mergeEnd + 1));
                                    tb.Cell(i + 1, mergeBegin + 1).Shape.TextFrame.TextRange.Text = multiHeads[j + 1][i].Label;
                                }
                                mergeEnd = j;
                                mergeBegin = -1;
                            }
                        }

                    }

                  
                }

            }
            catch
            {

            }
            return shp;
        }

        /// <summary>
        /// Returns strName if no shape on any slide already has it. Otherwise it replaces
        /// everything after the last underscore with a counter until the name is free. The counter
        /// starts at the parsed suffix, at 0 when the suffix is not a number, or at 1 when there
        /// was no underscore. Example: with "Sales_1" and "Sales_2" taken, "Sales_1" tries
        /// "Sales_1", then "Sales_2", and returns "Sales_3". strName must not be null.
        /// </summary>
        public string GetBookmakrName(String strName)
        {
            int index = strName.LastIndexOf("_");
            int nIndex = 1;
            if (index >= 0)
            {
                int.TryParse(strName.Substring(index + 1), out nIndex);

            }
            else
            {
                // With no underscore, "_" is appended and checked first, so "Report" comes back as
                // "Report_" when that name is free.
                strName += "_";
                index = strName.LastIndexOf("_");
            }
            string name = strName.Substring(0, index + 1);
            Hashtable nameSet = GetBookmarkNameSet();
            while (nameSet.Contains(strName))
            {
                strName = name + (nIndex++);
            }
            return strName;
        }

        /// <summary>
        /// Chooses the table to place, builds a table shape of at most 75 rows and 75 columns on
        /// the selected slide, and lets FillTable fill, merge, trim, name and tag it. A null table
        /// shows a message and returns null without adding any shape.
        /// </summary>
        protected override string InsertTable(OperationContex ctx)
        {

            Presentation pp = Application.ActivePresentation;

            if (ctx.InsertCount > 0)
            {
                // Same follow-on slide handling as InsertImage: later inserts go on a new slide
                // after the selected one.
                Slide slide = Application.ActivePresentation.Slides.Add(Application.ActiveWindow.Selection.SlideRange.SlideIndex + 1, PpSlideLayout.ppLayoutTitle);
                // 新增的幻灯片要选中
                slide.Select();
            }


            Selection ss = Application.ActiveWindow.Selection;
            Shapes shps = ss.SlideRange.Shapes;

            Table table = ctx.MergedTable??ctx.DataTableEx;
            if (ctx.Service is SpreadSheetReportModuleService)
            {
                // For spreadsheet modules without HasTable, only MergedTable counts. For example,
                // a null MergedTable then gives null even when DataTableEx is set.
                table = ctx.HasTable?(ctx.MergedTable ?? ctx.DataTableEx):ctx.MergedTable;
            }
            
            if (table == null)
            {
                MessageBox.Show(WordAddInBase.Resources.ActionBaseHandler_TableNoData, StringResource.SystemTip);
                return null;
            }
            
            int maxRow = Math.Min(table.RowCount, 75);
            int maxCol = Math.Min(table.ColCount, 75);
            Shape shp = shps.AddTable(maxRow, maxCol, 40, 120, pp.PageSetup.SlideWidth - 100, 300);
            FillTable(ctx, shp);
            return ctx.BookmarkName;

        }

        /// <summary>
        /// Copies each shape cell's text from the same 1-based cell of ctx's table, so the shape
        /// must not be larger than the source. Head rows are made bold, centred and cleared of
        /// error texts. Merges are collected, then applied; after that hidden rows and columns are
        /// deleted, and the shape receives a unique name and a TableContentControl tag.
        /// </summary>
        private void FillTable(OperationContex ctx, Shape shape)
        {

            int maxRow = shape.Table.Rows.Count;
            int maxCol = shape.Table.Columns.Count;

            NetOffice.PowerPointApi.Table tb = shape.Table;
            Table table = ctx.MergedTable ?? ctx.DataTableEx;

            // Head cells whose text exactly equals one of these spreadsheet error values are
            // emptied; body cells keep such text.
            String[] errorTexts = { "#N/A", "#DIV/0!", "#NAME?", "#NULL!", "#NUM!", "#REF!", "#VALUE!" };
            for (int i = 1; i <= maxRow; i++)
            {
                for (int j = 1; j <= maxCol; j++)
                {
                    NetOffice.PowerPointApi.TextFrame textFrame = tb.Cell(i, j).Shape.TextFrame;
                    if (i <= table.HeadRowCount)
                    {
                        textFrame.TextRange.Text = table.Cell(i, j).Text ?? string.Empty;
                        for (int k = 0; k < errorTexts.Length; k++)
                        {
                            if (textFrame.TextRange.Text == errorTexts[k])
                            {
                                textFrame.TextRange.Text = "";
                                break;

                            }
                        }
                        textFrame.TextRange.Font.Bold = MsoTriState.msoCTrue;
                        textFrame.HorizontalAnchor = MsoHorizontalAnchor.msoAnchorCenter;
                        textFrame.VerticalAnchor = MsoVerticalAnchor.msoAnchorMiddle;
                        // Head rows below the first copy the first row's font colour and fill
                        // colours.
                        if (i > 1)
                        {
                            NetOffice.PowerPointApi.TextFrame textFrameHead = tb.Cell(1, j).Shape.TextFrame;
                            textFrame.TextRange.Font.Color.RGB = textFrameHead.TextRange.Font.Color.RGB;
                            tb.Cell(i, j).Shape.Fill.BackColor = tb.Cell(1, j).Shape.Fill.BackColor;
                            tb.Cell(i, j).Shape.Fill.ForeColor = tb.Cell(1, j).Shape.Fill.ForeColor;
                        }
                    }
                    else
                    {
                        textFrame.TextRange.Text = table.Cell(i, j).Text ?? string.Empty;
                    }
                }

            }

            //处理合并单元格
            List<Cell> mergedCells = new List<Cell>();
            // A cell marked VMerge_First is paired with the last following VMerge_Next cell in its
            // column, taken at its ColTo column. Other cells spanning more than one column pair
            // with their row's ColTo cell. Pairs go into mergedCells as start, end.
            try
            {
                for (int i = 1; i <= table.RowCount; i++)
                {
                    for (int j = 1; j <= table.ColCount; j++)
                    {

                        Talsarix.WebClient.Data.Cell cell = table[i, j];
                        switch (cell.VerticalMerge)
                        {
                            case VMerge.VMerge_First:
                                //特殊处理纵向合并，需要这样计算
                                int iMerge = i + 1;
                                // Finds where the vertical run ends. Example: rows 3, 4, 5 of
                                // column j are First, Next, Next and row 6 is not; the loop stops
                                // at 6 and the decrement gives 5, so cells (3, j) to (5, ColTo)
                                // form the pair.
                                for (; iMerge <= table.RowCount; iMerge++)
                                {
                                    if (table[iMerge, j].VerticalMerge != VMerge.VMerge_Next)
                                        break;
                                }
                                iMerge--;//最后的时候会加1，需要减1
                                mergedCells.Add(tb.Cell(i, j));
                                mergedCells.Add(tb.Cell(iMerge, cell.ColTo));
                                break;

                            case VMerge.VMerge_Next:
                                break;

                            default:
                                if (cell.ColTo > cell.ColFrom)
                                {
                                    mergedCells.Add(tb.Cell(i, j));
                                    mergedCells.Add(tb.Cell(i, cell.ColTo));
                                }
                                break;
                        }

                        // Jumping j to ColTo makes the loop's j++ move past the columns a
                        // horizontal span covers. For example, ColFrom 2 and ColTo 4 continue at
                        // column 5.
                        if (cell.ColTo > cell.ColFrom)
                        {
                            j = cell.ColTo;
                        }
                    }
                }
            }
            catch
            {
                // tb.Cell throws when a source row or column lies past the shape's 75 cap. The
                // message is then shown, and the pairs gathered so far are still merged below.
                MessageBox.Show(Resources.PPT_More_75rows);
            }
            // Pairs are merged from the last collected to the first. Each start cell's text is
            // saved and restored after Merge, with null becoming an empty string.
            for (int i = mergedCells.Count / 2 - 1; i >= 0; --i)
            {
                TextFrame t1 = mergedCells[2 * i].Shape.TextFrame;
                String s = t1.TextRange.Text;
                mergedCells[2 * i].Merge(mergedCells[2 * i + 1]);
                t1.TextRange.Text = s ?? "";

            }

            //处理隐藏的行和列
            HiddenHandle(table, shape);

            //添加标签
            ctx.BookmarkName = GetBookmakrName(ctx.BookmarkName);
            shape.Name = ctx.BookmarkName;
            TableContentControl ctrl = new TableContentControl(ctx);
            ContentControlTag<ContentControlNode> tag = new ContentControlTag<ContentControlNode>
            {
                BookmarkName = ctrl.BookmarkName,
                ContentControl = ctrl
            };
            shape.Tags.Add("talsarix", Newtonsoft.Json.JsonConvert.SerializeObject(tag));

        }

        /// <summary>
        /// Deletes the shape columns and rows whose 1-based source indexes are listed as hidden.
        /// Each delete shifts the later indexes down by one, hence the subtraction of deletedCount;
        /// this matches the shift only when indexes come in ascending order. Example: hidden
        /// columns 2 and 5 delete column 2, then column 5 − 1 = 4.
        /// </summary>
        private void HiddenHandle(Table table, Shape shape)
        {
            int deletedCount = 0;
            table.ColumnsHidden.ForEach(col =>
            {
                shape.Table.Columns[col - deletedCount].Delete();
                deletedCount++;

            });

            deletedCount = 0;
            table.RowsHidden.ForEach(row =>
            {
                shape.Table.Rows[row - deletedCount].Delete();
                deletedCount++;

            });
        }



        /// <summary>
        /// 移除原来图片，插入新图片
        /// </summary>
        /// <param name="shape">原来的图片</param>
        private string refreshImage(Shape shape, string bookmarkName, string fileName)
        {


            // Position, size and tag are read first because the shape is deleted below. The new
            // picture fills the same box and gets back the name and tag.
            float top = shape.Top;
            float left = shape.Left;
            float width = shape.Width;
            float height = shape.Height;

            string tagvalue = shape.Tags["talsarix"];
            Shapes shapes = null;
            // Parent is a Slide for a shape on a slide and a SlideRange otherwise; either way, its
            // Shapes collection receives the replacement.
            if (shape.Parent is Slide)
            {

                shapes = (shape.Parent as Slide).Shapes;
                shape.Delete();
            }
            else
            {
                shapes = (shape.Parent as SlideRange).Shapes;
                shape.Delete();
            }

            shape = shapes.AddPicture(fileName, MsoTriState.msoCTrue, MsoTriState.msoCTrue, left, top, width, height);
            shape.Name = bookmarkName;
            shape.Tags.Add("talsarix", tagvalue);
            return bookmarkName;

        }

        /// <summary>
        /// Replaces the shape with a new embedded object made from fileName in the same box and
        /// restores its name. As in InsertExcelFile, no tag is written.
        /// </summary>
        private string refreshExcel(Shape shape, string bookmarkName, string fileName)
        {


            float top = shape.Top;
            float left = shape.Left;
            float width = shape.Width;
            float height = shape.Height;




            Shapes shapes = null;
            if (shape.Parent is Slide)
            {

                shapes = (shape.Parent as Slide).Shapes;
                shape.Delete();
            }
            else
            {
                shapes = (shape.Parent as SlideRange).Shapes;
                shape.Delete();
            }
            // Link is msoFalse, so the file's content is embedded rather than linked, and
            // DisplayAsIcon is off.
            shape = shapes.AddOLEObject(left, top, width, height, string.Empty, fileName, MsoTriState.msoFalse, null, -1, null, MsoTriState.msoFalse);
            shape.Name = bookmarkName;
            return bookmarkName;

        }

        /// <summary>
        /// True when some slide shape has that exact name; any COM error during the scan counts as
        /// false.
        /// </summary>
        protected override bool IsValidBookmark(string name)
        {
            try
            {
                return getShapeByBookmarkName(name) != null;
            }
            catch (Exception) { return false; }
        }

        protected override void doRefreshNodeData(OperationContex ctx, bool refreshFormat)
        {
            // A copy of the shapes is walked: a refresh may delete a shape and add its replacement.
            foreach (Shape shape in GetShapes(ctx.RefreshNode.BookmarkName).Cast<Shape>().ToList())
            {
                RefreshShapeByData(ctx, shape, refreshFormat);
            }

        }

        /// <summary>
        /// Chooses the refresh by the node's DisplayType. Cross tables become a new picture, common
        /// tables are rebuilt or refilled, and charts have their data refilled. Cell values and
        /// params get new text, and local Excel files are embedded again. Other types leave the
        /// shape alone.
        /// </summary>
        private void RefreshShapeByData(OperationContex ctx, Shape shape, bool refreshFormat)
        {
            AsyncTreeNode node = ctx.RefreshNode;


            // Table-like nodes, and cell values tied to a sheet, call CheckChangeToNodeSheetTable
            // before any table data is read from ctx.
            if (node.DisplayType == ReportDisplayType.CrossTable || node.DisplayType == ReportDisplayType.CommonTable || node.DisplayType == ReportDisplayType.SheetTable || (node.DisplayType == ReportDisplayType.CellValue && !string.IsNullOrEmpty(node.SheetName)))
            {
                ctx.CheckChangeToNodeSheetTable();
            }
            if (node.DisplayType == ReportDisplayType.CrossTable)
            {
                // A missing ChartIndex is built from the node id and ctx's insert sheet index, and
                // is kept on the node for later refreshes.
                ctx.RefreshNode.ChartIndex = ctx.RefreshNode.ChartIndex ?? new ChartInfo { ID = node.NodeId, Index = ctx.InsertSheetIndex };
                refreshImage(shape, node.BookmarkName, ctx.GetImageFile(ctx.RefreshNode.ChartIndex));
            }
            else if (node.DisplayType == ReportDisplayType.CommonTable)
            {
                Table table = ctx.MergedTable ?? ctx.DataTableEx;
                // When IsWps's path test matches, the table is always rebuilt and never refilled
                // in place.
                if (this.Application.Path.ToLower().Contains("wps office"))
                {
                    refreshFormat = true;
                }


                //表头或格式需要刷新
                if (refreshFormat)
                {
                    // The rebuilt table keeps the old width and height but moves back to left 40,
                    // top 120. Parent is cast to Slide, so this path needs the shape to sit on a
                    // slide.
                    Slide slide = (Slide)shape.Parent;
                    float width = shape.Width;
                    float height = shape.Height;

                    int maxRow = Math.Min(table.RowCount, 75);
                    int maxCol = Math.Min(table.ColCount, 75);
                    shape.Delete();
                    Shape newShape = slide.Shapes.AddTable(maxRow, maxCol, 40, 120, width, height);
                    FillTable(ctx, newShape);
                }
                else//仅需刷新数据
                {
                    // In-place refresh sizes the rows by DisplayRowCount, capped at 75, adding
                    // rows at the end or deleting them from the last row upwards.
                    int maxRow = Math.Min(table.DisplayRowCount, 75);
                    NetOffice.PowerPointApi.Table tb = shape.Table;
                    if (tb.Rows.Count < maxRow)
                    {
                        int rowCount = tb.Rows.Count;

                        for (var i = 0; i < maxRow - rowCount; i++)
                        {
                            tb.Rows.Add();
                        }
                    }
                    else if (tb.Rows.Count > maxRow)
                    {
                        for (var i = tb.Rows.Count; i > maxRow; i--)
                        {
                            tb.Rows[i].Delete();
                        }
                    }

                    //还原列宽
                    int pCol = table.DisplayColCount;
                    int sCol = tb.Columns.Count;

                    // New columns get the average width of the existing ones, then every width is
                    // written back from the list. Example: widths 100 and 200 with one column
                    // added give 150, and the columns are set to 100, 200 and 150.
                    if (sCol < pCol)
                    {
                        float totalWidth = 0;
                        var arrWidth = new List<float>();
                        foreach (NetOffice.PowerPointApi.Column col in tb.Columns)
                        {
                            totalWidth += col.Width;
                            arrWidth.Add(col.Width);
                        }
                        float width = totalWidth / tb.Columns.Count;
                        while (sCol < pCol)
                        {
                            tb.Columns.Add();
                            arrWidth.Add(width);
                            sCol += 1;
                        }
                        int i = 0;
                        foreach (NetOffice.PowerPointApi.Column col in tb.Columns)
                        {
                            col.Width = arrWidth[i++];
                        }
                    }
                    else if (sCol > pCol)
                    {
                        // Surplus columns are removed from the right until the count equals
                        // DisplayColCount.
                        while (sCol > pCol)
                        {
                            tb.Columns[sCol].Delete();
                            sCol -= 1;
                        }
                    }


                    // Walks source rows ii and columns jj, skipping hidden ones, while i and j
                    // track the shape cell and advance only for visible cells. Example: with row 2
                    // hidden, source row 3 goes to shape row 2. filled holds cell Shapes already
                    // written, so when two positions give the same Shape only the first source
                    // value lands.
                    List<Shape> filled = new List<Shape>();
                    for (int i = 1, ii = 1; i <= maxRow && ii <= table.RowCount; ii++)
                    {
                        if (table.RowsHidden.Contains(ii))
                            continue;
                        for (int j = 1, jj = 1; jj <= table.ColCount; jj++)
                        {
                            if (table.ColumnsHidden.Contains(jj))
                                continue;
                            Shape s = tb.Cell(i, j).Shape;
                            if (filled.FindIndex(x => x == s) < 0)
                            {
                                filled.Add(s);
                                NetOffice.PowerPointApi.TextFrame textFrame = s.TextFrame;
                                textFrame.TextRange.Text = table[ii, jj].GetDisplayValue();
                            }
                            ++j;
                        }
                        ++i;
                    }
                }
            }
            else if (node.DisplayType == ReportDisplayType.Chart)
            {
                // Native charts are refilled through their data workbook; other shapes are read as
                // OLE charts. setPlotBy is false, so chart type and plot direction stay as they
                // are.
                if (shape.HasChart == MsoTriState.msoTrue)
                {
                    refreshChart(ComUtil.GetChart(this, shape), false, ctx);
                }
                else
                {
                    refreshChart(ChartUtil.GetChart(shape.OLEFormat), false, ctx);
                }
            }
            else if (node.DisplayType == ReportDisplayType.CellValue || node.DisplayType == ReportDisplayType.Param)
            {
                Table table = ctx.MergedTable ?? ctx.DataTableEx;
                // The shape text is recomputed from the node's rule against the refreshed table.
                shape.TextFrame.TextRange.Text = getRuleValue(table, node.Rule);
            }
            else if (node.DisplayType == ReportDisplayType.LocalExcelFile)
            {
                refreshExcel(shape, node.BookmarkName, ctx.ExcelFile);

            }


        }

        /// <summary>
        /// Returns the first match in slide order, or null. Names compare ordinally and
        /// case-sensitively.
        /// </summary>
        private Shape getShapeByBookmarkName(string bookmarkName)
        {
            Presentation pp = Application.ActivePresentation;
            foreach (Slide slide in pp.Slides)
            {
                for (int i = 1; i <= slide.Shapes.Count; ++i)
                {
                    Shape shape = slide.Shapes[i];
                    if (string.Equals(bookmarkName, shape.Name))
                    {
                        return shape;

                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Embeds ctx.ExcelFile on the selected slide at left 40, top 120, slide width less 100
        /// wide and 300 high. The name is used as given, not made unique, and no tag is added, so
        /// OnSync does not pick this shape up.
        /// </summary>
        protected override string InsertExcelFile(OperationContex ctx)
        {

            string fileName = ctx.ExcelFile;
            Presentation pp = Application.ActivePresentation;
            Selection ss = Application.ActiveWindow.Selection;
            Shapes shps = ss.SlideRange.Shapes;

            Shape shp = shps.AddOLEObject(40, 120, pp.PageSetup.SlideWidth - 100, 300, String.Empty, fileName, MsoTriState.msoFalse, null, -1, null, MsoTriState.msoFalse);
            shp.Name = ctx.BookmarkName;

            return ctx.BookmarkName;
        }

        protected override string InsertChart(OperationContex ctx)
        {

            return insertOfficeChart(ctx.BookmarkName, ctx);

        }

        /// <summary>
        /// Adds a clustered column chart on the selected slide and fills its data workbook from
        /// ctx. It then gives the shape a unique name and a ChartContentControl tag.
        /// </summary>
        protected string insertOfficeChart(string bookmarkName, OperationContex ctx)
        {
            Presentation pp = Application.ActivePresentation;
            Selection ss = Application.ActiveWindow.Selection;
            Shapes shps = ss.SlideRange.Shapes;

            Shape shp = shps.AddChart(NetOffice.OfficeApi.Enums.XlChartType.xlColumnClustered, 40, 120, pp.PageSetup.SlideWidth - 100, 300);

            FillOfficeChartData_Excel(ComUtil.GetChart(this, shp), ctx, true);

            bookmarkName = GetBookmakrName(bookmarkName);
            shp.Name = bookmarkName;
            ChartContentControl ctrl = new ChartContentControl(ctx);
            ContentControlTag<ContentControlNode> tag = new ContentControlTag<ContentControlNode>
            {
                BookmarkName = ctrl.BookmarkName,
                ContentControl = ctrl
            };
            shp.Tags.Add("talsarix", Newtonsoft.Json.JsonConvert.SerializeObject(tag));
            return bookmarkName;
        }

        /// <summary>
        /// Opens the chart's data workbook, writes the table into its first sheet, points the chart
        /// at the filled range and closes the workbook. The finally block returns focus to
        /// PowerPoint even when filling fails.
        /// </summary>
        private void FillOfficeChartData_Excel(Chart chart, OperationContex ctx, bool setSourceData)
        {
            chart.ChartData.Activate();
            Workbook wkb = (Workbook)chart.ChartData.Workbook;
            Worksheet wst = (Worksheet)wkb.Sheets[1];
            Table table = ctx.MergedTable ?? ctx.DataTable;
            try
            {
                wst.Application.Visible = false;

                int[] chartFieldsIndex = ctx.GetChartFieldsIndex();
                ChartUtil.SetWorksheetData(wst, table, ctx.GetChartFieldsIndex());

                // The range runs from A1 to the column for the field count (all columns when
                // GetChartFieldsIndex is null), down to row RowCount − HeadRowCount + 1: one
                // header row plus the data rows. Example: 3 fields and 12 rows, 2 of them head,
                // end at the column ToExcelColumnName gives for 3, row 11.
                string sourceData = string.Format("'{0}'!$A$1:${1}${2}", wst.Name, ConvertUtil.ToExcelColumnName(chartFieldsIndex == null ? table.ColCount : chartFieldsIndex.Length), (table.RowCount - table.HeadRowCount + 1));
                chart.SetSourceData(sourceData);
                chart.Refresh();

                wkb.Close();
            }
            finally
            {
                try
                {
                    Application.Activate();
                }
                catch (Exception) { }
            }
            chart.Refresh(); // 防止出现空白区域

        }


        /// <summary>
        /// 插入oleChart对象的OfficeChart
        /// </summary>
        /// <param name="bookmarkName"></param>
        /// <param name="ctx"></param>
        /// <returns></returns>
        protected string insertOLEChart(string bookmarkName, OperationContex ctx)
        {
            // Embeds an empty OLE chart by class name on the selected slide, then fills it through
            // refreshChart with setPlotBy true. That call turns the line type set here into
            // clustered columns plotted by columns. The shape gets a unique name but no tag.
            Presentation pp = Application.ActivePresentation;
            Selection ss = Application.ActiveWindow.Selection;
            Shapes shps = ss.SlideRange.Shapes;

            string classCode = "MSGraph.Chart";
            Shape shp = shps.AddOLEObject(40, 120, pp.PageSetup.SlideWidth - 100, 300, classCode,
                null, MsoTriState.msoFalse, null, 0, null, MsoTriState.msoTrue);

            OLE.Chart.Chart chart = ChartUtil.GetChart(shp.OLEFormat);
            chart.ChartType = PelraVio.OLE.Chart.XlChartType.xlLine;


            refreshChart(chart, true, ctx);
            bookmarkName = GetBookmakrName(bookmarkName);
            shp.Name = bookmarkName;
            return bookmarkName;
        }

        /// <summary>
        /// Dispatches on the chart object: an OLE chart has its datasheet rewritten here; anything
        /// else is treated as a native Chart and refilled through its workbook.
        /// </summary>
        private void refreshChart(object c, bool setPlotBy, OperationContex ctx)
        {
            // 填充
            Table table = ctx.MergedTable ?? ctx.DataTable;
            if (c is OLE.Chart.Chart)
            {
                OLE.Chart.Chart chart = ((OLE.Chart.Chart)c);
                OLE.Chart.Application chartApp = chart.Application;
                OLE.Chart.DataSheet dataSheet = chartApp.DataSheet;
                OLE.Chart.Range range = dataSheet.Cells;

                try
                {

                    // The whole datasheet is cleared first, so no values from a larger earlier
                    // table remain.
                    chart.Application.DataSheet.Cells.Clear();
                    if (setPlotBy)
                    {
                        chart.ChartType = PelraVio.OLE.Chart.XlChartType.xlColumnClustered;
                        chart.Application.PlotBy = OLE.Chart.XlRowCol.xlColumns;
                    }
                    // Row 1 holds the head labels, and source data row i goes to datasheet row i −
                    // HeadRowCount + 1. For example, with HeadRowCount 1, data row 2 lands in
                    // sheet row 2.
                    for (int k = 0; k < table.Heads.Length; k++)
                        range[1, k + 1] = table.Heads[k];
                    for (int i = table.HeadRowCount + 1; i <= table.RowCount; i++)
                    {
                        for (int j = 1; j <= table.ColCount; j++)
                        {
                            // A cell's Value is written when present; otherwise its Text is.
                            if (table[i, j].Value != null)
                            {
                                range[i - table.HeadRowCount + 1, j] = table[i, j].Value;
                            }
                            else
                            {
                                range[i - table.HeadRowCount + 1, j] = table[i, j].Text;
                            }
                        }

                    }
                }
                finally
                {
                    // Update and Quit run even when filling fails, and PowerPoint is then
                    // activated again.
                    chartApp.Update();
                    chartApp.Quit();

                    Application.Activate();
                }


            }
            else
            {
                FillOfficeChartData_Excel((Chart)c, ctx, false);
            }
        }

        /// <summary>
        /// 插入单元格数值
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        protected override string InsertRuleValue(OperationContex ctx)
        {

            // Puts ctx.RuleValue in a 100×20 text box at the slide's top-left corner and gives it
            // a unique name. It tags the box as a cell or param control according to the rule
            // type; other rule types leave it untagged.
            Presentation pp = Application.ActivePresentation;
            Selection ss = Application.ActiveWindow.Selection;
            Shapes shps = ss.SlideRange.Shapes;

            Shape shp = shps.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, 0, 0, 100, 20);
            TextFrame tf = shp.TextFrame;
            tf.TextRange.Text = ctx.RuleValue;

            ctx.BookmarkName = GetBookmakrName(ctx.BookmarkName);
            shp.Name = ctx.BookmarkName;

            if (ctx.ResNode.Rule.type == CalculateRuleType.CellValue)
            {
                CellContentControl ctrl = new CellContentControl(ctx);
                ContentControlTag<ContentControlNode> tag = new ContentControlTag<ContentControlNode>
                {
                    BookmarkName = ctrl.BookmarkName,
                    ContentControl = ctrl
                };
                shp.Tags.Add("talsarix", Newtonsoft.Json.JsonConvert.SerializeObject(tag));
            }
            else if (ctx.ResNode.Rule.type == CalculateRuleType.ConditionValue)
            {
                ParamContentControl ctrl = new ParamContentControl(ctx);
                ContentControlTag<ContentControlNode> tag = new ContentControlTag<ContentControlNode>
                {
                    BookmarkName = ctrl.BookmarkName,
                    ContentControl = ctrl
                };
                shp.Tags.Add("talsarix", Newtonsoft.Json.JsonConvert.SerializeObject(tag));
            }

            return ctx.BookmarkName;
        }

        #region 文档相关


        /// <summary>
        /// Saving is true only while the save runs, and finally resets it even if saving throws. A
        /// presentation whose FullName exists on disk is saved in place and that path returned;
        /// otherwise it is saved as fileName, which is returned.
        /// </summary>
        public override string SaveCurrentDocument(string fileName)
        {
            Saving = true;
            try
            {
                if (File.Exists(Application.ActivePresentation.FullName))
                {
                    Application.ActivePresentation.Save();
                    return Application.ActivePresentation.FullName;
                }
                else
                {
                    Application.ActivePresentation.SaveAs(fileName);
                    return fileName;
                }
            }
            finally
            {
                Saving = false;
            }
        }



        /// <summary>
        /// fileNameObj must be a string. The file opens read-write, not as untitled, and with a
        /// window.
        /// </summary>
        public override void openDocByDir(object fileNameObj)
        {
            string fileName = (string)fileNameObj;
            Application.Presentations.Open(fileName, MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoTrue);
        }

        /// <summary>
        /// Any failure, such as no active presentation, gives false instead of an exception.
        /// </summary>
        public override bool closeCurrentDoc()
        {
            try
            {
                Application.ActivePresentation.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
        /// <summary>
        /// Lazily yields every shape named bookmarkName in slide order. Callers that delete or add
        /// shapes copy the results first, because removing a shape shifts the indexes this walk
        /// depends on.
        /// </summary>
        public IEnumerable GetShapes(string bookmarkName)
        {
            Presentation pp = Application.ActivePresentation;
            foreach (Slide slide in pp.Slides)
            {
                for (int i = 1; i <= slide.Shapes.Count; ++i)
                {
                    Shape shape = slide.Shapes[i];
                    if (string.Equals(bookmarkName, shape.Name))
                    {
                        yield return shape;

                    }
                }
            }
        }

        protected override void OnClearReportData(AsyncTreeNode reportNode)
        {
            // A copy of the shapes is walked: clearing a picture deletes it and adds a blank one.
            foreach (Shape shape in GetShapes(reportNode.BookmarkName).Cast<Shape>().ToList())
            {
                ClearShapeData(shape, reportNode);
            }
        }

        /// <summary>
        /// Native charts open their data through ActivateChartDataWindow from version 15, or
        /// Activate before that. Cells from row 2 to 65535 in columns 1 to 26 are cleared, so row 1
        /// stays; the workbook is then closed, opened again and closed. Other shapes are treated as
        /// OLE charts, whose whole datasheet is cleared.
        /// </summary>
        private void ClearChart(Shape shape)
        {
            if (ComUtil.HasChart(this, shape) == MsoTriState.msoTrue)
            {
                Chart chart = ComUtil.GetChart(this, shape);

                if (ApplicationVersion >= 15)
                {
                    chart.ChartData.ActivateChartDataWindow();
                }
                else
                {
                    chart.ChartData.Activate();
                }

                var workbook = (Workbook)chart.ChartData.Workbook;
                var worksheet = (Worksheet)workbook.Sheets[1];
                workbook.Application.Visible = false;

                try
                {
                    worksheet.Cells.Range(worksheet.Cells[2, 1], worksheet.Cells[65535, 26]).Clear();
                    chart.Refresh();

                    workbook.Close();
                    if (ApplicationVersion >= 15)
                    {
                        chart.ChartData.ActivateChartDataWindow();
                    }
                    else
                    {
                        chart.ChartData.Activate();
                    }
                    workbook = (Workbook)chart.ChartData.Workbook;
                    workbook.Close();
                }
                finally
                {
                    chart.Refresh();
                    // Only below version 15 is focus handed back to PowerPoint, matching the
                    // Activate path used for those versions.
                    if (ApplicationVersion < 15)
                    {
                        Application.Activate();
                    }
                }
            }
            else
            {
                var chart = ChartUtil.GetChart(shape.OLEFormat);
                chart.Application.DataSheet.Cells.Clear();
                chart.Application.Update();

                chart.Application.Quit();
            }

        }

        /// <summary>
        /// Empties a shape according to its report type: table cells below the head rows, chart
        /// data, the text of cell values and params, or a cross-table picture replaced by a blank
        /// image. Other types are left alone.
        /// </summary>
        private void ClearShapeData(Shape shape, AsyncTreeNode reportNode)
        {

            switch (reportNode.DisplayType)
            {
                case ReportDisplayType.CommonTable:
                    NetOffice.PowerPointApi.Table tb = shape.Table;
                    int maxRow = tb.Rows.Count;
                    int maxCol = tb.Columns.Count;
                    // The first HeadRowNum rows keep their text; with 2 head rows, clearing starts
                    // at row 3.
                    for (int i = 1 + reportNode.HeadRowNum; i <= maxRow; i++)//处理单元格数据
                    {
                        for (int j = 1; j <= maxCol; j++)
                        {
                            tb.Cell(i, j).Shape.TextFrame.TextRange.Text = "";

                        }
                    }
                    break;
                case ReportDisplayType.Chart:
                    ClearChart(shape);
                    break;
                case ReportDisplayType.CellValue:
                case ReportDisplayType.Param:
                    shape.TextFrame.TextRange.Text = "";
                    break;
                case ReportDisplayType.CrossTable:
                    DashboardService service = new DashboardService(WebConnect);

                    // The blank image takes the query's chart size when openQuery on the report's
                    // parent node succeeds, and 600×400 otherwise. The finally block runs either
                    // way, so the picture is always replaced and the temporary file deleted.
                    string fileName = null;
                    Size size = new Size(600, 400);
                    try
                    {
                        service.openQuery(((AsyncTreeNode)reportNode.Parent).NodeId);
                        size = service.ChartSize;

                    }
                    catch (Exception) { }
                    finally
                    {
                        fileName = DashboardService.getBlankImage(size.Width, size.Height);
                        refreshImage(shape, reportNode.BookmarkName, fileName);

                        FileUitl.SafeDelete(fileName);
                        try
                        {
                            service.closeQuery();

                        }
                        catch (Exception) { }

                    }
                    break;
                default:
                    break;
            }


        }

        protected override void OnDeleteReport(AsyncTreeNode reportNode)
        {
            // Shapes are gathered before any is deleted, because GetShapes walks slide indexes
            // lazily and a deletion would shift them.
            List<Shape> deleteList = new List<Shape>();

            foreach (Shape shape in GetShapes(reportNode.BookmarkName))
            {
                deleteList.Add(shape);
            }
            foreach (Shape shape in deleteList)
            {
                shape.Delete();

            }
        }

        /// <summary>
        /// Selects every slide holding a shape with the node's name, then that shape, so with
        /// several matches the last one ends up selected. An error selecting the shape is ignored
        /// and leaves its slide selected.
        /// </summary>
        protected override void doSelectReportEvent(object sender, AsyncTreeNode node)
        {
            if (Application.Presentations.Count == 0)
            {
                return;
            }
            Presentation pp = Application.ActivePresentation;
            foreach (Slide slide in pp.Slides)
            {
                for (int i = 1; i <= slide.Shapes.Count; ++i)
                {
                    Shape shape = slide.Shapes[i];
                    if (string.Equals(node.BookmarkName, shape.Name))
                    {
                        slide.Select();
                        try
                        {
                            shape.Select(MsoTriState.msoTrue);
                        }
                        catch (Exception) { }
                    }
                }
            }



        }
        #region 一些助手函数

        /// <summary>
        /// A Hashtable used as a set: its keys are every shape name across all slides, and its
        /// values are unused. Duplicate names collapse into one key.
        /// </summary>
        protected Hashtable GetBookmarkNameSet()
        {
            Hashtable hash = new Hashtable();

            Presentation pp = Application.ActivePresentation;
            foreach (Slide slide in pp.Slides)
            {
                for (int i = 1; i <= slide.Shapes.Count; ++i)
                {
                    Shape shape = slide.Shapes[i];
                    hash[shape.Name] = string.Empty;

                }
            }
            return hash;
        }

        #endregion

        #region IPluginInterface 成员

        /// <summary>
        /// The open dialog accepts .ppt and .pptx files.
        /// </summary>
        public override ConfigInfo getOpenDocConfig()
        {
            ConfigInfo configInfo = new ConfigInfo();
            configInfo.addExtName("ppt");
            configInfo.addExtName("pptx");
            configInfo.setClickOkButtonMessage(Resources.Select_PPT_File);

            return configInfo;
        }

        /// <summary>
        /// Version 12 and above use pptx; lower versions use ppt.
        /// </summary>
        public override string getFileExt()
        {
            if (ApplicationVersion >= 12)
            {
                return "pptx";
            }
            return "ppt";

        }
        #endregion

        #region IAddIn 成员

        public override PluginType PluginType
        {
            get { return PluginType.PowerPointAddin; }
        }

        public override bool IsOfficeAddin
        {
            get { return true; }
        }

        /// <summary>
        /// Image lookup is delegated to the add-in object.
        /// </summary>
        public override System.Drawing.Image GetMsoImage(string id,Size size)
        {
            return Addin.GetMsoImage(id, size);
        }
 
 

        public override bool IsRegister
        {
            get { return RegTool.Instance.IsRegister; }
        }

        public override string UserName
        {
            get { return RegTool.Instance.UserName; }
        }

        #endregion
        /// <summary>
        /// 检查格式
        /// </summary>
        /// <returns></returns>
        public override bool CheckFileFormat()
        {
            // Only a file that exists on disk is checked, so an unsaved presentation passes. Any
            // extension other than .pptx, compared in lower case, shows a message and fails.
            if (File.Exists(Application.ActivePresentation.FullName))
            {
                string extension = System.IO.Path.GetExtension(Application.ActivePresentation.FullName);
                extension = extension.ToLower();
                if (extension != ".pptx")
                {

                    MessageBox.Show(Resources.CheckFileFormat_MustBePPT, StringResource.SystemTip);
                    return false;

                }
            }
            return true;
        }

        /// <summary>
        /// Drops report nodes whose bookmark no longer names any shape, then head nodes left
        /// without children. Nodes with no bookmark name stay.
        /// </summary>
        public override void RemoveMissingResources()
        {
            TreeView treeView = getResourcePane().getImportResourceTree();
            if (treeView == null)
            {
                return;
            }
            // Copies of the node lists are walked: a node removed from a list would shift the next out of the walk.
            foreach (TreeNode node in new ArrayList(treeView.Nodes))
            {
                if (node != null && node.Nodes != null)
                {

                    foreach (AsyncTreeNode fnode in new ArrayList(node.Nodes))//遍历报表节点
                    {
                        if (fnode != null && !string.IsNullOrEmpty(fnode.BookmarkName))
                        {
                            // A fresh enumerator's MoveNext is true once any shape has the name,
                            // so the scan stops at the first match.
                            if (!GetShapes(fnode.BookmarkName).GetEnumerator().MoveNext())
                            {
                                fnode.Remove();
                            }
                        }
                    }
                    if (node.Nodes.Count == 0)
                    {
                        node.Remove();
                    }
                }
            }
        }

        /// <summary>
        /// True when the application's install path, in lower case, contains the text the table
        /// refresh also checks.
        /// </summary>
        public override bool IsWps()
        {
            if (this.Application.Path.ToLower().Contains("wps office"))
            {
                return true;
            }
            return false;
        }
    }
}
