/*
 * Reads the XML documents of an export package and turns them into in-memory metadata: export item
 * descriptors keyed by item id, stream descriptors with their digests, a per-sample field
 * dictionary, and channel objects that carry record readers for their binary streams. A static
 * constructor builds, once, the item-type lookup and the list of default sample field names that
 * every parse shares. The Parse overloads that take a closer delegate call it in a finally block,
 * so the caller decides how each stream is released even when parsing throws. The other methods
 * leave the stream open for the caller. GetChannelsSectionId returns a section id, and the channel
 * parser stamps the section id it is given onto every channel it builds.
 */
namespace Talrelor.Uep.MSDataAccess
{
    #region using...

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using Talrelor.MSDataAccess;
    using FieldInfo = Talrelor.MSDataAccess.FieldInfo;

    #endregion

    #region class UepXmlParser ...

    /// <summary>
    /// Holds no instance fields. All shared data is static and set by the static constructor, so a
    /// single instance can parse any number of streams.
    /// </summary>
    internal class UepXmlParser
    {
        #region define...

        /// <summary>
        /// Each constant is a GUID in 32-hex-digit form without hyphens. The static constructor
        /// parses it with new Guid and compares it against the itemTypeID value found in adminData.
        /// </summary>
        const string ITEMTYPE_ANALYSISRESULT = @"1EE29011F12C475B97892E2DCF67903F";
        const string ITEMTYPE_ACQUISITIONSET = @"B89E182F836745DA865C12D4EF60E97B";
        const string ITEMTYPE_ACQUISITIONLIST = @"D17340DC45FC47D2A2D1E4EFB727A40E";
        const string ITEMTYPE_INJECTIONRESULT = @"27FC931A0B584632855B6ED7A1825D08";
        const string ITEMTYPE_INJECTIONDATA = @"50E20098FC5A4A998BA7FC211CE82848";
        const string ITEMTYPE_METHOD = @"32F7314B9ADE4441830A730893D2E7DB";

        #endregion

        #region fields...

        /// <summary>
        /// Maps an itemTypeID to the enum value. Parse ignores any item whose type id is not a key
        /// here.
        /// </summary>
        static readonly Dictionary<Guid, UepExportItem.Type> itemTypeMap;
        /// <summary>
        /// Names that are seeded with an empty value into every sample dictionary before the
        /// document's own properties are applied.
        /// </summary>
        static readonly string[] defaultSampleFields;

        #endregion

        #region ctor...

