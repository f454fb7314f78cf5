/*
 * Tests of the two watchdogs' port work on the port I/O stand-in: ChipUtils's chip detection and
 * its command tables, and WDTUtil's read-modify-write of its three registers.
 */
using System;
using comSIO;
using WDTService;
using Xunit;

namespace WDTService.Tests
{
    public class PortTests
    {
        [Fact]
        public void DatectionGivesEachResultCode()
        {
            Assert.Equal(1, Chip.Detect(null));
            Assert.Equal(2, Chip.Detect("4e:1234:5678"));
            Assert.Equal(0, Chip.Detect(Chip.F81866A));
            Assert.Equal("F81866A", ChipUtils.getChipName());
            Assert.Equal(0x4f, ChipUtils.getDataPort());
            Assert.Equal(0, Chip.Detect(Chip.F81801));
            Assert.Equal("F81801", ChipUtils.getChipName());
            Assert.Equal(0x2e, ChipUtils.getIndexPort());
        }

        [Fact]
        public void CommandTablesReachTheWatchdogDevice()
        {
            Chip.Detect(Chip.F81801);
            ChipUtils.setTimeout(9);
            Assert.Equal(9, ChipUtils.getTimeout());
            ChipUtils.setTimeout(0);
            Assert.Equal(5, ChipUtils.getTimeout());

            ChipUtils.startWDT();
            Assert.Equal(new[] { 0x01, 0x80, 0x31 }, new[] { Chip.WatchdogRegister(0x30), Chip.WatchdogRegister(0xf0), Chip.WatchdogRegister(0xf5) });
            ChipUtils.stopWDT();
            Assert.Equal(new[] { 0x00, 0x00, 0x51 }, new[] { Chip.WatchdogRegister(0x30), Chip.WatchdogRegister(0xf0), Chip.WatchdogRegister(0xf5) });
        }

        [Fact]
        public void ConfigurationModeKeysGoToTheIndexPort()
        {
            string log = System.IO.Path.GetTempFileName();
            Chip.Detect(Chip.F81866A);
            Environment.SetEnvironmentVariable("INPOUT32_LOG", log);
            ChipUtils.openLdn();
            ChipUtils.closeLdn();
            Environment.SetEnvironmentVariable("INPOUT32_LOG", null);

            Assert.Equal("Out32 4e 87\nOut32 4e 87\nOut32 4e aa\n", System.IO.File.ReadAllText(log));
            System.IO.File.Delete(log);
        }

        [Fact]
        public void WdtUtilArmsAndDisarmsKeepingTheOtherBits()
        {
            Chip.Out32(0xa15, 0x44);
            Chip.Out32(0xa1a, 0x80);

            WDTUtil.setValueInMinut(5);
            WDTUtil.startCounter();
            Assert.False(WDTUtil.isRun());
            WDTUtil.enableRestart();
            Assert.True(WDTUtil.isRun());
            Assert.Contains("Reset: True\nCounter: True\nCount in minut: True\nCount value: 5\n", WDTUtil.getStatus());
            Assert.Equal(" Read from 0xA15: 0x6c 01101100b Read from 0xA16: 0x05 00000101b Read from 0xA1A: 0x81 10000001b", WDTUtil.readAllPorts());

            WDTUtil.setValueInSecond(7);
            Assert.False(WDTUtil.isInMinut());
            WDTUtil.stopCounter();
            WDTUtil.disableRestart();
            Assert.False(WDTUtil.isRun());
            Assert.Equal(0x44, WDTUtil.getByteFromPort(0xa15));
            Assert.Equal(0x80, WDTUtil.getByteFromPort(0xa1a));
        }
    }
}
