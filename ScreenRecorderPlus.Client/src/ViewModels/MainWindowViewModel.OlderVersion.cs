/*
 * Drives the main recording window. It fills the mode, audio and format pickers, and turns start,
 * pause, continue and stop requests from buttons or global hotkeys into calls on a Recorder. It
 * keeps button visibility and the elapsed-time display in step with the shared status in
 * RecordingConfig. A start copies the selected options and saved settings into RecordingConfig,
 * builds a video source for the chosen mode, and starts a one-second DispatcherTimer whose ticks
 * count time and enforce length limits. A stop finalises the recorder on a worker task behind a
 * modal progress window, then always resets the UI through InitRecordState; Loaded must run before
 * any start, because a start reads the selections it fills.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using GoogleAnalysis.Shared;
using NetPowAnalysis;
using ScreenRecorderPlus.Client.Classes;
using ScreenRecorderPlus.Client.ViewModels.MediaLibrary;
using ScreenRecorderPlus.Client.Views.Tools;
using ScreenRecorderPlus.Core.Classes;
using ScreenRecorderPlus.Core.Configs;
using ScreenRecorderPlus.Core.Helpers;
using ScreenRecorderPlus.Core.Helpers.HotKeys;
using ScreenRecorderPlus.Core.Record;
using ScreenRecorderPlus.Core.Record.Video.VideoSourceProvider;
using ScreenRecorderPlus.Core.Utils;
using ScreenRecorderPlus.EasyPay;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Configs;

namespace ScreenRecorderPlus.Client.ViewModels
{
    /// <summary>
    /// Holds the view state the main window binds to. Every public setter raises PropertyChanged
    /// even when the value is unchanged, so bound controls refresh on each assignment.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
    {
        #region Prop
        /// <summary>
        /// Ties together the start, stop and completion reports for one recording. Each start makes
        /// a fresh value, so a stop reports the id of the most recent start.
        /// </summary>
        private string requestId { get; set; }

        /// <summary>
        /// The three selections stay null until Loaded fills the lists. DoStartRecord reads the
        /// audio, format and mode selections directly, so it depends on Loaded having run.
        /// </summary>
        private ItemViewModel selectedRecordMode;
        private ItemViewModel selectedRecordAudioMode;
        private ItemViewModel selectedRecordFormat;
        /// <summary>
        /// startBtnVisibility defaults to Visible, the enum's zero value, while the other three
        /// start Collapsed, which gives the idle layout before InitRecordState is ever called.
        /// </summary>
        private Visibility startBtnVisibility;
        private Visibility stopBtnVisibility = Visibility.Collapsed;
        private Visibility pauseBtnVisibility = Visibility.Collapsed;
        private Visibility continueBtnVisibility = Visibility.Collapsed;

        /// <summary>
        /// Two-digit strings written by RecordOnTick and cleared to empty by InitRecordState, so
        /// the time display is blank while idle.
        /// </summary>
        private string recordTimeHour;
        private string recordTimeMinute;
        private string recordTimeSecond;
        private string saveFolder;
        private string freeSpace;
        private string expectedTime;
        // True from the start of DoStartRecord until it returns, while the status still reads
        // Stopped.
        private bool isStarting;

        public ObservableCollection<ItemViewModel> RecordModeList { get; set; }

        public ItemViewModel SelectedRecordMode
        {
            get { return selectedRecordMode; }
            set
            {
                selectedRecordMode = value;
                RaisePropertyChanged(() => SelectedRecordMode);
            }
        }

        public ObservableCollection<ItemViewModel> RecordAudioModeList { get; set; }

        public ItemViewModel SelectedRecordAudioMode
        {
            get { return selectedRecordAudioMode; }
            set
            {
                selectedRecordAudioMode = value;
                RaisePropertyChanged(() => SelectedRecordAudioMode);
            }
        }

        public ObservableCollection<ItemViewModel> RecordFormatList { get; set; }

        public ItemViewModel SelectedRecordFormat
        {
            get { return selectedRecordFormat; }
            set
            {
                selectedRecordFormat = value;
                RaisePropertyChanged(() => SelectedRecordFormat);
            }
        }

        public Visibility StartBtnVisibility
        {
            get { return startBtnVisibility; }
            set
            {
                startBtnVisibility = value;
                RaisePropertyChanged(() => StartBtnVisibility);
            }
        }
        
        public Visibility StopBtnVisibility
        {
            get { return stopBtnVisibility; }
            set
            {
                stopBtnVisibility = value;
                RaisePropertyChanged(() => StopBtnVisibility);
            }
        }
        
        public Visibility PauseBtnVisibility
        {
            get { return pauseBtnVisibility; }
            set
            {
                pauseBtnVisibility = value;
                RaisePropertyChanged(() => PauseBtnVisibility);
            }
        }

        public Visibility ContinueBtnVisibility
        {
            get { return continueBtnVisibility; }
            set
            {
                continueBtnVisibility = value;
                RaisePropertyChanged(() => ContinueBtnVisibility);
            }
        }

        public string RecordTimeHour
        {
            get { return recordTimeHour; }
            set
            {
                recordTimeHour = value;
                RaisePropertyChanged(() => RecordTimeHour);
            }
        }

        public string RecordTimeMinute
        {
            get { return recordTimeMinute; }
            set
            {
                recordTimeMinute = value;
                RaisePropertyChanged(() => RecordTimeMinute);
            }
        }

        public string RecordTimeSecond
        {
            get { return recordTimeSecond; }
            set
            {
                recordTimeSecond = value;
                RaisePropertyChanged(() => RecordTimeSecond);
            }
        }

        public string SaveFolder
        {
            get { return saveFolder; }
            set
            {
                saveFolder = value;
                RaisePropertyChanged(() => SaveFolder);
            }
        }

        public string FreeSpace
        {
            get { return freeSpace; }
            set
            {
                freeSpace = value;
                RaisePropertyChanged(() => FreeSpace);
            }
        }

        public string ExpectedTime
        {
            get { return expectedTime; }
            set
            {
                expectedTime = value;
                RaisePropertyChanged(() => ExpectedTime);
            }
        }

        public RelayCommand LoadedCommand { get; }
        public RelayCommand StartRecordCommand { get; }
        public RelayCommand PauseRecordCommand { get; }
        public RelayCommand ContinueRecordCommand { get; }
        public RelayCommand StopRecordCommand { get; }
        public RelayCommand RecordModeSelectionChanged { get; }
        public RelayCommand RecordAudioModeSelectionChanged { get; }
        public RelayCommand RecordFormatSelectionChanged { get; }

        #endregion

        /// <summary>
        /// The recorder for the current session. DoStartRecord creates it near the end of setup,
        /// and DoStopRecord disposes and clears it on both its early-return path and its normal
        /// path.
        /// </summary>
        public Recorder GetRecorder { get; set; }

        /// <summary>
        /// Created in the constructor, with its events routed to Listener_HotkeyReceived.
        /// </summary>
        public HotkeyListener Listener { get; set; }

        public MainWindowViewModel()
        {

            // The hotkey ids this handler compares against are read from the settings singleton at
            // each event rather than cached here.
            Listener = new HotkeyListener();
            Listener.HotkeyReceived += Listener_HotkeyReceived;
            RecordModeList = new ObservableCollection<ItemViewModel>();
            RecordAudioModeList = new ObservableCollection<ItemViewModel>();
            RecordFormatList = new ObservableCollection<ItemViewModel>();

            // Each command wraps one handler. The lists are filled later in Loaded, not here, so
            // the selections are still null after construction.
            LoadedCommand = new RelayCommand(Loaded);
            StartRecordCommand = new RelayCommand(StartRecord);
            PauseRecordCommand = new RelayCommand(PauseRecord);
            ContinueRecordCommand = new RelayCommand(ContinueRecord);
            StopRecordCommand = new RelayCommand(StopRecord);
            RecordModeSelectionChanged = new RelayCommand(DoRecordModeSelectionChanged);
            RecordAudioModeSelectionChanged = new RelayCommand(DoRecordAudioModeSelectionChanged);
            RecordFormatSelectionChanged = new RelayCommand(DoRecordFormatSelectionChanged);
        }

        #region GlobalHotKey

        /// <summary>
        /// Each hotkey id is tested on its own rather than in an else chain, so if two settings
        /// held the same id, every matching branch would run. Start/stop toggles on the shared
        /// status: Stopped starts, while Recording or Paused both stop. Pause/resume does nothing
        /// while Stopped.
        /// </summary>
        private void Listener_HotkeyReceived(int HotkeyId)
        {
            if (HotkeyId == SettingConfigSingletonProvider.GetInstance.StartStopHotKey.Id)
            {
                if (ScreenRecorderPlus.Core.Configs.RecordingConfig.GetRecordStatus == RecordStatus.Stopped)
                {
                    try
                    {
                        // Most start errors are caught inside DoStartRecord. This catch shows
                        // anything that escapes and skips the remaining hotkey checks.
                        DoStartRecord("快捷键");
                    }
                    catch (System.Exception ex)
                    {
                        MessageBox.Show(ex.ToString());
                        return;
                    }
                }
                else
                {
                    // Restores the main window and sets Topmost on and then off, which raises it
                    // above other windows without leaving it pinned, before the stop shows its
                    // progress dialog over it.
                    ViewSingletonProvider.GetInstance.Main.WindowState = WindowState.Normal;
                    ViewSingletonProvider.GetInstance.Main.Topmost = true;
                    ViewSingletonProvider.GetInstance.Main.Topmost = false;

                    DoStopRecord("快捷键");
                }
            }

            if (HotkeyId == SettingConfigSingletonProvider.GetInstance.ScreenshotsHotKey.Id)
            {
                // Screenshots go straight to the shared utility with a null argument, whatever the
                // recording status.
                ScreenRecorderPlus.Core.Utils.Utils.DoScreenShots(null);
            }

            if (HotkeyId == SettingConfigSingletonProvider.GetInstance.PauseResumeHotKey.Id)
            {
                if (ScreenRecorderPlus.Core.Configs.RecordingConfig.GetRecordStatus == RecordStatus.Paused)
                {
                    DoContinueRecord("快捷键");
                }
                else if (ScreenRecorderPlus.Core.Configs.RecordingConfig.GetRecordStatus == RecordStatus.Recording)
                {
                    DoPauseRecord("快捷键");
                }
            }
        }

        #endregion

        #region RecordFunction

        /// <summary>
        /// Runs once the window loads and prepares everything a start depends on: the lists with
        /// their default selections, the free-space text and the floating window, which is created
        /// here and then shown or hidden by the setting. DoLogin is async void, so Loaded carries
        /// on as soon as the login check yields and does not wait for its result.
        /// </summary>
        private void Loaded()
        {
            DoLogin();
            InitRecordModeList();
            InitRecordAudioModeList();
            InitRecordFormatList();
            InitFreeSpace();
            // ShowFloat must come before ShowF or CloseF, because those two use the floating
            // window without a null check.
            ShowFloat();
            if (SettingConfigSingletonProvider.GetInstance.ShowFloatingWindow)
            {
                ShowF();
            }
            else
            {
                CloseF();
            }

            // A trial offer lasts one day from the creation time of the payment config file.
            // Example: a file created 3 hours ago gives 24h − 3h = 21h remaining, so the popup
            // shows. After 25 hours the value is −1h and nothing shows.
            if (!EasyPayHelper.IsVip && File.Exists(PaymentConfig.newConfigPath))
            {
                PaymentConfig.TimeRemaining = TimeSpan.FromDays(1) - (DateTime.Now - File.GetCreationTime(PaymentConfig.newConfigPath));
                if (PaymentConfig.TimeRemaining > new TimeSpan(0))
                {
                    // Task.Run plus a BeginInvoke back onto the UI thread queues the modal popup
                    // instead of opening it inside Loaded, so Loaded returns first.
                    Task.Run(() => DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        new PromotionOfPopups { Owner = ViewSingletonProvider.GetInstance.Main }.ShowDialog();
                    }));
                }
            }
        }

        private void StartRecord()
        {
            DoStartRecord("首页");
        }

        /// <summary>
        /// Builds and starts one recording session, in order: settings save and analytics; the
        /// window minimises and the countdown blocks; the buttons switch to the recording layout;
        /// the timer and output folder are prepared; options are copied into RecordingConfig; the
        /// video source is built and the recorder started. Any exception shows a message box and
        /// runs StopRecord. With the status still Stopped, that call disposes any recorder already
        /// made and resets the UI.
        /// </summary>
        public void DoStartRecord(string source)
        {
            // A start that arrives during the countdown or setup of another is ignored.
            if (isStarting)
            {
                return;
            }
            isStarting = true;
            try
            {
                requestId = Guid.NewGuid().ToString();
                // Clearing IsFirst and saving happen before anything can fail, so they persist
                // even if the start later throws.
                SettingConfigSingletonProvider.GetInstance.IsFirst = false;
                SettingConfigSingletonProvider.GetInstance.SaveConfig();
                NetPowAnalysisManager.ReportCompletionRate("startRecording", requestId);
                AnalysisServices.SendNewDataBuriedPoint("录屏-开始录制");
                AnalysisServices.SendNewDataBuriedPoint(string.Format("录屏-{0}-开始录制", source));
                // ShowCountdown blocks on a modal countdown dialog when that setting is on, so the
                // recorder is not built until the dialog closes.
                ViewSingletonProvider.GetInstance.Main.WindowState = WindowState.Minimized;
                ShowCountdown();
                StartBtnVisibility = Visibility.Collapsed;
                StopBtnVisibility = Visibility.Visible;
                PauseBtnVisibility = Visibility.Visible;
                // The timer is created only when none exists. DoStopRecord unsubscribes and nulls
                // it, so each session after a stop gets a new timer with a single Tick handler.
                // Render priority on the application dispatcher keeps its ticks on the UI thread.
                if (RecordingConfig.RecordTimer == null)
                {
                    RecordingConfig.RecordTimer = new DispatcherTimer(DispatcherPriority.Render, Application.Current.Dispatcher);
                    RecordingConfig.RecordTimer.Interval = new TimeSpan(0, 0, 1);
                    RecordingConfig.RecordTimer.Tick += RecordOnTick;
                }

                // Output goes into a per-day folder under DefaultPath named yyyyMMdd, and the file
                // name is the start time as HH-mm-ss. For example, a start at 14:05:09 gives the
                // name 14-05-09 in that day's folder. The extension is the chosen format's display
                // name in lower case, such as mp4.
                if (!Directory.Exists(Path.Combine(SettingConfigSingletonProvider.GetInstance.DefaultPath, "ScreenRecorderFiles", DateTime.Now.ToString("yyyyMMdd"))))
                {
                    Directory.CreateDirectory(Path.Combine(SettingConfigSingletonProvider.GetInstance.DefaultPath, "ScreenRecorderFiles", DateTime.Now.ToString("yyyyMMdd")));
                }

                // These RecordingConfig values are read again after the stop by
                // SendVedioInfoDataBuriedPoint for the completion analytics.
                RecordingConfig.AudioOption = SelectedRecordAudioMode.Option;
                RecordingConfig.CurrentExtension = SelectedRecordFormat.DisplayName.ToLower();
                RecordingConfig.CurrentFileName = DateTime.Now.ToString("HH-mm-ss");
                RecordingConfig.CurrentSavePath = Path.Combine(SettingConfigSingletonProvider.GetInstance.DefaultPath, "ScreenRecorderFiles", DateTime.Now.ToString("yyyyMMdd"));
                // In camera mode the provider comes from the camera window's source, or stays null
                // when that window is absent.
                ScreenRecorderPlus.Core.Record.Video.VideoSourceProvider.IVideoSourceProvider provider = null;

                RecordingConfig.IsVip = EasyPayHelper.IsVip;
                //变更后帧率档次：60，30，24，15
                
                switch (SettingConfigSingletonProvider.GetInstance.FPSIndex)
                {
                    case "0":
                        RecordingConfig.SelectedFPS = 60;
                        break;
                    case "1":
                        RecordingConfig.SelectedFPS = 30;
                        break;
                    case "2":
                        RecordingConfig.SelectedFPS = 24;
                        break;
                    case "3":
                        RecordingConfig.SelectedFPS = 15;
                        break;
                }
                
                // 变更后清晰度档次：原画，超清，高清，标清，一般
                switch (SettingConfigSingletonProvider.GetInstance.DefinitionIndex)
                {
                    case "0":
                        RecordingConfig.SelectedBitRate = 44236800;
                        break;
                    case "1":
                        RecordingConfig.SelectedBitRate = 18432000;
                        break;
                    case "2":
                        RecordingConfig.SelectedBitRate = 10368000;
                        break;
                    case "3":
                        RecordingConfig.SelectedBitRate = 4608000;
                        break;
                    case "4":
                        RecordingConfig.SelectedBitRate = 1536000;
                        break;
                }

                switch (SelectedRecordMode.Option)
                {
                    //全屏
                    case 0:
                        provider =
                            new ScreenRecorderPlus.Core.Record.Video.VideoSourceProvider.FullScreenSourceProvider();

                        break;
                    //区域
                    case 1:
                        {
                            // The picker rectangle is scaled by the DPI ratio, then its height and
                            // width are rounded down to even numbers. Example: a 301×201 region at
                            // ratio 1.5 becomes 451×301 after truncation and 450×300 after the
                            // even step. The position is scaled but not rounded.
                            var rec = ViewSingletonProvider.GetInstance.RegionPicker.GetRectangle();
                            rec.X = (int)(rec.X * ScreenRecorderPlus.Core.Utils.Utils.DpiRatio());
                            rec.Y = (int)(rec.Y * ScreenRecorderPlus.Core.Utils.Utils.DpiRatio());
                            rec.Height = (int)(rec.Height * ScreenRecorderPlus.Core.Utils.Utils.DpiRatio());
                            rec.Width = (int)(rec.Width * ScreenRecorderPlus.Core.Utils.Utils.DpiRatio());
                            rec.Height = rec.Height - rec.Height % 2;
                            rec.Width = rec.Width - rec.Width % 2;
                            provider =
                                new ScreenRecorderPlus.Core.Record.Video.VideoSourceProvider.RegionSourceProvider(rec);
                            // The picker is switched into its recording state only after the
                            // provider has taken its rectangle.
                            ViewSingletonProvider.GetInstance.RegionPicker.StartRecordRegion();
                            break;
                        }
                    //全屏+摄像头
                    case 2:
                        provider = ViewSingletonProvider.GetInstance.CameraShow?.CameraSource;
                        break;
                }
                RecordingConfig.RecordMouse = SettingConfigSingletonProvider.GetInstance.RecordCursor;
                RecordingConfig.RecordMouseClickAndScroll = SettingConfigSingletonProvider.GetInstance.RecordCursorClickAndScroll;
                // Blocks the calling thread, normally the UI thread, for half a second before the
                // recorder is created.
                System.Threading.Thread.Sleep(500);
                // The recorder is assigned before StartRecording runs, so if that call throws, the
                // stop path in the catch still finds it and disposes it.
                GetRecorder = new Recorder(provider);
                GetRecorder.StartRecording();
                // The status is set last, so a hotkey that arrives during setup still sees
                // Stopped; isStarting keeps it from starting a second recorder.
                RecordingConfig.RecordTimer.Start();
                RecordingConfig.GetRecordStatus = RecordStatus.Recording;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                StopRecord();
            }
            finally
            {
                isStarting = false;
            }

        }

        /// <summary>
        /// Runs once per second on the UI thread while recording. Pausing stops the timer, so
        /// paused time is not counted. Each tick adds one second, updates the two-digit fields and
        /// the floating label (for example 00:01:05), then checks the limits. Hours is the TimeSpan
        /// hours component, so it shows only 0 to 23.
        /// </summary>
        private void RecordOnTick(object sender, EventArgs e)
        {
            RecordingConfig.RecordTime += TimeSpan.FromSeconds(1);
            RecordTimeHour = RecordingConfig.RecordTime.Hours.ToString("00");
            RecordTimeMinute = RecordingConfig.RecordTime.Minutes.ToString("00");
            RecordTimeSecond = RecordingConfig.RecordTime.Seconds.ToString("00");
            if (ViewSingletonProvider.GetInstance.Floating != null)
            {
                ViewSingletonProvider.GetInstance.Floating.lbRecordTime.Content = RecordingConfig.RecordTime.ToString();
            }
            // Without VIP, recording stops once 300 seconds have been counted. The main window is
            // then restored and brought forward before the modal limit prompt opens.
            if (!RecordingConfig.IsVip)
            {
                if (RecordingConfig.RecordTime.TotalSeconds >= 300)
                {
                    // StopRecord resets RecordTime to zero through InitRecordState, so the user
                    // time-limit check below cannot fire a second stop on the same tick.
                    StopRecord();
                    var hwnd = new WindowInteropHelper(Application.Current.MainWindow).Handle;
                    User32.ShowWindowAsync(hwnd, 1);
                    User32.SetForegroundWindow(hwnd);
                    var revisionPromptWindow = new RevisionTimeLimitPromptWindow { Owner = ViewSingletonProvider.GetInstance.Main };
                    revisionPromptWindow.ShowDialog();
                }
            }
            // TimeLimit is in minutes, and 0 means no limit. Example: TimeLimit 2 gives 120
            // seconds, and because the test is strictly greater, the stop happens on the tick that
            // reaches 121 seconds.
            if (RecordingConfig.TimeLimit != 0)
            {
                int seconds = Convert.ToInt32(RecordingConfig.TimeLimit) * 60;
                if (RecordingConfig.RecordTime.TotalSeconds > seconds)
                {
                    StopRecord();
                }
            }
        }

        private void PauseRecord()
        {
            DoPauseRecord("首页");
        }

        /// <summary>
        /// Pauses the recorder before marking the status Paused and stopping the timer, so the time
        /// display freezes along with the recording. The floating window icons are set directly,
        /// separately from the bound button properties. The modal prompt is shown last. Any failure
        /// ends the whole session through StopRecord.
        /// </summary>
        public void DoPauseRecord(string source)
        {
            try
            {
                if (ViewSingletonProvider.GetInstance.Floating != null)
                {
                    ViewSingletonProvider.GetInstance.Floating.imgPause.Visibility = Visibility.Collapsed;
                    ViewSingletonProvider.GetInstance.Floating.imgContinue.Visibility = Visibility.Visible;
                }

                GetRecorder?.Pause();
                RecordingConfig.GetRecordStatus = RecordStatus.Paused;
                PauseBtnVisibility = Visibility.Collapsed;
                ContinueBtnVisibility = Visibility.Visible;
                RecordingConfig.RecordTimer?.Stop();
                PromptPopup pop = new PromptPopup(LanguageHelper.GetValue("Pause"));
                pop.ShowDialog();
            }
            catch (Exception ex)
            {
                StopRecord();
            }
        }

        private void ContinueRecord()
        {
            DoContinueRecord("首页");
        }

        /// <summary>
        /// The modal prompt is shown before the timer and recorder resume, so recording continues
        /// only after the prompt closes. The status returns to Recording last. Any failure ends the
        /// session through StopRecord.
        /// </summary>
        public void DoContinueRecord(string source)
        {
            try
            {
                if (ViewSingletonProvider.GetInstance.Floating != null)
                {
                    ViewSingletonProvider.GetInstance.Floating.imgPause.Visibility = Visibility.Visible;
                    ViewSingletonProvider.GetInstance.Floating.imgContinue.Visibility = Visibility.Collapsed;
                }
                PauseBtnVisibility = Visibility.Visible;
                ContinueBtnVisibility = Visibility.Collapsed;
                PromptPopup pop = new PromptPopup(LanguageHelper.GetValue("Continue"));
                pop.ShowDialog();
                RecordingConfig.RecordTimer?.Start();
                GetRecorder?.Continue();
                RecordingConfig.GetRecordStatus = RecordStatus.Recording;
            }
            catch (Exception ex)
            {
                StopRecord();
            }
        }

        private void StopRecord()
        {
            DoStopRecord("首页");
        }

        /// <summary>
        /// Returns all session UI to idle: buttons, the floating window's home page, blank time
        /// fields, closed progress and drawing windows, the region picker out of its recording
        /// state, and RecordTime at zero. No other method here sets the status back to Stopped.
        /// </summary>
        public void InitRecordState()
        {
            StartBtnVisibility = Visibility.Visible;
            StopBtnVisibility = Visibility.Collapsed;
            PauseBtnVisibility = Visibility.Collapsed;
            ContinueBtnVisibility = Visibility.Collapsed;
            ViewSingletonProvider.GetInstance.Floating?.ShowHomePage();
            RecordTimeHour = "";
            RecordTimeMinute = "";
            RecordTimeSecond = "";
            ViewSingletonProvider.GetInstance.Progress?.Close();
            RecordingConfig.GetRecordStatus = RecordStatus.Stopped;
            ViewSingletonProvider.GetInstance.RegionPicker?.EndRecordRegion();
            RecordingConfig.RecordTime = TimeSpan.Zero;
            ViewSingletonProvider.GetInstance.DrawingBoard?.Close();
        }

        /// <summary>
        /// Stops the session and waits, behind a modal progress window, for the recorder to finish.
        /// StopRecordingAndShowProgressWindow runs on a new task and closes the dialog by setting
        /// DialogResult. Only a true result sends the completion events and opens or refreshes the
        /// media library. The finally block resets the UI on the main window's dispatcher whether
        /// the stop ran, returned early or threw.
        /// </summary>
        public void DoStopRecord(string source)
        {
            try
            {
                // Set before the early return, so every stop call marks the payment source.
                ViewSingletonProvider.GetInstance.SourcePayment = "screenrecord";

                // A second stop is a no-op. The finally block still runs, so the UI is reset
                // either way. A recorder made by a start that then failed is still released.
                if (RecordingConfig.GetRecordStatus == RecordStatus.Stopped)
                {
                    GetRecorder?.Dispose();
                    GetRecorder = null;
                    return;
                }
                // Reached only when the session is Recording or Paused.
                NetPowAnalysisManager.ReportCompletionRate("stopRecording", requestId);
                AnalysisServices.SendNewDataBuriedPoint("录屏-结束录制");
                AnalysisServices.SendNewDataBuriedPoint(string.Format("录屏-{0}-结束录制", source));
                // Unsubscribing and clearing the timer makes the next start build a fresh one.
                RecordingConfig.RecordTimer?.Stop();
                RecordingConfig.RecordTimer.Tick -= RecordOnTick;
                RecordingConfig.RecordTimer = null;
                ViewSingletonProvider.GetInstance.Main.Show();
                ViewSingletonProvider.GetInstance.Main.WindowState = WindowState.Normal;
                ViewSingletonProvider.GetInstance.Progress = new ProgressWindow();
                ViewSingletonProvider.GetInstance.Progress.pb.Value = 0;
                ViewSingletonProvider.GetInstance.Progress.Owner = ViewSingletonProvider.GetInstance.Main;
                // The task only starts the async method, which hands control back to the task at
                // its first await. Completion is therefore signalled through the dialog result,
                // not through the task. ShowDialog blocks until the worker sets DialogResult.
                Task t = new Task(StopRecordingAndShowProgressWindow);
                t.Start();
                ViewSingletonProvider.GetInstance.Progress?.ShowDialog();
                // The recorder is disposed only after the dialog closes, that is, after
                // StopRecording has completed or failed.
                GetRecorder?.Dispose();
                GetRecorder = null;
                if (ViewSingletonProvider.GetInstance.Progress.DialogResult == true)
                {
                    NetPowAnalysisManager.ReportCompletionRate("completeRecord", requestId);
                    AnalysisServices.SendNewDataBuriedPoint("录屏-录制完成");
                    SendVedioInfoDataBuriedPoint();
                    AnalysisServices.SendNewDataBuriedPoint(string.Format("录屏-{0}-录制完成", source));
                    // If the media-library toggle is not checked it gets checked; otherwise the
                    // file list is reloaded directly. Afterwards the first filtered file, if there
                    // is one, gets the new-file prompt.
                    if (ViewSingletonProvider.GetInstance.Main.tbtnMediaLib.IsChecked != true)
                    {
                        ViewSingletonProvider.GetInstance.Main.tbtnMediaLib.IsChecked = true;
                    }
                    else
                    {
                        (ViewSingletonProvider.GetInstance.Main.mediaLibPage.DataContext as MediaLibraryPageViewModel).GetVideoFiles();
                    }

                    if ((ViewSingletonProvider.GetInstance.Main.mediaLibPage.DataContext as MediaLibraryPageViewModel)
                        .FilteredMediaFiles.Count > 0)
                    {
                        (ViewSingletonProvider.GetInstance.Main.mediaLibPage.DataContext as MediaLibraryPageViewModel)
                            .FilteredMediaFiles[0].NewFilePrompt();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            finally
            {
                // Dispatcher.Invoke runs InitRecordState on the main window's thread even when the
                // stop was entered from another thread.
                ViewSingletonProvider.GetInstance.Main.Dispatcher.Invoke(() =>
                {
                    InitRecordState();
                });
            }
        }

        /// <summary>
        /// Sends the completion analytics; it runs before InitRecordState clears RecordTime, so the
        /// counted time is still there. Duration buckets are tried in order: under 3 min, under 5,
        /// under 10 min 2 s, under 60, over 60. For example, 9:59 and 10:01 both land in the
        /// 10-minute bucket, and exactly 60:00 matches none of them. Events for the settings
        /// follow.
        /// </summary>
        private void SendVedioInfoDataBuriedPoint()
        {
            if (RecordingConfig.RecordTime < TimeSpan.FromMinutes(3))
            {
                AnalysisServices.SendNewDataBuriedPoint("录屏-3分钟内视频");
            }
            else if (RecordingConfig.RecordTime < TimeSpan.FromMinutes(5))
            {
                AnalysisServices.SendNewDataBuriedPoint("录屏-5分钟内视频");
            }
            else if (RecordingConfig.RecordTime < TimeSpan.FromMinutes(10).Add(TimeSpan.FromSeconds(2.0)))
            {
                AnalysisServices.SendNewDataBuriedPoint("录屏-10分钟内视频");
            }
            else if (RecordingConfig.RecordTime < TimeSpan.FromMinutes(60))
            {
                AnalysisServices.SendNewDataBuriedPoint("录屏-1小时内视频");
            }
            else if (RecordingConfig.RecordTime > TimeSpan.FromMinutes(60))
            {
                AnalysisServices.SendNewDataBuriedPoint("录屏-1小时以上视频");
            }

            AnalysisServices.SendNewDataBuriedPoint("录屏-录制格式-" + RecordingConfig.CurrentExtension);
            AnalysisServices.SendNewDataBuriedPoint("录屏-倒计时-" + (SettingConfigSingletonProvider.GetInstance.RecordCountDown ? "开" : "关"));
            AnalysisServices.SendNewDataBuriedPoint("录屏-帧率-" + RecordingConfig.SelectedFPS);
            AnalysisServices.SendNewDataBuriedPoint("录屏-鼠标-" + (RecordingConfig.RecordMouse ? "开" : "关"));
            AnalysisServices.SendNewDataBuriedPoint("录屏-时长-" + (RecordingConfig.TimeLimit != 0 ? "自定义" : "关"));
            AnalysisServices.SendNewDataBuriedPoint("录屏-悬浮窗-" + (SettingConfigSingletonProvider.GetInstance.ShowFloatingWindow ? "开" : "关"));
            switch (RecordingConfig.AudioOption)
            {
                case 0:
                    AnalysisServices.SendNewDataBuriedPoint("录屏-音频-不录音频");
                    break;
                case 1:
                    AnalysisServices.SendNewDataBuriedPoint("录屏-音频-仅电脑声音");
                    break;
                case 2:
                    AnalysisServices.SendNewDataBuriedPoint("录屏-音频-仅麦克风声音");
                    break;
                case 3:
                    AnalysisServices.SendNewDataBuriedPoint("录屏-音频-电脑和麦克风声音");
                    break;
            }
            
            switch (SettingConfigSingletonProvider.GetInstance.DefinitionIndex)
            {
                case "0":
                    AnalysisServices.SendNewDataBuriedPoint("录屏-画质-原画");
                    break;
                case "1":
                    AnalysisServices.SendNewDataBuriedPoint("录屏-画质-超清");
                    break;
                case "2":
                    AnalysisServices.SendNewDataBuriedPoint("录屏-画质-高清");
                    break;
                case "3":
                    AnalysisServices.SendNewDataBuriedPoint("录屏-画质-标清");
                    break;
                case "4":
                    AnalysisServices.SendNewDataBuriedPoint("录屏-画质-一般");
                    break;
            }

            // The recording mode is inferred from which windows exist, not from
            // SelectedRecordMode. No picker counts as full screen. An open camera window sends the
            // camera event, and, when there is no picker, the full-screen-plus-camera event as
            // well.
            if (ViewSingletonProvider.GetInstance.RegionPicker == null)
            {
                AnalysisServices.SendNewDataBuriedPoint("录屏-全屏录制");
                if (ViewSingletonProvider.GetInstance.CameraShow != null)
                {
                    AnalysisServices.SendNewDataBuriedPoint("录屏-全屏+摄像头录制");
                }
            }
            else
            {
                AnalysisServices.SendNewDataBuriedPoint("录屏-区域录制");
            }
            if (ViewSingletonProvider.GetInstance.CameraShow != null)
            {
                AnalysisServices.SendNewDataBuriedPoint("录屏-摄像头录制");
            }
        }

        /// <summary>
        /// Runs on the task started by DoStopRecord. After StopRecording completes, it fills the
        /// progress bar and sets DialogResult to true, which closes the modal dialog; on any
        /// exception it sets false. Both writes go through the progress window's dispatcher because
        /// this code runs off the UI thread.
        /// </summary>
        private async void StopRecordingAndShowProgressWindow()
        {
            try
            {
                await GetRecorder.StopRecording();
                ViewSingletonProvider.GetInstance.Progress.Dispatcher.Invoke(() =>
                {
                    ViewSingletonProvider.GetInstance.Progress.pb.Value = ViewSingletonProvider.GetInstance.Progress.pb.Maximum;
                    ViewSingletonProvider.GetInstance.Progress.DialogResult = true;
                });
            }
            catch (Exception ex)
            {
                ViewSingletonProvider.GetInstance.Progress.Dispatcher.Invoke(() =>
                {
                    ViewSingletonProvider.GetInstance.Progress.DialogResult = false;
                });
            }
        }

        /// <summary>
        /// Saves the chosen format in lower case, the same form InitRecordFormatList compares
        /// against at the next load, then closes the popup.
        /// </summary>
        private void DoRecordFormatSelectionChanged()
        {
            SettingConfigSingletonProvider.GetInstance.VideoFormat = SelectedRecordFormat.DisplayName.ToLower();
            ViewSingletonProvider.GetInstance.Main.popupRecordFormat.IsOpen = false;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }
        
        /// <summary>
        /// Options 2 and 3 require AudioHelper.CheckAudioDevice to pass. When it fails, a message
        /// is shown and the selection falls back to list entry 1. Options 0 and 1 need no check.
        /// </summary>
        private void DoRecordAudioModeSelectionChanged()
        {
            switch (SelectedRecordAudioMode.Option)
            {
                case 0:
                    break;
                case 1:
                    break;
                case 2:
                case 3:
                    if (!AudioHelper.CheckAudioDevice())
                    {
                        MesgBox.ShowDialog(LanguageHelper.GetValue("Hint6"), ViewSingletonProvider.GetInstance.Main);
                        SelectedRecordAudioMode = RecordAudioModeList[1];
                    }
                    break;
            }
            ViewSingletonProvider.GetInstance.Main.popupRecordAudioMode.IsOpen = false;
        }

        /// <summary>
        /// Modes 0 and 1 close the camera window and clear the camera checkbox. Mode 1 always opens
        /// a new region picker; modes 0 and 2 close it.
        /// </summary>
        private void DoRecordModeSelectionChanged()
        {
            switch (SelectedRecordMode.Option)
            {
                //全屏
                case 0:
                    ViewSingletonProvider.GetInstance.CameraShow?.Close();
                    ViewSingletonProvider.GetInstance.CameraShow = null;
                    ViewSingletonProvider.GetInstance.RegionPicker?.Close();
                    ViewSingletonProvider.GetInstance.RegionPicker = null;
                    ViewSingletonProvider.GetInstance.Main.settingPage.cbCamera.IsChecked = false;
                    break;
                //区域
                case 1:
                    ViewSingletonProvider.GetInstance.RegionPicker = new RegionPickerWindow();
                    ViewSingletonProvider.GetInstance.RegionPicker.Show();
                    ViewSingletonProvider.GetInstance.CameraShow?.Close();
                    ViewSingletonProvider.GetInstance.CameraShow = null;
                    ViewSingletonProvider.GetInstance.Main.settingPage.cbCamera.IsChecked = false;
                    break;
                //全屏+摄像头
                case 2:
                {
                    // Without a camera device, the selection returns to full screen and the method
                    // returns early, leaving the mode popup open.
                    if (!CameraHelper.CheckCameraDevice())
                    {
                        MesgBox.ShowDialog(LanguageHelper.GetValue("Hint5"), ViewSingletonProvider.GetInstance.Main);
                        SelectedRecordMode = RecordModeList[0];
                        return;
                    }
                    // Leaving region mode closes and clears the picker.
                    ViewSingletonProvider.GetInstance.RegionPicker?.Close();
                    ViewSingletonProvider.GetInstance.RegionPicker = null;
                    // An existing camera window is kept. Otherwise a new one opens on the screen
                    // that holds the main window, using the device from CameraHelper, and the
                    // settings checkbox is ticked to match.
                    if (ViewSingletonProvider.GetInstance.CameraShow == null)
                    {
                        var screen = System.Windows.Forms.Screen.FromHandle(
                            new WindowInteropHelper(ViewSingletonProvider.GetInstance.Main).Handle);
                        ViewSingletonProvider.GetInstance.CameraShow = new CameraShowWindow(screen,
                            CameraHelper.GetCameraDevice());
                        ViewSingletonProvider.GetInstance.CameraShow.Show();
                        ViewSingletonProvider.GetInstance.Main.settingPage.cbCamera.IsChecked = true;
                    }
                    break;
                }
            }
            ViewSingletonProvider.GetInstance.Main.popupRecordMode.IsOpen = false;
        }

        /// <summary>
        /// Builds the three mode entries with options 0, 1 and 2 and selects full screen. These
        /// options are the values DoStartRecord and DoRecordModeSelectionChanged switch on.
        /// </summary>
        private void InitRecordModeList()
        {
            RecordModeList.Clear();
            RecordModeList.Add(new ItemViewModel()
            {
                Option = 0,
                DisplayName = LanguageHelper.GetValue("Full"),
                DisplayIcon = new BitmapImage(new Uri("/ScreenRecorderPlus.Client;component/Resources/Images/ic_full screen.png",
                    UriKind.Relative))
            });
            RecordModeList.Add(new ItemViewModel()
            {
                Option = 1,
                DisplayName = LanguageHelper.GetValue("Region"),
                DisplayIcon = new BitmapImage(new Uri("/ScreenRecorderPlus.Client;component/Resources/Images/ic_area.png",
                    UriKind.Relative))
            });
            RecordModeList.Add(new ItemViewModel()
            {
                Option = 2,
                DisplayName = LanguageHelper.GetValue("Camera"),
                DisplayIcon = new BitmapImage(new Uri("/ScreenRecorderPlus.Client;component/Resources/Images/ic_camera.png",
                    UriKind.Relative))
            });
            SelectedRecordMode = RecordModeList[0];
        }

        /// <summary>
        /// Options 0 to 3 match the audio cases in SendVedioInfoDataBuriedPoint. Entry 1 is both
        /// the default and the fallback after a failed device check.
        /// </summary>
        private void InitRecordAudioModeList()
        {
            RecordAudioModeList.Clear();
            RecordAudioModeList.Add(new ItemViewModel()
            {
                Option = 0,
                DisplayName = LanguageHelper.GetValue("NoAudio"),
                DisplayIcon = new BitmapImage(new Uri("/ScreenRecorderPlus.Client;component/Resources/Images/ic_mute.png",
                    UriKind.Relative))
            });
            RecordAudioModeList.Add(new ItemViewModel()
            {
                Option = 1,
                DisplayName = LanguageHelper.GetValue("OnlySpeaker"),
                DisplayIcon = new BitmapImage(new Uri("/ScreenRecorderPlus.Client;component/Resources/Images/ic_computer.png",
                    UriKind.Relative))
            });
            RecordAudioModeList.Add(new ItemViewModel()
            {
                Option = 2,
                DisplayName = LanguageHelper.GetValue("OnlyMicrophone"),
                DisplayIcon = new BitmapImage(new Uri("/ScreenRecorderPlus.Client;component/Resources/Images/ic_microphone.png",
                    UriKind.Relative))
            });
            RecordAudioModeList.Add(new ItemViewModel()
            {
                Option = 3,
                DisplayName = LanguageHelper.GetValue("AllAudio"),
                DisplayIcon = new BitmapImage(new Uri("/ScreenRecorderPlus.Client;component/Resources/Images/ic_voice.png",
                    UriKind.Relative))
            });
            SelectedRecordAudioMode = RecordAudioModeList[1];
        }

        /// <summary>
        /// Format entries carry only display names. Lower-cased, these names serve as the file
        /// extension and as the saved setting.
        /// </summary>
        private void InitRecordFormatList()
        {
            RecordFormatList.Clear();
            RecordFormatList.Add(new ItemViewModel()
            {
                DisplayName = "MP4"
            });
            RecordFormatList.Add(new ItemViewModel()
            {
                DisplayName = "AVI"
            });
            RecordFormatList.Add(new ItemViewModel()
            {
                DisplayName = "FLV"
            });
            RecordFormatList.Add(new ItemViewModel()
            {
                DisplayName = "GIF"
            });

            // Restores the saved format by comparing each lower-cased display name with the saved
            // value, so "avi" selects AVI. An unmatched saved value makes FirstOrDefault return
            // null, and the check below then falls back to MP4, as it does when nothing is saved.
            if (!string.IsNullOrWhiteSpace(SettingConfigSingletonProvider.GetInstance.VideoFormat))
            {
                SelectedRecordFormat = RecordFormatList.FirstOrDefault(x => x.DisplayName.ToLower() == SettingConfigSingletonProvider.GetInstance.VideoFormat);
            }

            if (SelectedRecordFormat == null)
            {
                SelectedRecordFormat = RecordFormatList[0];
            }
        }

        /// <summary>
        /// Both figures are computed for the drive root of DefaultPath, so D:\Videos gives D:\.
        /// Free space gets a GB suffix, and the expected time gets the localized hour word.
        /// </summary>
        public void InitFreeSpace()
        {
            SaveFolder = SettingConfigSingletonProvider.GetInstance.DefaultPath;
            FreeSpace = ScreenRecorderPlus.Core.Utils.Utils.GetHardDiskSpace(Path.GetPathRoot(SaveFolder)) + "GB";
            ExpectedTime = ScreenRecorderPlus.Core.Utils.Utils.GetExpectedTime(Path.GetPathRoot(SaveFolder)) + LanguageHelper.GetValue("Hour");
        }

        /// <summary>
        /// When the floating window setting is on, that window switches to its recording controls.
        /// Then the countdown dialog, if enabled, blocks until it closes.
        /// </summary>
        private void ShowCountdown()
        {
            if (SettingConfigSingletonProvider.GetInstance.ShowFloatingWindow)
            {
                ViewSingletonProvider.GetInstance.Floating.ShowControl();
            }

            if (SettingConfigSingletonProvider.GetInstance.RecordCountDown)
            {
                var count = new CountDownWindow();
                count.ShowDialog();
            }
        }
        /// <summary>
        /// Creates the floating window once and starts it on its home page. Later calls keep the
        /// existing window.
        /// </summary>
        private void ShowFloat()
        {
            if (ViewSingletonProvider.GetInstance.Floating != null)
            {
                return;
            }
            ViewSingletonProvider.GetInstance.Floating = new FloatingWindow();
            ViewSingletonProvider.GetInstance.Floating.ShowHomePage();
        }

        /// <summary>
        /// Show and Hide keep the floating window alive, so toggling the setting reuses one
        /// instance.
        /// </summary>
        public void ShowF()
        {
            ViewSingletonProvider.GetInstance.Floating.Show();
        }

        public void CloseF()
        {
            ViewSingletonProvider.GetInstance.Floating.Hide();
        }
        /// <summary>
        /// Being async void, callers cannot await it. After the login state check, it reports the
        /// app launch with version, platform, install and update times, a "true"/"false" flag for
        /// an install made today, VIP status and an MD5 of the package name, then sends the launch
        /// event.
        /// </summary>
        public async void DoLogin()
        {
            await EasyPayHelper.CheckLoginState();

            // The payment platform value is converted to DataServicesPlatform by name with
            // Enum.Parse, which throws when no member of that name exists.
            var installTime = ScreenRecorderPlus.EasyPay.Classes.Utils.GetInstallTime();
            var updateTime = ScreenRecorderPlus.EasyPay.Classes.Utils.GetUpdateTime();
            NetPowAnalysisManager.ReportAppLaunch(
                PaymentConfig.PACKAGE_NAME,
                Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                (DataServicesPlatform)Enum.Parse(typeof(DataServicesPlatform), PaymentConfig.ServicesPlatform.ToString()),
                installTime,
                updateTime,
                ScreenRecorderPlus.EasyPay.Classes.Utils.GetInstallDateTime().Date == DateTime.Today ? "true" : "false",
                EasyPayHelper.IsVip,
                ScreenRecorderPlus.EasyPay.Classes.Utils.GetMD5WithString(PaymentConfig.PACKAGE_NAME));

            AnalysisServices.SendNewDataBuriedPoint("录屏-启动");

        }
        #endregion

    }
}
