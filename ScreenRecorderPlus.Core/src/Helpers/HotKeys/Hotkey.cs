using System;
using System.Windows.Forms;
using Newtonsoft.Json;
using ScreenRecorderPlus.Core.Utils;

namespace ScreenRecorderPlus.Core.Helpers.HotKeys
{
    /// <summary>
    /// Same bit values as WPF's ModifierKeys and as the MOD_* flags of RegisterHotKey.
    /// </summary>
    [Flags]
    public enum Modifiers
    {
        None = 0,
        Alt = 1,
        Control = 2,
        Shift = 4,
        Win = 8
    }

    /// <summary>
    /// The JSON form of a hotkey that the settings store. Key is the virtual-key code
    /// (System.Windows.Forms.Keys value); 0 means none.
    /// </summary>
    public class HotkeyModel
    {
        public HotkeyModel(int key, Modifiers modifiers, bool enabled)
        {
            Key = key;
            Modifiers = modifiers;
            Enabled = enabled;
        }
        public int Key { get; }
        public Modifiers Modifiers { get; }
        public bool Enabled { get; }
    }

    /// <summary>
    /// A global hotkey registered for the UI thread; HotkeyListener raises its Id when pressed.
    /// </summary>
    public class Hotkey
    {
        public Hotkey(int id, int key, Modifiers modifiers)
        {
            Id = id;
            Key = key;
            Modifiers = modifiers;
        }
        public int Id { get; }
        /// <summary>The virtual-key code (System.Windows.Forms.Keys value); 0 means none.</summary>
        public int Key { get; private set; }
        public Modifiers Modifiers { get; private set; }
        public bool Registered { get; private set; }

        internal static Hotkey FromJson(int id, string json)
        {
            var model = string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<HotkeyModel>(json);
            return model != null && model.Enabled ? new Hotkey(id, model.Key, model.Modifiers) : new Hotkey(id, 0, Modifiers.None);
        }

        public bool Register()
        {
            if (Key != 0 && !Registered)
                Registered = User32.RegisterHotKey(IntPtr.Zero, Id, (uint)Modifiers, (uint)Key);
            return Registered;
        }

        public void Unregister()
        {
            if (Registered)
                User32.UnregisterHotKey(IntPtr.Zero, Id);
            Registered = false;
        }

        public void Change(Keys newKey, Modifiers newModifiers)
        {
            Unregister();
            Key = (int)newKey;
            Modifiers = newModifiers;
            Register();
        }

        public override string ToString()
        {
            if (Key == 0)
                return LanguageHelper.GetValue("None");
            string text = "";
            if (Modifiers.HasFlag(Modifiers.Control)) text += "Ctrl + ";
            if (Modifiers.HasFlag(Modifiers.Alt)) text += "Alt + ";
            if (Modifiers.HasFlag(Modifiers.Shift)) text += "Shift + ";
            return text + (Keys)Key;
        }
    }
}
