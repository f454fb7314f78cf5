/*
 * Encrypts and decrypts strings with a password using Rijndael in CBC mode with PKCS7 padding.
 * Encrypt derives a 32-byte key from the passphrase and a fresh random 32-byte salt with
 * Rfc2898DeriveBytes over 1000 iterations, and encrypts under a fresh random 32-byte IV. It
 * returns Base64 of salt, IV and ciphertext joined in that order. Decrypt splits that layout apart
 * and derives the same key from the stored salt, so both sides need only the passphrase. Because
 * salt and IV change on every call, encrypting the same text twice gives different output.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace WDTLManager
{
    /// <summary> 
    /// This class uses a symmetric key algorithm (Rijndael/AES) to encrypt and  
    /// decrypt data. As long as encryption and decryption routines use the same 
    /// passphrase, the data can be restored.
    /// </summary> 
    public static class EncriptorAES
    {
        #region Settings
        /// <summary>
        /// Used both as the key size in bits (32 bytes) and as the Rijndael block size, so the IV
        /// must also be 32 bytes, which Generate256BitsOfRandomEntropy supplies.
        /// </summary>
        private const int Keysize = 256;

        // This constant determines the number of iterations for the password bytes generation function.
        private const int DerivationIterations = 1000;
        #endregion

        #region Encrypt method
        /// <summary>
        /// Encrypt data string with using passphrase 
        /// </summary>
        /// <param name="plainText">Text to encrypt.</param>
        /// <returns>encripted data</returns>
        public static string Encrypt(string plainText, string passPhrase)
        {
            // Salt and IV is randomly generated each time, but is preprended to encrypted cipher text
            // so that the same Salt and IV values can be used when decrypting.  
            var saltStringBytes = Generate256BitsOfRandomEntropy();
            var ivStringBytes = Generate256BitsOfRandomEntropy();
            //---- 
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            using (var password = new Rfc2898DeriveBytes(passPhrase, saltStringBytes, DerivationIterations))
            {
                // Keysize / 8 is 32 bytes; Decrypt asks for 32 literally, and the two values must
                // stay equal.
                var keyBytes = password.GetBytes(Keysize / 8);
                using (var symmetricKey = new RijndaelManaged())
                {
                    symmetricKey.BlockSize = Keysize;
                    symmetricKey.Mode = CipherMode.CBC;
                    symmetricKey.Padding = PaddingMode.PKCS7;
                    using (var encryptor = symmetricKey.CreateEncryptor(keyBytes, ivStringBytes))
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                            {
                                cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                                // FlushFinalBlock writes the padded last block before the buffer
                                // is read. With a 32-byte block, 10 bytes of text pad to 32, so
                                // the output is 32+32+32 = 96 bytes, or 128 Base64 characters.
                                cryptoStream.FlushFinalBlock();
                                var cipherTextBytes = saltStringBytes;//salt
                                cipherTextBytes = cipherTextBytes.Concat(ivStringBytes).ToArray();//IV
                                cipherTextBytes = cipherTextBytes.Concat(memoryStream.ToArray()).ToArray();//message
                                memoryStream.Close();
                                cryptoStream.Close();
                                return Convert.ToBase64String(cipherTextBytes); //return  Convert to BASE64

                            }
                        }
                    }
                }
            }
        }
        #endregion
        #region Decrypt method

        /// <summary> 
        /// Decrypts specified ciphertext using Rijndael symmetric key algorithm. 
        /// </summary> 
        /// <param name="cipherText">Base64-formatted ciphertext value.</param> 
        public static string Decrypt(string cipherText, string passPhrase)
        {
            //cipherText has base64 format! from Encript function.

            // Get the complete stream of bytes that represent: 
            // [32 bytes of Salt] + [32 bytes of IV] + [n bytes of CipherText] 
            var allEncripted = Convert.FromBase64String(cipherText);

            // Get the saltbytes by extracting the first 32 bytes from the supplied cipherText bytes. 
            var saltStringBytes = allEncripted.Take(32).ToArray();
            //---- 
            // Get the IVbytes by extracting the next 32 bytes from the supplied cipherText bytes. 
            var ivStringBytes = allEncripted.Skip(32).Take(32).ToArray();
            //---- 
            // Get the actual cipher text bytes by removing the first 64 bytes from the cipherText string. 
            var cipherTextBytes = allEncripted.Skip(64).Take(allEncripted.Length - 64).ToArray();
            //---- 
            var password = new Rfc2898DeriveBytes(passPhrase, saltStringBytes, DerivationIterations);
            // The salt read back from the front reproduces the key that Encrypt derived, given the
            // same passphrase and iteration count; input that is not valid Base64 has already
            // thrown a FormatException above.
            var keyBytes = password.GetBytes(32);
            using (var symmetricKey = new RijndaelManaged())
            {
                // The block size must match Encrypt's, because the 32-byte IV taken from the data
                // only fits a 256-bit block.
                symmetricKey.BlockSize = Keysize;
                symmetricKey.Mode = CipherMode.CBC;
                symmetricKey.Padding = PaddingMode.PKCS7;
                using (var decryptor = symmetricKey.CreateDecryptor(keyBytes, ivStringBytes))
                using (var memoryStream = new MemoryStream(cipherTextBytes))
                using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                {
                    // Since at this point we don't know what the size of decrypted data 
                    // will be, allocate the buffer long enough to hold ciphertext; 
                    // plaintext is never longer than ciphertext. 
                    var plainTextBytes = new byte[cipherTextBytes.Length];
                    // decryptedByteCount excludes the padding that was removed, so only that many
                    // bytes are decoded.
                    var decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
                    memoryStream.Close();
                    cryptoStream.Close();
                    //---- 
                    return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
                }
            }
        }
        #endregion

        #region GenerateRandomBytes method
        /// <summary> 
        /// Generates 32 bytes of cryptographically secured random data. 
        /// </summary> 
        /// <returns>Randomly generated bytes.</returns> 
        private static byte[] Generate256BitsOfRandomEntropy()
        {
            // A new provider is created per call and disposed at once; each call fills 32 bytes
            // for use as a salt or an IV.
            var randomBytes = new byte[32]; 
            using (var rngCsp = new RNGCryptoServiceProvider())
            {
                // Fill the array with cryptographically secure random bytes. 
                rngCsp.GetBytes(randomBytes);
            }
            return randomBytes;
        }
        #endregion
    }
}
