using System.Collections.Generic;
using System.Xml;

namespace WordAddInBase
{
    /// <summary>
    /// 文档数据: what the add-in keeps in a document. Each property is one element under the
    /// document's custom XML root, written and read through setLongProperty/getLongProperty, which
    /// the host's subclass implements. The chosen parameter values are kept in memory in
    /// parametersValueDic and written out as ParameterSettings.
    /// </summary>
    public abstract class DocumentData
    {
        /// <summary>
        /// Replaces the element called name with the XML fragment value, whose root must be named
        /// name.
        /// </summary>
        public abstract void setLongProperty(string name, string value);

        /// <summary>
        /// The outer XML of the element called name, or null when there is none.
        /// </summary>
        public abstract string getLongProperty(string name);

        public abstract string GetCustomerXml();

        public abstract void SetCustomerXml(string xml);

        /// <summary>
        /// 参数值: parameter id (or alias) to [value, display value, (alias)].
        /// </summary>
        public Dictionary<string, List<string>> parametersValueDic { get; set; } = new Dictionary<string, List<string>>();

        /// <summary>
        /// Id of the server resource the document is published as; null or empty when it is not.
        /// </summary>
        public string RemoteFileNodeId
        {
            get
            {
                string xml = getLongProperty("RemoteFileNodeId");
                if (xml == null)
                {
                    return null;
                }
                var doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                return doc.DocumentElement.InnerText;
            }
            set
            {
                var doc = new XmlDocument();
                doc.AppendChild(doc.CreateElement("RemoteFileNodeId")).InnerText = value ?? "";
                setLongProperty("RemoteFileNodeId", doc.OuterXml);
            }
        }

        /// <summary>
        /// 参数布局: the ParamLayoutSetting XML, root element Settings.
        /// </summary>
        public string Settings
        {
            get { return getLongProperty("Settings"); }
            set { setLongProperty("Settings", value); }
        }

        /// <summary>
        /// The element EnalbleParamPanel with its value attribute.
        /// </summary>
        public string EnalbleParamPanel
        {
            get { return getLongProperty("EnalbleParamPanel"); }
            set { setLongProperty("EnalbleParamPanel", value); }
        }

        /// <summary>
        /// A later value for the same key replaces the earlier one.
        /// </summary>
        public void addParameterValueToDic(string key, List<string> values)
        {
            parametersValueDic[key] = values;
        }

        /// <summary>
        /// parametersValueDic as &lt;ParameterSettings&gt;&lt;Parameter id=".."&gt;&lt;Value&gt;..
        /// </summary>
        public string changeParameterSettingsToXML()
        {
            var doc = new XmlDocument();
            var root = doc.AppendChild(doc.CreateElement("ParameterSettings"));
            foreach (var pair in parametersValueDic)
            {
                var param = doc.CreateElement("Parameter");
                param.SetAttribute("id", pair.Key);
                foreach (string value in pair.Value)
                {
                    param.AppendChild(doc.CreateElement("Value")).InnerText = value ?? "";
                }
                root.AppendChild(param);
            }
            return doc.OuterXml;
        }
    }
}
