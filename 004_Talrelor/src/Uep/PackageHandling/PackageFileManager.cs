/*
 * Opens an existing package file for reading, checks its header, and loads the index stored at the
 * end of the file so that contained files can be looked up and read. The constructor verifies the
 * header, reads the validation block from the tail, hash-checks the index bytes against it and
 * builds a PackageFileIndex. ReadFile hands out a PackageFileReadStream that opens its own handle
 * on the package, so the handle held here serves only the opening steps and is released by Close.
 * VerifyAllFiles reads every file to its end so that each read stream checks its hash on close.
 * StopVerification cancels it from another thread.
 */
namespace Talrelor.Uep.PackageHandling
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using System.Xml.Serialization;

    /// <summary>
    /// Provides a unified view of folders and files contains within a .sca file.
    /// </summary>
    /// <status>Reviewed 18 MAY, 2012</status>
    internal class PackageFileManager : IPackageFile
    {        
        /// <summary>
        /// The FormatID to be checked during validation. This identifies
        /// the TALRELOR Package file as a native format
        /// </summary>
        private const string formatID = "BA9CFE566B394295B4EECCBB044628A1";

        /// <summary>
        /// Track whether the file entries are being verified, or they are already verified
        /// </summary>
        private bool isVerifying = false;

        /// <summary>
        /// The name of the package file that is managed by this instance
        /// </summary>
        private string myFileName = string.Empty;

        /// <summary>
        /// Stream to handle the input / output of the package file
        /// </summary>
        private FileStream fileStream = null;

        /// <summary>
        /// Specifies whether the package opening mode is ReadOnly
        /// </summary>
        private bool isReadOnly = false;

        /// <summary>
        /// The index object for the package. All files should be added to it
        /// after they were written into the package.
        /// </summary>
        private PackageFileIndex index = null;

        /// <summary>
        /// Indicates whether package is being written to
        /// </summary>
        private bool isWriting = false;

        /// <summary>
        /// Indicates whether the verification has been cancelled
        /// </summary>
        private bool isVerificationCancelled = false;

        /// <summary>
        /// Creates or Opens new .sca file with the given file name.
        /// </summary>
        /// <param name="fileName">FileName of the .sca file to create of open.</param>
        /// <param name="readOnly">Flag to specify whether the package should be opened in ReadOnly mode</param>
        public PackageFileManager(string fileName, bool readOnly)
        {
            this.isReadOnly = readOnly;
            bool fileExists = File.Exists(fileName);
            if (!fileExists)
            {
                throw new IOException(string.Format("File '{0}' not found", fileName));
            }

            // The package is always opened for reading with read sharing, whatever readOnly says,
            // so other readers can open it at the same time.
            this.fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            this.myFileName = fileName;
            // The header is checked before ReadIndex walks the tail layout. If either step throws,
            // the handle is closed before the exception is rethrown, so a failed open leaves no
            // file locked.
            try
            {
                this.VerifyHeader();
                this.ReadIndex();
            }
            catch (Exception)
            {
                this.fileStream.Close();
                this.fileStream.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Verifies if a given file is a valid TALRELOR Package (.sca) file.
        /// </summary>
        private void VerifyHeader()
        {
            // The header is a fixed 100-byte block: the signature at the start and a 32-character
            // format identifier at character 30, both read as ASCII.
            if (this.fileStream.Length < 100)
            {
                throw new IOException("File length < 100. This is not a WATERSPACKAGE format");
            }

            byte[] buffer = new byte[100];
            this.fileStream.Read(buffer, 0, 100);

            string text = Encoding.ASCII.GetString(buffer);
            if (!text.StartsWith("WATERSPACKAGE"))
            {
                throw new IOException("'WATERSPACKAGE' not found at the beginning of the file. This is not a WATERSPACKAGE format");
            }

            // Characters 30 to 61 must equal formatID exactly, and the comparison is
            // case-sensitive.
            string format = text.Substring(30, 32);
            if (format != formatID)
            {
                throw new IOException(string.Format("Found FormatID '{0}' while expecting '{1}'. This is not a supported WATERSPACKAGE format", format, formatID));
            }
        }

        /// <summary>
        /// Event triggered when a writeable stream is finished writing
        /// the file to the package
        /// </summary>
        /// <param name="stream">The stream which was writing</param>
        private void writeStream_StreamClosed(PackageFileWriteStream stream)
        {
            // Unsubscribing first keeps a second close of the same stream from adding its length
            // twice. Clearing isWriting lets ReadFile work again.
            stream.StreamClosed -= this.writeStream_StreamClosed;
            this.TotalFilesLengthSum += stream.Length;
            stream.Dispose();
            this.isWriting = false;
        }

        /// <summary>
        /// Opens an existing file and returns the contents as an IO Stream
        /// </summary>
        /// <param name="fileName">Name of the file to open</param>
        /// <returns>Stream to read the file</returns>
        public Stream ReadFile(string fileName)
        {
            if (this.isWriting)
            {
                throw new IOException("A file has already been opened for write access. Parallel reads are not supported");
            }

            FileEntry fileEntry = this.index.GetFileEntry(fileName);
            // Each read stream opens its own handle on the package by file name. So several read
            // streams can be open at once, and none of them moves this instance's fileStream.
            PackageFileReadStream readStream = new PackageFileReadStream(this.myFileName, fileEntry);
            readStream.StreamClosed += this.readStream_StreamClosed;
            return readStream;
        }

        /// <summary>
        /// Event handler attached to notify when a read stream is closed
        /// </summary>
        /// <param name="stream">The stream that is being closed</param>
        private void readStream_StreamClosed(PackageFileReadStream stream)
        {
            // PackageFileReadStream.Close returns at once when it has already run, so this second
            // Close from inside its own StreamClosed event does nothing.
            stream.Close();
        }

        /// <summary>
        /// Flushes the remaining bytes if any are left to be written. Closes the main file stream
        /// before returning. This should be the last instruction when done using this instance.
        /// </summary>
        public void Close()
        {
            // Read streams already handed out keep their own handles and remain usable after this.
            this.fileStream.Close();
            this.fileStream.Dispose();
        }

        /// <summary>
        /// Opens the given file and reads its index
        /// </summary>
        private void ReadIndex()
        {
            // The package ends with the index bytes, a 4-byte index length, the validation XML and
            // a 4-byte validation length. In a 10000-byte file with a 200-byte validation block,
            // the index length is read at 10000 - 4 - 204 = 9792. An index length of 500 then
            // places the index at bytes 9292 through 9791.
            ValidationInfo validationInfo = this.ReadValidationInfo();

            // We assume below that the index length is constant across versions
            this.fileStream.Seek(this.fileStream.Length - 4 - (validationInfo.ValidationInfoBufferLength + 4), SeekOrigin.Begin);
            byte[] lengthBuffer = new byte[4];
            this.fileStream.Read(lengthBuffer, 0, 4);
            // Lengths are decoded with BitConverter, that is, in the machine's byte order.
            int indexLength = BitConverter.ToInt32(lengthBuffer, 0);
            this.fileStream.Seek(this.fileStream.Length - indexLength - 4 - (validationInfo.ValidationInfoBufferLength + 4), SeekOrigin.Begin);

            byte[] indexBuffer = new byte[indexLength];
            this.fileStream.Read(indexBuffer, 0, indexLength);

            // The raw bytes are validated before deserializing, so a corrupted index fails with
            // InvalidHashValueException instead of an XML error.
            ValidateIndex(indexBuffer, validationInfo);
            this.index = new PackageFileIndex(indexBuffer);
            // The manager's total starts from the index and is increased by
            // writeStream_StreamClosed.
            this.TotalFilesLengthSum = this.index.TotalFilesLengthSum;
        }

        /// <summary>
        /// Validates the index sha1 hash with the value found in the validation info block
        /// </summary>
        /// <param name="indexBuffer">Index buffer to validate</param>
        /// <param name="validationInfo">Validation info block</param>
        internal static void ValidateIndex(byte[] indexBuffer, ValidationInfo validationInfo)
        {
            // Two checks must both pass. First, the Base64 SHA-1 of the index bytes must equal
            // SHA1HashOfIndex. Second, encrypting that stored hash with Crypto's built-in key must
            // reproduce EncryptedSHA1HashOfIndex, which works because Crypto.Encrypt always
            // returns the same text for the same input.
            HashAlgorithm sha1 = new SHA1CryptoServiceProvider();
            sha1.Initialize();
            sha1.TransformFinalBlock(indexBuffer, 0, indexBuffer.Length);
            string sha1HashFound = Convert.ToBase64String(sha1.Hash);
            sha1.Dispose();

            if (sha1HashFound != validationInfo.SHA1HashOfIndex)
            {
                throw new InvalidHashValueException(string.Format("The index is corrupt. Expected SHA1 hash: {0}, Calculated SHA1 hash: {1}", validationInfo.SHA1HashOfIndex, sha1HashFound));
            }

            string hashFound = Crypto.Encrypt(validationInfo.SHA1HashOfIndex);
            if (hashFound != validationInfo.EncryptedSHA1HashOfIndex)
            {
                throw new InvalidHashValueException("Encrpyted hash of the index does not match the value found in the file");
            }
        }

        /// <summary>
        /// Opens the given file and reads the ValidationInfo block
        /// </summary>
        private ValidationInfo ReadValidationInfo()
        {
            // The last 4 bytes give the validation block length, and the block sits immediately
            // before them.
            this.fileStream.Seek(this.fileStream.Length - sizeof(int), SeekOrigin.Begin);
            byte[] lengthBuffer = new byte[sizeof(int)];
            this.fileStream.Read(lengthBuffer, 0, sizeof(int));
            int length = BitConverter.ToInt32(lengthBuffer, 0);
            byte[] buffer = new byte[length];
            this.fileStream.Seek(this.fileStream.Length - length - sizeof(int), SeekOrigin.Begin);
            this.fileStream.Read(buffer, 0, length);
            XmlSerializer serializer = new XmlSerializer(typeof(ValidationInfo));
            using (MemoryStream stream = new MemoryStream(buffer))
            {
                object validationInfo = serializer.Deserialize(stream);
                ValidationInfo validationInfoFile = validationInfo as ValidationInfo;
                // The length is stored on the object so that ReadIndex can step past the block and
                // its length field to reach the index.
                validationInfoFile.ValidationInfoBufferLength = length;
                return validationInfoFile;
            }
        }

        /// <summary>
        /// Determines if the package file contains the given file
        /// </summary>
        /// <param name="fileName">Name of the file to look for</param>
        /// <returns>True if the package file contains the given file</returns>
        public bool Contains(string fileName)
        {
            bool containsFile = this.index.Contains(fileName);
            return containsFile;
        }

        /// <summary>
        /// Enumerates all the file names in the package
        /// </summary>
        /// <returns>All the file names in the package</returns>
        public IEnumerable<string> GetAllFileNames()
        {
            return this.index.GetAllFileNames();
        }

        /// <summary>
        /// Enumerates all the file entries in the package
        /// </summary>
        /// <returns>All FileEntry objects in the package</returns>
        public IEnumerable<FileEntry> GetAllFileEntries()
        {
            return this.index.GetAllFileEntries();
        }

        /// <summary>
        /// Gets the total length of all the files within this package
        /// </summary>
        public long TotalFilesLengthSum
        {
            get;
            private set;
        }

        /// <summary>
        /// Verifies all the files in this package for data corruption. Callback
        /// allows the caller to report the progress to the user
        /// </summary>
        /// <param name="progressCallback">Callback invoked for progress reporting</param>
        public void VerifyAllFiles(VerificationProgressHandler progressCallback = null)
        {
            // Both flags are reset at the start, so a cancel requested before this call is
            // forgotten. StopVerification waits on isVerifying, which the finally block clears
            // even when a hash mismatch throws.
            this.isVerificationCancelled = false;
            this.isVerifying = true;
            byte[] buffer = new byte[4 * 1024 * 1024]; // 4MB reads to verify the data
            long bytesVerified = 0;
            try
            {
                foreach (string fileName in this.GetAllFileNames())
                {
                    if (this.isVerificationCancelled)
                    {
                        break;
                    }

                    // Disposing the stream closes it, and PackageFileReadStream compares its hash
                    // only when every byte was read. A file read to its end with wrong content
                    // therefore throws InvalidHashValueException and ends verification, while a
                    // file cut short by cancellation is not checked.
                    using (Stream stream = this.ReadFile(fileName))
                    {
                        int bytesRead = 0;
                        // The read happens before the cancel flag is tested, so one more chunk may
                        // be read after cancellation. progressCallback receives the running total
                        // across all files, for example 4194304 after the first full chunk, not a
                        // per-file count.
                        while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0 && !this.isVerificationCancelled)
                        {
                            bytesVerified += bytesRead;
                            if (progressCallback != null)
                            {
                                progressCallback(bytesVerified);
                            }
                        }
                    }
                }
            }
            finally
            {
                this.isVerifying = false;
            }
        }

        /// <summary>
        /// Stops the verification process from progressing
        /// </summary>
        public void StopVerification()
        {
            // Blocks until VerifyAllFiles finishes, polling every 50 ms. It must be called from
            // another thread, since a call from inside progressCallback would wait on a flag that
            // clears only after the callback returns. With no verification running, it returns at
            // once.
            this.isVerificationCancelled = true;

            // Wait for verification to stop
            while (this.isVerifying)
            {
                Thread.Sleep(50);
            }
        }
    }
}
