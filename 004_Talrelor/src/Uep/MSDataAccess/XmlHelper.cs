/*
 * Extension that moves an XmlReader forward to an element with the given local name and namespace,
 * returning the same reader.
 */
using System.Xml;

namespace Talrelor.Uep.MSDataAccess
{
    internal static class XmlHelper
    {
        public static XmlReader MoveToElement(this XmlReader reader,
                                              string localName,
                                              string nameSpaceUri)
        {
            // Already on a matching node: return without reading; NodeType is not checked here.
            if ((reader.LocalName == localName) && (reader.NamespaceURI == nameSpaceUri))
            {
                return reader;
            }
            else
            {
                while (reader.Read())
                {
                    if ((reader.NodeType == XmlNodeType.Element) && (reader.LocalName == localName) && (reader.NamespaceURI == nameSpaceUri))
                    {
                        break;
                    }
                }
                // Reached after a match or at end of input, so callers must recheck the reader's
                // name.
                return reader;
            }
        }
    }
}
