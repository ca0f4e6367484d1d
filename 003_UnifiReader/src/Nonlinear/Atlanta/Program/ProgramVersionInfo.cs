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
        // Read from the file's version resource: reading the assembly's attributes would load
        // every attribute type, WPF's ThemeInfo among them where WPF is missing.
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
