/*
 * Reads the application name from config.xml, falling back to a fixed name when it cannot be read.
 */
using System;
using System.Xml;
using NLog;

namespace WordAddInBase.Util
{
    public class ConfigUtil
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public static String getApplicationName()
        {
            XmlDocument xDoc;
            XmlNode xNode;
            XmlNodeList xNodeList;
            try
            {
                xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                // The relative path resolves against the process's current directory. A missing
                // file, or a child node lacking a key or value attribute, raises an exception that
                // is logged and leads to the fallback below.
                xDoc.Load("config.xml");
                xNode = xDoc.SelectSingleNode("configuration");
                xNodeList = xNode.ChildNodes;
                foreach (XmlNode xnode in xNodeList)
                {
                    logger.Debug("key is " + xnode.Attributes["key"].Value);
                    if (xnode.Attributes["key"].Value == "appname")
                    {
                        return xnode.Attributes["value"].Value;
                    }
                }
            }
            catch (Exception e)
            {
                //读取错误时，返回Talsarix 字符串
                logger.Error(e);
            }
            return "Talsarix";

        }
       
    }
}
