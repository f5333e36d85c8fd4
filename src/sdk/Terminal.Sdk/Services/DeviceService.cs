/*
 * Builds Windows device identifiers from WMI hardware data, network adapters and a value kept in
 * the registry. TryGetDeviceGuid gathers six WMI classes through the Get* methods, which all go
 * through TryGetDevice. It joins selected properties with the first active MAC address, hashes the
 * result with SHA-256 and turns that hash into a GUID. GetDeviceHash instead hashes a random key
 * that TryGetRegestryDeviceKey creates once and stores through the injected registry service.
 * TryGetDeviceHashByBIOSS hashes the BIOS serial number. Lookup failures are logged through the
 * shared logger and become empty or default results rather than exceptions.
 */
using Serilog;
using System;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using Terminal.Sdk.Interfaces;
using Terminal.Sdk.Models;

namespace Terminal.Sdk.Services
{
    public class DeviceService : IDeviceService
    {
        private readonly ILogger _logger;
        private readonly IRegistryService _registryService;
        public DeviceService(ILogger logger, IRegistryService registryService)
        {
            _logger = logger;
            _registryService = registryService;
        }

        /// <summary>
        /// Turns hardware data into a GUID. The pieces are concatenated, hashed with SHA-256 and
        /// Base64-encoded. The Base64 string's GetHashCode then seeds a Random, and the first 16
        /// bytes it produces become the GUID. Returns Guid.Empty if any step throws.
        /// </summary>
        public Guid TryGetDeviceGuid()
        {
            try
            {
                DeviceProcessor processor = GetDeviceProcessor();
                DeviceSystemEnclosure system = GetDeviceSystemEnclosure();
                DeviceComputerSystem computer = GetDeviceComputerSystem();
                DeviceOperatingSystem operating = GetDeviceOperatingSystem();
                DeviceDiskDrive disk = GetDeviceDiskDrive();
                DeviceBIOS bios = GetDeviceBIOS();

                // The parts are joined without separators. A WMI class whose query failed
                // contributes the property values of its default-constructed model. The MAC part
                // comes from the first adapter that is up, so a change of adapters or link state
                // changes the result.
                string s = processor.Name + processor.Manufacturer
                    + system.SerialNumber + system.Manufacturer
                    + computer.Model + computer.Manufacturer
                    + operating.SerialNumber
                    + disk.SerialNumber
                    + bios.SerialNumber
                    + TryGetMacAddress();

                byte[] bytes = Encoding.UTF8.GetBytes(s);

                SHA256 sha256 = new SHA256Managed();
                string hash = Convert.ToBase64String(sha256.ComputeHash(bytes));

                // A Random built from a given seed always produces the same byte sequence, so
                // equal seeds give equal GUID bytes.
                Random random = new Random(hash.GetHashCode());
                byte[] guidBytes = new byte[16];
                random.NextBytes(guidBytes);

                return new Guid(guidBytes);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
            // Reached only after the catch has logged the failure.
            return Guid.Empty;
        }
        /// <summary>
        /// Uses only the registry-based key; the hardware and BIOS variants play no part in this
        /// result.
        /// </summary>
        public string GetDeviceHash()
        {
            return TryGetDeviceHashByRegistry();
        }
        /// <summary>
        /// Returns the Base64 form of the SHA-256 digest of the stored device key: 44 characters
        /// for the 32-byte digest. Returns string.Empty if hashing throws.
        /// </summary>
        public string TryGetDeviceHashByRegistry()
        {
            try
            {
                // The string form of Guid.Empty serves as the sentinel for a missing key. When no
                // DeviceKey is stored, a new one is generated and saved. When registry access
                // throws, the sentinel comes back and is hashed like any other key.
                string s = TryGetRegestryDeviceKey(Guid.Empty.ToString());
                byte[] bytes = Encoding.UTF8.GetBytes(s);

                SHA256 sha256 = new SHA256Managed();
                return Convert.ToBase64String(sha256.ComputeHash(bytes));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
            return string.Empty;
        }
        /// <summary>
        /// If the serial lookup fails, the empty serial string is still hashed, so a failed lookup
        /// returns a hash rather than an empty result.
        /// </summary>
        public string TryGetDeviceHashByBIOSS()
        {
            try
            {
                string s = TryGetBIOSSerialNumber();
                byte[] bytes = Encoding.UTF8.GetBytes(s);

                SHA256 sha256 = new SHA256Managed();
                return Convert.ToBase64String(sha256.ComputeHash(bytes));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
            return string.Empty;
        }
        /// <summary>
        /// Reads the SerialNumber of the first Win32_BIOS instance that WMI returns.
        /// </summary>
        public string TryGetBIOSSerialNumber()
        {
            try
            {
                string query = "SELECT SerialNumber FROM Win32_BIOS";
                return TryGetSerialNumber(query);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
            return string.Empty;
        }
        public string TryGetMacAddress()
        {
            try
            {
                // Keeps adapters that are up and not loopback, and writes each address byte as two
                // uppercase hex digits joined by colons; bytes 0x00, 0x1A, 0xFF give "00:1A:FF".
                // Only the first matching adapter in enumeration order is used. When none matches,
                // FirstOrDefault yields null rather than an empty string.
                return
                (
                    from nic in NetworkInterface.GetAllNetworkInterfaces()
                    where nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback
                    select nic.GetPhysicalAddress().GetAddressBytes().Select(address => address.ToString("X2")).ToArray()
                ).Select(item => string.Join(":", item)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
            return string.Empty;
        }
        /// <summary>
        /// Reads the SerialNumber of the first disk whose MediaType is 'Fixed hard disk media'.
        /// GetDeviceDiskDrive, by contrast, takes the first Win32_DiskDrive of any media type.
        /// </summary>
        [Obsolete("Не безопасно цепляться, есть кейсы неудачного получения.")]
        public string TryGetDiskDriveSerialNumber()
        {
            try
            {
                string query = "SELECT SerialNumber FROM Win32_DiskDrive WHERE MediaType='Fixed hard disk media'";
                return TryGetSerialNumber(query);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
            return string.Empty;
        }
        /// <summary>
        /// Returns the stored DeviceKey and creates it on first use. The argument serves both as
        /// the default for the read and as the marker for "missing", so a stored value equal to the
        /// marker is also replaced with a new GUID. Once written, later calls return the same GUID
        /// string for as long as the registry value exists. If the read or write throws, the marker
        /// is returned unchanged.
        /// </summary>
        public string TryGetRegestryDeviceKey(string emptyRegestryDeviceKey)
        {
            try
            {
                string key = "DeviceKey";
                string regestryDeviceKey = _registryService.Read(key, emptyRegestryDeviceKey);
                if (regestryDeviceKey == emptyRegestryDeviceKey)
                {
                    regestryDeviceKey = Guid.NewGuid().ToString();
                    _registryService.Write(key, regestryDeviceKey);
                }
                return regestryDeviceKey;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
            return emptyRegestryDeviceKey;
        }
        /// <summary>
        /// Each Get* method maps the first instance of one WMI class to a model through
        /// TryGetDevice. A class with no instance, or a failed query, yields a default-constructed
        /// model instead.
        /// </summary>
        public DeviceProcessor GetDeviceProcessor()
        {
            return TryGetDevice<DeviceProcessor>("Win32_Processor", (DeviceObject device) =>
            {
                return new DeviceProcessor()
                {
                    Caption = device.TryGetValue("Caption", _logger),
                    DeviceID = device.TryGetValue("DeviceID", _logger),
                    Manufacturer = device.TryGetValue("Manufacturer", _logger),
                    MaxClockSpeed = device.TryGetValue("MaxClockSpeed", _logger),
                    Name = device.TryGetValue("Name", _logger),
                    SocketDesignation = device.TryGetValue("SocketDesignation", _logger)
                };
            });
        }
        public DeviceSystemEnclosure GetDeviceSystemEnclosure()
        {
            return TryGetDevice<DeviceSystemEnclosure>("Win32_SystemEnclosure", (DeviceObject device) =>
            {
                return new DeviceSystemEnclosure()
                {
                    Manufacturer = device.TryGetValue("Manufacturer", _logger),
                    Model = device.TryGetValue("Model", _logger),
                    LockPresent = device.TryGetValue("LockPresent", _logger),
                    SerialNumber = device.TryGetValue("SerialNumber", _logger),
                    SMBIOSAssetTag = device.TryGetValue("SMBIOSAssetTag", _logger),
                    SecurityStatus = device.TryGetValue("SecurityStatus", _logger)
                };
            });
        }
        public DeviceComputerSystem GetDeviceComputerSystem()
        {
            return TryGetDevice<DeviceComputerSystem>("Win32_ComputerSystem", (DeviceObject device) =>
            {
                return new DeviceComputerSystem()
                {
                    Domain = device.TryGetValue("Domain", _logger),
                    Manufacturer = device.TryGetValue("Manufacturer", _logger),
                    Model = device.TryGetValue("Model", _logger),
                    Name = device.TryGetValue("Name", _logger),
                    PrimaryOwnerName = device.TryGetValue("PrimaryOwnerName", _logger),
                    TotalPhysicalMemory = device.TryGetValue("TotalPhysicalMemory", _logger)
                };
            });
        }
        public DeviceOperatingSystem GetDeviceOperatingSystem()
        {
            return TryGetDevice<DeviceOperatingSystem>("Win32_OperatingSystem", (DeviceObject device) =>
            {
                return new DeviceOperatingSystem()
                {
                    OperatingSystem = device.TryGetValue("OperatingSystem", _logger),
                    Organization = device.TryGetValue("Organization", _logger),
                    BuildNumber = device.TryGetValue("BuildNumber", _logger),
                    RegisteredUser = device.TryGetValue("RegisteredUser", _logger),
                    SerialNumber = device.TryGetValue("SerialNumber", _logger),
                    Version = device.TryGetValue("Version", _logger)
                };
            });
        }
        public DeviceDiskDrive GetDeviceDiskDrive()
        {
            return TryGetDevice<DeviceDiskDrive>("Win32_DiskDrive", (DeviceObject device) =>
            {
                return new DeviceDiskDrive()
                {
                    Partitions = device.TryGetValue("Partitions", _logger),
                    DeviceID = device.TryGetValue("DeviceID", _logger),
                    Model = device.TryGetValue("Model", _logger),
                    Size = device.TryGetValue("Size", _logger),
                    Caption = device.TryGetValue("Caption", _logger),
                    SerialNumber = device.TryGetValue("SerialNumber", _logger)
                };
            });
        }
        public DeviceBIOS GetDeviceBIOS()
        {
            return TryGetDevice<DeviceBIOS>("Win32_BIOS", (DeviceObject device) =>
            {
                return new DeviceBIOS()
                {
                    SMBIOSBIOSVersion = device.TryGetValue("SMBIOSBIOSVersion", _logger),
                    Manufacturer = device.TryGetValue("Manufacturer", _logger),
                    Name = device.TryGetValue("Name", _logger),
                    SerialNumber = device.TryGetValue("SerialNumber", _logger),
                    Version = device.TryGetValue("Version", _logger)
                };
            });
        }

        /// <summary>
        /// Runs SELECT * on the class and wraps the first ManagementObject in a DeviceObject for
        /// the mapper, then logs the mapped model. Only the first instance is read, so on machines
        /// with several processors or disks the rest are ignored. An empty result is raised as an
        /// exception so it is logged like any other failure. Every failure ends in new TResult(),
        /// which is why the new() constraint is required.
        /// </summary>
        private TResult TryGetDevice<TResult>(string className, Func<DeviceObject, TResult> func) where TResult : class, new()
        {
            try
            {
                string query = "SELECT * FROM " + className;
                using (var searcher = new ManagementObjectSearcher(query))
                {
                    using (var managementObject = searcher.Get().OfType<ManagementObject>().FirstOrDefault())
                    {
                        if (managementObject != null)
                        {
                            var result = func(new DeviceObject() { ManagementObject = managementObject });
                            _logger.Information("[Debug] Найдено устройство: {@Device}.\n  Для поиска использован запрос: {Query}", result, query);
                            return result;
                        }
                        else
                        {
                            throw new Exception("Query: " + query);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
            return new TResult();
        }
        /// <summary>
        /// Follows the same first-instance pattern as TryGetDevice but returns only SerialNumber as
        /// a string. A missing instance, or a null SerialNumber that makes ToString throw, is
        /// logged and returns string.Empty.
        /// </summary>
        private string TryGetSerialNumber(string queryString)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(queryString))
                {
                    using (var managementObject = searcher.Get().OfType<ManagementObject>().FirstOrDefault())
                    {
                        if (managementObject != null)
                        {
                            _logger.Information("[Debug] Найдено устройство: {@Device}. Для поиска использован запрос: {Query}", managementObject, queryString);
                            return managementObject["SerialNumber"].ToString();
                        }
                        else
                        {
                            throw new Exception("Unable to generate device ID. Query: " + queryString);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
            return string.Empty;
        }
    }
}
