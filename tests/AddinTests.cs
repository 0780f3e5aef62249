/*
 * Tests that load the Word and PowerPoint add-ins through AddinHost, drive them by their ribbon
 * callbacks as Office would, and check the shared handler, panes and registry afterwards. All
 * tests share one ServerFixture from the "ActionBaseHandler" collection, so xUnit starts one
 * report server for them and runs them one after another rather than in parallel. A load, click or
 * login goes through Record, which answers any modal dialogs and returns their texts for the
 * asserts. The registration test writes real registry keys and removes them again, together with
 * any parents it left empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Tools;
using NetOffice.Tools;
using PelraVio;
using WordAddInBase;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Word and PowerPoint add-ins in the in-memory hosts: loading, the login against the
    /// stand-in report server (which grants no licence) and registration.
    /// </summary>
    [Collection("ActionBaseHandler")]
    public class AddinTests
    {
        /// <summary>
        /// Shared by every test in the collection, so each AddinHost logs in to the same running
        /// server.
        /// </summary>
        private readonly ServerFixture fixture;

        public AddinTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        private AddinHost Load(string host)
        {
            // Any host name other than "Word" loads PowerPoint.
            return host == "Word" ? AddinHost.Word(fixture) : AddinHost.PowerPoint(fixture);
        }

        [Theory, InlineData("Word"), InlineData("PowerPoint")]
        public void AddinLoadsWithItsRibbonAndPane(string host)
        {
            using (AddinHost office = Load(host))
            {
                // Loading records every dialog it shows, so this asserts a silent start.
                Assert.Empty(office.Dialogs);
                Assert.Equal(host + "ActionHandler", office.Handler.GetType().Name);
                string[] buttons = { "loginBtn", "logoutBtn", "configBtn", "open", "save", "saveas", "panelBtn", "refreshBtn", "clearBtn", "staticBtn",
                    "syncBtn", "enalbleParamPanelBtn", "paramLayoutBtn", "webPageConfig", "helpBtn", "aboutBtn", "checkUpdate", "locate" };
                // Assert.Subset takes the superset first: each listed id, prefixed with
                // "PelraVio2007.", must be in the ribbon XML, which may hold more controls.
                Assert.Subset(office.ControlIds.ToHashSet(), buttons.Select(b => "PelraVio2007." + b).ToHashSet());
                Assert.False(string.IsNullOrEmpty((string)office.Get("PelraVio2007.loginBtn", "getLabel")));
                // Get returns object, so the expected states are boxed too: login enabled and
                // logout disabled before any login.
                Assert.Equal(new object[] { true, false }, new[] { office.Get("PelraVio2007.loginBtn", "getEnabled"), office.Get("PelraVio2007.logoutBtn", "getEnabled") });

                // LogIn gets past the licence check and then opens the task pane, so exactly one
                // pane must exist afterwards.
                office.LogIn();
                _CustomTaskPane pane = Assert.Single(office.Panes);
                Assert.True(pane.Visible);
                Assert.IsType<TaskPaneControl>(pane.ContentControl);
                Assert.Equal(new object[] { false, true, true }, new[] { office.Get("PelraVio2007.loginBtn", "getEnabled"), office.Get("PelraVio2007.logoutBtn", "getEnabled"), office.Get("PelraVio2007.panelBtn", "getPressed") });
                // The count rises each time the add-in calls IRibbonUI.Invalidate on the host, so
                // a refresh after login must have happened.
                Assert.NotEqual(0, office.Invalidations);
            }
        }

        [Theory, InlineData("Word"), InlineData("PowerPoint")]
        public void LoginWithoutLicenceEndsLoggedOut(string host)
        {
            using (AddinHost office = Load(host))
            {
                // This is the add-in's real login path; Record captures the message box text, and
                // the no-permission tip must be the only dialog.
                Assert.Equal(new[] { WordAddInBase.Resources.Tip_NoPermission }, office.Click("PelraVio2007.loginBtn"));
                Assert.False(office.Handler.HasLicense);
                Assert.False(office.Handler.WebConnect.hasLogging);
                Assert.False(office.Handler.WebConnect.isLogged());
                // The login button is enabled again, so the user can retry.
                Assert.True((bool)office.Get("PelraVio2007.loginBtn", "getEnabled"));
            }
        }

        /// <summary>PowerPoint 2007 with no presentation open: the refused login ends logged out too.</summary>
        [Fact]
        public void LoginWithoutLicenceEndsLoggedOutInPowerPoint2007WithNoPresentation()
        {
            // Version "12.0" makes the in-memory PowerPoint report itself as 2007.
            using (AddinHost office = AddinHost.PowerPoint(fixture, "12.0"))
            {
                // Closing the last window before any pane exists throws in the window's event, which Office drops.
                try
                {
                    ((NetOffice.PowerPointApi.Application)office.Application).ActivePresentation.Close();
                }
                catch (InvalidOperationException)
                {
                }
                Assert.Equal(new[] { WordAddInBase.Resources.Tip_NoPermission }, office.Click("PelraVio2007.loginBtn"));
                Assert.False(office.Handler.WebConnect.isLogged());
            }
        }

        /// <summary>PowerPoint with no presentation open: panes asked for before the pane factory came are each made once it comes.</summary>
        [Fact]
        public void PanesAskedForBeforeThePaneFactoryAreMadeWithIt()
        {
            // The add-in is connected directly rather than through AddinHost, so no pane factory
            // exists until CTPFactoryAvailable is called below.
            var addin = new PowerPointAddin();
            var panes = new List<_CustomTaskPane>();
            Array custom = new object[0];
            ((IDTExtensibility2)addin).OnConnection(new NetOffice.PowerPointApi.Application(), ext_ConnectMode.ext_cm_Startup, addin, ref custom);
            try
            {
                addin.AddCustomTaskPane(typeof(TaskPaneControl), "First", null);
                // Before the factory exists, AddCustomTaskPane returns a TaskPaneInfo that keeps
                // the requested title.
                Assert.Equal("Second", ((TaskPaneInfo)addin.AddCustomTaskPane(typeof(TaskPaneControl), "Second", null)).Title);
                // Handing over the factory creates each queued pane, so both requests appear in
                // panes and report IsLoaded.
                addin.CTPFactoryAvailable(panes);
                Assert.Equal(2, panes.Count);
                Assert.Equal(new[] { true, true }, addin.TaskPanes.Select(p => p.IsLoaded));
            }
            finally
            {
                ((IDTExtensibility2)addin).OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
                // Runs in finally, so the created panes are deleted even when an assert fails.
                panes.ToList().ForEach(p => p.Delete());
            }
        }

        [Fact]
        public void RegistrationWritesTheAddinKeys()
        {
            const string word = @"Software\Microsoft\Office\Word\AddIns\PelraVio.WordAddin";
            const string ppt = @"Software\Microsoft\Office\PowerPoint\AddIns\PelraVio.PowerPointAddin";
            // A per-user key of the PowerPoint add-in, which registering for the machine removes.
            Registry.CurrentUser.CreateSubKey(ppt).Close();
            try
            {
                WordAddin.RegisterFunction(typeof(WordAddin));
                PowerPointAddin.RegisterFunction(typeof(PowerPointAddin));
                foreach (string path in new[] { word, ppt })
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
                        Assert.Equal(3, key.GetValue("LoadBehavior"));
                }
                Assert.Null(Registry.CurrentUser.OpenSubKey(ppt));
            }
            finally
            {
                // Cleanup runs in finally, so a failed assert still leaves the registry as it was.
                DeleteWithEmptyParents(Registry.LocalMachine, word);
                DeleteWithEmptyParents(Registry.LocalMachine, ppt);
                DeleteWithEmptyParents(Registry.CurrentUser, ppt);
            }
        }

        /// <summary>
        /// Deletes the key's tree, then walks up one parent at a time and deletes each parent that
        /// has no subkeys and no values. It stops at the first parent that is missing or still in
        /// use, and it never deletes the top segment. Example: for the Word path it checks
        /// ...\Word\AddIns, then ...\Office\Word, then Software\Microsoft\Office, then
        /// Software\Microsoft, and stops before Software.
        /// </summary>
        private static void DeleteWithEmptyParents(RegistryKey hive, string path)
        {
            // With false as the second argument, a missing key is not an error, so cleanup after a
            // failed registration does not throw.
            hive.DeleteSubKeyTree(path, false);
            for (path = path.Substring(0, path.LastIndexOf('\\')); path.Contains('\\'); path = path.Substring(0, path.LastIndexOf('\\')))
            {
                using (RegistryKey key = hive.OpenSubKey(path))
                {
                    // A null key means the parent is already gone, and a parent with any content
                    // belongs to something else, so both end the walk.
                    if (key == null || key.SubKeyCount > 0 || key.ValueCount > 0)
                        return;
                }
                hive.DeleteSubKey(path, false);
            }
        }
    }
}
