/*
 * Reads and writes named string values under one key of the current user's registry hive.
 */
using Microsoft.Win32;

namespace ScreenRecorderPlus.EasyPay.Classes
{
    /// <summary>Small per-user values kept in the registry under HKCU\Software\ScreenRecorderPlus.</summary>
    public static class UserConfigureHelper
    {
        private const string KeyPath = @"Software\ScreenRecorderPlus";

        public static object GetRegistryKeyValue(string name)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                // Gives null when the key or the value does not exist yet.
                return key?.GetValue(name);
            }
        }

        public static void SetRegistryKey(string name, string value)
        {
            // CreateSubKey opens the key, or creates it if absent, so the first write also
            // succeeds.
            using (var key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                key.SetValue(name, value);
            }
        }
    }
}
