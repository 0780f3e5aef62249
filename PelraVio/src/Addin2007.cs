/*
 * Connects a Word or PowerPoint add-in's ribbon to a host-specific action handler that does the
 * work behind each button. The constructor builds that handler once. Every later ribbon callback
 * reads login state from the handler and open-document state from the host to decide what is
 * enabled, pressed or run. When the handler raises UpdateUIEvent, the ribbon is invalidated so
 * Office asks these callbacks again.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using Talsarix.WebClient;
using WordAddInBase;
using System.Resources;
using NetOffice;
using NetOffice.OfficeApi;
using NetOffice.ExcelApi;
using NetOffice.WordApi;
using NetOffice.PowerPointApi;
using System.Windows.Forms.Design;

namespace PelraVio
{
    class Addin2007 : AddinBase
    {
        /// <summary>
        /// Set once in the constructor to a WordActionHandler or PowerPointActionHandler. Every
        /// callback below dereferences it, and it is only assigned for the Word and PPT add-in
        /// types.
        /// </summary>
        private ActionBaseHandler actionHandler; 

        #region 构造函数
        public Addin2007(object addin)
            : base(addin)
        {
            // The addin argument is cast to the concrete add-in class matching AddinType, so the
            // type reported by the base must agree with the object passed in, or the cast throws.
            if (this.AddinType == PluginType.WORD)
            {
                WordAddin wordAddin = (WordAddin)addin;
                // All handler properties are filled in before Init is called, and the UI event is
                // wired only after Init returns.
                WordActionHandler handler = new WordActionHandler(); 
                handler.CustomTaskPanes = wordAddin.TaskPanes;
                handler.Application = (NetOffice.WordApi.Application)Application;
                handler.WordAddin = wordAddin; 
                actionHandler = handler;
                actionHandler.ApplicationVersion = ConvertUtil.GetApplicationVersion(wordAddin.Application.Version, 9);
                actionHandler.ApplicationBuild = ConvertUtil.GetBuildVesion(wordAddin.Application.Build);
                handler.Init();
                // Refresh requests from the handler reach actionHandler_UpdateUIEvent, which
                // invalidates the ribbon.
                actionHandler.UpdateUIEvent += new EventHandler<EventArgs>(actionHandler_UpdateUIEvent);
            }
            else if (this.AddinType == PluginType.PPT)
            {
                PowerPointAddin powerPointAddin = (PowerPointAddin)addin;
                // Same sequence as the Word branch, using the PowerPoint add-in's task panes and
                // application.
                PowerPointActionHandler handler = new PowerPointActionHandler(); 
                handler.CustomTaskPanes = powerPointAddin.TaskPanes;
                handler.Application = (NetOffice.PowerPointApi.Application)Application;
                handler.Addin = powerPointAddin;
                actionHandler = handler;
                actionHandler.ApplicationVersion = ConvertUtil.GetApplicationVersion(powerPointAddin.Application.Version, 9);
                actionHandler.ApplicationBuild = ConvertUtil.GetBuildVesion(powerPointAddin.Application.Build);
                handler.Init();
                actionHandler.UpdateUIEvent += new EventHandler<EventArgs>(actionHandler_UpdateUIEvent);
            }
        }

        /// <summary>
        /// Invalidate makes Office re-query the ribbon callbacks, so enabled and pressed states are
        /// recomputed from the current login and document state. The null checks skip the refresh
        /// when no ribbon object has been stored on the add-in.
        /// </summary>
        void actionHandler_UpdateUIEvent(object sender, EventArgs e)
        {
            if (AddIn is WordAddin)
            {
                WordAddin addin = (WordAddin)AddIn;
                if (addin.RibbionUi != null)
                {
                    addin.RibbionUi.Invalidate();
                }
            }
            else if (AddIn is PowerPointAddin)
            {
                PowerPointAddin addin = (PowerPointAddin)AddIn;
                if (addin.RibbionUi != null)
                {
                    addin.RibbionUi.Invalidate();
                }
            }
        }

        #endregion

        #region 属性

        /// <summary>
        /// Reported straight from the action handler; no licence state is kept here.
        /// </summary>
        public override bool HasLicense
        {
            get
            {
                return actionHandler.HasLicense;
            }
        }

        #endregion

        #region 回调函数
        /// <summary>
        /// Buttons that work on the open document need both an active document or presentation and
        /// a logged-in web connection. Login and logout are mutually exclusive on hasLogging, open
        /// needs only login, and configuration, help, about and update check are always on. Ids not
        /// listed, such as locate, fall through to true. For example, when logged in with no window
        /// open, refreshBtn is disabled while open stays enabled.
        /// </summary>
        public override bool OnGetEnabled(IRibbonControl control)
        {
            // Computed once up front, even for controls whose case does not use it.
            bool hasContent = HasContent();
            switch (control.Id)
            {
                case "PelraVio2007.enalbleParamPanelBtn":
                case "PelraVio2007.paramLayoutBtn":
                case "PelraVio2007.refreshBtn":
                case "PelraVio2007.webPageConfig":
                case "PelraVio2007.syncBtn":
                    return hasContent && actionHandler.WebConnect.hasLogging;
                case "PelraVio2007.loginBtn":
                    return !actionHandler.WebConnect.hasLogging;
                case "PelraVio2007.logoutBtn":
                    return actionHandler.WebConnect.hasLogging;
                case "PelraVio2007.save":
                case "PelraVio2007.saveas":
                    return hasContent && actionHandler.WebConnect.hasLogging;
                case "PelraVio2007.clearBtn":
                    return hasContent && actionHandler.WebConnect.hasLogging; 
                case "PelraVio2007.staticBtn":
                    return hasContent && actionHandler.WebConnect.hasLogging; 
                case "PelraVio2007.open":
                    return actionHandler.WebConnect.hasLogging ;
                case "PelraVio2007.panelBtn":
                    return hasContent && actionHandler.WebConnect.hasLogging;
                case "PelraVio2007.configBtn":
                    return true;
                case "PelraVio2007.helpBtn":
                    return true;
                case "PelraVio2007.aboutBtn":
                    return true;
                case "PelraVio2007.checkUpdate":
                    return true;
            }
            return true;

        }



        /// <summary>
        /// Has an empty body, so nothing happens here when a Word task pane is created.
        /// </summary>
        public override void OnPaneCreated( CustomTaskPane pane, NetOffice.WordApi.Window window)
        {

        }

        /// <summary>
        /// Forwards to the concrete handler built in the constructor; a handler of any other type
        /// gets no call.
        /// </summary>
        public override void OnStartupComplete()
        {
            
            if (actionHandler is WordActionHandler)
            {
                ((WordActionHandler)actionHandler).OnStartupComplete();
            }
            else if (actionHandler is PowerPointActionHandler)
            {
                ((PowerPointActionHandler)actionHandler).OnStartupComplete();
            }
        }

        /// <summary>
        /// Static, so it counts CreateUserInterface calls across every Addin2007 instance rather
        /// than per instance.
        /// </summary>
        public static int _instanceCount;

        public override void CreateUserInterface()
        {
            _instanceCount++;
            actionHandler.OnCreateUI();  
        }

        public override void RemoveUserInterface()
        {
             
        }



        /// <summary>
        /// True when the host has at least one window and the active window holds a document (Word)
        /// or presentation (PowerPoint). Any other add-in type yields false. The window count is
        /// checked first, so ActiveWindow is only read when a window exists.
        /// </summary>
        private bool HasContent()
        {
            bool result = false;
            if (this.AddinType == PluginType.WORD)
            {
                NetOffice.WordApi.Application app = (NetOffice.WordApi.Application)Application;
                if (app.Windows.Count > 0)
                {
                    result = app.ActiveWindow.Document != null;
                }
            }
            else if (this.AddinType == PluginType.PPT)
            {
                NetOffice.PowerPointApi.Application app = (NetOffice.PowerPointApi.Application)Application;
                if (app.Windows.Count > 0)
                {
                    result = app.ActiveWindow.Presentation != null;
                }
            }
            return result; 

        }

        // 所有的Action回调函数
        public override void OnAction(IRibbonControl control)
        {

            // Routes a ribbon click to the matching handler action; unknown ids do nothing.
            switch (control.Id)
            {
                case "PelraVio2007.loginBtn":
                    actionHandler.doLogin();
                    break;
                case "PelraVio2007.logoutBtn":
                    actionHandler.doLogout();
                    break;
                case "PelraVio2007.configBtn":
                    // Saved settings may name another language: the texts follow it.
                    if (actionHandler.doSetting())
                        AddinCommon.Config();
                    break;
                case "PelraVio2007.paramLayoutBtn":
                   actionHandler.ParamLayout();
                    break;
                case "PelraVio2007.panelBtn":
                    actionHandler.doShowResourcePane();
                    break;
                case "PelraVio2007.refreshBtn":
                    actionHandler.doRefreshData(null);
                    break;
                case "PelraVio2007.clearBtn":
                    actionHandler.doClearData();
                    break;
                case "PelraVio2007.staticBtn":
                    actionHandler.doToStaticData();
                    break;
                case "PelraVio2007.syncBtn":
                    actionHandler.OnSync();
                    break;
                case "PelraVio2007.save":
                     actionHandler.doSaveDoc();
                    break;
                case "PelraVio2007.saveas":
                    actionHandler.SaveAs(true); 
                    break;
                case "PelraVio2007.open":
                    actionHandler.doOpenDoc();
                    break;
                case "PelraVio2007.helpBtn":
                    actionHandler.doOpenHelp();
                    break;
                case "PelraVio2007.aboutBtn":
                    actionHandler.About();
                    break;
                case "PelraVio2007.webPageConfig":
                    actionHandler.WebParamLayout();
                    break;
                case "PelraVio2007.checkUpdate":
                    // The update check is given the server URL currently reported by the web
                    // connection.
                    AutoUpdateTool.AutoUpdate(true, actionHandler.WebConnect.getServerInfo().serverURL);
                    break;
                case "PelraVio2007.locate":
                    actionHandler.Locate(); 
                    break; 
                default: break;
            }
        } 

        /// <summary>
        /// The pane toggle mirrors whether the handler's pane is visible. The parameter-panel
        /// toggle shows unpressed whenever there is no open content or no login, whatever the
        /// handler's stored flag says, which matches its disabled state in OnGetEnabled. Other ids
        /// report unpressed.
        /// </summary>
        public override bool OnGetPressed(IRibbonControl control)
        {
            if (control.Id == "PelraVio2007.panelBtn")
            {
                return actionHandler.IsPaneVisible;
            }
            else if(control.Id == "PelraVio2007.enalbleParamPanelBtn")
            {
                if (!HasContent() ||!actionHandler.WebConnect.hasLogging)
                {
                    return false;
                }
                return actionHandler.EnalbleParamPanel;
            }
            return false;
        } 

        /// <summary>
        /// The pane toggle shows or hides the task pane. The parameter-panel toggle stores the new
        /// state on the handler. Other ids are ignored.
        /// </summary>
        public override void OnPressedAction(IRibbonControl control, bool pressed)
        {
            if (control.Id == "PelraVio2007.panelBtn")
            {
                if (pressed)
                {
                    actionHandler.showCustomTaskPane();
                }
                else
                {
                    actionHandler.hideResourcePane();
                }
            }
            else if (control.Id == "PelraVio2007.enalbleParamPanelBtn")
            {
                actionHandler.EnalbleParamPanel = pressed;
            }
               
        } 
        #endregion
        #region 实体Function
        /// <summary>
        /// 定义自定义函数的基本属性
        /// </summary>
        private class Function
        {
            /// <summary>
            /// 函数名称
            /// </summary>
            public string name;
            /// <summary>
            /// 函数别名
            /// </summary>
            public string alias;
            /// <summary>
            /// 函数ID
            /// </summary>
            public string id;
            /// <summary>
            /// 函数描述
            /// </summary>
            public string desc;
            /// <summary>
            /// 函数所属类型
            /// </summary>
            public string systemId;
        }
        #endregion
    }

}
