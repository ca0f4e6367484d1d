using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using static Talrelor.Uep.MSDataAccess.BinaryFormat;
using DanGo.Collections;

namespace Talrelor.Uep.MSDataAccess
{
    internal class DbSchema
    {
        /// <summary>
        /// Maps the field data type to the storage type for 
        /// the instrument binary file format.
        /// </summary>
        private static readonly Dictionary<Type, FieldType> _storageMap;

        #region Constructor
        /// <summary>
        /// Static constructor.
        /// </summary>
        static DbSchema()
        {
            // Signed and unsigned types of the same width share one storage type, so the file does
            // not record signedness.
            _storageMap = new Dictionary<Type, FieldType>();
            _storageMap.Add(typeof(int), FieldType.ftINTEGER);
            _storageMap.Add(typeof(uint), FieldType.ftINTEGER);
            _storageMap.Add(typeof(long), FieldType.ftLONGINTEGER);
            _storageMap.Add(typeof(ulong), FieldType.ftLONGINTEGER);
            _storageMap.Add(typeof(short), FieldType.ftSHORTINT);
            _storageMap.Add(typeof(ushort), FieldType.ftSHORTINT);
            _storageMap.Add(typeof(byte), FieldType.ftTINYINT);
            _storageMap.Add(typeof(sbyte), FieldType.ftTINYINT);
            _storageMap.Add(typeof(float), FieldType.ftFLOAT);
            _storageMap.Add(typeof(double), FieldType.ftDOUBLE);
            _storageMap.Add(typeof(bool), FieldType.ftBOOLEAN);
            _storageMap.Add(typeof(DateTime), FieldType.ftDATETIME);
            _storageMap.Add(typeof(char[]), FieldType.ftCHAR_N);
            _storageMap.Add(typeof(byte[]), FieldType.ftCHAR_N);
            _storageMap.Add(typeof(string), FieldType.ftCHAR_N);
            ///NOTE: don't map ftDATERERANCE or ftCONTACT
            _storageMap.Add(typeof(Guid), FieldType.ftGUID);
        }
        #endregion

        /// <summary>
        /// Private interim tables map used while building the 
        /// schema from the table record types. After all of
        /// the table schema are added, "SetForeignTables"
        /// method is called to convert the interim tables
        /// to the actual foreign relational table entries.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>> _foreignTables =
            new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>>();

        #region Public Fields
        /// <summary>
        /// MassLynx compatible database schema -- includes methods
        /// to add table schema and convert them to database relational 
        /// table definitions.
        /// </summary>
        public OrderedDictionary<string, RecordSchema> RecordSchemas = new OrderedDictionary<string, RecordSchema>();
        #endregion

        #region Public Properties
        /// <summary>
        /// The name of the database schema. The database name 
        /// is read out from the ot&lt;xxx&gt;.a3d and the ot&lt;xxx&gt;.a3x
        /// file, where xxx is the name of the database file and 
        /// usually has the "AA_" prefix.
        /// </summary>
        public string DbName { get; set;  }

        /// <summary>
        /// Major version number of this schema.
        /// </summary>
        public uint MajorVersion { get; set; }

        /// <summary>
        /// Minor version number of this schema.
        /// </summary>
        public uint MinorVersion { get; set;  }
        #endregion

