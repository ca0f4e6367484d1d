/*
 * Pairs a UEP sample with the result set it came from.
 */
using UnifiRawDataReader;
using Talrelor.Uep;

namespace UnifiReader
{
    public interface ISampleAndResultSet
    {
        IUepSample Sample { get; }

        IResultSet OriginatingResultSet { get; }
    }
}
