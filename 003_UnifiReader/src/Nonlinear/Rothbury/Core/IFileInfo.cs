/*
 * A file reduced to its full path and a Create call that returns a stream.
 */
namespace Nonlinear.Rothbury.Core
{
  using System.IO;

  public interface IFileInfo
  {
    string FullName { get; }

    Stream Create();
  }
}
