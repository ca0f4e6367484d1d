namespace UnifiReader
{
  using System;
  using System.Globalization;
  using Nonlinear.Atlanta.Extensions;
  using Nonlinear.RawDataReader.Interfaces;

  /// <summary>
  /// Launches unifi FAQs via the internett.
  /// </summary>
  public class FaqLauncher : ILaunchUnifiFaqs
  {
    /// <summary>
    /// Every FAQ launch is recorded through this recorder before the page opens.
    /// </summary>
    private readonly IRecordPluginUsageData usageRecorder;

    /// <summary>
    /// Initializes a new instance of the <see cref="FaqLauncher"/> class.
    /// </summary>
    /// <param name="usageRecorder">The usage recorder.</param>
    public FaqLauncher(IRecordPluginUsageData usageRecorder)
    {
      this.usageRecorder = usageRecorder;
    }

    /// <summary>
    /// Launches the how to fix  unprocessed MSE data in unifi exports page in the FAQ.
    /// </summary>
    public void ExplainHowToFixUnprocessedMseData()
    {
      // The page ids are plain identifiers and are inserted into the address unescaped.
      this.LaunchFaq("HowToFixUnprocessedMseDataInUnifiExports");
    }

    /// <summary>
    /// Launches the Learn more about missing lock mass correction data in unifi page in the FAQ.
    /// </summary>
    public void LearnMoreAboutMissingLockMassCorrectionDataUnifi()
    {
      this.LaunchFaq("LearnMoreAboutMissingLockMassCorrectionDataInUnifiExports");
    }

    /// <summary>
    /// Launches a FAQ.
    /// </summary>
    /// <param name="pageId">The FAQ page identifier.</param>
    private void LaunchFaq(string pageId)
    {
      var faqAddress = GenerateFaqAddress(pageId);

      // Recorded before navigating, so a launch counts even if opening the page fails.
      this.usageRecorder.RecordFaqLaunch(faqAddress);
      new Uri(faqAddress).Navigate();
    }

    /// <summary>
    /// Generates the FAQ address.
    /// </summary>
    /// <param name="pageId">The page identification.</param>
    /// <returns>The address.</returns>
    private static string GenerateFaqAddress(string pageId)
    {
      // Invariant culture keeps the address independent of the user's locale. Only the product
      // name is URI-escaped.
      return string.Format(
        CultureInfo.InvariantCulture,
        "http://www.software-vendor.example/redirect/internal/faq.aspx?page={0}&app={1}&ver={2}",
        pageId,
        Uri.EscapeUriString(Nonlinear.Atlanta.Program.ProgramVersionInfo.Product),
        Nonlinear.Atlanta.Program.ProgramVersionInfo.Version);
    }
  }
}
