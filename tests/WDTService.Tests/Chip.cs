/*
 * Test helpers for the port I/O stand-in: places its Super I/O chip through INPOUT32_CHIP, writes
 * a port directly as the hardware would hold it, and reads a register of the watchdog's logical
 * device through ChipUtils's own index/data access.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using comSIO;

namespace WDTService.Tests
{
    static class Chip
    {
        public const string F81866A = "4e:1934:1010";
        public const string F81801 = "2e:1934:0723";

        [DllImport("inpout32.dll")]
        public static extern void Out32(ushort port, short data);

        /// <summary>
        /// Places the chip and detects it afresh; a chip name kept from an earlier detection is
        /// cleared first, as in a new process.
        /// </summary>
        public static int Detect(string chip)
        {
            Environment.SetEnvironmentVariable("INPOUT32_CHIP", chip);
            typeof(ChipUtils).GetField("chipName", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "");
            return ChipUtils.datection();
        }

        public static int WatchdogRegister(int register)
        {
            ChipUtils.setLDNnumber(0x07);
            MethodInfo read = typeof(ChipUtils).GetMethod("getByteAtIndex", BindingFlags.NonPublic | BindingFlags.Static);
            return (int)read.Invoke(null, new object[] { (short)register });
        }
    }
}
