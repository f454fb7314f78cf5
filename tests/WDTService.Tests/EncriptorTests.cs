/*
 * Tests of the two encryptors that the licence check rests on: an RSA round trip between two key
 * holders, the key text that is no key, a wrong private key, and the AES pass phrase round trip.
 */
using System;
using WDTLManager;
using Xunit;

namespace WDTService.Tests
{
    public class EncriptorTests
    {
        [Fact]
        public void RsaEncriptWithLoadedPublicKeyDecriptsWithOwnPrivateKey()
        {
            var client = new EncriptorRSA();
            var sender = new EncriptorRSA();
            sender.DesPrivateKey(client.SerPublicKey());

            Assert.Equal("pass phrase", client.Decript(sender.Encript("pass phrase")));
            Assert.ThrowsAny<Exception>(() => new EncriptorRSA().Decript(sender.Encript("pass phrase")));
        }

        [Fact]
        public void RsaDesPrivateKeyRejectsTextThatIsNoKey()
        {
            Assert.ThrowsAny<Exception>(() => new EncriptorRSA().DesPrivateKey("0"));
        }

        [Fact]
        public void AesDecryptNeedsTheSamePassPhrase()
        {
            string cipher = EncriptorAES.Encrypt("Product = EB-1866A", "secret");

            Assert.Equal("Product = EB-1866A", EncriptorAES.Decrypt(cipher, "secret"));
            Assert.ThrowsAny<Exception>(() => EncriptorAES.Decrypt(cipher, "other"));
        }
    }
}
