// Stands in for the host program's plug-in contract (Nonlinear.RawDataReader.Interfaces), which is
// not available: only the members the UnifiReader plug-in uses.
namespace Nonlinear.RawDataReader.Interfaces
{
  using System;
  using System.Xml.Linq;

  public enum Polarity
  {
    Positive,
    Negative
  }

  public enum EnergyLevel
  {
    Low,
    High
  }

  public enum ProfiledOrCentroided
  {
    Centroided
  }

  /// <summary>
  /// Reads the scans of one sample in order; TryReadNext gives null at the end of the data.
  /// </summary>
  public interface IScanReader<out T> : IDisposable
  {
    bool IsRawDataFormatBackgroundProcessable { get; }

    IProcessedMsScan PostProcessMs(IProcessedMsScan scan);

    IProcessedMsmsScan PostProcessMsms(IProcessedMsmsScan scan);

    XElement GetConversionDetails();

    T TryReadNext();
  }

  public interface IMultiBinExportedScan
  {
    float[][] Masses { get; }

    float[][] Intensities { get; }

    IScanDescription ScanDescription { get; }

    double? FilterStrengthMultiplier { get; set; }
  }

  public interface IScanDescription
  {
    TimeSpan RetentionTime { get; }

    int ScanNumber { get; }

    ProfiledOrCentroided IndicatedDataType { get; }

    int PercentComplete { get; }

    double PrecursorMz { get; }

    Polarity IonizationPolarity { get; }

    short TransportRf { get; }

    EnergyLevel EnergyLevel { get; }
  }

  /// <summary>
  /// An MS scan after the host's processing.
  /// </summary>
  public interface IProcessedMsScan
  {
  }

  /// <summary>
  /// An MS/MS scan after the host's processing.
  /// </summary>
  public interface IProcessedMsmsScan
  {
  }

  public interface IIonMobilityCalculator
  {
    double ConvertBinToDriftTime(int bin);

    double ConvertBinToAlignedDriftTime(int bin, double mz);

    double ConvertBinToCalibratedValue(int bin, double mz, int charge, TimeSpan retentionTime);

    int ConvertDriftTimeToBin(double driftTime);

    bool HasCalibration { get; }
  }
}
