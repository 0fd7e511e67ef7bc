/*
 * Offers the languages for the language box and applies the chosen one by loading
 * Languages/<code>.xaml from the application's resources into the last merged dictionary. The
 * starting value comes from the saved settings but loads no dictionary, because the field
 * initializer does not run the setter.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ScreenRecorderPlus.Core.Configs;

namespace ScreenRecorderPlus.Core.Classes
{
    public class LanguageModel
    {
        public string RegionCode { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// ToString returns DisplayName, so a combo box bound to LanguageList shows the names.
        /// </summary>
        public override string ToString() => DisplayName;
    }

    /// <summary>
    /// The languages the language box offers and the one in use. Setting Language swaps the
    /// application's last merged dictionary, which LanguageHelper.GetValue reads.
    /// </summary>
    public class LanguageService
    {
        public static LanguageService Instance { get; } = new LanguageService();

        public List<LanguageModel> LanguageList { get; } = new List<LanguageModel>
        {
            new LanguageModel { RegionCode = "zh-CN", DisplayName = "简体中文" },
            new LanguageModel { RegionCode = "en", DisplayName = "English" },
        };

        private string language = SettingConfigSingletonProvider.GetInstance.Language ?? "";
        public string Language
        {
            get { return language; }
            set
            {
                // The value is stored before the checks, so Language reads it back even when
                // nothing is loaded because there is no running Application or the value is null
                // or empty.
                language = value;
                var dictionaries = Application.Current?.Resources.MergedDictionaries;
                if (dictionaries == null || string.IsNullOrEmpty(value))
                    return;
                var dictionary = new ResourceDictionary { Source = new Uri($"pack://application:,,,/Languages/{value}.xaml") };
                if (dictionaries.Count > 0)
                    dictionaries[dictionaries.Count - 1] = dictionary;
                else
                    dictionaries.Add(dictionary);
            }
        }
    }
}