        static UepXmlParser()
        {
            itemTypeMap = new Dictionary<Guid, UepExportItem.Type>();
            itemTypeMap.Add(new Guid(ITEMTYPE_ANALYSISRESULT), UepExportItem.Type.AnalysisResult);
            itemTypeMap.Add(new Guid(ITEMTYPE_ACQUISITIONSET), UepExportItem.Type.AcquisitionSet);
            itemTypeMap.Add(new Guid(ITEMTYPE_ACQUISITIONLIST), UepExportItem.Type.AcquisitionList);
            itemTypeMap.Add(new Guid(ITEMTYPE_INJECTIONRESULT), UepExportItem.Type.InjectionResult);
            itemTypeMap.Add(new Guid(ITEMTYPE_INJECTIONDATA), UepExportItem.Type.InjectionData);
            itemTypeMap.Add(new Guid(ITEMTYPE_METHOD), UepExportItem.Type.Method);
            try
            {
                // The relative path resolves against the process's current directory, not the
                // assembly's folder.
                if (System.IO.File.Exists("SampleFields.txt"))
                {
                    using (FileStream fs = System.IO.File.Open("SampleFields.txt", FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (StreamReader sr = new StreamReader(fs))
                        {
                            // Used only for its keys, so that repeated lines are dropped. The
                            // comparison is case-sensitive, so "Time" and "time" would both be
                            // kept.
                            Dictionary<string, string> dic = new Dictionary<string, string>();
                            string line = sr.ReadLine();
                            // Reading stops at the first empty line or at end of file, so names
                            // after a blank line are ignored. An empty file gives an empty array.
                            while (!string.IsNullOrEmpty(line))
                            {
                                if (!dic.ContainsKey(line))
                                {
                                    dic.Add(line, string.Empty);
                                }
                                line = sr.ReadLine();
                            }
                            defaultSampleFields = dic.Keys.ToArray();
                        }
                    }
                }
                else
                {
                    // Built-in list used when no file exists. "injectionId" and "injectionID" are
                    // distinct keys because the comparison is case-sensitive.
                    defaultSampleFields = new string[] {
                        "injectionName",
                        "injectionId",
                        "sampleDescription",
                        "sampleName",
                        "sudyName",
                        "sampleId",
                        "preparation",
                        "batchId",
                        "molForm",
                        "originalSampleId",
                        "acquisitionRunTime",
                        "acquisitionStartTime",
                        "submittedBy",
                        "replicateNumber",
                        "wellPosition",
                        "sampleType",
                        "sampleLevel",
                        "sampleWeight",
                        "dilution",
                        "injectionVolume",
                        "Gender",
                        "assayConditions",
                        "bracketGroup",
                        "Dose",
                        "dosingRoute",
                        "day",
                        "eCordID",
                        "experimentalConcentration",
                        "groupID",
                        "injectionID",
                        "Matrix",
                        "solventDelay",
                        "Species",
                        "studyID",
                        "subjectID",
                        "Time",
                        "processingFunction",
                        "processingSequenceNumber",
                        "processingOptions"
                    };
                }
            }
            catch
            {
                // Any exception while opening or reading the file falls back to the built-in list,
                // so the type initializer itself does not fail.
                defaultSampleFields = new string[] {
                        "injectionName",
                        "injectionId",
                        "sampleDescription",
                        "sampleName",
                        "sudyName",
                        "sampleId",
                        "preparation",
                        "batchId",
                        "molForm",
                        "originalSampleId",
                        "acquisitionRunTime",
                        "acquisitionStartTime",
                        "submittedBy",
                        "replicateNumber",
                        "wellPosition",
                        "sampleType",
                        "sampleLevel",
                        "sampleWeight",
                        "dilution",
                        "injectionVolume",
                        "Gender",
                        "assayConditions",
                        "bracketGroup",
                        "Dose",
                        "dosingRoute",
                        "day",
                        "eCordID",
                        "experimentalConcentration",
                        "groupID",
                        "injectionID",
                        "Matrix",
                        "solventDelay",
                        "Species",
                        "studyID",
                        "subjectID",
                        "Time",
                        "processingFunction",
                        "processingSequenceNumber",
                        "processingOptions"
                    };
            }
        }

        #endregion

        #region public...
        /// <summary>
        /// Returns the item id and adds the item to metaDictionary only for analysis results,
        /// injection results, acquisition sets and injection data. Superseded items, unknown types,
        /// methods and acquisition lists give Guid.Empty. A missing element causes a
        /// NullReferenceException, a bad GUID causes a FormatException, and an id already in
        /// metaDictionary makes Add throw. The closer still runs in every case.
        /// </summary>
        public Guid Parse(Stream stream, Dictionary<Guid, UepExportItem> metaDictionary, Func<Stream, Stream> closer)
        {
            try
            {
                Guid resultId = Guid.Empty;
                // The whole document is loaded into memory before any check is made.
                XElement exportItemEl = XElement.Load(stream);
                XElement adminDataEl = exportItemEl.Element(FromLocalExportImport("adminData"));

                // The && short-circuits, so adminData is only dereferenced once the root is known
                // to be an exportItem.
                if ((exportItemEl.Name.LocalName == "exportItem") && (adminDataEl.Element(FromLocalExportImport("state")).Value != "SUPERCEDED"))
                {
                    Guid itemTypeId = Guid.Empty;
                    // Guid.Parse throws on a malformed itemTypeID. A well-formed id that is not in
                    // the map falls through and returns Guid.Empty.
                    if (itemTypeMap.ContainsKey(itemTypeId = Guid.Parse(adminDataEl.Element(FromLocalExportImport("itemTypeID")).Value)))
                    {
                        UepExportItem exportItem = new UepExportItem();

                        exportItem.Id = Guid.Parse(exportItemEl.Element(FromLocalExportImport("itemID")).Value);
                        exportItem.ExportItemType = itemTypeMap[itemTypeId];
                        exportItem.Name = adminDataEl.Element(FromLocalExportImport("itemName")).Value;
                        exportItem.SubItem = bool.Parse(adminDataEl.Element(FromLocalExportImport("isSubItem")).Value);
                        // Uses Descendants, so section elements at any depth under
                        // referencedSections count. Each one maps its itemSectionID to its
                        // internalSectionID. The attributes are read without a namespace.
                        exportItem.SectionMap =
                            exportItemEl.Elements(FromLocalExportImport("referencedSections"))
                                        .Descendants()
                                        .Where(a => a.Name.LocalName == "section")
                                        .Aggregate(new Dictionary<Guid, Guid>(),
                                            (a, b) => a.AddToDictionary(Guid.Parse(b.Attribute(XName.Get("itemSectionID")).Value), Guid.Parse(b.Attribute(XName.Get("internalSectionID")).Value)));
                        exportItem.StreamMap =
                            exportItemEl.Elements(FromLocalExportImport("referencedStreams"))
                                        .Descendants()
                                        .Where(a => a.Name.LocalName == "stream")
                                        .Aggregate(new Dictionary<Guid, Guid>(),
                                            (a, b) => a.AddToDictionary(Guid.Parse(b.Attribute(XName.Get("streamID")).Value), Guid.Parse(b.Attribute(XName.Get("internalStreamID")).Value)));

                        // Parents is filled only for sub-items. For top-level items it keeps
                        // whatever UepExportItem gives it by default.
                        if (exportItem.SubItem)
                        {
                            // Only relations whose type is exactly "PARTOF" are collected. Their
                            // id comes from the attribute "itemId", with a lower-case d, not from
                            // an itemID element.
                            exportItem.Parents = exportItemEl.Elements(FromLocalExportImport("relations"))
                                                             .Descendants()
                                                             .Where(a => (a.Name.LocalName == "relation") &&
                                                                         (a.Attribute("type").Value == "PARTOF"))
                                                             .Aggregate(new List<Guid>(),
                                                                 (b, c) => b.AddToList(new Guid(c.Attribute("itemId").Value)));
                        }

                        // These four types are the only ones recorded. The other mapped types are
                        // parsed but not stored.
                        if ((exportItem.ExportItemType == UepExportItem.Type.AnalysisResult) ||
                            (exportItem.ExportItemType == UepExportItem.Type.InjectionResult) ||
                            (exportItem.ExportItemType == UepExportItem.Type.AcquisitionSet) ||
                            (exportItem.ExportItemType == UepExportItem.Type.InjectionData))
                        {
                            metaDictionary.Add(exportItem.Id, exportItem);
                            resultId = exportItem.Id;
                        }
                    }
                }

                return resultId;
            }
            finally
            {
                // Runs on success and on any exception. Its returned stream is discarded.
                closer(stream);
            }
        }

        /// <summary>
        /// Maps each stream's internalStreamItemId to a GUID taken from its exportPath. The path is
        /// split on "_", the second segment is taken, and its dots are removed. For example,
        /// "data_11111111.2222.3333.4444.555555555555" gives "11111111222233334444555555555555",
        /// which parses as a GUID. Any segments after the second are ignored. A path with fewer
        /// than two segments throws IndexOutOfRangeException. This method does not close the
        /// stream.
        /// </summary>
        public Dictionary<Guid, Guid> ParseInternalStreamIds(Stream stream)
        {
            Dictionary<Guid, Guid> guidMap = new Dictionary<Guid, Guid>();
            // The same namespace that FromLocalExportImport uses, written inline here.
            string xmlns = "urn:www.talrelor.com/ExportImport";
            XElement element = XElement.Load(stream);
            element
                .Descendants(XName.Get("stream", xmlns))
                .Select(e =>
                {
                    Guid internalStreamItemId = new Guid(e.Attribute(XName.Get("internalStreamItemId", "")).Value);
                    string exportPath = e.Element(XName.Get("exportPath", xmlns)).Value;
                    Guid streamId = new Guid(exportPath.Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries)[1].Replace(".", ""));
                    // Add throws ArgumentException if the same internalStreamItemId appears twice
                    // in the document.
                    guidMap.Add(internalStreamItemId, streamId);
                    return e;
                })
                .ToArray();

            return guidMap;
        }

