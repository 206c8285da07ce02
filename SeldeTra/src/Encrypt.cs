/*
 * Encrypts and decrypts strings with AES, deriving both the 32-byte key and the 16-byte IV from
 * the passed passphrase and the shared salt through PBKDF2 (Rfc2898DeriveBytes). Encode turns the
 * text into UTF-16 bytes, encrypts them and returns Base64, and Decode undoes those steps in
 * reverse order, so a string round-trips only with the same passphrase.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SeldeTra;

public static class Encrypt
{
    public const string key = "<encryption-key>";

    private static readonly byte[] salt = Encoding.ASCII.GetBytes("<salt-placeholder>");

    public static string Encode(string text, string key)
    {
        var result = "";
        var secret = Encoding.Unicode.GetBytes(text);

        using var aes = Aes.Create();

        // The same passphrase and salt always give the same byte stream, so taking 32 bytes for
        // the key and then 16 for the IV, as Decode also does, reproduces both values.
        var pdb = new Rfc2898DeriveBytes(key, salt);

        aes.Key = pdb.GetBytes(32);
        aes.IV = pdb.GetBytes(16);

        using (var ms = new MemoryStream())
        {
            using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
            {
                cs.Write(secret, 0, secret.Length);
                // Closing writes the final padded block into ms; ToArray before this would miss
                // it.
                cs.Close();
            }

            result = Convert.ToBase64String(ms.ToArray());
        }

        return result;
    }

    public static string Decode(string text, string key)
    {
        var result = "";
        // Throws FormatException when the text is not valid Base64.
        var clearBytes = Convert.FromBase64String(text);

        using (var aes = Aes.Create())
        {
            var pdb = new Rfc2898DeriveBytes(key, salt);

            aes.Key = pdb.GetBytes(32);
            aes.IV = pdb.GetBytes(16);

            using (var ms = new MemoryStream())
            {
                using (var cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(clearBytes, 0, clearBytes.Length);
                    cs.Close();
                }

                result = Encoding.Unicode.GetString(ms.ToArray());
            }
        }

        return result;
    }
}
