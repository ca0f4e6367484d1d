namespace Talrelor.Uep.MSDataAccess.MZML
{
    using System.Collections.Generic;
    using System.Security;
    using System.Text;

    /// <summary>
    /// Base class for the handlers SAXParser reports to: every callback does nothing until a
    /// handler overrides it, except FatalError, which throws.
    /// </summary>
    public class DefaultHandler : IErrorHandler
    {
        public virtual void StartDocument()
        {
        }

        public virtual void EndDocument()
        {
        }

        public virtual void StartPrefixMapping(string prefix, string uri)
        {
        }

        public virtual void StartElement(string uri, string localName, string qName, Attributes atts)
        {
        }

        public virtual void EndElement(string uri, string localName, string qName)
        {
        }

        public virtual void Characters(char[] ch, int start, int length)
        {
        }

        public virtual void IgnorableWhitespace(char[] ch, int start, int length)
        {
        }

        public virtual void ProcessingInstruction(string target, string data)
        {
        }

        public virtual void SkippedEntity(string name)
        {
        }

        public virtual void Warning(SAXParseException e)
        {
        }

        public virtual void Error(SAXParseException e)
        {
        }

        public virtual void FatalError(SAXParseException e)
        {
            throw e;
        }
    }

    /// <summary>
    /// Lexical events (CDATA sections, comments, DTD and entity bounds) a handler may also receive.
    /// </summary>
    public interface ILexicalHandler
    {
        void StartCDATA();
        void EndCDATA();
        void Comment(char[] ch, int start, int length);
        void StartDTD(string name, string publicId, string systemId);
        void EndDTD();
        void StartEntity(string name);
        void EndEntity(string name);
    }

    /// <summary>
    /// The attributes of one element, in document order.
    /// </summary>
    public class Attributes
    {
        private readonly List<SaxAttribute> list = new List<SaxAttribute>();

        public void Add(SaxAttribute attribute)
        {
            list.Add(attribute);
        }

        public Attributes TrimArray()
        {
            list.TrimExcess();
            return this;
        }

        public int getLength()
        {
            return list.Count;
        }

        public string getQName(int index)
        {
            return list[index].Name;
        }

        public string getValue(int index)
        {
            return list[index].Value;
        }

        /// <summary>
        /// The value of the attribute with this qualified name, or null when there is none.
        /// </summary>
        public string getValue(string qName)
        {
            SaxAttribute attribute = list.Find(a => a.Name == qName);
            return attribute == null ? null : attribute.Value;
        }

        /// <summary>
        /// The attributes as start-tag text, each preceded by a space: ` NAME="value"`.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (SaxAttribute attribute in list)
            {
                sb.Append(' ').Append(attribute.Name).Append("=\"").Append(SecurityElement.Escape(attribute.Value)).Append('"');
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Position of the parser in the document.
    /// </summary>
    public class Locator
    {
        public int LineNumber { get; set; }

        public int ColumnNumber { get; set; }
    }
}
