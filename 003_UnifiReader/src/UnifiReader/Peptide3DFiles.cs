/*
 * Works out where the Peptide3D output for one sample lives under an analysis folder and creates
 * those files on demand. The sample name is sanitised once in the constructor and reused for both
 * the folder and the results file name, so all paths stay consistent. Both create methods make the
 * folder first, so they can be called in either order.
 */
using System.IO;
using Nonlinear.Atlanta.Utilities;
using Nonlinear.Rothbury.Core;

namespace UnifiReader
{
    public class Peptide3DFiles
    {
        private readonly DirectoryInfo resultsFolder;
        private readonly IFileInfo doneFile;
        private readonly IFileInfo resultsFile;
        private const string pep3DSpectrumBin = "_Pep3D_Spectrum.bin";
        private const string peptide3DDone = "Peptide3D.done";
        private const string mseExtension = ".mse";

        /// <summary>
        /// Example: sanitised name "S1" under folder F gives F/S1.mse, F/S1.mse/Peptide3D.done and
        /// F/S1.mse/S1_Pep3D_Spectrum.bin.
        /// </summary>
        public Peptide3DFiles(string sampleNameWithReplicateNumber, DirectoryInfo analysisFolder)
        {
            sampleNameWithReplicateNumber = ValidFileNameGenerator.GenerateValidFileName(sampleNameWithReplicateNumber);
            resultsFolder = new DirectoryInfo(BuildPath(analysisFolder, sampleNameWithReplicateNumber, mseExtension));
            doneFile = new DiskFileInfo(BuildPath(resultsFolder, peptide3DDone));
            resultsFile = new DiskFileInfo(BuildPath(resultsFolder, sampleNameWithReplicateNumber, pep3DSpectrumBin));
        }

        public IFileInfo DoneFile => doneFile;

        public IFileInfo ResultsFile => resultsFile;

        public Stream CreateResultsFile()
        {
            // DirectoryInfo.Create does nothing if the folder already exists, so repeated calls
            // are harmless; the caller owns and must dispose the returned stream.
            CreateResultsFolder();
            return ResultsFile.Create();
        }

        public Stream CreateDoneFile()
        {
            CreateResultsFolder();
            return DoneFile.Create();
        }

        private void CreateResultsFolder()
        {
            resultsFolder.Create();
        }

        private static string BuildPath(DirectoryInfo folder, params string[] filenameParts)
        {
            // The parts are concatenated with no separator before being combined with the folder
            // path, so an extension must carry its own leading dot.
            return Path.Combine(folder.FullName, string.Concat(filenameParts));
        }
    }
}
