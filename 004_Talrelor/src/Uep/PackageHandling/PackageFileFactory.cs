/*
 * Opens existing packages through PackageFileManager and checks whether a file begins with the
 * package signature. Opening never creates a file, because the manager throws when the file is
 * missing.
 */
namespace Talrelor.Uep.PackageHandling
{
    using System.IO;
    using System.Text;

    /// <summary>
    /// Factory to create or manage TALRELOR Package File(s)
    /// </summary>
    /// <status>Reviewed 18 MAY, 2012</status>
    internal class PackageFileFactory
    {
        /// <summary>
        /// Creates or opens a TALRELOR Package file
        /// </summary>
        /// <param name="fileName">Name of the package file to create or open</param>
        /// <param name="readOnly">Specifies whether the file should be opened in readOnly mode</param>
        /// <returns>An IPackageFile instance that allows to read files within the package</returns>
        public static IPackageFile CreateOrOpenPackageFile(string fileName, bool readOnly)
        {
            // The readOnly flag is passed on, but the manager opens the file for reading in either
            // case.
            IPackageFile packageFile = new PackageFileManager(fileName, readOnly);
            return packageFile;
        }

        /// <summary>
        /// Determines if the given file is a TALRELOR package
        /// </summary>
        /// <param name="fileName">Name of the file to check</param>
        /// <returns>True if the specified file (assumed to exist) is a TALRELOR package</returns>
        public static bool IsPackageFile(string fileName)
        {
            bool isPackageFile = false;
            // A missing file throws IOException rather than returning false.
            if (File.Exists(fileName) == false)
            {
                throw new IOException(string.Format("File with name '{0}' not found", fileName));
            }

            FileStream fileStream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            byte[] buffer = new byte[13]; // There should be atleast 13 characters, if "WATERSPACKAGE" header is found
            int bytesRead = fileStream.Read(buffer, 0, 13);
            fileStream.Close();
            fileStream.Dispose();
            // Files shorter than 13 bytes cannot hold the signature and are reported as not a
            // package rather than as an error. The comparison over the first 13 bytes is exact and
            // case-sensitive.
            if (bytesRead < 13)
            {
                return false;
            }

            string text = Encoding.ASCII.GetString(buffer);
            isPackageFile = text == "WATERSPACKAGE";

            return isPackageFile;
        }
    }
}
