using System;
using System.Linq;
using Talrelor.Uep;

namespace UnifiReader
{
    internal static class ReaderExtensions
    {
        /// <summary>
        /// Throws if no result has the id, because First is used.
        /// </summary>
        public static IResult GetResultWithId(this IReader reader, Guid resultId)
        {
            // Note that this loads every result into memory, but there don't seem to be any other ways of getting from just an id to the parent result set
            // and/or the result itself.
            return reader.ReadResultSets().SelectMany(rs => rs.Results).First(r => r.Id == resultId);
        }
    }
}
