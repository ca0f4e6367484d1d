namespace UnifiRawDataReader
{
  /// <summary>
  /// How precursor ions were fragmented during acquisition.
  /// </summary>
  public enum FragmentationMethod
  {
    None,
    MSe,
    MsMs,
    Unknown
  }
}
