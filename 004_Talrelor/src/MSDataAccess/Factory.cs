using System;
using System.IO;
using Talrelor.Uep;
using Talrelor.Uep.MSDataAccess;

namespace Talrelor.MSDataAccess
{
    /// <summary>
    /// Creates the SDK's readers and calibrators behind their interfaces.
    /// </summary>
    public static class Factory
    {
        /// <summary>
        /// Opens a .uep package and reads its metadata.
        /// </summary>
        public static IReader CreateUepReader(string uepFile)
        {
            return new MSDataReader().Initialise(uepFile);
        }

        /// <summary>
        /// Opens a channel of a package through the offset table in fileInfo. The reader is
        /// returned whatever happened, so callers check its Status. workId is not used by packages.
        /// </summary>
        public static IAccurateMassChannelReader CreateAccurateMassChannelReader(string uepFile, MemoryStream fileInfo, Guid workId, Guid sectionId, Guid channelId)
        {
            return new AccurateMassReader().Open(uepFile, fileInfo, sectionId, channelId);
        }

        /// <summary>
        /// Rebuilds a calibrator from settings text such as GetDriftAndCCSCalibrationSettings gives.
        /// </summary>
        public static IDriftTimeAndCCSHandler CreateDriftTimeAndCCSHandler(string settings)
        {
            return new DriftTimeAndCCSHandler().Open(settings);
        }

        /// <summary>
        /// Wraps a native reader handle owned elsewhere.
        /// </summary>
        internal static IMSChannelReader CreateDataReader(IntPtr readerImp)
        {
            return new DataReader(readerImp);
        }
    }
}
