/*
 * Collects ATA SMART attribute data for the machine's drives through WMI and turns it into text.
 * getSmartAtributes walks the VendorSpecific byte array of each MSStorageDriver_ATAPISmartData
 * instance in 12-byte entries. It hex-formats each non-empty entry and appends it to a per-drive
 * string in the shared static attr dictionary, keyed by a hash of the instance name.
 * getWritableLines re-reads the data and emits one line per key of devices. Each line combines a
 * Unix timestamp, the devices entry, and a Base64 copy of that key's attr string followed by its
 * hash code.
 */
using System;
using System.Collections.Generic;
//use for readng diagnostik data
using System.Management;
using System.Configuration.Install;
using System.ServiceProcess;



namespace MyNewService
{
    class Smart2
    {
        /// <summary>
        /// Both dictionaries are static, so every Smart2 instance reads and writes the same maps;
        /// getWritableLines and ToString look up the same key in both.
        /// </summary>
        private static Dictionary<int, string> devices = new Dictionary<int, string>();
        private static Dictionary<int, string> attr = new Dictionary<int, string>();

        private static int unixTimestamp;

        public Smart2()
        {
            CollectData();
        }
        public string getWritableLines()
        {
            // Whole seconds since 1970-01-01 UTC, cast to int; it is taken once, so every line of
            // one call carries the same stamp.
            unixTimestamp = (int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds);

            CollectData();
            string res = "";
            foreach (Int32 id in devices.Keys)
            {
                res += unixTimestamp.ToString();
                res += "::";
                res += devices[id];
                res += "::";
                // The attribute string's hash code is appended before encoding, so one Base64
                // field carries both the data and its hash.
                res += Base64Encode(attr[id] + attr[id].GetHashCode().ToString());
                res += "\r\n";
            }

            return res;
        }
        private static string Base64Encode(string plainText)
        {
            //input parameter in UTF8 Unicode!
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        public static string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }
       

        //////////////////////////////
        private void CollectData()
        {
            getSmartAtributes();
        }
        public override string ToString()
        {
            string res = "";
            foreach (Int32 id in devices.Keys)
            {
                res += devices[id];
                res += "\r\n";
                res += attr[id];
                res += "\r\n";
            }
            return res;
        }

        private void getSmartAtributes()
        {
            // Cleared on every read, so repeated calls replace the entries instead of appending
            // them a second time.
            attr.Clear();
            devices.Clear();
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\WMI", "SELECT * FROM MSStorageDriver_ATAPISmartData");
            foreach (ManagementObject currentObject in searcher.Get())
            {
                String id = currentObject["InstanceName"].ToString().Trim().ToLower();
                // Drops the trailing _N suffix, so instance names that differ only in that suffix
                // share one key and their entries are concatenated.
                Int32 idind = id.LastIndexOf("_");
                Int32 idHash = id.Substring(0, idind).GetHashCode();
                devices[idHash] = id.Substring(0, idind);

                byte[] arrVendorSpecific = (byte[])currentObject.Properties["VendorSpecific"].Value;
                //get begin of SMART data
                int i = 2;
                // Starting at offset 2 puts the entries at 2, 14, 26 and so on. In the ATA SMART
                // layout each 12-byte entry begins with its attribute ID, and a zero ID marks an
                // empty slot, which is skipped.
                while (i < arrVendorSpecific.Length)
                {
                    //Skip null bytes
                    if (arrVendorSpecific[i] == 0x0)
                    {
                        i += 12;
                        continue;
                    }
                    else
                    {
                        String str = StringFromBytes(arrVendorSpecific, i);

                        if (!attr.ContainsKey(idHash))
                            attr.Add(idHash, str);
                        else
                            attr[idHash] += (str);
                    }
                    i += 12;
                }
            }
        }
        /// <summary>
        /// Produces 12 two-digit lowercase hex values, each followed by a colon, for 36 characters
        /// in all; for example, bytes 0x05 and 0x32 start it as "05:32:".
        /// </summary>
        private static string StringFromBytes(Byte[] bArray, int iOffset)
        {
            string str = "";
            for (int i = 0; i < 12; i++)
            {
                str += string.Format(@"{0:x2}", bArray[iOffset + i]);
                str += ":";
            }
            return str;
        }
    }
}
