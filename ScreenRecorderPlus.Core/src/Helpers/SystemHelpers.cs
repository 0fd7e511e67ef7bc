using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using NAudio.Wave;
using ScreenRecorderPlus.Core.Utils;

namespace ScreenRecorderPlus.Core.Helpers
{
    public static class AudioHelper
    {
        /// <summary>True when a recording (microphone) device is present.</summary>
        public static bool HasAudioEquipment()
        {
            return WaveInEvent.DeviceCount > 0;
        }

        public static bool CheckAudioDevice() => HasAudioEquipment();
    }

    public static class DxgiHelper
    {
        /// <summary>DXGI desktop duplication needs Windows 8 (6.2) or later.</summary>
        public static bool IsSupportDxgi()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= new Version(6, 2);
        }
    }

    public static class EnvironmentHelper
    {
        private const int APPMODEL_ERROR_NO_PACKAGE = 15700;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetCurrentPackageFullName(ref int packageFullNameLength, StringBuilder packageFullName);

        /// <summary>True when the program runs as a packaged (Store) app.</summary>
        public static bool IsUWPEnvironment
        {
            get
            {
                int length = 0;
                return GetCurrentPackageFullName(ref length, null) != APPMODEL_ERROR_NO_PACKAGE;
            }
        }
    }

    public static class Win32Helper
    {
        /// <summary>Restores the window and brings it to the foreground.</summary>
        public static void SetWindowUp(Window window)
        {
            var handle = new WindowInteropHelper(window).Handle;
            User32.ShowWindowAsync(handle, 1);
            User32.SetForegroundWindow(handle);
        }
    }
}
