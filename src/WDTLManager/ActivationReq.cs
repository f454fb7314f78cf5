/*
 * Holds the data of an activation request; XmlSerializer writes its public fields out as XML.
 * Generate concatenates every property of each WMI Win32_BaseBoard object into requestCode as
 * "Name = Value" lines, then makes a fresh random AES password. Activator later encrypts these
 * fields in place before serializing them.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Management;

namespace WDTLManager
{
    //request info send ti server in XML format
    public class ActivationReq{
    
        //Generated data identified of client
         public string passwordAES;
        //Password AES Encriped with RSA public key
         public string passwordAESencriptedRSA;
         public string requestCode;
        //public key encryped with AES
         public string clientPublicKey;              
        //inputFromHardware
         public void Generate(){
            
             ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard");
             foreach (ManagementObject wmi_HD in searcher.Get())
             {
                 foreach (PropertyData property in wmi_HD.Properties)
                 {
                     // requestCode starts as null, and string concatenation treats null as empty,
                     // so the first line needs no special case.
                     requestCode += (string.Format("{0} = {1}\r\n", property.Name, property.Value));
                 }
             }
             searcher.Dispose();
            
            GeneratePassword();
        }
         public void GeneratePassword()
        {
            RNGCryptoServiceProvider provider = new RNGCryptoServiceProvider();
            var byteArray = new byte[31];
            provider.GetBytes(byteArray);
            // 31 random bytes give a 44-character Base64 string ending in one '=' of padding.
            passwordAES = Convert.ToBase64String(byteArray);
        }

    }
}
