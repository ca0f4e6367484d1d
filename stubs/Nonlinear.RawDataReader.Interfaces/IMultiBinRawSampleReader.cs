// Stands in for the host program's plug-in contract (Nonlinear.RawDataReader.Interfaces), which is
// not available: only the members the UnifiReader plug-in uses.
namespace Nonlinear.RawDataReader.Interfaces
{
  using System.Collections.Generic;
  using System.IO;
  using System.Threading;
  using System.Windows.Forms;
  using System.Xml.Linq;

  /// <summary>
  /// A raw data reader that the host loads through MEF and whose scans may hold several bins.
  /// </summary>
  public interface IMultiBinRawSampleReader
  {
    string Name { get; }

    string MethodIdentifier { get; }

    string MethodIdentifierOfSingleBinEquivalent { get; }

    IEnumerable<ISampleMetaData> SampleMeta { get; }

    IEnumerable<ISampleSelectedForImport> ChooseSamples(IWin32Window parent, ImportingProduct importingProduct, Polarity requestedIonizationPolarity);

    ISampleSelectedForImport ChooseSample(string fileName, Polarity requestedIonizationPolarity, IEnumerable<KeyValuePair<string, object>> additionalReaderParameters);

    IEnumerable<Stream> Streams(string fileName, byte[] parameters);

    IScanReader<IMultiBinExportedScan> CreateReader(string fileName, byte[] parameters);

    IIonMobilityCalculator CreateIonMobilityCalculator(IEnumerable<XElement> parameters, short pusherFrequency);

    BackgroundProcessingAvailability CanBackgroundProcessingBePerformed(string fileName, byte[] parameters);

    bool IsBackgroundProcessingRequired(string fileName, DirectoryInfo analysisFolder, byte[] parameters);

    void EnsureAnyBackgroundProcessingGetsDone(string fileName, byte[] parameters, DirectoryInfo analysisFolder, CancellationToken cancellation, bool force);

    void SetUsageDataRecorder(IRecordPluginUsageData usageRecorder);

    void SetExceptionReporter(IReportPluginExceptions exceptionReporter);
  }

  /// <summary>
  /// The MEF contract under which the host imports drift-time readers for metabolomics.
  /// </summary>
  public interface ICoMetMultiBinRawSampleReader : IMultiBinRawSampleReader
  {
  }

  /// <summary>
  /// The product that is importing; the plug-in passes it on without reading it.
  /// </summary>
  public enum ImportingProduct
  {
  }
}
