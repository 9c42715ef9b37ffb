// Replacement for the maker's TalviVel library, which cannot be had: encrypts a setting string with
// the framework's AES (a random IV before the cipher text, in Base64) and decrypts it again.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TalviVel
{
    public class KW_CryptoIni_AES
    {
        private static readonly byte[] g_Salt = Encoding.UTF8.GetBytes("TalviVel.KW_CryptoIni_AES");

        private static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            using (Rfc2898DeriveBytes keyBytes = new Rfc2898DeriveBytes("KW_CryptoIni", g_Salt, 1000))
            {
                aes.Key = keyBytes.GetBytes(32);
            }
            return aes;
        }

        public string Encrypt(string PlainText)
        {
            using (Aes aes = CreateAes())
            using (MemoryStream output = new MemoryStream())
            {
                output.Write(aes.IV, 0, aes.IV.Length);
                using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] plain = Encoding.UTF8.GetBytes(PlainText);
                    crypto.Write(plain, 0, plain.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public string Decrypt(string CipherText)
        {
            byte[] cipher = Convert.FromBase64String(CipherText);
            using (Aes aes = CreateAes())
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(cipher, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(cipher, iv.Length, cipher.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }
    }
}
