namespace Nonlinear.Atlanta.Extensions
{
  using System;
  using System.Runtime.ExceptionServices;

  public static class ObservableExtensions
  {
    /// <summary>
    /// Subscribes so that an error in the sequence is rethrown with its original stack rather than
    /// vanishing.
    /// </summary>
    public static IDisposable SubscribeChecked<T>(this IObservable<T> source, Action<T> onNext)
    {
      return source.Subscribe(onNext, error => ExceptionDispatchInfo.Capture(error).Throw());
    }
  }
}
