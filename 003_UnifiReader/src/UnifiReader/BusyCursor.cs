namespace UnifiReader
{
  using System;
  using System.Reactive.Disposables;
  using System.Windows.Input;

  /// <summary>
  /// Lives for the duration that a service call is being made
  /// </summary>
  public sealed class BusyCursor : IProvideBusyCursor
  {
    /// <summary>
    /// Retrieves the busy cursor.
    /// </summary>
    /// <returns>An <see cref="IDisposable"/> that performs cleanup after it is disposed.</returns>
    public IDisposable GetBusy()
    {
      Mouse.OverrideCursor = Cursors.Wait;
      // Overrides do not nest. Disposing any one restores the default cursor for the whole
      // application.
      return Disposable.Create(() => Mouse.OverrideCursor = null);
    }
  }
}
