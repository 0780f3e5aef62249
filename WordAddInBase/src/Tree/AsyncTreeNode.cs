/*
 * Defines the data behind one report tree node and how it is saved and restored. ChartInfo is a
 * small ID and Index pair that compares by value, clones itself and round-trips through two XML
 * attributes. AsyncTreeNode is a WinForms TreeNode that carries report metadata such as bookmark,
 * display and refresh type, calculation rule and chart data. Clone copies all of that by hand.
 * WriteToXml and ReadFromXml use the same attribute names, so a node can be written and read back.
 * ReadFromJson rebuilds a node and a detached parent from a content-control tag, deserializing the
 * same JSON again into a more specific type chosen by DisplayType.
 */
using System;
using System.Windows.Forms;
using Talsarix.WebClient;
using System.Xml;
using WordAddInBase.Models.ContentControls;
using WordAddInBase.Models;
using Newtonsoft.Json;

namespace WordAddInBase.Tree
{
    public class ChartInfo : ICloneable
    {
        /// <summary>
        /// Shared instance with an empty ID and Index -1. Because Equals compares values, any other
        /// ChartInfo holding the same pair compares equal to it.
        /// </summary>
        public static ChartInfo Default = new ChartInfo
        {
            ID = string.Empty,
            Index = -1
        };

        public string ID { get; set; }

        public int Index { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as ChartInfo;
            if (other == null)
                return false;

            // Both parts must match; two null IDs count as equal because string == handles null.
            return other.ID == this.ID && other.Index == this.Index;
        }

        public override int GetHashCode()
        {
            // The hash comes from the text of ID followed by Index, e.g. ID "c1" and Index 2 hash
            // "c12". Equal objects therefore always hash alike. Different pairs such as ("c", 12)
            // can share a hash, which hashing allows.
            return (ID + Index).GetHashCode();
        }

        public void WriteToXml(XmlElement chartEle)
        {
            chartEle.SetAttribute("id", this.ID);
            chartEle.SetAttribute("index", this.Index.ToString());
        }

        public void ReadFromXml(XmlElement chartEle)
        {
            this.ID = chartEle.GetAttribute("id");
            // GetAttribute returns an empty string when "index" is absent, and int.Parse then
            // throws FormatException, so the attribute is required.
            this.Index = int.Parse(chartEle.GetAttribute("index"));
        }

        public object Clone()
        {
            // Both members are immutable (string and int), so the copy shares no mutable state
            // with the source.
            return new ChartInfo
            {
                ID = this.ID,
                Index = this.Index
            };
        }
    }


    /// <summary>
    /// 异步树节点
    /// </summary>
    public class AsyncTreeNode : TreeNode
    {
        /// <summary>
        /// 表头行数
        /// </summary>
        public int HeadRowNum { get; set; }

        /// <summary>
        /// 节点描述
        /// </summary>
        public string NodeDesc { get; set; }

        /// <summary>
        /// 导入次数
        /// </summary>
        public int ImportCount { get; set; }

        /// <summary>
        /// 报表刷新方式
        /// </summary>
        public RefreshType RefreshType { get; set; }

        /// <summary>
        /// 计算规则
        /// </summary>
        public CalculateRule Rule { get; set; }
        
        /// <summary>
        /// word书签名
        /// </summary>
        public string BookmarkName { get; set; }

        /// <summary>
        /// 节点guid
        /// </summary>
        public string GUID { get; set; }

        /// <summary>
        /// 显示类型
        /// </summary>
        public ReportDisplayType DisplayType { get; set; }

        /// <summary>
        /// 是否被request过了
        /// </summary>
        public bool HasFetch { get; set; }

        /// <summary>
        /// 工作簿名称
        /// </summary>
        public string SheetName { get; set; }

        /// <summary>
        /// 初始化构造函数
        /// </summary>
        /// <param name="text">节点文本说明</param>
        public AsyncTreeNode(string text)
            : base(text)
        {
            // Defaults for a new node: ImportCount starts at 1, DisplayType at FOLDER and
            // RefreshType at DEFAULT_VALUE. The image-index constructor repeats these values, so a
            // change here must be made there too.
            NodeChecked = false;
            HasFetch = false;
            ImportCount = 1;
            DisplayType = ReportDisplayType.FOLDER;
            RefreshType = RefreshType.DEFAULT_VALUE;
            BookmarkName = string.Empty;
        }

