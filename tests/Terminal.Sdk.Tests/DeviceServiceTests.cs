/*
 * Tests DeviceService against a real RegistryService: the registry device key, a round trip of
 * registry values, and the MAC address format. The test and the service share one RegistryService,
 * so the test can seed and inspect the values that the service uses.
 */
using Serilog.Core;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Terminal.Sdk.Services;
using Xunit;

namespace Terminal.Sdk.Tests
{
    public class DeviceServiceTests
    {
        private readonly RegistryService _registryService = new RegistryService();
        private readonly DeviceService _deviceService;
        public DeviceServiceTests()
        {
            _deviceService = new DeviceService(Logger.None, _registryService);
        }

        internal static string Sha256(string s)
        {
            // Base64 of the SHA-256 digest of the UTF-8 bytes; the tests expect the device hashes
            // to use this same encoding.
            return Convert.ToBase64String(new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(s)));
        }

        [Fact]
        public void GetDeviceHash_ReplacesEmptyKeyAndKeepsIt()
        {
            string empty = Guid.Empty.ToString();
            _registryService.Write("DeviceKey", empty);

            string hash = _deviceService.GetDeviceHash();

            string key = _registryService.Read("DeviceKey", empty);
            Assert.NotEqual(empty, key);
            Assert.Equal(Sha256(key), hash);
            // A second call must give the same hash, so the replacement key has to be stored
            // rather than made anew on each call.
            Assert.Equal(hash, _deviceService.GetDeviceHash());
        }

        [Fact]
        public void RegistryService_ReadsWhatWasWrittenElseDefault()
        {
            _registryService.Write("TestValue", "written");

            Assert.Equal("written", _registryService.Read("TestValue", "default"));
            Assert.Equal("default", _registryService.Read("NeverWritten", "default"));
        }

        [Fact]
        public void TryGetMacAddress_IsUpperCaseHexPairsJoinedByColon()
        {
            Assert.Matches(new Regex("^[0-9A-F]{2}(:[0-9A-F]{2})*$"), _deviceService.TryGetMacAddress());
        }
    }
}
