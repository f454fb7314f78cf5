/*
 * Drives a watchdog counter through three fixed I/O ports using the inpout32.dll Inp32/Out32
 * calls. The control register at 0xA15 holds the count-unit bit B3 and the count-enable bit B5,
 * 0xA16 holds the counter start value, and bit B0 of 0xA1A lets the counter's expiry reset the
 * machine. Every setter reads the register, changes only its own bit with an OR or AND mask and
 * writes the whole byte back, so the other bits survive. To arm the counter, callers pick the unit
 * and value with setValueInSecond or setValueInMinut, then call startCounter and enableRestart.
 * isRun reports true only when both enable bits are set.
 */
using System;
using System.Linq;

namespace WDTService
{
    public class WDTUtil
    {
        [System.Runtime.InteropServices.DllImport("inpout32.dll", EntryPoint = "Out32")]
        private static extern void Out32(ushort PortAddress, System.Int16 Data);
        [System.Runtime.InteropServices.DllImport("inpout32.dll", EntryPoint = "Inp32")]
        private static extern Int16 Inp32(ushort PortAddress);

        private const UInt16 countOutEnablePort = 0xa1a;
        /// <summary>
        /// The masks come in pairs: each OR mask sets one bit and its AND partner is the
        /// complement, so 0xFE clears only B0, 0xF7 only B3 and 0xDF only B5.
        /// </summary>
        private const byte restartEnable = 0x01;
        private const byte restartDiasble = 0xfe;
        private const UInt16 countControllPort = 0xa15;

        private const byte countInSecound = 0xf7;
        private const byte countInMinutes = 0x08;
        private const byte countEnable = 0x20;
        private const byte countDisable = 0xdf;

        //0xa16
        private const UInt16 counterValuePort = 0xa16;  //sets timer start value



        /// <summary>
        /// Reads each of the three registers once and formats it as two lowercase hex digits plus
        /// eight binary digits; for example, a byte 0x0A becomes "0x0a 00001010b".
        /// </summary>
        public static string readAllPorts()
        {
            string res = "";
            byte register = (byte)Inp32(countControllPort);
            byte countValue = (byte)Inp32(counterValuePort);
            byte register0 = (byte)Inp32(countOutEnablePort);
            res += " Read from 0xA15: 0x" + Convert.ToString(register, 16).PadLeft(2, '0') + " " + Convert.ToString(register, 2).PadLeft(8, '0') + "b";
            res += " Read from 0xA16: 0x" + Convert.ToString(countValue, 16).PadLeft(2, '0') + " " + Convert.ToString(countValue, 2).PadLeft(8, '0') + "b";
            res += " Read from 0xA1A: 0x" + Convert.ToString(register0, 16).PadLeft(2, '0') + " " + Convert.ToString(register0, 2).PadLeft(8, '0') + "b";

            return res;
        }
        //interface funktion
        //----------------------------------------------------------------------------------------------------------
        private static void secCounter()
        {
            Console.WriteLine(" Counter swithed in second mode");
            byte register = (byte)Inp32(countControllPort);
            //reset Bit B3
            register = (byte)(register & countInSecound);
            // Writes the whole modified byte back; for example, with 0x2C read, AND 0xF7 gives
            // 0x24, so only B3 drops and the enable bit B5 stays set.
            Out32(countControllPort, register);
        }
        private static void minCounter()
        {
            Console.WriteLine(" Counter swithed in minut mode");
            byte register = (byte)Inp32(countControllPort);
            //set Bit B3
            register = (byte)(register | countInMinutes);
            Out32(countControllPort, register);
        }

        private static void setValue(int value)
        {
            Console.WriteLine(" Value set: " + value);
            // The int is narrowed to 16 bits for Out32, but getCounterValue reads the port back as
            // a byte, so only the low eight bits show there.
            Out32(counterValuePort, (short)value);
        }

        public static void setValueInSecond(int value)
        {
            // The unit is switched before the value is written, so the new start value is counted
            // in the intended unit.
            secCounter();
            setValue(value);
        }
        public static void setValueInMinut(int value)
        {
            minCounter();
            setValue(value);
        }

        public static void startCounter()
        {
            Console.WriteLine("Counter started");

            byte register = (byte)Inp32(countControllPort);
            register = (byte)(register | countEnable); //for 0xa15 count enable bit B5
            Out32(countControllPort, register);
        }
        public static void stopCounter()
        {
            Console.WriteLine("Counter stoped");
            byte register = (byte)Inp32(countControllPort);
            //reset Bit B5  set to default mode
            register = (byte)(register & countDisable);  //for 0xa15 count disable bit B5
            Out32(countControllPort, register);
        }
        public static void enableRestart()
        {
            Console.WriteLine("Reset enabled");
            // Read-modify-write on 0xA1A, so only B0 changes and the port's other bits keep their
            // state.
            byte register = (byte)Inp32(countOutEnablePort);
            //set Bit B0
            register = (byte)(register | restartEnable);
            Out32(countOutEnablePort, register);
        }
        public static void disableRestart()
        {
            Console.WriteLine("Reset disabled");
            byte register = (byte)Inp32(countOutEnablePort);
            //reset Bit B0
            register = (byte)(register & restartDiasble);
            Out32(countOutEnablePort, register);

        }
        //---------
   
        public static byte getByteFromPort(UInt16 port)
        {
            return (byte)Inp32(port);
        }

        public static Boolean isResetEnabled()
        {
            // Each query does a fresh port read instead of caching, so it reflects the hardware at
            // the moment of the call.
            return ((byte)Inp32(countOutEnablePort) & restartEnable) != 0;
        }
        public static Boolean isCounterStart()
        {
            return ((byte)Inp32(countControllPort) & countEnable) != 0;
        }

        public static Boolean isRun()
        {
            // The non-short-circuit & means both registers are always read, even when the first
            // bit is clear.
            return isCounterStart() & isResetEnabled();
        }
        public static Boolean isInMinut()
        {
            return ((byte)Inp32(countControllPort) & countInMinutes) != 0;
        }
        public static int getCounterValue()
        {
            // Inp32 returns 16 bits; the byte cast keeps only the low byte, matching the 8-bit
            // register.
            return (byte)(Inp32(counterValuePort));
        }
        public static String getStatus()
        {
            // Builds one line per field, separated by \n; booleans print as True or False and the
            // count prints in decimal.
            String res = "Watch Dog Timer status";
            res += "\n";
            res += "Reset: " + isResetEnabled();
            res += "\n";
            res += "Counter: " + isCounterStart();
            res += "\n";
            res += "Count in minut: " + isInMinut();
            res += "\n";
            res += "Count value: " + getCounterValue();
            res += "\n";
            return res;
        }
    }
}
