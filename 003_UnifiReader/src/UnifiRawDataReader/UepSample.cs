namespace UnifiRawDataReader
{
  using System.Collections.Generic;
  using Nonlinear.RawDataReader.Interfaces;

  /// <summary>
  /// A Unified Experience (*.uep) Sample.
  /// </summary>
  internal class UepSample : IUepSample, ISampleSelectedForImport
  {
    /// <summary>
    /// Gets the name.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    public string Name
    {
      // The internal setters keep these values fixed outside this assembly.
      get;
      internal set;
    }

    /// <summary>
    /// Gets the injection name.
    /// </summary>
    /// <value>
    /// The injection name.
    /// </value>
    public string InjectionName
    {
      get;
      internal set;
    }

    /// <summary>
    /// Gets the replicate number.
    /// </summary>
    /// <value>
    /// The replicate number.
    /// </value>
    public int? ReplicateNumber
    {
      // This may be null.
      get;
      internal set;
    }

    /// <summary>
    /// Gets the file name.
    /// </summary>
    /// <value>
    /// The file name.
    /// </value>
    public string FileName
    {
      get;
      internal set;
    }

    /// <summary>
    /// Gets the file name tag.
    /// </summary>
    /// <value>
    /// The file name tag.
    /// </value>
    public string FileNameTag
    {
      get;
      internal set;
    }

    /// <summary>
    /// Gets the parameters.
    /// </summary>
    /// <value>
    /// The parameters.
    /// </value>
    public byte[] Parameters
    {
      get;
      internal set;
    }

    /// <summary>
    /// Gets a value indicating whether this instance has MSE data.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance has MSE data; otherwise, <c>false</c>.
    /// </value>
    public bool IsMseData
    {
      get;
      internal set;
    }

    /// <summary>
    /// Gets a value indicating whether this instance has DDA data.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance has DDA data; otherwise, <c>false</c>.
    /// </value>
    public bool IsDdaData
    {
      get;
      internal set;
    }

    /// <summary>
    /// Gets fragmentation method used in data acquitision.
    /// </summary>
    /// <value>
    /// Fragmentation method.
    /// </value>
    public FragmentationMethod FragmentationMethod
    {
      // MSe wins when both flags are set. DDA maps to MsMs, and neither flag gives None.
      get
      {
        if (IsMseData)
        {
          return FragmentationMethod.MSe;
        }

        if (IsDdaData)
        {
          return FragmentationMethod.MsMs;
        }

        return FragmentationMethod.None;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance has peptide3 data.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance has peptide3 data; otherwise, <c>false</c>.
    /// </value>
    public bool HasPeptide3DResults
    {
      get;
      internal set;
    }

    /// <summary>
    /// Gets a value indicating whether this instance has drift time.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance has drift time; otherwise, <c>false</c>.
    /// </value>
    public bool HasDriftTime
    {
      get;
      internal set;
    }

    /// <summary>
    /// Gets a value indicating whether this instance has lock mass correction data.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance has lock mass correction data; otherwise, <c>false</c>.
    /// </value>
    public bool HasLockMassCorrectionData
    {
      // Drives the lock mass correction FAQ offered during import.
      get;
      internal set;
    }

    /// <summary>
    /// Gets the sample fields.
    /// </summary>
    /// <value>
    /// The sample fields.
    /// </value>
    public IReadOnlyDictionary<string, string> SampleFields
    {
      // Read-only view, so callers cannot add or change fields.
      get;
      internal set;
    }

    /// <summary>
    /// Gets a value indicating whether the data is binned, which is the case when it has drift time.
    /// </summary>
    /// <value>
    /// <c>true</c> if the data is binned; otherwise, <c>false</c>.
    /// </value>
    bool ISampleSelectedForImport.IsDataBinned
    {
      // Binned means the data has drift time. The two flags cannot disagree.
      get
      {
        return this.HasDriftTime;
      }
    }

    /// <summary>
    /// Gets a value indicating whether the bins are quad time. This is never the case.
    /// </summary>
    /// <value>
    /// Always <c>false</c>.
    /// </value>
    bool ISampleSelectedForImport.AreBinsQuadTime
    {
      // Never true for these samples.
      get
      {
        return false;
      }
    }
  }
}
