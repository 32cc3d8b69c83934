/*
 * Covers the whole virtual screen with a frozen image of the desktop and lets the user pick a
 * region to crop and export. Dragging or clicking on ScreenshotRectangle first draws a box, and
 * later drags on it move the box. Dragging the thumb borders resizes the box. Every button-down
 * handler records _mouseStartPoint and _rootGridRect and sets _isMouseLeftButtonDown, and the move
 * handlers compute the new box from those stored values. DrawRootGrid writes _screenShotRect into
 * RootGrid's canvas position and size and into ShowImage's clip. GetRootGridRect reads the box
 * back, and AdjustButtonPosition places the EditorBorder toolbar beside it. OK clamps the box,
 * converts it to physical pixels and exports the crop.
 */
namespace DesktopScreenshot
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using System.Windows.Shapes;
    using System.Windows.Threading;
    using Cvte.Windows.Input;
    using Cvte.Windows.Media;
    using Cvte.Windows.Media.Imaging;

    /// <summary>
    /// Rectangle screen shot window.
    /// </summary>
    public partial class RectangleScreenshotWindow : Window
    {
        /// <summary>
        /// Stays false until the first box is completed on mouse-up. Once it is true, drags on
        /// ScreenshotRectangle move the existing box instead of drawing a new one, and the toolbar
        /// gets positioned.
        /// </summary>
        public static readonly DependencyProperty IsSelectionBoxShowedProperty = DependencyProperty.Register(nameof(IsSelectionBoxShowed), typeof(bool), typeof(RectangleScreenshotWindow), new PropertyMetadata(false));

        #region Fields

        /// <summary>
        /// 最小截图矩形尺寸
        /// </summary>
        private static int _minRectangleSize = 90;

        /// <summary>
        /// 拖动为截图区域事件对应的触发长度
        /// </summary>
        private static int _minRectangleLength = 15;

        /// <summary>
        /// The button border vertical alignment.
        /// </summary>
        private static int _buttonBorderVerticalAlignmentMargin = 15;

        /// <summary>
        /// The button border horizontal alignment.
        /// </summary>
        private static int _buttonBorderHorizontalAlignmentMargin = 15;

        /// <summary>
        /// The button state.
        /// </summary>
        private int _buttonState;

        /// <summary>
        /// The root grid rect.
        /// </summary>
        private Rect _rootGridRect;

        /// <summary>
        /// The pre button state.
        /// </summary>
        private int _preButtonState;

        /// <summary>
        /// The screen shot rect.
        /// </summary>
        private Rect _screenShotRect;

        /// <summary>
        /// The mouse start point.
        /// </summary>
        private Point _mouseStartPoint;

        /// <summary>
        /// The is mouse left button down.
        /// </summary>
        private bool _isMouseLeftButtonDown;

        /// <summary>
        /// The is mouse left button moved.
        /// </summary>
        private bool _isMouseLeftButtonMoved;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="RectangleScreenshotWindow"/> class.
        /// </summary>
        public RectangleScreenshotWindow()
        {
            // InitializeComponent must run first, because SetWindowRect uses the named elements
            // RootCanvasBackgroundImage and ShowImage.
            this.InitializeComponent();
            this.SetWindowRect();
            this.DataContext = this;
            // On unload, both image sources are detached from the desktop bitmap.
            this.Unloaded += (s, e) =>
                {
                    this.RootCanvasBackgroundImage.ImageSource = null;
                    this.ShowImage.Source = null;
                };
            this.PreviewKeyDown += this.RectangleScreenshotWindow_PreviewKeyDown;
        }

        /// <summary>
        /// Escape closes the window without exporting, and marking the event handled stops further
        /// key processing.
        /// </summary>
        private void RectangleScreenshotWindow_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != Key.Escape)
            {
                return;
            }
            e.Handled = true;
            this.Close();
        }

        public bool IsSelectionBoxShowed
        {
            get { return (bool)GetValue(IsSelectionBoxShowedProperty); }
            set { SetValue(IsSelectionBoxShowedProperty, value); }
        }

        #region Private Methods

        /// <summary>
        /// Sets the window rect.
        /// </summary>
        private void SetWindowRect()
        {
            // VirtualScreen spans all monitors in physical pixels. Its left and top can be
            // negative when a monitor sits left of or above the primary one.
            System.Drawing.Rectangle rectangle = System.Windows.Forms.SystemInformation.VirtualScreen;

            // The same bitmap backs both the canvas background and ShowImage. ShowImage's clip
            // decides which part of it is drawn on top.
            this.RootCanvasBackgroundImage.ImageSource = Snapshot.Take(rectangle);
            this.ShowImage.Source = this.RootCanvasBackgroundImage.ImageSource;

            // Dividing by the DPI factors converts physical pixels into WPF units. For example, a
            // 3840-pixel-wide screen at factor 1.5 gives a Width of 2560.
            this.Left = rectangle.Left / Cvte.Windows.Dpi.System.FactorX;
            this.Top = rectangle.Top / Cvte.Windows.Dpi.System.FactorY;
            this.Width = rectangle.Width / Cvte.Windows.Dpi.System.FactorX;
            this.Height = rectangle.Height / Cvte.Windows.Dpi.System.FactorY;

            // An empty PathGeometry clip hides ShowImage completely until a box is drawn.
            this.ShowImage.Clip = new PathGeometry();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The screenshot rectangle_ on mouse left button down.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void ScreenshotRectangle_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing the device keeps move and up events arriving even when the pointer leaves
            // the element. The moved flag is reset so the up handler can tell a click from a drag.
            e.Handled = true;
            DeviceInput.CaptureDevice(this.ScreenshotRectangle);
            this._mouseStartPoint = e.GetPosition(this);
            this._isMouseLeftButtonDown = true;
            this._isMouseLeftButtonMoved = false;
            // This snapshot is the base that a later move drag offsets from once the box exists.
            this._rootGridRect = this.GetRootGridRect();
        }

        /// <summary>
        /// The screenshot rectangle_ on mouse move.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void ScreenshotRectangle_OnMouseMove(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            if (!this._isMouseLeftButtonDown)
            {
                return;
            }
            // The flag is set even for movements under the threshold, so the up handler treats
            // them as drags.
            this._isMouseLeftButtonMoved = true;
            Point currentPoint = e.GetPosition(this);

            Vector vector = currentPoint - this._mouseStartPoint;
            // Drags shorter than _minRectangleLength (15) do nothing. For example, a move of
            // (10,10) has length of about 14.1 and is ignored.
            if (vector.Length < _minRectangleLength)
            {
                return;
            }

            if (!this.IsSelectionBoxShowed)
            {
                // Starting from a zero-size rect and calling Union normalizes the box for any drag
                // direction. For example, a start of (100,100) and a pointer at (40,160) give X
                // 40, Y 100, W 60, H 60.
                this._screenShotRect = new Rect(this._mouseStartPoint, default(Size));
                this._screenShotRect.Union(currentPoint);
                this.DrawRootGrid(currentPoint);
            }
            else
            {
                // Move mode adds the total drag vector to the box position captured at
                // button-down, rather than adding incremental steps.
                double left = this._rootGridRect.X + vector.X;
                double top = this._rootGridRect.Y + vector.Y;
                // This clamps the box inside the window and repositions the toolbar before
                // RootGrid moves.
                this.AdjustRootGridPosition(ref left, ref top);
                Canvas.SetLeft(this.RootGrid, left);
                Canvas.SetTop(this.RootGrid, top);
                this.ShowImage.Clip = new RectangleGeometry(new Rect(left, top, this.RootGrid.Width, this.RootGrid.Height));
            }
        }

        /// <summary>
        /// The screenshot rectangle_ on mouse left button up.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void ScreenshotRectangle_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            this._isMouseLeftButtonDown = false;
            DeviceInput.ReleaseDeviceCapture(this.ScreenshotRectangle);

            Point currentPoint = e.GetPosition(this);
            Vector vector = currentPoint - this._mouseStartPoint;
            // A click, or a drag under the threshold, before any box exists creates a square of 2
            // × _minRectangleSize centred on the pointer. For example, a click at (500,400) gives
            // the rect (410,310)-(590,490).
            if (!this.IsSelectionBoxShowed && vector.Length < _minRectangleLength)
            {
                this._mouseStartPoint = new Point(currentPoint.X - _minRectangleSize, currentPoint.Y - _minRectangleSize);
                currentPoint = new Point(currentPoint.X + _minRectangleSize, currentPoint.Y + _minRectangleSize);
                this._screenShotRect = new Rect(this._mouseStartPoint, currentPoint);
                // Setting the moved flag makes the next check mark the box as shown.
                this._isMouseLeftButtonMoved = true;
                this.DrawRootGrid(currentPoint);
            }
            
            // The box becomes "shown" only after it has been drawn, which switches later
            // ScreenshotRectangle drags into move mode.
            if (!this.IsSelectionBoxShowed && this._isMouseLeftButtonMoved)
            {
                this.IsSelectionBoxShowed = true;
            }
            
            // AdjustButtonPosition returns early while no box is shown, so the toolbar first
            // appears here.
            this.AdjustButtonPosition(this.GetRootGridRect());
        }

        /// <summary>
        /// The screenshot border_ on mouse left button down.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void ScreenshotBorder_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A thumb press captures that border and snapshots the current box, and the resize
            // cases below anchor on this snapshot.
            e.Handled = true;
            var captureElement = sender as Border;
            if (captureElement != null)
            {
                DeviceInput.CaptureDevice(captureElement);
            }

            this._rootGridRect = this.GetRootGridRect();
            this._mouseStartPoint = e.GetPosition(this);
            this._isMouseLeftButtonDown = true;
        }

        /// <summary>
        /// The screenshot border_ on mouse move.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void ScreenshotBorder_OnMouseMove(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            if (!this._isMouseLeftButtonDown)
            {
                return;
            }

            var border = sender as Border;
            if (border == null)
            {
                return;
            }

            Point currentPoint = e.GetPosition(this);
            // The edge thumbs keep the opposite edge fixed and take only one pointer coordinate.
            // Rect(Point, Point) normalizes, so dragging past the opposite edge flips the box. For
            // example, LeftThumbBorder on the box (100,100,200,150) with the pointer at X 50 gives
            // X 50, W 250, H 150.
            switch (border.Name)
            {
                case "LeftThumbBorder":
                    this._screenShotRect = new Rect(this._rootGridRect.BottomRight, new Point(currentPoint.X, this._rootGridRect.TopLeft.Y));
                    break;
                case "RightThumbBorder":
                    this._screenShotRect = new Rect(this._rootGridRect.BottomLeft, new Point(currentPoint.X, this._rootGridRect.TopRight.Y));
                    break;
                case "BottomThumbBorder":
                    this._screenShotRect = new Rect(this._rootGridRect.TopLeft, new Point(this._rootGridRect.BottomRight.X, currentPoint.Y));
                    break;
                case "TopThumbBorder":
                    this._screenShotRect = new Rect(this._rootGridRect.BottomRight, new Point(this._rootGridRect.TopLeft.X, currentPoint.Y));
                    break;
                default:
                    // The corner thumbs anchor a zero-size rect at the opposite corner, and the
                    // Union below stretches it to the pointer.
                    switch (border.Name)
                    {
                        case "LeftTopThumbBorder":
                            this._screenShotRect = new Rect(this._rootGridRect.BottomRight, default(Size));
                            break;
                        case "RightTopThumbBorder":
                            this._screenShotRect = new Rect(this._rootGridRect.BottomLeft, default(Size));
                            break;
                        case "LeftBottomThumbBorder":
                            this._screenShotRect = new Rect(this._rootGridRect.TopRight, default(Size));
                            break;
                        case "RightBottomThumbBorder":
                            this._screenShotRect = new Rect(this._rootGridRect.TopLeft, default(Size));
                            break;
                    }
                    this._screenShotRect.Union(currentPoint);
                    break;
            }

            // The toolbar is repositioned on every resize step so it follows the box.
            this.DrawRootGrid(currentPoint);
            this.AdjustButtonPosition(this.GetRootGridRect());
        }

        /// <summary>
        /// The screenshot border_ on mouse left button up.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void ScreenshotBorder_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // Clearing the flag stops later move events from resizing the box, even if releasing
            // the capture is skipped.
            this._isMouseLeftButtonDown = false;
            var captureElement = sender as Border;
            if (captureElement == null)
            {
                return;
            }

            DeviceInput.ReleaseDeviceCapture(captureElement);
        }

        /// <summary>
        /// The cancel button_ on click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Closes without exporting anything.
            this.Close();
        }

        /// <summary>
        /// The ok button_ on click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Reads the box back from RootGrid, keeps it inside the window and makes it at least
            // 1×1 in WPF units. The bitmap is physical-size, so the box is then scaled. For
            // example, (-10,20,100,50) at factor 1.25 becomes (0,20,100,50) and then
            // (0,25,125,62.5).
            Rect screenshotRect = this.GetRootGridRect();
            
            if (screenshotRect.Left < 0)
            {
                screenshotRect.X = 0;
            }
            if (screenshotRect.Top < 0)
            {
                screenshotRect.Y = 0;
            }
            if (screenshotRect.Width < 1)
            {
                screenshotRect.Width = 1;
            }
            if (screenshotRect.Height < 1)
            {
                screenshotRect.Height = 1;
            }
            // These right and bottom checks run after the minimum-size checks, so a box reaching
            // past the window edge is cut back to end at the edge.
            if ((screenshotRect.Left + screenshotRect.Width) > this.Width)
            {
                screenshotRect.Width = this.Width - screenshotRect.Left;
            }
            if ((screenshotRect.Top + screenshotRect.Height) > this.Height)
            {
                screenshotRect.Height = this.Height - screenshotRect.Top;
            }
            // Rect.Scale multiplies both the position and the size by the DPI factors.
            screenshotRect.Scale(Cvte.Windows.Dpi.System.FactorX, Cvte.Windows.Dpi.System.FactorY);

            string filePath;
            // The full desktop image is converted, cropped to the scaled rect and exported. Both
            // bitmaps are disposed when the using blocks end.
            using (var snapshot = (this.ShowImage.Source as BitmapSource).ToBitmap(ImageFormat.Jpg))
            using (var clipped = ExportPictureHelper.ClipImage(snapshot, screenshotRect, ClippingShape.Rectangle))
            {
                ExportPictureHelper.ExportImage(clipped, out filePath);
            }
            this.Close();
        }

        /// <summary>
        /// The adjust root grid position.
        /// </summary>
        /// <param name="left">
        /// The left.
        /// </param>
        /// <param name="top">
        /// The top.
        /// </param>
        private void AdjustRootGridPosition(ref double left, ref double top)
        {
            // Keeps left within 0 to ActualWidth minus the box width, and the same for top. If the
            // box is larger than the window, the second check wins and the value can go negative.
            if (left < 0)
            {
                left = 0;
            }
            if (top < 0)
            {
                top = 0;
            }
            if (left > this.ActualWidth - this.RootGrid.ActualWidth)
            {
                left = this.ActualWidth - this.RootGrid.ActualWidth;
            }
            if (top > this.ActualHeight - this.RootGrid.ActualHeight)
            {
                top = this.ActualHeight - this.RootGrid.ActualHeight;
            }
            // The caller moves the box only after this, so the toolbar follows the new position.
            this.AdjustButtonPosition(new Rect(left, top, this.RootGrid.Width, this.RootGrid.Height));
        }

        /// <summary>
        /// The adjust button position.
        /// </summary>
        /// <param name="rect">
        /// The rect.
        /// </param>
        private void AdjustButtonPosition(Rect rect)
        {
            // The toolbar goes under the box, right-aligned, by default. _buttonState adds 1 when
            // it flips above the box for lack of room below, 2 when it becomes left-aligned
            // because right alignment would go past the left edge, and 6 when the box is nearly
            // full height and the toolbar moves inside the box near its bottom.
            if (!this.IsSelectionBoxShowed)
            {
                return;
            }
            this._buttonState = 0;
            double x = rect.Right - this.EditorBorder.Width;
            double y = rect.Bottom + _buttonBorderVerticalAlignmentMargin;
            // For example, with a box bottom of 1000, a window height of 1080, a toolbar height of
            // 40 and a bottom margin of 0, the sum 1000+15+40 exceeds 1080, so the toolbar goes 15
            // above the box top.
            if (rect.Bottom + _buttonBorderVerticalAlignmentMargin + this.EditorBorder.Height + this.EditorBorder.Margin.Bottom > this.Height)
            {
                this._buttonState++;
                y = rect.Top - _buttonBorderVerticalAlignmentMargin - this.EditorBorder.Height;
            }
            if (rect.Right - this.EditorBorder.Width < 0)
            {
                this._buttonState += 2;
                x = rect.Left;
            }
            if (rect.Height > this.Height - _buttonBorderVerticalAlignmentMargin - this.EditorBorder.Height)
            {
                this._buttonState += 6;
                x = x - _buttonBorderHorizontalAlignmentMargin;
                y = rect.Bottom - _buttonBorderVerticalAlignmentMargin - this.EditorBorder.Height;
            }
            
            Canvas.SetLeft(this.EditorBorder, x);
            Canvas.SetTop(this.EditorBorder, y);

            // The storyboard replays only when the placement case changes, not on every move.
            if (this._buttonState != this._preButtonState)
            {
                var storyboard = this.Resources["Storyboard.ShowButton"] as Storyboard;
                storyboard?.Begin();
            }
            this._preButtonState = this._buttonState;
        }

        /// <summary>
        /// The draw root grid.
        /// </summary>
        /// <param name="currentPoint">
        /// The current point.
        /// </param>
        private void DrawRootGrid(Point currentPoint)
        {
            // When the pointer is left of or above the start point, the box grows by one unit on
            // that axis. For example, a start of (100,100) and a pointer at (40,160) turn W 60
            // into 61, so the right edge ends at 101.
            if (currentPoint.X - this._mouseStartPoint.X < 0)
            {
                this._screenShotRect.Width++;
            }
            if (currentPoint.Y - this._mouseStartPoint.Y < 0)
            {
                this._screenShotRect.Height++;
            }
            // RootGrid's canvas position and size hold the selection, and GetRootGridRect reads
            // these same values back.
            Canvas.SetLeft(this.RootGrid, this._screenShotRect.Left);
            Canvas.SetTop(this.RootGrid, this._screenShotRect.Top);

            this.RootGrid.Width = this._screenShotRect.Width;
            this.RootGrid.Height = this._screenShotRect.Height;

            // The clip shows ShowImage only inside the box.
            this.ShowImage.Clip = new RectangleGeometry(this._screenShotRect);
        }

        /// <summary>
        /// This uses RootGrid's set Width and Height, not its ActualWidth or ActualHeight, matching
        /// what DrawRootGrid writes.
        /// </summary>
        private Rect GetRootGridRect()
        {
            return new Rect
            {
                X = Canvas.GetLeft(this.RootGrid),
                Y = Canvas.GetTop(this.RootGrid),
                Width = this.RootGrid.Width,
                Height = this.RootGrid.Height
            };
        }

        #endregion
    }
}
