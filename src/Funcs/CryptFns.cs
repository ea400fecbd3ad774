/*
 * Hashing and reversible encoding helpers: MD5 hex digests of files and strings, UTF-8 Base64
 * round trips, and an AES pair. The AES key and IV are both derived with Rfc2898DeriveBytes from a
 * fixed password and salt. Encrypt and Decrypt derive the same bytes in the same order, which is
 * what lets Decrypt reverse Encrypt. Both treat the text as UTF-16 (Encoding.Unicode), not UTF-8.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Common.Funcs
{
    public class CryptFns
    {
        public static String GetFileMD5(String path)
        {
            using (var md5 = MD5.Create())
            {
                using (var stream = File.OpenRead(path))
                {
                    // BitConverter puts dashes between the hex bytes. Removing them and lowering
                    // the case gives 32 lowercase hex characters, the same form that MD5Hash
                    // builds.
                    return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", String.Empty).ToLowerInvariant();
                }
            }        
        }
        public static bool isFileMatched(String fileOrig, String fileUpdate)
        {
            // Returns false when the first file is missing, but a missing second file makes
            // GetFileMD5 throw instead.
            if (!File.Exists(fileOrig)) return false;
            
            if (GetFileMD5(fileOrig).CompareTo(GetFileMD5(fileUpdate)) != 0)
            {
                return false;
            }
            return true;
        }
        public static String MD5Hash(String input)
        {
            var stringBuilder = new StringBuilder();
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                // Hashes the UTF-8 bytes, so the result matches GetFileMD5 of a file holding the
                // same text in UTF-8 without a byte order mark.
                byte[] hash = md5.ComputeHash(new UTF8Encoding().GetBytes(input));
                for (int i = 0; i < hash.Length; i++)
                {
                    stringBuilder.Append(hash[i].ToString("x2"));
                }
                return stringBuilder.ToString();
            }
        }

        public static String Base64Encode(String plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        public static String Base64Decode(String base64EncodedData)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        private static readonly byte[] salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");
        public static String Encrypt(String encryptString)
        {
            string EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";
            byte[] encryptBytes = Encoding.Unicode.GetBytes(encryptString);
            using (Aes encryptor = Aes.Create())
            {
                // The key is the first 32 derived bytes and the IV the next 16. Swapping these two
                // calls would break decryption of existing ciphertext.
                Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(EncryptionKey, salt);
                encryptor.Key = pdb.GetBytes(32);
                encryptor.IV = pdb.GetBytes(16);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(encryptBytes, 0, encryptBytes.Length);
                        // Closing the CryptoStream flushes the final padded block into ms before
                        // ToArray reads it.
                        cs.Close();
                    }
                    encryptString = Convert.ToBase64String(ms.ToArray());
                }
            }
            return encryptString;
        }

        public static string Decrypt(String cipherText)
        {
            if (cipherText == null)
            {
                return null;
            }
            // Spaces are turned back into '+', so a Base64 string whose plus signs became spaces
            // still decodes.
            cipherText = cipherText.Replace(" ", "+");

            string EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            using (Aes encryptor = Aes.Create())
            {
                Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(EncryptionKey, salt);
                encryptor.Key = pdb.GetBytes(32);
                encryptor.IV = pdb.GetBytes(16);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(cipherBytes, 0, cipherBytes.Length);
                        cs.Close();
                    }
                    cipherText = Encoding.Unicode.GetString(ms.ToArray());
                }
            }
            return cipherText;
        }
    }
}
