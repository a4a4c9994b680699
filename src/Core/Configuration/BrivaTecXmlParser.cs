using System;
using System.Xml;

namespace BrivaTec.Core.Configuration
{
    /// <summary>
    /// UTBase解析类
    /// </summary>
    internal class BrivaTecXmlParser
    {
        /// <summary>
        /// 解析UTBase配置文件
        /// </summary>
        public static ComponentModel.BrivaTecModel ParseBrivaTecXml(String xmlPath)
        {
            ComponentModel.BrivaTecModel model = new ComponentModel.BrivaTecModel();
            try
            {
                XmlDocument document = new XmlDocument();
                // With no resolver, external DTDs and entities are not fetched while loading.
                document.XmlResolver = null;
                document.Load(xmlPath); 

                XmlNode rootNode = document.SelectSingleNode(ComponentModel.BrivaTecModel.XPathBrivaTec);
                // If the root node is missing, rootNode is null and Parse throws; the catch wraps
                // that too.
                model.Parse(rootNode);
            }
            catch (Exception e)
            {
                // Every failure, including a missing file, comes out as BrivaTecXmlParseException
                // with the first error as inner exception.
                throw new BrivaTecXmlParseException(e.Message, e);
            }

            return model;
        }
    }   
}
