using System.Runtime.InteropServices;

namespace Talrelor.Uep.MSDataAccess.Schema
{
    /// <summary>
    /// A precursor AMRT with the ids of its product AMRTs: a variable length record, written
    /// through ToBinary.
    /// </summary>
    [TableName("ProductSpectrum")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal class ProductSpectrum
    {
        [ColumnName("PrecursorAmrtID"), ForeignKey("AMRT")]
        public int precursorAmrtID;

        [ColumnName("ProductIDs")]
        public int[] productIDs;
    }
}
