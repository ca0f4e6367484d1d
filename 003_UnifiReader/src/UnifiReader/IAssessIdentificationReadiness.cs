/*
 * Contract that judges identification readiness from a fragmentation method and a flag for whether
 * the data has been processed.
 */
using UnifiRawDataReader;

namespace UnifiReader
{
    public interface IAssessIdentificationReadiness
    {
        IdentificationReadiness GetIdentificationReadiness(FragmentationMethod fragmentationMethod, bool hasDataBeenProcessed);
    }
}
