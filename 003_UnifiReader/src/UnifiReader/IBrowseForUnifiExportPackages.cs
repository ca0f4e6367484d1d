/*
 * Dialog contract: ShowDialog returns a nullable result, and FileName is read afterwards.
 */
namespace UnifiReader
{
    public interface IBrowseForUnifiExportPackages
    {
        bool? ShowDialog();

        string FileName { get; }
    }
}
