/*
 * Holds one RSA key: a fresh key pair of its own until DesPrivateKey loads another from its XML
 * text, which may be a whole key pair or a public key alone. SerPublicKey gives the public half in
 * the same text form. Encript encrypts UTF-8 text with the public half, with OAEP padding, and
 * returns Base64; Decript takes that Base64 back to text with the private half, and throws under
 * any other key.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace WDTLManager
{
    public class EncriptorRSA
    {
        private RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();

        /// <summary>
        /// Loads a key from the XML text of ToXmlString; text that is no key throws.
        /// </summary>
        public void DesPrivateKey(string key)
        {
            rsa.FromXmlString(key);
        }

        public string SerPublicKey()
        {
            return rsa.ToXmlString(false);
        }

        public string Encript(string text)
        {
            return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(text), true));
        }

        public string Decript(string text)
        {
            return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(text), true));
        }
    }
}