        /// <summary>
        /// Keeps the first descriptor seen for each stream id. A later document with the same id
        /// but a different digest is recorded in duplicates, keyed by that digest. Example: id A
        /// with digest d1 is added. A again with d2 differs, so duplicates gets d2. A again with d2
        /// is already present and is skipped. A with d1 changes nothing.
        /// </summary>
        public Guid Parse(Stream stream, DictionaryWithDup streamMetaDictionary, Func<Stream, Stream> closer)
        {
            try
            {
                Guid resultId = Guid.Empty;
                XElement element = XElement.Load(stream);
                Guid id = new Guid(element.Attribute("streamID").Value);
                Guid itemId = new Guid(element.Attribute("itemID").Value);
                // The digest is the text of the value element inside the digest element. A missing
                // element throws NullReferenceException.
                string digest = element.Element(FromLocalExportImport("digest")).Element(FromLocalExportImport("value")).Value;

                if (!streamMetaDictionary.ContainsKey(id))
                {
                    streamMetaDictionary.Add(id, new UepStreamExportItem { Digest = digest, Id = id, ItemId = itemId });
                }

                // The comparison is against the stored first occurrence. When the entry has just
                // been added, the two digests are equal and no duplicate is recorded.
                if (digest != streamMetaDictionary[id].Digest)
                {
                    if (!streamMetaDictionary.duplicates.ContainsKey(digest))
                    {
                        streamMetaDictionary.duplicates.Add(digest, new UepStreamExportItem { Digest = digest, Id = id, ItemId = itemId });
                    }
                }
                return resultId;
            }
            finally
            {
                closer(stream);
            }
        }

