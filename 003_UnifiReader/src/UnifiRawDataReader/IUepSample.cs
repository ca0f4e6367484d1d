namespace UnifiRawDataReader
{
  using System.Collections.Generic;
  using Nonlinear.RawDataReader.Interfaces;

  /// <summary>
  /// A run of a Unified Experience (*.uep) package, as listed for import.
  /// </summary>
  public interface IUepSample : ISampleSelectedForImport
  {
    string InjectionName { get; }

    int? ReplicateNumber { get; }

    bool IsMseData { get; }

    bool IsDdaData { get; }

    FragmentationMethod FragmentationMethod { get; }

    bool HasPeptide3DResults { get; }

    bool HasDriftTime { get; }

    bool HasLockMassCorrectionData { get; }

    IReadOnlyDictionary<string, string> SampleFields { get; }
  }
}
