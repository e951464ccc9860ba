/*
 * AES-CBC encryption of UTF-8 text and its reverse, which needs the same key and IV. With PKCS7
 * padding the cipher text is a whole number of 16-byte blocks, so 5 bytes of text give 16 bytes.
 */
using System.Security.Cryptography;
using System.Text;

namespace Fennelia.Utilities
{
    /// <summary>
    /// AES (CBC, PKCS7) over UTF-8 text.
    /// </summary>
    public static class CryptoUtilities
    {
        public static byte[] EncryptToBytes(string plainText, byte[] key, byte[] iv)
        {
            using var aes = Aes.Create();
            aes.Key = key;
            return aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), iv);
        }

        public static string DecryptFromBytes(byte[] cipherText, byte[] key, byte[] iv)
        {
            using var aes = Aes.Create();
            aes.Key = key;
            return Encoding.UTF8.GetString(aes.DecryptCbc(cipherText, iv));
        }
    }
}
