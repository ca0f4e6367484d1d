namespace Nonlinear.Atlanta.Program
{
  using System.Diagnostics;
  using System.Reflection;

  /// <summary>
  /// The product name and version of the running program.
  /// </summary>
  public static class ProgramVersionInfo
  {
    private static readonly Assembly ProgramAssembly = Assembly.GetEntryAssembly() ?? typeof(ProgramVersionInfo).Assembly;

    public static string Product
    {
      get
      {
        // The file's version resource carries the product name; a file without one answers with
        // the assembly's name.
        var product = FileVersionInfo.GetVersionInfo(ProgramAssembly.Location).ProductName;
        return string.IsNullOrEmpty(product) ? ProgramAssembly.GetName().Name : product;
      }
    }

    public static string Version
    {
      get { return ProgramAssembly.GetName().Version.ToString(); }
    }
  }
}
