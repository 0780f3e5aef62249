using System.Xml;

namespace Talsarix.WebClient.Util
{
    public static class XmlUtil
    {
        /// <summary>
        /// Finds the node at path below root, creating every missing step. Steps are separated by
        /// '/'; a step "@name" gives an attribute of the element before it. For example
        /// "TimeOutConfig/@timeout" gives the timeout attribute of the TimeOutConfig child of root.
        /// </summary>
        public static XmlNode CheckExist(XmlNode root, string path)
        {
            XmlDocument doc = root is XmlDocument ? (XmlDocument)root : root.OwnerDocument;
            XmlNode node = root;
            foreach (string step in path.Split('/'))
            {
                if (step.Length == 0)
                {
                    continue;
                }
                XmlNode next = node.SelectSingleNode(step);
                if (next == null)
                {
                    if (step.StartsWith("@"))
                    {
                        XmlAttribute attribute = doc.CreateAttribute(step.Substring(1));
                        node.Attributes.Append(attribute);
                        next = attribute;
                    }
                    else
                    {
                        next = node.AppendChild(doc.CreateElement(step));
                    }
                }
                node = next;
            }
            return node;
        }
    }
}
