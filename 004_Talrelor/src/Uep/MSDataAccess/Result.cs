using System;
using System.Collections.Generic;

namespace Talrelor.Uep.MSDataAccess
{
    /// <summary>
    /// One result of a result set, filled by MSDataReader and UepXmlParser.
    /// </summary>
    internal class Result : IResult
    {
        public string Name { get; set; }

        public ResultType ResultType { get; set; }

        public Guid Id { get; set; }

        public Guid SectionId { get; set; }

        public List<IChannel> Channels { get; set; }

        public Dictionary<string, string> SampleFields { get; set; }
    }
}
