/*
 * Exception type, visible only inside its assembly, that carries a message and can wrap the
 * exception that caused it.
 */
namespace Talrelor.Uep.MSDataAccess.MZML
{
    using System;

    internal class XmlEndOfParseException : Exception
    {
        public XmlEndOfParseException(string message) : base(message)
        {
        }

        public XmlEndOfParseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
