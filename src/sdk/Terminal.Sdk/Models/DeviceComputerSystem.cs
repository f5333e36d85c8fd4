/*
 * Holds six computer system values, all as strings, including total physical memory; properties
 * never assigned stay null.
 */
namespace Terminal.Sdk.Models
{
    public class DeviceComputerSystem
    {
        public string Domain { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Name { get; set; }
        public string PrimaryOwnerName { get; set; }
        public string TotalPhysicalMemory { get; set; }
    }
}
