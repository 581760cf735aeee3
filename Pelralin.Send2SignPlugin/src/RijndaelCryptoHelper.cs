/*
 * Encrypts and decrypts byte arrays with Rijndael, using the RijndaelManaged defaults (CBC mode,
 * PKCS7 padding). Encrypt(data, out key, out iv) makes a random key and IV, hands them back and
 * delegates to Encrypt(data, key, iv). That overload and Decrypt(cipher, key, iv) build a
 * transform per call, falling back to the built-in key and IV for whichever argument is null.
 * Encrypt(data) and Decrypt(cipher) instead reuse per-instance lazily created transforms built
 * from the built-in key and IV, which Dispose releases.
 */
namespace Pelralin.Send2SignPlugin
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;

    using NLog;

    internal class RijndaelCryptoHelper : IDisposable
    {
        private static readonly Logger logger = LogManager.GetLogger(nameof(RijndaelCryptoHelper));

        /// <summary>
        /// Created on the first Encrypt(data) call and then reused; the transform outlives the
        /// using block that disposes its RijndaelManaged and is released in Dispose.
        /// </summary>
        private Lazy<ICryptoTransform> encryptor = new Lazy<ICryptoTransform>(() =>
        {
            logger.Debug("Encryptor created");

            using (var aes = new RijndaelManaged())
            {
                return aes.CreateEncryptor(internalKey(), internalIv);
            }
        });

        /// <summary>
        /// Counterpart of the encryptor, created on the first Decrypt(cipher) call and released in
        /// Dispose.
        /// </summary>
        private Lazy<ICryptoTransform> decryptor = new Lazy<ICryptoTransform>(() =>
            {
                logger.Debug("Decryptor created");

                using (var aes = new RijndaelManaged())
                {
                    return aes.CreateDecryptor(internalKey(), internalIv);
                }
            });

        /// <summary>
        /// Each call allocates a new 32-byte array, a 256-bit key.
        /// </summary>
        private static readonly Func<byte[]> internalKey = () => new byte[]
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        /// <summary>
        /// 16 bytes, one Rijndael block under the default 128-bit block size; this single array is
        /// shared by every call.
        /// </summary>
        private static readonly byte[] internalIv = new byte[]
            { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// The caller must keep the returned key and IV to decrypt later through Decrypt(cipher,
        /// key, iv).
        /// </summary>
        internal byte[] Encrypt(byte[] data, out byte[] key, out byte[] iv)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            key = new byte[32];
            iv = new byte[16];

            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(iv);
                rng.GetBytes(key);
            }

            return Encrypt(data, key, iv);
        }

        internal byte[] Encrypt(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // FlushFinalBlock writes the padded last block, so 20 input bytes yield 32 output
            // bytes and 16 yield 32.
            using (var memoryStream = new MemoryStream())
            using (var cryptoStream = new CryptoStream(memoryStream, encryptor.Value, CryptoStreamMode.Write))
            {
                cryptoStream.Write(data, 0, data.Length);
                cryptoStream.FlushFinalBlock();
                cryptoStream.Close();

                // MemoryStream.ToArray still returns the contents after the stream is closed.
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Null key and null IV are substituted independently, so a given key with a null IV uses
        /// the built-in IV.
        /// </summary>
        internal byte[] Encrypt(byte[] data, byte[] key, byte[] iv)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            using (var aes = new RijndaelManaged())
            {
                using (var encryptor = aes.CreateEncryptor(key ?? internalKey(), iv ?? internalIv))
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                        {
                            cryptoStream.Write(data, 0, data.Length);
                            cryptoStream.FlushFinalBlock();
                            cryptoStream.Close();

                            return memoryStream.ToArray();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Key and IV must match those used to encrypt. The plain text buffer is sized to the
        /// cipher length because padded cipher text is never shorter than its plain text, and the
        /// result is cut to the bytes read.
        /// </summary>
        internal IEnumerable<byte> Decrypt(byte[] cipher, byte[] key, byte[] iv)
        {
            using (var aes = new RijndaelManaged())
            {
                using (var decryptor = aes.CreateDecryptor(key ?? internalKey(), iv ?? internalIv))
                {
                    using (var memoryStream = new MemoryStream(cipher))
                    {
                        using (var cryptoStream =
                            new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                        {
                            var plainText = new byte[cipher.Length];
                            var bytes = cryptoStream.Read(plainText, 0, plainText.Length);
                            memoryStream.Close();
                            cryptoStream.Close();

                            return plainText.Take(bytes);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only reverses output of Encrypt(data) or of encryption with the built-in key and IV.
        /// </summary>
        internal IEnumerable<byte> Decrypt(byte[] cipher)
        {
            using (var memoryStream = new MemoryStream(cipher))
            {
                using (var cryptoStream = new CryptoStream(memoryStream, decryptor.Value, CryptoStreamMode.Read))
                {
                    var plainText = new byte[cipher.Length];

                    var bytes = cryptoStream.Read(plainText, 0, plainText.Length);
                    memoryStream.Close();
                    cryptoStream.Close();

                    return plainText.Take(bytes);
                }
            }
        }

        /// <summary>
        /// IsValueCreated is checked first so that disposing does not create transforms that were
        /// never used.
        /// </summary>
        public void Dispose()
        {
            logger.Debug("=> 'Dispose()'");

            if (encryptor.IsValueCreated)
            {
                encryptor.Value?.Dispose();
            }

            if (decryptor.IsValueCreated)
            {
                decryptor.Value?.Dispose();
            }
        }
    }
}
