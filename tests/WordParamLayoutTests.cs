using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SourceGrid;
using WordAddInBase;
using WordAddInBase.ParameterPanel;
using WordAddInBase.Tree;
using Xunit;

namespace Tests
{
    /// <summary>The parameter layout of a Word document (issue 8, job 9).</summary>
    [Collection("ActionBaseHandler")]
    public class WordParamLayoutTests
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private readonly ServerFixture fixture;

        public WordParamLayoutTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        private static object Field(object o, string name)
        {
            return o.GetType().GetField(name, Any).GetValue(o);
        }

        /// <summary>Word with items of two reports: parameters category, then region and year.</summary>
        private AddinHost WordWithParameters()
        {
            AddinHost office = AddinHost.Word(fixture);
            office.LogIn();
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
            grid.Selection.ResetSelection(false);
            grid.Selection.SelectRange(range, true);
            ((ToolStripButton)Field(form, button)).PerformClick();
        }

        /// <summary>In the layout dialog: drags the parameter at that cell into the hidden list.</summary>
        private static void Hide(Form form, int row, int column)
        {
            System.Type drag = typeof(ParamLayoutForm).GetNestedType("CellDragObject", Any);
            object obj = System.Activator.CreateInstance(drag, Field(form, "grid1"), new Position(row, column));
            var data = new DataObject();
            data.SetData(drag, obj);
            typeof(ParamLayoutForm).GetMethod("dataGridView1_DragDrop", Any).Invoke(form, new object[] { null, new DragEventArgs(data, 0, 0, 10000, DragDropEffects.Move, DragDropEffects.Move) });
        }

        [Fact]
        public void WebPageConfigStoresTheLayoutInTheDocument()
        {
            using (AddinHost office = WordWithParameters())
            {
                office.OnDialog = form =>
                {
                    Tool(form, new Range(0, 0, 0, 0), "toolStripButtonInsertCol");
                    Hide(form, 1, 1);
                    Tool(form, new Range(1, 0, 1, 1), "toolStripButtonMerge");
                    Tool(form, new Range(0, 1, 0, 1), "toolStripButtonAlignCenter");
                    ((Button)Field(form, "buttonOK")).PerformClick();
                };
                Assert.Equal(new[] { "参数布局" }, office.Click("PelraVio2007.webPageConfig"));
                ParamLayoutSetting layout = ParamLayoutSetting.ParseXml(office.Handler.CurrentDoc.Settings);
                Assert.Equal(new[] { "P_REGION" }, layout.HiddenIds);
                Assert.Equal(new[] { "EMPTY,1", "P_CATEGORY,1", "EMPTY,2", "EMPTY,0", "EMPTY,1", "P_YEAR,1" }, layout.Cells.SelectMany(r => r).Select(c => c.id + "," + c.colspan));
                Assert.Equal("center", layout.Cells[0][1].align);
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
                Assert.Equal(new[] { "P_REGION" }, ParamLayoutSetting.ParseXml(office.Handler.CurrentDoc.Settings).HiddenIds);

                // The document's parameter panel: category and year in the second column, region hidden.
                string[] labels = null;
                office.OnDialog = form => labels = ((Control)Field(form, "panelParams")).Controls.OfType<Label>().Select(l => l.Text + l.Location).ToArray();
                office.Record(() => Assert.Null(office.Handler.showPublicParameterPanel()));
                Assert.Equal(new[] { "Category：{X=430,Y=15}", "Year：{X=430,Y=105}" }, labels);
            }
        }
    }
}
