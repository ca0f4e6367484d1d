/*
 * Pairs a sample with the result set it came from, so later steps can group or count samples by
 * their originating set.
 */
using UnifiRawDataReader;
using Talrelor.Uep;

namespace UnifiReader
{
    public class SampleAndResultSet : ISampleAndResultSet
    {
        private readonly IUepSample sample;
        private readonly IResultSet originatingResultSet;

        /// <summary>
        /// Both references are stored as given, with no null checks.
        /// </summary>
        public SampleAndResultSet(IUepSample sample, IResultSet originatingResultSet)
        {
            this.sample = sample;
            this.originatingResultSet = originatingResultSet;
        }

        public IUepSample Sample => sample;

        public IResultSet OriginatingResultSet => originatingResultSet;
    }
}
