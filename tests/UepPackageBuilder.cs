using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using Talrelor.MSDataAccess;
using Talrelor.Uep.PackageHandling;

namespace Tests
{
    /// <summary>
    /// Writes .uep packages as PackageFileManager reads them (the SDK has no writer): entries, index
    /// and validation block, with the item, content, instance and section XML that UepXmlParser
    /// reads. Each result's channels go into a section of their own, referenced by channelsRef.
    /// </summary>
    class UepPackageBuilder
    {
        public static readonly XNamespace Udf = "urn:www.talrelor.com/udf", Ei = "urn:www.talrelor.com/ExportImport";
        static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";
        const string FormatId = "BA9CFE566B394295B4EECCBB044628A1";
        const string StoredItemType = "27FC931A0B584632855B6ED7A1825D08";
        // The header's magic word, taken from the reader's own complaint about a file without it.
        static readonly string Magic = ReadMagic();

        /// <summary>Drift/CCS calibration settings for a channel of four drift bins, and a bin without points.</summary>
        public const string CalibrationSettings = "{\"DriftCalibration\":{\"a_max\":1.5,\"pusherInterval\":0.069,\"edc\":1.57,\"reducedCollisionCrossSection\":[100.0,120.0,150.0,190.0]}}";
        public static readonly (double, double)[] NoPoints = new (double, double)[0];

        readonly List<KeyValuePair<string, byte[]>> entries = new List<KeyValuePair<string, byte[]>>();
        readonly List<KeyValuePair<Guid, XElement>> items = new List<KeyValuePair<Guid, XElement>>();
        readonly List<XElement> contentStreams = new List<XElement>(), streamRefs = new List<XElement>();

        /// <summary>Upper-case "N" form, as the package names ids.</summary>
        public static string N(Guid id) { return id.ToString("N").ToUpper(); }

        public UepPackageBuilder Entry(string name, byte[] bytes)
        {
            entries.Add(new KeyValuePair<string, byte[]>(name, bytes));
            return this;
        }

        public UepPackageBuilder Entry(string name, XElement xml) { return Entry(name, Encoding.UTF8.GetBytes(xml.ToString())); }

        /// <summary>
        /// Adds a binary entry under a path id of its own, mapped to the returned (external) stream
        /// id through PackageContent.xml and the first item's referencedStreams.
        /// </summary>
        public Guid Stream(byte[] bytes)
        {
            Guid id = Guid.NewGuid(), internalId = Guid.NewGuid();
            string path = @"\Data\Stream_" + N(Guid.NewGuid());
            contentStreams.Add(new XElement(Ei + "stream", new XAttribute("internalStreamItemId", internalId), new XElement(Ei + "exportPath", path)));
            streamRefs.Add(new XElement(Ei + "stream", new XAttribute("streamID", id), new XAttribute("internalStreamID", internalId)));
            Entry(path + ".bin", bytes);
            return id;
        }

        public Guid ResultSet(string name) { return Item(name, null, null); }

        /// <summary>
        /// A result of resultSet; sampleFields (may be null) become its sample's property group.
        /// </summary>
        public Guid Result(Guid resultSet, string name, IDictionary<string, string> sampleFields, params XElement[] channels)
        {
            Guid itemSection = Guid.NewGuid(), section = Guid.NewGuid();
            Guid id = Item(name, resultSet, new XElement(Ei + "referencedSections", new XElement(Ei + "section",
                new XAttribute("itemSectionID", itemSection), new XAttribute("internalSectionID", section))));
            XElement sample = sampleFields == null ? null : new XElement(Udf + "sample", new XElement(Udf + "propertyGroups",
                new XElement(Udf + "propertyGroup", sampleFields.Select(f => new XElement(Udf + f.Key, f.Value)))));
            Entry(@"\Data\" + N(id) + "_InstanceData.xml", new XElement(Udf + "instanceData", sample,
                new XElement(Udf + "reference", new XAttribute("name", "channelsRef"), new XAttribute("guid", itemSection))));
            Entry(@"\Data\" + N(section) + "_SectionXml.xml", new XElement(Udf + "section", new XElement(Udf + "channels", channels)));
            return id;
        }

        /// <summary>
        /// A channel element: dataDescription such as MS_SCANNING_BLOCKED or IMS_SCANNING_BLOCKED,
        /// its header stream element, and properties such as ("ionisationMode", "+").
        /// </summary>
        public static XElement Channel(Guid id, string dataDescription, XElement stream, params (string Name, object Value)[] properties)
        {
            return new XElement(Udf + "channel", new XAttribute("id", id), new XAttribute("dataDescription", dataDescription),
                new XElement(Udf + "propertyGroups", new XElement(Udf + "propertyGroup", properties.Select(p => new XElement(Udf + p.Name, p.Value)))),
                new XElement(Udf + "analyticalTechnique"), stream);
        }

