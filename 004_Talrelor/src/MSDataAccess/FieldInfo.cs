namespace Talrelor.MSDataAccess
{
    /// <summary>
    /// One field of a RecordReader's record: its name, type name and byte offset in the record.
    /// </summary>
    public class FieldInfo
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public int Offset { get; set; }
    }
}
