/*
 * Encrypts and decrypts text with AES in CBC mode and PKCS7 padding, using the static Key and IV
 * that CreateCryptoProvider loads into every provider. Encrypt's Base64 output is reversed by
 * Decrypt while those fields stay the same between the calls. GenerateRandomKey and
 * GenerateRandomIV make fresh values on a new provider and return them as text, without storing
 * them in Key or IV.
 */
using System;
using System.Security.Cryptography;
using System.Text;


namespace Ixretec.SystemCore {
    public static class EncryptionUtilities {
        private static byte[] Key = new byte[32];
        private static byte[] IV = new byte[16];

        public static string GenerateRandomKey() {
            AesCryptoServiceProvider aes = CreateCryptoProvider();
            aes.GenerateKey();
            
            return aes.Key.ToStringIxretec();
        }
        
        public static string GenerateRandomIV() {
            AesCryptoServiceProvider aes = CreateCryptoProvider();
            aes.GenerateIV();

            return aes.IV.ToStringIxretec();
        }

        public static string Encrypt(string text) {
            // Text is read as ASCII, matching the ASCII decode in Decrypt, so characters outside
            // ASCII come back as '?'.
            byte[] cipher = Encoding.ASCII.GetBytes(text);
            
            AesCryptoServiceProvider aesProvider = CreateCryptoProvider();
            ICryptoTransform encipher = aesProvider.CreateEncryptor(aesProvider.Key, aesProvider.IV);
            byte[] encryptedText = encipher.TransformFinalBlock(cipher, 0, cipher.Length);
            encipher.Dispose();
            
            return Convert.ToBase64String(encryptedText);
        }

        public static string Decrypt(string encrypted) {
            // Input that is not valid Base64 makes FromBase64String throw before any decryption.
            byte[] cipher = Convert.FromBase64String(encrypted);

            AesCryptoServiceProvider aesProvider = CreateCryptoProvider();
            ICryptoTransform decipher = aesProvider.CreateDecryptor(aesProvider.Key, aesProvider.IV);
            byte[] text = decipher.TransformFinalBlock(cipher, 0, cipher.Length);
            decipher.Dispose();
            
            return Encoding.ASCII.GetString(text);
        }

        private static AesCryptoServiceProvider CreateCryptoProvider() {
            AesCryptoServiceProvider aesProvider = new AesCryptoServiceProvider();
            // BlockSize and KeySize are set before Key and IV, so the assigned arrays must be 32
            // and 16 bytes to fit these sizes.
            aesProvider.BlockSize = 128;
            aesProvider.KeySize = 256;
            aesProvider.Padding = PaddingMode.PKCS7;
            aesProvider.Mode = CipherMode.CBC;
            aesProvider.Key = Key;
            aesProvider.IV = IV;

            return aesProvider;
        }
    }
}
