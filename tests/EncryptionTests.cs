/*
 * Checks the MD5 helpers and the symmetric encryptor. The hash tests compare the string extension,
 * the byte and stream hashes and two stream implementations against one another and against a
 * fixed digest. The encryption tests check that decrypting returns the plain text, that encrypting
 * twice gives different cipher texts, and that a key of the wrong length or a cipher text that is
 * too short is rejected with ArgumentOutOfRangeException.
 */
using System;
using System.IO;
using System.Text;
using Nonlinear.Encryption;
using Xunit;

namespace Tests
{
    public class EncryptionTests
    {
        [Fact]
        public void Md5OfKnownTextMatchesPublishedDigest()
        {
            // Both routes must give the same uppercase hexadecimal digest for the same UTF-8
            // bytes.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", "abc".ToMd5Hash());
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Md5Hasher.HexRepresentation(Md5Hasher.HashBytes(Encoding.UTF8.GetBytes("abc"))));
        }

        [Fact]
        public void BothStreamHashesAgree()
        {
            var data = new byte[10000];
            // A fixed seed makes the 10000 bytes the same on every run.
            new Random(1).NextBytes(data);
            var dotNet = Md5Hasher.HashStreamWithDotNetImplementation(new MemoryStream(data));
            var bouncy = Md5Hasher.HashStreamWithBouncyCastleImplementation(new MemoryStream(data));
            Assert.Equal(dotNet, bouncy);
            // Hashing the array at once and hashing it as a stream must agree.
            Assert.Equal(Md5Hasher.HashBytes(data), Md5Hasher.HashStream(new MemoryStream(data)));
        }

        [Fact]
        public void EncryptionRoundTrips()
        {
            var encryptor = new SymmetricEncryptor(Convert.ToBase64String(new byte[32]));
            var first = encryptor.Encrypt("a secret text");
            // Encrypting the same text twice must not give the same cipher text, so Encrypt is not
            // deterministic, yet either result decrypts.
            Assert.NotEqual(first, encryptor.Encrypt("a secret text"));
            Assert.Equal("a secret text", encryptor.Decrypt(first));
        }

        [Fact]
        public void BadKeyOrShortCipherTextThrows()
        {
            // A 20-byte key is refused, while the 16- and 32-byte keys in these tests are
            // accepted.
            Assert.Throws<ArgumentOutOfRangeException>(() => new SymmetricEncryptor(Convert.ToBase64String(new byte[20])));
            var encryptor = new SymmetricEncryptor(Convert.ToBase64String(new byte[16]));
            // A 31-byte cipher text is too short to decrypt and is refused before any decryption.
            Assert.Throws<ArgumentOutOfRangeException>(() => encryptor.Decrypt(Convert.ToBase64String(new byte[31])));
        }
    }
}
