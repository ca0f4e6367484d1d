/*
 * Holds validation data for a package index, a SHA-1 hash string and an encrypted form of it, and
 * serializes itself to XML bytes. The two strings map to sha1 and encryptedValue elements under an
 * indexValidation root. The buffer length is left out of the XML.
 */
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using System.Text;

namespace Talrelor.Uep.PackageHandling
{
    [XmlRoot("indexValidation")]
    public class ValidationInfo
    {
        #region Private members
        string _sha1Hash;
        string _encryptedSha1Hash;
        long _validationInfoBufferLength;
        #endregion /// Private members

        #region Public properties
        [XmlElement("sha1")]
        public string SHA1HashOfIndex
        {
            get { return _sha1Hash; }
            set { _sha1Hash = value; }
        }

        [XmlElement("encryptedValue")]
        public string EncryptedSHA1HashOfIndex
        {
            get { return _encryptedSha1Hash; }
            set { _encryptedSha1Hash = value; }
        }

        /// <summary>
        /// Gets or sets the length of validation index buffer
        /// </summary>
        [XmlIgnore]
        internal long ValidationInfoBufferLength
        {
            get { return _validationInfoBufferLength; }
            set { _validationInfoBufferLength = value; }
        } 
        #endregion /// Public properties

        #region Internal methods
        /// <summary>
        /// Returns indented UTF-8 XML without an XML declaration, taken from an in-memory stream.
        /// </summary>
        internal byte[] Serialize()
        {
            XmlSerializer s = new XmlSerializer(typeof(ValidationInfo));
            byte[] buffer = null;
            using (MemoryStream ms = new MemoryStream())
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.OmitXmlDeclaration = true;
                // Encoding.UTF8 carries a byte order mark, so the XmlWriter emits it at the start
                // of the returned bytes.
                settings.Encoding = UTF8Encoding.UTF8;
                settings.Indent = true;

                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // An empty prefix mapped to an empty namespace stops XmlSerializer from adding xsi
                // and xsd declarations to the root.
                ns.Add(string.Empty, string.Empty);
                using (XmlWriter xw = XmlWriter.Create(ms, settings))
                {
                    if (xw != null)
                    {
                        s.Serialize(xw, this, ns);
                        xw.Flush();
                    }
                }

                // ToArray runs after the writer is disposed, so all buffered output has reached
                // the stream, which is still open inside its own using block.
                buffer = ms.ToArray();
            }
            return buffer;
        }
        #endregion /// Internal methods
    }
}
