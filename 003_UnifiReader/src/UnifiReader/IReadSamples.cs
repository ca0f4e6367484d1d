/*
 * Contract that turns a UEP file path into a sequence of samples, each paired with its result set.
 */
using System.Collections.Generic;

namespace UnifiReader
{
    public interface IReadSamples
    {
        IEnumerable<ISampleAndResultSet> CreateSamples(string uepFile);
    }
}