        /// <summary>
        /// Acts only when the document has exactly one sample element. With zero or several
        /// samples, the result is left untouched. The result must actually be a Result instance,
        /// otherwise the assignment at the end dereferences null.
        /// </summary>
        public void Parse(Stream stream, IResult result)
        {
            XElement element = XElement.Load(stream);
            XElement[] sampleEls = element.Elements(FromLocalUdf("sample")).ToArray();

            if (sampleEls.Length == 1)
            {
                Dictionary<string, string> sampleFields = new Dictionary<string, string>();
                // Adds every default name with an empty value, so those keys exist even when the
                // document lacks them. Add would throw if the default list held the same name
                // twice.
                defaultSampleFields.Aggregate(sampleFields, (a, b) => { a.Add(b, string.Empty); return a; }).ToList();
                XElement propertyGroupsEl = sampleEls[0].Element(FromLocalUdf("propertyGroups"));
                // Every descendant element contributes its local name and its Value. For a
                // container element, Value is the concatenated text of everything beneath it.
                propertyGroupsEl.Descendants().Aggregate(sampleFields, (a, b) => a.UpdateDictionary(b.Name.LocalName, b.Value));
                // The injection name and id are applied after the document's properties. The id
                // uses "N" format, which is 32 hex digits with no hyphens.
                sampleFields.UpdateDictionary("injectionName", result.Name);
                sampleFields.UpdateDictionary("injectionId", result.Id.ToString("N"));
                (result as Result).SampleFields = sampleFields;
            }
        }

