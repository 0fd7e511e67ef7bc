/*
 * Runs a full-screen annotation window whose InkCanvas takes freehand ink, erasing, straight
 * lines, arrows, rectangles, ellipses and text. Ink stroke changes and selection moves go into a
 * CommandStack as command items, while shapes and text become canvas child elements stamped with a
 * Uid taken from _editingOperationCount. A left press builds the element for whichever tool radio
 * button is checked, mouse moves stretch it while IsMove is set, and mouse up advances the counter
 * and stamps the Uid. Undo removes the last child when its Uid equals the counter and otherwise
 * asks the command stack to undo, then steps the counter back. Color and thickness choices are
 * held in fields and applied both to new shapes and to the canvas's default drawing attributes.
 */
using GoogleAnalysis.Shared;
using HandyControl.Controls;
using HandyControl.Data;
using HandyControl.Tools;
using ScreenRecorderPlus.Client.Classes;
using ScreenRecorderPlus.Core.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ScreenRecorderPlus.Client.Views.Tools
{
    /// <summary>
    /// DrawingBoard.xaml 的交互逻辑
    /// </summary>
    public partial class DrawingBoard : Window
    {
        /// <summary>
        /// Canvas position of the last left-button press; shapes start there and new text boxes are
        /// placed there.
        /// </summary>
        private Point _clickPoint { get; set; }
        /// <summary>
        /// Set when a shape drag starts and cleared on mouse up; mouse moves resize the current
        /// shape only while it is set and the left button is down.
        /// </summary>
        private bool IsMove { get; set; }
        /// <summary>
        /// Public so the font-size list can bind to it through the DataContext, which the
        /// constructor sets to the window itself.
        /// </summary>
        public ObservableCollection<FontSizeItem> FontSizeList { get; set; }
        private Brush SelectedTextColor { get; set; }
        private Brush SelectedPenColor { get; set; }
        /// <summary>
        /// Half the width of the checked thickness button; used for shape stroke thickness and for
        /// the ink pen size alike.
        /// </summary>
        private double PenStrokeThickness { get; set; }
        private Line CurrentLine { get; set; }
        private Arrow CurrentArrow { get; set; }
        private Path CurrentRectangle { get; set; }
        private RectangleGeometry CurrentRectangleGeometry { get; set; }
        /// <summary>
        /// Fixed corner of the rectangle being dragged; the opposite corner follows the cursor.
        /// </summary>
        private Point Point1_Rectangle { get; set; }
        private Path CurrentEllipse { get; set; }
        private EllipseGeometry CurrentEllipseGeometry { get; set; }

        /// <summary>
        /// Receives a command item for every stroke addition or removal and every selection move or
        /// resize, so undo can reverse them; it is built over the canvas's stroke collection.
        /// </summary>
        private CommandStack _cmdStack;
        /// <summary>
        /// Counter of finished editing operations: incremented on every canvas mouse up, stepped
        /// back by undo, reset by clear. Shapes and text blocks carry its value as their Uid and
        /// command items are created with its current value, which is how undo tells whether the
        /// latest operation was a child element or a command.
        /// </summary>
        private int _editingOperationCount;

        public DrawingBoard()
        {
            // Created before DataContext is set, so bindings to FontSizeList find a collection
            // rather than null.
            FontSizeList = new ObservableCollection<FontSizeItem>();
            InitializeComponent();
            this.DataContext = this;
            _cmdStack = new CommandStack(canvas.Strokes);
            // Stroke and selection events are hooked only after the command stack exists, since
            // each handler enqueues into it.
            canvas.Strokes.StrokesChanged += Strokes_StrokesChanged;
            canvas.SelectionMoving += Canvas_SelectionMovingOrResizing;
            canvas.SelectionResizing += Canvas_SelectionMovingOrResizing;
            canvas.MouseUp += Canvas_MouseUp;
            FullScreen();
        }

        private void FullScreen()
        {
            // Normal state is set first so the explicit Left, Top, Width and Height below take
            // effect; the size is the virtual screen, which spans all monitors.
            this.WindowState = WindowState.Normal;
            this.WindowStyle = WindowStyle.None;
            this.ResizeMode = ResizeMode.NoResize;
            this.Left = 0.0;
            this.Top = 0.0;
            this.Width = SystemParameters.VirtualScreenWidth;
            this.Height = SystemParameters.VirtualScreenHeight;
        }

        private void Canvas_SelectionMovingOrResizing(object sender, InkCanvasSelectionEditingEventArgs e)
        {
            // This code "locks" the target in the ink canvas so
            // they can't move off the top or left
            Rect newRect = e.NewRectangle;
            Rect originalRect = e.OldRectangle;
            // Only a negative edge is clamped: a selection dragged to Left -30, Top 20 becomes
            // Left 0, Top 20 with the same width and height. Right and bottom edges are not
            // limited.
            if (newRect.Top < 0 || newRect.Left < 0)
            {
                Rect constrainedNewRect = new Rect(
                    newRect.Left < 0 ? 0 : newRect.Left,
                    newRect.Top < 0 ? 0 : newRect.Top,
                    newRect.Width, newRect.Height);
                e.NewRectangle = constrainedNewRect;
            }

            // Each moving or resizing event enqueues a command holding the selected strokes, the
            // proposed rectangle as it was before clamping, the rectangle before the change, and
            // the current counter.
            CommandItem cmd = new SelectionMovedOrResizedCI(_cmdStack, canvas.GetSelectedStrokes(), newRect, originalRect, _editingOperationCount);
            _cmdStack.Enqueue(cmd);
        }

        /// <summary>
        /// Runs for every change to the canvas stroke collection, including ink drawn, point
        /// erasing and Strokes.Clear, and enqueues a command with the editing mode in force and the
        /// counter.
        /// </summary>
        private void Strokes_StrokesChanged(object sender, StrokeCollectionChangedEventArgs e)
        {
            // The added and removed strokes are wrapped in new StrokeCollection objects for the
            // command item.
            StrokeCollection strokesAdded = new StrokeCollection(e.Added);
            StrokeCollection strokesRemoved = new StrokeCollection(e.Removed);
            CommandItem cmd = new StrokesAddedOrRemovedCI(_cmdStack, canvas.EditingMode, strokesAdded, strokesRemoved, _editingOperationCount);
            _cmdStack.Enqueue(cmd);
        }

        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Empty text elements left by an earlier text placement are dropped before anything
            // new is added.
            ClearCanvasChild();
            _clickPoint = e.GetPosition((InkCanvas)sender);
            // Each tool button is tested separately, and each branch creates a fresh element and
            // adds it as a canvas child.
            if (rbEllipse.IsChecked == true)
            {
                CurrentEllipse = new Path();
                CurrentEllipseGeometry = new EllipseGeometry();
                CurrentEllipse.Data = CurrentEllipseGeometry;
                CurrentEllipseGeometry.Center = _clickPoint;
                // Center is the press point, so both radii start at 0 and grow in
                // canvas_MouseMove.
                CurrentEllipseGeometry.RadiusX = _clickPoint.X - CurrentEllipseGeometry.Center.X;
                CurrentEllipseGeometry.RadiusY = _clickPoint.Y - CurrentEllipseGeometry.Center.Y;
                CurrentEllipse.StrokeThickness = PenStrokeThickness;
                CurrentEllipse.Stroke = SelectedPenColor;
                canvas.Children.Add(CurrentEllipse);
                IsMove = true;
            }
            if (rbRectangle.IsChecked == true)
            {
                CurrentRectangle = new Path();
                CurrentRectangleGeometry = new RectangleGeometry();
                CurrentRectangle.Data = CurrentRectangleGeometry;
                Point1_Rectangle = _clickPoint;
                // A rectangle from the press point to itself has zero width and height until the
                // mouse moves.
                Rect rect = new Rect(Point1_Rectangle, Point1_Rectangle);
                CurrentRectangleGeometry.Rect = rect;
                CurrentRectangle.Stroke = SelectedPenColor;
                CurrentRectangle.StrokeThickness = PenStrokeThickness;
                canvas.Children.Add(CurrentRectangle);
                IsMove = true;
            }
            if (rbArrow.IsChecked == true)
            {
                CurrentArrow = new Arrow();
                CurrentArrow.Stroke = SelectedPenColor;
                CurrentArrow.X1 = _clickPoint.X;
                CurrentArrow.Y1 = _clickPoint.Y;
                CurrentArrow.StrokeThickness = PenStrokeThickness;
                // Head size is fixed at 15 here and set again on every mouse move.
                CurrentArrow.HeadHeight = 15;
                CurrentArrow.HeadWidth = 15;
                CurrentArrow.X2 = _clickPoint.X;
                CurrentArrow.Y2 = _clickPoint.Y;
                canvas.Children.Add(CurrentArrow);
                IsMove = true;
            }
            if (rbLine.IsChecked == true)
            {
                CurrentLine = new Line();
                CurrentLine.Stroke = SelectedPenColor;
                CurrentLine.StrokeThickness = PenStrokeThickness;
                CurrentLine.X1 = _clickPoint.X;
                CurrentLine.Y1 = _clickPoint.Y;
                CurrentLine.X2 = _clickPoint.X;
                CurrentLine.Y2 = _clickPoint.Y;
                canvas.Children.Add(CurrentLine);
                IsMove = true;
            }
            if (rbText.IsChecked == true)
            {
                // Needs a selected font size; Window_Loaded selects index 4, and a null
                // SelectedItem would make the FontSize read below throw.
                var currentFontSizeItem = listFontSize.SelectedItem as FontSizeItem;
                // Passes a fixed label to AnalysisServices.SendNewDataBuriedPoint each time a text
                // box is placed.
                AnalysisServices.SendNewDataBuriedPoint("录屏-写字");
                TextBox tb = new TextBox();
                tb.Foreground = SelectedTextColor;
                tb.FontSize = currentFontSizeItem.FontSize;
                tb.Background = new SolidColorBrush(Colors.Transparent);
                if (tBtnBold.IsChecked == true)
                {
                    tb.FontWeight = FontWeights.Bold;
                }
                if (tBtnTilt.IsChecked == true)
                {
                    tb.FontStyle = FontStyles.Italic;
                }

                // When the box loses focus it is swapped for a TextBlock with the same text, font
                // and position, stamped with the counter value at that moment so undo can match
                // it. An empty box still produces an empty TextBlock, which ClearCanvasChild
                // removes on the next press.
                tb.LostFocus += (s, te) =>
                 {
                     var txtb = s as TextBox;
                     TextBlock textblock = new TextBlock();
                     // 将TextBox中的文字传递给TextBlock
                     textblock.Text = txtb.Text;
                     textblock.Uid = _editingOperationCount.ToString();
                     // 将TextBox相应的属性值传递给TextBlock
                     textblock.Foreground = txtb.Foreground;
                     textblock.FontSize = txtb.FontSize;
                     textblock.FontWeight = txtb.FontWeight;
                     textblock.FontStyle = txtb.FontStyle;
                     canvas.Children.Add(textblock);
                     InkCanvas.SetLeft(textblock, InkCanvas.GetLeft(txtb));
                     InkCanvas.SetTop(textblock, InkCanvas.GetTop(txtb));
                     // The box is removed only after its position has been read and copied to the
                     // TextBlock.
                     canvas.Children.Remove(txtb);
                 };
                canvas.Children.Add(tb);
                // Focus goes to the new box so typing starts at once; focus moving elsewhere later
                // triggers the conversion above.
                tb.Focus();
                InkCanvas.SetLeft(tb, _clickPoint.X);
                InkCanvas.SetTop(tb, _clickPoint.Y);
            }
        }

        /// <summary>
        /// Stretches the element started in Canvas_MouseLeftButtonDown; stroke color and thickness
        /// are reapplied from the current fields on every move.
        /// </summary>
        private void canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (rbEllipse.IsChecked == true && Mouse.LeftButton == MouseButtonState.Pressed && IsMove)
            {
                this.CurrentEllipse.Stroke = SelectedPenColor;
                this.CurrentEllipse.StrokeThickness = PenStrokeThickness;
                CurrentEllipse.Data = CurrentEllipseGeometry;
                // The radius is the signed distance from the press point to the cursor. The centre
                // is in canvas coordinates, so the element itself stays at the canvas origin.
                CurrentEllipseGeometry.RadiusX = Mouse.GetPosition(canvas).X - CurrentEllipseGeometry.Center.X;
                CurrentEllipseGeometry.RadiusY = Mouse.GetPosition(canvas).Y - CurrentEllipseGeometry.Center.Y;
            }
            if (rbRectangle.IsChecked == true && Mouse.LeftButton == MouseButtonState.Pressed && IsMove)
            {
                this.CurrentRectangle.Stroke = SelectedPenColor;
                this.CurrentRectangle.StrokeThickness = PenStrokeThickness;
                CurrentRectangle.Data = CurrentRectangleGeometry;
                // Rect built from two points works in any drag direction. For example, a press at
                // (100,100) and a cursor at (40,60) gives X=40, Y=60, W=60, H=40. The geometry is in
                // canvas coordinates, so the element itself stays at the canvas origin.
                Rect rect = new Rect(Point1_Rectangle, Mouse.GetPosition(canvas));
                CurrentRectangleGeometry.Rect = rect;
            }
            // A line or an arrow keeps its start point and moves only its end point to the cursor.
            if (rbLine.IsChecked == true && Mouse.LeftButton == MouseButtonState.Pressed && IsMove)
            {
                var point2 = Mouse.GetPosition(canvas);
                CurrentLine.Stroke = SelectedPenColor;
                CurrentLine.StrokeThickness = PenStrokeThickness;
                CurrentLine.X2 = point2.X;
                CurrentLine.Y2 = point2.Y;
            }
            if (rbArrow.IsChecked == true && Mouse.LeftButton == MouseButtonState.Pressed && IsMove)
            {
                CurrentArrow.StrokeThickness = PenStrokeThickness;
                CurrentArrow.HeadHeight = 15;
                CurrentArrow.HeadWidth = 15;
                CurrentArrow.Stroke = SelectedPenColor;
                CurrentArrow.X2 = Mouse.GetPosition(canvas).X;
                CurrentArrow.Y2 = Mouse.GetPosition(canvas).Y;
            }
        }

        /// <summary>
        /// Hooked in the constructor for every mouse up over the canvas, so the counter advances
        /// for ink, text and erase clicks as well as shapes.
        /// </summary>
        private void Canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Incremented before stamping, so a shape finished now carries the new count and
            // matches btnUndo_Click's comparison until another operation happens.
            _editingOperationCount++;

            // The null checks cover a mouse up before any element of that kind has been made;
            // IsMove is cleared only in the branch of the checked tool.
            if (rbEllipse.IsChecked == true && CurrentEllipse != null)
            {
                CurrentEllipse.Uid = _editingOperationCount.ToString();
                IsMove = false;
            }
            if (rbRectangle.IsChecked == true && CurrentRectangle != null)
            {
                CurrentRectangle.Uid = _editingOperationCount.ToString();
                IsMove = false;
            }
            if (rbLine.IsChecked == true && CurrentLine != null)
            {
                CurrentLine.Uid = _editingOperationCount.ToString();
                IsMove = false;
            }
            if (rbArrow.IsChecked == true && CurrentArrow != null)
            {
                CurrentArrow.Uid = _editingOperationCount.ToString();
                IsMove = false;
            }
        }

        /// <summary>
        /// 清除画布上所有空的文字元素
        /// </summary>
        private void ClearCanvasChild()
        {
            // Walks from the end, so removing a child does not skip the one after it.
            for (int i = canvas.Children.Count - 1; i >= 0; i--)
            {
                var child = canvas.Children[i];
                if (child is TextBlock)
                {
                    var txtb = child as TextBlock;
                    if (string.IsNullOrWhiteSpace(txtb.Text))
                    {
                        canvas.Children.Remove(txtb);
                        // A TextBlock exists only after a text placement whose mouse up advanced
                        // the counter, so removing an empty one takes that operation back; an
                        // empty TextBox below is removed with no counter change.
                        _editingOperationCount--;
                    }
                }
                if (child is TextBox)
                {
                    var txtb = child as TextBox;
                    if (string.IsNullOrWhiteSpace(txtb.Text))
                    {
                        canvas.Children.Remove(txtb);
                    }
                }
            }
        }

        /// <summary>
        /// Ink mode lets the InkCanvas collect strokes; the shape and text tools below set
        /// EditingMode None instead, so presses reach the shape handlers rather than producing ink.
        /// </summary>
        private void PenChecked(object sender, RoutedEventArgs e)
        {
            this.canvas.Cursor = Cursors.Pen;
            this.canvas.EditingMode = InkCanvasEditingMode.Ink;
            bdPenSetting.Visibility = Visibility.Visible;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-悬浮窗页面-画笔页面");

            // Editing is set to None before the default tool, text color, pen color and thickness
            // buttons are checked.
            this.canvas.EditingMode = InkCanvasEditingMode.None;
            this.rbPen.IsChecked = true;
            this.rbText1.IsChecked = true;
            this.rbPen1.IsChecked = true;
            this.rbThickness1.IsChecked = true;
            FontSizeList.Add(new FontSizeItem()
            {
                FontSize = 12,
            });
            FontSizeList.Add(new FontSizeItem()
            {
                FontSize = 14,
            });
            FontSizeList.Add(new FontSizeItem()
            {
                FontSize = 16,
            });
            FontSizeList.Add(new FontSizeItem()
            {
                FontSize = 20,
            });
            FontSizeList.Add(new FontSizeItem()
            {
                FontSize = 24,
            });
            FontSizeList.Add(new FontSizeItem()
            {
                FontSize = 28,
            });
            FontSizeList.Add(new FontSizeItem()
            {
                FontSize = 32,
            });
            FontSizeList.Add(new FontSizeItem()
            {
                FontSize = 40,
            });
            // The eight sizes are added in ascending order, so index 4 selects the fifth, 24.
            listFontSize.SelectedIndex = 4;
        }

        /// <summary>
        /// Text uses EditingMode None so clicks create text boxes instead of ink; the pen settings
        /// panel is hidden because text has its own color and size choices.
        /// </summary>
        private void TextChecked(object sender, RoutedEventArgs e)
        {
            this.canvas.Cursor = Cursors.IBeam;
            this.canvas.EditingMode = InkCanvasEditingMode.None;
            bdPenSetting.Visibility = Visibility.Collapsed;

            AnalysisServices.SendNewDataBuriedPoint("录屏-悬浮窗页面-字");
        }

        private void LineChecked(object sender, RoutedEventArgs e)
        {
            this.canvas.Cursor = Cursors.Cross;
            this.canvas.EditingMode = InkCanvasEditingMode.None;
            bdPenSetting.Visibility = Visibility.Visible;
        }

        private void ArrowChecked(object sender, RoutedEventArgs e)
        {
            this.canvas.Cursor = Cursors.Cross;
            this.canvas.EditingMode = InkCanvasEditingMode.None;
            bdPenSetting.Visibility = Visibility.Visible;
        }

        private void RectangleChecked(object sender, RoutedEventArgs e)
        {
            this.canvas.Cursor = Cursors.Cross;
            this.canvas.EditingMode = InkCanvasEditingMode.None;
            bdPenSetting.Visibility = Visibility.Visible;
        }

        private void EllipseChecked(object sender, RoutedEventArgs e)
        {
            this.canvas.Cursor = Cursors.Cross;
            this.canvas.EditingMode = InkCanvasEditingMode.None;
            bdPenSetting.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// EraseByPoint removes ink along the cursor path and raises StrokesChanged, so erasing is
        /// recorded for undo. Shapes and text are children rather than strokes, so this eraser does
        /// not affect them.
        /// </summary>
        private void EraserChecked(object sender, RoutedEventArgs e)
        {
            this.canvas.Cursor = DrawCursors.CreateBmpCursor(5, 5, 10, Brushes.White);
            this.canvas.EditingMode = InkCanvasEditingMode.EraseByPoint;
            bdPenSetting.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Only passes a fixed label to AnalysisServices.SendNewDataBuriedPoint; the event is not
        /// marked handled, so the combo box still receives the press.
        /// </summary>
        private void comboBox1_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-悬浮窗页面-颜色");
        }

        private void comboBox2_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-悬浮窗页面-大小");
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            // Only the selected path is checked, not the dialog result; an empty path means
            // nothing is saved.
            dialog.ShowDialog();
            if (!string.IsNullOrWhiteSpace(dialog.SelectedPath))
            {
                // The name is the local time with hyphens where colons would be, since Windows
                // file names cannot contain colons, plus a .png extension.
                var fileName = System.IO.Path.Combine(dialog.SelectedPath, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".png");
                Utils.DoScreenShots(fileName);
            }
        }

        private void bdTextFontSize_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.popupFontSize.IsOpen = true;
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            var rb = sender as RadioButton;
            // Each preset text-color button supplies its own Background as the brush for new text.
            SelectedTextColor = rb.Background;
        }

        private void rbTextColorSelect_Click(object sender, RoutedEventArgs e)
        {
            // Opens a color picker as a modal popup near the cursor; choosing a color sets the
            // text brush, cancelling re-checks the first preset text-color button.
            var picker = SingleOpenHelper.CreateControl<ColorPicker>();
            var colorPickerWindow = new PopupWindow
            {
                PopupElement = picker,
                AllowsTransparency = true,
                WindowStyle = WindowStyle.None,
                MinWidth = 0,
                MinHeight = 0,
                Topmost = true,
                Title = "选择颜色",
            };
            picker.SelectedColorChanged += (s, args) =>
            {
                var selectedBrush = picker.SelectedBrush;
                SelectedTextColor = selectedBrush;
                colorPickerWindow.Close();
                // Nulling the captured variable after Close drops the lambda's reference to the
                // closed window.
                colorPickerWindow = null;
            };
            picker.Canceled += (s, args) =>
            {
                this.rbText1.IsChecked = true;
                colorPickerWindow.Close();
                colorPickerWindow = null;
            };
            var point = Mouse.GetPosition(this);
            var left = point.X;
            var top = point.Y;
            var actualLeft = point.X + this.Left;
            var actualTop = point.Y + this.Top;
            // Clamped against the primary screen: with width 1920, a cursor at 1800 gives 1800+250
            // > 1920, so the picker moves to 1650; with height 1080, a top of 700 gives 1300 >
            // 1080, so it moves to 480. The result is then turned back into window-relative values
            // by subtracting the window's Left and Top.
            if ((actualLeft + 250) > SystemParameters.PrimaryScreenWidth)
            {
                actualLeft = SystemParameters.PrimaryScreenWidth - 270;
            }
            if ((actualTop + 600) > SystemParameters.PrimaryScreenHeight)
            {
                actualTop = SystemParameters.PrimaryScreenHeight - 600;
            }
            left = actualLeft - this.Left;
            top = actualTop - this.Top;
            colorPickerWindow.Left = left;
            colorPickerWindow.Top = top;
            colorPickerWindow.ShowDialog(this);
        }

        private void btnUndo_Click(object sender, RoutedEventArgs e)
        {
            // If the last child's Uid equals the counter, the newest operation produced that shape
            // or text block and it is removed; otherwise the command stack undoes its latest item.
            // With counter 3 and a last child stamped 3, the child goes and the counter becomes 2,
            // so a child stamped 2 now at the end matches on the next press.
            if (canvas.Children.Count > 0 && canvas.Children[canvas.Children.Count - 1].Uid == _editingOperationCount.ToString())
            {
                canvas.Children.RemoveAt(canvas.Children.Count - 1);
            }
            else
            {
                _cmdStack.Undo();
            }
            // The counter steps back by one in both branches.
            _editingOperationCount--;
        }

        private void ThicknessChecked(object sender, RoutedEventArgs e)
        {
            var rb = sender as RadioButton;
            // A button 10 wide gives 5, used for shape stroke thickness and for ink width and
            // height alike.
            PenStrokeThickness = rb.Width / 2;
            canvas.DefaultDrawingAttributes.Width = PenStrokeThickness;
            canvas.DefaultDrawingAttributes.Height = PenStrokeThickness;
        }

        private void rbPenColorSelect_Click(object sender, RoutedEventArgs e)
        {
            // Same popup and placement as rbTextColorSelect_Click, but the chosen brush becomes
            // the pen color for shapes and ink, and cancelling re-checks the first preset
            // pen-color button.
            var picker = SingleOpenHelper.CreateControl<ColorPicker>();
            var colorPickerWindow = new PopupWindow
            {
                PopupElement = picker,
                AllowsTransparency = true,
                WindowStyle = WindowStyle.None,
                MinWidth = 0,
                MinHeight = 0,
                Topmost = true,
                Title = "选择颜色",
            };
            picker.SelectedColorChanged += (s, args) =>
            {
                SelectedPenColor = picker.SelectedBrush;
                // Ink attributes take a Color, so the picker's brush must be a SolidColorBrush for
                // this cast to succeed.
                canvas.DefaultDrawingAttributes.Color = ((SolidColorBrush)SelectedPenColor).Color;
                colorPickerWindow.Close();
                colorPickerWindow = null;
            };
            picker.Canceled += (s, args) =>
            {
                this.rbPen1.IsChecked = true;
                colorPickerWindow.Close();
                colorPickerWindow = null;
            };
            var point = Mouse.GetPosition(this);
            var left = point.X;
            var top = point.Y;
            var actualLeft = point.X + this.Left;
            var actualTop = point.Y + this.Top;
            if ((actualLeft + 250) > SystemParameters.PrimaryScreenWidth)
            {
                actualLeft = SystemParameters.PrimaryScreenWidth - 270;
            }
            if ((actualTop + 600) > SystemParameters.PrimaryScreenHeight)
            {
                actualTop = SystemParameters.PrimaryScreenHeight - 600;
            }
            left = actualLeft - this.Left;
            top = actualTop - this.Top;
            colorPickerWindow.Left = left;
            colorPickerWindow.Top = top;
            colorPickerWindow.ShowDialog(this);
        }

        private void PenRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            var rb = sender as RadioButton;
            SelectedPenColor = rb.Background;
            // Preset pen buttons need a SolidColorBrush Background, or this cast throws
            // InvalidCastException.
            canvas.DefaultDrawingAttributes.Color = ((SolidColorBrush)SelectedPenColor).Color;
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            canvas.Children.Clear();
            // Strokes.Clear raises StrokesChanged before the reset below, so that removal is
            // enqueued with the old count; the counter then restarts at 0 with no children left to
            // match.
            canvas.Strokes.Clear();
            _editingOperationCount = 0;
        }
    }
}
