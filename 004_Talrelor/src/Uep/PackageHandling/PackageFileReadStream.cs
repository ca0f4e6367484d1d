/*
 * Exposes one file inside a package as a forward-only read stream limited to that file's byte
 * range, hashing with SHA-1 every byte handed to the caller. Position is measured from the entry's
 * StartPosition in the underlying stream, and Read never returns bytes past StartPosition plus
 * Size. Close finishes the hash, closes the underlying stream, compares the hash with the entry's
 * SHA1Hash when the whole file was read, and then raises StreamClosed. Seeking, writing and
 * setting the length are not supported.
 */
namespace Talrelor.Uep.PackageHandling
{
    using System;
    using System.IO;
    using System.Security.Cryptography;

    /// <summary>
    /// Provides a read only stream for a given file entry
    /// </summary>
    /// <status>Reviewed 18 MAY, 2012</status>
    internal class PackageFileReadStream : Stream
    {
        /// <summary>
        /// Information about the file being read
        /// </summary>
        private FileEntry fileEntry;

        /// <summary>
        /// Provides hash algorithm on the stream
        /// </summary>
        private HashAlgorithm hashAlgorithm = null;

        /// <summary>
        /// The main Stream that is feeding data into this stream
        /// </summary>
        private Stream mainStream = null;

        /// <summary>
        /// The position beyond which no more requests should be issued
        /// </summary>
        private long endPosition = 0;

        /// <summary>
        /// Tracks the total number of bytes read using the Read calls
        /// </summary>
        private long totalReadBytes = 0;

        /// <summary>
        /// Indicates whether this stream has been closed
        /// </summary>
        private bool isClosed = false;

        /// <summary>
        /// Raised when the stream is closed
        /// </summary>
        public event Action<PackageFileReadStream> StreamClosed;

        /// <summary>
        /// Creates an instance that reads from the given Stream
        /// </summary>
        /// <param name="mainStream">The main stream that is to be read</param>
        /// <param name="fileEntry">Information about the file to be read</param>
        public PackageFileReadStream(Stream mainStream, FileEntry fileEntry)
        {
            // The given stream is taken over from here on: it is moved to the entry start, and
            // Close closes it.
            this.mainStream = mainStream;
            this.fileEntry = fileEntry;
            this.endPosition = fileEntry.StartPosition + fileEntry.Size - 1;
            if (mainStream.Position != fileEntry.StartPosition)
            {
                mainStream.Seek(fileEntry.StartPosition, SeekOrigin.Begin);
            }

            // The hash is fed piece by piece in Read and finalized once in Close.
            this.hashAlgorithm = new SHA1CryptoServiceProvider();
            this.hashAlgorithm.Initialize();
        }