        /// <summary>
        /// Streams forward to the channels element and loads only that subtree, not the whole
        /// document. For each channel, properties are merged with the first occurrence of a name
        /// winning. propertyGroups is read before analyticalTechnique, so a name found in both
        /// keeps the propertyGroups value. Disposing the XmlReader does not close the stream,
        /// because XmlReader.Create leaves the input open by default.
        /// </summary>
        public void Parse
            (Stream stream, Guid sectionId, List<IChannel> channels)
        {
            XmlReader reader = null;
            try
            {
                using (XmlReader reader_ = reader = XmlReader.Create(stream))
                {
                    XmlHelper.MoveToElement(reader, "channels", "urn:www.talrelor.com/udf");
                    // If the reader is not on a channels element after the move, the method aborts
                    // with a plain Exception.
                    if (reader.LocalName != "channels") throw new Exception();
                    XElement channelsEl = XElement.Load(reader.ReadSubtree());
                    XElement[] channelEls = channelsEl.Elements(FromLocalUdf("channel")).ToArray();
                    foreach (var chEl in channelEls)
                    {
                        XElement propertyGroupsEl = chEl.Element(FromLocalUdf("propertyGroups"));
                        XElement analyticalTechnique = chEl.Element(FromLocalUdf("analyticalTechnique"));
                        Dictionary<string, string> msProperties = propertyGroupsEl.Descendants().Aggregate(
                            new Dictionary<string, string>(),
                            (a, b) =>
                            {
                                if (!a.ContainsKey(b.Name.LocalName))
                                {
                                    a.AddToDictionary(b.Name.LocalName, b.Value);
                                }
                                return a;
                            });
                        analyticalTechnique.Descendants().Aggregate(msProperties, (a, b) =>
                        {
                            if (!a.ContainsKey(b.Name.LocalName))
                            {
                                a.AddToDictionary(b.Name.LocalName, b.Value);
                            }
                            return a;
                        });
                        Channel channel = new Channel();
                        // This initial type comes from dataDescription. Four stream types further
                        // down overwrite it.
                        channel.DataType = chEl.Attribute("dataDescription").Value.ToChannelType();
                        Guid parent;
                        // The parent id is optional. An absent or malformed value leaves
                        // ParentChannelId unset instead of throwing.
                        if (chEl.Attribute("parentChannelId") != null && Guid.TryParse(chEl.Attribute("parentChannelId").Value, out parent))
                        {
                            channel.ParentChannelId = parent;
                        }
                        channel.SectionId = sectionId;
                        if (msProperties.ContainsKey("channelName"))
                        {
                            channel.ChannelName = msProperties["channelName"];
                        }
                        double setMass = double.NaN;
                        if (msProperties.ContainsKey("setMass"))
                        {
                            // Parsing uses the invariant culture and allows thousands separators,
                            // so "1,234.5" gives 1234.5. An unparseable value leaves SetMass
                            // untouched.
                            if (double.TryParse(msProperties["setMass"], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out setMass))
                            {
                                channel.SetMass = setMass;
                            }
                        }
                        if (msProperties.ContainsKey("massType"))
                        {
                            var s = msProperties["massType"];
                            // The match is exact and case-sensitive. Any other value leaves
                            // MassType unchanged.
                            if (s == "MHPlus")
                            {
                                channel.MassType = MassType.MHPlus;
                            }
                            else if (s == "MOverZ")
                            {
                                channel.MassType = MassType.MOverZ;
                            }
                            else if (s == "MSMSSetMass")
                            {
                                channel.MassType = MassType.MSMSSetMass;
                            }
                        }
                        if (msProperties.ContainsKey("lockMassData"))
                        {
                            bool lock_;
                            if (bool.TryParse(msProperties["lockMassData"], out lock_))
                            {
                                channel.ReferenceData = lock_;
                            }
                        }
                        // A parsable mz forces ReferenceData to true, overriding a lockMassData of
                        // "false". Unlike setMass, this parse uses the current culture.
                        if (msProperties.ContainsKey("mz"))
                        {
                            double mass;
                            if (double.TryParse(msProperties["mz"], out mass))
                            {
                                channel.ReferenceData = true;
                            }
                        }
                        // Each linked channel id is optional, and malformed GUIDs are ignored.
                        if (msProperties.ContainsKey("mseBinningChannelId"))
                        {
                            Guid binningChannelId = Guid.Empty;
                            if (Guid.TryParse(msProperties["mseBinningChannelId"], out binningChannelId))
                            {
                                channel.BinningChannelId = binningChannelId;
                            }
                        }
                        if (msProperties.ContainsKey("highEnergyAMRTChannelId"))
                        {
                            Guid highChannelId = Guid.Empty;
                            if (Guid.TryParse(msProperties["highEnergyAMRTChannelId"], out highChannelId))
                            {
                                channel.MSeHighEnergyIso3DChannelId = highChannelId;
                            }
                        }
                        if (msProperties.ContainsKey("lowEnergyAMRTChannelId"))
                        {
                            Guid lowChannelId = Guid.Empty;
                            if (Guid.TryParse(msProperties["lowEnergyAMRTChannelId"], out lowChannelId))
                            {
                                channel.MSeLowEnergyIso3DChannelId = lowChannelId;
                            }
                        }
                        // The id attribute is required. Without it, reading Value throws
                        // NullReferenceException.
                        channel.Id = new Guid(chEl.Attribute("id").Value);
                        channel.AcquisitionType = this.GetAcquisitionType(msProperties);
                        channel.MSMode = this.GetAcquisitionMode(msProperties);
                        // Must run after DataType is set from dataDescription, because AcquaInfo
                        // is created only for MS_3D and MS_4D. It must also run before the
                        // blockRecordCount step, which writes into AcquaInfo.
                        this.SetAcquisitionValues(channel, msProperties);
                        XElement streamEl = chEl.Element(FromLocalUdf("stream"));
                        // Defaults to "1" when the attribute is absent. Example:
                        // blockRecordCount="200" sets numDriftScans to 200, but only on channels
                        // that received an AcquaInfo.
                        string blockRecordCountAttrVal = streamEl.Attribute(XName.Get("blockRecordCount")) == null ? "1" : streamEl.Attribute(XName.Get("blockRecordCount")).Value;
                        int blockRecordCount = 1;
                        if (int.TryParse(blockRecordCountAttrVal, out blockRecordCount))
                        {
                            if (channel.AcquaInfo != null)
                            {
                                channel.AcquaInfo.numDriftScans = blockRecordCount;
                            }
                        }
                        string file = streamEl.Attribute(XName.Get("location")).Value;
                        // The stream type is read from the XML Schema instance type attribute. The
                        // location and type attributes are both required.
                        string type = streamEl.Attribute(XName.Get("type", "http://www.w3.org/2001/XMLSchema-instance")).Value;
                        // Only these four types get a RecordReader, and their DataType replaces
                        // the earlier one. The AcquaInfo decision above was already made from the
                        // original type.
                        if (type == "MSPeakListStream")
                        {
                            channel.DataType = DataType.PLG_PEAKS;
                            channel.ChannelReader = this.CreateStreamReader(streamEl);
                        }
                        else if (type == "MSeBinningStream")
                        {
                            channel.DataType = DataType.MSE_BINNING;
                            channel.ChannelReader = this.CreateStreamReader(streamEl);
                        }
                        else if (type == "AMRTStream")
                        {
                            channel.DataType = DataType.ISOTOPE3D_PEAKS;
                            channel.ChannelReader = this.CreateStreamReader(streamEl);
                        }
                        else if (type == "MSMSSetMassStream")
                        {
                            channel.DataType = DataType.MSMS_SETMASSES;
                            channel.ChannelReader = this.CreateStreamReader(streamEl);
                        }
                        // Child streams whose location GUID differs from the main location. Every
                        // location must parse as a GUID, or this throws FormatException. The first
                        // match becomes the data file.
                        var streams = streamEl.Elements(FromLocalUdf("stream")).Where(a => new Guid(a.Attribute("location").Value) != new Guid(file)).ToList();

                        channel.FileNameHeader = file.ToUpper();

                        if (streams.Count > 0)
                        {
                            channel.FileNameData = streams[0].Attribute("location").Value.ToUpper();
                        }

                        channels.Add(channel);
                    }
                }
            }
            finally
            {
            }
        }

