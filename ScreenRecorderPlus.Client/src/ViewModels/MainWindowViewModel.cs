/*
 * Drives screen recording from the main window. It builds the record-mode, audio-mode and format
 * lists, turns the chosen options into the static RecordingConfig, and starts, pauses, resumes and
 * stops a Recorder held in GetRecorder. Buttons, the floating window and global hotkeys all reach
 * the same Do* methods. IsStartHotKey holds hotkeys off while a countdown, prompt or dialog is
 * open, and a null GetRecorder marks the idle state. While recording, a one-second timer refreshes
 * the shown time and queues a stop once the free-tier minute or the user's length limit is passed.
 * Stopping runs Recorder.Stop on a worker task behind a modal progress window, joins any channel
 * segments, moves non-VIP files through temp folders and upgrade dialogs, then resets the UI in a
 * finally block.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using Microsoft.Win32;
using NetPowAnalysisUnite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using ScreenRecorderPlus.Client.Classes;
using ScreenRecorderPlus.Client.Classes.ABTest;
using ScreenRecorderPlus.Client.Classes.NetPowHelp;
using ScreenRecorderPlus.Client.Views.Tools;
using ScreenRecorderPlus.Core.Configs;
using ScreenRecorderPlus.Core.Classes;
using ScreenRecorderPlus.Core.Helpers;
using ScreenRecorderPlus.Core.Helpers.HotKeys;
using ScreenRecorderPlus.Core.Record;
using ScreenRecorderPlus.Core.Utils;

using GoogleAnalysis.Shared;
using ScreenRecorderPlus.Client.ViewModels.Toast;
using ScreenRecorderPlus.EasyPay;
using ScreenRecorderPlus.Client.Views;
using ScreenRecorderPlus.EasyPay.Configs;
using ScreenRecorderPlus.Client.ViewModels.Tools.DoubleEleven;
using ScreenRecorderPlus.Client.Views.Tools.DoubleEleven;

namespace ScreenRecorderPlus.Client.ViewModels
{
    /// <summary>
    /// The recording state lives in several members at once: GetRecorder, OneSecondFireTimer,
    /// IsStartHotKey and the four button visibilities. DoStartRecord sets them together, and
    /// DoStopRecord with InitRecordState puts them back, so a change to one of these paths usually
    /// needs the matching change in the other.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// A fresh GUID string from each DoStartRecord. The start, stop and complete events all
        /// carry it, so the three reports of one recording can be tied together.
        /// </summary>
        private string requestId { get; set; }
        /// <summary>
        /// Filled by InitRecordModeList with Option 0 full screen, 1 region and 2 audio only. Those
        /// Option values are what DoRecordModeSelectionChanged and ToStartRecordConfig switch on.
        /// </summary>
        public ObservableCollection<ItemViewModel> RecordModeList { get; set; }

        /// <summary>
        /// Set by the combo binding, by InitRecordModeList and by nothing else in this class;
        /// ToStartRecordConfig reads its Option at start, so it must not be null then.
        /// </summary>
        private ItemViewModel selectedRecordMode;
        public ItemViewModel SelectedRecordMode
        {
            get { return selectedRecordMode; }
            set
            {
                selectedRecordMode = value;
                RaisePropertyChanged(() => SelectedRecordMode);
            }
        }
        /// <summary>
        /// Last speaker level reported by the recorder, written on the UI thread through
        /// GetRecorder_AudioSoundWaveChanged.
        /// </summary>
        private float audioWaveValue = 0;
        /// <summary>
        /// 录制时的扬声器音波 
        /// </summary>
        public float AudioWaveValue
        {
            get { return audioWaveValue; }
            set
            {
                audioWaveValue = value;
                RaisePropertyChanged(() => AudioWaveValue);
            }
        }
        /// <summary>
        /// Last microphone level reported by the recorder, written on the UI thread through
        /// GetRecorder_MicSoundWaveChanged.
        /// </summary>
        private float micWaveValue = 0;
        /// <summary>
        /// 录制时的麦克风音波
        /// </summary>
        public float MicWaveValue
        {
            get { return micWaveValue; }
            set
            {
                micWaveValue = value;
                RaisePropertyChanged(() => MicWaveValue);
            }
        }
        /// <summary>
        /// Made anew by each DoStartRecord and disposed by DoStopRecord; it is null until the first
        /// start. Being a System.Timers.Timer, its Elapsed handler runs on a thread-pool thread,
        /// which is why the work it triggers on windows is sent through the Dispatcher.
        /// </summary>
        public System.Timers.Timer OneSecondFireTimer = null;

        /// <summary>
        /// Filled by InitRecordAudioModeList with Option 0 none, 1 speaker, 2 microphone and 3
        /// both. GetVideoPath copies the selected Option into RecordingConfig.AudioModel.
        /// </summary>
        public ObservableCollection<ItemViewModel> RecordAudioModeList { get; set; }
        private ItemViewModel selectedRecordAudioMode;
        public ItemViewModel SelectedRecordAudioMode
        {
            get { return selectedRecordAudioMode; }
            set
            {
                selectedRecordAudioMode = value;
                RaisePropertyChanged(() => SelectedRecordAudioMode);
            }
        }

        /// <summary>
        /// Holds MP4, AVI, FLV and MP3, and the MP3 entry is visible only in audio-only mode. The
        /// selected DisplayName, lower-cased, becomes RecordingConfig.RecordFormat and so the
        /// extension of output files.
        /// </summary>
        public ObservableCollection<ItemViewModel> RecordFormatList { get; set; }
        private ItemViewModel selectedRecordFormat;
        public ItemViewModel SelectedRecordFormat
        {
            get { return selectedRecordFormat; }
            set
            {
                selectedRecordFormat = value;
                RaisePropertyChanged(() => SelectedRecordFormat);
            }
        }

        /// <summary>
        /// Visible means idle and Collapsed means a recording is running; the enable state of the
        /// settings is derived from this one value.
        /// </summary>
        private Visibility startBtnVisibility = Visibility.Visible;
        public Visibility StartBtnVisibility
        {
            get { return startBtnVisibility; }
            set
            {
                startBtnVisibility = value;
                RaisePropertyChanged(() => StartBtnVisibility);
                // IsSettingEnable, IsMicEnable and IsAudioEnable are computed from
                // startBtnVisibility. They must be re-announced here, or bound controls would stay
                // enabled during a recording.
                RaisePropertyChanged(() => IsSettingEnable);
                RaisePropertyChanged(()=>IsMicEnable);
                RaisePropertyChanged(()=>IsAudioEnable);
            }
        }

        /// <summary>
        /// 设置选项是否可用
        /// </summary>
        public bool IsSettingEnable
        {
            // True only while idle, so every setting bound to it locks once a recording starts and
            // unlocks when InitRecordState shows the start button again.
            get { return startBtnVisibility == Visibility.Visible; }
        }

        /// <summary>
        /// Visible from the start of a recording until InitRecordState collapses it after stop.
        /// </summary>
        private Visibility stopBtnVisibility = Visibility.Collapsed;
        public Visibility StopBtnVisibility
        {
            get { return stopBtnVisibility; }
            set
            {
                stopBtnVisibility = value;
                RaisePropertyChanged(() => StopBtnVisibility);
            }
        }

        /// <summary>
        /// Visible while recording and not paused; DoPauseRecord and DoContinueRecord swap it with
        /// ContinueBtnVisibility.
        /// </summary>
        private Visibility pauseBtnVisibility = Visibility.Collapsed;
        public Visibility PauseBtnVisibility
        {
            get { return pauseBtnVisibility; }
            set
            {
                pauseBtnVisibility = value;
                RaisePropertyChanged(() => PauseBtnVisibility);
            }
        }

        /// <summary>
        /// Visible only while paused; at any moment at most one of the pause and continue buttons
        /// is shown.
        /// </summary>
        private Visibility continueBtnVisibility = Visibility.Collapsed;
        public Visibility ContinueBtnVisibility
        {
            get { return continueBtnVisibility; }
            set
            {
                continueBtnVisibility = value;
                RaisePropertyChanged(() => ContinueBtnVisibility);
            }
        }

        /// <summary>
        /// Two-digit hour text from UpdateRecordTime. InitRecordState clears all three time parts
        /// to empty strings after a stop.
        /// </summary>
        private string recordTimeHour;
        public string RecordTimeHour
        {
            get { return recordTimeHour; }
            set
            {
                recordTimeHour = value;
                RaisePropertyChanged(() => RecordTimeHour);
            }
        }

        private string recordTimeMinute;
        public string RecordTimeMinute
        {
            get { return recordTimeMinute; }
            set
            {
                recordTimeMinute = value;
                RaisePropertyChanged(() => RecordTimeMinute);
            }
        }

        private string recordTimeSecond;
        public string RecordTimeSecond
        {
            get { return recordTimeSecond; }
            set
            {
                recordTimeSecond = value;
                RaisePropertyChanged(() => RecordTimeSecond);
            }
        }

        /// <summary>
        /// Set from the configured default path by InitFreeSpace, whose drive root also feeds
        /// FreeSpace and ExpectedTime.
        /// </summary>
        private string saveFolder;
        public string SaveFolder
        {
            get { return saveFolder; }
            set
            {
                saveFolder = value;
                RaisePropertyChanged(() => SaveFolder);
            }
        }

        private bool isMicEnable = false;
        public bool IsMicEnable
        {
            // The stored choice is kept while the getter also requires the idle state. With
            // isMicEnable true, the control reads false during a recording and true again after
            // stop, without the audio mode being chosen again.
            get {return isMicEnable && IsSettingEnable; }
            set 
            { 
                isMicEnable = value;
                RaisePropertyChanged(() => IsMicEnable);
            }
        }

        private bool isAudioEnable = false;
        public bool IsAudioEnable
        {
            // Same rule as IsMicEnable, applied to the speaker.
            get { return isAudioEnable && IsSettingEnable; }
            set
            {
                isAudioEnable = value;
                RaisePropertyChanged(() => IsAudioEnable);
            }
        }

        /// <summary>
        /// 1 or 0 as set by the audio mode. GetVideoPath copies it into
        /// RecordingConfig.AudioAmptifyRate at the start of a recording.
        /// </summary>
        private float audioSettingValue = 1;
        public float AudioSettingValue
        {
            get { return audioSettingValue; }
            set
            {
                audioSettingValue = value;
                RaisePropertyChanged(() => AudioSettingValue);
            }
        }

        /// <summary>
        /// Microphone counterpart of AudioSettingValue, copied into RecordingConfig.MicAmptifyRate.
        /// </summary>
        private float micSettingValue = 1;
        public float MicSettingValue
        {
            get { return micSettingValue; }
            set
            {
                micSettingValue = value;
                RaisePropertyChanged(() => MicSettingValue);
            }
        }

        /// <summary>
        /// Disk space text with "GB" appended, refreshed by InitFreeSpace on load and after each
        /// stop.
        /// </summary>
        private string freeSpace;
        public string FreeSpace
        {
            get { return freeSpace; }
            set
            {
                freeSpace = value;
                RaisePropertyChanged(() => FreeSpace);
            }
        }

        /// <summary>
        /// Expected recording hours for the save drive, with the localized hour word appended by
        /// InitFreeSpace.
        /// </summary>
        private string expectedTime;
        public string ExpectedTime
        {
            get { return expectedTime; }
            set
            {
                expectedTime = value;
                RaisePropertyChanged(() => ExpectedTime);
            }
        }
        /// <summary>
        /// True while start, pause, resume or stop is busy in a dialog or countdown.
        /// Listener_HotkeyReceived then ignores every hotkey except the screenshot one. Each of
        /// those paths sets it back to false when done.
        /// </summary>
        public bool IsStartHotKey { get; set; }
        public bool IsEndHotKey { get; set; }
        /// <summary>
        /// 标记录制一开始是否是VIP用户
        /// </summary>
        public bool StartTimeIsVip = false;

        /// <summary>
        /// Bound to the window's Loaded event. The option lists stay empty until it runs.
        /// </summary>
        public RelayCommand LoadedCommand { get; private set; }
        public RelayCommand StartRecordCommand { get; private set; }
        public RelayCommand PauseRecordCommand { get; private set; }
        public RelayCommand ContinueRecordCommand { get; private set; }
        public RelayCommand StopRecordCommand { get; private set; }

        /// <summary>
        /// Run after a combo box selection changes. Each reads the matching Selected* property,
        /// which the binding has already updated.
        /// </summary>
        public RelayCommand RecordModeSelectionChanged { get; private set; }
        public RelayCommand RecordAudioModeSelectionChanged { get; private set; }
        public RelayCommand RecordFormatSelectionChanged { get; private set; }
        /// <summary>
        /// 录制器
        /// </summary>
        public Recorder GetRecorder { get; set; }

        /// <summary>
        /// Created in the constructor. Its HotkeyReceived event passes the id of each pressed
        /// global hotkey to Listener_HotkeyReceived.
        /// </summary>
        public HotkeyListener Listener { get; set; }
        public float LimitTimes = 1;
        /// <summary>
        /// Visible only while DoStopRecord waits for CameraHelper.CombineVideo to join channel
        /// segments.
        /// </summary>
        private Visibility isShowToastVisiblity;
        public Visibility IsShowToastVisiblity
        {
            get { return isShowToastVisiblity; }
            set
            {
                isShowToastVisiblity = value;
                RaisePropertyChanged(() => IsShowToastVisiblity);
            }
        }

        /// <summary>
        /// Wires the hotkeys and commands and leaves data loading to Loaded. The FirstEnterVIP
        /// message is listened for only if EasyPayHelper.IsFirstEnterVIP is false when the view
        /// model is built.
        /// </summary>
        public MainWindowViewModel()
        {
            Listener = new HotkeyListener();
            Listener.HotkeyReceived += Listener_HotkeyReceived;//监听全局快捷键

            RecordModeList = new ObservableCollection<ItemViewModel>();
            RecordAudioModeList = new ObservableCollection<ItemViewModel>();
            RecordFormatList = new ObservableCollection<ItemViewModel>();


            // The public commands wrap private methods that supply a fixed source text for the
            // analytics event names.
            LoadedCommand = new RelayCommand(Loaded);
            StartRecordCommand = new RelayCommand(StartRecord);
            PauseRecordCommand = new RelayCommand(DoPauseRecord);
            ContinueRecordCommand = new RelayCommand(ContinueRecord);
            StopRecordCommand = new RelayCommand(StopRecord);

            RecordModeSelectionChanged = new RelayCommand(DoRecordModeSelectionChanged);
            RecordAudioModeSelectionChanged = new RelayCommand(DoRecordAudioModeSelectionChanged);
            RecordFormatSelectionChanged = new RelayCommand(DoRecordFormatSelectionChanged);
 
            if (!EasyPayHelper.IsFirstEnterVIP)
            {
                // The token "FirstEnterVIP" routes Window messages to ListentFirstEnterVIP, which
                // uses the sent window as the owner of its popup.
                Messenger.Default.Register<System.Windows.Window>(this, "FirstEnterVIP", ListentFirstEnterVIP);
            }
            IsShowToastVisiblity = Visibility.Collapsed;
            // Leftover files in the delete-temp cache are cleared at construction whenever
            // PathUtils allows it.
            if (PathUtils.IsCanDeletTempVideo())
            {
                PathUtils.DeletAllDeletTempVideo();
            }
        }
        /// <summary>
        /// Each hotkey id is tested on its own against the configured ids. The start/stop key
        /// toggles on whether GetRecorder is null. The pause/resume key acts only while a recorder
        /// exists and picks its action from Recorder.Status. The screenshot key runs in any state.
        /// </summary>
        private void Listener_HotkeyReceived(int hotkeyId)
        {
            if (hotkeyId == SettingConfigSingletonProvider.GetInstance.StartStopHotKey.Id)
            {
                // Idle: the main window is brought up and a recording starts, unless another
                // action holds IsStartHotKey.
                if (GetRecorder == null)//未开始
                {
                    try
                    {
                        ShowMainWindowUp();
                        if (!IsStartHotKey)
                        {
                            DoStartRecord("快捷键");
                        }
                        

                    }
                    catch (Exception exception)
                    {
                        // A failure during the hotkey start is shown in a message box and the
                        // handler ends here.
                        System.Windows.MessageBox.Show(exception.ToString());
                        return;
                    }
                }
                else//已经开始
                {
                    // Restoring the window and toggling Topmost on then off brings it in front of
                    // other windows without leaving it pinned on top.
                    ViewSingletonProvider.GetInstance.Main.WindowState = WindowState.Normal;
                    ViewSingletonProvider.GetInstance.Main.Topmost = true;
                    ViewSingletonProvider.GetInstance.Main.Topmost = false;
                    ShowMainWindowUp();
                    // The stop is skipped while a countdown or prompt holds the busy flag, so
                    // pressing the key during the countdown does nothing.
                    if (!IsStartHotKey)
                    {
                        DoStopRecord("快捷键");
                    }
                }
            }
            if (hotkeyId == SettingConfigSingletonProvider.GetInstance.ScreenshotsHotKey.Id)
            {
                // Not gated by IsStartHotKey, so a screenshot can be taken during countdowns and
                // prompts.
                ScreenRecorderPlus.Core.Utils.Utils.DoScreenShots(null);
            }
            if (hotkeyId == SettingConfigSingletonProvider.GetInstance.PauseResumeHotKey.Id && GetRecorder != null)
            {
                // Paused resumes and Recording pauses; any other status leaves the key without
                // effect.
                if (GetRecorder.Status == RecordStatus.Paused)//已经暂停
                {
                    if (!IsStartHotKey)
                    {
                        DoContinueRecord("快捷键");
                    }
                }
                else if (GetRecorder.Status == RecordStatus.Recording)//正在录制
                {
                    if (!IsStartHotKey)
                    {
                        DoPauseRecord();
                    }
                  
                }
            }
        }
        /// <summary>
        /// InitRecordFormatList must run first, because InitRecordModeList reads
        /// SelectedRecordFormat.DisplayName to choose audio-only for MP3, and on the first load
        /// that property is null until the format list sets it. Calling this again rebuilds all
        /// lists and resets the audio mode to speaker only.
        /// </summary>
        public void ReloadPage()
        {
            InitRecordFormatList();
            InitRecordModeList();
            InitRecordAudioModeList();
            InitFreeSpace();
        }


        /// <summary>
        /// ShowFloat runs before ShowF or CloseF, because those two act only when a FloatingWindow
        /// is already among the application's windows.
        /// </summary>
        private void Loaded()
        {
            ReloadPage();

            ShowFloat();
            if (SettingConfigSingletonProvider.GetInstance.ShowFloatingWindow)
            {
                ShowF();
            }
            else
            {
                CloseF();
            }
        }

        /// <summary>
        /// Only for non-VIP users. With the campaign open, StartTime and Endtime are each split on
        /// '-' into six integers, in year, month, day, hour, minute, second order. A field that is
        /// not an integer makes int.Parse throw out of this method. The countdown window is shown
        /// modally once the start time has passed. Without the campaign, users with the service
        /// flag and the new config file may get the promotion popup instead.
        /// </summary>
        public void ShowActiveUI(ABActiveModel activeModel)
        {
            if(!EasyPayHelper.IsVip)
            {
                if (EasyPayHelper.ActiveModel.ActiveOpen)
                {
                    var startMsgList = activeModel.StartTime.Split('-');
                    var endMsgList = activeModel.Endtime.Split('-');
                    DateTime startTime = new DateTime(int.Parse(startMsgList[0]), int.Parse(startMsgList[1]), int.Parse(startMsgList[2]), int.Parse(startMsgList[3]), int.Parse(startMsgList[4]), int.Parse(startMsgList[5]));
                    DateTime endTime = new DateTime(int.Parse(endMsgList[0]), int.Parse(endMsgList[1]), int.Parse(endMsgList[2]), int.Parse(endMsgList[3]), int.Parse(endMsgList[4]), int.Parse(endMsgList[5]));
                    if (DateTime.Now >= startTime)
                    {
                        // The countdown view model is started before the dialog opens. ShowDialog
                        // then blocks until the user closes it, and the method returns without
                        // checking the other branch.
                        var doubleView = new DoubleElevenWindown();
                        App.Locator.DoubleElevenVM.StartCutDown(startTime, endTime, 2);
                        doubleView.Owner = ViewSingletonProvider.GetInstance.Main;
                        doubleView.ShowDialog();
                        return;
                    }
                }
                //老用户双十一活动
                else if (!EasyPayHelper.IsVip && PaymentConfig.IsTorlavexService && File.Exists(PaymentConfig.newConfigPath))
                {
                    // One day minus the config file's age. A file created 5 hours ago leaves 19
                    // hours, so the popup opens; a file older than a day gives a negative span and
                    // nothing is shown.
                    PaymentConfig.TimeRemaining = TimeSpan.FromDays(1) - (DateTime.Now - File.GetCreationTime(PaymentConfig.newConfigPath));
                    if (PaymentConfig.TimeRemaining > new TimeSpan(0))
                    {
                        // Task.Run followed by CheckBeginInvokeOnUI queues the dialog on the UI
                        // thread. This method returns before the popup appears, and its ShowDialog
                        // blocks only inside the queued callback.
                        Task.Run(() => {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                var prom = new PromotionOfPopups
                                {
                                    Owner = ViewSingletonProvider.GetInstance.Main
                                };
                                prom.ShowDialog();
                            });
                        });
                    }
                }
            }
        }



        /// <summary>
        /// Home-page button entry; the source text ends up in the names of the start analytics
        /// events.
        /// </summary>
        private void StartRecord()
        {
            DoStartRecord("首页");
        }

        /// <summary>
        /// Switches to the media library, then shows the buy-once dialog. Only a true result from a
        /// user who is still not VIP triggers FunctionNumReduceHttpSend.
        /// </summary>
        public async void CeshiFunct()
        {
            ShowWindowBottom();
            if (await DialogExtension.GetResultAsync<bool>(Dialog.Show<BuyOnceControl>("MainWindow")
                .Initialize<BuyOnceViewModel>(vm =>
                {
                })) && !EasyPayHelper.IsVip)
            {
                EasyPayHelper.FunctionNumReduceHttpSend("0374");
            }
        }

        //开始录制
        public async void DoStartRecord(string source)
        {
            // Everything up to the recorder start runs on the UI thread between awaited dialogs.
            // Any exception lands in the catch below, which resets through StopRecord.
            try
            {
                // IsStartHotKey works as a busy flag: while it is true, the hotkey handler ignores
                // start, stop, pause and resume. ShowCountdown clears it once the countdown has
                // finished; a start that is cancelled or fails before then clears it itself.
                IsStartHotKey = true;
                #region 录制开始前 判断是否超过2分钟 收到反馈超过2分钟不二次弹窗
                //在录制开始前 判断上次录制视频是否超过两分钟 是否保留 如果弹窗超过两分钟且未升级 不开始录制执行保存
                if (PathUtils.GetTempVideoFile().Count()>0)
                {
                    // A true result from the leftover-file dialog means keep the files. VIP users,
                    // and non-VIP users with uses left, get them copied into the media folder and
                    // the temp copies deleted. They are then shown a ConfigRecordLimit dialog, and
                    // its false result cancels the start. A non-VIP user with no uses left falls
                    // through both branches; the temp files then stay until GetVideoPath, called
                    // with isRemove true below, deletes them.
                    if (await DialogExtension.GetResultAsync<bool>(Dialog.Show<LimitToastControl>("MainWindow")
                        .Initialize<LimitToastViewModel>(vm =>
                        {
                            vm.LimitType = LimitToastType.limitHaseFile;
                            vm.ChanageLimitToastStyle();
                        })))
                    {
                        if(!EasyPayHelper.IsVip && PathUtils.GetFunctionOnces()>0)
                        {
                            try
                            {
                                // Copy first, then count the use, then delete the temp files;
                                // deleting earlier would leave nothing to copy. An exception
                                // anywhere in this block is ignored and the start goes on.
                                SaveTempFileToMedia();
                                EasyPayHelper.FunctionNumReduceHttpSend("0374");
                                PathUtils.DeletVideoTempAllFile();
                                if (!await DialogExtension.GetResultAsync<bool>(Dialog.Show<ConfigRecordLimit>("MainWindow")
                                    .Initialize<ConfigRecordLimitViweModel>(vm =>
                                    {
                                    })))
                                {
                                    // A cancelled start must clear the busy flag itself, since
                                    // ShowCountdown, which normally clears it, is never reached.
                                    IsStartHotKey = false;
                                    return;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        else if(EasyPayHelper.IsVip)
                        {
                            // The VIP path copies and deletes in the same order but counts no use
                            // and does not catch errors, so a failure here reaches the outer
                            // catch.
                            SaveTempFileToMedia();
                            PathUtils.DeletVideoTempAllFile();
                            if (!await DialogExtension.GetResultAsync<bool>(Dialog.Show<ConfigRecordLimit>("MainWindow")
                                .Initialize<ConfigRecordLimitViweModel>(vm =>
                                {
                                })))
                            {
                                IsStartHotKey = false;
                                return;
                            }
                        }
                    }
                    else
                    {
                        // Declining reports the choice and discards the leftover files before
                        // recording.
                        NetPowAnalysisHelp.SendCusctomTorlaVex("StartKeepVideo", "放弃保存");
                        PathUtils.DeletVideoTempAllFile();
                    }
                }
                #endregion
                #region 如果没有激活且只能录制一分钟
                // In test group "b" without an activated user, the one-minute notice is shown. Its
                // result is not checked, so recording always proceeds and CheckIsOutofFreeTime
                // later stops it at one minute.
                if ("b".Equals(EasyPayHelper.AbRecordTrip) && PaymentConfig.NPUser==null)
                {
                    await DialogExtension.GetResultAsync<bool>(Dialog.Show<LimitToastControl>("MainWindow")
                    .Initialize<LimitToastViewModel>(vm =>
                    {
                        vm.LimitType = LimitToastType.LimitStart;
                        vm.ChanageLimitToastStyle();
                    }));
                }
                #endregion
                #region 录制开始进行配置参数
                requestId = Guid.NewGuid().ToString();
                // The first-use flag is cleared and persisted as soon as the start gets past the
                // dialogs.
                SettingConfigSingletonProvider.GetInstance.IsFirst = false;
                SettingConfigSingletonProvider.GetInstance.SaveConfig();
                // Each analytics call here pairs a generic event with one named after the source,
                // so starts can be counted in total and per entry point.
                var startParameters = new List<KeyValuePair<string, object>>() { new KeyValuePair<string, object>("startRecording", requestId) };
                NetPowAnalysisManager.ReportCustomEvent("event_screenreocrd", startParameters);
                GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-开始录制",ViewSingletonProvider.GetInstance.GroupName);
                GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint($"录屏-{source}-开始录制",ViewSingletonProvider.GetInstance.GroupName);
                // The window is minimized, and ShowCountdown blocks in its modal countdown before
                // the buttons switch and the recorder exists, so the recorder is not running
                // during the countdown.
                ViewSingletonProvider.GetInstance.Main.WindowState = WindowState.Minimized;
                ShowCountdown();
                StartBtnVisibility = Visibility.Collapsed;
                StopBtnVisibility = Visibility.Visible;
                PauseBtnVisibility = Visibility.Visible;
                // Fills the static RecordingConfig (paths, format, audio, FPS, quality, region)
                // before the Recorder is created. With isRemove true it also clears old temp files
                // for non-VIP users.
                ToStartRecordConfig(true);
                GetRecorder = new Recorder();
                GetRecorder.Start();
                // Channel-change bookkeeping is zeroed for the new recording; DoStopRecord later
                // reads ChanageVoiceList and ChangeVoiceChanneTimes to join segments.
                GetRecorder.ChangeVoiceChanneTimes = 0;
                GetRecorder.ChanageVoiceList.Clear();
                GetRecorder.SendPreviousMill = 0;
                
                // Unhooked again in DoStopRecord before the recorder is disposed.
                GetRecorder.AudioSoundWaveChanged += GetRecorder_AudioSoundWaveChanged;
                GetRecorder.MicSoundWaveChanged += GetRecorder_MicSoundWaveChanged;

                // Ticks every 1000 ms into UpdateOneSecond. DoPauseRecord stops it and
                // DoContinueRecord starts it again.
                OneSecondFireTimer = new System.Timers.Timer(1000);
                OneSecondFireTimer.Elapsed += UpdateOneSecond;
                OneSecondFireTimer.Start();
                #endregion
            }
            catch (Exception exception)
            {
                // The error is shown, the busy flag is cleared and StopRecord is called. If the
                // recorder was never made, DoStopRecord returns at once, but its finally still
                // restores the idle UI.
                System.Windows.MessageBox.Show(exception.ToString());
                IsStartHotKey = false;
                StopRecord();
            }
        }

        /// <summary>
        /// Order per tick: refresh the shown time, then check the free-tier minute, then the user
        /// limit. Exceptions from any of the three are swallowed here.
        /// </summary>
        private void UpdateOneSecond(object sender, ElapsedEventArgs e)
        {
            try
            {
                UpdateRecordTime();
                CheckIsOutofFreeTime();
                CheckIsOutofSetttingPirodTime();
            }
            catch (Exception exception)
            {
            }
        }

        /// <summary>
        /// RecordMillisencond becomes a TimeSpan split into two-digit parts, so 3,725,000 ms gives
        /// 01:02:05. ts.Hours is the hours component only, so it runs from 0 to 23. The floating
        /// window's label is written through the Dispatcher at Render priority, because this runs
        /// on the timer thread.
        /// </summary>
        private void UpdateRecordTime()
        {
            if (GetRecorder != null)
            {
                TimeSpan ts = TimeSpan.FromMilliseconds(GetRecorder.RecordMillisencond);
                RecordTimeHour = ts.Hours.ToString("00");
                RecordTimeMinute = ts.Minutes.ToString("00");
                RecordTimeSecond = ts.Seconds.ToString("00");
                if (ViewSingletonProvider.GetInstance.Floating != null)
                {
                    App.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ViewSingletonProvider.GetInstance.Floating.lbRecordTime.Content = RecordTimeHour + ":" + RecordTimeMinute + ":" + RecordTimeSecond;
                    }),System.Windows.Threading.DispatcherPriority.Render);
                    
                }
            }
        }
        /// <summary>
        /// 非会员 录制时长1分钟  录制视频过程中如果到达1分钟自动停止
        /// </summary>
        private void CheckIsOutofFreeTime()
        {
            try
            {
                if (PaymentConfig.NPUser==null && "b".Equals(EasyPayHelper.AbRecordTrip))
                {
                    int locaRecordTrip = 1;//除了激活过 都变为一分钟
                    if (GetRecorder.RecordMillisencond >= locaRecordTrip * 60 * 1000)
                    {
                        App.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            StopRecord();
                            var mainHwnd = new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
                            ScreenRecorderPlus.Core.Utils.User32.ShowWindowAsync(mainHwnd, 1);
                            ScreenRecorderPlus.Core.Utils.User32.SetForegroundWindow(mainHwnd);
                        }),System.Windows.Threading.DispatcherPriority.Render);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 录制视频过程中如果到达设置的时长自动停止
        /// </summary>
        private void CheckIsOutofSetttingPirodTime()
        {

            // Zero means no limit. The test is strictly greater, so with a limit of 300,000 ms the
            // first tick that reads more than 300,000 queues the stop, followed by the same window
            // restore as the free-tier check.
            if (RecordingConfig.RecordMillisecondLimit != 0 && GetRecorder.RecordMillisencond > RecordingConfig.RecordMillisecondLimit)
            {
                App.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    StopRecord();
                    var mainHwnd = new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
                    ScreenRecorderPlus.Core.Utils.User32.ShowWindowAsync(mainHwnd, 1);
                    ScreenRecorderPlus.Core.Utils.User32.SetForegroundWindow(mainHwnd);
                }),System.Windows.Threading.DispatcherPriority.Render);
            }
        }

        /// <summary>
        /// Invoke blocks the recorder's calling thread until the UI thread has stored the level.
        /// </summary>
        private void GetRecorder_MicSoundWaveChanged(float waveValue)
        {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    MicWaveValue = waveValue;
                }));
        }

        /// <summary>
        /// Speaker counterpart of the microphone handler, with the same blocking Invoke.
        /// </summary>
        private void GetRecorder_AudioSoundWaveChanged(float waveValue)
        {
            
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    AudioWaveValue = waveValue;
                }));
        }

        //暂停录制
        public void DoPauseRecord()
        {
            IsStartHotKey = true;
            if (ViewSingletonProvider.GetInstance.Floating != null)
            {
                ViewSingletonProvider.GetInstance.Floating.imgPause.Visibility = Visibility.Collapsed;
                ViewSingletonProvider.GetInstance.Floating.imgContinue.Visibility = Visibility.Visible;
            }
            GetRecorder?.Pause();
            PauseBtnVisibility = Visibility.Collapsed;
            ContinueBtnVisibility = Visibility.Visible;
            // OneSecondFireTimer is used without a null test, so this pause expects a recording
            // started by DoStartRecord.
            OneSecondFireTimer.Stop();
            PromptPopup prom = new PromptPopup(LanguageHelper.GetValue("Pause"));
            prom.ShowDialog();
            IsStartHotKey = false;
        }

        /// <summary>
        /// The pause as the floating window calls it, naming its source.
        /// </summary>
        public void DoPauseRecord(string source)
        {
            // The source label is dropped; neither pause overload sends an analytics event.
            DoPauseRecord();
        }

        //继续录制
        private void ContinueRecord()
        {
            DoContinueRecord("首页");
        }

        //继续录制
        public void DoContinueRecord(string source)
        {
            try
            {
                IsStartHotKey = true;
                if (ViewSingletonProvider.GetInstance.Floating != null)
                {
                    ViewSingletonProvider.GetInstance.Floating.imgPause.Visibility = Visibility.Visible;
                    ViewSingletonProvider.GetInstance.Floating.imgContinue.Visibility = Visibility.Collapsed;
                }
                PauseBtnVisibility = Visibility.Visible;
                ContinueBtnVisibility = Visibility.Collapsed;
                PromptPopup prom = new PromptPopup(LanguageHelper.GetValue("Continue"));
                prom.ShowDialog();
                GetRecorder?.Continue();
                OneSecondFireTimer.Start();
                IsStartHotKey = false;
            }
            catch (Exception exception)
            {
                StopRecord();
            }
        }

        /// <summary>
        /// Also used by the automatic stops and by a failed start, so those are reported with the
        /// home-page source.
        /// </summary>
        private void StopRecord()
        {
            DoStopRecord("首页");
        }

        /// <summary>
        /// Returns the window to idle: start button only, the floating window on its home page and
        /// shown if enabled, the time text cleared, and the progress, region and drawing windows
        /// closed. DoStopRecord runs it on the UI thread from its finally block.
        /// </summary>
        public void InitRecordState()
        {
            StartBtnVisibility = Visibility.Visible;
            StopBtnVisibility = Visibility.Collapsed;
            PauseBtnVisibility = Visibility.Collapsed;
            ContinueBtnVisibility = Visibility.Collapsed;
            // Floating and the other windows may be null, so each is reached through the
            // null-conditional operator.
            ViewSingletonProvider.GetInstance.Floating?.ShowHomePage();
            if (SettingConfigSingletonProvider.GetInstance.ShowFloatingWindow)
            {
                ShowF();
            }
            RecordTimeHour = "";
            RecordTimeMinute = "";
            RecordTimeSecond = "";
            ViewSingletonProvider.GetInstance.Progress?.Close();
            ViewSingletonProvider.GetInstance.RegionPicker?.EndRecordRegion();
            ViewSingletonProvider.GetInstance.DrawingBoard?.Close();
        }
        //停止录制
        public async void DoStopRecord(string source)
        {
            try
            {
                // Marks the screen-recording flow as the source for any payment dialogs opened
                // below.
                ViewSingletonProvider.GetInstance.SourcePayment = "screenrecord";
                if (GetRecorder == null)
                {
                    // With no recorder there is nothing to stop; only the finally block's UI reset
                    // runs.
                    return;
                }
                // The clock stops before the progress dialog pumps, so an automatic stop does not
                // queue a second stop while this one runs.
                OneSecondFireTimer?.Stop();

                var stopParameters = new List<KeyValuePair<string, object>>() { new KeyValuePair<string, object>("stopRecording", requestId) };
                NetPowAnalysisManager.ReportCustomEvent("event_screenreocrd", stopParameters);
                GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-结束录制",ViewSingletonProvider.GetInstance.GroupName);
                GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint($"录屏-{source}-结束录制",ViewSingletonProvider.GetInstance.GroupName);
                // The main window is shown and restored so the modal progress window has a visible
                // owner.
                ViewSingletonProvider.GetInstance.Main.Show();
                ViewSingletonProvider.GetInstance.Main.WindowState = WindowState.Normal;
                ViewSingletonProvider.GetInstance.Progress = new ProgressWindow { Owner = ViewSingletonProvider.GetInstance.Main };
                // It is shown while a worker stops the recorder (which finishes the file); the
                // worker closes it with DialogResult.
                new Task(StopRecordingAndShowProgressWindow).Start();
                // ShowDialog runs a nested message loop and returns only when the worker sets
                // DialogResult. Its result is not read, so a failed Stop continues down the same
                // path.
                ViewSingletonProvider.GetInstance.Progress.ShowDialog();
                
                // A non-empty ChanageVoiceList means the recording was split into segments. The
                // file still being written is added unless it is already listed, with
                // RecordMillisencond minus ChangeVoiceChanneTimes as its second argument; for
                // example, 90,000 and 60,000 give 30,000. The joined result goes to a new HH-mm-ss
                // path in the current SavePath.
                if (GetRecorder.ChanageVoiceList.Count() > 0)
                {
                    IsShowToastVisiblity = Visibility.Visible;
                    // With onlyGet true, only a path is built and RecordingConfig is left
                    // untouched.
                    var savePath = ConfigRecordFilePath(true,false);
                    if (GetRecorder.ChanneIsNoContains(GetRecorder.CurrentFilePath))
                    {
                        GetRecorder.AddChnneItem(GetRecorder.CurrentFilePath, (GetRecorder.RecordMillisencond - GetRecorder.ChangeVoiceChanneTimes));
                    }
                    var runSuccess = await CameraHelper.CombineVideo(GetRecorder.ChanageVoiceList, savePath);
                    IsShowToastVisiblity = Visibility.Collapsed;
                    if (runSuccess)
                    {
                        // Segment files are deleted only when joining reports success; on failure
                        // they stay on disk.
                        PathUtils.DeletVipUserChanneChangeFile(GetRecorder.ChanageVoiceList);
                    }
                }

                var completeParameters = new List<KeyValuePair<string, object>>() { new KeyValuePair<string, object>("completeRecord", requestId) };
                NetPowAnalysisManager.ReportCustomEvent("event_screenreocrd", completeParameters);

                GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-录制完成",ViewSingletonProvider.GetInstance.GroupName);
                // Must run before GetRecorder is cleared, because it reads RecordMillisencond.
                SendVedioInfoDataBuriedPoint();
                GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint($"录屏-{source}-录制完成",ViewSingletonProvider.GetInstance.GroupName);
                // Held true so hotkeys wait while the limit and purchase dialogs below are open;
                // it is cleared before the media library opens.
                IsStartHotKey = true;
                // Two minutes, so the upgrade prompt below needs more than 120,000 ms of
                // recording.
                double upGradeMinus = 2;
                if (!EasyPayHelper.IsVip)
                {
                    #region 录制完成后判断是否超过2分钟
                    //在此之前将临时文件保存到我的媒体文件中 如果超过两分钟弹窗 
                    if (RecordingConfig.RecordMillisecondLimit == 0)
                    {
                        //保存一份完整的录制视频到DeletTemp缓存文件中
                        var VideoList_temp = App.Locator.MediaLibraryPageViewModel.GetCurrentTempVideoFiles();
                        // The last temp file is also copied to the delete-temp cache while
                        // PathUtils reports that the cache cannot be cleared yet.
                        if (VideoList_temp.Count() > 0&& PathUtils.IsCanDeletTempVideo() == false)
                        {
                            PathUtils.SaveTempVideoToDeltTemp(VideoList_temp.Last()); 
                        }
                        // A false result from the limit dialog leads to the buy-once offer. A true
                        // result goes to the branch below that reports an upgrade.
                        if (GetRecorder.RecordMillisencond > (upGradeMinus * 60) * 1000 && !EasyPayHelper.IsVip)
                        {
                            if (!await DialogExtension.GetResultAsync<bool>(Dialog.Show<LimitToastControl>("MainWindow")
                                .Initialize<LimitToastViewModel>(vm =>
                                {
                                    vm.LimitType = LimitToastType.LimitDefault;
                                    vm.ChanageLimitToastStyle();
                                })))
                            {
                                //用户未升级
                                if (!EasyPayHelper.IsVip)
                                {
                                    // The media library is opened first so the buy-once dialog
                                    // appears over the list holding the new file.
                                    ShowWindowBottom();
                                    //按次购买的弹窗展示
                                    NetPowAnalysisHelp.SendCusctomTorlaVex("BuyOnceLimit", "按次弹窗");
                                    // On accepting the buy-once dialog, a user still not VIP has
                                    // the single purchase reported unless OnceOmitSend is set, and
                                    // then a use is counted. A user who became VIP has the
                                    // purchase reported unless CannotSendPurchase is set.
                                    if (await DialogExtension.GetResultAsync<bool>(Dialog.Show<BuyOnceControl>("MainWindow")
                                    .Initialize<BuyOnceViewModel>(vm =>
                                    {
                                    })))
                                    {
                                        if (!EasyPayHelper.IsVip)
                                        {
                                            try
                                            {
                                                NetPowAnalysisHelp.SendCusctomTorlaVex("BuyOnceLimit", "按次支付成功");
                                                if (!EasyPayHelper.OnceOmitSend)
                                                {
                                                    await EasyPayHelper.FindOnceBuyDealToSend(false);
                                                }
                                                EasyPayHelper.FunctionNumReduceHttpSend("0374");
                                                EasyPayHelper.CannotSendOncePurchase = false;
                                            }catch (Exception)
                                            {
                                            }
                                        }else if(EasyPayHelper.IsVip)
                                        {
                                            if (EasyPayHelper.IsVip)
                                            {
                                                if (!EasyPayHelper.CannotSendPurchase)
                                                {
                                                    await EasyPayHelper.FindOnceBuyDealToSend(EasyPayHelper.IsVip);
                                                }
                                            }
                                            NetPowAnalysisHelp.SendCusctomTorlaVex("UpgradeVIPSucc", "升级成为月度VIP成功");
                                        }
                                    }
                                    else
                                    {
                                        //用户放弃购买
                                        NetPowAnalysisHelp.SendCusctomTorlaVex("BuyOnceLimit", "按次支付失败");
                                        //复制到找回视频文件夹
                                        if (VideoList_temp.Count() > 0)
                                        {
                                            var file = VideoList_temp.Last();
                                            var newFilePaht = PathUtils.GetFindVideoPath(file.Name);
                                            File.Copy(file.FullName, newFilePaht);
                                            if (File.Exists(newFilePaht))
                                            {
                                                NetPowAnalysisHelp.SendCusctomTorlaVex("keepToFindeDir", "保存到找回目录成功");
                                                //原来的视频删除 
                                                if (File.Exists(file.FullName))
                                                {
                                                    File.Delete(file.FullName);
                                                    NetPowAnalysisHelp.SendCusctomTorlaVex("NotBuy", "按次弹窗");
                                                }
                                                //原来删除成功有可能 会找回临时文件
                                                if (!PathUtils.IsCanDeletTempVideo())
                                                {
                                                    PathUtils.DeletTempDeletFile(file.Name);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (EasyPayHelper.IsVip)
                                {
                                    if (!EasyPayHelper.CannotSendPurchase)
                                    {
                                        await EasyPayHelper.FindOnceBuyDealToSend(EasyPayHelper.IsVip);
                                    }
                                }
                                NetPowAnalysisHelp.SendCusctomTorlaVex("UpgradeVIPSucc", "升级成为VIP成功");
                            }
                        }
                    }
                    #endregion
                    #region 复制一份到临时目录
                    // The newest temp file is copied into tempSavePath, the dated folder under the
                    // default path that GetVideoPath stored at start. The temp files are deleted
                    // only when that copy exists.
                    var tempVideoList = App.Locator.MediaLibraryPageViewModel.GetCurrentTempVideoFiles();
                    if (tempVideoList.Count > 0)
                    {
                        FileInfo copyFile = tempVideoList.Last();
                        string copypath = EasyPayHelper.CreatTempVideoFilePath(copyFile.Name, RecordingConfig.tempSavePath);
                        File.Copy(copyFile.FullName, copypath);
                        if (File.Exists(copypath))
                        {
                            PathUtils.DeletVideoTempAllFile();
                            NetPowAnalysisHelp.SendCusctomTorlaVex("DeleTempFile", "删除所有临时文件成功");
                        }
                    }
                    #endregion
                }
                else if (!StartTimeIsVip) 
                {
                    //如果录制时非VIP 之后升级了  录制完成也会 保存一份至临时目录
                    try
                    {
                        var tempVideoList = App.Locator.MediaLibraryPageViewModel.GetCurrentTempVideoFiles();
                        if (tempVideoList.Count > 0)
                        {
                            FileInfo copyFile = tempVideoList.Last();
                            string copypath = EasyPayHelper.CreatTempVideoFilePath(copyFile.Name, RecordingConfig.tempSavePath);
                            File.Copy(copyFile.FullName, copypath);
                            PathUtils.DeletVideoTempAllFile();
                        }
                    }
                    catch(Exception e)
                    {
                    }
                }

                #region 跳转媒体库
                IsStartHotKey = false;
                // The media library tab is checked when it is unchecked; when it is already
                // checked, the list is refreshed directly instead.
                if (!ViewSingletonProvider.GetInstance.Main.tbtnMediaLib.IsChecked.GetValueOrDefault())
                {
                    ViewSingletonProvider.GetInstance.Main.tbtnMediaLib.IsChecked = true;
                }
                else
                {
                    App.Locator.MediaLibraryPageViewModel.GetVideoFiles();
                }

                //设定轮询的间隔时间
                EasyPayHelper.PollingTimes = 10;
                #endregion
                // The timer is stopped, unhooked and disposed before the recorder's events are
                // unhooked and the recorder is released. Afterwards GetRecorder is null, which
                // marks the idle state for the hotkeys and for later DoStopRecord calls. A start
                // that failed before the first timer was made leaves no timer to release.
                if (OneSecondFireTimer != null)
                {
                    OneSecondFireTimer.Stop();
                    OneSecondFireTimer.Elapsed -= UpdateOneSecond;
                    OneSecondFireTimer.Dispose();
                }
                GetRecorder.AudioSoundWaveChanged -= GetRecorder_AudioSoundWaveChanged;
                GetRecorder.MicSoundWaveChanged -= GetRecorder_MicSoundWaveChanged;
                GetRecorder?.Dispose();
                GetRecorder = null;
            }
            catch (Exception exception)
            {
                try
                {
                    // Repeats the teardown after an error; the recorder is released even when
                    // no timer was made. Errors here are ignored.
                    if (OneSecondFireTimer != null)
                    {
                        OneSecondFireTimer.Stop();
                        OneSecondFireTimer.Elapsed -= UpdateOneSecond;
                        OneSecondFireTimer.Dispose();
                    }
                    if (GetRecorder != null)
                    {
                        GetRecorder.AudioSoundWaveChanged -= GetRecorder_AudioSoundWaveChanged;
                        GetRecorder.MicSoundWaveChanged -= GetRecorder_MicSoundWaveChanged;
                        GetRecorder?.Dispose();
                        GetRecorder = null;
                    }
                }
                catch (Exception e)
                {
                }
                // The error is shown once the recorder is released, and the hotkeys, which the
                // dialogs above held off, are accepted again.
                System.Windows.MessageBox.Show(exception.ToString());
                IsStartHotKey = false;
            }

            finally
            {
                // Dispatcher.Invoke keeps the UI reset on the main window's thread. The free-space
                // text is refreshed so it reflects the newly written file.
                ViewSingletonProvider.GetInstance.Main.Dispatcher.Invoke(new Action(() =>
                {
                    InitRecordState();
                    InitFreeSpace();
                }));
            }
        }

        public static void InterceptVideo()
        {
        }

        /// <summary>
        /// Sends one duration band, then one event per recording setting. Bands are checked in
        /// rising order with strict less-than, so 150,000 ms (2.5 minutes) falls under three
        /// minutes. Audio mode 0 to 3 and definition index "0" to "4" each map to one event, and
        /// other values send none. A null RegionPicker is reported as full screen.
        /// </summary>
        private void SendVedioInfoDataBuriedPoint()
        {
            TimeSpan ts = TimeSpan.FromMilliseconds(GetRecorder.RecordMillisencond);
            if (ts < TimeSpan.FromMinutes(1))
            {
                GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-1分钟内视频",ViewSingletonProvider.GetInstance.GroupName);
            }
            else if (ts < TimeSpan.FromMinutes(2))
            {
                GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-2分钟内视频",ViewSingletonProvider.GetInstance.GroupName);
            }
            else if (ts < TimeSpan.FromMinutes(3))
            {
                GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-3分钟内视频",ViewSingletonProvider.GetInstance.GroupName);
            }
            else if (ts < TimeSpan.FromMinutes(5))
            {
                GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-5分钟内视频",ViewSingletonProvider.GetInstance.GroupName);
            }
            else if (ts < TimeSpan.FromMinutes(10))
            {
                GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-10分钟内视频",ViewSingletonProvider.GetInstance.GroupName);
            }
            else if (ts < TimeSpan.FromMinutes(60))
            {
                GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-1小时内视频",ViewSingletonProvider.GetInstance.GroupName);
            }
            else if (ts > TimeSpan.FromMinutes(60))
            {
                GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-1小时以上视频",ViewSingletonProvider.GetInstance.GroupName);
            }

            // The format text comes from RecordingConfig, so it is the lower-cased extension set
            // at start.
            GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-录制格式-" + RecordingConfig.RecordFormat,ViewSingletonProvider.GetInstance.GroupName);
            GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint($"录屏-倒计时-{(SettingConfigSingletonProvider.GetInstance.RecordCountDown ? "开" : "关")}",ViewSingletonProvider.GetInstance.GroupName);
            GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint($"录屏-帧率-{RecordingConfig.FPS}",ViewSingletonProvider.GetInstance.GroupName);
            GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint($"录屏-鼠标-{(RecordingConfig.IsCapureMouse ? "开" : "关")}",ViewSingletonProvider.GetInstance.GroupName);
            GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint($"录屏-时长-{(RecordingConfig.RecordMillisecondLimit != 0 ? "自定义" : "关")}",ViewSingletonProvider.GetInstance.GroupName);
            GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint($"录屏-悬浮窗-{(SettingConfigSingletonProvider.GetInstance.ShowFloatingWindow ? "开" : "关")}",ViewSingletonProvider.GetInstance.GroupName);
            switch (RecordingConfig.AudioModel)
            {
                case 0:
                    GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-音频-不录音频",ViewSingletonProvider.GetInstance.GroupName);
                    break;
                case 1:
                    GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-音频-仅电脑声音",ViewSingletonProvider.GetInstance.GroupName);
                    break;
                case 2:

                    GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-音频-仅麦克风声音",ViewSingletonProvider.GetInstance.GroupName);
                    break;
                case 3:
                    GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-音频-电脑和麦克风声音",ViewSingletonProvider.GetInstance.GroupName);
                    break;
            }
            switch (SettingConfigSingletonProvider.GetInstance.DefinitionIndex)
            {
                case "0":
                    GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-画质-原画",ViewSingletonProvider.GetInstance.GroupName);
                    break;
                case "1":
                    GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-画质-超清",ViewSingletonProvider.GetInstance.GroupName);
                    break;
                case "2":
                    GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-画质-高清",ViewSingletonProvider.GetInstance.GroupName);
                    break;
                case "3":
                    GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-画质-标清",ViewSingletonProvider.GetInstance.GroupName);
                    break;
                case "4":
                    GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-画质-一般",ViewSingletonProvider.GetInstance.GroupName);
                    break;
            }
            if (ViewSingletonProvider.GetInstance.RegionPicker == null)
            {
                GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-全屏录制",ViewSingletonProvider.GetInstance.GroupName);
            }
            else
            {
                GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-区域录制",ViewSingletonProvider.GetInstance.GroupName);
            }
        }

        #region 录制和视频合并在另外的线程中
        /// <summary>
        /// Runs on a worker task so Recorder.Stop, which finishes the file, does not freeze the UI.
        /// DialogResult is set through the progress window's Dispatcher because the window belongs
        /// to the UI thread. Setting it closes the modal and lets DoStopRecord go on: true on
        /// success and false on error.
        /// </summary>
        private void StopRecordingAndShowProgressWindow()
        {
            try
            {
                GetRecorder.Stop();
                ViewSingletonProvider.GetInstance.Progress.Dispatcher.Invoke(() =>
                {
                    ViewSingletonProvider.GetInstance.Progress.DialogResult = true;
                });
            }
            catch (Exception exception)
            {
                ViewSingletonProvider.GetInstance.Progress.Dispatcher.Invoke(() =>
                {
                    ViewSingletonProvider.GetInstance.Progress.DialogResult = false;
                });
            }
        }
        #endregion
        /// <summary>
        /// Stores the lower-cased name in settings, closes the popup, saves and broadcasts
        /// VideoFormatChangedEventClass. The list helpers below store the name as displayed;
        /// InitRecordFormatList compares case-insensitively, so either form is restored.
        /// </summary>
        private void DoRecordFormatSelectionChanged()
        {
            if (SelectedRecordFormat != null)
            {
                SettingConfigSingletonProvider.GetInstance.VideoFormat = SelectedRecordFormat.DisplayName.ToLower();
                ViewSingletonProvider.GetInstance.Main.popupRecordFormat.IsOpen = false;
                SettingConfigSingletonProvider.GetInstance.SaveConfig();
                Messenger.Default.Send(new VideoFormatChangedEventClass());
            }
        }

        /// <summary>
        /// Maps the audio option to the enable flags and levels: 0 none, 1 speaker, 2 microphone, 3
        /// both. Options 2 and 3 need AudioHelper.HasAudioEquipment; without it a hint is shown and
        /// the selection falls back to speaker only. That fallback sets only the property, so the
        /// flags and levels keep the values they had before this call. The popup closes in every
        /// case.
        /// </summary>
        private void DoRecordAudioModeSelectionChanged()
        {
            if (SelectedRecordAudioMode == null)
            {
                return;
            }
            switch (SelectedRecordAudioMode.Option)
            {
                case 0://无声音
                    IsAudioEnable = false;
                    IsMicEnable = false;
                    MicSettingValue = 0;
                    AudioSettingValue = 0;
                    break;
                case 1://仅电脑声音
                    IsAudioEnable = true;
                    IsMicEnable = false;
                    MicSettingValue = 0;
                    AudioSettingValue = 1;
                    break;
                case 2://仅麦克风声音
                    if (!AudioHelper.HasAudioEquipment())
                    {
                        MesgBox.ShowDialog(LanguageHelper.GetValue("Hint6"), ViewSingletonProvider.GetInstance.Main);
                        // Index 1 is the speaker-only entry built by InitRecordAudioModeList.
                        SelectedRecordAudioMode = RecordAudioModeList[1];
                    }
                    else
                    {
                        IsAudioEnable = false;
                        IsMicEnable = true;
                        MicSettingValue = 1;
                        AudioSettingValue = 0;
                    }
                    break;
                case 3://全部
                    if (!AudioHelper.HasAudioEquipment())
                    {
                        MesgBox.ShowDialog(LanguageHelper.GetValue("Hint6"), ViewSingletonProvider.GetInstance.Main);
                        SelectedRecordAudioMode = RecordAudioModeList[1];
                    }
                    else
                    {
                        IsAudioEnable = true;
                        IsMicEnable = true;
                        MicSettingValue = 1;
                        AudioSettingValue = 1;
                    }
                    break;

            }

            ViewSingletonProvider.GetInstance.Main.popupRecordAudioMode.IsOpen = false;
        }

        /// <summary>
        /// Options 0 and 2 close and clear the region picker, so a null RegionPicker elsewhere
        /// means no region. Option 1 opens a new picker at once, and ToStartRecordConfig reads its
        /// rectangle at start. Video modes hide MP3, while audio-only unchecks the camera box and
        /// forces MP3. Option 3 changes nothing but still closes the popup.
        /// </summary>
        private void DoRecordModeSelectionChanged()
        {
            if (SelectedRecordMode == null)
            {
                return;
            }
            switch (SelectedRecordMode.Option)
            {
                case 0://全屏录制
                    ViewSingletonProvider.GetInstance.RegionPicker?.Close();
                    ViewSingletonProvider.GetInstance.RegionPicker = null;
                    ViewSingletonProvider.GetInstance.Main.popupRecordMode.Visibility = Visibility.Visible;
                    //解决录制模式属性不能及时更新
                    ViewSingletonProvider.GetInstance.Main.popupRecordMode.Visibility = Visibility.Hidden;
                    ShowRecordFormatListVideo();
                    break;
                case 1://区域录制
                    // A fresh picker is made on each region choice and shown straight away so the
                    // user can draw the area before starting.
                    ViewSingletonProvider.GetInstance.RegionPicker = new RegionPickerWindow();
                    ViewSingletonProvider.GetInstance.RegionPicker.Show();
                    ViewSingletonProvider.GetInstance.Main.popupRecordMode.Visibility = Visibility.Visible;
                    //解决录制模式属性不能及时更新
                    ViewSingletonProvider.GetInstance.Main.popupRecordMode.Visibility = Visibility.Hidden;
                    ShowRecordFormatListVideo();
                    break;
                case 2://仅录制声音
                    ViewSingletonProvider.GetInstance.RegionPicker?.Close();
                    ViewSingletonProvider.GetInstance.RegionPicker = null;
                    ViewSingletonProvider.GetInstance.Main.popupRecordMode.Visibility = Visibility.Hidden;
                    // The camera option on the settings page is turned off for audio-only
                    // recording.
                    ViewSingletonProvider.GetInstance.Main.settingPage.cbCamera.IsChecked = false;
                    ShowRecordFormatListAudio();
                    break;
                case 3://摄像头录制
                    break;
            }
            ViewSingletonProvider.GetInstance.Main.popupRecordMode.IsOpen = false;
        }

        /// <summary>
        /// Needs SelectedRecordFormat already set, which InitRecordFormatList ensures. An MP3
        /// format restores audio-only mode and anything else restores full screen.
        /// </summary>
        private void InitRecordModeList()
        {
            RecordModeList.Clear();
            // The Option values must match the switch cases in DoRecordModeSelectionChanged and
            // ToStartRecordConfig.
            RecordModeList.Add(new ItemViewModel { Option = 0, DisplayName = LanguageHelper.GetValue("Full"), DisplayIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("/ScreenRecorderPlus.Client;component/Resources/Images/ic_full screen.png", UriKind.Relative)) });
            RecordModeList.Add(new ItemViewModel { Option = 1, DisplayName = LanguageHelper.GetValue("Region"), DisplayIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("/ScreenRecorderPlus.Client;component/Resources/Images/ic_area.png", UriKind.Relative)) });
            RecordModeList.Add(new ItemViewModel { Option = 2, DisplayName = LanguageHelper.GetValue("OnlyAudio"), DisplayIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("/ScreenRecorderPlus.Client;component/Resources/Images/ic_recordAudio.png", UriKind.Relative)) });

            if (SelectedRecordFormat.DisplayName == "MP3")
            {
                SelectedRecordMode = RecordModeList[2];
            }
            else
            {
                SelectedRecordMode = RecordModeList[0];
            }
        }

        /// <summary>
        /// Video modes cannot use MP3. It is hidden, and if it was selected, the first entry (MP4)
        /// takes its place, is saved and is broadcast.
        /// </summary>
        private void ShowRecordFormatListVideo()
        {
            foreach (var item in RecordFormatList)
            {
                if (item.DisplayName == "MP3")
                {
                    item.Visible = false;
                    if (SelectedRecordFormat == item)
                    {
                        SelectedRecordFormat = RecordFormatList[0];
                        SettingConfigSingletonProvider.GetInstance.VideoFormat = SelectedRecordFormat.DisplayName;
                        SettingConfigSingletonProvider.GetInstance.SaveConfig();
                        Messenger.Default.Send(new VideoFormatChangedEventClass());
                    }
                }
                else
                {
                    item.Visible = true;
                }
            }
        }

        /// <summary>
        /// The reverse of ShowRecordFormatListVideo: only MP3 stays visible, and it becomes the
        /// selection when it was not already.
        /// </summary>
        private void ShowRecordFormatListAudio()
        {
            foreach (var item in RecordFormatList)
            {
                if (item.DisplayName == "MP3")
                {
                    item.Visible = true;
                    if (SelectedRecordFormat != item)
                    {
                        SelectedRecordFormat = item;
                        SettingConfigSingletonProvider.GetInstance.VideoFormat = SelectedRecordFormat.DisplayName;
                        SettingConfigSingletonProvider.GetInstance.SaveConfig();
                        Messenger.Default.Send(new VideoFormatChangedEventClass());
                    }
                }
                else
                {
                    item.Visible = false;
                }
            }
        }
        /// <summary>
        /// Resets to speaker-only with matching flags and levels, so each ReloadPage discards the
        /// user's earlier audio choice.
        /// </summary>
        private void InitRecordAudioModeList()
        {
            RecordAudioModeList.Clear();
            RecordAudioModeList.Add(new ItemViewModel { Option = 0, DisplayName = LanguageHelper.GetValue("NoAudio"), DisplayIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("/ScreenRecorderPlus.Client;component/Resources/Images/ic_mute.png", UriKind.Relative)) });
            RecordAudioModeList.Add(new ItemViewModel { Option = 1, DisplayName = LanguageHelper.GetValue("OnlySpeaker"), DisplayIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("/ScreenRecorderPlus.Client;component/Resources/Images/ic_computer.png", UriKind.Relative)) });
            RecordAudioModeList.Add(new ItemViewModel { Option = 2, DisplayName = LanguageHelper.GetValue("OnlyMicrophone"), DisplayIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("/ScreenRecorderPlus.Client;component/Resources/Images/ic_microphone.png", UriKind.Relative)) });
            RecordAudioModeList.Add(new ItemViewModel { Option = 3, DisplayName = LanguageHelper.GetValue("AllAudio"), DisplayIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("/ScreenRecorderPlus.Client;component/Resources/Images/ic_voice.png", UriKind.Relative)) });
            SelectedRecordAudioMode = RecordAudioModeList[1];
            IsAudioEnable = true;
            IsMicEnable = false;
            MicSettingValue = 0;
            AudioSettingValue = 1;
        }

        /// <summary>
        /// The saved format is matched case-insensitively. A saved MP3 switches the list to
        /// audio-only. The change message is sent on every call, not only when the format differs.
        /// </summary>
        private void InitRecordFormatList()
        {
            RecordFormatList.Clear();
            RecordFormatList.Add(new ItemViewModel { DisplayName = "MP4" });
            RecordFormatList.Add(new ItemViewModel { DisplayName = "AVI" });
            RecordFormatList.Add(new ItemViewModel { DisplayName = "FLV" });
            RecordFormatList.Add(new ItemViewModel { DisplayName = "MP3", Visible = false });
            if (!string.IsNullOrWhiteSpace(SettingConfigSingletonProvider.GetInstance.VideoFormat))
            {
                // An unknown saved name makes FirstOrDefault return null, which the next check
                // turns into MP4.
                SelectedRecordFormat = RecordFormatList.FirstOrDefault(x => x.DisplayName.ToLower() == SettingConfigSingletonProvider.GetInstance.VideoFormat.ToLower());
            }
            if (SelectedRecordFormat == null)
            {
                SelectedRecordFormat = RecordFormatList[0];
            }
            if (SelectedRecordFormat.DisplayName == "MP3")
            {
                ShowRecordFormatListAudio();
            }
            Messenger.Default.Send(new VideoFormatChangedEventClass());
        }



        public void InitFreeSpace()
        {
            SaveFolder = SettingConfigSingletonProvider.GetInstance.DefaultPath;
            // The disk checked is the root of the default path, so "D:\Videos" gives "D:\".
            FreeSpace = ScreenRecorderPlus.Core.Utils.Utils.GetHardDiskSpace(Path.GetPathRoot(SaveFolder)) + "GB";
            ExpectedTime = ScreenRecorderPlus.Core.Utils.Utils.GetExpectedTime(Path.GetPathRoot(SaveFolder)) + LanguageHelper.GetValue("Hour");
        }

        /// <summary>
        /// Floating must already exist, since ShowFloat creates it on load. The countdown window,
        /// when enabled, blocks here until it closes, and only then is IsStartHotKey cleared.
        /// </summary>
        private void ShowCountdown()
        {
            ViewSingletonProvider.GetInstance.Floating.ShowControl();
           
            if (SettingConfigSingletonProvider.GetInstance.ShowFloatingWindow)
            {
                ShowF();
            }
            if (SettingConfigSingletonProvider.GetInstance.RecordCountDown)
            {
                CountDownWindow cw = new CountDownWindow();
                cw.ShowDialog();
            }
            IsStartHotKey = false;
        }

        /// <summary>
        /// Creates the floating window at most once; later calls keep the existing instance.
        /// </summary>
        private void ShowFloat()
        {
            if (ViewSingletonProvider.GetInstance.Floating != null)
            {
                return;
            }
            ViewSingletonProvider.GetInstance.Floating = new FloatingWindow();
            ViewSingletonProvider.GetInstance.Floating.ShowHomePage();
            ViewSingletonProvider.GetInstance.Floating.Show();
        }

        /// <summary>
        /// A closed window drops out of Application.Current.Windows, so a floating window that has
        /// been closed is not shown again.
        /// </summary>
        public void ShowF()
        {
            if (Application.Current.Windows.OfType<FloatingWindow>().Count() == 0)
            {
                return;
            }
            ViewSingletonProvider.GetInstance.Floating.Show();
        }

        public void CloseF()
        {
            if (Application.Current.Windows.OfType<FloatingWindow>().Count() == 0)
            {
                return;
            }
            ViewSingletonProvider.GetInstance.Floating.Hide();
        }

        /// <summary>
        /// Copies every temp video into the dated ScreenRecorderFiles folder under the default
        /// path, skipping names already there, then reloads the media library. An error stops the
        /// loop and is ignored, so some files may be copied and others not.
        /// </summary>
        public void SaveTempFileToMedia()
        {
            try
            {
                var copyList = App.Locator.MediaLibraryPageViewModel.GetCurrentTempVideoFiles();
                    if (copyList.Count() > 0)
                    {
                        foreach (var file in copyList)
                        {
                            var savepath = Path.Combine(SettingConfigSingletonProvider.GetInstance.DefaultPath, "ScreenRecorderFiles", System.DateTime.Now.ToString("yyyyMMdd"));
                            if (!Directory.Exists(savepath))
                            {
                                Directory.CreateDirectory(savepath);
                            }
                            var toPath = Path.Combine(SettingConfigSingletonProvider.GetInstance.DefaultPath, "ScreenRecorderFiles", System.DateTime.Now.ToString("yyyyMMdd"),file.Name);
                            if (!File.Exists(toPath))
                            {
                                File.Copy(file.FullName, toPath);
                            }
                        }
                        App.Locator.MediaLibraryPageViewModel.ReloadUI();
                    }
            }
            catch(Exception e)
            {

            }
        }

        /// <summary>
        /// Opens the media library, marks its first filtered file as new and reloads the view.
        /// Errors are ignored.
        /// </summary>
        public void ShowWindowBottom()
        {
            try
            {
                if (!ViewSingletonProvider.GetInstance.Main.tbtnMediaLib.IsChecked.GetValueOrDefault())
                {
                    ViewSingletonProvider.GetInstance.Main.tbtnMediaLib.IsChecked = true;
                }
                else
                {
                    App.Locator.MediaLibraryPageViewModel.GetVideoFiles();
                }
                if (App.Locator.MediaLibraryPageViewModel.FilteredMediaFiles.Count > 0)
                {
                    App.Locator.MediaLibraryPageViewModel.FilteredMediaFiles[0].NewFilePrompt();
                }

                App.Locator.MediaLibraryPageViewModel.ReloadUI();
            }
            catch (Exception e) 
            {
            }
        }

        /// <summary>
        /// Only for a non-VIP user not yet flagged. It uses the same one-day window as
        /// ShowActiveUI, with the popup owned by the sent window. IsFirstEnterVIP is set once the
        /// popup closes, so later messages show nothing.
        /// </summary>
        public void ListentFirstEnterVIP(System.Windows.Window superWindow)
        {
            if (!EasyPayHelper.IsVip && !EasyPayHelper.IsFirstEnterVIP)
            {
                //在配置文件存在 且不是第一次进入VIP 并且有服务可能有倒计时优惠 (原版本用户)
                if (File.Exists(PaymentConfig.newConfigPath))
                {
                    PaymentConfig.TimeRemaining = TimeSpan.FromDays(1) - (DateTime.Now - File.GetCreationTime(PaymentConfig.newConfigPath));
                    if (PaymentConfig.TimeRemaining > new TimeSpan(0))
                    {
                        Task.Run(() => {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                var prom = new PromotionOfPopups
                                {
                                    Owner = superWindow
                                };
                                prom.ShowDialog();
                                EasyPayHelper.IsFirstEnterVIP = true;
                            });
                        });
                    }
                }
            }
        }

        public void ShowMainWindowUp()
        {
            Win32Helper.SetWindowUp(Application.Current.MainWindow);
        }

        //点击录制按钮时 配置录制的参数
        public void ToStartRecordConfig(bool isRemove)
        {
            ConfigRecordFilePath(false,isRemove);
            StartTimeIsVip = EasyPayHelper.IsVip;
            RecordingConfig.IsCompatibleMode = SettingConfigSingletonProvider.GetInstance.IsCompatibleMode;
            RecordingConfig.IsVip = EasyPayHelper.IsVip;
            switch (SettingConfigSingletonProvider.GetInstance.FPSIndex)
            {
                case "0":
                    RecordingConfig.FPS = 60;
                    break;
                case "1":
                    RecordingConfig.FPS = 30;
                    break;
                case "2":
                    RecordingConfig.FPS = 24;
                    break;
                case "3":
                    RecordingConfig.FPS = 15;
                    break;
            }
            switch (SettingConfigSingletonProvider.GetInstance.DefinitionIndex)
            {
                case "0":
                    RecordingConfig.VideoQuality = 0;
                    break;
                case "1":
                    RecordingConfig.VideoQuality = 1;
                    break;
                case "2":
                    RecordingConfig.VideoQuality = 2;
                    break;
                case "3":
                    RecordingConfig.VideoQuality = 3;
                    break;
                case "4":
                    RecordingConfig.VideoQuality = 4;
                    break;
            }
            // SelectedRecordMode must be set here. Options 3 and 4 leave RecordMode and RecordRect
            // as they were.
            switch (SelectedRecordMode.Option)
            {
                case 0://全屏录制
                    RecordingConfig.RecordMode = 0;
                    // Full screen records the primary screen's bounds only.
                    RecordingConfig.RecordRect = new System.Drawing.Rectangle(0, 0, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height);
                    break;
                case 1://区域录制
                    RecordingConfig.RecordMode = 1;

                    // The picker's rectangle is scaled by the DPI ratio and its size rounded down
                    // to even numbers. With ratio 1.25, a 501 by 401 area becomes 626 by 501, then
                    // 626 by 500. The picker is then put into recording mode.
                    System.Drawing.Rectangle rect = ViewSingletonProvider.GetInstance.RegionPicker.GetRectangle();
                    rect.X = (int)(rect.X * ScreenRecorderPlus.Core.Utils.Utils.DpiRatio());
                    rect.Y = (int)(rect.Y * ScreenRecorderPlus.Core.Utils.Utils.DpiRatio());
                    rect.Height = (int)(rect.Height * ScreenRecorderPlus.Core.Utils.Utils.DpiRatio());
                    rect.Width = (int)(rect.Width * ScreenRecorderPlus.Core.Utils.Utils.DpiRatio());
                    rect.Height -= rect.Height % 2;
                    rect.Width -= rect.Width % 2;
                    RecordingConfig.RecordRect = new System.Drawing.Rectangle(rect.X, rect.Y, rect.Width, rect.Height);

                    ViewSingletonProvider.GetInstance.RegionPicker.StartRecordRegion();
                    break;
                case 2://仅录制声音
                    RecordingConfig.RecordMode = 2;
                    break;
                case 3://摄像头录制
                    break;
                case 4://UDP投屏
                    break;
            }
            // Cursor capture and the click or scroll marks are copied from settings for every
            // mode.
            RecordingConfig.IsCapureMouse = SettingConfigSingletonProvider.GetInstance.RecordCursor;
            RecordingConfig.IsShowMouseClickOrScroll = SettingConfigSingletonProvider.GetInstance.RecordCursorClickAndScroll;

        }

        public void ChangeChanneToStop()
        {
            GetRecorder.ChanageVoiceList.Count();
        }
        /// <summary>
        /// Thin wrapper over GetVideoPath with the same arguments.
        /// </summary>
        public string ConfigRecordFilePath(bool onlyGet, bool isRemove)
        {
            return GetVideoPath(onlyGet, isRemove);
        }
        #region 视频以及 隧道视频的存储路径
        
        /// <summary>
        /// 获取临时视频文件缓存路径创建
        /// </summary>
        /// <param name="onlyGet"></param>
        /// <param name="isRemove"></param>
        /// <returns></returns>
        public string GetVideoPath(bool onlyGet,bool isRemove)
        {
            // Makes sure today's yyyyMMdd folder exists under the default path. With onlyGet, it
            // only returns an HH-mm-ss name in the current SavePath. Otherwise it writes the audio
            // levels, mode, format, file name and SavePath. VIP users record straight into the
            // dated folder, while others record into a dated temp folder, with the dated folder
            // kept as tempSavePath for the copy after stop. Both of those cases return an empty
            // string.
            if (!Directory.Exists(Path.Combine(SettingConfigSingletonProvider.GetInstance.DefaultPath, "ScreenRecorderFiles",
                                       System.DateTime.Now.ToString("yyyyMMdd"))))
            {
                Directory.CreateDirectory(Path.Combine(SettingConfigSingletonProvider.GetInstance.DefaultPath, "ScreenRecorderFiles",
                                       System.DateTime.Now.ToString("yyyyMMdd")));
            }
            if (onlyGet)
            {
                return Path.Combine(RecordingConfig.SavePath,
                        System.DateTime.Now.ToString("HH-mm-ss") + "." + RecordingConfig.RecordFormat);
            }
            
            RecordingConfig.AudioAmptifyRate = AudioSettingValue;
            RecordingConfig.MicAmptifyRate = MicSettingValue;
            RecordingConfig.AudioModel = SelectedRecordAudioMode.Option;
            RecordingConfig.RecordFormat = SelectedRecordFormat.DisplayName.ToLower();
            RecordingConfig.SaveFileName = System.DateTime.Now.ToString("HH-mm-ss");
            RecordingConfig.SavePath = Path.Combine(SettingConfigSingletonProvider.GetInstance.DefaultPath,
                                       "ScreenRecorderFiles",
                                       System.DateTime.Now.ToString("yyyyMMdd"));
            //vip
            if (EasyPayHelper.IsVip)
            {
                // VIP recordings keep SavePath in the dated folder under the default path, so no
                // later copy step is needed.
                return "";
            }
            else
            {
                // The temp root comes from PathUtils, and a dated subfolder is created inside it
                // for this recording.
                var tempPath = Path.Combine(PathUtils.CreateFileDirectoryIfNeed("ScreenRecorderFiles_temp"),
                                       System.DateTime.Now.ToString("yyyyMMdd"));
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }

                RecordingConfig.tempSavePath = Path.Combine(SettingConfigSingletonProvider.GetInstance.DefaultPath,
                                       "ScreenRecorderFiles",
                                       System.DateTime.Now.ToString("yyyyMMdd"));
                RecordingConfig.SavePath = tempPath;
                // isRemove clears old temp files before a new recording; the stop path passes
                // false.
                if (isRemove)
                {
                    PathUtils.DeletVideoTempAllFile();
                }
                return "";
            }
        }

        /// <summary>
        /// 临时视频文件缓存录制视频包含的隧道目录目录创建 返回值无济于事
        /// </summary>
        /// <returns></returns>
        public static string DeletCacheChanneVideoPath()
        {
            try
            {
                // Ensures today's folder under ScreenRecorderFiles_Channe exists, then returns an
                // HH-mm-ss name in RecordingConfig.SavePath. Any error returns an empty string.
                if (!Directory.Exists(Path.Combine(SettingConfigSingletonProvider.GetInstance.DefaultPath, "ScreenRecorderFiles_Channe",
                                           System.DateTime.Now.ToString("yyyyMMdd"))))
                {
                    Directory.CreateDirectory(Path.Combine(SettingConfigSingletonProvider.GetInstance.DefaultPath, "ScreenRecorderFiles_Channe",
                                           System.DateTime.Now.ToString("yyyyMMdd")));
                }
                return Path.Combine(RecordingConfig.SavePath,
                        System.DateTime.Now.ToString("HH-mm-ss") + "." + RecordingConfig.RecordFormat);

            }
            catch (Exception execption)
            {
                return "";
            }

        }
        #endregion

    }
}
