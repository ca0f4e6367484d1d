namespace Talrelor.Uep.MSDataAccess.MZML
{
    using System;

    /// <summary>
    /// An exception that is to be thrown in the SaxHandler class if a parsing error is encountered during parsing.
    /// </summary>
    public class SAXParseException : Exception
    {
        /// <summary>
        /// Holds the line number of the XML file
        /// </summary>
        private string lineNumber = "";

        /// <summary>
        /// Identifier for the XML file.
        /// </summary>
        private string systemID = "";

        /// <summary>
        /// Initializes a new instance of the <see cref="SAXParseException"/> class with the specified arguments. Sets
        /// the Exception property to null.
        /// </summary>
        /// <param name="message">The message.</param>
        public SAXParseException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SAXParseException"/> class with the specified argument and 
        /// the inner exception.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">A wrapper for an exception.</param>
        public SAXParseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Retrieves the line number.
        /// </summary>
        /// <returns>The line number of the XML file.</returns>
        public string getLineNumber()
        {
            return lineNumber;
        }
        
        /// <summary>
        /// Retrieves the id of the XML file.
        /// </summary>
        /// <returns>The id of the XML file.</returns>
        public string getSystemID()
        {
            return systemID;
        }

        /// <summary>
        /// Sets the line number of the SAX parse exception.
        /// </summary>
        /// <value>The line number.</value>
        public string LineNumber
        {
            set
            {
                this.lineNumber = value;
            }
        }

        /// <summary>
        /// Sets the id of the XML file.
        /// </summary>
        /// <value>The id of the XML file.</value>
        public string SystemID
        {
            set
            {
                this.systemID = value;
            }
        }
    }
}
