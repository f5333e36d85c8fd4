/*
 * Reads and writes named values under one fixed subkey of HKEY_LOCAL_MACHINE, serving as the
 * IRegistryService that DeviceService uses for its device key.
 */
using Microsoft.Win32;
using Terminal.Sdk.Interfaces;

namespace Terminal.Sdk.Services
{
    public class RegistryService : IRegistryService
    {
        public RegistryService()
        {
        }
        /// <summary>
        /// The `as` cast yields null when the stored value is not a string.
        /// </summary>
        public string Read(string key, string value) => Read(key, (object)value) as string;
        /// <summary>
        /// If the subkey is missing, soft is null and the default is returned; GetValue also
        /// returns the default when the name is absent.
        /// </summary>
        public object Read(string key, object value)
        {
            object result = null;
            using (RegistryKey local = Registry.LocalMachine)
            {
                using (RegistryKey soft = local.OpenSubKey("SOFTWARE\\WOW6432Node\\BraleRia\\UpdateSystem"))
                {
                    result = soft?.GetValue(key, value) ?? value;
                    soft?.Flush();
                }
                local.Flush();
            }
            return result;
        }
        public void Write(string key, string value) => Write(key, value, RegistryValueKind.String);
        /// <summary>
        /// CreateSubKey opens the subkey for writing and creates it if needed. Any exception
        /// reaches the caller.
        /// </summary>
        public void Write(string key, object value, RegistryValueKind kind)
        {
            using (RegistryKey local = Registry.LocalMachine)
            {
                using (RegistryKey soft = local.CreateSubKey("SOFTWARE\\WOW6432Node\\BraleRia\\UpdateSystem"))
                {
                    soft.SetValue(key, value, kind);
                    soft.Flush();
                }
                local.Flush();
            }
        }
    }
}
