namespace Nonlinear.Atlanta.Extensions
{
  using System;
  using System.Diagnostics;

  public static class UriExtensions
  {
    /// <summary>
    /// Opens the address in the user's default browser.
    /// </summary>
    public static void Navigate(this Uri address)
    {
      Process.Start(address.AbsoluteUri);
    }
  }
}