        #region Constructors
        /// <summary>
        /// Creates an empty schema given the schema database name 
        /// and version.
        /// </summary>
        /// <param name="dbName"></param>
        /// <param name="dbMajor"></param>
        /// <param name="dbMinor"></param>
        public DbSchema(string dbName, uint dbMajor, uint dbMinor)
        {
            DbName = dbName;
            MajorVersion = dbMajor;
            MinorVersion = dbMinor;
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Adds the specified table type and translate all the members
        /// to a binary persistent storage record schema. If some member
        /// is not castable into a persistent type in C#, then this will
        /// throw an ArgumentException with information about
        /// the incompatible type cast.
        /// </summary>
        /// <param name="tableType"></param>
        public void AddTableSchema(Type tableType)
        {
            RecordSchema recordSchema = GetSchema(tableType);
            // A duplicate table name throws here. Because the foreign key map is filled inside
            // GetSchema, that map may already hold entries for the rejected table.
            RecordSchemas.Add(recordSchema.tableName, recordSchema);
        }

        /// <summary>
        /// Some fields may contain foreign keys that actually reference 
        /// other tables. The foreign tables are stored in a temporary map.
        /// Since it is convenient to marshal the schema when all tables are
        /// present, this method should be called after ALL tables from the 
        /// record types have been added to the DbSchema to resolve the foreign
        /// table stored references to their actual value (index within the
        /// RecordSchemas ordered dictionary).
        /// </summary>
        public void SetForeignTables()
        {
            // Must run after every table has been added; a table added later is not yet in
            // RecordSchemas and its references would be skipped.
            foreach (var item in _foreignTables)
            {
                var tableName = item.Key;
                var tableSchema = RecordSchemas[tableName];  
                foreach(var foreignTables in item.Value)
                {
                    var referenceTableName = foreignTables.Value;
                    if (!string.IsNullOrEmpty(referenceTableName))
                    {
                        // A reference to a table that was never added is skipped, so the column
                        // keeps no foreign key flag and no reference index.
                        if (RecordSchemas.ContainsKey(referenceTableName))
                        {
                            var columnName = foreignTables.Key;
                            var columnIndex = tableSchema.Columns.IndexOfKey(columnName);
                            // SchemaColumnDescription is a value type here, so this is a copy; the
                            // changes below only reach the table through the write-back at the end
                            // of this block.
                            var referenceSchemaColDesc = tableSchema.Columns[columnIndex];
                            // The stored reference is the table's position in RecordSchemas, which
                            // is its insertion order, not its tableId.
                            var referenceTableId = RecordSchemas.IndexOfKey(referenceTableName);
                            referenceSchemaColDesc.columnReferenceTable = (uint)referenceTableId;
                            referenceSchemaColDesc.columnBitFlags |= FieldProperties.fpFOREIGN_KEY;

                            // copy back columns
                            tableSchema.Columns[columnIndex] = referenceSchemaColDesc;
                        }
                    }
                }
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Builds the record schema of a table type from its table
        /// attributes and the attributes of its columns. Foreign key
        /// columns are remembered for "SetForeignTables".
        /// </summary>
        /// <param name="tableType"></param>
        /// <returns>schema representing the table in structure.</returns>
        private RecordSchema GetSchema(Type tableType)
        {
            RecordSchema schema = new RecordSchema();
            schema.isWritten = false;

            // Only attributes declared on the type itself are read (inherit is false); attributes
            // on a base class are ignored.
            object[] tableAttributes = tableType.GetCustomAttributes(false);

            // Only the first TableNameAttribute is used; any others are ignored.
            string tableName = tableAttributes
                .Select(attr => new { attr, tn = attr as TableNameAttribute })
                .Where(a => a.tn != null)
                .Select(a => a.tn.Name)
                .FirstOrDefault();
            // A table name is required because it is the key in RecordSchemas and in the foreign
            // table map.
            if (tableName == null)
                throw new ArgumentException("TableNameAttribute not found", "tableType");
            schema.tableName = tableName;

            // Ids follow the highest existing tableId, so the first table gets 0 and three added
            // tables give ids 0, 1 and 2.
            int lastTableId = -1;
            if (RecordSchemas.Count > 0)
                lastTableId = ((IEnumerable<KeyValuePair<string, RecordSchema>>)RecordSchemas).Max(x => (int)x.Value.tableId);
            schema.tableId = (uint)(lastTableId + 1);

            TableVersionAttribute version = tableAttributes
                .Select(attr => new { attr, tn = attr as TableVersionAttribute })
                .Where(a => a.tn != null)
                .Select(a => a.tn)
                .FirstOrDefault();
            if (version == null)
                throw new ArgumentException("TableVersionAttribute not found", "tableType");
            schema.majorVersion = version.Major;
            schema.minorVersion = version.Minor;

            schema.isVariable = false;
            // The fixed record length comes from the marshalled layout of the whole type, not from
            // the sum of the column lengths below.
            schema.recordLength = (uint)Marshal.SizeOf(tableType);

            // Members without any attribute, or without a ColumnNameAttribute, are not columns.
            // Columns are kept in the order GetMembers returns them.
            var columns = tableType.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Select(memberInfo => new { memberInfo, attList = memberInfo.GetCustomAttributes(false) })
                .Where(a => a.attList != null && a.attList.Count() > 0)
                .Select(a => new
                {
                    a,
                    cn = a.attList
                        .Select(att => new { att, cn = att as ColumnNameAttribute })
                        .Where(b => b.cn != null)
                        .Select(c => c.cn.Name)
                        .FirstOrDefault()
                })
                .Where(a => a.cn != null)
                .Select(a => new { Name = a.cn, a.a.memberInfo, a.a.attList })
                .ToList();

            foreach (var column in columns)
            {
                SchemaColumnDescription columnDesc = default(SchemaColumnDescription);
                // Column names are stored in a fixed 32 byte field.
                columnDesc.columnName = BinaryFileWriter.StringToByteArray(column.Name, 32);
                columnDesc.columnBitFlags = FieldProperties.fpNone;

                Type memberType = null;
                if (column.memberInfo.MemberType == MemberTypes.Field)
                {
                    FieldInfo fieldInfo = column.memberInfo as FieldInfo;
                    if (fieldInfo != null)
                        memberType = fieldInfo.FieldType;
                }
                else if (column.memberInfo.MemberType == MemberTypes.Property)
                {
                    PropertyInfo propertyInfo = column.memberInfo as PropertyInfo;
                    if (propertyInfo != null)
                        memberType = propertyInfo.PropertyType;
                }

                FieldPropertiesAttribute fieldProperties = column.attList
                    .Select(att => new { att, props = att as FieldPropertiesAttribute })
                    .Where(a => a.props != null)
                    .Select(a => a.props)
                    .FirstOrDefault();
                // Flags from FieldPropertiesAttribute replace fpNone. The array, variable length
                // and foreign key flags are OR-ed onto them later.
                if (fieldProperties != null)
                {
                    columnDesc.columnBitFlags = fieldProperties.Properties;
                }

                // A column member that is neither a field nor a property has no type, so it is
                // dropped and is not added to the schema.
                if (memberType == null)
                    continue;

                // An array column stores its element type and makes the whole record variable
                // length. char[] and byte[] are mapped whole, as strings.
                if (memberType.IsArray && !_storageMap.ContainsKey(memberType))
                {
                    columnDesc.columnBitFlags |= FieldProperties.fpARRAY;
                    memberType = memberType.GetElementType();
                    schema.isVariable = true;
                }
                else if (memberType.IsGenericType)
                {
                    bool isCollection = false;
                    foreach (Type interfaceType in memberType.GetInterfaces())
                    {
                        if (interfaceType.IsGenericType)
                        {
                            if (interfaceType.GetGenericTypeDefinition() == typeof(ICollection<>))
                            {
                                isCollection = true;
                            }
                            else if (interfaceType.GetGenericTypeDefinition() == typeof(IList<>))
                            {
                                isCollection = true;
                            }
                        }
                    }

                    if (!isCollection)
                        throw new ArgumentOutOfRangeException();

                    Type[] genericArguments = memberType.GetGenericArguments();
                    if (genericArguments.Length != 1)
                        throw new ArgumentOutOfRangeException();

                    columnDesc.columnBitFlags |= FieldProperties.fpARRAY;
                    memberType = genericArguments[0];
                    schema.isVariable = true;
                }

                // A member type not in the map throws KeyNotFoundException here, not the
                // ArgumentException named in the summary. For arrays and collections the lookup
                // uses the element type.
                columnDesc.columnFieldType = _storageMap[memberType];
                switch (columnDesc.columnFieldType)
                {
                    case FieldType.ftINTEGER:
                        columnDesc.columnLength = 4;
                        break;
                    case FieldType.ftSHORTINT:
                        columnDesc.columnLength = 2;
                        break;
                    case FieldType.ftTINYINT:
                        columnDesc.columnLength = 1;
                        break;
                    case FieldType.ftFLOAT:
                        columnDesc.columnLength = 4;
                        break;
                    case FieldType.ftDOUBLE:
                        columnDesc.columnLength = 8;
                        break;
                    case FieldType.ftBOOLEAN:
                        columnDesc.columnLength = 1;
                        break;
                    // char[], byte[] and string all map here. A StringColumnLengthAttribute gives
                    // a fixed width. Without it the column has length 0, gets fpVAR_LENGTH, and
                    // makes the record variable length.
                    case FieldType.ftCHAR_N:
                        StringColumnLengthAttribute lengthAttribute = column.attList
                            .Select(att => new { att, lenAtt = att as StringColumnLengthAttribute })
                            .Where(a => a.lenAtt != null)
                            .Select(a => a.lenAtt)
                            .FirstOrDefault();
                        if (lengthAttribute != null)
                        {
                            columnDesc.columnLength = lengthAttribute.Length;
                            columnDesc.columnFieldType = FieldType.ftCHAR_N;
                        }
                        else
                        {
                            columnDesc.columnLength = 0;
                            columnDesc.columnFieldType = FieldType.ftCHAR_N;
                            columnDesc.columnBitFlags |= FieldProperties.fpVAR_LENGTH;
                            schema.isVariable = true;
                        }
                        break;
                    case FieldType.ftDATETIME:
                        columnDesc.columnLength = 8;
                        break;
                    case FieldType.ftLONGINTEGER:
                        columnDesc.columnLength = 8;
                        break;
                    case FieldType.ftGUID:
                        columnDesc.columnLength = 16;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                ForeignKeyAttribute foreignKey = column.attList
                    .Select(att => new { att, fIdAtt = att as ForeignKeyAttribute })
                    .Where(a => a.fIdAtt != null)
                    .Select(a => a.fIdAtt)
                    .FirstOrDefault();
                if (foreignKey != null)
                {
                    string referenceTableName = foreignKey.RecordName;
                    Dictionary<string, string> tableForeignKeys;
                    if (!_foreignTables.TryGetValue(tableName, out tableForeignKeys))
                    {
                        tableForeignKeys = new Dictionary<string, string>();
                        _foreignTables.Add(tableName, tableForeignKeys);
                    }
                    // A column can hold only one foreign key entry. The entry is keyed by table
                    // name, so adding two tables with the same name throws here or in
                    // RecordSchemas.Add.
                    tableForeignKeys.Add(column.Name, referenceTableName);
                }

                schema.Columns.Add(column.Name, columnDesc);
            }

            return schema;
        }
        #endregion
    }
}
