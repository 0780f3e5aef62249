using System;
using System.Xml;

namespace PelraVio
{
    /// <summary>
    /// Document data backed by a custom XML part whose root element is Talsarix, reached through
    /// either a Word window or a PowerPoint document window.
    /// </summary>
    class Document2007:WordAddInBase.DocumentData
    {
        /// <summary>
        /// Expected to be a Word Window or a PowerPoint DocumentWindow; any other value leaves the
        /// part collection null.
        /// </summary>
        public object Window { get; set; }

        //CustomXML根节点标签名
        private readonly string selectNodeName = "Talsarix";

        public Document2007() : base() { }
        public Document2007(Object window)
            : this()
        {
            Window = window;
        }

        /// <summary>
        /// Replaces the child named name under the Talsarix root; value must be an XML fragment,
        /// since it is appended as a subtree.
        /// </summary>
        public override void setLongProperty(string name, string value)
        {
            NetOffice.OfficeApi.CustomXMLParts customXMLParts = null;
            if (this.Window is NetOffice.WordApi.Window)
            {
                NetOffice.WordApi.Window window = (NetOffice.WordApi.Window)this.Window;
                customXMLParts = window.Document.CustomXMLParts;
            }
            else if (this.Window is NetOffice.PowerPointApi.DocumentWindow)
            {
                NetOffice.PowerPointApi.DocumentWindow window = (NetOffice.PowerPointApi.DocumentWindow)this.Window;
                customXMLParts = window.Presentation.CustomXMLParts;
            }

            foreach (NetOffice.OfficeApi.CustomXMLPart part in customXMLParts)
            {
                // Only the first non-built-in part with a Talsarix root is changed, and the method
                // returns after it.
                if (part.BuiltIn == false && part.DocumentElement.BaseName == "Talsarix")
                {
                    string path = "/Talsarix/" + name;
                    NetOffice.OfficeApi.CustomXMLNode node = part.SelectSingleNode(path);
                    if (node != null)
                    {
                        // The old node is deleted first, so repeated calls leave at most one node
                        // at this path.
                        node.Delete();
                    }
                    part.DocumentElement.AppendChildSubtree(value);
                    return;
                }
            }

            // When no Talsarix part exists, one is created, with an empty root, before the
            // fragment is appended.
            XmlDocument xmlDoc = new XmlDocument();
            XmlNode newXml = xmlDoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
            xmlDoc.AppendChild(newXml);
            XmlElement root = xmlDoc.CreateElement("Talsarix");
            xmlDoc.AppendChild(root);
            NetOffice.OfficeApi.CustomXMLPart xmlPart = customXMLParts.Add(xmlDoc.InnerXml);
            xmlPart.DocumentElement.AppendChildSubtree(value);
        }

        /// <summary>
        /// Returns the outer XML of the first matching node, or null when the window cannot be read
        /// or no part holds the path.
        /// </summary>
        public override string getLongProperty(string name)
        {
            NetOffice.OfficeApi.CustomXMLParts customXMLParts = null;
            try
            {
                if (this.Window is NetOffice.WordApi.Window)
                {
                    NetOffice.WordApi.Window window = (NetOffice.WordApi.Window)this.Window;
                    customXMLParts = window.Document.CustomXMLParts;
                }
                else if (this.Window is NetOffice.PowerPointApi.DocumentWindow)
                {
                    NetOffice.PowerPointApi.DocumentWindow window = (NetOffice.PowerPointApi.DocumentWindow)this.Window;
                    customXMLParts = window.Presentation.CustomXMLParts;
                }
            }
            catch (Exception)
            {
                return null;
            }

            string path = "/Talsarix/" + name;
            foreach (NetOffice.OfficeApi.CustomXMLPart part in customXMLParts)
            {
                if (part.BuiltIn == false && part.SelectSingleNode(path) != null)
                {
                    return part.SelectSingleNode(path).XML;
                }
            }
            return null;
        }

        /// <summary>
        /// Swallows COM errors and returns null, so callers that enumerate the result fail when the
        /// window is unusable.
        /// </summary>
        private NetOffice.OfficeApi.CustomXMLParts GetCustomXMLParts()
        {
            NetOffice.OfficeApi.CustomXMLParts customXMLParts = null;
            try
            {
                if (this.Window is NetOffice.WordApi.Window)
                {
                    NetOffice.WordApi.Window window = (NetOffice.WordApi.Window)this.Window;
                    customXMLParts = window.Document.CustomXMLParts;
                }
                else if (this.Window is NetOffice.PowerPointApi.DocumentWindow)
                {
                    NetOffice.PowerPointApi.DocumentWindow window = (NetOffice.PowerPointApi.DocumentWindow)this.Window;
                    customXMLParts = window.Presentation.CustomXMLParts;
                }
            }
            catch (Exception)
            {
            }
            return customXMLParts;
        }

        public override string GetCustomerXml()
        {
            NetOffice.OfficeApi.CustomXMLParts customXMLParts = GetCustomXMLParts();
            string xmlStr = "";
            foreach (NetOffice.OfficeApi.CustomXMLPart part in customXMLParts)
            {
                // A relative XPath is evaluated from the part's document node, so this matches a
                // part whose root element is Talsarix.
                if (part.BuiltIn == false && part.SelectSingleNode(selectNodeName) != null)
                {
                    xmlStr = part.XML;
                    break;
                }
            }
            return xmlStr;
        }

        /// <summary>
        /// Null or empty input is ignored, so the existing part is never removed without a
        /// replacement.
        /// </summary>
        public override void SetCustomerXml(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return;
            }

            NetOffice.OfficeApi.CustomXMLParts customXMLParts = GetCustomXMLParts();
            foreach (NetOffice.OfficeApi.CustomXMLPart part in customXMLParts)
            {
                if (part.BuiltIn == false && part.DocumentElement.BaseName == selectNodeName)
                {
                    // Only the first Talsarix part is removed before the new one is added, keeping
                    // a single such part when one existed.
                    part.Delete();
                    break;
                }
            }
            customXMLParts.Add(xml);
        }
        
    }
}
