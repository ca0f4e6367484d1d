// Stands in for the host program's plug-in contract (Nonlinear.RawDataReader.Interfaces), which is
// not available: only the members the UnifiReader plug-in uses.
namespace Nonlinear.RawDataReader.Interfaces
{
  using System;
  using System.Collections.Generic;
  using System.Xml.Linq;

  /// <summary>
  /// A sample the user chose; the host reads it back through the reader with FileName and
  /// Parameters.
  /// </summary>
  public interface ISampleSelectedForImport
  {
    string Name { get; }

    string FileName { get; }

    string FileNameTag { get; }

    byte[] Parameters { get; }

    bool IsDataBinned { get; }

    bool AreBinsQuadTime { get; }
  }

  public interface ISampleMetaData
  {
    string Title { get; }

    string Value { get; }
  }

  public interface IRecordPluginUsageData
  {
    void RecordAction(IRecordPluginUserAction action);
  }

  public interface IRecordPluginUserAction
  {
    string Name { get; }

    TimeSpan? TimeTaken { get; }

    IEnumerable<XAttribute> Attributes { get; }
  }

  public interface IReportPluginExceptions
  {
    void ReportException(Exception exception, string summary, string details);
  }

  /// <summary>
  /// Whether background processing can run for a sample, and why not when it cannot.
  /// </summary>
  public sealed class BackgroundProcessingAvailability
  {
    private BackgroundProcessingAvailability(bool isAvailable, string message)
    {
      IsAvailable = isAvailable;
      Message = message;
    }

    public bool IsAvailable { get; }

    public string Message { get; }

    public static BackgroundProcessingAvailability Available()
    {
      return new BackgroundProcessingAvailability(true, null);
    }

    public static BackgroundProcessingAvailability NotAvailable(string message)
    {
      return new BackgroundProcessingAvailability(false, message);
    }
  }
}
