using System;

namespace BrivaTec.Core.Configuration
{
    /// <summary>
    /// Exception type for errors met while parsing the BrivaTec configuration XML.
    /// </summary>
    [Serializable()]
    public class BrivaTecXmlParseException : System.ApplicationException
    {
        public BrivaTecXmlParseException()
            : base()
        {
        }

        public BrivaTecXmlParseException(string message)
            : base(message)
        {
        }

        public BrivaTecXmlParseException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }

    }
}
