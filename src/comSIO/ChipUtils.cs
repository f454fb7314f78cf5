/*
 * Talks to a Super I/O configuration chip through an index/data port pair: a register number goes
 * to the index port, and its value is read or written at the data port, one address higher.
 * datection finds the index port, reads the vendor and chip IDs, and fills the watchdog command
 * tables and chip name when the pair matches a supported chip. Everything else relies on that
 * shared static state. Each command table is a list of register/value pairs that executeCommands
 * writes after selecting the watchdog's logical device, so startWDT, stopWDT and setTimeout only
 * take effect after a successful datection.
 */
using System;
using System.Linq;

namespace comSIO
{
    class ChipUtils
    {

        /// <summary>
        /// Both stay 0 until datection runs; from then on dataPort is indexPort plus one.
        /// </summary>
        private static int indexPort = 0;
        private static int dataPort = 0;

        private static int ldnRegister = 0x07;
        private static int wdtLdnNumber = 0x07;
        
        private static byte[] comandStartWDT;
        private static byte[] commandStopWDT;
        private static byte[] CommandSetWDT;
        private static int vendorID;
        private static int chipID;
        private static string chipName = "";
        private static string vendorName;
        /// <summary>
        /// 255 until datection first runs; afterwards it holds the last result code.
        /// </summary>
        private static int status = 255;
        [System.Runtime.InteropServices.DllImport("inpout32.dll", EntryPoint = "Out32")]
        private static extern void Out32(UInt16 PortAddress, System.Int16 Data);
        [System.Runtime.InteropServices.DllImport("inpout32.dll", EntryPoint = "Inp32")]
        private static extern Int16 Inp32(UInt16 PortAddress);
        /// <returns>
        ///     0 - OK
        ///     1 - indexPort not detected (error)
        ///     2 - chip not detected or detected not supported chip (error)
        /// 
        /// </returns>
        public static int datection()
        {
            
            indexPort = detectIndexPort();
            // For example, index 0x4E gives data 0x4F, and 0x2E gives 0x2F.
            dataPort = indexPort + 1;

            // When no port answers, detection ends with code 1 before any register is read.
            if (indexPort == 0)
            {
                status = 1;
                return 1;
            }

            // Identification must come before loadChipData, which matches on the IDs it stores.
            detectChip();
            loadChipData();
            

            if (chipName == "")//not detect or detected not supported chip (error)
            {
                status = 2;
                return 2;
            }
            

            status = 0;
            return 0;
        }
        private static int detectIndexPort()
        {

            uint PORT = 0x4e;       /* Try 0x4E Port */
            // The sequence is sent twice and the port is read back. If the read returns the value
            // just written, this port is taken as the index port; otherwise 0x2E is tried next.
            Out32((ushort)PORT, 0x87);   /* Perform Enter Config Mode Code */
            Out32((ushort)PORT, 0x87);   /* Perform Enter Config Mode Code */

            /* Advance SuperIO chips also have a ID reg 0x20 and 0x21 */
            if (Inp32((ushort)PORT) == 0x87)
            {
                return (int)PORT;
            }


            PORT = 0x2e;    /* Try 0x2E Port */
            //0x87 Enable F8186 Registers Configuration Mode 
            Out32((ushort)PORT, 0x87);   /* Perform Enter Config Mode Code */
            Out32((ushort)PORT, 0x87);   /* Perform Enter Config Mode Code */

            /* Advance SuperIO chips also have a ID reg 0x20 and 0x21 */
            if (Inp32((ushort)PORT) == 0x87)
            {
                return (int)PORT;
            }

            // 0 means neither port answered; it is the failure value that datection tests for.
            return 0;

        }
        private static void detectChip()
        {
            //read vendor ID from chip by programm
            int LDN_register_vendor1 = getByteAtIndex(0x23);
            int LDN_register_vendor2 = getByteAtIndex(0x24);

            // Registers 0x23 and 0x24 form the vendor ID, high byte first; for example, 0x19 and
            // 0x34 give 0x19*256+0x34 = 0x1934.
            vendorID = (LDN_register_vendor1 * 256) + LDN_register_vendor2;

            int LDN_register_part1 = getByteAtIndex(0x20);
            int LDN_register_part2 = getByteAtIndex(0x21);

            // Same scheme for registers 0x20 and 0x21; for example, 0x10 and 0x10 give 0x1010.
            chipID = (LDN_register_part1 * 256) + LDN_register_part2;
        }

