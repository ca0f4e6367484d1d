/*
 * Plugs a metabolomics drift-time reader into the base UnifiReaderApi by overriding its method
 * identifier, filter strengths and identification-readiness assessor, and by turning off
 * background processing so the base reader never waits on extra work.
 */
using System.ComponentModel.Composition;
using System.IO;
using System.Threading;
using Nonlinear.RawDataReader.Interfaces;

namespace UnifiReader
{
    /// <summary>
    /// The MEF Export attribute lets a composition container discover this class as an
    /// ICoMetMultiBinRawSampleReader.
    /// </summary>
    [Export(typeof(ICoMetMultiBinRawSampleReader))]
    public class MetabolomicsDriftTimeReaderApi : UnifiReaderApi, ICoMetMultiBinRawSampleReader
    {
        public override string MethodIdentifier => "78DD6E33-BCD2-458A-A404-349BF436DAAD";
        protected override FilterStrengths FilterStrengths => new FilterStrengths(0.125);

        protected override IAssessIdentificationReadiness IdentificationReadinessAssessor => identificationReadinessAssessor;

        /// <summary>
        /// Static, so every instance of this reader shares one assessor object.
        /// </summary>
        private static readonly IAssessIdentificationReadiness identificationReadinessAssessor = new MetabolomicsIdentificationReadinessAssessor();

        public override bool IsBackgroundProcessingRequired(string fileName, DirectoryInfo analysisFolder, byte[] parameters)
        {
            // Always false, so callers that check first never invoke the background step.
            return false;
        }

        /// <summary>
        /// Intentionally empty; with IsBackgroundProcessingRequired returning false there is
        /// nothing to run.
        /// </summary>
        public override void EnsureAnyBackgroundProcessingGetsDone(string fileName, byte[] parameters, DirectoryInfo analysisFolder, CancellationToken cancellation, bool force)
        {
        }
    }
}
