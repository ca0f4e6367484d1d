/*
 * Decides whether peptide ions can be identified, given how the sample was fragmented and whether
 * it has been processed, and returns that verdict with a user-facing explanation.
 */
using UnifiRawDataReader;

namespace UnifiReader
{
    public class ProteomicsIdentificationReadinessAssessor : IAssessIdentificationReadiness
    {
        public IdentificationReadiness GetIdentificationReadiness(FragmentationMethod fragmentationMethod, bool hasDataBeenProcessed)
        {
            switch (fragmentationMethod)
            {
                case FragmentationMethod.MsMs:
                    return new IdentificationReadiness(true, "Peptide ions can be identified by a wide variety of search engines that accept MS/MS data.");

                // Unknown fragmentation is never ready, whatever hasDataBeenProcessed says.
                case FragmentationMethod.Unknown:
                    return new IdentificationReadiness(false, "Peptide ions cannot be identified without fragmentation data.");

                // Every other method, MSᴱ included, is ready exactly when the data has been
                // processed, so the flag becomes the readiness value itself.
                default:
                    var explanation = hasDataBeenProcessed ? "Peptide ions can be identified using the built-in MSᴱ Search method." : "The processing required to identify peptide ions from MSᴱ data was not performed before export from UNIFI.";
                    return new IdentificationReadiness(hasDataBeenProcessed, explanation);
            }
        }
    }
}