        /// <summary>
        /// Builds a reader for the main stream plus one sub-reader per child stream element. Fields
        /// come from the non-stream children, in document order. A countVector field takes its
        /// label attribute as its name; other fields use the element name. Example: children mass
        /// and countVector label="intensity" give the fields "mass" and "intensity".
        /// </summary>
        RecordReader CreateStreamReader(XElement streamEl)
        {
            XElement[] mainStreamEls = streamEl.Elements()
                                               .Where(a => a.Name.LocalName != "stream")
                                               .ToArray();
            XElement[] substreamEls = streamEl.Elements()
                                              .Where(a => a.Name.LocalName == "stream")
                                              .ToArray();

            // The main reader gets an empty name. Only sub-readers are named, using their name
            // attribute.
            RecordReader mainStream = mainStreamEls.Aggregate(
                                         new RecordReader("", streamEl.Attribute(XName.Get("location", "")).Value),
                                         (a, b) => a.AddFieldInfo(new FieldInfo
                                         {
                                             Name = b.Name.LocalName == "countVector" ? b.Attribute(XName.Get("label", "")).Value : b.Name.LocalName,
                                             Type = b.Attribute(XName.Get("dataType", "")).Value
                                         }));

            // Every child of a sub-stream becomes a field; sub-streams are not nested further. The
            // Select is lazy and runs only when the Aggregate below enumerates it.
            var substreams = substreamEls
                                .Select(ns => ns.Elements()
                                                .ToArray()
                                                .Aggregate(
                                                    new RecordReader(ns.Attribute(XName.Get("name", "")).Value,
                                                        ns.Attribute(XName.Get("location", "")).Value),
                                                        (a, b) => a.AddFieldInfo(new FieldInfo
                                                                  {
                                                                      Name = b.Name.LocalName == "countVector" ? b.Attribute(XName.Get("label", "")).Value : b.Name.LocalName,
                                                                      Type = b.Attribute(XName.Get("dataType", "")).Value
                                                                  })));
            // Enumerating substreams here attaches each sub-reader to mainStream through
            // AddSubStream, in document order.
            substreams.Aggregate(mainStream, (mr, r) => mr.AddSubStream(r));

            return mainStream;
        }

