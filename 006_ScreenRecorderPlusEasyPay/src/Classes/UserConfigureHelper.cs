using Microsoft.Win32;

namespace ScreenRecorderPlus.EasyPay.Classes
{
    /// <summary>
    /// The user's own settings kept in the registry (HKEY_CURRENT_USER\Software\ScreenRecorderPlus).
    /// </summary>
    public static class UserConfigureHelper
    {
        private const string KeyPath = @"Software\ScreenRecorderPlus";

        /// <summary>
        /// The value stored under name, or null when there is none.
        /// </summary>
        public static object GetRegistryKeyValue(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                return key?.GetValue(name);
            }
        }

        public static void SetRegistryKey(string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                key.SetValue(name, value);
            }
        }
    }
}
