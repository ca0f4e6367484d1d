using System;
using System.Collections.Generic;

namespace Talrelor.Uep.MSDataAccess
{
    /// <summary>
    /// A top-level item of a package, holding its results.
    /// </summary>
    internal class ResultSet : IResultSet
    {
        public string Name { get; set; }

        public Guid Id { get; set; }

        public List<IResult> Results { get; set; }

        /// <summary>
        /// The name, which views that show a result set (the import wizard's group headers) display.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
