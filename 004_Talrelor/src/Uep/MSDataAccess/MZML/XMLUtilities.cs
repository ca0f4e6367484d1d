using System;
using System.IO;
using System.Xml;

namespace Talrelor.Uep.MSDataAccess.Utils
{
    /// <summary>
    /// Decodes %-escaped text, such as a data set name given as a URI; null stays null.
    /// </summary>
    internal static class StringUtils
    {
        public static string decodeString(string text)
        {
            return text == null ? null : Uri.UnescapeDataString(text);
        }
    }

    internal static class XMLUtilities
    {
        /// <summary>
        /// The document re-written with one element per line, indented by nesting depth.
        /// </summary>
        public static string PrettyPrint(string xml, bool omitXmlDeclaration)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var settings = new XmlWriterSettings { Indent = true, OmitXmlDeclaration = omitXmlDeclaration };
            using (var text = new StringWriter())
            {
                using (var writer = XmlWriter.Create(text, settings))
                {
                    doc.Save(writer);
                }
                return text.ToString();
            }
        }
    }
}
