/*
 * Holds the user's settings as one cached instance. GetInstance reads the JSON file on first use,
 * property setters change only that object in memory, and SaveConfig writes the whole object back.
 * Hotkey objects are built on demand from stored JSON strings and are never serialized themselves.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json;
using ScreenRecorderPlus.Core.Helpers.HotKeys;

namespace ScreenRecorderPlus.Core.Configs
{
    /// <summary>
    /// The user's settings. They are kept as JSON in ConfigPath (under the user's application-data
    /// folder) by SaveConfig and read back by the first GetInstance of the next start.
    /// </summary>
    public class SettingConfigSingletonProvider
    {
        private static string configPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ScreenRecorderPlus", "SettingConfig.json");
        private static SettingConfigSingletonProvider instance;

        /// <summary>
        /// Where the settings file is; setting it makes the next GetInstance read from there.
        /// </summary>
        public static string ConfigPath
        {
            get { return configPath; }
            // Clearing the cache drops any unsaved changes and any built Hotkey objects along with
            // it.
            set { configPath = value; instance = null; }
        }

        public static SettingConfigSingletonProvider GetInstance
        {
            get
            {
                if (instance == null)
                {
                    // A missing file gives the defaults. A file holding JSON null also gives the
                    // defaults, because DeserializeObject then returns null.
                    instance = File.Exists(ConfigPath)
                        ? JsonConvert.DeserializeObject<SettingConfigSingletonProvider>(File.ReadAllText(ConfigPath)) ?? new SettingConfigSingletonProvider()
                        : new SettingConfigSingletonProvider();
                }
                return instance;
            }
        }

        public void SaveConfig()
        {
            // The folder is created first, so the first save on a new machine does not fail for a
            // missing directory. The file is then overwritten whole.
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllText(ConfigPath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        /// <summary>
        /// These initializers are the defaults. Json.NET builds the object with them and overwrites
        /// only the keys present in the file, so settings missing from an older file keep their
        /// defaults.
        /// </summary>
        public string DefaultPath { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
        public string DefinitionIndex { get; set; }
        public string FPSIndex { get; set; }
        public string VideoFormat { get; set; }
        public string Language { get; set; }
        public bool IsCompatibleMode { get; set; }
        public bool RecordCountDown { get; set; } = true;
        public bool RecordCursor { get; set; } = true;
        public bool RecordCursorClickAndScroll { get; set; }
        public bool ShowFloatingWindow { get; set; } = true;
        public string FloatingWindowLeft { get; set; }
        public string FloatingWindowTop { get; set; }
        public bool IsFirst { get; set; } = true;
        public bool IsFirstActive { get; set; }
        public bool IsFeedBack { get; set; }
        public bool ShowSatisfactionSurveyWindow { get; set; } = true;

        /// <summary>
        /// The hotkeys as HotkeyModel JSON; an empty string means no hotkey.
        /// </summary>
        public string HotKeyJson { get; set; } = JsonConvert.SerializeObject(new HotkeyModel((int)Keys.F9, Modifiers.Alt, true));
        /// <summary>
        /// Both are enabled by default: pause/resume is Alt+F10 and screenshots is Alt+F11.
        /// </summary>
        public string HotkeyJsonPauseResume { get; set; } = JsonConvert.SerializeObject(new HotkeyModel((int)Keys.F10, Modifiers.Alt, true));
        public string HotkeyJsonScreenshots { get; set; } = JsonConvert.SerializeObject(new HotkeyModel((int)Keys.F11, Modifiers.Alt, true));

        /// <summary>
        /// Each hotkey is built once from its JSON string, so changing the string afterwards does
        /// not change a Hotkey that already exists.
        /// </summary>
        private Hotkey startStopHotKey, pauseResumeHotKey, screenshotsHotKey;
        /// <summary>
        /// Ids 1, 2 and 3 are what HotkeyListener passes to HotkeyReceived. An empty or disabled
        /// entry gives Key 0, which Register skips.
        /// </summary>
        [JsonIgnore]
        public Hotkey StartStopHotKey => startStopHotKey ??= Hotkey.FromJson(1, HotKeyJson);
        [JsonIgnore]
        public Hotkey PauseResumeHotKey => pauseResumeHotKey ??= Hotkey.FromJson(2, HotkeyJsonPauseResume);
        [JsonIgnore]
        public Hotkey ScreenshotsHotKey => screenshotsHotKey ??= Hotkey.FromJson(3, HotkeyJsonScreenshots);
    }
}
