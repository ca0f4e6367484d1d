using System;
using System.Collections.Generic;
using System.Linq;
using Talrelor.Uep.MSDataAccess;
using Talrelor.Utilities;

namespace Talrelor.MS.Common.MassSpectrometer
{
    internal static class MassSpectrometerExtensions
    {
        /// <summary>
        /// Adds the value to the list kept under key, starting the list on first use, and returns
        /// the dictionary.
        /// </summary>
        public static Dictionary<TKey, List<TValue>> AddItem<TKey, TValue>(this Dictionary<TKey, List<TValue>> d, TKey key, TValue value)
        {
            List<TValue> values;
            if (!d.TryGetValue(key, out values))
            {
                values = new List<TValue>();
                d.Add(key, values);
            }
            values.Add(value);
            return d;
        }

        /// <summary>
        /// The AMRTs in ascending MH+ order, keeping only the first of each run whose MH+ lies
        /// within tolerance of the last one kept.
        /// </summary>
        public static List<AMRT> RemoveDuplicates(this List<AMRT> amrts, double tolerance)
        {
            return amrts.OrderBy(amrt => amrt.MHPlus)
                .RemoveDuplicates((kept, next) => Math.Abs(next.MHPlus - kept.MHPlus) <= tolerance)
                .ToList();
        }
    }
}
