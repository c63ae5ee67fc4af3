/*
 * Command-line tool whose commands are dispatched by ConsoleApplication.Run. Encrypt writes a file
 * laid out as the IV, then the key, then the AES ciphertext, and Decrypt reads that layout back.
 * The two commands must agree on the order and sizes of that header and on ISO10126 padding.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Privobex.Consolation;

namespace ValsaVik
{
    public static class Program
    {
        [ConsoleCommand("encrypt")]
        public static void Encrypt([PositionalArgument, RequiredValue] string inputFile, [PositionalArgument, RequiredValue] string outputFile)
        {
            using (var inputStream = File.OpenRead(inputFile))
            using (var outputStream = File.Create(outputFile))
            using (var aes = GetAes())
            {
                // The newly generated IV and key are written unencrypted at the start of the
                // output, in the order Decrypt reads them.
                outputStream.Write(aes.IV, 0, aes.IV.Length);
                outputStream.Write(aes.Key, 0, aes.Key.Length);

                // Padding is set before CreateEncryptor so that the encryptor uses it; Decrypt
                // sets the same mode.
                aes.Padding = PaddingMode.ISO10126;

                using (var cstream = new CryptoStream(outputStream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    // Disposing the CryptoStream writes the final padded block.
                    inputStream.CopyTo(cstream);
                }
            }
        }

        [ConsoleCommand("decrypt")]
        public static void Decrypt([PositionalArgument, RequiredValue] string inputFile, [PositionalArgument, RequiredValue] string outputFile)
        {
            using (var inputStream = File.OpenRead(inputFile))
            using (var outputStream = File.Create(outputFile))
            {
                // 16 and 32 bytes match the AES block size and the default 256-bit key of the
                // instance GetAes returns in Encrypt.
                var iv = new byte[16];
                inputStream.Read(iv, 0, iv.Length);

                var key = new byte[32];
                inputStream.Read(key, 0, key.Length);

                using (var aes = GetAes())
                {
                    aes.IV = iv;
                    aes.Key = key;

                    aes.Padding = PaddingMode.ISO10126;

                    using (var cstream = new CryptoStream(inputStream, aes.CreateDecryptor(), CryptoStreamMode.Read))
                    {
                        cstream.CopyTo(outputStream);
                    }
                }
            }
        }

        public static void Main(string[] args)
        {
            ConsoleApplication.Run(args);
        }

        /// <summary>
        /// Tries AesManaged first and falls back to AesCryptoServiceProvider if constructing it
        /// throws.
        /// </summary>
        private static Aes GetAes()
        {
            try
            {
                return new AesManaged();
            }
            catch
            {
            }

            return new AesCryptoServiceProvider();
        }
    }
}
