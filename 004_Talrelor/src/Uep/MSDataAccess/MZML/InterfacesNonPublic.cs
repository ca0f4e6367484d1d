using System.IO;
using System.Collections.Generic;

using Talrelor.MSDataAccess;

namespace Talrelor.Uep.MSDataAccess.MZML {
    /// <summary>
    /// Callbacks used while parsing mzML, with separate entry points for warnings, recoverable
    /// errors and fatal errors.
    /// </summary>
    internal interface IErrorHandler {
        void Warning(SAXParseException exception);
        void Error(SAXParseException exception);
        void FatalError(SAXParseException exception);
    }

    /// <summary>
    /// Unknown is the first member, so a default-initialised value reads as Unknown.
    /// </summary>
    public enum SpectraType {
        Unknown,
        MS,
        MSMS,
        DDA,
        MSe
    };

}

namespace Talrelor.Uep.PackageHandling {
    /// <summary>
    /// Represents a PackageFile according to the schema indicated
    /// in the UEP.xsd
    /// </summary>
    interface IPackageFile
    {
        /// <summary>
        /// Reads the file within index
        /// </summary>
        /// <param name="fileName">The file name</param> 
        /// <returns>File stream</returns>
        Stream ReadFile(string fileName);

        /// <summary>
        /// Determines whether package contains a file
        /// </summary>
        /// <param name="fileName">File name requested</param>
        /// <returns>True if package contains the file, otherwise false</returns>
        bool Contains(string fileName);

        /// <summary>
        /// Does the clean up once the <see cref="PackageFile"/> object session is over
        /// </summary>
        void Close();

        /// <summary>
        /// Gets a collection of all the files in the package
        /// </summary>
        IEnumerable<string> GetAllFileNames();

        /// <summary>
        /// Gets a collection of all the files in the package
        /// </summary>
        IEnumerable<FileEntry> GetAllFileEntries();

        /// <summary>
        /// Total files length in this index
        /// </summary>
        long TotalFilesLengthSum { get; }

        /// <summary>
        /// Verifies the files within package
        /// </summary>
        /// <param name="progressCallback">progress handler, called at different intervals of verification</param>
        void VerifyAllFiles(VerificationProgressHandler progressCallback = null);

        /// <summary>
        /// Stops verification.
        /// </summary>
        void StopVerification();
    }

    /// <summary>
    /// The delegate that can be used to handle progress events
    /// </summary>
    /// <param name="verifiedBytes">Verification progress within a file.</param>
    internal delegate void VerificationProgressHandler(long verifiedBytes);
}
