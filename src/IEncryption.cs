/*
 * Contract for password-based string encryption, where decryption reports success through a bool.
 */
using System.Security.Cryptography;

public interface IEncryption
{
    string Encrypt(string plainText, string password);

    bool TryDecrypt(string cipherText, string password, out string plainText);
}
