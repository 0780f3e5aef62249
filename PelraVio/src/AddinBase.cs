/*
 * Wraps a Word or PowerPoint add-in object for the shared add-in code. The constructor detects
 * which of the two add-in types it was given, records the matching PluginType and host
 * Application, then initialises authentication. Subclasses must build and remove the user
 * interface and report HasLicense, which CheckLicense uses to block an action. The other virtual
 * hooks for pane creation, connection, startup and ribbon callbacks do nothing by default; ribbon
 * controls stay enabled and unpressed unless a subclass overrides them.
 */
using System;
using System.Windows.Forms;
using NetOffice.WordApi;
using NetOffice.OfficeApi;
using NetOffice;
using Talsarix.WebClient.Authentication;
using NetOffice.PowerPointApi;
using WordAddInBase;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace PelraVio
{
    #region AddinBase
    abstract class AddinBase
    {
        public AddinBase(object addin)
        {
            AddIn = addin;

            // If the object is neither add-in type, AddinType keeps its default value and
            // Application stays null, but AuthManager.Init still runs.
            if (AddIn is WordAddin)
            {
                this.AddinType = PluginType.Word;
                this.Application = (AddIn as WordAddin).Application;
            }
            else if (AddIn is PowerPointAddin)
            {
                this.AddinType = PluginType.PowerPoint;
                this.Application = (AddIn as PowerPointAddin).Application;
            }
            AuthManager.Init();
        }

        public abstract void CreateUserInterface();

        public abstract void RemoveUserInterface();

        public virtual void CheckLicense()
        {
            if (!HasLicense)
            {
                MessageBox.Show(Resources.CheckLicense_NOLicense, StringResource.SystemTip);
                // Throwing after the message stops the calling code from going on when no license
                // is present.
                throw new ValbenixLicenseExcetpion();
            }
        }

        public abstract bool HasLicense
        {
            get;
        }

        public object AddIn { get; protected set; }

        public object Application { get; protected set; }

        public PluginType AddinType { get; protected set; }

        public virtual void OnPaneCreated(CustomTaskPane pane, NetOffice.WordApi.Window window)
        {
        }

        public virtual void OnPaneCreated(CustomTaskPane pane, Presentation window)
        {
        }

        public virtual void OnConnection(object Application, NetOffice.Tools.ext_ConnectMode ConnectMode, object AddInInst, ref System.Array custom)
        {
        }

        public virtual void OnStartupComplete()
        {

        }

        public virtual void OnAction(IRibbonControl control)
        {
        }

        public virtual bool OnGetEnabled(IRibbonControl control)
        {
            return true;
        }

        public virtual void OnPressedAction(IRibbonControl control, bool pressed)
        {
        }

        public virtual bool OnGetPressed(IRibbonControl control)
        {
            return false;
        }
    }
    #endregion
}
