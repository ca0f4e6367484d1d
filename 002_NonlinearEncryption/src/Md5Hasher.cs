using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto.Digests;

namespace Nonlinear.Encryption
{
    /// <summary>
    /// Simple hasher class that represents an Md5 hash function
    /// </summary>
    public class Md5Hasher
    {
        private readonly MD5Digest digest = new MD5Digest();

        /// <summary>
        /// Update the specified bytes
        /// </summary>
        /// <param name="bytes">Bytes.</param>
        /// <param name="length">Length.</param>
        public void Update(byte[] bytes, int? length = null)
        {
            // A null length hashes the whole array; a given length hashes only the first bytes,
            // which the stream loop relies on for a partly filled buffer.
            digest.BlockUpdate(bytes, 0, length ?? bytes.Length);
        }

        /// <summary>
        /// Finalize and get hash.
        /// </summary>
        /// <returns>The hash.</returns>
        public byte[] FinalizeAndGetHash()
        {
            // MD5 digests are 16 bytes, so this array is always 16 long. DoFinal also resets the
            // digest, so the same instance can start a new hash afterwards.
            byte[] hash = new byte[digest.GetDigestSize()];
            digest.DoFinal(hash, 0);
            return hash;
        }

        /// <summary>
        /// Hash the specified string.
        /// </summary>
        /// <param name="theString">The string.</param>
        public static byte[] HashString(string theString)
        {
            return HashBytes(Encoding.UTF8.GetBytes(theString));
        }

        /// <summary>
        /// Hash the specified byte.
        /// </summary>
        /// <param name="bytes">Bytes.</param>
        public static byte[] HashBytes(byte[] bytes)
        {
            var hasher = new Md5Hasher();
            hasher.Update(bytes);
            return hasher.FinalizeAndGetHash();
        }

        /// <summary>
        /// Hash the specified stream.
        /// </summary>
        /// <param name="stream">Stream.</param>
        public static byte[] HashStream(Stream stream)
        {
            try
            {
                // If the platform MD5 fails with a TargetInvocationException, the stream is hashed
                // again by the managed digest. That retry reads from wherever the stream now
                // stands, so it only gives the full hash if nothing was consumed.
                return HashStreamWithDotNetImplementation(stream);
            }
            catch (TargetInvocationException)
            {
                return HashStreamWithBouncyCastleImplementation(stream);
            }
        }

        public static byte[] HashStreamWithDotNetImplementation(Stream stream)
        {
            using (var md5 = MD5.Create())
            {
                md5.ComputeHash(stream);
                // Hash is read after ComputeHash and before disposal, when it still holds the
                // result.
                return md5.Hash;
            }
        }

        /// <summary>
        /// Hashs the stream with bouncy castle implementation.
        /// </summary>
        /// <returns>The stream with bouncy castle implementation.</returns>
        /// <param name="stream">Stream.</param>
        public static byte[] HashStreamWithBouncyCastleImplementation(Stream stream)
        {
            var hasher = new Md5Hasher();
            byte[] buffer = new byte[4096];
            int numberOfBytesRead;
            // Read may return fewer bytes than asked before the end, and zero only at the end.
            while ((numberOfBytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                hasher.Update(buffer, numberOfBytesRead);
            }
            return hasher.FinalizeAndGetHash();
        }

        /// <summary>
        /// Return a hex representation of the specified bytes.
        /// </summary>
        /// <returns>The representation.</returns>
        /// <param name="bytes">Bytes.</param>
        public static string HexRepresentation(byte[] bytes)
        {
            var builder = new StringBuilder();
            foreach (var b in bytes)
            {
                // "X2" gives two uppercase hex digits per byte, so 16 bytes become 32 characters,
                // e.g. 0x0A becomes "0A".
                builder.Append(b.ToString("X2"));
            }
            return builder.ToString();
        }
    }
}
