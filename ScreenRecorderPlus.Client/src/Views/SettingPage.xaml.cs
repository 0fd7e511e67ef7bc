/*
 * Binds a settings page to the shared SettingConfigSingletonProvider instance. UserControl_Loaded
 * copies the stored values into the controls, and the handlers for stored options write each new
 * value back and call SaveConfig right away. Many of these handlers also send an analytics event
 * tagged with the view's GroupName. Three hotkey boxes turn key presses into a Hotkey change plus
 * serialized HotkeyModel JSON kept on the config, and a clear icon next to each box unregisters
 * its hotkey. The time-limit box converts minutes into RecordingConfig.RecordMillisecondLimit,
 * with a cap for users without VIP.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using GoogleAnalysis.Shared;
using Newtonsoft.Json;
using ScreenRecorderPlus.Client.Classes;
using ScreenRecorderPlus.Client.Views.Tools;
using ScreenRecorderPlus.Core.Classes;
using ScreenRecorderPlus.Core.Configs;
using ScreenRecorderPlus.Core.Helpers;
using ScreenRecorderPlus.Core.Helpers.HotKeys;
using ScreenRecorderPlus.EasyPay;

namespace ScreenRecorderPlus.Client.Views
{
    public partial class SettingPage : UserControl
    {
        /// <summary>
        /// Holds the open camera window. cbCamera_Checked sets it, and cbCamera_Unchecked closes it
        /// and sets it back to null.
        /// </summary>
        public CameraShowWindow cameraWindow;

        /// <summary>
        /// Set on the first pass through UserControl_Loaded so that later runs, such as the one
        /// from a language change, do not attach the same handlers twice.
        /// </summary>
        private bool eventHandlersAttached;

        /// <summary>
        /// The camera window factory is assigned each time a SettingPage is constructed. The lambda
        /// reads the main window handle when a window is created, not at construction.
        /// </summary>
        public SettingPage()
        {
            InitializeComponent();
            // The camera window opens on the screen the main window is on.
            CameraHelper.CreateCameraWindow = device => new CameraShowWindow(
                System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(ViewSingletonProvider.GetInstance.Main).Handle), device);
        }

        /// <summary>
        /// Runs on load and again from comboBoxLanguage_SelectionChanged, which passes null for
        /// both arguments. It copies every stored setting into the controls and then saves once.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Inside the designer the singletons and services are not used, so the method stops
            // here.
            if (IsInDesignMode(this))
                return;

            var settings = SettingConfigSingletonProvider.GetInstance;
            var languageService = LanguageService.Instance;

            comboBoxLanguage.ItemsSource = languageService.LanguageList;
            // The first language whose RegionCode contains the current Language string is chosen.
            // If none matches, the code falls back to the entry whose RegionCode is exactly "en".
            var currentLanguage = languageService.LanguageList.FirstOrDefault(l => l.RegionCode.Contains(languageService.Language));
            if (currentLanguage == null)
                currentLanguage = languageService.LanguageList.FirstOrDefault(l => l.RegionCode == "en");
            comboBoxLanguage.SelectedItem = currentLanguage;

            // An empty stored definition index selects item 2. A non-numeric index makes
            // Convert.ToInt32 throw.
            comboBoxDefinition.SelectedIndex = string.IsNullOrEmpty(settings.DefinitionIndex) ? 2 : Convert.ToInt32(settings.DefinitionIndex);
            // Writing the index back stores the default, so the config holds a value once the page
            // has loaded.
            settings.DefinitionIndex = comboBoxDefinition.SelectedIndex.ToString();
            // An empty stored index falls back to item 2, which is 24 frames per second in the
            // XAML list.
            comboBoxFPS.SelectedIndex = string.IsNullOrWhiteSpace(settings.FPSIndex) ? 2 : Convert.ToInt32(settings.FPSIndex);
            settings.FPSIndex = comboBoxFPS.SelectedIndex.ToString();

            // The language the combo box settled on, including the "en" fallback, is copied back
            // to the service and the config.
            languageService.Language = (comboBoxLanguage.SelectedItem as LanguageModel).RegionCode;
            settings.Language = languageService.Language;

            tbFolder.Text = settings.DefaultPath;
            tbStartStopHotKey.Text = settings.StartStopHotKey.ToString();
            tbPauseContinueHotKey.Text = settings.PauseResumeHotKey.ToString();
            tbScreenshotHotKey.Text = settings.ScreenshotsHotKey.ToString();

            cbCountDown.IsChecked = settings.RecordCountDown;
            cbFloatingWindow.IsChecked = settings.ShowFloatingWindow;
            cbCursorClickAndScroll.IsChecked = settings.RecordCursorClickAndScroll;
            cbCursor.IsChecked = settings.RecordCursor;
            cbCompatible.IsChecked = settings.IsCompatibleMode;

            string none = LanguageHelper.GetValue("None");
            // The clear icon beside each hotkey box is hidden when the box shows the localized
            // "None" text.
            imgClose.Visibility = tbStartStopHotKey.Text == none ? Visibility.Collapsed : Visibility.Visible;
            imgClose1.Visibility = tbPauseContinueHotKey.Text == none ? Visibility.Collapsed : Visibility.Visible;
            imgClose2.Visibility = tbScreenshotHotKey.Text == none ? Visibility.Collapsed : Visibility.Visible;

            // The single save stores any defaults filled in above. The handlers are not attached
            // yet on the first pass, so those assignments do not trigger saves of their own.
            settings.SaveConfig();

            // On later runs the handlers are already attached. Any assignment above that changes a
            // value can then raise them.
            if (eventHandlersAttached)
                return;
            eventHandlersAttached = true;

            comboBoxFPS.SelectionChanged += comboBoxFPS_SelectionChanged;
            comboBoxDefinition.SelectionChanged += comboBoxDefinition_SelectionChanged;
            comboBoxLanguage.SelectionChanged += comboBoxLanguage_SelectionChanged;
            cbCountDown.Checked += cbCountDown_Checked;
            cbCountDown.Unchecked += cbCountDown_Unchecked;
            cbFloatingWindow.Checked += cbFloatingWindow_Checked;
            cbFloatingWindow.Unchecked += cbFloatingWindow_Unchecked;
            cbCursorClickAndScroll.Checked += cbCursorClickAndScroll_Checked;
            cbCursorClickAndScroll.Unchecked += cbCursorClickAndScroll_Unchecked;
            cbCursor.Checked += cbCursor_Checked;
            cbCursor.Unchecked += cbCursor_Unchecked;
            cbCompatible.Checked += CbCompatible_Checked;
            cbCompatible.Unchecked += CbCompatible_Unchecked;
        }

        /// <summary>
        /// Compatible mode can be turned off only when DXGI is supported. Otherwise a message is
        /// shown and the box is checked again.
        /// </summary>
        private void CbCompatible_Unchecked(object sender, RoutedEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-兼容模式", ViewSingletonProvider.GetInstance.GroupName);
            if (!DxgiHelper.IsSupportDxgi())
            {
                MesgBox.ShowDialog(LanguageHelper.GetValue("NotSupportDxgi"), ViewSingletonProvider.GetInstance.Main);
                // Checking the box again raises Checked, so CbCompatible_Checked stores
                // IsCompatibleMode as true, saves, and sends its analytics event a second time.
                cbCompatible.IsChecked = true;
                return;
            }
            SettingConfigSingletonProvider.GetInstance.IsCompatibleMode = false;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        private void CbCompatible_Checked(object sender, RoutedEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-兼容模式", ViewSingletonProvider.GetInstance.GroupName);
            SettingConfigSingletonProvider.GetInstance.IsCompatibleMode = true;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        /// <summary>
        /// Lets the user pick the folder for recordings, stores it, and updates the free-space
        /// figure shown by the main view model.
        /// </summary>
        private void ChangeFolder(object sender, MouseButtonEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-选择存储位置", ViewSingletonProvider.GetInstance.GroupName);
            using var dialog = new System.Windows.Forms.FolderBrowserDialog();
            // The dialog result is not checked. A new dialog starts with an empty SelectedPath, so
            // cancelling normally ends at the empty-path test below.
            dialog.ShowDialog();
            if (string.IsNullOrWhiteSpace(dialog.SelectedPath))
                return;

            tbFolder.Text = dialog.SelectedPath;
            SettingConfigSingletonProvider.GetInstance.DefaultPath = tbFolder.Text;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
            // Free space is recalculated after the path is saved, so it reflects the new folder.
            App.Locator.MainWindowViewModel.InitFreeSpace();
        }

        private void comboBoxDefinition_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-选择画质", ViewSingletonProvider.GetInstance.GroupName);
            // The selected index is stored as a string, the same form UserControl_Loaded reads
            // back with Convert.ToInt32.
            SettingConfigSingletonProvider.GetInstance.DefinitionIndex = comboBoxDefinition.SelectedIndex.ToString();
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        private void comboBoxFPS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-选择帧率", ViewSingletonProvider.GetInstance.GroupName);
            SettingConfigSingletonProvider.GetInstance.FPSIndex = comboBoxFPS.SelectedIndex.ToString();
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        private void cbCountDown_Checked(object sender, RoutedEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-倒计时设置", ViewSingletonProvider.GetInstance.GroupName);
            SettingConfigSingletonProvider.GetInstance.RecordCountDown = true;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        private void cbCountDown_Unchecked(object sender, RoutedEventArgs e)
        {
            SettingConfigSingletonProvider.GetInstance.RecordCountDown = false;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        private void cbFloatingWindow_Checked(object sender, RoutedEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-悬浮球设置", ViewSingletonProvider.GetInstance.GroupName);
            SettingConfigSingletonProvider.GetInstance.ShowFloatingWindow = true;
            // The flag is set before ShowF runs, and the config is saved afterwards.
            App.Locator.MainWindowViewModel.ShowF();
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        private void cbFloatingWindow_Unchecked(object sender, RoutedEventArgs e)
        {
            SettingConfigSingletonProvider.GetInstance.ShowFloatingWindow = false;
            // The flag is cleared before CloseF closes the floating window.
            App.Locator.MainWindowViewModel.CloseF();
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        /// <summary>
        /// The camera window opens only when a camera device is found. Otherwise the box is
        /// unchecked again.
        /// </summary>
        private void cbCamera_Checked(object sender, RoutedEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-选择摄像头", ViewSingletonProvider.GetInstance.GroupName);
            if (!CameraHelper.CheckCameraDevice())
            {
                MesgBox.ShowDialog("未检测到摄像头设备", ViewSingletonProvider.GetInstance.Main);
                cbCamera.IsChecked = false;
                return;
            }
            // If ShowCamera returns something other than a CameraShowWindow, the as cast leaves
            // cameraWindow null.
            cameraWindow = CameraHelper.ShowCamera() as CameraShowWindow;
        }

        /// <summary>
        /// Unchecking the box raises its Unchecked event, which closes and clears cameraWindow when
        /// cbCamera_Unchecked is attached to it.
        /// </summary>
        public void CameaClose()
        {
            cbCamera.IsChecked = false;
        }

        private void cbCamera_Unchecked(object sender, RoutedEventArgs e)
        {
            if (cameraWindow != null)
            {
                cameraWindow.Close();
                cameraWindow = null;
            }
        }

        private void cbCursor_Checked(object sender, RoutedEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-选择鼠标", ViewSingletonProvider.GetInstance.GroupName);
            SettingConfigSingletonProvider.GetInstance.RecordCursor = true;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        private void cbCursor_Unchecked(object sender, RoutedEventArgs e)
        {
            SettingConfigSingletonProvider.GetInstance.RecordCursor = false;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        private void cbCursorClickAndScroll_Checked(object sender, RoutedEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-选择鼠标", ViewSingletonProvider.GetInstance.GroupName);
            SettingConfigSingletonProvider.GetInstance.RecordCursorClickAndScroll = true;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        private void cbCursorClickAndScroll_Unchecked(object sender, RoutedEventArgs e)
        {
            SettingConfigSingletonProvider.GetInstance.RecordCursorClickAndScroll = false;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        /// <summary>
        /// Stores the new language, then reruns the load step so the controls are filled again.
        /// ReloadPage is then called on the main view model.
        /// </summary>
        private void comboBoxLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LanguageService.Instance.Language = (comboBoxLanguage.SelectedItem as LanguageModel).RegionCode;
            SettingConfigSingletonProvider.GetInstance.Language = LanguageService.Instance.Language;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
            UserControl_Loaded(null, null);
            App.Locator.MainWindowViewModel.ReloadPage();
        }

        /// <summary>
        /// Escape puts back the text of the hotkey that is already stored and leaves it unchanged.
        /// </summary>
        private void CancelEditing(TextBox textBox, Hotkey hotkey)
        {
            textBox.Text = hotkey.ToString();
        }

        /// <summary>
        /// Accepts a key as the final key of a hotkey only if it is not None, not a lone Ctrl, Alt
        /// or Shift key, and not pressed while a Windows key is held.
        /// </summary>
        private bool IsValid(KeyEventArgs args)
        {
            return args.Key != Key.None
                && !args.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Windows)
                && args.Key != Key.LeftCtrl
                && args.Key != Key.RightCtrl
                && args.Key != Key.LeftAlt
                && args.Key != Key.RightAlt
                && args.Key != Key.LeftShift
                && args.Key != Key.RightShift;
        }

        /// <summary>
        /// Converts the WPF Key to a Win32 virtual-key code with KeyInterop and casts it to Forms
        /// Keys for the overload below.
        /// </summary>
        private void HotkeyEdited(Hotkey hotkey, TextBox textBox, Key newKey, Modifiers newModifiers)
        {
            HotkeyEdited(hotkey, textBox, (System.Windows.Forms.Keys)KeyInterop.VirtualKeyFromKey(newKey), newModifiers);
        }

        /// <summary>
        /// Changes the hotkey, serializes it as a HotkeyModel and saves it. The config field is
        /// chosen by the text box Name, and any name other than the first two goes to the
        /// screenshot field.
        /// </summary>
        private void HotkeyEdited(Hotkey hotkey, TextBox textBox, System.Windows.Forms.Keys newKey, Modifiers newModifiers)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-快捷键设置", ViewSingletonProvider.GetInstance.GroupName);
            // The JSON below is built from hotkey.Key and hotkey.Modifiers after Change, so it
            // holds what Change actually stored.
            hotkey.Change(newKey, newModifiers);

            string json = JsonConvert.SerializeObject(new HotkeyModel(hotkey.Key, hotkey.Modifiers, true));
            if (textBox.Name == "tbStartStopHotKey")
                SettingConfigSingletonProvider.GetInstance.HotKeyJson = json;
            else if (textBox.Name == "tbPauseContinueHotKey")
                SettingConfigSingletonProvider.GetInstance.HotkeyJsonPauseResume = json;
            else
                SettingConfigSingletonProvider.GetInstance.HotkeyJsonScreenshots = json;

            textBox.Text = hotkey.ToString();
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        /// <summary>
        /// Key handler for the start/stop box. The pause/continue and screenshot handlers below
        /// follow the same steps for their own box, hotkey and clear icon.
        /// </summary>
        private void StartStopHotKeyDown(object sender, KeyEventArgs e)
        {
            // Held-down repeats are swallowed so one press makes at most one change.
            if (e.IsRepeat)
            {
                e.Handled = true;
                return;
            }
            // Every press is marked handled so it goes no further along the event route.
            e.Handled = true;

            var hotkey = SettingConfigSingletonProvider.GetInstance.StartStopHotKey;
            switch (e.Key)
            {
                case Key.Escape:
                    CancelEditing(tbStartStopHotKey, hotkey);
                    break;
                // While Alt is held WPF reports Key.System and puts the real key in SystemKey. Alt
                // alone shows "Alt + ...", and Alt+F5, for example, becomes a hotkey of F5 with
                // Modifiers.Alt.
                case Key.System:
                    if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
                        tbStartStopHotKey.Text = "Alt + ...";
                    else
                        HotkeyEdited(hotkey, tbStartStopHotKey, e.SystemKey, Modifiers.Alt);
                    break;
                default:
                    if (IsValid(e))
                    {
                        // The WPF ModifierKeys value is cast numerically to the Modifiers type.
                        HotkeyEdited(hotkey, tbStartStopHotKey, e.Key, (Modifiers)e.KeyboardDevice.Modifiers);
                    }
                    else
                    {
                        // A lone modifier shows a partial prompt in the box. Holding Ctrl and
                        // Shift, for example, shows "Ctrl + Shift + ...", and the stored hotkey
                        // stays the same.
                        ModifierKeys modifiers = e.KeyboardDevice.Modifiers;
                        tbStartStopHotKey.Text = "";
                        if (modifiers.HasFlag(ModifierKeys.Control))
                            tbStartStopHotKey.Text += "Ctrl + ";
                        if (modifiers.HasFlag(ModifierKeys.Alt))
                            tbStartStopHotKey.Text += "Alt + ";
                        if (modifiers.HasFlag(ModifierKeys.Shift))
                            tbStartStopHotKey.Text += "Shift + ";
                        tbStartStopHotKey.Text += "...";
                    }
                    break;
            }
            imgClose.Visibility = tbStartStopHotKey.Text == LanguageHelper.GetValue("None") ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Clears the start/stop hotkey. The box shows "None", the hotkey is unregistered, and its
        /// JSON is stored as an empty string.
        /// </summary>
        private void imgClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            tbStartStopHotKey.Text = LanguageHelper.GetValue("None");
            imgClose.Visibility = Visibility.Collapsed;
            SettingConfigSingletonProvider.GetInstance.StartStopHotKey.Unregister();
            SettingConfigSingletonProvider.GetInstance.HotKeyJson = "";
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        /// <summary>
        /// Same steps as StartStopHotKeyDown, applied to the pause/continue box and
        /// PauseResumeHotKey.
        /// </summary>
        private void PauseContinueHotKeyDown(object sender, KeyEventArgs e)
        {
            if (e.IsRepeat)
            {
                e.Handled = true;
                return;
            }
            e.Handled = true;

            var hotkey = SettingConfigSingletonProvider.GetInstance.PauseResumeHotKey;
            switch (e.Key)
            {
                case Key.Escape:
                    CancelEditing(tbPauseContinueHotKey, hotkey);
                    break;
                case Key.System:
                    if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
                        tbPauseContinueHotKey.Text = "Alt + ...";
                    else
                        HotkeyEdited(hotkey, tbPauseContinueHotKey, e.SystemKey, Modifiers.Alt);
                    break;
                default:
                    if (IsValid(e))
                    {
                        HotkeyEdited(hotkey, tbPauseContinueHotKey, e.Key, (Modifiers)e.KeyboardDevice.Modifiers);
                    }
                    else
                    {
                        ModifierKeys modifiers = e.KeyboardDevice.Modifiers;
                        tbPauseContinueHotKey.Text = "";
                        if (modifiers.HasFlag(ModifierKeys.Control))
                            tbPauseContinueHotKey.Text += "Ctrl + ";
                        if (modifiers.HasFlag(ModifierKeys.Alt))
                            tbPauseContinueHotKey.Text += "Alt + ";
                        if (modifiers.HasFlag(ModifierKeys.Shift))
                            tbPauseContinueHotKey.Text += "Shift + ";
                        tbPauseContinueHotKey.Text += "...";
                    }
                    break;
            }
            imgClose1.Visibility = tbPauseContinueHotKey.Text == LanguageHelper.GetValue("None") ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Clears the pause/resume hotkey and stores an empty string as its JSON.
        /// </summary>
        private void imgClose1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            tbPauseContinueHotKey.Text = LanguageHelper.GetValue("None");
            imgClose1.Visibility = Visibility.Collapsed;
            SettingConfigSingletonProvider.GetInstance.PauseResumeHotKey.Unregister();
            SettingConfigSingletonProvider.GetInstance.HotkeyJsonPauseResume = "";
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        /// <summary>
        /// Same steps as StartStopHotKeyDown, applied to the screenshot box and ScreenshotsHotKey.
        /// </summary>
        private void ScreenshotHotKeyDown(object sender, KeyEventArgs e)
        {
            if (e.IsRepeat)
            {
                e.Handled = true;
                return;
            }
            e.Handled = true;

            var hotkey = SettingConfigSingletonProvider.GetInstance.ScreenshotsHotKey;
            switch (e.Key)
            {
                case Key.Escape:
                    CancelEditing(tbScreenshotHotKey, hotkey);
                    break;
                case Key.System:
                    if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
                        tbScreenshotHotKey.Text = "Alt + ...";
                    else
                        HotkeyEdited(hotkey, tbScreenshotHotKey, e.SystemKey, Modifiers.Alt);
                    break;
                default:
                    if (IsValid(e))
                    {
                        HotkeyEdited(hotkey, tbScreenshotHotKey, e.Key, (Modifiers)e.KeyboardDevice.Modifiers);
                    }
                    else
                    {
                        ModifierKeys modifiers = e.KeyboardDevice.Modifiers;
                        tbScreenshotHotKey.Text = "";
                        if (modifiers.HasFlag(ModifierKeys.Control))
                            tbScreenshotHotKey.Text += "Ctrl + ";
                        if (modifiers.HasFlag(ModifierKeys.Alt))
                            tbScreenshotHotKey.Text += "Alt + ";
                        if (modifiers.HasFlag(ModifierKeys.Shift))
                            tbScreenshotHotKey.Text += "Shift + ";
                        tbScreenshotHotKey.Text += "...";
                    }
                    break;
            }
            imgClose2.Visibility = tbScreenshotHotKey.Text == LanguageHelper.GetValue("None") ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Clears the screenshot hotkey and stores an empty string as its JSON.
        /// </summary>
        private void imgClose2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            tbScreenshotHotKey.Text = LanguageHelper.GetValue("None");
            imgClose2.Visibility = Visibility.Collapsed;
            SettingConfigSingletonProvider.GetInstance.ScreenshotsHotKey.Unregister();
            SettingConfigSingletonProvider.GetInstance.HotkeyJsonScreenshots = "";
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        /// <summary>
        /// Setting the text to "0" also raises tbTimeLimit_TextChanged, which sets the limit to 0
        /// as well.
        /// </summary>
        private void cbTimeLimit_Unchecked(object sender, RoutedEventArgs e)
        {
            tbTimeLimit.Text = "0";
            RecordingConfig.RecordMillisecondLimit = 0;
        }

        /// <summary>
        /// Blocks any typed text that contains a character other than 0 to 9.
        /// </summary>
        private void tbTimeLimit_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var nonDigits = new Regex("[^0-9]+");
            e.Handled = nonDigits.IsMatch(e.Text);
        }

        private void tbTimeLimit_TextChanged(object sender, TextChangedEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-选择时长", ViewSingletonProvider.GetInstance.GroupName);
            // The cap in minutes depends on GroupName. "b" or an empty name gives 5, "a" gives 2,
            // and any other name keeps 0, so for a user without VIP every positive entry becomes
            // "0".
            int freeLimitMinutes = 0;
            switch (ViewSingletonProvider.GetInstance.GroupName)
            {
                case "b":
                case "":
                    freeLimitMinutes = 5;
                    break;
                case "a":
                    freeLimitMinutes = 2;
                    break;
            }

            // For a user without VIP, a value above the cap is replaced by the cap. For example,
            // typing 9 in group "a" becomes "2". Writing Text here raises this handler once more
            // with the capped value. Text that is not a number in int range is left to the try block.
            if (!string.IsNullOrWhiteSpace(tbTimeLimit.Text) && int.TryParse(tbTimeLimit.Text, out int minutes) && minutes > freeLimitMinutes && !EasyPayHelper.IsVip)
                tbTimeLimit.Text = freeLimitMinutes.ToString();

            try
            {
                // Minutes are converted to milliseconds. For example, 3 becomes 3 * 60 * 1000 =
                // 180000. A product past int range throws and is handled like a number too long.
                RecordingConfig.RecordMillisecondLimit = checked(Convert.ToInt32(tbTimeLimit.Text) * 60 * 1000);
            }
            catch (Exception)
            {
                // An empty, non-numeric or too large box resets to "0", and the limit becomes 0. Setting the
                // text raises this handler again, and "0" then parses.
                tbTimeLimit.Text = "0";
                RecordingConfig.RecordMillisecondLimit = 0;
            }
        }

        /// <summary>
        /// True when the control is hosted in a XAML designer rather than the running app.
        /// </summary>
        public static bool IsInDesignMode(Control control)
        {
            return DesignerProperties.GetIsInDesignMode(control);
        }
    }
}
