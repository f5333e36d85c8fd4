/*
 * Declares what a device service offers: a device Guid, device hashes, BIOS, disk and MAC serials
 * returned as strings, a registry device-key lookup, and getters that return one model per
 * hardware area.
 */
using System;
using Terminal.Sdk.Models;

namespace Terminal.Sdk.Interfaces
{
    public interface IDeviceService
    {
        Guid TryGetDeviceGuid();
        string GetDeviceHash();
        string TryGetDeviceHashByRegistry();
        string TryGetDeviceHashByBIOSS();
        string TryGetBIOSSerialNumber();
        string TryGetMacAddress();
        string TryGetDiskDriveSerialNumber();
        string TryGetRegestryDeviceKey(string emptyRegestryDeviceKey);
        DeviceProcessor GetDeviceProcessor();
        DeviceSystemEnclosure GetDeviceSystemEnclosure();
        DeviceComputerSystem GetDeviceComputerSystem();
        DeviceOperatingSystem GetDeviceOperatingSystem();
        DeviceDiskDrive GetDeviceDiskDrive();
        DeviceBIOS GetDeviceBIOS();
    }
}
