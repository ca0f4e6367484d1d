/*
 * Opens a package file and indexes it so that result sets, channels and raw data streams can be
 * read from it. Initialise must run first, because every other member relies on the fields it
 * sets. It calls PreprocessUep, which parses the ItemMetaData, StreamMetaData and PackageContent
 * XML entries and links external stream ids to path ids. It then calls SaveFileDetails, which
 * builds a map from names and ids to byte offset and size and writes it as text into
 * _fileInfoStream. ReadResultSets builds result sets from top-level items, results from sub-items
 * and channels from section or instance XML, while channel readers receive the file path and that
 * index stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Security.Principal;
using System.Windows;
using System.Xml.XPath;
using System.IO;
using Talrelor.Uep.PackageHandling;

namespace Talrelor.Uep.MSDataAccess
{
    internal class MSDataReader : IReader
    {
		/// <summary>
		/// Status codes reported by the channel reader; ThrowReaderStatusError turns these into
		/// specific exceptions and any other nonzero code into a generic one.
		/// </summary>
		const int UNSUPPORTED_FORMAT = 2;
		const int CHANNEL_NOTFOUND = 10;
		const int CHANNEL_PARSE_ERROR = 12;

        protected string _uepFile;
        private MemoryStream _fileInfoStream;
        private UepXmlParser uepParser = new UepXmlParser();

        private IPackageFile _packageFile;
        /// <summary>
        /// Holds only top-level items (SubItem false), a subset of PackageMetaInfo; each becomes
        /// one result set.
        /// </summary>
        private Dictionary<Guid, UepExportItem> _resultSetMetaInfo;
        private DictionaryWithDup /*<Guid, UepStreamExportItem> */ _streamMetaInfo;
        /// <summary>
        /// Maps external stream id to path id, only for ids whose internal id appears in
        /// PackageContent.xml.
        /// </summary>
        private Dictionary<Guid, Guid> _externalStreamIdToPathId;

        #region IReader Methods
        /// <summary>
        /// Returns this so the call can be chained with a reader call.
        /// </summary>
        public IReader Initialise(string uepPath)
        {
            _uepFile = uepPath;
            _packageFile = PackageFileFactory.CreateOrOpenPackageFile(uepPath, true);
            _fileInfoStream = new MemoryStream();
            // Must run before SaveFileDetails, which needs _externalStreamIdToPathId to add stream
            // ids to the index.
            PreprocessUep();
            // SaveFileDetails replaces _fileInfoStream through the ref parameter with a new stream
            // holding the text index.
            FilePathToPackageFileInfoMap = PackageFileInfo.SaveFileDetails(_packageFile, _externalStreamIdToPathId, ref _fileInfoStream);
            return this;
        }

        /// <summary>
        /// Read result set information from the uep.
        /// </summary>
        /// <returns>List of result set meta information.</returns>
        public List<IResultSet> ReadResultSets()
        {
            var resultSets = _resultSetMetaInfo.Select(a => new ResultSet{Name = a.Value.Name, Id = a.Value.Id}).ToList<IResultSet>();
            foreach (var rs in resultSets)
            {
                // Results must be filled before the loop below, which adds channels to each of
                // them.
                UpdateResultEntries(rs);
                foreach (var r in rs.Results)
                {
                    UpdateChannels(r);
                }
            }
            return resultSets;
        }

        /// <summary>
        /// Create the channel reader object.
        /// </summary>
        /// <param name="c">Channel meta information.</param>
        /// <returns>Channel accessor object.</returns>
        public Talrelor.MSDataAccess.IAccurateMassChannelReader CreateAccurateMassChannelReader(IChannel c)
        {
            Talrelor.MSDataAccess.IAccurateMassChannelReader channelReader = Talrelor.MSDataAccess.Factory.CreateAccurateMassChannelReader(_uepFile, _fileInfoStream, Guid.Empty, c.SectionId, c.Id);
            // Status 0 means success; any other status is passed to ThrowReaderStatusError, every
            // branch of which throws.
            if (channelReader.Status == 0)
            {
                return channelReader;
            }
            else
            {
                ThrowReaderStatusError(channelReader.Status, c);
            }

            return null;
        }

        private void ThrowReaderStatusError(int status, IChannel c)
        {
            switch (status)
            {
                case UNSUPPORTED_FORMAT:
                    throw new Talrelor.MSDataAccess.UnsupportedFormatException(string.Format("The data stored in channel with id {0} is in an unsupported format", c.Id.ToString("N").ToUpper()));
                case CHANNEL_NOTFOUND:
                    throw new Talrelor.MSDataAccess.ChannelNotFoundException(string.Format("The channel with id {0} is missing", c.Id.ToString("N").ToUpper()));
                case CHANNEL_PARSE_ERROR:
                    // Unlike the other messages, this one reports the section id, not the channel
                    // id.
                    throw new Talrelor.MSDataAccess.ChannelParseException(string.Format("The was an error parsing the channel meta data from section with id {0}", c.SectionId.ToString("N").ToUpper()));
                default:
                    throw new Talrelor.MSDataAccess.ChannelReaderException(string.Format("There was an error with code {0} when reading channel with id {1}", status, c.Id.ToString("N").ToUpper()));
            }
        }

        public Stream GetDataStream(Guid streamId)
        {
            PackageFileInfo info = null;
            // Index keys are 32 upper-case hex digits with no hyphens, so the id must be formatted
            // the same way to match.
            if(FilePathToPackageFileInfoMap.ContainsKey(streamId.ToString("N").ToUpper()))
            {
                info = FilePathToPackageFileInfoMap[streamId.ToString("N").ToUpper()];
                // Opens the package file on disk and copies Size bytes starting at Offset, for
                // example bytes 1024 to 1323 for Offset 1024 and Size 300, into a MemoryStream
                // that stays usable after the file is closed.
                using (Stream ss = File.OpenRead(_uepFile))
                {
                    byte[] bytes = new byte[info.Size];
                    ss.Seek(info.Offset, SeekOrigin.Begin);
                    ss.Read(bytes, 0, bytes.Length);
                    MemoryStream subStream = new MemoryStream(bytes);                    
                    return subStream;
                }
            }
            else
            {
                // An unknown id gives an empty stream, not an exception.
                return new MemoryStream();
            }
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Fills PackageMetaInfo, _resultSetMetaInfo, _streamMetaInfo and
        /// _externalStreamIdToPathId.
        /// </summary>
        private void PreprocessUep()
        {
            _resultSetMetaInfo = new Dictionary<Guid, UepExportItem>();
            var contents = _packageFile.GetAllFileEntries();
            //Read metaInfo from \ItemMetaData\<UUID>_ItemMetaData.xml files 
            PackageMetaInfo = contents.Where(a => a.FileName.Contains(@"ItemMetaData.xml"))
                                    .Aggregate(new Dictionary<Guid, UepExportItem>(), (a, b) =>
            {
                // An entry whose name contains ItemMetaData.xml but ends in .zip stops Initialise
                // with an exception.
                bool isZip = b.FileName.EndsWith(".zip");
                if (isZip)
                {
                    throw new UnsupportedUepException("Compressed package files are not supported");
                }
                // The parser adds the item to the accumulator and returns its key, with Guid.Empty
                // when nothing was added; the callback closes the entry stream.
                var key = uepParser.Parse(_packageFile.ReadFile(b.FileName), a, f => { f.Close(); return f; });
                UepExportItem exportItem;
                // a[key] is read only for a non-empty key; sub-items are kept only in
                // PackageMetaInfo.
                if ((key != Guid.Empty) && ((exportItem = a[key]).SubItem == false))
                {
                    _resultSetMetaInfo.Add(key, exportItem);
                }
                return a;
            });

            // All StreamMetaData.xml entries go into one collection, which RecalculateDigest uses
            // only to check that a stream id is known.
            _streamMetaInfo = contents.Where(a => a.FileName.Contains(@"StreamMetaData.xml"))
                                    .Aggregate(new DictionaryWithDup(), (a, b) =>
            {
                uepParser.Parse(_packageFile.ReadFile(b.FileName), a, f => { f.Close(); return f; });
                return a;
            });

            //This can be used to read data
            var contentMetaInfo = PackageMetaInfo.Where(a => a.Value.StreamMap.Count > 0).SelectMany(b => b.Value.StreamMap).ToArray();

            //Read from PackageContent.xml - This will give StreamInfo (StreamSetType)
            Dictionary<Guid, Guid> internalIdToPathId;
            using (var contentStream = _packageFile.ReadFile(@"\PackageContent.xml"))
            {
                internalIdToPathId = uepParser.ParseInternalStreamIds(contentStream);
            }
            // Each StreamMap pair is read as external id to internal id. Pairs whose internal id
            // is missing from PackageContent.xml are dropped, and a repeated external id keeps its
            // first path id.
            _externalStreamIdToPathId = contentMetaInfo.Aggregate(new Dictionary<Guid, Guid>(), (dic, a) =>
            {
                var internalStreamId = a.Value;
                Guid pathId;
                if (internalIdToPathId.TryGetValue(internalStreamId, out pathId))
                {
                    var externalStreamId = a.Key;
                    dic.AddToDictionary(externalStreamId, pathId);
                }
                return dic;
            });
        }
        /// <summary>
        /// Keys are full XML entry names plus upper-case "N" stream ids.
        /// </summary>
        internal Dictionary<string, PackageFileInfo> FilePathToPackageFileInfoMap { get; private set; }
        /// <summary>
        /// Holds every item from ItemMetaData, both top-level items and sub-items.
        /// </summary>
        internal Dictionary<Guid, UepExportItem> PackageMetaInfo { get; private set; }

        /// <summary>
        /// Update the result set.
        /// </summary>
        /// <param name="rs">Result set object to be updated.</param>
        /// <returns>Updated result set object.</returns>
        private IResultSet UpdateResultEntries(IResultSet rs)
        {
            // Across all elements of PackageMetaInfo
            //  select all elements whose "SubItem" is true and whose parents's id matches  
            //  aggregate
            rs.Results =
                PackageMetaInfo.Where(a => a.Value.SubItem && a.Value.Parents.Contains(rs.Id)).Aggregate(new List<IResult>(), (r, b) =>
                {
                    // A result is a sub-item whose Parents include the result set id; its details
                    // come from \Data\<ID>_InstanceData.xml.
                    var result = new Result{Id = b.Value.Id, Name = b.Value.Name};
                    var filepath = @"\Data\" + result.Id.ToString("N").ToUpper() + "_InstanceData.xml";
                    using (var stm = _packageFile.ReadFile(filepath))
                    {
                        uepParser.Parse(stm, result);
                    }
                    // When no sub-item matches, Results is an empty list, not null.
                    r.AddToList(result);
                    return r;
                });
            return rs;
        }

        /// <summary>
        /// Update results with channels.
        /// </summary>
        /// <param name="r">Result set object to be updated.</param>
        /// <returns>Updated result set object.</returns>
        private IResult UpdateChannels(IResult r)
        {
            // The instance file is opened twice: once to find a channel section id (the callback
            // closes it), and again below only when there is no section.
            var filePath = @"\Data\" + r.Id.ToString("N").ToUpper() + "_InstanceData.xml";
            var stream = _packageFile.ReadFile(filePath);
            var sectionGuid = uepParser.GetChannelsSectionId(stream, f => { f.Close(); return f; });
            if (sectionGuid != Guid.Empty)
            {
                    // The section id found in the instance data is translated through the item's
                    // SectionMap; a missing mapping throws KeyNotFoundException.
                    sectionGuid = PackageMetaInfo[r.Id].SectionMap[sectionGuid];
                    var filepath = @"\Data\" + sectionGuid.ToString("N").ToUpper() + "_SectionXml.xml";
                    r.SectionId = sectionGuid;
                    using (var sectionDataStream = _packageFile.ReadFile(filepath))
                    {
                        // Channels is replaced with a new list, which the parser fills from the
                        // section XML.
                        uepParser.Parse(sectionDataStream, sectionGuid, r.Channels = new List<IChannel>());
                    }
            }
            else
            {
                using (var instanceDataStream = _packageFile.ReadFile(filePath))
                {
                    // Without a section, channels are parsed from the instance data itself, keyed
                    // by the result id.
                    uepParser.Parse(instanceDataStream, r.Id, r.Channels = new List<IChannel>());
                }
            }
            return r;
        }
        #endregion

        public string RecalculateDigest(Guid streamId)
       {
            // _streamMetaInfo is null only before Initialise; an unknown id gives an empty string.
            if (_streamMetaInfo != null && _streamMetaInfo.ContainsKey(streamId))
            {
                // Matches any entry whose name contains the id, excluding metadata; the first
                // match is hashed. As in SaveFileDetails, data not stored under the external id
                // is looked up under its path id. The digest is SHA-1, Base64-encoded (28
                // characters for 20 bytes).
                Guid pathId;
                var list = _packageFile.GetAllFileEntries().Where(a => !a.FileName.Contains("StreamMetaData") && a.FileName.Contains(streamId.ToString("N").ToUpper())).ToList();
                if (list.Count == 0 && _externalStreamIdToPathId.TryGetValue(streamId, out pathId))
                    list = _packageFile.GetAllFileEntries().Where(a => !a.FileName.Contains("StreamMetaData") && a.FileName.Contains(pathId.ToString("N").ToUpper())).ToList();
                //Ideally has to be 1. But may be more in case there are multiple stream sets, starting with the same guid. in that case, pick the first one
                using (var sourceStream = _packageFile.ReadFile(list[0].FileName))
                {
                    
                    using (var sha1 = new System.Security.Cryptography.SHA1Managed())
                    {
                        var hash = sha1.ComputeHash(sourceStream);
                        return Convert.ToBase64String(hash);
                    }
                }
            }
            else
            {
                return string.Empty;
            }
        }

        public Stream GetChannelMetaDataStream(Guid sectionId)
        {
            // Matching is by substring, so the id must be upper-case "N" format, as in the entry
            // names.
            var list =_packageFile.GetAllFileEntries().Where(a => a.FileName.Contains(sectionId.ToString("N").ToUpper())  && a.FileName.Contains(@"SectionXml.xml")).ToList();
            if (list.Count == 1 /*more than 1 section may share the same Id, but the one with channel description is unique*/)
            {
                string filename = list[0].FileName;
                // The section bytes are copied into a new MemoryStream so the package stream can
                // be disposed here.
                using (var fs = _packageFile.ReadFile(filename))
                {
                    var buffer = new byte[fs.Length];
                    fs.Read(buffer, 0, buffer.Length);
                    return new MemoryStream(buffer);
                }
            }
            else
            {
                return new MemoryStream();
            }
        }

        /// <summary>
        /// Gives where a package entry lies in the package file on disk: its start offset and its
        /// length in bytes.
        /// </summary>
        internal class PackageFileInfo
        {
            internal long Offset { get; set; }
            internal long Size { get; set; }
            /// <summary>
            /// Writes the index to a file named after the package plus "info", so "a.uep" gives
            /// "a.uepinfo". Non-XML entries are keyed by stream id, and a duplicate key keeps its
            /// first entry.
            /// </summary>
            public static void SaveFileDetails(IPackageFile packFile, string uepFile)
            {
                var dict = new Dictionary<string, PackageFileInfo>();
                var files = packFile.GetAllFileEntries();
                files.Aggregate(dict.ClearDictionary(), (a, b) =>
                    a.AddToDictionary(
                        b.FileName.Contains(".xml") ? b.FileName : Helper.GetStreamIdOnly(b.FileName),
                        new PackageFileInfo() { Offset = b.StartPosition, Size = b.Size }));
                using (var fs = new FileStream(uepFile + "info", FileMode.Create, FileAccess.Write))
                {
                    using (var sw = new StreamWriter(fs))
                    {
                        SaveFileInfo(sw, dict);
                    }
                }
            }

            /// <summary>
            /// XML entries are keyed by full name, while binary entries go to a separate map keyed
            /// by stream id. Binary entries reach the returned map only through externalToPathId,
            /// under the external id. That entry points to data stored under the external id if
            /// present, otherwise to data under the path id; if neither exists, binFiles[dataId]
            /// throws KeyNotFoundException.
            /// </summary>
            public static Dictionary<string, PackageFileInfo> SaveFileDetails(IPackageFile packFile, Dictionary<Guid, Guid> externalToPathId, ref MemoryStream ms)
            {
                var binFiles = new Dictionary<string, PackageFileInfo>();
                var dict = packFile.GetAllFileEntries().Aggregate(new Dictionary<string, PackageFileInfo>(), (a, b) =>
                {
                    if (b.FileName.Contains(".xml"))
                    {
                        a.AddToDictionary(
                            b.FileName,
                            new PackageFileInfo() { Offset = b.StartPosition, Size = b.Size });
                    }
                    else
                    {
                        binFiles.AddToDictionary(
                            Helper.GetStreamIdOnly(b.FileName),
                            new PackageFileInfo() { Offset = b.StartPosition, Size = b.Size });
                    }
                    return a;
                });

                // The returned value is ignored, because dic and dict are the same dictionary and
                // it is changed in place.
                externalToPathId.Aggregate(dict, (dic, idToPath) =>
                {
                    var xmlId = idToPath.Key.ToString("N").ToUpper();
                    var dataId = idToPath.Value.ToString("N").ToUpper();
                    
                    if(binFiles.ContainsKey(xmlId))
                        dict.AddToDictionary(xmlId, binFiles[xmlId]);
                    else
                        dict.AddToDictionary(xmlId, binFiles[dataId]);
                    return dic;
                });
                
                var sw = new StreamWriter(new MemoryStream());
                SaveFileInfo(sw, dict);
                sw.BaseStream.Position = 0;
                // ToArray copies the whole buffer, so ms becomes a separate stream at position 0
                // holding the text index.
                ms = new MemoryStream(((MemoryStream)(sw.BaseStream)).ToArray());
                return dict;
            }

            /// <summary>
            /// Writes three lines per entry in dictionary order: the key, the offset and the size,
            /// so a key K at offset 1024 with size 300 gives "K", "1024", "300".
            /// </summary>
            private static void SaveFileInfo(StreamWriter sw, Dictionary<string, PackageFileInfo> infos)
            {
                int count = 0;
                foreach (var key in infos.Keys)
                {
                    sw.Write(key);
                    sw.WriteLine();
                    count++;
                    sw.Write(infos[key].Offset);
                    sw.WriteLine();
                    count++;
                    sw.Write(infos[key].Size);
                    sw.WriteLine();
                    count++;
                }
                // Flush pushes the buffered text into the underlying stream before it is copied or
                // disposed.
                sw.Flush();
            }
        }
    }
}
