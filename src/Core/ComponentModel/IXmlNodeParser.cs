using System.Xml;

namespace BrivaTec.Core.ComponentModel
{
    /// <summary>
    /// A configuration model that reads itself from an XML node.
    /// </summary>
    public interface IXmlNodeParser
    {
        void Parse(XmlNode node);
    }
}
