/*
 * Reads one named property of the wrapped ManagementObject as a string. Any exception, such as one
 * from an unset ManagementObject, is logged and yields an empty string.
 */
using Serilog;
using System;
using System.Management;

namespace Terminal.Sdk.Models
{
    public class DeviceObject
    {
        public ManagementObject ManagementObject { get; set; }

        public string TryGetValue(string key, ILogger logger)
        {
            try
            {
                return Convert.ToString(ManagementObject[key]);
            }
            catch (Exception ex)
            {
                logger.Error(ex, ex.Message);
            }
            return string.Empty;
        }
    }
}
