using System;

namespace Talrelor.MSDataAccess {
    /// <summary>
    /// Opens one result inside a .uep package given as a byte range, so the package does not need
    /// to be unpacked first.
    /// </summary>
    public interface IMSResultReader : IDisposable {
        /// <summary>
        /// Opens a msresult.
        /// </summary>
        /// <param name="uepFile">The name of the packed file (*.uep)</param>
        /// <param name="offset">The offset in the packed file where the msresult can be found</param>
        /// <param name="size">The size of the msresult</param>
        /// <returns>A reader for all the data in the MSResult</returns>
        IMSResultReader Open(string uepFile, long offset, long size);
    }
}
