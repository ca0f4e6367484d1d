namespace Talrelor.Uep.MSDataAccess.MZML
{    
    /// <summary>
    /// A read-only wrapper for attributes used in the SaxParser class.
    /// </summary>
    public class SaxAttribute
    {
        /// <summary>
        /// Name of the attribute.
        /// </summary>
        public string Name;

        /// <summary>
        /// NamespaceURI of the attribute.
        /// </summary>
        public string NamespaceURI;

        /// <summary>
        /// Value of the attribute.
        /// </summary>
        public string Value;

        /// <summary>
        /// Initializes a new instance of the <see cref="SaxAttribute"/> class with the specified arguments.
        /// </summary>
        /// <param name="name">Name of the attribute.</param>
        /// <param name="namespaceURI">NamespaceURI of the attribute.</param>
        /// <param name="value">Value of the attribute.</param>
        public SaxAttribute(string name, string namespaceURI, string value)
        {
            Name = name;
            NamespaceURI = namespaceURI;
            Value = value;
        }
    }
}
