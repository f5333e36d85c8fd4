/*
 * Holds six disk drive values as strings, partitions and size included, so callers must parse any
 * numbers themselves.
 */
namespace Terminal.Sdk.Models
{
    public class DeviceDiskDrive
    {
        public string Partitions { get; set; }
        public string DeviceID { get; set; }
        public string Model { get; set; }
        public string Size { get; set; }
        public string Caption { get; set; }
        public string SerialNumber { get; set; }
    }
}
