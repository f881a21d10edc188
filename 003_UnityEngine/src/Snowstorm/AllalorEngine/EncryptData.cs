using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Snowstorm.AllalorEngine
{
    /// <summary>
    /// The save files' encryption: AES over the whole stream, a fresh IV written in front of the data.
    /// </summary>
    public static class EncryptData
    {
        private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("Snowstorm.AllalorEngine.SaveFile"));

        /// <summary>Encrypts from the input's position to its end into the output.</summary>
        public static void Encrypt(Stream input, Stream output)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                aes.GenerateIV();
                output.Write(aes.IV, 0, aes.IV.Length);
                using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write, true))
                {
                    input.CopyTo(crypto);
                }
            }
        }

        /// <summary>Decrypts the input into the output, and rewinds the output so it can be read.</summary>
        public static void Decrypt(Stream input, Stream output)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                var iv = new byte[aes.BlockSize / 8];
                input.ReadExactly(iv, 0, iv.Length);
                aes.IV = iv;
                using (var crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read, true))
                {
                    crypto.CopyTo(output);
                }
            }
            output.Seek(0, SeekOrigin.Begin);
        }
    }
}
