/*
 * Per-sample view state: display name, the sample and its result set, fragmentation, ion mobility
 * and lock mass traits, and identifiability with an explanation. Only IsSelectedAndClashing is
 * settable.
 */
using UnifiRawDataReader;
using Talrelor.Uep;

namespace UnifiReader
{
    public interface ISampleViewModel
    {
        string NameAndReplicate { get; }

        ISampleAndResultSet SampleAndResultSet { get; }

        IResultSet ResultSet { get; }

        FragmentationMethod FragmentationMethod { get; }

        bool HasIonMobilityData { get; }

        bool HasLockMassCorrectionData { get; }

        int? ReplicateNumber { get; }

        bool CanBeIdentified { get; }

        string CanBeIdentifiedExplanation { get; }

        bool IsSelectedAndClashing { get; set; }
    }
}
