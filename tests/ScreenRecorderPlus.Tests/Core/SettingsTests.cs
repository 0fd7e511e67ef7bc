/*
 * Writes settings to a temp JSON file and reads them back through SettingConfigSingletonProvider,
 * where assigning ConfigPath yields a fresh instance from GetInstance, as Assert.NotSame shows. It
 * also checks the defaults used when no settings file exists. Hotkeys are stored as JSON strings
 * and read back as hotkey objects.
 */
using System.IO;
using Newtonsoft.Json;
using ScreenRecorderPlus.Core.Configs;
using ScreenRecorderPlus.Core.Helpers.HotKeys;
using Xunit;

namespace ScreenRecorderPlus.Tests.Core
{
    [Collection("Core")]
    public class SettingsTests
    {
        [Fact]
        public void SavedSettingsAreReadBackAtTheNextStart()
        {
            string file = Path.Combine(Media.TempDir(), "ScreenRecorderPlus", "SettingConfig.json");
            SettingConfigSingletonProvider.ConfigPath = file;
            var settings = SettingConfigSingletonProvider.GetInstance;
            settings.DefaultPath = "/videos";
            settings.DefinitionIndex = "4";
            settings.FPSIndex = "1";
            settings.IsCompatibleMode = true;
            // A key code with Control and Shift combined as flags.
            settings.HotKeyJson = JsonConvert.SerializeObject(new HotkeyModel(0x74, Modifiers.Control | Modifiers.Shift, true));
            // An empty string clears the screenshot hotkey, which reads back with key 0.
            settings.HotkeyJsonScreenshots = "";
            settings.SaveConfig();

            SettingConfigSingletonProvider.ConfigPath = file; // the next start
            var read = SettingConfigSingletonProvider.GetInstance;
            Assert.NotSame(settings, read);
            Assert.Equal("/videos", read.DefaultPath);
            Assert.Equal("4", read.DefinitionIndex);
            Assert.Equal("1", read.FPSIndex);
            Assert.True(read.IsCompatibleMode);
            Assert.Equal(0x74, read.StartStopHotKey.Key);
            Assert.Equal(Modifiers.Control | Modifiers.Shift, read.StartStopHotKey.Modifiers);
            // A cleared hotkey stays cleared; one never changed keeps its default.
            Assert.Equal(0, read.ScreenshotsHotKey.Key);
            Assert.NotEqual(0, read.PauseResumeHotKey.Key);
            // Two hotkeys with different Ids do not clash when registered.
            Assert.NotEqual(read.StartStopHotKey.Id, read.PauseResumeHotKey.Id);
        }

        [Fact]
        public void WithoutASettingsFileTheDefaultsAreUsed()
        {
            // No file exists at this path, so GetInstance must fall back to defaults.
            SettingConfigSingletonProvider.ConfigPath = Path.Combine(Media.TempDir(), "missing.json");
            var settings = SettingConfigSingletonProvider.GetInstance;
            // IsFirst is true when no saved settings were found.
            Assert.True(settings.IsFirst);
            Assert.False(settings.IsCompatibleMode);
            Assert.NotEqual(0, settings.StartStopHotKey.Key);
        }
    }
}
