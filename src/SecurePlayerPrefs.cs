/*
 * Stores PlayerPrefs strings encrypted with DESEncryption under an MD5 hash of the key, so neither
 * the key name nor the value is stored as plain text. Reads hash the key the same way and decrypt
 * with the given password.
 */
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class SecurePlayerPrefs
{
    public static void SetString(string key, string value, string password)
    {
        var encrypter = new DESEncryption();

        // The stored name is the hash, so the original key cannot be listed back from PlayerPrefs.
        var md5 = GenerateMD5(key);
        var cipherText = encrypter.Encrypt(value, password);

        PlayerPrefs.SetString(md5, cipherText);
    }

    public static string GetString(string key, string password)
    {
        var md5 = GenerateMD5(key);
        if (PlayerPrefs.HasKey(md5))
        {
            var encrypter = new DESEncryption();

            var cipherText = PlayerPrefs.GetString(md5);

            string plainText;
            // The success flag is ignored. A wrong password or corrupt data returns an empty
            // string, the same as a missing key.
            encrypter.TryDecrypt(cipherText, password, out plainText);
            return plainText;
        }
        else
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Gets decrypted string of value for given key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="defaultValue">Value to return if key does not exist.</param>
    /// <param name="password">The password.</param>
    /// <returns></returns>
    public static string GetString(string key, string defaultValue, string password)
    {
        // The overload with a default returns it only when the key is absent; a failed decryption
        // still gives an empty string.
        if (HasKey(key))
        {
            return GetString(key, password);
        }
        return defaultValue;
    }

    public static bool HasKey(string key)
    {
        var md5 = GenerateMD5(key);
        var result = PlayerPrefs.HasKey(md5);
        return result;
    }

    private static string GenerateMD5(string text)
    {
        var md5 = MD5.Create();
        var inputBytes = Encoding.UTF8.GetBytes(text);
        var hash = md5.ComputeHash(inputBytes);

        var sb = new StringBuilder();

        for (int i = 0; i < hash.Length; i++)
        {
            // Two uppercase hex digits per byte, so the 16-byte hash becomes 32 characters.
            sb.Append(hash[i].ToString("X2"));
        }

        return sb.ToString();
    }
}
