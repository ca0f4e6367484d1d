namespace Talrelor.Uep.MSDataAccess.MZML
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;
    using System.Xml;

    /// <summary>
    /// This class reports the data contained in an XML document to a DefaultHandler, node by node, from the start of
    /// the reader given to the parse method. This class expects an xml formatted stream.
    /// </summary>
    public class SAXParser
    {
        /// <summary>
        /// Newline used for build output.
        /// </summary>
        protected static string LineEnd = "\n";

        /// <summary>
        /// Defined for the stack.
        /// </summary>
        protected Stack stack = new Stack();

        /// <summary>
        /// Defined for the data length.
        /// </summary>
        protected StringBuilder elementData = new StringBuilder();

        /// <summary>
        /// Defined for the data length.
        /// </summary>
        protected StringBuilder cData = new StringBuilder();

        /// <summary>
        /// An object used to hold errors interfaces
        /// </summary>
        private IErrorHandler errorHandler = null;

        /// <summary>
        /// Default ctor for derived classes.
        /// </summary>
        public SAXParser()
        {
            stack = new Stack();
            elementData = new StringBuilder();
            cData = new StringBuilder();
        }

        /// <summary>
        /// Parse XmlReader reader. 
        /// </summary>
        /// <param name="reader">An XmlReader for an XML file.</param>
        /// <param name="handler">A DefaultHandler containing the specifics of the parse.</param>
        public void Parse(XmlTextReader reader, DefaultHandler handler)
        {
            Stack prefixes = new Stack();
            Locator locator = new Locator();
            errorHandler = handler;

            try
            {
                // Attributes in the XML namespace-declaration namespace are routed to
                // StartPrefixMapping and kept out of the element's attribute list.
                Object nsDecl = reader.NameTable.Add("http://www.w3.org/2000/xmlns/");

                handler.StartDocument();
                while (reader.Read())
                {
                    String prefix = null;
                    locator.LineNumber = reader.LineNumber;
                    locator.ColumnNumber = reader.LinePosition;
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // A null marker separates this element's prefix declarations on the
                            // stack; they are popped down to it when the element ends.
                            prefixes.Push(null);

                            Attributes attributes = new Attributes();
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.NamespaceURI.Equals(nsDecl))
                                {
                                    prefix = "";
                                    if (reader.Prefix == "xmlns")
                                        prefix = reader.LocalName;
                                    prefixes.Push(prefix);
                                    handler.StartPrefixMapping(prefix, reader.Value);
                                }
                                else
                                {
                                    attributes.Add(new SaxAttribute(reader.Name, reader.NamespaceURI, reader.Value));
                                }
                            }
                            // The reader must return to the element node so its names and
                            // IsEmptyElement describe the element, not the last attribute.
                            reader.MoveToElement();
                            handler.StartElement(reader.NamespaceURI, reader.LocalName, reader.Name, attributes.TrimArray());
                            // An empty element gets no EndElement node from the reader, so its end
                            // is reported here to keep start and end calls paired.
                            if (reader.IsEmptyElement)
                            {
                                handler.EndElement(reader.NamespaceURI, reader.LocalName, reader.Name);
                                while (prefixes.Pop() != null) { }
                            }
                            break;
                        case XmlNodeType.EndElement:
                            handler.EndElement(reader.NamespaceURI, reader.LocalName, reader.Name);
                            while (prefixes.Pop() != null) { }
                            break;

                        case XmlNodeType.Text:
                            handler.Characters(reader.Value.ToCharArray(), 0, reader.Value.Length);
                            break;


                        case XmlNodeType.ProcessingInstruction:
                            handler.ProcessingInstruction(reader.Name, reader.Value);
                            break;

                        case XmlNodeType.Whitespace:
                            handler.IgnorableWhitespace(reader.Value.ToCharArray(), 0, reader.Value.Length);
                            break;

                        case XmlNodeType.Entity:
                            handler.SkippedEntity(reader.Name);
                            break;

                        case XmlNodeType.CDATA:
                            // CDATA content reaches every handler as characters; a lexical handler
                            // gets it wrapped in start and end calls so it can rebuild the section.
                            if (handler is ILexicalHandler)
                            {
                                ILexicalHandler h = (ILexicalHandler)handler;
                                h.StartCDATA();
                                handler.Characters(reader.Value.ToCharArray(), 0, reader.Value.Length);
                                h.EndCDATA();
                            }
                            else
                            {
                                handler.Characters(reader.Value.ToCharArray(), 0, reader.Value.Length);
                            }
                            break;
                    }
                }

                handler.EndDocument();

            }
            catch (Exception e)
            {
                // The error handler receives the wrapped exception with the reader's line number;
                // a handler that rethrows it (both mass-spectrum handlers do) ends the parse with
                // it, otherwise the original exception propagates.
                SAXParseException se = new SAXParseException(e.Message, e);
                se.LineNumber = reader.LineNumber.ToString();
                se.SystemID = "";
                if (errorHandler != null)
                {
                    errorHandler.Error(se);
                }

                // Rethrowing with "throw e" resets the stack trace of the original exception.
                throw e;
            }
            finally
            {
                // The reader is always closed, whether parsing finishes, stops early or fails.
                if (reader.ReadState != ReadState.Closed)
                    reader.Close();
            }
        }
    }
}
