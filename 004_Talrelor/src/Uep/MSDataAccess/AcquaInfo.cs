/*
 * A plain holder of public mass-index, drift and single-ion-response fields, with no behaviour of
 * its own.
 */
namespace Talrelor.Uep.MSDataAccess
{
    class AcquaInfo
    {
        public int startMassIndex;
        public int endMassIndex;
        public float w0;
        public float w1;
        public float startDriftFwhm;
        public float endDriftFwhm;
        public int numDriftScans;
        public float singleIonResponsePos;
        public float singleIonResponse;
    }
}