        /// <summary>
        /// This parameterless constructor is also what TreeNode.Clone relies on to create an
        /// AsyncTreeNode, so Clone needs it to exist.
        /// </summary>
        public AsyncTreeNode()
            : this(string.Empty)
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="text">节点文本说明</param>
        /// <param name="imageIndex">图片Id</param>
        /// <param name="selectedImageIndex">图片Id</param>
        public AsyncTreeNode(string text, int imageIndex, int selectedImageIndex)
            : base(text, imageIndex, selectedImageIndex)
        {
            // Same defaults as the text-only constructor; keep the two in step.
            NodeChecked = false;
            HasFetch = false;
            ImportCount = 1;
            DisplayType = ReportDisplayType.FOLDER;
            RefreshType = RefreshType.DEFAULT_VALUE;
            BookmarkName = string.Empty;

        }

        /// <summary>
        /// 节点Id
        /// </summary>
        private string _nodeId = string.Empty;

        /// <summary>
        /// 节点Id
        /// </summary>
        public string NodeId
        {
            get { return _nodeId; }
            set { _nodeId = value; }
        }

        /// <summary>
        /// 树节点的类型
        /// 业务对象，指标，维度等等
        /// </summary>
        private string _type = string.Empty;

        /// <summary>
        /// 树节点的类型
        /// 业务对象，指标，维度等等
        /// </summary>
        public string NodeType
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// 业务对象的节点的名称
        /// </summary>
        private string _bofNodeName = string.Empty;

        /// <summary>
        /// 业务对象节点的名称
        /// </summary>
        public string NodeName
        {
            get { return _bofNodeName; }
            set { _bofNodeName = value; }
        }

        /// <summary>
        /// 业务对象节点的显示名称
        /// </summary>
        private string _bofNodeAlias = string.Empty;
        /// <summary>
        /// 业务对象节点的显示名称
        /// </summary>
        public string NodeAlias
        {
            get { return _bofNodeAlias; }
            set { _bofNodeAlias = value; }
        }

        /// <summary>
        /// 节点是否设置过
        /// </summary>
        public bool NodeChecked { get; set; }

        /// <summary>
        /// 图表编号
        /// </summary>
        public ChartInfo ChartIndex { get; set; }

        /// <summary>
        /// 图形字段
        /// </summary>
        public string[] ChartFields { get; set; }

        public Parameter Param { get; set; }
       

        public string HierId { get; set; }

       


        /// <summary>
        /// 克隆一个节点
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {

            // For a subclass, TreeNode.Clone creates an instance of the runtime type through its
            // parameterless constructor, so the cast holds. The base copies only TreeNode state,
            // so every custom property has to be copied below.
            AsyncTreeNode node = (AsyncTreeNode)base.Clone();
            node.NodeId = NodeId;
            node.NodeType = NodeType;
            node.NodeName = NodeName;
            node.NodeAlias = NodeAlias;
            node.ImportCount = ImportCount;
            node.ImageIndex = ImageIndex;
            node.SelectedImageIndex = SelectedImageIndex;
            node.BookmarkName = BookmarkName;
            node.SheetName = SheetName;
            // The copied Rule is a new object holding row, column, page, type and parameterName.
            // Its name, desc, param and parameterAlias are left at their defaults in the clone.
            if (Rule != null)
            {
                CalculateRule newRule = new CalculateRule();
                newRule.rowIndex = Rule.rowIndex;
                newRule.columnIndex = Rule.columnIndex;
                newRule.pageIndex = Rule.pageIndex;
                newRule.type = Rule.type;
                newRule.parameterName = Rule.parameterName;
                node.Rule = newRule;
            }
            node.DisplayType = DisplayType;
            node.RefreshType = RefreshType;
            // Param and, below, ChartFields are copied as references, so the clone and the
            // original share the same Parameter object and the same array.
            node.Param = this.Param;
            node.HierId = this.HierId;
            node.NodeDesc = NodeDesc;
            node.GUID = GUID;
            node.ChartFields = ChartFields;
            node.HeadRowNum = HeadRowNum;
            node.NodeChecked = NodeChecked;
            node.HasFetch = HasFetch;

            // ChartIndex is copied through ChartInfo.Clone, so editing the clone's chart does not
            // touch the original; a null ChartIndex stays null.
            if (this.ChartIndex != null)
            {
                node.ChartIndex = (ChartInfo)this.ChartIndex.Clone();
            }

            return node;
        }

