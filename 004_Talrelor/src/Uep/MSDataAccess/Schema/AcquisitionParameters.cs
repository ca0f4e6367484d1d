using System.Runtime.InteropServices;

namespace Talrelor.Uep.MSDataAccess.Schema
{
    [TableName("AcquistionParameters")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal class AcquisitionParameters
    {
        /// <summary>
        /// Fixed width, so that the record stays fixed length; longer names are cut.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        [ColumnName("InputFile"), StringColumnLength(256)]
        public string inputFile;

        [MarshalAs(UnmanagedType.I1)]
        [ColumnName("HasIMS")]
        public bool hasIMS;
    }
}
