/*
 * Tests of WDTService as Program runs it: OnStart's licence check with Mono's registry values and
 * a local event log folder of the test's own, and, behind that check, what the timers and the
 * service's control requests write to the chip of the port I/O stand-in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using comSIO;
using Microsoft.Win32;
using Xunit;

namespace WDTService.Tests
{
    public class ServiceTests : IDisposable
    {
        private const string Key = @"Software\Wow6432Node\WDTManager";
        private readonly string folder = Path.Combine(Path.GetTempPath(), "wdt-service-" + Guid.NewGuid().ToString("N"));
        private readonly Dictionary<string, object> saved;

        public ServiceTests()
        {
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder);
            Environment.SetEnvironmentVariable("INPOUT32_LOG", Path.Combine(folder, "chip.log"));
            Environment.SetEnvironmentVariable("INPOUT32_CHIP", Chip.F81866A);
            Wmi.Use("Win32_BaseBoard", Wmi.Board);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Key))
            {
                saved = key.GetValueNames().ToDictionary(name => name, name => key.GetValue(name));
                foreach (string name in saved.Keys)
                {
                    key.DeleteValue(name);
                }
            }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("INPOUT32_LOG", null);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Key))
            {
                foreach (string name in key.GetValueNames())
                {
                    key.DeleteValue(name);
                }
                foreach (var value in saved)
                {
                    key.SetValue(value.Key, value.Value);
                }
            }
            Directory.Delete(folder, true);
        }

        private string EventLog()
        {
            return string.Concat(Directory.GetFiles(Path.Combine(folder, "WDTService2"), "*.log").Select(File.ReadAllText));
        }

        private static void Call(MyNewService.WDTService service, string method, params object[] args)
        {
            typeof(MyNewService.WDTService).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, args);
        }

        [Fact]
        public void OnStartWithoutKeysLogsAndStops()
        {
            Call(new MyNewService.WDTService(), "OnStart", new object[] { new string[0] });

            Assert.Contains("In init", EventLog());
            Assert.Contains("Activation error - valid coupe of keys no found.", EventLog());
            Assert.Contains("In OnStop.", EventLog());
        }

        [Fact]
        public void OnStartWithKeysAndNoValidCodeLogsAndStops()
        {
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + Key, "PrivateKey", new System.Security.Cryptography.RSACryptoServiceProvider().ToXmlString(true));
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + Key, "PublicKeyServer", new WDTLManager.EncriptorRSA().SerPublicKey());
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + Key, "ActivationCode", "[==============begin activation code===============]\r\nnot a code\r\n[==============end activation code===============]");

            Call(new MyNewService.WDTService(), "OnStart", new object[] { new string[0] });

            Assert.Contains("Activation error - no valid activation.", EventLog());
            Assert.DoesNotContain("valid coupe of keys", EventLog());
            Assert.Contains("In OnStop.", EventLog());
        }

        [Fact]
        public void BehindTheLicenceCheckTimersReloadAndControlRequestsDisarm()
        {
            // Where OnStart leaves things once its checks pass: detection 0 from the constructor,
            // ResetDelay read and the delay timer set.
            var service = new MyNewService.WDTService();
            typeof(MyNewService.WDTService).GetField("ResetDelay", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(service, 12);
            typeof(MyNewService.WDTService).GetField("timerDealy", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(service, new System.Timers.Timer(10000));

            service.OnDelayTimer(null, null);
            Assert.Equal(new[] { 0x01, 0x31 }, WatchdogEnable());
            Call(service, "OnPause");

            Assert.Matches("(?s)Out32 4e f6\nOut32 4f 21\n.*Out32 4e fa\nOut32 4f 1\n.*Out32 4e f5\nOut32 4f 31\n", File.ReadAllText(Path.Combine(folder, "chip.log")));
            Assert.Equal(new[] { 0x00, 0x00 }, WatchdogEnable());
            ChipUtils.setTimeout(77);
            Thread.Sleep(700);
            Assert.Equal(77, ChipUtils.getTimeout());
            service.OnTimer(null, null);
            Assert.Equal(12, ChipUtils.getTimeout());

            ChipUtils.setTimeout(77);
            Call(service, "OnContinue");
            Assert.Equal(new[] { 0x01, 0x31 }, WatchdogEnable());
            Thread.Sleep(700);
            Call(service, "OnPause");
            Assert.Equal(12, ChipUtils.getTimeout());

            foreach (string stop in new[] { "OnStop", "OnShutdown" })
            {
                ChipUtils.startWDT();
                Call(service, stop);
                Assert.Equal(new[] { 0x00, 0x00 }, WatchdogEnable());
            }
        }

        [Fact]
        public void AlternativeMainOutsideAUserSessionRunsTheService()
        {
            typeof(MyNewService.WDTService).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new[] { "--install" } });

            Assert.Contains("In init", EventLog());
        }

        private static int[] WatchdogEnable()
        {
            return new[] { Chip.WatchdogRegister(0xfa), Chip.WatchdogRegister(0xf5) };
        }
    }
}
