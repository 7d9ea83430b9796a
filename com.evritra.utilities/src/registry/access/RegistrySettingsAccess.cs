using Microsoft.Win32;

namespace com.evritra.utilities.registry.access
{
    public static class RegistrySettingsAccess
    {
        /// <summary>
        /// The value under the machine's key (e.g. SOFTWARE\Evritra\WRITEit) as text; null when the
        /// key or value is missing or cannot be read.
        /// </summary>
        public static string ReadStringValueFromRegistry(string valueName, string keyPath)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
                {
                    object value = key == null ? null : key.GetValue(valueName);
                    return value == null ? null : value.ToString();
                }
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
