/*
 * Looks up a string by key in the running WPF application's last merged resource dictionary, and
 * returns the key itself when the lookup fails.
 */
using System;
using System.Windows;

namespace ScreenRecorderPlus.Core.Helpers
{
    public static class LanguageHelper
    {
        public static string GetValue(string key)
        {
            try
            {
                // Only the last merged dictionary is searched, so a key that exists only in an
                // earlier dictionary falls back to the key.
                return Application.Current.Resources.MergedDictionaries[Application.Current.Resources.MergedDictionaries.Count - 1][key].ToString();
            }
            catch (Exception ex)
            {
                // No merged dictionaries, a missing key or a null value makes the lookup throw,
                // which lands here.
                return key;
            }
        }
    }
}
