/*
 * Encrypts and decrypts short strings with DES, converting ciphertext to and from Base64 text. The
 * key and initialization vector come from the SHA-1 hash of an 8-byte seed. That seed is either a
 * fixed one hashed once in the static constructor or a caller-supplied seed string hashed on every
 * call. Strings are encoded as ASCII when possible and as UTF-16 otherwise, with a byte order mark
 * written in the UTF-16 case so that decryption picks the right decoding. For a given seed the key
 * and vector never change, so equal input strings always give equal ciphertext, which lets callers
 * compare encrypted values directly.
 */
namespace Talrelor.Uep.PackageHandling
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Provides methods for encrypting and decrypting strings
    /// </summary>
    internal static class Crypto
    {
        /// <summary>
        /// The seed to be used
        /// </summary>
        private static byte[] seed = new byte[]
                                         {
                                             0, 0, 0, 0, 0, 0, 0, 0
                                         };

        /// <summary>
        /// The secret key computed using the seed
        /// </summary>
        private static byte[] secretKey;

        /// <summary>
        /// The initialization vector 
        /// </summary>
        private static byte[] iniVector;

        /// <summary>
        /// Initializes static members of the <see cref="Crypto"/> class. 
        /// Static initializers compute the keys once
        /// </summary>
        static Crypto()
        {
            // Runs once before the class is first used, so every overload without a seed shares
            // the same key and vector.
            Crypto.ComputeKeys(seed, out secretKey, out iniVector);
        }

        /// <summary>
        /// Compute the secret key and initialization vector using the given seed
        /// </summary>
        /// <param name="seed">The seed to use</param>
        /// <param name="secretKey">The computed secret Key</param>
        /// <param name="iniVector">The computed initialization vector</param>
        private static void ComputeKeys(byte[] seed, out byte[] secretKey, out byte[] iniVector)
        {
            // The seed-string overloads pass the ASCII bytes of the string, so a seed must be
            // exactly 8 characters long. Any other length throws before hashing.
            if (seed.Length != 8)
            {
                throw new ArgumentOutOfRangeException("Seed must be exactly 8 bytes");
            }

            byte[] hash = null;
            using (SHA1CryptoServiceProvider provider = new SHA1CryptoServiceProvider())
            {
                hash = provider.ComputeHash(seed);
            }

            // SHA-1 yields 20 bytes. Bytes 0 to 7 become the DES key, bytes 8 to 15 the vector,
            // and the last 4 are unused. index carries on from the first loop into the second,
            // which is why the vector is written at index minus seed.Length.
            secretKey = new byte[seed.Length];
            iniVector = new byte[seed.Length];
            int index = 0;
            for (; index < seed.Length; index++)
            {
                secretKey[index] = hash[index];
            }

            for (; index < seed.Length * 2; index++)
            {
                iniVector[index - seed.Length] = hash[index];
            }
        }

        /// <summary>
        /// Encrypt the given string using the DES algorithm (using internal computed secret keys)
        /// </summary>
        /// <param name="data">String to encrypt</param>
        /// <returns>Encrypted string</returns>
        public static string Encrypt(string data)
        {
            // Example: 'abc' is pure ASCII, so its 3 bytes, with no preamble, are padded to one
            // 8-byte DES block, which becomes 12 Base64 characters.
            Encoding encoding;
            byte[] bytes = GetBytes(data, out encoding);
            byte[] encryptedData = Encrypt(bytes, secretKey, iniVector, encoding);
            return Convert.ToBase64String(encryptedData);
        }

        /// <summary>
        /// Encrypt the given string using the DES algorithm using the given seed
        /// </summary>
        /// <param name="data">String to encrypt</param>
        /// <param name="seed">seed to use to encrypt the string</param>
        /// <returns>Encrypted string</returns>
        public static string Encrypt(string data, string seed)
        {
            byte[] secretKey, iniVector;
            // The keys are recomputed from the seed on every call and are never cached.
            Crypto.ComputeKeys(Encoding.ASCII.GetBytes(seed), out secretKey, out iniVector);
            Encoding encoding;
            byte[] bytes = GetBytes(data, out encoding);
            byte[] encryptedData = Encrypt(bytes, secretKey, iniVector, encoding);
            return Convert.ToBase64String(encryptedData);
        }

        /// <summary>
        /// Performs the Encrypt operation using the given secret key and initialization vector
        /// </summary>
        /// <param name="data">Data to encrypt</param>
        /// <param name="secretKey">The secret key</param>
        /// <param name="iniVector">The initialization vector</param>
        /// <param name="encoding">Encoding used to decide whether to store a preamble</param>
        /// <returns>Encrypted data</returns>
        private static byte[] Encrypt(byte[] data, byte[] secretKey, byte[] iniVector, Encoding encoding)
        {
            byte[] encrypted = null;
            using (DESCryptoServiceProvider crypto = new DESCryptoServiceProvider())
            {
                using (ICryptoTransform transform = crypto.CreateEncryptor(secretKey, iniVector))
                {
                    using (MemoryStream memoryStream = new MemoryStream(data.Length))
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write))
                        {
                            // The Preamble helps us to check if the current process decrypted the data correctly
                            // If the data is not unicode, we will not store a preamble in the output
                            if (encoding.IsSingleByte == false)
                            {
                                byte[] preamble = encoding.GetPreamble();
                                cryptoStream.Write(preamble, 0, preamble.Length);
                            }

                            cryptoStream.Write(data, 0, data.Length);
                            // FlushFinalBlock pads and writes the last block. Only after it does
                            // memoryStream.Position equal the full ciphertext length, so the array
                            // is sized from it and the stream is rewound to copy the bytes out.
                            cryptoStream.FlushFinalBlock();
                            encrypted = new byte[memoryStream.Position];
                            memoryStream.Position = 0;
                            memoryStream.Read(encrypted, 0, encrypted.Length);
                            cryptoStream.Close();
                        }

                        memoryStream.Close();
                    }
                }
            }

            return encrypted;
        }

        /// <summary>
        /// Converts the given string into an array of bytes using the most optimal encoding. The data is encoded
        /// using the DecoderExceptionFallback and EncoderExceptionFallback fallback mechanisms to ensure that
        /// no data would be lost in the conversion. If the fallback exception occurs during encoding, 
        /// the encoding is changed to UTF16
        /// </summary>
        /// <param name="data">Data to convert into a byte array</param>
        /// <param name="encoding">Encoding found suitable for the given string</param>
        /// <returns>Array of bytes representing the given string</returns>
        private static byte[] GetBytes(string data, out Encoding encoding)
        {
            // With the exception fallback, ASCII throws on any character outside ASCII instead of
            // replacing it. A single such character sends the whole string to UTF-16, doubling its
            // byte count; a 5-character string becomes 10 bytes.
            encoding = Encoding.GetEncoding(
                Encoding.ASCII.CodePage,
                new EncoderExceptionFallback(),
                new DecoderExceptionFallback());
            byte[] encrypt;
            try
            {
                encrypt = encoding.GetBytes(data);
            }
            catch (EncoderFallbackException)
            {
                encoding = Encoding.Unicode;
                encrypt = encoding.GetBytes(data);
            }

            return encrypt;
        }

        /// <summary>
        /// Decrypt the given string using the DES algorithm using the computed secret keys
        /// </summary>
        /// <param name="data">String to decrypt</param>
        /// <returns>Decrypted string</returns>
        public static string Decrypt(string data)
        {
            char[] dataArray = data.ToCharArray();
            // Invalid Base64 throws FormatException before any decryption is attempted.
            byte[] bytes = Convert.FromBase64CharArray(dataArray, 0, dataArray.Length);
            return Crypto.Decrypt(bytes, secretKey, iniVector);
        }

        /// <summary>
        /// Decrypt the given string using the DES algorithm using the given seed to compute the keys
        /// </summary>
        /// <param name="data">String to decrypt</param>
        /// <param name="seed">Seed to use</param>
        /// <returns>Decrypted string</returns>
        public static string Decrypt(string data, string seed)
        {
            byte[] secretKey, iniVector;
            Crypto.ComputeKeys(Encoding.ASCII.GetBytes(seed), out secretKey, out iniVector);
            char[] dataArray = data.ToCharArray();
            byte[] bytes = Convert.FromBase64CharArray(dataArray, 0, dataArray.Length);
            return Crypto.Decrypt(bytes, secretKey, iniVector);
        }

        /// <summary>
        /// Performs the Decrypt operation using the given secret key and initialization vector
        /// </summary>
        /// <param name="data">Data to decrypt</param>
        /// <param name="secretKey">The secret key</param>
        /// <param name="iniVector">The initialization vector</param>
        /// <returns>Decrypted data</returns>
        private static string Decrypt(byte[] data, byte[] secretKey, byte[] iniVector)
        {
            string decrypted = null;
            using (DESCryptoServiceProvider crypto = new DESCryptoServiceProvider())
            {
                using (ICryptoTransform transform = crypto.CreateDecryptor(secretKey, iniVector))
                {
                    using (MemoryStream memoryStream = new MemoryStream(data.Length))
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read))
                        {
                            // The ciphertext is written into the memory stream and rewound, so the
                            // CryptoStream decrypts from the start as the reader pulls bytes
                            // through it.
                            memoryStream.Write(data, 0, data.Length);
                            memoryStream.Position = 0;
                            // With byte order mark detection on, UTF-16 data is recognized from
                            // the preamble Encrypt wrote. Data without a mark is read as UTF-8,
                            // which decodes ASCII bytes unchanged. A wrong key or altered data can
                            // fail padding removal and throw CryptographicException.
                            using (StreamReader reader = new StreamReader(cryptoStream, true))
                            {
                                decrypted = reader.ReadToEnd();
                            }

                            cryptoStream.Close();
                        }

                        memoryStream.Close();
                    }
                }
            }

            return decrypted;
        }
    }
}
