using System;
using System.Reflection;

namespace PelraVio.OLE.Chart
{
    /// <summary>Chart types of a Microsoft Graph chart (the values of its type library).</summary>
    public enum XlChartType
    {
        xlLine = 4,
        xlColumnClustered = 51
    }

    /// <summary>Whether a Graph chart takes its series from the rows or the columns of its datasheet.</summary>
    public enum XlRowCol
    {
        xlRows = 1,
        xlColumns = 2
    }

    /// <summary>
    /// Late-bound access to an object of an embedded Microsoft Graph chart (MSGraph.Chart), through
    /// its automation interface.
    /// </summary>
    public abstract class GraphObject
    {
        protected GraphObject(object instance)
        {
            if (instance == null)
                throw new ArgumentNullException("instance");
            Instance = instance;
        }

        /// <summary>The automation object wrapped.</summary>
        public object Instance { get; private set; }

        protected object Get(string name, params object[] args)
        {
            return Instance.GetType().InvokeMember(name, BindingFlags.GetProperty, null, Instance, args);
        }

        protected void Set(string name, params object[] args)
        {
            Instance.GetType().InvokeMember(name, BindingFlags.SetProperty, null, Instance, args);
        }

        protected object Call(string name, params object[] args)
        {
            return Instance.GetType().InvokeMember(name, BindingFlags.InvokeMethod, null, Instance, args);
        }
    }

    /// <summary>The Graph chart, as an embedded object's OLEFormat.Object gives it.</summary>
    public class Chart : GraphObject
    {
        public Chart(object chart)
            : base(chart)
        {
        }

        public Application Application
        {
            get { return new Application(Get("Application")); }
        }

        public XlChartType ChartType
        {
            get { return (XlChartType)Convert.ToInt32(Get("ChartType")); }
            set { Set("ChartType", (int)value); }
        }
    }

    /// <summary>The Graph application of a chart: its datasheet, plot orientation and update.</summary>
    public class Application : GraphObject
    {
        public Application(object application)
            : base(application)
        {
        }

        public DataSheet DataSheet
        {
            get { return new DataSheet(Get("DataSheet")); }
        }

        public XlRowCol PlotBy
        {
            get { return (XlRowCol)Convert.ToInt32(Get("PlotBy")); }
            set { Set("PlotBy", (int)value); }
        }

        /// <summary>Writes the chart back into the document that embeds it.</summary>
        public void Update()
        {
            Call("Update");
        }

        /// <summary>Closes Graph and returns to the document.</summary>
        public void Quit()
        {
            Call("Quit");
        }
    }

    /// <summary>The datasheet holding the chart's values.</summary>
    public class DataSheet : GraphObject
    {
        public DataSheet(object dataSheet)
            : base(dataSheet)
        {
        }

        public Range Cells
        {
            get { return new Range(Get("Cells")); }
        }
    }

    /// <summary>Cells of the datasheet.</summary>
    public class Range : GraphObject
    {
        public Range(object range)
            : base(range)
        {
        }

        /// <summary>Sets the value of the cell at row and column (1-based) of this range.</summary>
        public object this[int row, int column]
        {
            set { new Range(Get("Item", row, column)).Set("Value", value); }
        }

        public void Clear()
        {
            Call("Clear");
        }
    }
}