        /// <summary>
        /// Creates an instance that reads from the given file
        /// </summary>
        /// <param name="mainFileName">Name of the package file that is to be read</param>
        /// <param name="fileEntry">Information about the file to be read</param>
        public PackageFileReadStream(string mainFileName, FileEntry fileEntry)
        {
            // Opens a separate handle with read sharing, so each instance reads independently of
            // other streams on the same package.
            this.mainStream = File.Open(mainFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            this.fileEntry = fileEntry;
            this.endPosition = fileEntry.StartPosition + fileEntry.Size - 1;
            if (mainStream.Position != fileEntry.StartPosition)
            {
                mainStream.Seek(fileEntry.StartPosition, SeekOrigin.Begin);
            }

            this.hashAlgorithm = new SHA1CryptoServiceProvider();
            this.hashAlgorithm.Initialize();
        }

        /// <summary>
        /// Overrides the CanRead property. Always returns true
        /// </summary>
        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Overrides the CanSeek property. Always returns false
        /// </summary>
        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Overrides the CanWrite property. Always returns false
        /// </summary>
        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Closes the streams and confirms that all the read bytes
        /// resulted in the same hash as noted in the index
        /// </summary>
        public override void Close()
        {
            // Repeated calls return at once, so the hash is finalized and StreamClosed is raised
            // only once.
            if (this.isClosed)
            {
                return;
            }

            this.isClosed = true;
            // TransformFinalBlock with an empty array completes the hash over everything already
            // passed to TransformBlock.
            hashAlgorithm.TransformFinalBlock(new byte[0], 0, 0);
            string hash = Convert.ToBase64String(hashAlgorithm.Hash, Base64FormattingOptions.None);
            hashAlgorithm.Dispose();
            // The underlying stream is closed before the comparison, so it is released even when
            // the check throws.
            this.mainStream.Close();

            // A partly read file skips the check; with Size 10 and only 6 bytes read, no exception
            // is thrown. On a mismatch the exception is thrown before StreamClosed is raised.
            if (this.totalReadBytes == this.fileEntry.Size)
            {
                if (this.fileEntry.SHA1Hash != hash)
                {
                    throw new InvalidHashValueException(string.Format("Hash values don't match when reading the file '{0}'. Expected SHA Hash={1}. Calculated SHA1 Hash={2}", this.fileEntry.FileName, this.fileEntry.SHA1Hash, hash));
                }
            }

            if (this.StreamClosed != null)
                this.StreamClosed(this);
        }

        /// <summary>
        /// Overrides the flush call
        /// </summary>
        public override void Flush()
        {
        }

        /// <summary>
        /// Gets the length of this stream
        /// </summary>
        public override long Length
        {
            get 
            {
                // The entry's size, independent of the package file's length.
                return this.fileEntry.Size;
            }
        }

        /// <summary>
        /// Gets the current position of this stream. Setting it is not supported
        /// </summary>
        public override long Position
        {
            get
            {
                // Relative to the file's start: with StartPosition 500 and the underlying stream
                // at 503, Position is 3.
                return this.mainStream.Position - this.fileEntry.StartPosition;
            }

            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Overrides the Read call. Intecepts the return bytes and passes
        /// them to the HashAlgorithm implementation to compute 
        /// </summary>
        /// <param name="buffer">Output buffer to store the data read</param>
        /// <param name="offset">Offset within the output buffer</param>
        /// <param name="count">Number of bytes to read</param>
        /// <returns>Number of bytes actually read</returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (this.isClosed)
            {
                throw new IOException("The stream has already been closed.");
            }

            int bytesRead = 0;
            // With Size 10 at Position 8, a request for 4 gives 12, which is not below 10, so only
            // the 2 remaining bytes are requested. At Position 10 zero bytes are requested and
            // Read returns 0, which ends the stream for the caller.
            if (this.Position + count < this.Length)
            {
                bytesRead = this.mainStream.Read(buffer, offset, count);
            }
            else
            {
                long bytesLeft = this.Length - this.Position;
                bytesRead = this.mainStream.Read(buffer, offset, (int)bytesLeft);
            }
            
            // Only the bytes actually returned are hashed and counted, since the underlying read
            // may deliver fewer than were asked for.
            this.hashAlgorithm.TransformBlock(buffer, offset, bytesRead, null, 0);
            this.totalReadBytes += bytesRead;
            return bytesRead;
        }

        /// <summary>
        /// Overrides the Seek call. Not supported
        /// as this Stream is Read Only
        /// </summary>
        /// <param name="offset">Offset to seek</param>
        /// <param name="origin">Origin of the seek operation</param>
        /// <returns>Nothing</returns>
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Overrides the SetLength call. Not supported
        /// as this file is Read Only
        /// </summary>
        /// <param name="value">Length to set</param>
        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Overrides the Write call. Always throws IOException
        /// since this stream is read only
        /// </summary>
        /// <param name="buffer">Input buffer containing the data to write</param>
        /// <param name="offset">Offset within the buffer</param>
        /// <param name="count">Number of bytes from the input buffer to write</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new IOException("Write not supported in Read Stream");
        }
    }
}
