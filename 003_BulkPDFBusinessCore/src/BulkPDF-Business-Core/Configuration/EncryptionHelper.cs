/*
 * Encrypts text with AES-CBC, keyed by the 16-byte MD5 hash of the UTF-8 password, and returns
 * Base64 of a random IV followed by the ciphertext. Decryption takes the first 16 bytes as the IV.
 * For example, 5 characters pad to 16 cipher bytes, giving 32 bytes or 44 Base64 characters.
 */
using System.Security.Cryptography;
using System.Text;

namespace BulkPDF_Business_Core.Configuration;

public static class EncryptionHelper
{
    public static string EncryptStringAESWithMD5HashKey(string password, string text)
    {
        using var aes = Aes.Create();
        aes.Key = MD5.HashData(Encoding.UTF8.GetBytes(password));
        aes.GenerateIV();
        var encrypted = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
        return Convert.ToBase64String(aes.IV.Concat(encrypted).ToArray());
    }

    public static string DecryptStringAESWithMD5HashKey(string password, string text)
    {
        var data = Convert.FromBase64String(text);
        using var aes = Aes.Create();
        aes.Key = MD5.HashData(Encoding.UTF8.GetBytes(password));
        return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
    }
}