        /// <summary>
        /// 导入次数加1
        /// </summary>
        public void addImportCount()
        {
            // Same as addImportCount(1); e.g. a fresh node goes from 1 to 2.
            addImportCount(1);
        }

        /// <summary>
        /// 导入次数增加n次
        /// </summary>
        /// <param name="count"></param>
        public void addImportCount(int count)
        {
            // count may be negative, which lowers the total; nothing bounds the result.
            ImportCount += count;
        }

        /// <summary>
        /// 比较type是否与nodeType相等
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public bool IsType(object t)
        {
            // Compares NodeType with t.ToString(), so an enum value matches by its member name; a
            // null t throws NullReferenceException.
            return NodeType == t.ToString();
        }

        /// <summary>
        /// 写入xml
        /// </summary>
        /// <param name="xmlElement"></param>
        internal void WriteToXml(XmlElement xmlElement)
        {   
            // These attribute names must match the ones ReadFromXml looks up. Several of them
            // (nodeAlias, nodeType, nodeText, nodeId, importCount, nodeChecked, nodeDesc,
            // bookmarkName) are required on read.
            xmlElement.SetAttribute("guid", GUID);
            xmlElement.SetAttribute("nodeId", NodeId);
            xmlElement.SetAttribute("nodeText", Text);
            xmlElement.SetAttribute("nodeAlias", NodeAlias);
            xmlElement.SetAttribute("nodeType", NodeType);
            // bool.ToString writes "True" or "False", which Convert.ToBoolean accepts when the
            // value is read back.
            xmlElement.SetAttribute("nodeChecked", NodeChecked.ToString());
            xmlElement.SetAttribute("IsExpanded", IsExpanded.ToString());
            xmlElement.SetAttribute("importCount", ImportCount.ToString());
            xmlElement.SetAttribute("nodeDesc", NodeDesc ?? "");
            xmlElement.SetAttribute("sheetName", SheetName ?? "");
            // Rule attributes appear only when a rule exists; pageIndex is not written, so a
            // reloaded rule has page 0.
            if (Rule != null)
            {
                // Written as the enum member name; ReadFromXml treats exactly GRID's name as a
                // grid rule and any other value as a parameter rule.
                xmlElement.SetAttribute("ruleType", Rule.type.ToString());
                xmlElement.SetAttribute("ruleParameterName", Rule.parameterName ?? "");
                xmlElement.SetAttribute("ruleRow", Rule.rowIndex.ToString());
                xmlElement.SetAttribute("ruleColumn", Rule.columnIndex.ToString());
                xmlElement.SetAttribute("ruleParameterAlias", Rule.parameterAlias ?? "");
            }
            xmlElement.SetAttribute("bookmarkName", BookmarkName ?? "");
            xmlElement.SetAttribute("displayType", DisplayType.ToString());
            xmlElement.SetAttribute("refreshType", RefreshType.ToString());
            // The chart is stored as a child element, not as attributes; ReadFromXml finds it
            // again with SelectSingleNode("ChartInfo").
            if (ChartIndex != null)
            {
                XmlElement chartElement = xmlElement.OwnerDocument.CreateElement("ChartInfo");
                xmlElement.AppendChild(chartElement);
                ChartIndex.WriteToXml(chartElement);
            }
            if (ChartFields != null)
            {
                // ReadFromXml splits on the same comma, so the array round-trips unchanged only
                // while no field contains a comma.
                xmlElement.SetAttribute("chartFields", String.Join(",", ChartFields));
            }
        }

