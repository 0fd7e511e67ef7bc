/*
 * Implements a WPF video timeline control. A main slider (videoSlider) shows the playhead, and a
 * half-transparent second slider (videoSliderSetter) follows the mouse while a button is held,
 * then hands its value to the two-way bound Value and ValueSetter on release. Positions are kept
 * both as pixel X and as slider values, and the export code reads slider values as milliseconds;
 * cut markers, deleted intervals and one highlighted interval live in bound collections. Boolean
 * dependency properties act as one-shot commands: each runs a cut, delete, export, finish or step
 * action, then resets itself to false. Each action first calls BaseOperations, which refreshes the
 * shared fields _cutPoint, _cutValue, startCutPoint, endCutPoint and cutPointArea from the current
 * playhead.
 */
using CommonServiceLocator;
using ScreenRecorderPlus.Client.Views.Tools;
using ScreenRecorderPlus.Core.Configs;
using ScreenRecorderPlus.Core.Helpers;
using ScreenRecorderPlus.Core.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ScreenRecorderPlus.Client.ViewModels.VideoEditing
{
    public partial class OverrideSlider : UserControl
    {
        #region Fielders
        /// <summary>
        /// Pixel position of the playhead, written by CalculatePointXPosition; only its X is read,
        /// by CutAreaRecord, SkipDeleteVideoInterval and the transactions.
        /// </summary>
        private Point _cutPoint;
        /// <summary>
        /// Slider value recorded together with _cutPoint, used as the base for the ±200 step and
        /// handed to cut and delete transactions.
        /// </summary>
        private double _cutValue;
        /// <summary>
        /// Press-state counter read by VideoSliderSetter_ValueChanged: 1 after a mouse down, 0
        /// after a mouse up, and it cycles between 1 and 2 while changes arrive.
        /// </summary>
        private int UpdataValueTime;
        /// <summary>
        /// Failed exports so far, kept across calls so that the third failure asks the user to
        /// contact support.
        /// </summary>
        private int exportCount;
        /// <summary>
        /// Nearest marker left of the playhead, or a synthetic edge record at X 0 and Minimum; kept
        /// so ExportVideoPart can copy it.
        /// </summary>
        public VideoCutPositionRecord startCutPoint;
        /// <summary>
        /// Nearest marker right of the playhead, or a synthetic edge record at ActualWidth and
        /// Maximum.
        /// </summary>
        public VideoCutPositionRecord endCutPoint;
        /// <summary>
        /// Interval around the playhead rebuilt by CutAreaRecord; deleted-interval checks compare
        /// it with collection entries using ==.
        /// </summary>
        public VideoDeleteIntervalRecord cutPointArea;
        /// <summary>
        /// One-shot step flags: set by the step commands, read and cleared in ValueSlightChanged.
        /// </summary>
        private bool _isLeftKeyPressed;
        private bool _isRightKeyPressed;
        public bool IsLeftKeyPressed
        {
            get
            {
                return _isLeftKeyPressed;
            }
            set
            {
                _isLeftKeyPressed = value;
                // Raises the control's own PropertyChanged event so anything subscribed to it sees
                // the flag change.
                OnPropertyChanged("IsLeftKeyPressed");
            }
        }
        public bool IsRightKeyPressed
        {
            get
            {
                return _isRightKeyPressed;
            }
            set
            {
                _isRightKeyPressed = value;
                OnPropertyChanged("IsRightKeyPressed");
            }
        }

        #endregion

        /// <summary>
        /// Builds the XAML-defined parts, including videoSlider and videoSliderSetter, which most
        /// methods here use.
        /// </summary>
        public OverrideSlider()
        {
            InitializeComponent();
        }
        // Using a DependencyProperty as the backing store for Value.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(OverrideSlider),
                new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => { (d as OverrideSlider).OnValueChanged(); }));


        //Using a DependencyProperty as the backing store for ValueSetter.This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ValueSetterProperty =
            DependencyProperty.Register("ValueSetter", typeof(double), typeof(OverrideSlider),
                new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));


        // Using a DependencyProperty as the backing store for Maximum.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(OverrideSlider), new PropertyMetadata(100d));

        // Using a DependencyProperty as the backing store for Minimum.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(OverrideSlider), new PropertyMetadata(0d));

        // Using a DependencyProperty as the backing store for MaximumBorder.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MaximumBorderProperty =
            DependencyProperty.Register("MaximumBorder", typeof(double), typeof(OverrideSlider), new PropertyMetadata(100d));

        // Using a DependencyProperty as the backing store for MinimumBorder.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MinimumBorderProperty =
            DependencyProperty.Register("MinimumBorder", typeof(double), typeof(OverrideSlider), new PropertyMetadata(0d));

        // Using a DependencyProperty as the backing store for TickFrequency.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TickFrequencyProperty =
            DependencyProperty.Register("TickFrequency", typeof(double), typeof(OverrideSlider), new PropertyMetadata(0d));


        /// <summary>
        /// Markers on the timeline. The code uses Count only when the bound object is an IList, so
        /// a non-list source counts as having no markers in CutAreaRecord.
        /// </summary>
        public static readonly DependencyProperty VideoCutPointCollectionProperty = DependencyProperty.Register(
            "VideoCutPointCollection",
            typeof(IEnumerable<VideoCutPositionRecord>),
            typeof(OverrideSlider),
            new PropertyMetadata(null)
        );

        /// <summary>
        /// The registered name must stay equal to the CLR property VideoDeleteAreaCollection for
        /// bindings to find it.
        /// </summary>
        public static readonly DependencyProperty VideoDeleteAreaCollectionProperty = DependencyProperty.Register(
             "VideoDeleteAreaCollection",
             typeof(IEnumerable<VideoDeleteIntervalRecord>),
             typeof(OverrideSlider),
             new PropertyMetadata(null)
        );

        /// <summary>
        /// Highlight target that ShowRemainInterval clears and fills with at most one record; if
        /// the bound object is not an IList, nothing is shown.
        /// </summary>
        public static readonly DependencyProperty VideoHighlightAreaCollectionProperty = DependencyProperty.Register(
             "VideoHighlightAreaCollection",
             typeof(IEnumerable<VideoRemainIntervalRecord>),
             typeof(OverrideSlider),
             new PropertyMetadata(null)
        );


        /// <summary>
        /// One-shot command: a true value runs CutVideo, and the finally block sets it back to
        /// false even after an exception, so the bound source returns to false and the next true is
        /// a real change. The nested false change passes through this callback without doing
        /// anything.
        /// </summary>
        public static readonly DependencyProperty CutCommandProperty = DependencyProperty.Register(
            nameof(CutCommand),
            typeof(bool),
            typeof(OverrideSlider),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) =>
                {
                    if (d is OverrideSlider slider)
                    {
                        try
                        {
                            // Only the rising edge acts; the reset to false raised in finally
                            // re-enters this callback and stops here.
                            if ((bool)e.NewValue)
                            {
                                slider.CutVideo();
                            }
                        }
                        catch (Exception)
                        {

                            throw;
                        }
                        finally
                        {
                            slider.CutCommand = false;
                        }
                    }
                }
            )
        );
        /// <summary>
        /// Same one-shot pattern as CutCommand, running DeleteVideo.
        /// </summary>
        public static readonly DependencyProperty DeleteCommandProperty = DependencyProperty.Register(
            nameof(DeleteCommand),
            typeof(bool),
            typeof(OverrideSlider),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) =>
                {
                    if (d is OverrideSlider slider)
                    {
                        try
                        {
                            if ((bool)e.NewValue)
                            {
                                slider.DeleteVideo();
                            }

                        }
                        catch (Exception)
                        {

                            throw;
                        }
                        finally
                        {
                            slider.DeleteCommand = false;
                        }
                    }
                }
            )
        );

        /// <summary>
        /// Same one-shot pattern, running ExportVideoPart; its boolean result is not used here.
        /// </summary>
        public static readonly DependencyProperty ExportCommandProperty = DependencyProperty.Register(
            nameof(ExportCommand),
            typeof(bool),
            typeof(OverrideSlider),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) =>
                {
                    if (d is OverrideSlider slider)
                    {

                        try
                        {
                            if ((bool)e.NewValue)
                            {
                                slider.ExportVideoPart();
                            }

                        }
                        catch (Exception)
                        {

                            throw;
                        }
                        finally
                        {
                            slider.ExportCommand = false;
                        }
                    }
                }
            )
        );

        /// <summary>
        /// Same one-shot pattern, running FinishedExportVideo.
        /// </summary>
        public static readonly DependencyProperty FinishedExportCommandProperty = DependencyProperty.Register(
            nameof(FinishedExportCommand),
            typeof(bool),
            typeof(OverrideSlider),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) =>
                {
                    if (d is OverrideSlider slider)
                    {

                        try
                        {
                            if ((bool)e.NewValue)
                            {
                                slider.FinishedExportVideo();
                            }

                        }
                        catch (Exception t)
                        {
                            // Rethrows as a plain Exception that carries only the message text of
                            // the caught one.
                            throw new Exception(t.Message);
                        }
                        finally
                        {
                            slider.FinishedExportCommand = false;
                        }
                    }
                }
            )
        );

        /// <summary>
        /// One-shot step forward; SlightIncreateValue sets the right-step flag and moves the
        /// playhead.
        /// </summary>
        public static readonly DependencyProperty SlightIncreateValueCommandProperty = DependencyProperty.Register(
            nameof(SlightIncreateValueCommand),
            typeof(bool),
            typeof(OverrideSlider),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) =>
                {
                    if (d is OverrideSlider slider)
                    {

                        try
                        {
                            if ((bool)e.NewValue)
                            {
                                slider.SlightIncreateValue();
                            }

                        }
                        catch (Exception t)
                        {
                            throw new Exception(t.Message);
                        }
                        finally
                        {
                            slider.SlightIncreateValueCommand = false;
                        }
                    }
                }
            )
        );


        /// <summary>
        /// One-shot step back through SlightDecreateValue.
        /// </summary>
        public static readonly DependencyProperty SlightDecreateValueCommandProperty = DependencyProperty.Register(
            nameof(SlightDecreateValueCommand),
            typeof(bool),
            typeof(OverrideSlider),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) =>
                {
                    if (d is OverrideSlider slider)
                    {

                        try
                        {
                            if ((bool)e.NewValue)
                            {
                                slider.SlightDecreateValue();
                            }

                        }
                        catch (Exception t)
                        {
                            throw new Exception(t.Message);
                        }
                        finally
                        {
                            slider.SlightDecreateValueCommand = false;
                        }
                    }
                }
            )
        );

        //override--所有鼠标触发的event
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // A press whose original source is a Border returns here, without moving the playhead
            // and without calling the base handler.
            if (e.OriginalSource is Border) { return; }

            // Arms the counter in VideoSliderSetter_ValueChanged for this press.
            UpdataValueTime = 1;
            // Capture keeps move and up events coming to this control while the pointer is outside
            // it.
            CaptureMouse();

            // Showing the setter also turns on move tracking, because VideoSliderSetterIsShow
            // tests this opacity.
            ShowVideoSliderSetter();
            SetVideoSliderSetterValue(e.GetPosition(this));
            base.OnPreviewMouseDown(e);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            // Moves are followed only between press and release, since only then is the setter
            // shown.
            if (VideoSliderSetterIsShow())
            {
                SetVideoSliderSetterValue(e.GetPosition(this));
            }
            base.OnPreviewMouseMove(e);
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            // A release from a Border returns here, so capture release, hiding the setter and the
            // value hand-off below are skipped for it.
            if (e.OriginalSource is Border) { return; }
            UpdataValueTime = 0;
            ReleaseMouseCapture();
            HideVideoSliderSetter();
            // videoSlider.Value is bound two-way to Value. Its assignment therefore runs
            // OnValueChanged, and with it SkipDeleteVideoInterval, after ValueSetter is written,
            // so a skip past a deleted interval is the value that stays. CalculatePointXPosition
            // reads videoSlider.Value, so it must stay after this assignment.
            ValueSetter = videoSliderSetter.Value;
            videoSlider.Value = videoSliderSetter.Value;

            //拿videoSliderSetter的值算出坐标，这样放大后curPointLine、curPointBorder的位置会是准确的
            CalculatePointXPosition();

            // Refreshes the highlight for the new playhead; this must follow
            // CalculatePointXPosition so BaseOperations reads the updated position.
            ShowRemainInterval();

            // Any seek made with the mouse leaves playback paused, through the shared
            // VideoEditViewModel.
            VideoEditViewModel videoEditViewModel = ServiceLocator.Current.GetInstance<VideoEditViewModel>();
            videoEditViewModel.VideoState = VideoState.Pause;

            base.OnPreviewMouseUp(e);

        }
        #region Event
        #region VideoSliderSetter
        /// <summary>
        /// 显示 进度条值选择控件
        /// </summary>
        private void ShowVideoSliderSetter()
        {
            // The opacity of 0.5 doubles as the drag-state flag tested by VideoSliderSetterIsShow,
            // so both must change together.
            videoSliderSetter.Opacity = 0.5;
        }

        /// <summary>
        /// 隐藏 进度条值选择控件
        /// </summary>
        private void HideVideoSliderSetter()
        {
            videoSliderSetter.Opacity = 0;
        }

        private bool VideoSliderSetterIsShow()
        {
            // Exact comparison, so it works only for the exact value 0.5 that
            // ShowVideoSliderSetter assigns.
            return videoSliderSetter.Opacity == 0.5;
        }

        /// <summary>
        /// 设置 进度条值选择控件 的值
        /// </summary>
        /// <param name="point"></param>
        private void SetVideoSliderSetterValue(Point point)
        {
            // Maps pixel X to a value as X / ActualWidth * (Maximum - Minimum). With width 500,
            // Minimum 0 and Maximum 60000, X 125 gives 15000, and X 300.01 gives 36001.2, which
            // the right-half branch truncates to 36001.
            var offset = point.X / ActualWidth;
            double roundedNumber = point.X / this.ActualWidth * (Maximum - Minimum);
            // A point left of the control leaves the setter unchanged.
            if (offset < 0)
            {
                return;
            }
            else if (offset < 0.5)
            {
                // In the left half the fractional value is kept.
                videoSliderSetter.Value = roundedNumber;
                return;
            }
            else if (offset >= 0.5)
            {
                // In the right half the value is truncated toward zero to an integer.
                videoSliderSetter.Value = (int)roundedNumber;
                return;
            }
        }

        #endregion

        #region curPoint
        /// <summary>
        /// 计算云剪辑标记点的X坐标
        /// </summary>
        private void CalculatePointXPosition()
        {
            // Inverse of SetVideoSliderSetterValue: value / (Maximum - Minimum) * ActualWidth.
            // With Maximum 60000, width 500 and value 15000, X is 125; in the upper half X is
            // truncated to whole pixels, and a negative ratio leaves both fields unchanged.
            var valuOffset = videoSlider.Value / (Maximum - Minimum);
            double roundedNumb = videoSlider.Value / (Maximum - Minimum) * this.ActualWidth;
            if (valuOffset < 0)
            {
                return;
            }
            else if (valuOffset < 0.5)
            {
                _cutValue = videoSlider.Value;
                _cutPoint.X = roundedNumb;
                return;
            }
            else if (valuOffset >= 0.5)
            {
                _cutValue = videoSlider.Value;
                _cutPoint.X = (int)roundedNumb;
                return;
            }
        }
        #endregion
        #region CutAreaRecord
        /// <summary>
        /// 标记被裁剪掉的片段
        /// </summary>
        /// <param name="point"></param>
        private void CutAreaRecord(Point point)
        {
            // With markers present, the interval is bounded by the nearest marker on each side;
            // without them, or when the source is not an IList, the whole range is used.
            if (this.VideoCutPointCollection is IList collection && collection.Count > 0)
            {
                // Both filters are strict, so a marker exactly at point.X belongs to neither side.
                // With markers at X 100 and 300, a point at 180 gives 100..300, a point at 50
                // gives 0..100, and a point at exactly 100 gives 0..300. The queries run again on
                // each Count, Max and FirstOrDefault.
                var LPointeq = VideoCutPointCollection.Where(p => p.CutPosX < point.X);
                var RPointeq = VideoCutPointCollection.Where(p => p.CutPosX > point.X);

                // No marker on the left: the interval starts at the control's left edge and at
                // Minimum.
                if (LPointeq.Count() == 0)
                {
                    startCutPoint = new VideoCutPositionRecord()
                    {
                        CutPosX = 0,
                        CutValue = Minimum,
                    };
                }
                else
                {
                    var LeftPosX = LPointeq.Max(p => p.CutPosX);
                    // Takes the marker instance from the collection, so startCutPoint refers to
                    // that same object.
                    startCutPoint = LPointeq.FirstOrDefault(p => p.CutPosX == LeftPosX);
                }
                if (RPointeq.Count() == 0)
                {
                    endCutPoint = new VideoCutPositionRecord()
                    {
                        CutPosX = ActualWidth,
                        CutValue = Maximum
                    };

                }
                else
                {
                    var RightPosX = RPointeq.Min(p => p.CutPosX);
                    endCutPoint = RPointeq.FirstOrDefault(p => p.CutPosX == RightPosX);
                }

                // A new record is made on each call, so cutPointArea is a different object after
                // every BaseOperations.
                cutPointArea = new VideoDeleteIntervalRecord
                {
                    StartCutPosition = startCutPoint,
                    EndCutPosition = endCutPoint
                };

                return;
            }
            else
            {
                // Whole-range interval from X 0 and Minimum to ActualWidth and Maximum;
                // startCutPoint and endCutPoint keep their earlier values on this path.
                cutPointArea = new VideoDeleteIntervalRecord()
                {
                    StartCutPosition = new VideoCutPositionRecord()
                    {
                        CutPosX = 0,
                        CutValue = Minimum
                    },
                    EndCutPosition = new VideoCutPositionRecord()
                    {
                        CutPosX = this.ActualWidth,
                        CutValue = Maximum
                    },
                };

                return;
            }
        }

        #endregion
        #region smallRank
        /// <summary>
        /// 计算进度条实际进退X和Value坐标
        /// </summary>
        private void BaseOperations()
        {
            // Order matters: CutAreaRecord reads the _cutPoint that CalculatePointXPosition has
            // just written.
            CalculatePointXPosition();
            CutAreaRecord(_cutPoint);

        }

        /// <summary>
        /// Runs on every Value change; if the playhead lies inside a deleted interval, ValueSetter
        /// is sent to that interval's end so the bound source jumps past it.
        /// </summary>
        private void SkipDeleteVideoInterval()
        {
            CalculatePointXPosition();
            VideoCutPositionRecord record = new VideoCutPositionRecord()
            {
                CutPosX = _cutPoint.X,
                CutValue = _cutValue,
            };
            // Without deleted intervals, or if the source is not an IList, nothing is redirected.
            if (this.VideoDeleteAreaCollection is IList collection && collection.Count > 0)
            {
                // Both bounds are inclusive and compared in pixels, so a playhead exactly on
                // either edge counts as inside; only the first match is used.
                var Hrecord = VideoDeleteAreaCollection.FirstOrDefault(
                    p => p.StartCutPosition.CutPosX <= record.CutPosX
                    && p.EndCutPosition.CutPosX >= record.CutPosX);
                if (Hrecord != null)
                {
                    // Only ValueSetter is written here; videoSlider.Value is not.
                    ValueSetter = Hrecord.EndCutPosition.CutValue;

                }

            }
        }

        /// <summary>
        /// Moves the playhead one step. Inside a deleted area it jumps to that area's edge;
        /// otherwise it moves 200 units from _cutValue, which the export code treats as
        /// milliseconds.
        /// </summary>
        private void ValueSlightChanged()
        {
            BaseOperations();
            if (this.VideoDeleteAreaCollection is IList collection && collection.Count > 0)
            {
                // Counts as deleted only when == matches cutPointArea against an entry of
                // VideoDeleteAreaCollection.
                var Hrecord = VideoDeleteAreaCollection.FirstOrDefault(p => p == (cutPointArea));
                if (Hrecord != null)
                {
                    // Clearing the flag here makes the ±200 branch below do nothing, so the step
                    // becomes a jump to the left edge (start) or right edge (end) of the area.
                    if (IsLeftKeyPressed)
                    {
                        videoSlider.Value = cutPointArea.StartCutPosition.CutValue;
                        ValueSetter = cutPointArea.StartCutPosition.CutValue;
                        IsLeftKeyPressed = false;
                    }
                    else if (IsRightKeyPressed)
                    {
                        videoSlider.Value = cutPointArea.EndCutPosition.CutValue;
                        ValueSetter = cutPointArea.EndCutPosition.CutValue;
                        IsRightKeyPressed = false;
                    }
                }
            }
            // Normal step. With _cutValue 15000, left gives 14800 and right gives 15200, written
            // both to videoSlider and to the bound ValueSetter.
            if (IsLeftKeyPressed)
            {
                videoSlider.Value = _cutValue - 200;
                ValueSetter = _cutValue - 200;
                IsLeftKeyPressed = false;
                return;
            }

            else if (IsRightKeyPressed)
            {
                videoSlider.Value = _cutValue + 200;
                ValueSetter = _cutValue + 200;
                IsRightKeyPressed = false;
                return;
            }
        }
        /// <summary>
        /// 显示被裁剪掉的片段
        /// </summary>
        public void ShowRemainInterval()
        {
            // Recomputes the area around the playhead, then shows it as the highlight unless it is
            // one of the deleted intervals.
            BaseOperations();
            if (this.VideoHighlightAreaCollection is IList collection)
            {
                // The highlight is always rebuilt from empty, so it holds at most one record.
                collection.Clear();
                if (this.VideoDeleteAreaCollection is IList Dcollection && Dcollection.Count > 0)
                {
                    // If the current area is deleted, the highlight stays empty.
                    var Hrecord = VideoDeleteAreaCollection.FirstOrDefault(p => p == (cutPointArea));
                    if (Hrecord != null)
                    {
                        collection.Clear();
                        return;
                    }

                    // Highlights the span between the markers that surround the playhead.
                    VideoRemainIntervalRecord colorInterval = new VideoRemainIntervalRecord()
                    {
                        StartRemainPosition = cutPointArea.StartCutPosition,//cutPointArea 全局变量最后一次值
                        EndRemainPosition = cutPointArea.EndCutPosition
                    };

                    collection.Add(colorInterval);

                }
                else
                {
                    // With no deleted intervals, the current area is always highlighted.
                    VideoRemainIntervalRecord colorIntervalalone = new VideoRemainIntervalRecord()
                    {
                        StartRemainPosition = cutPointArea.StartCutPosition,//cutPointArea 全局变量最后一次值
                        EndRemainPosition = cutPointArea.EndCutPosition
                    };

                    collection.Add(colorIntervalalone);
                }

            }
            else
            {
                return;
            }
        }
        #endregion
        /// <summary>
        /// Traced from a mouse down (counter 1): the first change raises the counter to 2; the next
        /// change restores e.OldValue and the counter ends at 1 again, because the nested change
        /// raised by that restore sees 0 and does nothing. So while the button is held every second
        /// change is reverted, and mouse up (counter 0) ends this.
        /// </summary>
        private void VideoSliderSetter_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (UpdataValueTime > 0)
            {
                if (UpdataValueTime == 2)
                {
                    UpdataValueTime = 0;
                    // The counter is zeroed before the assignment so the change event raised by
                    // restoring the old value is ignored.
                    videoSliderSetter.Value = e.OldValue;
                }
                UpdataValueTime++;
            }

        }
        #region ValueChanged
        /// <summary>
        /// 视频进度条 Value 属性值变更
        /// </summary>
        public event EventHandler ValueChanged;
        /// <summary>
        /// Redirects before notifying, so ValueChanged handlers see ValueSetter already moved past
        /// a deleted interval.
        /// </summary>
        private void OnValueChanged()
        {
            SkipDeleteVideoInterval();
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion
        #region PropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With CallerMemberName the name defaults to the caller; events are raised only for a
        /// non-null name.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string name = null)
        {
            if (name != null)
            {
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
        #endregion
        #endregion

        #region Property    
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set
            {
                // Bindings and animations call SetValue directly, so logic placed in these CLR
                // setters would not run for bound updates; the change callback in the metadata is
                // what reacts.
                SetValue(ValueProperty, value);
            }
        }

        public double ValueSetter
        {
            get { return (double)GetValue(ValueSetterProperty); }
            set
            {
                SetValue(ValueSetterProperty, value);
            }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }
        public double MaximumBorder
        {
            get { return (double)GetValue(MaximumBorderProperty); }
            set { SetValue(MaximumBorderProperty, value); }
        }

        public double MinimumBorder
        {
            get { return (double)GetValue(MinimumBorderProperty); }
            set { SetValue(MinimumBorderProperty, value); }
        }

        public double TickFrequency
        {
            get { return (double)GetValue(TickFrequencyProperty); }
            set { SetValue(TickFrequencyProperty, value); }
        }


        public IEnumerable<VideoCutPositionRecord> VideoCutPointCollection
        {
            get { return (IEnumerable<VideoCutPositionRecord>)GetValue(VideoCutPointCollectionProperty); }

            set { SetValue(VideoCutPointCollectionProperty, value); }
        }
        public IEnumerable<VideoDeleteIntervalRecord> VideoDeleteAreaCollection
        {
            get { return (IEnumerable<VideoDeleteIntervalRecord>)GetValue(VideoDeleteAreaCollectionProperty); }

            set { SetValue(VideoDeleteAreaCollectionProperty, value); }
        }
        public IEnumerable<VideoRemainIntervalRecord> VideoHighlightAreaCollection
        {
            get { return (IEnumerable<VideoRemainIntervalRecord>)GetValue(VideoHighlightAreaCollectionProperty); }

            set { SetValue(VideoHighlightAreaCollectionProperty, value); }
        }


        public bool CutCommand
        {
            get
            {
                return (bool)GetValue(CutCommandProperty);
            }

            set
            {
                SetValue(CutCommandProperty, value);
            }
        }
        public bool DeleteCommand
        {
            get
            {
                return (bool)GetValue(DeleteCommandProperty);
            }

            set
            {
                SetValue(DeleteCommandProperty, value);
            }
        }

        public bool ExportCommand
        {
            get { return (bool)GetValue(ExportCommandProperty); }
            set { SetValue(ExportCommandProperty, value); }
        }

        public bool FinishedExportCommand
        {
            get { return (bool)GetValue(FinishedExportCommandProperty); }
            set { SetValue(FinishedExportCommandProperty, value); }
        }


        public bool SlightIncreateValueCommand
        {
            get { return (bool)GetValue(SlightIncreateValueCommandProperty); }
            set { SetValue(SlightIncreateValueCommandProperty, value); }
        }

        public bool SlightDecreateValueCommand
        {
            get { return (bool)GetValue(SlightDecreateValueCommandProperty); }
            set { SetValue(SlightDecreateValueCommandProperty, value); }
        }
        #endregion

        #region Command

        /// <summary>
        /// Refreshes the playhead and area, then passes a snapshot of point, value and area to a
        /// CutTransaction pushed onto the shared TransactionManager.
        /// </summary>
        private void CutVideo()
        {
            BaseOperations();
            CutTransaction transaction = new CutTransaction(this, _cutPoint, _cutValue, cutPointArea);
            TransactionManager.Instance.PushTransaction(transaction);
        }

        /// <summary>
        /// Same snapshot as CutVideo, wrapped in a DeleteTransaction.
        /// </summary>
        private void DeleteVideo()
        {
            BaseOperations();
            DeleteTransaction transaction = new DeleteTransaction(this, _cutPoint, _cutValue, cutPointArea);
            TransactionManager.Instance.PushTransaction(transaction);
        }

        /// <summary>
        /// Exports the segment between the markers around the playhead to a new file; it returns
        /// true only when that file exists afterward.
        /// </summary>
        private bool ExportVideoPart()
        {
            BaseOperations();
            // Copies the bounds into new records so the exported area does not share instances
            // with markers in the collection; when either bound is null, the area from
            // CutAreaRecord is used as is.
            if (startCutPoint != null && endCutPoint != null)
            {
                cutPointArea = new VideoDeleteIntervalRecord()
                {
                    StartCutPosition = new VideoCutPositionRecord()
                    {
                        CutPosX = startCutPoint.CutPosX,
                        CutValue = startCutPoint.CutValue,
                    },
                    EndCutPosition = new VideoCutPositionRecord()
                    {
                        CutPosX = endCutPoint.CutPosX,
                        CutValue = endCutPoint.CutValue,
                    }
                };
            }
            try
            {
                // A marker list that is empty means nothing has been cut yet, so export is refused
                // with a message.
                if (this.VideoCutPointCollection is IList clist &&
                    clist.Count == 0)
                {
                    MessageBox.Show("请先裁剪视频，再选择要导出的视频片段");
                    return false;
                }

                if (VideoDeleteAreaCollection is IList dlist &&
                    dlist.Count > 0)
                {
                    // Refuses to export an area that matches a deleted interval under ==.
                    if (VideoDeleteAreaCollection.FirstOrDefault(p => p == cutPointArea) != null)
                    {

                        MessageBox.Show("已经删除此片段，无法导出该区间视频片段");
                        return false;
                    }
                }

                // Refuses when the playhead sits exactly on a marker, matching both X and value.
                if (VideoCutPointCollection.FirstOrDefault(p => p.CutPosX == _cutPoint.X && p.CutValue == _cutValue) != null)
                {

                    MessageBox.Show("请选择要导出的视频片段");
                    return false;
                }

                // The new path is stored on the view model before export, so other code reading
                // OutPutPath sees this file.
                var outputNewFilePath = CreateExportFilePath();
                ServiceLocator.Current.GetInstance<VideoEditViewModel>()
                    .OutPutPath = outputNewFilePath;

                string inputFilePath = ServiceLocator.Current.GetInstance<VideoEditViewModel>().InPutPath;

                // Values are read as milliseconds: an area 10000..25000 gives a start of 00:00:10
                // and a duration of 00:00:15.
                TimeSpan ss = TimeSpan.FromMilliseconds(cutPointArea.StartCutPosition.CutValue);
                TimeSpan t = TimeSpan.FromMilliseconds(cutPointArea.EndCutPosition.CutValue - cutPointArea.StartCutPosition.CutValue);
                CameraHelper.ExportVideo(inputFilePath, ss, t, outputNewFilePath);

                // Success is judged only by whether the output file exists.
                bool exportRes = VerifyFileExistence(outputNewFilePath);
                if (!exportRes)
                {

                    // The first two failures ask for a retry and increment the counter; from the
                    // third on, the message asks the user to contact support.
                    if (exportCount < 2)
                    {
                        MessageBox.Show("视频片段未导出成功，请重试");
                        exportCount++;
                    }
                    else
                    {
                        MessageBox.Show("出问题了，请联系客服人员");
                    }

                    return false;
                }
                // On success exportRes is true, so IsShowVideoEditView is set to true.
                ServiceLocator.Current.GetInstance<VideoEditViewModel>()
                    .IsShowVideoEditView = exportRes;
                return exportRes;

            }
            catch (Exception s)
            {
                // Rethrows as a plain Exception carrying only the message.
                throw new Exception(s.Message);
            }
        }

        public bool VerifyFileExistence(string OutPutPath)
        {
            if (File.Exists(OutPutPath))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Finishes editing: closes the view when there are no markers, exports the kept ranges
        /// when intervals were deleted, and otherwise asks through AskMergeVideo before closing the
        /// edit window.
        /// </summary>
        private void FinishedExportVideo()
        {
            try
            {
                // No markers means nothing was edited, so the edit view closes without exporting.
                // Exceptions in this method are caught and reported to the user, so none reach the
                // command callback.
                if (VideoCutPointCollection is IList<VideoCutPositionRecord> listP &&
                    listP.Count == 0)
                {
                    ServiceLocator.Current.GetInstance<VideoEditViewModel>()
                        .IsShowVideoEditView = false;
                }
                else
                {

                    // The generic IList test here differs from the non-generic one used elsewhere;
                    // a bound object that fails it goes to the dialog branch.
                    if (VideoDeleteAreaCollection is IList<VideoDeleteIntervalRecord> dlistRecord &&
                        dlistRecord.Count > 0)
                    {
                        //确认导出需删除的视频片段之前，需要对其进行排序
                        IList<VideoDeleteIntervalRecord> SortedVideoDeleteRange = dlistRecord
                                                                                    .OrderBy(p => p.StartCutPosition.CutValue)
                                                                                    .ToList();

                        // Starts from one range covering the whole video, Minimum to Maximum, from
                        // which the deletions are cut out; kept ranges reuse the deletion record
                        // type.
                        List<VideoDeleteIntervalRecord> TotallyVideoRange =
                            new List<VideoDeleteIntervalRecord>() {
                                new VideoDeleteIntervalRecord(){
                                    StartCutPosition=new VideoCutPositionRecord(){CutPosX=0, CutValue=Minimum },
                                    EndCutPosition=new VideoCutPositionRecord(){CutPosX=ActualWidth, CutValue=Maximum},
                                },
                            };

                        // The list is changed in place, so it holds the kept ranges when
                        // VideoExportProcess reads it.
                        UpdateExportVideoList(TotallyVideoRange, SortedVideoDeleteRange);
                        bool exportRes = VideoExportProcess(TotallyVideoRange);
                        ServiceLocator.Current.GetInstance<VideoEditViewModel>()
                            .IsShowVideoEditView = exportRes;
                    }
                    else
                    {

                        // The dialog is owned by the edit window, and its mask is shown only while
                        // the modal dialog is open.
                        AskMergeVideo askMergeVideo = new AskMergeVideo
                        {
                            Owner = ServiceLocator.Current.GetInstance<VideoEditViewModel>().ViewEditWindow
                        };
                        ServiceLocator.Current.GetInstance<VideoEditViewModel>().ViewEditWindow.bdMask.Visibility = Visibility.Visible;
                        askMergeVideo.ShowDialog();
                        ServiceLocator.Current.GetInstance<VideoEditViewModel>().ViewEditWindow.bdMask.Visibility = Visibility.Collapsed;

                        // Only an accepted dialog closes the edit window, with DialogResult true;
                        // a cancel leaves the edit window open.
                        if (askMergeVideo.DialogResult == true)
                        {
                            ServiceLocator.Current.GetInstance<VideoEditViewModel>().ViewEditWindow.DialogResult = true;
                            ServiceLocator.Current.GetInstance<VideoEditViewModel>().ViewEditWindow.Close();
                        }

                    }
                }

            }
            catch (Exception)
            {
                MessageBox.Show("视频合并失败，请重试");
            }
        }


        /// <summary>
        /// Subtracts each sorted deletion from the kept ranges. From 0..60000 with deletions
        /// 0..5000, 20000..30000 and 50000..60000, the list becomes 5000..60000, then 5000..20000
        /// and 30000..60000, then 5000..20000 and 30000..50000.
        /// </summary>
        public void UpdateExportVideoList(List<VideoDeleteIntervalRecord> TotallyVideoRange,
            IList<VideoDeleteIntervalRecord> SortedDeleteRange)
        {
            for (int i = 0; i < SortedDeleteRange.Count; i++)
            {
                var delRange = SortedDeleteRange[i];
                // Each deletion is expected to lie wholly inside one current kept range, bounds
                // inclusive, by value.
                var ignoreTotRange = TotallyVideoRange.FirstOrDefault(p => delRange.StartCutPosition.CutValue >= p.StartCutPosition.CutValue && delRange.EndCutPosition.CutValue <= p.EndCutPosition.CutValue);

                // The deletion starts at the range start, so only the tail after the deletion is
                // kept, at the same index.
                if (ignoreTotRange.StartCutPosition.CutValue == delRange.StartCutPosition.CutValue)
                {
                    VideoDeleteIntervalRecord newblockone = new VideoDeleteIntervalRecord()
                    {
                        StartCutPosition = delRange.EndCutPosition,
                        EndCutPosition = ignoreTotRange.EndCutPosition
                    };

                    int index = TotallyVideoRange.IndexOf(ignoreTotRange);
                    TotallyVideoRange.RemoveAt(index);

                    // If the tail is empty the range is dropped and the method returns at once, so
                    // later deletions in the list are not applied.
                    if (newblockone.StartCutPosition.CutValue == newblockone.EndCutPosition.CutValue)
                    {
                        return;
                    }
                    TotallyVideoRange.Insert(index, newblockone);
                }
                else
                if (ignoreTotRange.EndCutPosition.CutValue == delRange.EndCutPosition.CutValue)
                {
                    // The deletion ends at the range end, so only the head before it is kept.
                    VideoDeleteIntervalRecord newblockone = new VideoDeleteIntervalRecord()
                    {
                        StartCutPosition = ignoreTotRange.StartCutPosition,
                        EndCutPosition = delRange.StartCutPosition
                    };

                    int index = TotallyVideoRange.IndexOf(ignoreTotRange);
                    TotallyVideoRange.RemoveAt(index);

                    TotallyVideoRange.Insert(index, newblockone);
                }
                else
                {
                    // The deletion lies inside the range, so it is split into a head and a tail,
                    // inserted in order at the old index.
                    VideoDeleteIntervalRecord newblockone = new VideoDeleteIntervalRecord()
                    {
                        StartCutPosition = ignoreTotRange.StartCutPosition,
                        EndCutPosition = delRange.StartCutPosition
                    };

                    VideoDeleteIntervalRecord newblocktwo = new VideoDeleteIntervalRecord()
                    {
                        StartCutPosition = delRange.EndCutPosition,
                        EndCutPosition = ignoreTotRange.EndCutPosition
                    };

                    int index = TotallyVideoRange.IndexOf(ignoreTotRange);
                    TotallyVideoRange.RemoveAt(index);
                    TotallyVideoRange.Insert(index, newblockone);
                    TotallyVideoRange.Insert(index + 1, newblocktwo);
                }
            }
        }

        /// <summary>
        /// Builds a new output path and, as a side effect, sets the static RecordingConfig format
        /// and save path used elsewhere.
        /// </summary>
        public string CreateExportFilePath()
        {
            //创建输出文件  
            RecordingConfig.RecordFormat =ServiceLocator.Current.GetInstance<MainWindowViewModel>().SelectedRecordFormat.DisplayName.ToLower();
            //录制的格式尽量不要改变
            RecordingConfig.SavePath = Path.Combine(SettingConfigSingletonProvider.GetInstance.DefaultPath, "ScreenRecorderFiles", DateTime.Now.ToString("yyyyMMdd"));

            // Creates the per-day folder under the default path when it does not exist yet.
            if (!Directory.Exists(RecordingConfig.SavePath))
            {
                Directory.CreateDirectory(RecordingConfig.SavePath);
            }


            // The file is named by time to the second with the lowercased format as extension, for
            // example 14-05-09.mp4 for format MP4, so two exports in the same second get the same
            // path.
            return Path.Combine(RecordingConfig.SavePath, DateTime.Now.ToString("HH-mm-ss") + "." + RecordingConfig.RecordFormat);
        }

        /// <summary>
        /// Gets a fresh output path, stores it on the view model, and exports the kept ranges from
        /// the view model's input file.
        /// </summary>
        public bool VideoExportProcess(List<VideoDeleteIntervalRecord> TotallyVideoRange)
        {
            var outputNewFilePath = CreateExportFilePath();
            ServiceLocator.Current.GetInstance<VideoEditViewModel>()
                .OutPutPath = outputNewFilePath;
            string inputFilePath = ServiceLocator.Current.GetInstance<VideoEditViewModel>().InPutPath;
            
            return VideoFinallyExport(inputFilePath, TotallyVideoRange, outputNewFilePath);

        }


        /// <summary>
        /// 利用Ffmpeg导出视频
        /// </summary>
        /// <param name="inputPath"></param>
        /// <param name="TotallyVideoRange"></param>
        /// <param name="outputPath"></param>
        /// <returns></returns>
        public bool VideoFinallyExport(string inputPath, List<VideoDeleteIntervalRecord> TotallyVideoRange, string outputPath)
        {
            // Several ranges are cut to temporary files and joined; a single range is exported
            // directly. Returns false for an empty list or on any exception.
            try
            {
                if (TotallyVideoRange.Count() > 1)
                {
                    string[] filepathS = new string[TotallyVideoRange.Count()];


                    // Segments go into a Temp folder beside the output file.
                    string outputTempPath = Path.Combine(Directory.GetParent(outputPath).FullName, "Temp");
                    if (!Directory.Exists(outputTempPath))
                    {
                        Directory.CreateDirectory(outputTempPath);
                    }

                    // Starts and durations go from milliseconds through the hh:mm:ss.fff text form
                    // and back, so each TimeSpan has millisecond precision; a range 5000..20000
                    // gives start 00:00:05 and duration 00:00:15.
                    TimeSpan[] ss = string.Join(",", TotallyVideoRange.Select(p => TimeSpan.FromMilliseconds(p.StartCutPosition.CutValue).ToString(@"hh\:mm\:ss\.fff"))).Split(',').Select(p => TimeSpan.ParseExact(p, @"hh\:mm\:ss\.fff", CultureInfo.InvariantCulture)).ToArray();
                    TimeSpan[] t = string.Join(",", TotallyVideoRange.Select(p => TimeSpan.FromMilliseconds(p.EndCutPosition.CutValue - p.StartCutPosition.CutValue).ToString(@"hh\:mm\:ss\.fff"))).Split(',').Select(p => TimeSpan.ParseExact(p, @"hh\:mm\:ss\.fff", CultureInfo.InvariantCulture)).ToArray();

                    for (int i = 0; i < TotallyVideoRange.Count(); i++)
                    {
                        // Segment names are the index plus the input extension plus .ts, for
                        // example 0.mp4.ts.
                        filepathS[i] = Path.Combine(outputTempPath, i.ToString() + System.IO.Path.GetExtension(inputPath) + ".ts");
                        // Passing -ss and -t before -i seeks the input, and -codec copy cuts
                        // without re-encoding, so cut points depend on the source's keyframes.
                        bool state = FFmpegUtil.FFMpengCombinVideo(string.Format(" -ss {0} -t {1} -accurate_seek  -i \"{2}\" -codec copy -avoid_negative_ts 1 \"{3}\"", ss[i], t[i], inputPath, filepathS[i]));

                        // The first failed segment ends the export; earlier segment files are left
                        // in Temp.
                        if (!state) { return false; }
                    }

                    string strFile = String.Join("|", filepathS);
                    // The concat protocol joins the segments in list order, and aac_adtstoasc
                    // converts the AAC stream for the output container; the result of this call is
                    // judged only by the existence check below.
                    FFmpegUtil.FFMpengCombinVideo(" -i \"concat:" + strFile + "\" -codec copy -bsf:a aac_adtstoasc \"" + outputPath + "\"");

                    bool res = VerifyFileExistence(outputPath);
                    if (!res)
                    {
                        // Shares exportCount with ExportVideoPart, so failures from either path
                        // count toward the support message.
                        if (exportCount < 2)
                        {
                            MessageBox.Show("视频合并失败，请重试");
                            exportCount++;
                        }
                        else
                        {
                            MessageBox.Show("出问题了，请联系客服人员");
                        }

                        return false;
                    }

                    // Segments are removed only after a successful join, and Temp is removed only
                    // when nothing else is in it.
                    for (int i = 0; i < filepathS.Count(); i++)
                    {
                        File.Delete(filepathS[i]);
                    }

                    if (Directory.Exists(outputTempPath) && !Directory.EnumerateFileSystemEntries(outputTempPath).Any())
                    {
                        Directory.Delete(outputTempPath);
                    }

                    return res;
                }
                else if (TotallyVideoRange.Count() == 1)
                {
                    // All three branches below export the single range in the same way.
                    var frontBlock = TotallyVideoRange.FirstOrDefault(p => p.StartCutPosition.CutValue == this.Minimum);
                    var backBlock = TotallyVideoRange.FirstOrDefault(p => p.EndCutPosition.CutValue == this.Maximum);

                    if (frontBlock != null)
                    {
                        TimeSpan ss = TimeSpan.FromMilliseconds(frontBlock.StartCutPosition.CutValue);
                        TimeSpan t = TimeSpan.FromMilliseconds(frontBlock.EndCutPosition.CutValue - frontBlock.StartCutPosition.CutValue);

                        CameraHelper.ExportVideo(inputPath, ss, t, outputPath);


                    }
                    else if (backBlock != null)
                    {
                        TimeSpan ss = TimeSpan.FromMilliseconds(backBlock.StartCutPosition.CutValue);
                        TimeSpan t = TimeSpan.FromMilliseconds(backBlock.EndCutPosition.CutValue - backBlock.StartCutPosition.CutValue);

                        CameraHelper.ExportVideo(inputPath, ss, t, outputPath);
                    }
                    else
                    {
                        TimeSpan ss = TimeSpan.FromMilliseconds(TotallyVideoRange.First().StartCutPosition.CutValue);
                        TimeSpan t = TimeSpan.FromMilliseconds(TotallyVideoRange.First().EndCutPosition.CutValue - TotallyVideoRange.First().StartCutPosition.CutValue);

                        CameraHelper.ExportVideo(inputPath, ss, t, outputPath);

                    }

                    // As in the other paths, success means the output file exists, and the result
                    // is written to IsShowVideoEditView.
                    bool exportRes = VerifyFileExistence(outputPath);

                    ServiceLocator.Current.GetInstance<VideoEditViewModel>()
                        .IsShowVideoEditView = exportRes;
                    if(!exportRes)
                    {
                        return false;
                    }
                    return true;

                }

                // Reached only with an empty range list, for example when the deletions cover the
                // whole video.
                return false;
            }
            catch (Exception)
            {
                // Any exception, from FFmpeg calls or file operations, becomes a false result,
                // with no message.
                return false;
            }
        }


        /// <summary>
        /// 步进值增加
        /// </summary>
        private void SlightIncreateValue()
        {
            // Sets the flag first, since ValueSlightChanged reads the flag to choose the direction
            // and then clears it.
            IsRightKeyPressed = true;
            ValueSlightChanged();
        }
        /// <summary>
        /// 步进值减小
        /// </summary>
        private void SlightDecreateValue()
        {
            // Backward counterpart of SlightIncreateValue, using the left flag.
            IsLeftKeyPressed = true;
            ValueSlightChanged();

        }
        #endregion

    }
}
