/*
 * Encrypts UTF-8 strings with AES under a key fixed at construction and returns base64 text, and
 * reverses that in Decrypt. Encrypt writes the IV the provider generates, unencrypted, ahead of
 * the ciphertext. Decrypt reads those first 16 bytes back as the IV and decrypts the rest. Both
 * paths build their Aes instance through CreateAesProvider, so they share the same key and block
 * size.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Nonlinear.Encryption
{
    /// <summary>
    /// Simple symmetrical message encryptor (AES)
    /// </summary>
    public class SymmetricEncryptor
    {
        private readonly byte[] key;
        private static readonly Encoding encoding = Encoding.UTF8;
        private static readonly int[] validKeyLengthBits = new int[] { 128, 192, 256 };
        private const int blockSize = 128;
        private const int ivLength = 16;
        /// <summary>
        /// With the default padding even an empty plaintext yields one 16-byte block, so valid
        /// input is at least 16 + 16 bytes.
        /// </summary>
        private const int minCiphertextBytes = 32; // IV + 1 block of ciphertext

        public SymmetricEncryptor(string base64Key)
        {
            key = Convert.FromBase64String(base64Key);
            // A base64 key decoding to 32 bytes gives 256 bits and passes; 20 bytes gives 160 and
            // throws.
            if (!validKeyLengthBits.Contains(key.Length * 8))
            {
                throw new ArgumentOutOfRangeException("base64Key", "Invalid key length (must be either 128, 192 or 256 bits)");
            }
        }

		/// <summary>
		/// Encrypt the specified toEncrypt.
		/// </summary>
		/// <returns>The encrypt.</returns>
		/// <param name="toEncrypt">To encrypt.</param>
        public string Encrypt(string toEncrypt)
        {
            var plainBytes = encoding.GetBytes(toEncrypt);
            using (var aes = CreateAesProvider())
            {
                using (var outputStream = new MemoryStream())
                {
                    using (var encryptor = aes.CreateEncryptor())
                    {
                        using (var cryptoStream = new CryptoStream(outputStream, encryptor, CryptoStreamMode.Write))
                        {
                            // The IV goes straight to outputStream, bypassing the cipher, and must
                            // come before any cryptoStream write so it leads the output.
                            outputStream.Write(aes.IV, 0, ivLength);
                            cryptoStream.Write(plainBytes, 0, plainBytes.Length);
                            // This pads and writes the last block; calling ToArray before it would
                            // drop that block.
                            cryptoStream.FlushFinalBlock();
                            return Convert.ToBase64String(outputStream.ToArray());
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Decrypt the specified toDecrypt.
		/// </summary>
		/// <returns>The decrypt.</returns>
		/// <param name="toDecrypt">To decrypt.</param>
        public string Decrypt(string toDecrypt)
        {
            var cipherTextWithIv = Convert.FromBase64String(toDecrypt);
            if (cipherTextWithIv.Length < minCiphertextBytes)
            {
                throw new ArgumentOutOfRangeException("toDecrypt", string.Format("Encrypted text was invalid (must be at least {0} bytes)", minCiphertextBytes));
            }

            using (var inputStream = new MemoryStream(cipherTextWithIv))
            {
                // ReadIV runs first and advances inputStream past the IV, so cryptoStream reads
                // only ciphertext.
                using (var aes = CreateAesProvider(iv: ReadIV(inputStream)))
                {
                    using (var decryptor = aes.CreateDecryptor())
                    {
                        using (var cryptoStream = new CryptoStream(inputStream, decryptor, CryptoStreamMode.Read))
                        {
                            using (var reader = new StreamReader(cryptoStream, encoding))
                            {
                                return reader.ReadToEnd();
                            }
                        }
                    }
                }
            }
        }

        private static byte[] ReadIV(Stream stream)
        {
            var iv = new byte[ivLength];
            // The length check in Decrypt guarantees the memory stream holds these 16 bytes.
            stream.Read(iv, 0, ivLength);
            return iv;
        }

        private Aes CreateAesProvider(byte[] iv = null)
        {
            var aes = Aes.Create();
            if (aes == null)
            {
                throw new NotSupportedException("Aes encryption not supported on this system.");
            }
            aes.Key = key;
            aes.BlockSize = blockSize;
            // Encrypt passes no IV and keeps the one the provider generated; Decrypt supplies the
            // stored one.
            if (iv != null)
            {
                aes.IV = iv;
            }
            return aes;
        }
    }
}