        /// <summary>
        /// A stream element of the given xsi:type; content: attributes (blockRecordCount), nested
        /// streams (DataStream) or record fields (Field).
        /// </summary>
        public static XElement StreamElement(string type, Guid location, params object[] content)
        {
            return new XElement(Udf + "stream", new XAttribute("location", N(location)), new XAttribute(Xsi + "type", type), content);
        }

        /// <summary>A nested stream; name and fields make it a record sub-stream.</summary>
        public static XElement DataStream(Guid location, string name = null, params XElement[] fields)
        {
            return new XElement(Udf + "stream", new XAttribute("location", N(location)), name == null ? null : new XAttribute("name", name), fields);
        }

        /// <summary>
        /// Writes a scanning channel's header and data streams in the native stand-in's format
        /// (stubs/HPReader): per scan its time, set mass and the points of each drift bin, every
        /// scan with the same number of bins. Returns the header stream element.
        /// </summary>
        public XElement ScanStreams((double Rt, double SetMass, (double Mass, double Intensity)[][] Bins)[] scans, string settings = "")
        {
            var header = new BinaryWriter(new MemoryStream());
            var data = new BinaryWriter(new MemoryStream());
            int bins = scans.Length == 0 ? 1 : scans[0].Bins.Length;
            header.Write(scans.Length);
            header.Write(bins);
            foreach (var scan in scans)
            {
                header.Write(scan.Rt);
                header.Write(scan.SetMass);
            }
            foreach (var bin in scans.SelectMany(scan => scan.Bins))
            {
                header.Write(bin.Length);
                foreach (var point in bin)
                {
                    data.Write(point.Mass);
                    data.Write(point.Intensity);
                }
            }
            header.Write(settings.Length);
            header.Write(Encoding.ASCII.GetBytes(settings));
            return StreamElement("MSScanningStream", Stream(((MemoryStream)header.BaseStream).ToArray()), new XAttribute("blockRecordCount", bins),
                DataStream(Stream(((MemoryStream)data.BaseStream).ToArray())));
        }

        public static XElement Field(string name, string dataType) { return new XElement(Udf + name, new XAttribute("dataType", dataType)); }

        public string Save(string path)
        {
            items.Take(1).ToList().ForEach(i => i.Value.Add(new XElement(Ei + "referencedStreams", streamRefs)));
            items.ForEach(i => Entry(@"\ItemMetaData\" + N(i.Key) + "_ItemMetaData.xml", i.Value));
            Entry(@"\PackageContent.xml", new XElement(Ei + "packageContent", contentStreams));
            using (var file = File.Create(path))
            {
                byte[] header = new byte[100];
                Encoding.ASCII.GetBytes(Magic).CopyTo(header, 0);
                Encoding.ASCII.GetBytes(FormatId).CopyTo(header, 30);
                file.Write(header, 0, header.Length);
                var index = new PackageFileIndexStorage { Files = new List<FileEntry>() };
                foreach (var entry in entries)
                {
                    index.Files.Add(new FileEntry { FileName = entry.Key, StartPosition = file.Position, Size = entry.Value.Length, SHA1Hash = Sha1(entry.Value) });
                    file.Write(entry.Value, 0, entry.Value.Length);
                }
                string indexHash = Sha1(WriteXml(file, index));
                var encrypt = typeof(Factory).Assembly.GetType("Talrelor.Uep.PackageHandling.Crypto").GetMethod("Encrypt", new[] { typeof(string) });
                WriteXml(file, new ValidationInfo { SHA1HashOfIndex = indexHash, EncryptedSHA1HashOfIndex = (string)encrypt.Invoke(null, new object[] { indexHash }) });
            }
            return path;
        }

        Guid Item(string name, Guid? parent, XElement sections)
        {
            Guid id = Guid.NewGuid();
            var item = new XElement(Ei + "exportItem", new XElement(Ei + "itemID", id),
                new XElement(Ei + "adminData", new XElement(Ei + "state", "CURRENT"), new XElement(Ei + "itemTypeID", StoredItemType),
                    new XElement(Ei + "itemName", name), new XElement(Ei + "isSubItem", parent != null)),
                sections,
                parent == null ? null : new XElement(Ei + "relations", new XElement(Ei + "relation", new XAttribute("type", "PARTOF"), new XAttribute("itemId", parent))));
            items.Add(new KeyValuePair<Guid, XElement>(id, item));
            return id;
        }

        static byte[] WriteXml(Stream file, object value)
        {
            var xml = new MemoryStream();
            new XmlSerializer(value.GetType()).Serialize(xml, value);
            byte[] bytes = xml.ToArray();
            file.Write(bytes, 0, bytes.Length);
            file.Write(BitConverter.GetBytes(bytes.Length), 0, 4);
            return bytes;
        }

        static string Sha1(byte[] bytes)
        {
            using (var sha1 = SHA1.Create())
            {
                return Convert.ToBase64String(sha1.ComputeHash(bytes));
            }
        }

        static string ReadMagic()
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, new byte[100]);
            try
            {
                Factory.CreateUepReader(path);
                return null;
            }
            catch (IOException e)
            {
                return e.Message.Split('\'')[1];
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
