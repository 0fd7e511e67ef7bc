/*
 * Win32 imports from user32.dll: showing a window and bringing it forward, reading and changing
 * window long values, and registering and removing global hotkeys.
 */
using System;
using System.Runtime.InteropServices;

namespace ScreenRecorderPlus.Core.Utils
{
    /// <summary>
    /// The Win32 calls the program uses.
    /// </summary>
    public static class User32
    {
        [DllImport("user32.dll")]
        public static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Bound to the pointer-sized entry point, so the value comes back as IntPtr.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW")]
        public static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
        public static extern IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        /// <summary>
        /// The id given here is the one UnregisterHotKey needs in order to remove the same hotkey.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll")]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);
    }
}
