/*
 * Tests the WMI-backed parts of DeviceService. Each test writes a machine description through
 * UseWmi and then checks what the service derives from it, including how the results change when a
 * value is edited or removed.
 */
using Serilog.Core;
using System;
using System.IO;
using Terminal.Sdk.Services;
using Xunit;

namespace Terminal.Sdk.Tests
{
    // WMI_STUB_FILE is global to the process, so every test that sets it stays in this one class.
    public class WmiDeviceServiceTests
    {
        /// <summary>
        /// Two Win32_DiskDrive instances are listed with the removable one first, so the disk
        /// serial test can check that the fixed disk is chosen even though it comes later.
        /// </summary>
        private const string Machine = @"
[Win32_Processor]
Name=CPU
Manufacturer=GenuineIntel
[Win32_SystemEnclosure]
SerialNumber=ENC-1
Manufacturer=Maker
[Win32_ComputerSystem]
Model=TW-100
Manufacturer=Maker
[Win32_OperatingSystem]
SerialNumber=OS-1
[Win32_DiskDrive]
SerialNumber=USB-1
MediaType=Removable Media
[Win32_DiskDrive]
SerialNumber=DISK-1
MediaType=Fixed hard disk media
[Win32_BIOS]
SMBIOSBIOSVersion=F12
Manufacturer=AMI
Name=BIOS
SerialNumber=BIOS-1
Version=1.0
";
        private readonly DeviceService _deviceService = new DeviceService(Logger.None, new RegistryService());

        private static void UseWmi(string ini)
        {
            // A new temp file on each call lets a test swap machines partway through, as the Guid
            // and BIOS tests do.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, ini);
            Environment.SetEnvironmentVariable("WMI_STUB_FILE", file);
        }

        [Fact]
        public void TryGetDeviceGuid_IsStableAndFollowsTheHardware()
        {
            UseWmi(Machine);
            Guid guid = _deviceService.TryGetDeviceGuid();
            Assert.NotEqual(Guid.Empty, guid);
            Assert.Equal(guid, _deviceService.TryGetDeviceGuid());

            // Only the BIOS serial changes here, so the test expects the Guid to depend on that
            // serial.
            UseWmi(Machine.Replace("BIOS-1", "BIOS-2"));
            Assert.NotEqual(guid, _deviceService.TryGetDeviceGuid());
        }

        [Fact]
        public void TryGetDeviceHashByBIOSS_IsSha256OfTheBiosSerial()
        {
            UseWmi(Machine);
            Assert.Equal(DeviceServiceTests.Sha256("BIOS-1"), _deviceService.TryGetDeviceHashByBIOSS());
        }

        [Fact]
        public void TryGetDiskDriveSerialNumber_PassesOverTheRemovableDrive()
        {
            UseWmi(Machine);
            Assert.Equal("DISK-1", _deviceService.TryGetDiskDriveSerialNumber());
        }

        [Fact]
        public void GetDeviceBIOS_FillsFromTheFirstInstanceElseLeavesEmpty()
        {
            UseWmi(Machine);
            var bios = _deviceService.GetDeviceBIOS();
            Assert.Equal(new[] { "F12", "AMI", "BIOS", "BIOS-1", "1.0" },
                new[] { bios.SMBIOSBIOSVersion, bios.Manufacturer, bios.Name, bios.SerialNumber, bios.Version });

            // Removing the Version line leaves that property missing, and the expected value is
            // then empty, not null.
            UseWmi(Machine.Replace("Version=1.0", ""));
            Assert.Equal(string.Empty, _deviceService.GetDeviceBIOS().Version);

            // With no Win32_BIOS instance at all, the model is expected to keep its default null
            // values.
            UseWmi("[Win32_Processor]\nName=CPU");
            Assert.Null(_deviceService.GetDeviceBIOS().SerialNumber);
        }
    }
}