        /// <summary>
        /// Fills this node from a JSON content-control tag, replaces parent with a new detached
        /// node built from the tag's Parent data, and returns the most specific content object it
        /// deserialized. It returns null without changing anything when the tag has no content
        /// control.
        /// </summary>
        public ContentControlNode ReadFromJson(string json, ref AsyncTreeNode parent)
        {
            ContentControlNode contentNode;
            var contentTag = JsonConvert.DeserializeObject<ContentControlTag<ContentControlNode>>(json);
            if (contentTag.ContentControl == null) return null;
            contentNode = contentTag.ContentControl;
            GUID = contentNode.GUID;
            NodeId = contentNode.NodeId;
            Text = contentNode.NodeText;
            NodeAlias = contentNode.NodeAlias;
            // The node type also serves as the image key for both the normal and the selected
            // state.
            ImageKey = SelectedImageKey = NodeType = contentNode.NodeType;
            ImportCount = Convert.ToInt32(contentNode.ImportCount);
            NodeChecked = Convert.ToBoolean(contentNode.NodeChecked);
            NodeDesc = contentNode.NodeDesc;
            SheetName = contentNode.SheetName;
            BookmarkName = contentNode.BookmarkName;
            // Enum.Parse throws ArgumentException for a name that is not a member, so an unknown
            // DisplayType or RefreshType stops the read partway, with some fields already set.
            DisplayType =
                (ReportDisplayType)Enum.Parse(typeof(ReportDisplayType), contentNode.DisplayType);
            RefreshType =
                (RefreshType)Enum.Parse(typeof(RefreshType), contentNode.RefreshType);
            // The parent is not added to any tree here, and only its identity, text, type, check
            // state and import count are filled. A missing Parent in the JSON throws
            // NullReferenceException.
            parent = new AsyncTreeNode
                         {
                             GUID = contentNode.Parent.GUID,
                             NodeId = contentNode.Parent.NodeId,
                             Text = contentNode.Parent.NodeText,
                             NodeAlias = contentNode.Parent.NodeAlias,
                             NodeType = contentNode.Parent.NodeType,
                             NodeChecked = Convert.ToBoolean(contentNode.Parent.NodeChecked),
                             ImportCount = Convert.ToInt32(contentNode.Parent.ImportCount),
                             ImageKey = contentNode.Parent.NodeType,
                             SelectedImageKey = contentNode.Parent.NodeType
                         };
            // Each branch re-reads the same JSON as a subtype to pick up fields the base type
            // ignores. DisplayType holds a single value, so at most one of these four checks
            // matches.
            if (contentNode.DisplayType == ReportDisplayType.GRID.ToString())
            {
                var tableContentTag =
                    JsonConvert.DeserializeObject<ContentControlTag<TableContentControl>>(json);
                var tableContent = tableContentTag.ContentControl;
                HeadRowNum = tableContent.HeadRowNum;
                contentNode = tableContent;
            }
            if (contentNode.DisplayType == ReportDisplayType.CALCULATE_RULE.ToString())
            {
                // NodeId "grid" builds a row and column rule and "param" builds a named-parameter
                // rule; any other NodeId leaves Rule as it was.
                if (contentNode.NodeId == "grid")
                {
                    var cellContentTag = JsonConvert.DeserializeObject<ContentControlTag<CellContentControl>>(json);
                    var cellContent = cellContentTag.ContentControl;
                    var ruleType = (CalculateRuleType)Enum.Parse(typeof(CalculateRuleType), cellContent.RuleType);
                    var rowIndex = Convert.ToInt32(cellContent.RuleRow);
                    var columnIndex = Convert.ToInt32(cellContent.RuleColumn);
                    // The rule takes its name and description from NodeAlias and NodeDesc, so
                    // those must be assigned above before this point.
                    Rule = new CalculateRule(NodeAlias, NodeDesc, rowIndex, columnIndex);
                    contentNode = cellContent;
                }
                else if (contentNode.NodeId == "param")
                {
                    var paramContentTag = JsonConvert.DeserializeObject<ContentControlTag<ParamContentControl>>(json);
                    var paramContent = paramContentTag.ContentControl;
                    var ruleType = (CalculateRuleType)Enum.Parse(typeof(CalculateRuleType), paramContent.RuleType);
                    var paramName = paramContent.RuleParameterName;
                    // Built with the parameter-rule constructor, so Rule.type is PARAMETER and its
                    // row and column stay 0.
                    Rule = new CalculateRule(NodeAlias, NodeDesc, paramName);
                    contentNode = paramContent;
                }
            }
            if (contentNode.DisplayType == ReportDisplayType.EXCEL_CHART.ToString())
            {
                var chartContentTag =
                    JsonConvert.DeserializeObject<ContentControlTag<ChartContentControl>>(json);
                var chartContent = chartContentTag.ContentControl;
                ChartFields = chartContent.ChartFields;
                contentNode = chartContent;
            }
            if (contentNode.DisplayType == ReportDisplayType.IMAGE.ToString())
            {
                var imageContentTag =
                    JsonConvert.DeserializeObject<ContentControlTag<ImageContentControl>>(json);
                var imageContent = imageContentTag.ContentControl;
                // ChartIndex is taken directly from the deserialized image content, not copied.
                ChartIndex = imageContent.Chart;
                contentNode = imageContent;
            }
            return contentNode;
        }

