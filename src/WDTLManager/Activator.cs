/*
 * Builds a hardware-bound activation request and checks an activation code against it.
 * createAcrivationReques hashes the board data into key1, encrypts the request fields, then
 * serializes and Base64-wraps the result between marker lines in preparedRequest. activate strips
 * the code's markers, decrypts it with the client private key into key2, and sets activated only
 * if key2 equals key1.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.IO;
namespace WDTLManager
{
    class Activator
    {
        private ActivationReq arq;
        public string preparedRequest;
        public string key1 = null;
        public string key2 = null;
        public bool activated = false;

        private EncriptorRSA ersaServerPublKey;
        private EncriptorRSA ersaClientPrivateKey;

        public Activator(EncriptorRSA ServerPublikKey, EncriptorRSA ClentPrivateKey) { 
            ersaClientPrivateKey = ClentPrivateKey;
            ersaServerPublKey = ServerPublikKey;
        }
        public void createAcrivationReques()
        {
            arq = new ActivationReq();
            //inputFromHardware
            arq.Generate();
            ////encript data fileds
            key1 = Convert.ToString(arq.requestCode.GetHashCode(), 16);
            // key1 was taken from the plain board text just before this line replaces it with
            // ciphertext; a negative hash prints as 8 hex digits, so -1 gives "ffffffff".
            arq.requestCode = EncriptorAES.Encrypt(arq.requestCode, arq.passwordAES);
            arq.clientPublicKey = ersaClientPrivateKey.SerPublicKey();
            arq.clientPublicKey = EncriptorAES.Encrypt(arq.clientPublicKey, arq.passwordAES);
            // The AES password is RSA-encrypted last, because the two Encrypt calls above still
            // need it in plain form.
            arq.passwordAES = ersaServerPublKey.Encript(arq.passwordAES);
            // serialize request
            System.IO.StringWriter writer = new System.IO.StringWriter();
            XmlSerializer serializer = new XmlSerializer(typeof(ActivationReq));
            serializer.Serialize(writer, arq);
            //preparedRequest
            preparedRequest = writer.ToString();

            // The XML becomes UTF-8 bytes and then Base64, so the request is a single block of
            // text with no markup.
            preparedRequest = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(preparedRequest));

            preparedRequest = "[==============begin request===============]\r\n" + preparedRequest;
            preparedRequest = preparedRequest + "\r\n[==============end request===============]";
        }
        public void activate(string code) {
            code = code.Replace("[==============begin activation code===============]", "");
            code = code.Replace("[==============end activation code===============]","");
            code = code.Trim();
            key2 = ersaClientPrivateKey.Decript(code);
            // key1 must already be set by createAcrivationReques. A mismatch leaves activated as
            // it was rather than clearing it.
            if (key1.Equals(key2))
            {
                activated = true;

            }
        }


        public void deactivate() {
            activated = false;
        }
    }
}
