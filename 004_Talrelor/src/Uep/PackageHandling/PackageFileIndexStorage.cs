/*
 * Defines the XML shape of the package index: an index root holding repeated file elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Talrelor.Uep.PackageHandling
{
    [XmlRoot("index")]
    public class PackageFileIndexStorage
    {
        [XmlElement("file")]
        public List<FileEntry> Files { get; set; }
    }
}
