using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using GoogleAnalysis.Shared;
using Newtonsoft.Json;
using ScreenRecorderPlus.Client.Classes;
using ScreenRecorderPlus.Client.ViewModels;
using ScreenRecorderPlus.Client.Views.Tools;
using ScreenRecorderPlus.Core.Configs;
using ScreenRecorderPlus.Core.Helpers;
using ScreenRecorderPlus.Core.Helpers.HotKeys;
using ScreenRecorderPlus.EasyPay;

namespace ScreenRecorderPlus.Client.Views {

    /// <summary>
    /// SettingPage
    /// </summary>
    public partial class SettingPage : UserControl {

        public SettingPage() {
            InitializeComponent();
        }

        private static MainWindowViewModel MainViewModel {
            // This is Main's DataContext. The as-cast gives null when that is not a
            // MainWindowViewModel, and every member call below would then throw.
            get { return ViewSingletonProvider.GetInstance.Main.DataContext as MainWindowViewModel; }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            var config = SettingConfigSingletonProvider.GetInstance;
            comboBoxLanguage.ItemsSource = LanguageService.Instance.LanguageList;
            // A blank stored index falls back to item 2. A stored value that is not a number makes
            // Convert.ToInt32 throw inside Loaded. Assigning SelectedIndex or IsChecked raises
            // SelectionChanged, Checked or Unchecked whenever the value changes, so attached
            // handlers run during loading too.
            comboBoxDefinition.SelectedIndex = string.IsNullOrWhiteSpace(config.DefinitionIndex) ? 2 : Convert.ToInt32(config.DefinitionIndex);
            comboBoxFPS.SelectedIndex = string.IsNullOrWhiteSpace(config.FPSIndex) ? 2 : Convert.ToInt32(config.FPSIndex);
            tbFolder.Text = config.DefaultPath;
            tbStartStopHotKey.Text = config.StartStopHotKey.ToString();
            tbPauseContinueHotKey.Text = config.PauseResumeHotKey.ToString();
            tbScreenshotHotKey.Text = config.ScreenshotsHotKey.ToString();
            cbCountDown.IsChecked = config.RecordCountDown;
            cbFloatingWindow.IsChecked = config.ShowFloatingWindow;
            cbCursorClickAndScroll.IsChecked = config.RecordCursorClickAndScroll;
            cbCursor.IsChecked = config.RecordCursor;
            // "无" is what the imgClose handlers write when they clear a hotkey. The clear icon is
            // hidden only while a box shows it.
            imgClose.Visibility = tbStartStopHotKey.Text == "无" ? Visibility.Collapsed : Visibility.Visible;
            imgClose1.Visibility = tbPauseContinueHotKey.Text == "无" ? Visibility.Collapsed : Visibility.Visible;
            imgClose2.Visibility = tbScreenshotHotKey.Text == "无" ? Visibility.Collapsed : Visibility.Visible;
        }

        private void ChangeFolder(object sender, MouseButtonEventArgs e) {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-选择存储位置");
            // The dialog result is not checked. A cancelled dialog leaves SelectedPath empty, and
            // the guard below then returns without changing anything.
            using var dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.ShowDialog();
            if (string.IsNullOrWhiteSpace(dialog.SelectedPath)) {
                return;
            }
            tbFolder.Text = dialog.SelectedPath;
            SettingConfigSingletonProvider.GetInstance.DefaultPath = tbFolder.Text;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
            // This runs last, after DefaultPath already holds the new folder and has been saved.
            MainViewModel.InitFreeSpace();
        }

