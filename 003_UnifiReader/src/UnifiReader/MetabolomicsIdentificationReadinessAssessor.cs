namespace UnifiReader
{
  using Nonlinear.Atlanta.Extensions;
  using UnifiRawDataReader;
  using Properties;

  /// <summary>
  /// Assesses file level readiness for metabolimcs.
  /// </summary>
  public class MetabolomicsIdentificationReadinessAssessor : IAssessIdentificationReadiness
  {
    /// <summary>
    /// Gets files level readiness of identification of the metabolomics results.
    /// </summary>
    /// <param name="fragmentationMethod">Fragmentation method.</param>
    /// <param name="hasDataBeenProcessed">Returns <c>true</c> otherwise <c>false</c>.</param>
    /// <returns>
    /// Identification readiness.
    /// </returns>
    public IdentificationReadiness GetIdentificationReadiness(FragmentationMethod fragmentationMethod, bool hasDataBeenProcessed)
    {
      // Every method is reported ready. Only the no-fragmentation case carries an explanation,
      // limiting identification to accurate mass and retention time.
      if (fragmentationMethod == FragmentationMethod.None)
      {
        return new IdentificationReadiness(true, "Identification will only be possible by accurate mass and retention time.");
      }

      // A null explanation means nothing needs saying.
      return new IdentificationReadiness(true, null);
    }
  }
}
