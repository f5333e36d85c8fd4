/*
 * Prints five device identifiers to the console, each read through a DeviceService built with a
 * console Serilog logger and a RegistryService.
 */
using Serilog;
using System;
using Terminal.Sdk.Services;

namespace DeviceInfo
{
    public static class Program
    {
        public static void Main()
        {
            ILogger logger = new LoggerConfiguration().WriteTo.Console().CreateLogger();
            var deviceService = new DeviceService(logger, new RegistryService());

            // Labels are padded to the same width so that the five values line up in one column.
            Console.WriteLine("Device GUID:            " + deviceService.TryGetDeviceGuid());
            Console.WriteLine("Device hash (registry): " + deviceService.GetDeviceHash());
            Console.WriteLine("Device hash (BIOS):     " + deviceService.TryGetDeviceHashByBIOSS());
            Console.WriteLine("Fixed disk serial:      " + deviceService.TryGetDiskDriveSerialNumber());
            Console.WriteLine("MAC address:            " + deviceService.TryGetMacAddress());
        }
    }
}
