/*
 * Holds the state and commands behind a video editing window: playback state, input and output
 * paths, the cut, delete and remaining interval collections, and a set of boolean request flags.
 * Most commands and key shortcuts first pause playback through CommandWithVideoPause. They then
 * either raise a flag such as IsCutVideo for a listener to act on, or call the shared
 * TransactionManager for undo and redo. Export and finish open a modal folder preview window owned
 * by ViewEditWindow. ReCalculatePointXPosition turns stored slider values into pixel positions
 * along the slider.
 */
using ScreenRecorderPlus.Client.Views;
using ScreenRecorderPlus.Client.Views.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace ScreenRecorderPlus.Client.ViewModels.VideoEditing
{
    public class VideoEditViewModel : ViewModelBase
    {
        private Uri _mySource;
        private Uri _thumbnail;
        private VideoState _videoState;
        private VideoEditingWindow viewEditWindow;
        private string _inPutPath;
        private string _outPutPath;

        /// <summary>
        /// Playback speed multiplier. It starts at 1, the normal rate, which is also one of the
        /// entries placed in SpeedRatiohange by the constructor.
        /// </summary>
        private double _speedRatio = 1;

        private double[] _speedRatioChange;

        private bool _isScrubbingEnabled;   // 导航设置
        /// <summary>
        /// The cut, delete, export, finish and two nudge flags are only ever set to true in this
        /// class. Their setters notify on every assignment, with no equality check, so each
        /// repeated command raises PropertyChanged again even when the flag is already true.
        /// </summary>
        private bool _isCutVideo;           // 剪切视频
        private bool _isDeleteVideo;        // 删除视频
        private bool _isExportVideo;        // 导出视频
        private bool _isFinishVideoEdit;    // 完成编辑
        private bool _isShowVideoEditView;  // 显示导出视图
        private bool _isSlightIncreaseValue; // 轻微调高
        private bool _isSlightDecreaseValue; // 轻微调低
        private bool _isOpenHotKeyView;      // 显示快捷操作
        private bool _isOpenUserGuideView;   // 显示用户引导

        private bool _isShowThumbnail;       // 显示剪切点缩略图
        private double _xPos_Thumbnail;      // 缩略图的X位置

        public Uri MySource
        {
            get { return _mySource; }
            set
            {
                _mySource = value;
                RaisePropertyChanged(() => MySource);
            }
        }

        public Uri Thumbnail
        {
            get { return _thumbnail; }
            set
            {
                _thumbnail = value;
                RaisePropertyChanged(nameof(Thumbnail));
            }
        }

        /// <summary>
        /// IsPlayOrPause has no setter and is computed from VideoState, so this setter raises its
        /// change as well; without that second call, bindings to IsPlayOrPause would keep showing
        /// the old state.
        /// </summary>
        public VideoState VideoState
        {
            get { return _videoState; }
            set
            {
                _videoState = value;
                RaisePropertyChanged(() => VideoState);
                RaisePropertyChanged(() => IsPlayOrPause);
            }
        }
        /// <summary>
        /// Plain property with no change notification. Export, finish, the cut-point jump, position
        /// recalculation and both help windows dereference it, so it must hold the editor window
        /// before any of those commands run.
        /// </summary>
        public VideoEditingWindow ViewEditWindow
        { 
            get { return viewEditWindow; } 
            set { viewEditWindow = value; } 
        }
        public string InPutPath
        {
            get { return _inPutPath; }
            set
            {
                _inPutPath = value;
                RaisePropertyChanged(() => InPutPath);
            }
        }

        public string OutPutPath
        {
            get { return _outPutPath; }
            set
            {
                _outPutPath = value;
                RaisePropertyChanged(() => OutPutPath);
            }
        }

        /// <summary>
        /// The three record collections are created once and exposed without a setter, so bindings
        /// always see the same instances; this class only clears or edits their contents.
        /// </summary>
        public ObservableCollection<VideoCutPositionRecord> VideoCutPositionRecord { get; } = new ObservableCollection<VideoCutPositionRecord>();
        public ObservableCollection<VideoDeleteIntervalRecord> VideoDeleteIntervalRecord { get; } = new ObservableCollection<VideoDeleteIntervalRecord>();
        /// <summary>
        /// Cut, delete, undo, redo and cut-point jumps all clear this list, so it only holds
        /// entries added since the most recent of those commands.
        /// </summary>
        public ObservableCollection<VideoRemainIntervalRecord> VideoRemainIntervalRecord { get; } = new ObservableCollection<VideoRemainIntervalRecord>();

        public double SpeedRatio
        {
            get { return _speedRatio; }
            set
            {
                _speedRatio = value;
                RaisePropertyChanged(nameof(SpeedRatio));
            }
        }
        public double[] SpeedRatiohange
        {
            get { return _speedRatioChange; }
            set
            {
                _speedRatioChange = value;
                RaisePropertyChanged(nameof(SpeedRatiohange));
            }
        }
        /// <summary>
        /// True only in the Play state; Pause, Stop and any other VideoState value give false.
        /// </summary>
        public bool IsPlayOrPause
        {
            get
            {
                return VideoState == VideoState.Play ? true : false;
            }
        }

        public bool IsScrubbingEnabled
        {
            get { return _isScrubbingEnabled; }
            set
            {
                _isScrubbingEnabled = value;
                RaisePropertyChanged(() => IsScrubbingEnabled);
            }
        }

        public bool IsCutVideo
        {
            get { return _isCutVideo; }
            set
            {
                _isCutVideo = value;
                RaisePropertyChanged(() => IsCutVideo);
            }
        }

        public bool IsDeleteVideo
        {
            get { return _isDeleteVideo; }
            set
            {
                _isDeleteVideo = value;
                RaisePropertyChanged(() => IsDeleteVideo);
            }
        }

        public bool IsExportVideo
        {
            get { return _isExportVideo; }
            set
            {
                _isExportVideo = value;
                RaisePropertyChanged(() => IsExportVideo);
            }
        }

        public bool IsFinishVideoEdit
        {
            get { return _isFinishVideoEdit; }
            set
            {
                _isFinishVideoEdit = value;
                RaisePropertyChanged(() => IsFinishVideoEdit);
            }
        }

        public bool IsShowVideoEditView
        {
            get { return _isShowVideoEditView; }
            set
            {
                _isShowVideoEditView = value;
                RaisePropertyChanged(() => IsShowVideoEditView);
            }
        }

        public bool IsSlightIncreaseValue
        {
            get { return _isSlightIncreaseValue; }
            set
            {
                _isSlightIncreaseValue = value;
                RaisePropertyChanged(() => IsSlightIncreaseValue);
            }
        }

        public bool IsSlightDecreaseValue
        {
            get { return _isSlightDecreaseValue; }
            set
            {
                _isSlightDecreaseValue = value;
                RaisePropertyChanged(() => IsSlightDecreaseValue);
            }
        }
        public bool IsOpenHotKeyView
        {
            get { return _isOpenHotKeyView; }
            set
            {
                _isOpenHotKeyView = value;
                RaisePropertyChanged(nameof(IsOpenHotKeyView));
            }
        }

        public bool IsOpenUserGuideView
        {
            get { return _isOpenUserGuideView; }
            set
            {
                _isOpenUserGuideView = value;
                RaisePropertyChanged(nameof(IsOpenUserGuideView));
            }
        }
        public bool IsShowThumbnail
        {
            get { return _isShowThumbnail; }
            set
            {
                _isShowThumbnail = value;
                RaisePropertyChanged(nameof(IsShowThumbnail));
            }
        }

        public double XPos_Thumbnail
        {
            get { return _xPos_Thumbnail; }
            set
            {
                _xPos_Thumbnail = value;
                RaisePropertyChanged(nameof(XPos_Thumbnail));
            }
        }
        /// <summary>
        /// Every command is assigned once in the constructor and never replaced. The MvvmLight
        /// RelayCommand constructors used take no canExecute delegate, so each command always
        /// reports that it can execute.
        /// </summary>
        public RelayCommand                  PlayVideoCommand               { get; private set; }
        public RelayCommand                  PauseVideoCommand              { get; private set; }
        public RelayCommand                  StopVideoCommand               { get; private set; }
        public RelayCommand                  CutVideoPartCommand            { get; private set; } 
        public RelayCommand                  DeleteVideoPartCommand         { get; private set; }
        public RelayCommand                  UndoVideoEditCommand           { get; private set; }
        public RelayCommand                  RedoVideoEditCommand           { get; private set; }
        public RelayCommand                  ExportVideoEditCommand         { get; private set; }
        public RelayCommand                  FinishVideoEditCommand         { get; private set; }
        public RelayCommand                  OpenExportVideoCommand         { get; private set; }
        public RelayCommand                  OpenExportVideoFolderCommand   { get; private set; }
        public RelayCommand<KeyEventArgs>    PreviewKeyDownCommandToPlayVideo { get; private set; }
        public RelayCommand<KeyEventArgs>    PreviewKeyDownCommandToEditVideo { get; private set; }
        public RelayCommand<VideoCutPositionRecord>   CutPointXQuickJumpCommand      { get; private set; }
        public RelayCommand                  SlightIncreaseValueCommand { get; private set; }
        public RelayCommand                  SlightDecreaseValueCommand { get; private set; }
        public RelayCommand                  ReCalculatePointXPositionCommand { get; private set; }
        public RelayCommand                  OpenHotKeyViewCommand { get; private set; }
        public RelayCommand                  OpenOpenUserGuideViewCommand { get; private set; }
        // 命令绑定
        public VideoEditViewModel()
        {
            // Speed choices offered for SpeedRatio, from half speed to double speed.
            SpeedRatiohange = new double[] { 0.5, 1, 1.5, 2 };
            PlayVideoCommand    =  new RelayCommand(PlayVideo);
            PauseVideoCommand   =  new RelayCommand(PauseVideo);
            StopVideoCommand    =  new RelayCommand(StopVideo);
            CutVideoPartCommand =  new RelayCommand(CutVideoPart);
            DeleteVideoPartCommand   =  new RelayCommand(DeleteVideoPart);
            UndoVideoEditCommand     =  new RelayCommand(UndoVideoEdit);
            RedoVideoEditCommand     =  new RelayCommand(RedoVideoEdit);
            ExportVideoEditCommand   =  new RelayCommand(ExportVideoEdit);
            FinishVideoEditCommand   =  new RelayCommand(FinishVideoEdit);
            OpenExportVideoCommand   =  new RelayCommand(OpenExportVideo);
            OpenExportVideoFolderCommand   =  new RelayCommand(OpenExportVideoFolder);
            PreviewKeyDownCommandToPlayVideo = new RelayCommand<KeyEventArgs>(PreviewKeyDownToPlayVideo);
            PreviewKeyDownCommandToEditVideo = new RelayCommand<KeyEventArgs>(PreviewKeyDownToEditVideo);
            CutPointXQuickJumpCommand        = new RelayCommand<VideoCutPositionRecord>(CutPointXQuickJump);
            SlightIncreaseValueCommand       = new RelayCommand(SlightIncreaseValue);
            SlightDecreaseValueCommand       = new RelayCommand(SlightDecreaseValue);
            ReCalculatePointXPositionCommand = new RelayCommand(ReCalculatePointXPosition);
            OpenHotKeyViewCommand            = new RelayCommand(OpenHotKeyView);
            OpenOpenUserGuideViewCommand     = new RelayCommand(OpenOpenUserGuideView);

        }


        public void PlayVideo()
        {
            VideoState = VideoState.Play;

        }

        public void PauseVideo()
        {
            VideoState = VideoState.Pause;
        }

        public void StopVideo()
        {
            VideoState = VideoState.Stop;
        }

        /// <summary>
        /// Pauses playback, drops the remaining intervals, then raises IsCutVideo. No cut is
        /// recorded in this class; the flag's change notification is the whole request.
        /// </summary>
        public void CutVideoPart()
        {
            CommandWithVideoPause();
            VideoRemainIntervalRecord.Clear();
            IsCutVideo = true;
        }

        /// <summary>
        /// Same sequence as CutVideoPart but raising IsDeleteVideo. Both Ctrl+D and the plain
        /// Delete key reach it.
        /// </summary>
        public void DeleteVideoPart()
        {
            CommandWithVideoPause();
            VideoRemainIntervalRecord.Clear();
            IsDeleteVideo = true;
        }

        /// <summary>
        /// Undo goes through the TransactionManager singleton first; remaining intervals are then
        /// dropped and playback paused. Ctrl+Z reaches it.
        /// </summary>
        public void UndoVideoEdit()
        {
            TransactionManager.Instance.Undo();
            VideoRemainIntervalRecord.Clear();
            CommandWithVideoPause();
        }

        /// <summary>
        /// Mirror of UndoVideoEdit using Redo, reached by Ctrl+Y.
        /// </summary>
        public void RedoVideoEdit()
        {
            TransactionManager.Instance.Redo();
            VideoRemainIntervalRecord.Clear();
            CommandWithVideoPause();
        }

        /// <summary>
        /// Always pauses and raises IsExportVideo. Only while IsShowVideoEditView is true does it
        /// also open the folder preview as a modal dialog; otherwise the flag change is the only
        /// effect.
        /// </summary>
        public void ExportVideoEdit()
        {
            CommandWithVideoPause();
            IsExportVideo = true;
            try
            {
                if (IsShowVideoEditView == true)
                {
                    PreviewVideoExportFolderWindow videoExportFolderWindow = new PreviewVideoExportFolderWindow();
                    videoExportFolderWindow.Owner = ViewEditWindow;
                    ViewEditWindow.bdMask.Visibility = Visibility.Visible;
                    // ShowDialog blocks until the preview closes, so the editor's mask border is
                    // visible exactly while the dialog is open and is hidden again right after.
                    videoExportFolderWindow.ShowDialog();
                    ViewEditWindow.bdMask.Visibility = Visibility.Hidden;
                    // DialogResult is true only when the preview confirmed; a cancelled or closed
                    // preview leaves it false or null and keeps IsShowVideoEditView true.
                    if (videoExportFolderWindow.DialogResult == true)
                    {
                        IsShowVideoEditView = false;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Follows the same path as ExportVideoEdit with IsFinishVideoEdit, except that a confirmed
        /// preview also ends the editor window's own modal session with a true result.
        /// </summary>
        public void FinishVideoEdit()
        {
            CommandWithVideoPause();
            IsFinishVideoEdit = true;
            try
            {
                if (IsShowVideoEditView == true)
                {
                    PreviewVideoExportFolderWindow videoExportFolderWindow = new PreviewVideoExportFolderWindow();
                    videoExportFolderWindow.Owner = ViewEditWindow;
                    ViewEditWindow.bdMask.Visibility = Visibility.Visible;
                    videoExportFolderWindow.ShowDialog();
                    ViewEditWindow.bdMask.Visibility = Visibility.Hidden;
                    // 用户确认保存编辑后视频（这里导出编辑视频）
                    if (videoExportFolderWindow.DialogResult == true)
                    {
                        IsShowVideoEditView = false;
                        // Setting Window.DialogResult closes the editor and returns true to the
                        // code that called ShowDialog on it; WPF only allows this when the editor
                        // was opened with ShowDialog.
                        ViewEditWindow.DialogResult = true;
                    }
                }
                else
                {
                    // With the export view hidden, the editor closes at once only when no cut
                    // points exist. With one or more cut points, raising IsFinishVideoEdit is the
                    // only effect, so a listener must react to it.
                    if (this.VideoCutPositionRecord.Count() == 0)
                    {
                        ViewEditWindow.DialogResult = true;
                        ViewEditWindow.Close();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            
        }
        // 打开当前编辑视频命令
        public void OpenExportVideo()
        {
            // File.Exists returns false for null or a file not yet written, so the source
            // recording is opened instead. The shell opens the path with its associated application.
            if (File.Exists(OutPutPath))
            {
                Process.Start(new ProcessStartInfo(OutPutPath) { UseShellExecute = true });
            }
            else
            {
                Process.Start(new ProcessStartInfo(InPutPath) { UseShellExecute = true });
            }
        }
        // 打开当前编辑视频文件夹命令
        public void OpenExportVideoFolder()
        {
            // Explorer's /select argument opens the containing folder with the file highlighted.
            // The output file is chosen when it exists on disk, otherwise the input recording.
            if (File.Exists(OutPutPath) && OutPutPath != null)
            {
                // Any failure to start Explorer is swallowed, so the command then has no visible
                // effect.
                try
                {
                    Process.Start("Explorer.exe", string.Format(" /select, {0}", OutPutPath));
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // Same swallowing of start failures for the input-path fallback.
                try
                {
                    Process.Start("Explorer.exe", string.Format(" /select, {0}", InPutPath));
                }
                catch (Exception)
                {
                }
            }
        }
        // 快捷键-预览窗口播放/暂停逻辑实现
        public void PreviewKeyDownToPlayVideo(KeyEventArgs e)
        {
            // The key in e is ignored, so every key routed here toggles. Play becomes Pause;
            // Pause, Stop or any other state becomes Play.
            this.VideoState = this.VideoState == VideoState.Play ? VideoState.Pause : VideoState.Play;
        }
        // 快捷键-预览窗口编辑命令逻辑实现
        public void PreviewKeyDownToEditVideo(KeyEventArgs e)
        {
            // Keyboard.IsKeyDown reads the live modifier state rather than e, so either Ctrl key
            // counts, whichever one is held.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.C)
                {
                    CutVideoPart();
                }
                else if (e.Key == Key.D)
                {
                    DeleteVideoPart();
                }
                else if (e.Key == Key.E)
                {
                    ExportVideoEdit();
                }
                else if (e.Key == Key.Z)
                {
                    UndoVideoEdit();
                }
                else if (e.Key == Key.Y)
                {
                    RedoVideoEdit();
                }
                // Any key pressed with Ctrl held is marked handled, including keys with no action
                // here, so it does not travel further. Keys pressed without Ctrl are never marked
                // handled by this method.
                e.Handled = true;
            }
            else
            {
                if (e.Key == Key.Delete)
                {
                    DeleteVideoPart();
                }
                else if (e.Key == Key.Left || e.Key == Key.A) // 左
                {
                    SlightDecreaseValue();
                }
                else if (e.Key == Key.Right || e.Key == Key.D) // 右
                {
                    // Without Ctrl, D nudges right like the Right arrow, while Ctrl+D above
                    // deletes; Left and A nudge left. For example, plain D runs
                    // SlightIncreaseValue, but Ctrl+D runs DeleteVideoPart.
                    SlightIncreaseValue();
                }
                else if (e.Key == Key.Enter)
                {
                    // Enter runs the full finish path, which can close the editor window as
                    // FinishVideoEdit describes.
                    FinishVideoEdit();
                }
            }
        }
        // 跳转到剪切点所在时间
        public void CutPointXQuickJump(VideoCutPositionRecord pos)
        {
            // pos must not be null, since its CutValue is read without a check, and viewEditWindow
            // must already be set. The slider is moved before playback is paused and the remaining
            // intervals are cleared.
            this.viewEditWindow.SliderBar.Value = pos.CutValue;
            this.viewEditWindow.SliderBar.ValueSetter = pos.CutValue;
            CommandWithVideoPause();
            VideoRemainIntervalRecord.Clear();
        }

        // 微调增加
        public void SlightIncreaseValue()
        {
            // Only raises the request flag and pauses; this class does not decide the nudge
            // amount.
            IsSlightIncreaseValue = true;
            CommandWithVideoPause();
        }

        // 微调减少
        public void SlightDecreaseValue()
        {
            // Counterpart of SlightIncreaseValue for nudging the other way.
            IsSlightDecreaseValue = true;
            CommandWithVideoPause();
        }
        // 剪切点坐标填充
        public void ReCalculatePointXPosition()
        {
            #region 填充剪切点时间轴位置
            // Each stored CutValue, in slider units, becomes a pixel offset by dividing it by the
            // slider range and multiplying by the slider's ActualWidth. For example, CutValue 30
            // on a slider from 0 to 120 that is 600 pixels wide gives 30 / 120 * 600 = 150.
            // ActualWidth is read at call time, so positions only match the current layout after
            // this method runs again following a resize.
            var cutPositionCollect = this.VideoCutPositionRecord as IList;
            if (cutPositionCollect != null && cutPositionCollect.Count > 0)
            {
                foreach (var item in cutPositionCollect)
                {
                    (item as VideoCutPositionRecord).CutPosX = (item as VideoCutPositionRecord).CutValue / (this.ViewEditWindow.SliderBar.Maximum - this.ViewEditWindow.SliderBar.Minimum) * ViewEditWindow.SliderBar.ActualWidth;

                }
            }
            #endregion
            #region 填充删除点时间轴位置
            var DeleteIntervalCollect = this.VideoDeleteIntervalRecord as IList;
            if (DeleteIntervalCollect != null && DeleteIntervalCollect.Count > 0)
            {
                // Both endpoints of each deleted interval are rescaled before UpdateCutInterval
                // runs, so that call sees the new start and end together.
                foreach (var item in DeleteIntervalCollect)
                {
                    (item as VideoDeleteIntervalRecord).StartCutPosition.CutPosX = (item as VideoDeleteIntervalRecord).StartCutPosition.CutValue / (this.ViewEditWindow.SliderBar.Maximum - this.ViewEditWindow.SliderBar.Minimum) * ViewEditWindow.SliderBar.ActualWidth;
                    (item as VideoDeleteIntervalRecord).EndCutPosition.CutPosX   = (item as VideoDeleteIntervalRecord).EndCutPosition.CutValue   / (this.ViewEditWindow.SliderBar.Maximum - this.ViewEditWindow.SliderBar.Minimum) * ViewEditWindow.SliderBar.ActualWidth;
                    (item as VideoDeleteIntervalRecord).UpdateCutInterval();
                }
            }
            #endregion
            #region 填充剩余区间
            var RomainIntervalCollect = VideoRemainIntervalRecord as IList;
            if (RomainIntervalCollect != null && RomainIntervalCollect.Count > 0)
            {
                // Remaining intervals are scaled the same way, endpoints first and then
                // UpdateRemainInterval. This list is often empty, because most editing commands
                // clear it.
                foreach (var item in RomainIntervalCollect)
                {
                    (item as VideoRemainIntervalRecord).StartRemainPosition.CutPosX = (item as VideoRemainIntervalRecord).StartRemainPosition.CutValue / (this.ViewEditWindow.SliderBar.Maximum - this.ViewEditWindow.SliderBar.Minimum) * ViewEditWindow.SliderBar.ActualWidth;
                    (item as VideoRemainIntervalRecord).EndRemainPosition.CutPosX = (item as VideoRemainIntervalRecord).EndRemainPosition.CutValue       / (this.ViewEditWindow.SliderBar.Maximum - this.ViewEditWindow.SliderBar.Minimum) * ViewEditWindow.SliderBar.ActualWidth;
                    (item as VideoRemainIntervalRecord).UpdateRemainInterval();
                }
            }
            #endregion
        }
        public void OpenHotKeyView()
        {
            // Each call flips the flag, and a new non-modal help window is created only when the
            // flag flips to true. Calls alternate: one opens a window, the next only resets the
            // flag.
            IsOpenHotKeyView = !IsOpenHotKeyView;
            if (IsOpenHotKeyView)
            {
                HotKeyTipsView hotKeyTipsView = new HotKeyTipsView();
                // As an owned window it stays above the editor and closes when the editor closes.
                hotKeyTipsView.Owner = ViewEditWindow;
                hotKeyTipsView.Show();
            }
         
        }
        public void OpenOpenUserGuideView()
        {
            // Same toggle pattern as OpenHotKeyView, applied to the user guide window.
            IsOpenUserGuideView = !IsOpenUserGuideView;
            if (IsOpenUserGuideView) 
            {
                EditUserGuideView editUserGuideView = new EditUserGuideView();
                editUserGuideView.Owner = ViewEditWindow;
                editUserGuideView.Show();
            }
        }
        // 命令执行期间，暂停视频播放
        public void CommandWithVideoPause()
        {
            // Checking first skips a redundant assignment, since the VideoState setter raises
            // change notifications for both VideoState and IsPlayOrPause on every set. Play and
            // Stop both end up as Pause.
            if (this.VideoState != VideoState.Pause)
            {
                this.VideoState = VideoState.Pause;
            }
        }
        
    }
}
