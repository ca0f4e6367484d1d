/*
 * Declares five serializable exception types for format, channel lookup, channel parsing, metadata
 * parsing and channel reading failures. Each adds no members and only forwards the usual four
 * constructors to Exception: none, a message, a message with an inner exception, and the
 * serialization form.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Talrelor.MSDataAccess
{
    	/// <summary>
		/// Unsupported Format Exception
		/// </summary>
		[Serializable]
		public class UnsupportedFormatException : Exception
		{
			#region Constructors

			public UnsupportedFormatException()
			{
			}

			public UnsupportedFormatException(string message)
				: base(message)
			{
			}

			/// <summary>
			/// Keeps the causing exception as InnerException so the original failure is not lost
			/// when one of these is rethrown.
			/// </summary>
			public UnsupportedFormatException(string message, Exception inner)
				: base(message, inner)
			{
			}

			/// <summary>
			/// Used when a serialized instance is rebuilt; together with the Serializable attribute
			/// it lets the exception cross serialization boundaries.
			/// </summary>
			protected UnsupportedFormatException(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
			}

			#endregion
		}

		/// <summary>
		/// Channel not found Exception
		/// </summary>
		[Serializable]
		public class ChannelNotFoundException : Exception
		{
			#region Constructors

			public ChannelNotFoundException()
			{
			}

			public ChannelNotFoundException(string message)
				: base(message)
			{
			}

			public ChannelNotFoundException(string message, Exception inner)
				: base(message, inner)
			{
			}

			protected ChannelNotFoundException(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
			}

			#endregion
		}

		/// <summary>
		/// Parsing channel Exception
		/// </summary>
		[Serializable]
		public class ChannelParseException : Exception
		{
			#region Constructors

			public ChannelParseException()
			{
			}

			public ChannelParseException(string message)
				: base(message)
			{
			}

			public ChannelParseException(string message, Exception inner)
				: base(message, inner)
			{
			}

			protected ChannelParseException(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
			}

			#endregion
		}

		/// <summary>
		/// MetaData Parsing Exception
		/// </summary>
		[Serializable]
		public class ChannelMetaDataParserException : Exception
		{
			#region Constructors

			public ChannelMetaDataParserException()
			{
			}

			public ChannelMetaDataParserException(string message)
				: base(message)
			{
			}

			public ChannelMetaDataParserException(string message, Exception inner)
				: base(message, inner)
			{
			}

			protected ChannelMetaDataParserException(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
			}
			#endregion
		}

		/// <summary>
		/// Channel Reader Exception
		/// </summary>
		[Serializable]
		public class ChannelReaderException : Exception
		{
			#region Constructors

			public ChannelReaderException()
			{
			}

			public ChannelReaderException(string message)
				: base(message)
			{
			}

			public ChannelReaderException(string message, Exception inner)
				: base(message, inner)
			{
			}

			protected ChannelReaderException(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
			}

			#endregion
		}

}
