/*
 * Converts configured connection strings between Base64 text and plain text with DES, using a
 * fixed 8-byte IV and a key made from the first eight characters of a passphrase.
 * GetDecryptedConnectionString reads the "DBConnection" entry and passes it through Decrypt.
 * Encrypt produces the matching Base64 form, so a value only round-trips when both sides use the
 * same passphrase prefix.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace AutoSyncronization
{
    public class Cryptographys
    {
        public static string GetDecryptedConnectionString()
        {
            return Decrypt(System.Configuration.ConfigurationManager.ConnectionStrings["DBConnection"].ToString(), "ENCRYPTION_KEY_PLACEHOLDER");
        }

        public static string Decrypt(string stringToDecrypt, string sEncryptionKey)
        {
            byte[] key = { };
            byte[] IV = { 10, 20, 30, 40, 50, 60, 70, 80 };
            byte[] inputByteArray = new byte[stringToDecrypt.Length];
            try
            {
                // Substring throws when the passphrase is shorter than eight characters; here that
                // lands in the catch, so the caller gets an empty string.
                key = Encoding.UTF8.GetBytes(sEncryptionKey.Substring(0, 8));
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                inputByteArray = Convert.FromBase64String(stringToDecrypt);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(key, IV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                // FlushFinalBlock processes the last block and strips its padding; without it the
                // end of the plain text would be missing.
                cs.FlushFinalBlock();
                return Encoding.UTF8.GetString(ms.ToArray());
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static string Encrypt(string stringToEncrypt, string sEncryptionKey)
        {
            byte[] key = { };
            byte[] IV = { 10, 20, 30, 40, 50, 60, 70, 80 };

            // This sits outside any try, so a short passphrase throws to the caller. With the
            // default PKCS7 padding, "abc" (3 bytes) becomes one 8-byte block, which is 12 Base64
            // characters.
            key = Encoding.UTF8.GetBytes(sEncryptionKey.Substring(0, 8));
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            byte[] inputByteArray = Encoding.UTF8.GetBytes(stringToEncrypt);
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(key, IV), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            cs.FlushFinalBlock();
            return Convert.ToBase64String(ms.ToArray());
        }
    }
}
