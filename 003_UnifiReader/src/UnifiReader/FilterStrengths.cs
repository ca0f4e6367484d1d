namespace UnifiReader
{
  using Nonlinear.RawDataReader.Interfaces;

  /// <summary>
  /// Calculates raw data filter strengths.
  /// </summary>
  public class FilterStrengths
  {
    /// <summary>
    /// The drift time scan filter strength multiplier.
    /// </summary>
    private readonly double driftTimeScanFilterStrengthMultiplier;

    /// <summary>
    /// Initializes a new instance of the <see cref="FilterStrengths"/> class.
    /// </summary>
    /// <param name="driftTimeScanFilterStrengthMultiplier">The drift time scan filter strength multiplier.</param>
    public FilterStrengths(double driftTimeScanFilterStrengthMultiplier)
    {
      this.driftTimeScanFilterStrengthMultiplier = driftTimeScanFilterStrengthMultiplier;
    }

    /// <summary>
    /// Returns the filter strengths for the scan.
    /// </summary>
    /// <param name="scan">A multi bin exported scan.</param>
    /// <returns>The filter strengths.</returns>
    public double ScanFilterStrength(IMultiBinExportedScan scan)
    {
      // More than one bin means drift-time data. Example: with multiplier 3, Low gives 3, other
      // levels 1.5; without bins, Low gives 1, others 0.8.
      if (scan.Masses.Length > 1)
      {
        if (scan.ScanDescription.EnergyLevel == EnergyLevel.Low)
        {
          return this.driftTimeScanFilterStrengthMultiplier;
        }

        return this.driftTimeScanFilterStrengthMultiplier / 2;
      }

      if (scan.ScanDescription.EnergyLevel == EnergyLevel.Low)
      {
        return 1;
      }

      return 0.8;
    }
  }
}
