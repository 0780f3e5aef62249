/*
 * Drives the PowerPoint add-in inside an in-process host. Each test starts an AddinHost, usually
 * logged in through Start, and clicks ribbon controls by id. It answers any dialogs through
 * OnDialog callbacks that reach the forms' non-public controls by reflection. Results are read
 * back from the slides, from the Talsarix custom XML part parsed by Part, from the task panes and
 * from the files the shared server keeps. Names saved to the server end in the process id held in
 * Run, so concurrent runs on one machine do not collide in My documents.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using NetOffice.PowerPointApi;
using PelraVio;
using Talsarix.Core;
using WordAddInBase;
using WordAddInBase.DocEdit;
using WordAddInBase.Resource;
using WordAddInBase.Tree;
using Xunit;
using Application = NetOffice.PowerPointApi.Application;
using Blank = NetOffice.PowerPointApi.Enums.PpSlideLayout;

namespace Tests
{
    /// <summary>
    /// The PowerPoint add-in's jobs of the session, the panes and the presentation on the server,
    /// run from the ribbon of the in-memory PowerPoint behind the licence check (issue 9).
    /// </summary>
    [Collection("ActionBaseHandler")]
    public class PowerPointJobsTests
    {
        /// <summary>
        /// Lets Field read non-public as well as public instance fields, which is how the tests
        /// reach the controls of dialogs they do not own.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>Ends the names saved: the local copies go to one folder for all test runs on the machine.</summary>
        private static readonly string Run = " " + System.Diagnostics.Process.GetCurrentProcess().Id;
        /// <summary>
        /// Injected by xUnit; the same server answers every test here, and Stored reads its files
        /// directly.
        /// </summary>
        private readonly ServerFixture fixture;

        public PowerPointJobsTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Looks the field up on the runtime type of o only. An unknown name makes GetField return
        /// null, so the call fails with a NullReferenceException, and a wrong T fails the cast.
        /// </summary>
        private static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, Any).GetValue(o);
        }

        /// <summary>PowerPoint of that version, logged in behind the licence check.</summary>
        private static AddinHost Start(ServerFixture fixture, string version = "16.0")
        {
            // The version string selects the PowerPoint version the host presents; "12.0" gives
            // the single shared pane checked in PowerPoint2007SharesOnePane.
            AddinHost office = AddinHost.PowerPoint(fixture, version);
            // Tests that must run without a session, such as the language and update checks, skip
            // Start and call AddinHost.PowerPoint directly.
            office.LogIn();
            office.Answer = DialogResult.OK;
            return office;
        }

        /// <summary>Inserts the table of the "Sales grid" report into the selected slide.</summary>
        private static void InsertGrid(AddinHost office)
        {
            // Walks the catalogue path to the report and takes its first child shown as a grid;
            // First throws if the report offers no grid.
            office.Insert(office.Node(false, "Sales analysis", "Regional sales", "Sales grid").Nodes.Cast<AsyncTreeNode>().First(n => n.DisplayType == ReportDisplayType.GRID));
        }

        private static Shape[] Shapes(Application ppt)
        {
            // Flattens the shapes of every slide in slide order, so Single on the result means
            // exactly one shape in the whole presentation.
            return ppt.ActivePresentation.Slides.Cast<Slide>().SelectMany(s => s.Shapes.Cast<Shape>()).ToArray();
        }

        /// <summary>The Talsarix part of the active presentation.</summary>
        private static XmlDocument Part(AddinHost office)
        {
            var xml = new XmlDocument();
            // Parsed anew on every call from the current document's customer XML, so each read
            // sees the part as it is after the latest job.
            xml.LoadXml(office.Handler.CurrentDoc.GetCustomerXml());
            return xml;
        }

        private static SeldeRia.ResourceSelectControl Chooser(Form form)
        {
            return Field<SeldeRia.ResourceSelectControl>(form, "resourceSelectControl1");
        }

        private static void SelectMyDocuments(Form form)
        {
            TreeView tree = Chooser(form).ResTreeView;
            // Only root nodes are searched, and Single throws unless exactly one is labelled "My
            // documents".
            tree.SelectedNode = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "My documents");
        }

        /// <summary>Answers the save dialog: My documents, that name, Save.</summary>
        private static Action<Form> SaveAs(string name)
        {
            return form =>
            {
                // Other dialogs raised during the same click are left alone, so only the save
                // dialog is answered.
                if (!(form is SaveDocDialog))
                    return;
                SelectMyDocuments(form);
                Field<TextBox>(form, "textBoxName").Text = name;
                // OK is pressed only after both the folder and the name are set.
                Field<Button>(form, "buttonOK").PerformClick();
            };
        }

        private byte[] Stored(string id)
        {
            // Reads the bytes the server holds for resource id straight from its data folder, so
            // comparisons bypass the web client.
            return File.ReadAllBytes(fixture.Server.Data.FilePath(id));
        }

        [Fact]
        public void LogoutWritesTheImportTreeAndEndsTheSession()
        {
            using (AddinHost office = Start(fixture))
            {
                InsertGrid(office);
                // Logging out must raise no dialog: Click's result is empty here, while the
                // dialog-driven tests below expect one entry.
                Assert.Empty(office.Click("PelraVio2007.logoutBtn"));
                // The nested node's bookmarkName equals the name of the one shape the grid
                // created, so the import tree was written into the part before the session ended.
                Assert.Equal(Shapes((Application)office.Application).Single().Name, Part(office).SelectSingleNode("/Talsarix/ImportResourceTree/Node/Node/@bookmarkName").Value);
                Assert.NotNull(Part(office).SelectSingleNode("/Talsarix/ParameterSettings"));
                Assert.False(office.Handler.WebConnect.isLogged());
                // With no session the only pane is hidden and the login button is enabled again.
                Assert.False(office.Panes.Single().Visible);
                Assert.Equal(true, office.Get("PelraVio2007.loginBtn", "getEnabled"));
            }
        }

        [Fact]
        public void TheRibbonFollowsTheLanguageChosenInTheSettings()
        {
            // The dialog changes process-wide state, so the settings language, the resource texts
            // and the UI culture are saved here and put back in finally for later tests.
            string language = AddinSettings.Instance.Language, texts = ResourceService.Language;
            var culture = Thread.CurrentThread.CurrentUICulture;
            using (AddinHost office = AddinHost.PowerPoint(fixture))
            {
                try
                {
                    // Counts ribbon invalidations before the click; a higher count afterwards
                    // shows the ribbon was asked to fetch its labels again.
                    int invalidations = office.Invalidations;
                    office.OnDialog = form =>
                    {
                        ((ComboBox)form.Controls["serverConfigControl"].Controls["talsarixComboBoxLanguage"]).SelectedItem = "English";
                        ((Button)form.Controls["buttonOK"]).PerformClick();
                    };
                    office.Click("PelraVio2007.configBtn");
                    // A fresh AddinSettings is read rather than Instance, so the new language must
                    // reach settings created after the dialog; the login label is then fetched in
                    // English.
                    Assert.Equal("en", new AddinSettings().Language);
                    Assert.Equal("Log In", office.Get("PelraVio2007.loginBtn", "getLabel"));
                    Assert.True(office.Invalidations > invalidations);
                }
                finally
                {
                    AddinSettings.Instance.Language = language;
                    ResourceService.Language = texts;
                    Thread.CurrentThread.CurrentUICulture = culture;
                }
            }
        }

        [Fact]
        public void EachWindowHasItsOwnPane()
        {
            using (AddinHost office = Start(fixture))
            {
                Application ppt = (Application)office.Application;
                DocumentWindow first = ppt.ActiveWindow;
                // Adding a presentation opens a second window and makes it active; its pane is not
                // yet shown, so the toggle reads unpressed.
                ppt.Presentations.Add().Slides.Add(1, Blank.ppLayoutBlank).Select();
                Assert.Equal(false, office.Get("PelraVio2007.panelBtn", "getPressed"));
                office.Click("PelraVio2007.panelBtn", true);
                // Panes are listed in window order: the first window's pane stays visible from
                // login, and the second is now shown, each with its own content control.
                Assert.Equal(new[] { true, true }, office.Panes.Select(p => p.Visible));
                Assert.NotSame(office.Panes[0].ContentControl, office.Panes[1].ContentControl);
                office.Click("PelraVio2007.panelBtn", false);
                Assert.Equal(new[] { true, false }, office.Panes.Select(p => p.Visible));
                // Back in the first window, the toggle reflects that window's pane, which is still
                // visible, rather than the one just hidden.
                first.Activate();
                Assert.Equal(true, office.Get("PelraVio2007.panelBtn", "getPressed"));
            }
        }

        /// <summary>Before 2010 PowerPoint has one pane: it shows the resource pane of the active window.</summary>
        [Fact]
        public void PowerPoint2007SharesOnePane()
        {
            using (AddinHost office = Start(fixture, "12.0"))
            {
                Application ppt = (Application)office.Application;
                // With version 12.0 there is one pane, and its TaskPaneControl swaps child
                // resource panes as windows change.
                var control = (TaskPaneControl)office.Panes.Single().ContentControl;
                ResourcePane own = control.ResourcePane;
                ppt.Presentations.Add().Slides.Add(1, Blank.ppLayoutBlank).Select();
                Assert.True(office.Panes.Single().Visible);
                Assert.NotSame(own, control.ResourcePane);
                // Both resource panes are children of the control: the first window's is hidden
                // and the new window's is shown.
                Assert.Equal(new[] { false, true }, control.Controls.Cast<Control>().Select(c => c.Visible));
                // The new window's resource pane has the catalogue and is wired: its item goes into that window's slide and tree.
                InsertGrid(office);
                Assert.Single(Shapes(ppt));
                Assert.Single(control.ResourcePane.GetImportBookmarkNodes());
                // Closing the second presentation brings back the first window's resource pane and
                // removes the other from the control's children.
                ppt.ActivePresentation.Close();
                Assert.Same(own, control.ResourcePane);
                Assert.Equal(new Control[] { own }, control.Controls.Cast<Control>());
            }
        }

        [Fact]
        public void SaveUploadsAlsoOnPowerPointsOwnSave()
        {
            using (AddinHost office = Start(fixture))
            {
                Application ppt = (Application)office.Application;
                InsertGrid(office);
                // Run makes the name unique to this process, so the server's orgname, which gains
                // the .pptx extension, can be checked exactly.
                office.OnDialog = SaveAs("Deck" + Run);
                office.Click("PelraVio2007.save");
                string id = office.Handler.CurrentDoc.RemoteFileNodeId;
                Assert.Equal("Deck" + Run + ".pptx", (string)fixture.Server.Data.Get(id, "admin")["document"]["orgname"]);
                Assert.Equal(File.ReadAllBytes(ppt.ActivePresentation.FullName), Stored(id));

                // Snapshot of the first upload, so the second save can be shown to replace it.
                byte[] published = Stored(id);
                ppt.ActivePresentation.Slides[1].Shapes.AddTextbox(NetOffice.OfficeApi.Enums.MsoTextOrientation.msoTextOrientationHorizontal, 10, 10, 100, 20).TextFrame.TextRange.Text = "Outlook";
                // This save goes through PowerPoint itself, not the ribbon; the server copy must
                // still change and again equal the local file.
                office.Record(() => ppt.ActivePresentation.Save());
                Assert.NotEqual(published, Stored(id));
                Assert.Equal(File.ReadAllBytes(ppt.ActivePresentation.FullName), Stored(id));
            }
        }

        [Fact]
        public void SavingDropsTheItemsWhoseShapesWereDeleted()
        {
            using (AddinHost office = Start(fixture))
            {
                Application ppt = (Application)office.Application;
                InsertGrid(office);
                InsertGrid(office);
                // Both grid shapes are deleted, leaving their two tree entries without shapes
                // before the save.
                foreach (Shape shape in Shapes(ppt))
                    shape.Delete();
                office.OnDialog = SaveAs("Empty deck" + Run);
                office.Click("PelraVio2007.save");
                // Saving prunes those entries from both the pane's import tree and the
                // ImportResourceTree element of the part.
                Assert.Empty(office.Handler.getResourcePane().getImportResourceTree().Nodes);
                Assert.Empty(Part(office).SelectSingleNode("/Talsarix/ImportResourceTree").ChildNodes);
            }
        }

        [Fact]
        public void SaveAsReopensThePresentationFromTheServer()
        {
            using (AddinHost office = Start(fixture))
            {
                Application ppt = (Application)office.Application;
                InsertGrid(office);
                office.OnDialog = SaveAs("Review copy" + Run);
                office.Click("PelraVio2007.saveas");
                string id = office.Handler.CurrentDoc.RemoteFileNodeId;
                Assert.Equal("Review copy" + Run + ".pptx", (string)fixture.Server.Data.Get(id, "admin")["document"]["orgname"]);
                // Still one presentation open: the saved copy replaced the local one, and its file
                // equals what the server stores.
                Assert.Equal(1, ppt.Presentations.Count);
                Assert.Equal(Stored(id), File.ReadAllBytes(ppt.ActivePresentation.FullName));
                // The reopened presentation keeps its tree: the only bookmark node points at the
                // only shape, and the last pane is shown.
                Assert.Equal(Shapes(ppt).Single().Name, office.Handler.getResourcePane().GetImportBookmarkNodes().Single().BookmarkName);
                Assert.True(office.Panes.Last().Visible);
            }
        }

        [Fact]
        public void OpenDownloadsThePresentationWithItsTree()
        {
            using (AddinHost office = Start(fixture))
            {
                Application ppt = (Application)office.Application;
                InsertGrid(office);
                office.OnDialog = SaveAs("Opened deck" + Run);
                office.Click("PelraVio2007.save");
                // Captured before closing, because they are compared with what the download
                // restores.
                string id = office.Handler.CurrentDoc.RemoteFileNodeId, bookmark = Shapes(ppt).Single().Name;
                ppt.ActivePresentation.Close();

                office.OnDialog = form =>
                {
                    if (!(form is OpenDocDialog))
                        return;
                    SelectMyDocuments(form);
                    // Single throws unless exactly one listed item bears the saved name.
                    Chooser(form).ResListView.Items.Cast<ListViewItem>().Single(i => i.Text == "Opened deck" + Run).Selected = true;
                    Field<Button>(form, "buttonOK").PerformClick();
                };
                // Only the open dialog appears; afterwards the presentation carries the same
                // remote id, shape name and tree entry as before closing.
                Assert.Single(office.Click("PelraVio2007.open"));
                Assert.Equal(id, office.Handler.CurrentDoc.RemoteFileNodeId);
                Assert.Equal(bookmark, Shapes(ppt).Single().Name);
                Assert.True(office.Panes.Last().Visible);
                Assert.Equal(bookmark, office.Handler.getResourcePane().GetImportBookmarkNodes().Single().BookmarkName);
            }
        }

        [Fact]
        public void AboutShowsTheServersVersionAndLicence()
        {
            using (AddinHost office = Start(fixture))
            {
                // Filled by the dialog callback while Click runs, and checked after it returns.
                string server = null, licensee = null;
                office.OnDialog = form =>
                {
                    server = Field<Label>(form, "labelServer").Text;
                    // Reads the second row of the licence grid as key=value from its first two
                    // cells.
                    DataGridViewRow row = Field<DataGridView>(form, "licenseGrid").Rows[1];
                    licensee = row.Cells[0].Value + "=" + row.Cells[1].Value;
                };
                Assert.Single(office.Click("PelraVio2007.aboutBtn"));
                Assert.Contains("Report Server (stand-in) 1.0.0", server);
                Assert.Equal("授权客户=Sample Company", licensee);
            }
        }

        [Fact]
        public void CheckForUpdatesOffersTheServersNewerVersion()
        {
            using (AddinHost office = AddinHost.PowerPoint(fixture))
            {
                string offer = null;
                // Joins the texts of the dialog's top-level controls with "|", so the version is
                // found wherever it is shown.
                office.OnDialog = form => offer = string.Join("|", form.Controls.Cast<Control>().Select(c => c.Text));
                Assert.Single(office.Click("PelraVio2007.checkUpdate"));
                Assert.Contains("1.0.1.0", offer);
            }
        }

        [Fact]
        public void WebPageConfigKeepsTheLayoutInThePresentation()
        {
            using (AddinHost office = Start(fixture))
            {
                InsertGrid(office);
                // The configuration dialog is confirmed without changes; its result is still
                // written into the Settings element of the part.
                office.OnDialog = form => Field<Button>(form, "buttonOK").PerformClick();
                Assert.Single(office.Click("PelraVio2007.webPageConfig"));
                Assert.Contains("P_CATEGORY", Part(office).SelectSingleNode("/Talsarix/Settings").OuterXml);
            }
        }

        [Fact]
        public void TheParameterPanelToggleIsKeptInThePresentation()
        {
            using (AddinHost office = Start(fixture))
            {
                // Click with true presses the toggle; the part stores the flag as the text "True",
                // and getPressed reads it back.
                office.Click("PelraVio2007.enalbleParamPanelBtn", true);
                Assert.Equal("True", Part(office).SelectSingleNode("/Talsarix/EnalbleParamPanel/@value").Value);
                Assert.Equal(true, office.Get("PelraVio2007.enalbleParamPanelBtn", "getPressed"));
            }
        }
    }
}
