namespace Nonlinear.Atlanta.Program
{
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
        var product = ProgramAssembly.GetCustomAttribute<AssemblyProductAttribute>();
        return product != null ? product.Product : ProgramAssembly.GetName().Name;
      }
    }

    public static string Version
    {
      get { return ProgramAssembly.GetName().Version.ToString(); }
    }
  }
}
