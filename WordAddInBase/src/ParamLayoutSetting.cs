/*
 * ParamLayoutSetting stores a grid layout of parameter cells, a list of hidden ids and the
 * auto-refresh and paging flags, and converts them to and from an XML string. ToXml writes a
 * Settings root containing a Params element, which holds an autoRefresh attribute, a Layout CDATA
 * section of JSON and an optional Hidden JSON array, plus an optional Paging element. ParseXml
 * reads these back by searching the whole document for each element. CellJsonObj is the JSON shape
 * of a cell. CellObj is the value held in a SourceGrid Cell, and the id "EMPTY" marks a cell that
 * is not a parameter.
 */
using System;
using SourceGrid;
using SourceGrid.Cells;
using SourceGrid.Cells.Controllers;
using SourceGrid.Cells.Views;
using Cell = SourceGrid.Cells.Cell;
using System.Xml;
using System.ComponentModel;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;

namespace WordAddInBase
{
    public class ParamLayoutSetting
    {
        public CellJsonObj[][] Cells;
        public string[] HiddenIds;
        public bool AutoRefresh = true;
        public bool Paging;

        public string ToXml()
        {
            var xmlDocument = new XmlDocument();
            xmlDocument.LoadXml("<Settings/>");

            var settingNode = xmlDocument.CreateElement("Params");
            xmlDocument.DocumentElement.AppendChild(settingNode);

            // Lowercasing turns "True" into "true". bool.TryParse in ParseXml accepts either case.
            settingNode.SetAttribute("autoRefresh", AutoRefresh.ToString().ToLower());

            var layout = xmlDocument.CreateElement("Layout");
            settingNode.AppendChild(layout);
            // Null width and align values are left out, so a default cell serializes as just id,
            // name and colspan 1. A null Cells array serializes as "null" and parses back as null.
            string json = JsonConvert.SerializeObject(Cells, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            });
            layout.AppendChild(xmlDocument.CreateCDataSection(json));

            // The Hidden element is skipped when there are no ids, so ParseXml leaves HiddenIds
            // null. An empty array therefore comes back as null.
            if (HiddenIds != null && HiddenIds.Length > 0)
            {
                var hidden = xmlDocument.CreateElement("Hidden");
                settingNode.AppendChild(hidden);

                var arr = new JArray();
                foreach (string id in HiddenIds)
                {
                    arr.Add(id);
                }
                hidden.AppendChild(hidden.OwnerDocument.CreateTextNode(arr.ToString(Newtonsoft.Json.Formatting.None)));
            }
            if (Paging)
            {
                var paging = xmlDocument.CreateElement("Paging");
                // Paging is added to the root, as a sibling of Params. ParseXml treats its mere
                // presence as true.
                xmlDocument.DocumentElement.AppendChild(paging);
            }
            return xmlDocument.OuterXml;
        }
        
        // 参数的配置信息
        public static ParamLayoutSetting ParseXml(string xml)
        {
            ParamLayoutSetting res = new ParamLayoutSetting();
            if (xml == null)
            {
                return res;
            }
            var doc = new XmlDocument();
            // A null resolver stops loading from fetching external resources referenced by the
            // XML.
            doc.XmlResolver = null;
            doc.LoadXml(xml);

            XmlElement layout = doc.SelectSingleNode("//Layout") as XmlElement;
            if(layout != null) {
                // The first child is expected to be the CDATA section that ToXml writes.
                string json = (layout.ChildNodes[0] as XmlCDataSection).Value;
                res.Cells = JsonConvert.DeserializeObject<CellJsonObj[][]>(json);
            }

            XmlElement hidden = doc.SelectSingleNode("//Hidden") as XmlElement;
            // Only the Hidden parsing is guarded. If it fails, the error is logged, HiddenIds
            // stays null, and the remaining settings are still read.
            try
            {
                if (hidden != null)
                {
                    string json = (hidden.ChildNodes[0] as XmlText).Value;
                    res.HiddenIds = JsonConvert.DeserializeObject<string[]>(json);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            XmlElement parms = doc.SelectSingleNode("//Params") as XmlElement;
            if (parms != null)
            {
                bool autoRefresh = true;
                // TryParse sets its out value to false when it fails, so a missing or malformed
                // attribute gives false. The default of true applies only when Params itself is
                // absent.
                bool.TryParse(parms.GetAttribute("autoRefresh"), out autoRefresh);
                res.AutoRefresh = autoRefresh;
            }
            else
            {
                res.AutoRefresh = true;
            }
            XmlElement paging = doc.SelectSingleNode("//Paging") as XmlElement;
            if (paging != null)
            {
                res.Paging = true;
            }
            else
            {
                res.Paging = false;
            }
            return res;
        }

        public static Logger Log = LogManager.GetCurrentClassLogger();
    }

    public class CellJsonObj
    {
        public CellJsonObj(CellObj obj)
        {
            this.id = obj.id;
            this.name = obj.name;
            // Width and align stay null here, so they are omitted from the JSON.
            this.colspan = 1;
        }

        public CellJsonObj()
        {
            // "EMPTY" is the same placeholder id that CellObj.IsParam checks against.
            this.id = "EMPTY";
            this.name = string.Empty;
            this.colspan = 1;
        }

        public string id
        {
            get;
            set;
        }

        public string name
        {
            get;
            set;
        }

        public int colspan
        {
            get;
            set;
        }
        public string width
        {
            get;
            set;
        }
        public string align
        {
            get;
            set;
        }
        internal string GetKey()
        {
            return this.name;
        }
    }

    [TypeConverter(typeof(CellObjConvert))]
    public class CellObj
    {
        public string id { get; set;}
        public string name { get; set; }
        public string alias { get; set; }
        public string GetKey()
        {
            return name;
        }
        public CellObj()
        {
            this.id = "EMPTY";
            this.name = string.Empty;
        }
        public CellObj(CellObj obj)
        {
            this.id = obj.id;
            this.name = obj.name;
            this.alias = obj.alias;
        }
        public CellObj(ResObject p)
        {
            this.id = p.Id;
            this.name = p.Name;
            this.alias = p.Alias;
        }
        public bool IsParam
        {
            get
            {
                return this.id != "EMPTY";
            }
        }

        /// <summary>
        /// The grid shows the alias, so a cell without an alias displays null text.
        /// </summary>
        public override string ToString()
        {
            return alias;
        }
        public static Cell CreateCell(CellObj obj)
        {
            return new Cell(obj, typeof(CellObj));
        }

        public static Cell CreateCell(CellJsonObj obj)
        {
            var cellObj = new CellObj()
            {
                id = obj.id,
                name = obj.name
            };
            // For placeholder cells the alias copies the JSON name so the text is still visible.
            // Parameter cells get no alias here.
            if (cellObj.id == "EMPTY")
            {
                cellObj.alias = obj.name;
            }
            return new Cell(cellObj, typeof(CellObj));
        }
    }
}
