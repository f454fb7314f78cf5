/*
 * Test helper for the WMI stand-in: writes one class's instances as MOF text into a folder of the
 * test run's own and points WMI_DATA at it.
 */
using System;
using System.IO;

namespace WDTService.Tests
{
    static class Wmi
    {
        public const string Board = "instance of Win32_BaseBoard\n{\n    Manufacturer = \"Test Boards\";\n    Product = \"TB-1\";\n};\n";
        public const string BoardLines = "Manufacturer = Test Boards\r\nProduct = TB-1\r\n";

        private static readonly string folder = Path.Combine(Path.GetTempPath(), "wdt-wmi-" + Guid.NewGuid().ToString("N"));

        public static void Use(string className, string mof)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, className + ".mof"), mof);
            Environment.SetEnvironmentVariable("WMI_DATA", folder);
        }
    }
}
