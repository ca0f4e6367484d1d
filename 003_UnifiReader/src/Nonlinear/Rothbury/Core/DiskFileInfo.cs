namespace Nonlinear.Rothbury.Core
{
  using System.IO;

  /// <summary>
  /// A file on disk.
  /// </summary>
  public class DiskFileInfo : IFileInfo
  {
    private readonly FileInfo file;

    public DiskFileInfo(string path)
    {
      this.file = new FileInfo(path);
    }

    public string FullName
    {
      get { return this.file.FullName; }
    }

    /// <summary>
    /// Creates or overwrites the file.
    /// </summary>
    public Stream Create()
    {
      return this.file.Create();
    }
  }
}
