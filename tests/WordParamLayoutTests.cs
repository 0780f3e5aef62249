/*
 * Drives the parameter layout and the parameter panel of a Word document through the add-in's
 * dialogs; WordWithParameters gives a document whose items need three parameters. Layout tests
 * script ParamLayoutForm, either selecting grid ranges and pressing its tool buttons through Tool
 * or dropping a cell into the hidden list through Hide. They then read the saved layout back from
 * the document's settings with ParamLayoutSetting.ParseXml. Panel tests open the public parameter
 * panel and read its controls inside the dialog callback, while the panel is up.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SourceGrid;
using WordAddInBase;
using WordAddInBase.ParameterPanel;
using WordAddInBase.ParameterPanel.CustomComponent;
using WordAddInBase.Tree;
using Xunit;

namespace Tests
{
    /// <summary>The parameter layout of a Word document (issue 8, job 9).</summary>
    [Collection("ActionBaseHandler")]
    public class WordParamLayoutTests
    {
        /// <summary>
        /// Public is included too, so Field reaches a control whether the form declares it public
        /// or not.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private readonly ServerFixture fixture;

        public WordParamLayoutTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        private static object Field(object o, string name)
        {
            // GetField returns null for an unknown name, so a wrong field name fails here with a
            // NullReferenceException.
            return o.GetType().GetField(name, Any).GetValue(o);
        }

        /// <summary>Word with items of two reports: parameters category, then region and year.</summary>
        private AddinHost WordWithParameters()
        {
            AddinHost office = AddinHost.Word(fixture);
            office.LogIn();
            // OK accepts the parameter dialog raised by each insertion; Cancel afterwards makes
            // later dialogs that are not scripted back out.
            office.Answer = DialogResult.OK;
            foreach (string report in new[] { "Sales grid", "Sales by region" })
                office.Insert(office.Node(false, "Sales analysis", "Regional sales", report).Nodes.Cast<AsyncTreeNode>().First(n => n.DisplayType == ReportDisplayType.GRID));
            office.Answer = DialogResult.Cancel;
            return office;
        }

        /// <summary>In the layout dialog: selects that range of the grid and clicks that tool button.</summary>
        private static void Tool(Form form, Range range, string button)
        {
            var grid = (Grid)Field(form, "grid1");
            // Clearing first means that only the given range is selected when the tool button
            // acts.
            grid.Selection.ResetSelection(false);
            // SourceGrid's Range takes start row, start column, end row and end column, so
            // Range(0, 0, 0, 0) is the top-left cell.
            grid.Selection.SelectRange(range, true);
            ((ToolStripButton)Field(form, button)).PerformClick();
        }

        /// <summary>In the layout dialog: drags the parameter at that cell into the hidden list.</summary>
        private static void Hide(Form form, int row, int column)
        {
            // The drag payload type is private to ParamLayoutForm; it is found by name and built
            // from the grid and the cell position.
            System.Type drag = typeof(ParamLayoutForm).GetNestedType("CellDragObject", Any);
            object obj = System.Activator.CreateInstance(drag, Field(form, "grid1"), new Position(row, column));
            var data = new DataObject();
            data.SetData(drag, obj);
            // The drop handler is called directly with a DataObject carrying that payload and a
            // Move effect.
            typeof(ParamLayoutForm).GetMethod("dataGridView1_DragDrop", Any).Invoke(form, new object[] { null, new DragEventArgs(data, 0, 0, 10000, DragDropEffects.Move, DragDropEffects.Move) });
        }

        [Fact]
        public void WebPageConfigStoresTheLayoutInTheDocument()
        {
            using (AddinHost office = WordWithParameters())
            {
                office.OnDialog = form =>
                {
                    // Inserts a column at the left, hides region's cell, merges two cells of the
                    // second row and centres a cell of the first row, then accepts.
                    Tool(form, new Range(0, 0, 0, 0), "toolStripButtonInsertCol");
                    Hide(form, 1, 1);
                    Tool(form, new Range(1, 0, 1, 1), "toolStripButtonMerge");
                    Tool(form, new Range(0, 1, 0, 1), "toolStripButtonAlignCenter");
                    ((Button)Field(form, "buttonOK")).PerformClick();
                };
                // The web page config button opens the layout dialog, whose title is the one text
                // returned.
                Assert.Equal(new[] { "参数布局" }, office.Click("PelraVio2007.webPageConfig"));
                ParamLayoutSetting layout = ParamLayoutSetting.ParseXml(office.Handler.CurrentDoc.Settings);
                Assert.Equal(new[] { "P_REGION" }, layout.HiddenIds);
                // Flattening the cells row by row into id,colspan pairs lets one comparison check
                // the ids, their order and every span; EMPTY marks a cell with no parameter.
                Assert.Equal(new[] { "EMPTY,1", "P_CATEGORY,1", "EMPTY,2", "EMPTY,0", "EMPTY,1", "P_YEAR,1" }, layout.Cells.SelectMany(r => r).Select(c => c.id + "," + c.colspan));
                // Cell [0][1], category's cell, keeps the centre alignment set on it through
                // Range(0, 1, 0, 1).
                Assert.Equal("center", layout.Cells[0][1].align);
            }
        }

        [Fact]
        public void SplitAndDeleteColumnKeepTheOtherCells()
        {
            using (AddinHost office = WordWithParameters())
            {
                office.OnDialog = form =>
                {
                    Tool(form, new Range(0, 0, 0, 0), "toolStripButtonInsertCol");
                    Tool(form, new Range(0, 0, 1, 1), "toolStripButtonSplit");
                    Tool(form, new Range(2, 0, 2, 0), "toolStripButtonDeleteCol");
                    ((Button)Field(form, "buttonOK")).PerformClick();
                };
                office.Click("PelraVio2007.paramLayoutBtn");
                ParamLayoutSetting layout = ParamLayoutSetting.ParseXml(office.Handler.CurrentDoc.Settings);
                // After the split and the column delete, only the three parameter cells remain,
                // each spanning one column.
                Assert.Equal(new[] { "P_CATEGORY,1", "P_REGION,1", "P_YEAR,1" }, layout.Cells.SelectMany(r => r).Select(c => c.id + "," + c.colspan));
                // A layout with nothing hidden may hold HiddenIds as null, so null counts as empty
                // here.
                Assert.Empty(layout.HiddenIds ?? new string[0]);
            }
        }

        [Fact]
        public void ParamLayoutPlacesTheParameterPanel()
        {
            using (AddinHost office = WordWithParameters())
            {
                office.OnDialog = form =>
                {
                    Tool(form, new Range(0, 0, 0, 0), "toolStripButtonInsertCol");
                    Hide(form, 1, 1);
                    ((Button)Field(form, "buttonOK")).PerformClick();
                };
                office.Click("PelraVio2007.paramLayoutBtn");
                // The layout dialog alone is enough to record region as hidden.
                Assert.Equal(new[] { "P_REGION" }, ParamLayoutSetting.ParseXml(office.Handler.CurrentDoc.Settings).HiddenIds);

                // The document's parameter panel: category and year in the second column, region hidden.
                string[] labels = null;
                // Each label is captured with its location, so the test checks both which
                // parameters show and where.
                office.OnDialog = form => labels = ((Control)Field(form, "panelParams")).Controls.OfType<Label>().Select(l => l.Text + l.Location).ToArray();
                office.Record(() => Assert.Null(office.Handler.showPublicParameterPanel()));
                // Both labels share X 430, so they sit in one column, with year 90 pixels below
                // category; region has no label because it is hidden.
                Assert.Equal(new[] { "Category：{X=430,Y=15}", "Year：{X=430,Y=105}" }, labels);
            }
        }

        [Fact]
        public void ParameterPanelChecksTheSavedValues()
        {
            using (AddinHost office = WordWithParameters())
            {
                office.OnDialog = form =>
                {
                    if (form is WebParameterSettingForm web)
                    {
                        web.paramvalues = "[{\"id\":\"P_MEASURE\",\"name\":\"measure\",\"alias\":\"Measure\",\"value\":\"CUSTOMERS\",\"displayValue\":\"Customers\"}]";
                        form.DialogResult = DialogResult.OK;
                    }
                };
                office.Answer = DialogResult.OK;
                office.Insert(office.Node(false, "Sales analysis", "Regional sales", "Sales map").Nodes.Cast<AsyncTreeNode>().Single(n => n.DisplayType == ReportDisplayType.PARAM));
                office.Answer = DialogResult.Cancel;
                // Saved values are pairs of value and display text: region's saved value is
                // Northeast, and measure's is CUSTOMERS, shown as Customers.
                office.Handler.CurrentDoc.parametersValueDic["P_REGION"] = new List<string> { "Northeast", "Northeast" };
                office.Handler.CurrentDoc.parametersValueDic["P_MEASURE"] = new List<string> { "CUSTOMERS", "Customers" };

                // Regions: Northeast alone, not North; measures (a radio list): the saved Customers.
                string[] regions = null, measures = null;
                office.OnDialog = form =>
                {
                    var panel = (Control)Field(form, "panelParams");
                    // Only checked nodes of the region tree box are collected, to show that the
                    // saved Northeast checks nothing else.
                    regions = panel.Controls.OfType<ComboTreeBox>().Single(c => c.Name == "P_REGION").Nodes.Where(n => n.Checked).Select(n => n.Text).ToArray();
                    measures = panel.Controls.OfType<TableLayoutPanel>().Single().Controls.OfType<RadioButton>().Where(r => r.Checked).Select(r => r.Text).ToArray();
                };
                office.Record(() => Assert.Null(office.Handler.showPublicParameterPanel()));
                Assert.Equal(new[] { "Northeast" }, regions);
                Assert.Equal(new[] { "Customers" }, measures);
            }
        }

        [Fact]
        public void ListParameterGivesOnePairOfItsCheckedValues()
        {
            using (AddinHost office = AddinHost.Word(fixture))
            {
                office.LogIn();
                office.Answer = DialogResult.OK;
                office.Insert(office.Node(false, "Sales analysis", "Reports", "Staff parameter report").Nodes.Cast<AsyncTreeNode>().First(n => n.DisplayType == ReportDisplayType.GRID));
                office.Answer = DialogResult.Cancel;

                // Departments (a list of check boxes, Sales checked): Support checked too, then none.
                List<string> both = null, none = null;
                office.OnDialog = form =>
                {
                    var boxes = ((Control)Field(form, "panelParams")).Controls.OfType<TableLayoutPanel>().Single().Controls.OfType<CheckBox>().ToList();
                    boxes.Single(b => b.Text == "Support").Checked = true;
                    // The P_DEPT values are read right after each change, while the form is still
                    // open.
                    both = ((IParamContainer)form).getParamValuesByParameterId("P_DEPT");
                    boxes.ForEach(b => b.Checked = false);
                    none = ((IParamContainer)form).getParamValuesByParameterId("P_DEPT");
                };
                office.Record(() => Assert.Null(office.Handler.showPublicParameterPanel()));
                // Checked boxes join into one comma list, given twice as the value and display
                // pair; with none checked, both are empty strings.
                Assert.Equal(new[] { "Sales,Support", "Sales,Support" }, both);
                Assert.Equal(new[] { "", "" }, none);
            }
        }
    }
}