        private static void loadChipData() 
        {
            //Set byte codes from supported chips
             
            if (vendorID == 0x1934)//Fintek vendor id
            {
                // Only an exact vendor and chip pair fills the tables. For any other pair nothing
                // is set, so on a first detection chipName stays empty and datection returns 2.
                if (chipID == 0x1010) //F81866A
                {
                    // Each table is read two bytes at a time, as a register followed by its value.
                    comandStartWDT = new byte[] { 0xfa, 0x01, 0xf5, 0x31 };
                    commandStopWDT = new byte[] { 0xfa, 0x00, 0xf5, 0x00 };
                    CommandSetWDT = new byte[] { 0xf6, 0x05 };
                    ldnRegister = 0x07;
                    wdtLdnNumber = 0x07;
                    chipName = "F81866A";
                    vendorName = "Fintek";
                }
                if (chipID == 0x0723)//F81801
                {
                    comandStartWDT = new byte[] { 0x30, 0x01, 0xf0, 0x80, 0xf5, 0x31 };
                    commandStopWDT = new byte[] { 0x30, 0x00, 0xf0, 0x00, 0xf5, 0x51 };
                    CommandSetWDT = new byte[] { 0xf6, 0x05 };
                    ldnRegister = 0x07;
                    wdtLdnNumber = 0x07;
                    chipName = "F81801";
                    vendorName = "Fintek";
                }
            }
        }
        private static int getByteAtIndex(Int16 index) {

            // The index port's current value is saved and written back afterwards, so the access
            // leaves the index port as it found it.
            int prev = Inp32((UInt16)indexPort);
            Out32((UInt16)indexPort, index);
            Int16 val = Inp32((UInt16)dataPort);
            Out32((UInt16)indexPort, (Int16)prev);
            return val;
        }
        private static void setByteAtIndex(Int16 index,int val) {
            int prev = Inp32((UInt16)indexPort);
            Out32((UInt16)indexPort, index);
            Out32((UInt16)dataPort, (Int16)val);
            Out32((UInt16)indexPort, (Int16)prev);
        }
        private static void executeCommands(byte[] cmd) {

            // The tables are null until a supported chip is loaded, and in that case nothing is
            // written.
            if (cmd == null)
                return;
            // The logical device is selected first, so the register writes that follow go to the
            // wdtLdnNumber device.
            setLDNnumber(wdtLdnNumber);
            // Steps by two and stops before a lone final byte; a 6-byte table writes the pairs
            // starting at 0, 2 and 4, while a 5-byte table would drop its last byte.
            for (int i = 0; i < cmd.Length - 1; i += 2) {
                setByteAtIndex(cmd[i], cmd[i + 1]);
            }
        }
        public static void setTimeout(byte timeout = 0)
        {
            
            // 0 means "write the table's own value" and is never sent as a timeout.
            if (timeout == 0)
            {
                executeCommands(CommandSetWDT);
            }
            else {
                // Keeps the register from CommandSetWDT but replaces its value; for example,
                // timeout 9 writes the pair (CommandSetWDT[0], 9). CommandSetWDT must already be
                // loaded, because it is indexed directly.
                executeCommands(new byte[] { CommandSetWDT[0], timeout });
            }
        }
        public static void startWDT()
        {
            executeCommands(comandStartWDT);

        }
        public static void stopWDT()
        {
            executeCommands(commandStopWDT);
        }
        //---------------------------
        //example of commands
        //open factory mode
        public static void openLdn()
        {
            Out32((UInt16)indexPort, 0x87);
            Out32((UInt16)indexPort, 0x87);
        }
        //close factory mode 
        public static void closeLdn()
        {
            Out32((UInt16)indexPort, 0xaa);
        }
        

        public static void setLDNnumber(int deviceNumber)
        {
            // The register that selects the logical device is written through the same index/data
            // pair.
            setByteAtIndex((Int16)ldnRegister, deviceNumber);
        }
        //--------------------------
        
        //get status and info
        public static string getVendorName()
        {
            return vendorName;
        }
        public static string getChipName()
        {
            return chipName;
        }
        public static int getVendorID()
        {
            
            return vendorID;
        }
        public static int getChipID()
        {
            return chipID;
        }
        public static int getIndexPort()
        {
            
            return indexPort;
        }
        public static int getDataPort()
        {
            return dataPort;
        }
        public static int getStatus()
        {
            return status;
        }
        public static int getTimeout()
        {
            // Reads the register named by the first byte of CommandSetWDT; like setTimeout, it
            // needs that table loaded.
            return getByteAtIndex(CommandSetWDT[0]);
        }
    }
}
