namespace UnifiReader
{
  /// <summary>
  /// Defines level of readiness for identification of a file.
  /// </summary>
  public class IdentificationReadiness
  {
    /// <summary>
    /// To be set true if identification functionality is fully supported at this time.
    /// </summary>
    private readonly bool isReady;

    /// <summary>
    /// Summarizes the functionality that would be available at the time of import.
    /// </summary>
    private readonly string explanation;

    /// <summary>
    /// Initializes a new instance of the <see cref="IdentificationReadiness"/> class.
    /// </summary>
    /// <param name="isReady">if set to <c>true</c> [is ready].</param>
    /// <param name="explanation">The explanation.</param>
    public IdentificationReadiness(bool isReady, string explanation)
    {
      this.isReady = isReady;
      // This may be null when there is nothing to tell the user.
      this.explanation = explanation;
    }

    /// <summary>
    /// Gets a value indicating whether this instance is ready.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is ready; otherwise, <c>false</c>.
    /// </value>
    public bool IsReady
    {
      get
      {
        return this.isReady;
      }
    }

    /// <summary>
    /// Gets the explanation.
    /// </summary>
    /// <value>
    /// The explanation.
    /// </value>
    public string Explanation
    {
      get
      {
        return this.explanation;
      }
    }
  }
}
