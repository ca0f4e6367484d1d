using System;
using System.Collections.Generic;

namespace Talrelor.Uep {
    /// <summary>
    /// Corresponds to a *.PRO file
    /// </summary>
    public interface IResultSet {
        string Name { get; }
        Guid Id { get; }
        List<IResult> Results { get; set; }
    }
}
