using System;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;


namespace Talrelor.Uep.PackageHandling
{
    /// <summary>
    /// A stream that allows a user to write to a package file in the Stream format
    /// </summary>
    internal class PackageFileWriteStream : Stream
    {
        /// <summary>
        /// Stream closed event, triggered when the stream is closed
        /// </summary>
        public event Action<PackageFileWriteStream> StreamClosed;

        /// <summary>
        /// Hash algorithm used to hash the input data to this stream
        /// </summary>
        private HashAlgorithm hashAlgorithm = null;

        /// <summary>
        /// File entry associated with this stream
        /// </summary>
        private FileEntry fileEntry = null;

        /// <summary>
        /// Underlying stream
        /// </summary>
        private Stream mainStream = null;

        /// <summary>
        /// Indicates whether this stream has been closed
        /// </summary>
        private bool isClosed = false;

        /// <summary>
        /// Indicates the length of the data we have written to this stream
        /// </summary>
        private long length = 0;

        /// <summary>
        /// Constructs a new package file write stream
        /// </summary>
        /// <param name="mainStream">Underlying stream to write to</param>
        /// <param name="fileEntry">File entry associated with this stream</param>
        public PackageFileWriteStream(Stream mainStream, FileEntry fileEntry)
            : base()
        {
            this.fileEntry = fileEntry;
            this.mainStream = mainStream;

            hashAlgorithm = new SHA1CryptoServiceProvider();
            hashAlgorithm.Initialize();
        }

        #region Stream Overloads
        /// <summary>
        /// When writing is completed, this should be called to close the stream
        /// </summary>
        public override void Close()
        {
            // Close may be called more than once, for example by Dispose after an explicit Close;
            // later calls return here, so the hash is finished only once and StreamClosed is
            // raised only once.
            if (isClosed)
            {
                return;
            }

            // Size counts only the bytes passed through Write, not the length of the underlying
            // stream. The underlying stream is not closed here, so its caller still owns it.
            fileEntry.Size = length;

            // Finishing with an empty final block completes the SHA-1 so that Hash can be read. If
            // nothing was written, this is the hash of empty input.
            hashAlgorithm.TransformFinalBlock(new byte[] { }, 0, 0);
            // A 20-byte SHA-1 hash becomes a 28-character Base64 string.
            string sha1Sum = Convert.ToBase64String(hashAlgorithm.Hash, Base64FormattingOptions.None);

            // Update the file entry
            fileEntry.SHA1Hash = sha1Sum;

            hashAlgorithm.Dispose();
            // The flag is set before the event is raised, so a handler that calls Close again
            // returns early.
            isClosed = true;
            if (StreamClosed != null)
                StreamClosed(this);
        }

        /// <summary>
        /// Package files writes cannot be read from
        /// </summary>
        public override bool CanRead
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Seeking not supported
        /// </summary>
        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Can only write
        /// </summary>
        public override bool CanWrite
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Each Write passes data straight to the underlying stream, and this Flush does not
        /// forward to it.
        /// </summary>
        public override void Flush()
        {
        }

        /// <summary>
        /// Length indicates the number of bytes written to this stream
        /// </summary>
        public override long Length
        {
            get
            {
                return length;
            }
        }

        /// <summary>
        /// Position is unsupported because CanSeek is false. Use Length to get the byte count.
        /// </summary>
        public override long Position
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Read not allowed in the write stream
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new IOException("Read not allowed in Write Stream");
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Writes some bytes to the stream, and updates our running hash
        /// </summary>
        /// <param name="buffer">Byte buffer to write</param>
        /// <param name="offset">Offset at which to begin writing from the buffer</param> 
        /// <param name="count">Number of bytes to write</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // After Close the hash object is disposed and the entry already holds its final size
            // and hash, so further writes are rejected.
            if (isClosed)
            {
                throw new IOException("The stream has already been closed"); 
            }

            // The hash and the length follow exactly the bytes handed to the underlying stream, in
            // the same order.
            hashAlgorithm.TransformBlock(buffer, offset, count, null, 0);
            mainStream.Write(buffer, offset, count);
            length += count;
        } 
        #endregion
    }
}