        /// <summary>
        /// mseLevel takes precedence, and scanningMethod is consulted only while the result is
        /// still UNSPECIFIED. Both comparisons ignore case. Example: mseLevel "High" with
        /// scanningMethod "ms" gives MSE_HIGH. An mseLevel of "mid" falls through, and "ms" then
        /// gives MS.
        /// </summary>
        private AcquisitionType GetAcquisitionType(Dictionary<string, string> msProperties)
        {
            var result = AcquisitionType.UNSPECIFIED;

            if (msProperties.ContainsKey("mseLevel"))
            {
                string level = msProperties["mseLevel"].ToLower();
                if (level == "low")
                {
                    result = AcquisitionType.MSE_LOW;
                }
                else if (level == "high")
                {
                    result = AcquisitionType.MSE_HIGH;
                }
            }

            if (msProperties.ContainsKey("scanningMethod") && result == AcquisitionType.UNSPECIFIED)
            {
                string scanningMethod = msProperties["scanningMethod"].ToLower();
                if (scanningMethod == "product" || scanningMethod == "msms")
                {
                    result = AcquisitionType.MSMS;
                }
                else if (scanningMethod == "ms")
                {
                    result = AcquisitionType.MS;
                }
            }

            return result;
        }

        private void SetAcquisitionValues(Channel c, Dictionary<string, string> msProperties)
        {
            // Only MS_3D and MS_4D channels get acquisition values. For any other type, AcquaInfo
            // stays null.
            if (c.DataType != DataType.MS_4D && c.DataType != DataType.MS_3D) return;

            c.AcquaInfo = new AcquaInfo();
            c.AcquaInfo.startMassIndex = msProperties.GetKeyedValue("acquisitionLowMassIndex", -1);
            c.AcquaInfo.endMassIndex = msProperties.GetKeyedValue("acquisitionHighMassIndex", -1);
            c.AcquaInfo.w0 = msProperties.GetKeyedValue("w0", -1f);
            c.AcquaInfo.w1 = msProperties.GetKeyedValue("w1", -1f);
            float pusherFrequency = msProperties.GetKeyedValue("pusherFrequency", 0f);
            // Example: an offset of 2 with pusherFrequency 10000 gives 2 * 10000 / 1000 = 20.
            c.AcquaInfo.startDriftFwhm = msProperties.GetKeyedValue("driftPeakWidth_fwhm_offset_ms", 0f) * pusherFrequency / 1000f;
            // The end width adds the gradient times 200 to the start. Example: a gradient of 0.05
            // gives 20 + 10 = 30.
            c.AcquaInfo.endDriftFwhm = c.AcquaInfo.startDriftFwhm + msProperties.GetKeyedValue("driftPeakWidth_gradient", 0f) * 200f;
            float lteff = msProperties.GetKeyedValue("lteff", 0f);
            float veff = msProperties.GetKeyedValue("veff", 1f);
            float dataFrequency = msProperties.GetKeyedValue("dataFrequency", 0f);
            // Computed in double and then narrowed to float. Example: lteff 1, dataFrequency 1 and
            // veff 1 give 72 * 1 * 1 / 1 = 72.
            float f = (float)(72.0 * lteff * dataFrequency / Math.Sqrt(veff));
            // Example: ionMasses 100 with f 72 and startMassIndex 500 gives 10 * 72 - 500 = 220.
            c.AcquaInfo.singleIonResponsePos = (float)Math.Sqrt(msProperties.GetKeyedValue("ionMasses", 0.0)) * f - (float)c.AcquaInfo.startMassIndex;
            c.AcquaInfo.singleIonResponse = msProperties.GetKeyedValue("ionRatios", 0f);
        }

