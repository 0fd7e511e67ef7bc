using System;
using System.Windows.Interop;
using ScreenRecorderPlus.Core.Configs;

namespace ScreenRecorderPlus.Core.Helpers.HotKeys
{
    /// <summary>
    /// Registers the three hotkeys of the settings for the UI thread and raises HotkeyReceived with
    /// the Id of the one pressed. Created on the UI thread.
    /// </summary>
    public class HotkeyListener
    {
        private const int WM_HOTKEY = 0x0312;
        public event Action<int> HotkeyReceived;

        public HotkeyListener()
        {
            ComponentDispatcher.ThreadFilterMessage += OnThreadFilterMessage;
            var settings = SettingConfigSingletonProvider.GetInstance;
            settings.StartStopHotKey.Register();
            settings.PauseResumeHotKey.Register();
            settings.ScreenshotsHotKey.Register();
        }

        private void OnThreadFilterMessage(ref MSG msg, ref bool handled)
        {
            if (msg.message == WM_HOTKEY && msg.hwnd == IntPtr.Zero)
            {
                HotkeyReceived?.Invoke((int)msg.wParam);
                handled = true;
            }
        }
    }
}