        private void comboBoxDefinition_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-选择画质");
            // With no selection, SelectedIndex is -1 and "-1" is stored. Loading it back selects
            // nothing.
            SettingConfigSingletonProvider.GetInstance.DefinitionIndex = comboBoxDefinition.SelectedIndex.ToString();
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        private void comboBoxFPS_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-选择帧率");
            SettingConfigSingletonProvider.GetInstance.FPSIndex = comboBoxFPS.SelectedIndex.ToString();
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        private void cbCountDown_Checked(object sender, RoutedEventArgs e) {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-倒计时设置");
            SettingConfigSingletonProvider.GetInstance.RecordCountDown = true;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        private void cbCountDown_Unchecked(object sender, RoutedEventArgs e) {
            SettingConfigSingletonProvider.GetInstance.RecordCountDown = false;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        private void cbFloatingWindow_Checked(object sender, RoutedEventArgs e) {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-悬浮球设置");
            SettingConfigSingletonProvider.GetInstance.ShowFloatingWindow = true;
            // The flag is set before ShowF and is saved afterwards.
            MainViewModel.ShowF();
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        private void cbFloatingWindow_Unchecked(object sender, RoutedEventArgs e) {
            SettingConfigSingletonProvider.GetInstance.ShowFloatingWindow = false;
            MainViewModel.CloseF();
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        private void cbCamera_Checked(object sender, RoutedEventArgs e) {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-选择摄像头");
            var views = ViewSingletonProvider.GetInstance;
            // Resetting IsChecked raises Unchecked, so cbCamera_Unchecked runs before this
            // returns.
            if (!CameraHelper.CheckCameraDevice()) {
                MesgBox.ShowDialog("未检测到摄像头设备", views.Main);
                cbCamera.IsChecked = false;
                return;
            }
            // Only one camera window exists at a time. A second Checked reuses it, and the window
            // is created on the screen that holds the main window.
            if (views.CameraShow == null) {
                var screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(views.Main).Handle);
                views.CameraShow = new CameraShowWindow(screen, CameraHelper.GetCameraDevice());
                views.CameraShow.Show();
            }
        }

        private void cbCamera_Unchecked(object sender, RoutedEventArgs e) {
            // In record mode option 2 the camera cannot be turned off. The uncheck is undone,
            // which raises Checked again.
            if (MainViewModel.SelectedRecordMode.Option == 2) {
                cbCamera.IsChecked = true;
                return;
            }
            // The reference is cleared so that the next Checked builds a new window instead of
            // reusing a closed one.
            ViewSingletonProvider.GetInstance.CameraShow?.Close();
            ViewSingletonProvider.GetInstance.CameraShow = null;
        }

        private void cbCursor_Checked(object sender, RoutedEventArgs e) {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-选择鼠标");
            SettingConfigSingletonProvider.GetInstance.RecordCursor = true;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        private void cbCursor_Unchecked(object sender, RoutedEventArgs e) {
            SettingConfigSingletonProvider.GetInstance.RecordCursor = false;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        private void cbCursorClickAndScroll_Checked(object sender, RoutedEventArgs e) {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-选择鼠标");
            SettingConfigSingletonProvider.GetInstance.RecordCursorClickAndScroll = true;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        private void cbCursorClickAndScroll_Unchecked(object sender, RoutedEventArgs e) {
            SettingConfigSingletonProvider.GetInstance.RecordCursorClickAndScroll = false;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        private void CancelEditing(TextBox textBox, Hotkey hotkey) {
            textBox.Text = hotkey.ToString();
        }

        /// <summary>
        /// Rejects Key.None, anything held with the Windows key, and a lone Ctrl, Alt or Shift
        /// press. Those are shown as partial text instead of becoming the hotkey.
        /// </summary>
        private bool IsValid(KeyEventArgs E) {
            if (E.Key == Key.None || E.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Windows)) {
                return false;
            }
            switch (E.Key) {
            case Key.LeftCtrl:
            case Key.RightCtrl:
            case Key.LeftAlt:
            case Key.RightAlt:
            case Key.LeftShift:
            case Key.RightShift:
                return false;
            default:
                return true;
            }
        }

        private void HotkeyEdited(Hotkey HotKeyModel, TextBox textBox, Key NewKey, Modifiers NewModifiers) {
            // KeyInterop.VirtualKeyFromKey gives the Win32 virtual-key code, which is the
            // numbering Forms.Keys uses.
            HotkeyEdited(HotKeyModel, textBox, (System.Windows.Forms.Keys)KeyInterop.VirtualKeyFromKey(NewKey), NewModifiers);
        }

        private void HotkeyEdited(Hotkey HotKeyModel, TextBox textBox, System.Windows.Forms.Keys NewKey, Modifiers NewModifiers) {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-快捷键设置");
            // The hotkey is changed first, so its new Key and Modifiers are what gets serialized
            // and shown.
            HotKeyModel.Change(NewKey, NewModifiers);
            var config = SettingConfigSingletonProvider.GetInstance;
            string json = JsonConvert.SerializeObject(new HotkeyModel(HotKeyModel.Key, HotKeyModel.Modifiers, true));
            // The setting to write is chosen by the TextBox name. Any box not named here writes
            // the screenshot hotkey, so renaming a box in XAML changes which setting is saved.
            if (textBox.Name == "tbStartStopHotKey") {
                config.HotKeyJson = json;
            } else if (textBox.Name == "tbPauseContinueHotKey") {
                config.HotkeyJsonPauseResume = json;
            } else {
                config.HotkeyJsonScreenshots = json;
            }
            textBox.Text = HotKeyModel.ToString();
            config.SaveConfig();
        }

        /// <summary>
        /// The order is always Ctrl, Alt, Shift. For example, Control|Shift gives "Ctrl + Shift +
        /// ...".
        /// </summary>
        private static string PartialHotkeyText(ModifierKeys modifiers) {
            string text = "";
            if (modifiers.HasFlag(ModifierKeys.Control)) {
                text += "Ctrl + ";
            }
            if (modifiers.HasFlag(ModifierKeys.Alt)) {
                text += "Alt + ";
            }
            if (modifiers.HasFlag(ModifierKeys.Shift)) {
                text += "Shift + ";
            }
            return text + "...";
        }

        private void StartStopHotKeyDown(object sender, KeyEventArgs e) {
            // Marking the event handled keeps typed characters out of the box. Auto-repeat is
            // ignored so a held key is recorded only once.
            e.Handled = true;
            if (e.IsRepeat) {
                return;
            }
            Hotkey hotkey = SettingConfigSingletonProvider.GetInstance.StartStopHotKey;
            if (e.Key == Key.Escape) {
                CancelEditing(tbStartStopHotKey, hotkey);
            } else if (e.Key == Key.System) {
                if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt) {
                    tbStartStopHotKey.Text = "Alt + ...";
                } else {
                    HotkeyEdited(hotkey, tbStartStopHotKey, e.SystemKey, Modifiers.Alt);
                }
            } else if (IsValid(e)) {
                // The cast relies on Modifiers using the same bit values as ModifierKeys.
                HotkeyEdited(hotkey, tbStartStopHotKey, e.Key, (Modifiers)e.KeyboardDevice.Modifiers);
            } else {
                tbStartStopHotKey.Text = PartialHotkeyText(e.KeyboardDevice.Modifiers);
            }
            imgClose.Visibility = tbStartStopHotKey.Text == "无" ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Clearing unregisters the live hotkey and stores an empty JSON string, which the config
        /// treats as no hotkey.
        /// </summary>
        private void imgClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            tbStartStopHotKey.Text = "无";
            imgClose.Visibility = Visibility.Collapsed;
            SettingConfigSingletonProvider.GetInstance.StartStopHotKey.Unregister();
            SettingConfigSingletonProvider.GetInstance.HotKeyJson = "";
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        /// <summary>
        /// Same flow as StartStopHotKeyDown, for the pause/resume hotkey.
        /// </summary>
        private void PauseContinueHotKeyDown(object sender, KeyEventArgs e) {
            e.Handled = true;
            if (e.IsRepeat) {
                return;
            }
            Hotkey hotkey = SettingConfigSingletonProvider.GetInstance.PauseResumeHotKey;
            if (e.Key == Key.Escape) {
                CancelEditing(tbPauseContinueHotKey, hotkey);
            } else if (e.Key == Key.System) {
                if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt) {
                    tbPauseContinueHotKey.Text = "Alt + ...";
                } else {
                    HotkeyEdited(hotkey, tbPauseContinueHotKey, e.SystemKey, Modifiers.Alt);
                }
            } else if (IsValid(e)) {
                HotkeyEdited(hotkey, tbPauseContinueHotKey, e.Key, (Modifiers)e.KeyboardDevice.Modifiers);
            } else {
                tbPauseContinueHotKey.Text = PartialHotkeyText(e.KeyboardDevice.Modifiers);
            }
            imgClose1.Visibility = tbPauseContinueHotKey.Text == "无" ? Visibility.Collapsed : Visibility.Visible;
        }

        private void imgClose1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            tbPauseContinueHotKey.Text = "无";
            imgClose1.Visibility = Visibility.Collapsed;
            SettingConfigSingletonProvider.GetInstance.PauseResumeHotKey.Unregister();
            SettingConfigSingletonProvider.GetInstance.HotkeyJsonPauseResume = "";
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        /// <summary>
        /// Same flow as StartStopHotKeyDown, for the screenshot hotkey.
        /// </summary>
        private void ScreenshotHotKeyDown(object sender, KeyEventArgs e) {
            e.Handled = true;
            if (e.IsRepeat) {
                return;
            }
            Hotkey hotkey = SettingConfigSingletonProvider.GetInstance.ScreenshotsHotKey;
            if (e.Key == Key.Escape) {
                CancelEditing(tbScreenshotHotKey, hotkey);
            } else if (e.Key == Key.System) {
                if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt) {
                    tbScreenshotHotKey.Text = "Alt + ...";
                } else {
                    HotkeyEdited(hotkey, tbScreenshotHotKey, e.SystemKey, Modifiers.Alt);
                }
            } else if (IsValid(e)) {
                HotkeyEdited(hotkey, tbScreenshotHotKey, e.Key, (Modifiers)e.KeyboardDevice.Modifiers);
            } else {
                tbScreenshotHotKey.Text = PartialHotkeyText(e.KeyboardDevice.Modifiers);
            }
            imgClose2.Visibility = tbScreenshotHotKey.Text == "无" ? Visibility.Collapsed : Visibility.Visible;
        }

        private void imgClose2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            tbScreenshotHotKey.Text = "无";
            imgClose2.Visibility = Visibility.Collapsed;
            SettingConfigSingletonProvider.GetInstance.ScreenshotsHotKey.Unregister();
            SettingConfigSingletonProvider.GetInstance.HotkeyJsonScreenshots = "";
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        private void cbTimeLimit_Unchecked(object sender, RoutedEventArgs e) {
            // Writing Text raises TextChanged, which sets TimeLimit again from "0".
            tbTimeLimit.Text = "0";
            RecordingConfig.TimeLimit = 0;
        }

        /// <summary>
        /// Only typed text is filtered here. TextChanged converts whatever text arrives and falls
        /// back to 0 if that fails.
        /// </summary>
        private void tbTimeLimit_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            var nonDigits = new Regex("[^0-9]+");
            e.Handled = nonDigits.IsMatch(e.Text);
        }

        private void tbTimeLimit_TextChanged(object sender, TextChangedEventArgs e) {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-选择时长");
            try {
                // Non-VIP users are capped at 10. Writing "10" raises TextChanged again before
                // this call continues. An empty box makes Convert.ToInt32 throw, so it becomes
                // "0", and digits beyond the int range also end in 0.
                if (!string.IsNullOrWhiteSpace(tbTimeLimit.Text) && Convert.ToInt32(tbTimeLimit.Text) > 10 && !EasyPayHelper.IsVip) {
                    tbTimeLimit.Text = "10";
                }
                RecordingConfig.TimeLimit = Convert.ToInt32(tbTimeLimit.Text);
            } catch (Exception) {
                tbTimeLimit.Text = "0";
                RecordingConfig.TimeLimit = 0;
            }
        }
    }
}
