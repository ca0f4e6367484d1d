namespace UnifiRawDataReader
{
  using System;
  using Nonlinear.RawDataReader.Interfaces;

  /// <summary>
  /// Describes a MS scan.
  /// </summary>
  internal class MSScanDescription : IScanDescription
  {
    /// <summary>
    /// Gets the retention time.
    /// </summary>
    /// <value>
    /// The retention time.
    /// </value>
    public TimeSpan RetentionTime
    {
      get;
      internal set;
    }

    /// <summary>
    /// Gets the scan number.
    /// </summary>
    /// <value>
    /// The scan number.
    /// </value>
    public int ScanNumber
    {
      get;
      internal set;
    }

    /// <summary>
    /// Gets the acquisition continuity.
    /// </summary>
    /// <value>
    /// The acquisition continuity.
    /// </value>
    public ProfiledOrCentroided IndicatedDataType
    {
      get
      {
        // Every scan described here is reported as centroided, whatever the channel holds.
        return ProfiledOrCentroided.Centroided;
      }
    }

    /// <summary>
    /// Gets or sets the percent complete.
    /// </summary>
    /// <value>
    /// The percent complete.
    /// </value>
    public int PercentComplete
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the precursor mz.
    /// </summary>
    /// <value>
    /// The precursor mz.
    /// </value>
    public double PrecursorMz
    {
      // Plain setter, so callers may change it after construction, unlike the scan number and
      // retention time.
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the ionization polarity.
    /// </summary>
    /// <value>
    /// The ionization polarity.
    /// </value>
    public Polarity IonizationPolarity
    {
      get;
      set;
    }

    /// <summary>
    /// Gets the transport radio frequency. Data should not be affected by the transport RF, so this is zero.
    /// </summary>
    /// <value>
    /// The transport radio frequency.
    /// </value>
    public short TransportRf
    {
      get
      {
        return 0;
      }
    }

    /// <summary>
    /// Gets the energy level for the data.
    /// </summary>
    /// <value>
    /// The energy level for the data.
    /// </value>
    public EnergyLevel EnergyLevel
    {
      // Only Low gets the full filter strength in FilterStrengths. Any other level gets a reduced
      // strength.
      get;
      internal set;
    }
  }
}