        /// <summary>
        /// "+" maps to POS and "-" maps to NEG. A missing key or any other value stays UNSPECIFIED.
        /// </summary>
        private AcquisitionMode GetAcquisitionMode(Dictionary<string, string> msProperties)
        {
            var result = AcquisitionMode.UNSPECIFIED;

            if (msProperties.ContainsKey("ionisationMode"))
            {
                string ionisationMode = msProperties["ionisationMode"].ToLower();
                if (ionisationMode == "+")
                {
                    result = AcquisitionMode.POS;
                }
                else if (ionisationMode == "-")
                {
                    result = AcquisitionMode.NEG;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the guid attribute of the single reference element named "channelsRef", searched
        /// among all descendants. Any failure gives Guid.Empty: malformed XML, no match, several
        /// matches (Single throws), a missing guid attribute or a bad GUID. The closer still runs
        /// after the catch.
        /// </summary>
        public Guid GetChannelsSectionId(Stream stream, Func<Stream, Stream> closer)
        {
            try
            {
                XElement element = XElement.Load(stream);
                // The count check only tests that a name attribute is present, since XML forbids
                // repeating an attribute on one element.
                XAttribute referenceElem = element.Descendants(FromLocalUdf("reference")).Where(
                    a => (a.Attributes("name").Count() == 1) && (a.Attribute("name").Value == "channelsRef")).Single().Attribute("guid");
                Guid sectionGuid = new Guid(referenceElem.Value);
                return sectionGuid;
            }
            catch (Exception)
            {
                return Guid.Empty;
            }
            finally
            {
                closer(stream);
            }
        }

        #endregion

        #region private...

        /// <summary>
        /// Builds names in the namespace of the export envelope documents. FromLocalUdf does the
        /// same for the data documents that hold samples and channels.
        /// </summary>
        XName FromLocalExportImport(string localName) { return XName.Get(localName, "urn:www.talrelor.com/ExportImport"); }
        XName FromLocalUdf(string localName) { return XName.Get(localName, "urn:www.talrelor.com/udf"); }

        #endregion
    }

    #endregion

}
