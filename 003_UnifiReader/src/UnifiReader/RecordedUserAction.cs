/*
 * Immutable value holder for one recorded plugin action: a name, an optional duration and a set of
 * XML attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Nonlinear.RawDataReader.Interfaces;

namespace UnifiReader
{
    public class RecordedUserAction : IRecordPluginUserAction
    {
        private readonly string name;
        private readonly TimeSpan? timeTaken;
        private readonly IEnumerable<XAttribute> attributes;

        /// <summary>
        /// A null name becomes an empty string and null attributes become an empty sequence, so
        /// readers never see null for either. The attributes are kept by reference, so a lazy
        /// sequence is re-evaluated on each read.
        /// </summary>
        public RecordedUserAction(string name, TimeSpan? timeTaken, IEnumerable<XAttribute> attributes)
        {
            this.name = name ?? string.Empty;
            this.timeTaken = timeTaken;
            this.attributes = attributes ?? Enumerable.Empty<XAttribute>();
        }

        public string Name => name;

        public TimeSpan? TimeTaken => timeTaken;

        public IEnumerable<XAttribute> Attributes => attributes;
    }
}