        /// <summary>
        /// Reverses WriteToXml. Missing required attributes cause a NullReferenceException, because
        /// Attributes[name] returns null for an absent name.
        /// </summary>
        public void ReadFromXml(XmlElement xmlElement)
        {
            if (xmlElement.HasAttribute("guid"))
            {
                GUID = xmlElement.Attributes["guid"].Value;
            }
            else
            {
                // An element without a guid gets a new one, so reading the same such element twice
                // yields two different GUIDs.
                GUID = Guid.NewGuid().ToString();
            }

            // Text is set from nodeAlias first and then overwritten with nodeText two lines below,
            // so the final Text is nodeText.
            Text = NodeAlias = xmlElement.Attributes["nodeAlias"].Value;
            ImageKey = SelectedImageKey = xmlElement.Attributes["nodeType"].Value;
            Text = xmlElement.Attributes["nodeText"].Value;
            NodeAlias = xmlElement.Attributes["nodeAlias"].Value;
            NodeId = xmlElement.Attributes["nodeId"].Value;
            NodeType = xmlElement.Attributes["nodeType"].Value;
            ImportCount = Convert.ToInt32(xmlElement.Attributes["importCount"].Value);
            NodeChecked = Convert.ToBoolean(xmlElement.Attributes["nodeChecked"].Value);
            NodeDesc = xmlElement.Attributes["nodeDesc"].Value;
            if (xmlElement.HasAttribute("sheetName"))
            {
                SheetName = xmlElement.Attributes["sheetName"].Value;
            }
            // IsExpanded is optional; when it is absent or False, the node keeps its current
            // expansion state.
            if (xmlElement.Attributes["IsExpanded"] != null &&
                Convert.ToBoolean(xmlElement.Attributes["IsExpanded"].Value))
            {
                this.Expand();
            }

            XmlAttribute ruleType = xmlElement.Attributes["ruleType"];
            if (ruleType != null)
            {
                // Grid rules need ruleRow and ruleColumn. Every other ruleType value takes the
                // parameter branch and needs ruleParameterName.
                if (ruleType.Value == CalculateRuleType.GRID.ToString())
                {
                    Rule = new CalculateRule(NodeAlias, NodeDesc, Convert.ToInt32(xmlElement.Attributes["ruleRow"].Value), Convert.ToInt32(xmlElement.Attributes["ruleColumn"].Value));
                }
                else
                {
                    Rule = new CalculateRule(NodeAlias, NodeDesc, xmlElement.Attributes["ruleParameterName"].Value);
                }
                // ruleParameterAlias is optional, and the attribute itself is written even when it
                // is empty.
                if (Rule != null && xmlElement.HasAttribute("ruleParameterAlias"))
                {
                    Rule.parameterAlias = xmlElement.Attributes["ruleParameterAlias"].Value;
                }
            }

            BookmarkName = xmlElement.Attributes["bookmarkName"].Value;
            // displayType and refreshType are optional; when they are absent, the constructor
            // defaults FOLDER and DEFAULT_VALUE stay.
            if (xmlElement.Attributes["displayType"] != null)
            {
                DisplayType = (ReportDisplayType)Enum.Parse(typeof(ReportDisplayType), xmlElement.Attributes["displayType"].Value);
            }
            if (xmlElement.Attributes["refreshType"] != null)
            {
                RefreshType = (RefreshType)Enum.Parse(typeof(RefreshType), xmlElement.Attributes["refreshType"].Value);
            }

            //ChartNode
            var chartInfoEle = xmlElement.SelectSingleNode("ChartInfo") as XmlElement;
            // Only the first ChartInfo child is read; without one, ChartIndex keeps its current
            // value.
            if (chartInfoEle != null)
            {
                ChartIndex = new ChartInfo();
                ChartIndex.ReadFromXml(chartInfoEle);
            }

            if (xmlElement.Attributes["chartFields"] != null)
            {
                // An empty attribute splits into a one-element array holding an empty string, not
                // an empty array.
                ChartFields = xmlElement.GetAttribute("chartFields").Split(new char[] { ',' });
            }

            

        }
    }
}
