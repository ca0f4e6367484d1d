using System;
using System.IO;
using System.Collections.Generic;
using Talrelor.MSDataAccess;

namespace Talrelor.Uep {
    /// <summary>
    /// Provides data and tools to read MsResults.
    /// </summary>
    public interface IReader {
        /// <summary>
        /// Reads the document and extracts the ResultSets
        /// </summary>
        /// <returns></returns>
        List<IResultSet> ReadResultSets();

        /// <summary>
        /// Initializes the IReader from a Uep-file
        /// </summary>
        /// <returns></returns>
        IReader Initialise(string uepPath);

        /// <summary>
        /// Create an IAccurateMassChannelReader that can be used to read data from the Uep
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        IAccurateMassChannelReader CreateAccurateMassChannelReader(IChannel c);

        /// <summary>
        /// Opens a package stream by its id.
        /// </summary>
        Stream GetDataStream(Guid streamId);
    }
}
