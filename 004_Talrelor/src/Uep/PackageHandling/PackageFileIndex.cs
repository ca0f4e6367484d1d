/*
 * Keeps the package's file entries in a dictionary keyed by file name, together with the running
 * total of their sizes. One constructor starts empty, and the other rebuilds the dictionary from
 * the index XML bytes that PackageFileManager reads from the package. Serialize turns the current
 * entries back into such XML through PackageFileIndexStorage. Names are looked up with the
 * dictionary's default comparer, so they are case-sensitive.
 */
namespace Talrelor.Uep.PackageHandling
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// The index of the TALRELOR Package. This object serializes
    /// itself. This index information is written after the end of all file
    /// data in the package itself.
    /// </summary>
    internal class PackageFileIndex
    {
        /// <summary>
        /// Lookup store for all files in the package
        /// </summary>
        private Dictionary<string, FileEntry> filesLookup = new Dictionary<string, FileEntry>();

        /// <summary>
        /// Creates an empty index. Used by packages which are open in writable mode
        /// </summary>
        public PackageFileIndex()
        {
            this.filesLookup = new Dictionary<string, FileEntry>();
        }

        /// <summary>
        /// Deserializes the index and loads its contents
        /// </summary>
        /// <param name="buffer">Byte array containing the serialized index</param>
        public PackageFileIndex(byte[] buffer)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(PackageFileIndexStorage));
            using (MemoryStream stream = new MemoryStream(buffer))
            {
                // XML whose root is not an index element makes Deserialize throw
                // InvalidOperationException.
                object index = serializer.Deserialize(stream);
                PackageFileIndexStorage indexFile = index as PackageFileIndexStorage;
                // When a name appears twice in the serialized list, the entry read last is the one
                // kept in the dictionary.
                if (indexFile.Files != null)
                {
                    foreach (FileEntry entry in indexFile.Files)
                    {
                        this.filesLookup[entry.FileName] = entry;
                        this.TotalFilesLengthSum += entry.Size;
                    }
                }
            }
        }

        /// <summary>
        /// Serializes this index into a byte array
        /// </summary>
        /// <returns>Byte array containing the serialized index</returns>
        internal byte[] Serialize()
        {
            // Entries are written in the dictionary's enumeration order, not sorted by name or
            // position.
            PackageFileIndexStorage indexStorage = new PackageFileIndexStorage()
            {
                Files = new List<FileEntry>(this.filesLookup.Values)
            };

            byte[] buffer = null;
            XmlSerializer serializer = new XmlSerializer(typeof(PackageFileIndexStorage));
            using (MemoryStream stream = new MemoryStream())
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.OmitXmlDeclaration = true;
                settings.Encoding = Encoding.UTF8;
                settings.Indent = true;

                XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace keeps the serializer from adding
                // its default xsi and xsd namespace declarations to the root.
                namespaces.Add(string.Empty, string.Empty);

                using (XmlWriter xmlWriter = XmlWriter.Create(stream, settings))
                {
                    if (xmlWriter != null)
                    {
                        serializer.Serialize(xmlWriter, indexStorage, namespaces);
                        xmlWriter.Flush();
                    }
                }
                
                // Read after the writer is disposed, which flushes any remaining output into the
                // memory stream.
                buffer = stream.ToArray();
            }

            return buffer;
        }

        /// <summary>
        /// Adds the specified file information to this index 
        /// </summary>
        /// <param name="fileEntry">Name of the file to add</param>
        internal void Add(FileEntry fileEntry)
        {
            // A duplicate name throws IOException and leaves both the dictionary and
            // TotalFilesLengthSum unchanged.
            if (this.filesLookup.ContainsKey(fileEntry.FileName))
            {
                throw new IOException(string.Format("File with name '{0}' has already been added", fileEntry.FileName));
            }

            this.filesLookup[fileEntry.FileName] = fileEntry;
            this.TotalFilesLengthSum += fileEntry.Size;
        }

        /// <summary>
        /// Gets a file entry within the index for the given file
        /// </summary>
        /// <param name="fileName">Name of the file</param>
        /// <returns>File information for the given file</returns>
        internal FileEntry GetFileEntry(string fileName)
        {
            FileEntry fileInformation = null;
            // A missing name throws IOException instead of returning null, so callers use Contains
            // first when absence is expected.
            if (this.filesLookup.TryGetValue(fileName, out fileInformation) == false)
            {
                throw new IOException(string.Format("File with name '{0}' not found", fileName));
            }

            return fileInformation;
        }

        /// <summary>
        /// Determines if the index contains as entry for the given file
        /// </summary>
        /// <param name="fileName">File to look for in the index</param>
        /// <returns>True if the index contains an entry for the given file</returns>
        internal bool Contains(string fileName)
        {
            bool contains = this.filesLookup.ContainsKey(fileName);
            return contains;
        }

        /// <summary>
        /// Get all the file names in the index
        /// </summary>
        /// <returns>File names in the index</returns>
        internal IEnumerable<string> GetAllFileNames()
        {
            // Returns the live key collection; adding entries while a caller enumerates it makes
            // that enumeration throw.
            return this.filesLookup.Keys;
        }

        /// <summary>
        /// Gets the total file size of all the files in the indext
        /// </summary>
        public long TotalFilesLengthSum
        {
            // Sum of Size over entries added by Add or loaded from serialized XML. It never
            // decreases, since entries are never removed.
            get;
            private set;
        }

        /// <summary>
        /// Enumerates all file entries in the index
        /// </summary>
        /// <returns>Enumeration of all files in the index</returns>
        internal IEnumerable<FileEntry> GetAllFileEntries()
        {
            // Like the names, this is the live value collection rather than a copy taken now.
            return this.filesLookup.Values;
        }
    }
}
