using DanGo.Collections;
using static Talrelor.Uep.MSDataAccess.BinaryFormat;

namespace Talrelor.Uep.MSDataAccess
{
    /// <summary>
    /// Schema of one table of the binary file, as DbSchema builds it from a record type. A class,
    /// so that BinaryFileWriter can mark the table written through the schema's dictionary.
    /// </summary>
    internal class RecordSchema
    {
        public string tableName;
        public uint tableId;
        public uint majorVersion;
        public uint minorVersion;
        public bool isVariable;
        public bool isWritten;
        public uint recordLength;

        /// <summary>
        /// Column descriptions keyed by column name, in the order they are written.
        /// </summary>
        public OrderedDictionary<string, SchemaColumnDescription> Columns = new OrderedDictionary<string, SchemaColumnDescription>();
    }
}
