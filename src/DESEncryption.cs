/*
 * Encrypts a string under a password and decrypts it back, returning Base64 text. Each encryption
 * draws a random 8-byte IV, which also serves as the PBKDF2 salt for the 8-byte DES key and is
 * stored unencrypted in front of the ciphertext. Decryption reads those first 8 bytes back to
 * rebuild the same key, so Encrypt's output layout (IV, then ciphertext) is exactly what
 * TryDecrypt expects. Decryption reports failure through its return value instead of throwing.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Data Encryption Standard
/// </summary>
public class DESEncryption : IEncryption
{
    // 1000 iterations
    const int Iterations = 1000;

    /// <summary>
    /// Encrypts the specified plain text.
    /// </summary>
    /// <param name="plainText">The plain text.</param>
    /// <param name="password">The password.</param>
    /// <returns></returns>
    public string Encrypt(string plainText, string password)
    {
        // A null plain text throws, but an empty one is accepted and still yields the IV plus one
        // padding block.
        if (plainText == null)
        {
            throw new ArgumentNullException("plainText");
        }
        // An empty password is rejected here as well, with ArgumentNullException.
        if (string.IsNullOrEmpty(password))
        {
            throw new ArgumentNullException("password");
        }

        var provider = new DESCryptoServiceProvider();
        // A fresh IV on each call means the same text and password give a different output every
        // time.
        provider.GenerateIV();

        // Derives the key with PBKDF2
        var pdb = new Rfc2898DeriveBytes(password, provider.IV, Iterations);

        // Eight bytes is the DES key size, so one PBKDF2 output fills the whole key.
        var key = pdb.GetBytes(8);

        using (MemoryStream memoryStream = new MemoryStream())
        {
            using (var cryptoStream = new CryptoStream(memoryStream, provider.CreateEncryptor(key, provider.IV), CryptoStreamMode.Write))
            {
                // The IV goes straight into the underlying stream, not through the encryptor, so
                // it stays readable as the first 8 bytes of the output.
                memoryStream.Write(provider.IV, 0, provider.IV.Length);

                byte[] toEncrypt = Encoding.UTF8.GetBytes(plainText);

                cryptoStream.Write(toEncrypt, 0, toEncrypt.Length);
                // Writes the last padded block. For example, 5 bytes of UTF-8 pad to one 8-byte
                // block, so the output is 16 bytes, or 24 Base64 characters.
                cryptoStream.FlushFinalBlock();

                return Convert.ToBase64String(memoryStream.ToArray());
            }
        }
    }

    /// <summary>
    /// Tries to decrypt.
    /// </summary>
    /// <param name="cipherText">The cipher text.</param>
    /// <param name="password">The password.</param>
    /// <param name="plainText">The results of decryption.</param>
    /// <returns></returns>
    public bool TryDecrypt(string cipherText, string password, out string plainText)
    {
        // Null or empty input returns false with an empty result instead of throwing.
        if (string.IsNullOrEmpty(cipherText) || string.IsNullOrEmpty(password))
        {
            plainText = string.Empty;
            return false;
        }

        try
        {
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            using (var memoryStream = new MemoryStream(cipherBytes))
            {
                var provider = new DESCryptoServiceProvider();

                byte[] IV = new byte[8];
                // The first 8 bytes are taken as the IV, and this leaves the stream positioned at
                // the ciphertext that the CryptoStream reads next.
                memoryStream.Read(IV, 0, IV.Length);

                // Derives the key with PBKDF2
                var pdb = new Rfc2898DeriveBytes(password, IV, Iterations);

                // The same password, salt and iteration count reproduce the key that Encrypt
                // derived.
                var key = pdb.GetBytes(8);
                using (var cryptoStream = new CryptoStream(memoryStream, provider.CreateDecryptor(key, IV), CryptoStreamMode.Read))
                {
                    using (var sr = new StreamReader(cryptoStream))
                    {
                        plainText = sr.ReadToEnd();
                        return true;
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Bad Base64 or a padding error, which a wrong password usually causes, ends up here
            // and is reported as false.
            Console.WriteLine(e);
            plainText = string.Empty;
            return false;
        }
    }
}
