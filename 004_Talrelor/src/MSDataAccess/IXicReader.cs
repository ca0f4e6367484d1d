using System;

namespace Talrelor.MSDataAccess {
    /// <summary>
    /// Extracts ion chromatograms. It can be opened either from an expanded result folder or from
    /// ids inside a package that is already open.
    /// </summary>
    public interface IXicReader : IDisposable {

        /// <summary>
        /// Initialize a XicReader with an MSResult
        /// </summary>
        /// <param name="rootDir">Expanded MSResult</param>
        /// <param name="channelsFileName">XML file inside MSResult where the different ChromatogeamChannels are stored</param>
        /// <param name="channelId">The identity of the specific chromatogram channel to handle</param>
        /// <returns>A XicReader</returns>
        IXicReader Open(string rootDir, string channelsFileName, string channelId);

        /// <summary>
        /// Initialize a XicReader with an Uep-file, which was opened using UepReader.dll
        /// </summary>
        /// <param name="workId">Id of MSResult</param>
        /// <param name="itemId">Id of ItemCollection</param>
        /// <param name="sectionId">Id of Section</param>
        /// <param name="channelId">Id of ChromatogramChannel</param>
        /// <returns></returns>
        IXicReader Open(Guid workId, Guid itemId, Guid sectionId, Guid channelId);

        int Status { get; }

        double[] GetRTs();

        /// <summary>
        /// Fills times and intensities for the given mass within the window, and returns this
        /// reader so calls can be chained.
        /// </summary>
        IXicReader GetXic(double mass, double window, ref double[] times, ref double[] intensities);
    };
}
