using System.Collections.Generic;

namespace Talrelor.MSDataAccess
{
    internal static class RecordReaderHelper
    {
        static readonly Dictionary<string, int> fieldSizes = new Dictionary<string, int>
        {
            { "double", 8 }, { "float", 4 }, { "ulong", 8 }, { "long", 8 }, { "uint", 4 },
            { "int", 4 }, { "ushort", 2 }, { "short", 2 }, { "bool", 1 }, { "Guid", 16 }
        };

        /// <summary>
        /// Size in bytes of a field of the given type name; an unknown type throws.
        /// </summary>
        public static int GetFieldSize(string type)
        {
            return fieldSizes[type];
        }
    }
}
