/*
 * Describes one result by name, type, identifiers, channels and sample fields.
 */
using System;
using System.Collections.Generic;

namespace Talrelor.Uep {
    public enum ResultType {
        /// <summary>
        /// The values are -1, 0 and 2, so integers cast to this type are not a contiguous range.
        /// </summary>
        UNKNOWN = -1,
        DDA = 0,
        MSE = 2
    }

    public interface IResult {
        string Name { get; }
        ResultType ResultType { get; }
        Guid Id { get; }
        Guid SectionId { set;get; }
        List<IChannel> Channels { set; get; }
        Dictionary<string, string> SampleFields { get; }
    };
}
