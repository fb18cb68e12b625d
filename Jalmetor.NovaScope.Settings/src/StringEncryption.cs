using System.Security.Cryptography;
using System.Text;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.Settings;

/// <summary>
///     Reversible encryption of a string with a key string: AES with a key derived from the key
///     string and a random salt; salt, IV and cipher text are stored together as Base64.
/// </summary>
public static class StringEncryption
{
    private const int SaltSize = 16;
    private const int IvSize = 16;
    private const int KeySize = 32;
    private const int Iterations = 10000;

    /// <summary>
    ///     Encrypts the text; an empty text stays empty.
    /// </summary>
    public static string Encrypt(this string plainText, string key)
    {
        if (string.IsNullOrEmpty(plainText))
        {
            return string.Empty;
        }

        var salt = RandomNumberGenerator.GetBytes(SaltSize);
        using var aes = Aes.Create();
        aes.Key = DeriveKey(key, salt);
        aes.GenerateIV();
        var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
        return Convert.ToBase64String([.. salt, .. aes.IV, .. cipher]);
    }

    /// <summary>
    ///     Decrypts what <see cref="Encrypt" /> made with the same key; gives an empty text when the
    ///     text is empty or cannot be decrypted.
    /// </summary>
    public static string Decrypt(this string cipherText, string key)
    {
        if (string.IsNullOrEmpty(cipherText))
        {
            return string.Empty;
        }

        try
        {
            var data = Convert.FromBase64String(cipherText);
            if (data.Length <= SaltSize + IvSize)
            {
                throw new CryptographicException("too short");
            }

            using var aes = Aes.Create();
            aes.Key = DeriveKey(key, data[..SaltSize]);
            var plain = aes.DecryptCbc(data[(SaltSize + IvSize)..], data[SaltSize..(SaltSize + IvSize)]);
            return Encoding.UTF8.GetString(plain);
        }
        catch (Exception e) when (e is FormatException or CryptographicException)
        {
            Logger.Error("StringEncryption.Decrypt: cannot decrypt the value: {0}", e.Message);
            return string.Empty;
        }
    }

    private static byte[] DeriveKey(string key, byte[] salt) =>
        Rfc2898DeriveBytes.Pbkdf2(key, salt, Iterations, HashAlgorithmName.SHA256, KeySize);
}
