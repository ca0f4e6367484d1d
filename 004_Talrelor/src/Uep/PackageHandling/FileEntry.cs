/*
 * Describes one packaged file as four XML attributes (name, start, size, sha1) for XmlSerializer
 * to read or write; each property only wraps a private field, with no checks on the values.
 */
namespace Talrelor.Uep.PackageHandling
{
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;

    public class FileEntry
    {
        private string filenameField;
        private long startPositionField;
        private long sizeField;
        private string sHA1HashField;

        [XmlAttribute("name")]
        public string FileName
        {
            get => this.filenameField;
            set => this.filenameField = value;
        }

        /// <summary>
        /// Stored as a long, so start values past the int range still round-trip through the
        /// attribute.
        /// </summary>
        [XmlAttribute("start")]
        public long StartPosition
        {
            get => this.startPositionField;
            set => this.startPositionField = value;
        }

        [XmlAttribute("size")]
        public long Size
        {
            get => this.sizeField;
            set => this.sizeField = value;
        }

        /// <summary>
        /// Held as a plain string; its format is not checked here.
        /// </summary>
        [XmlAttribute("sha1")]
        public string SHA1Hash
        {
            get => this.sHA1HashField;
            set => this.sHA1HashField = value;
        }
    }
}
