namespace UnifiReader
{
  using System;
  using System.Runtime.Serialization;
  using Properties;

  /// <summary>
  /// An exception thrown when retrieving data from an accurate mass channel reader.
  /// </summary>
  [Serializable]
  public sealed class AccurateMassChannelReaderException : Exception
  {
    /// <summary>
    /// The status code of this error.
    /// </summary>
    private readonly int status;

    /// <summary>
    /// Initializes a new instance of the <see cref="AccurateMassChannelReaderException"/> class.
    /// </summary>
    /// <param name="status">The status.</param>
    public AccurateMassChannelReaderException(int status)
      : base(GetMessage(status))
    {
      // Kept so handlers can branch on the code rather than on the localized message.
      this.status = status;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AccurateMassChannelReaderException"/> class.
    /// </summary>
    /// <param name="info">The serialization info.</param>
    /// <param name="context">The context.</param>
    private AccurateMassChannelReaderException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      // The key must match the one written in GetObjectData, or deserialization fails.
      this.status = info.GetInt32("status");
    }

    /// <summary>
    /// Gets the status.
    /// </summary>
    /// <value>
    /// The status.
    /// </value>
    public int Status
    {
      get
      {
        return status;
      }
    }

    /// <summary>
    /// When overridden in a derived class, sets the <see
    /// cref="T:System.Runtime.Serialization.SerializationInfo" /> with information about the exception.
    /// </summary>
    /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
    /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext" /> that contains contextual information about the source or destination.</param>
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      // The base state is written first so message and stack survive alongside the status.
      base.GetObjectData(info, context);
      info.AddValue("status", this.status);
    }

    /// <summary>
    /// Gets the message.
    /// </summary>
    /// <param name="status">The status.</param>
    /// <returns>The message.</returns>
    private static string GetMessage(int status)
    {
      // Code 11 has its own message. Every other code uses a generic message that includes the
      // number, formatted in the current culture.
      if (status == 11)
      {
        return Resources.AccurateMassChannelReaderExceptionMessageForStatusCode11;
      }

      return string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.AccurateMassChannelReaderExceptionMessageForAnyStatusCode, status);
    }
  }
}
