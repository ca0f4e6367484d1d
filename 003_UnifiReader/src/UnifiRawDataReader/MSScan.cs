namespace UnifiRawDataReader
{
  using Nonlinear.RawDataReader.Interfaces;

  /// <summary>
  /// An exported MS scan.
  /// </summary>
  internal class MSScan : IMultiBinExportedScan
  {
    /// <summary>
    /// Gets the ion masses.
    /// </summary>
    /// <value>
    /// The ion masses.
    /// </value>
    public float[][] Masses
    {
      // Outer index is the bin. FilterStrengths treats a scan with more than one bin as drift-time
      // data.
      get;
      internal set;
    }

    /// <summary>
    /// Gets the ion intensities.
    /// </summary>
    /// <value>
    /// The ion intensities.
    /// </value>
    public float[][] Intensities
    {
      // Jagged by bin, like Masses.
      get;
      internal set;
    }

    /// <summary>
    /// Gets the description for the scan.
    /// </summary>
    /// <value>
    /// The description for the scan.
    /// </value>
    public IScanDescription ScanDescription
    {
      get;
      internal set;
    }

    /// <summary>
    /// Gets or sets the filter strength multiplier.
    /// </summary>
    /// <value>
    /// The filter strength multiplier.
    /// </value>
    public double? FilterStrengthMultiplier
    {
      // Null means no multiplier has been assigned to this scan.
      get;
      set;
    }
  }
}
