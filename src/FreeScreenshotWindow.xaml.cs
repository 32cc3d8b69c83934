/*
 * Full-screen lasso screenshot window: on construction it captures the whole virtual screen, shows
 * it as the background and in ShowImage, and sizes itself to cover every monitor in WPF units. A
 * left press starts a Stroke, each move appends points and rebuilds ShowImage's clip from them,
 * and a release or leaving the canvas finishes the capture, crops the stroke's bounding box out of
 * the capture, exports it and closes. The handlers share _stroke, _isMouseLeftButtonDown and
 * _stylusDevice, which tie one press to one finish. Escape closes without saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Cvte.Windows.Input;
using Cvte.Windows.Media;
using Cvte.Windows.Media.Imaging;

namespace DesktopScreenshot
{
    /// <summary>
    /// FreeScreenshotWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FreeScreenshotWindow
    {
        #region 字段

        /// <summary>
        /// 鼠标按下的时候,存储的鼠标移动经过的记录
        /// </summary>
        private Stroke _stroke;

        /// <summary>
        /// 鼠标左键按下
        /// </summary>
        private bool _isMouseLeftButtonDown;

        /// <summary>
        /// 鼠标左键按下时的那支笔
        /// </summary>
        /// <remarks>按下与松开需是同一支笔,防止 Ink 切换过程程序崩溃</remarks>
        private StylusDevice _stylusDevice;

        #endregion

        #region 构造函数

        public FreeScreenshotWindow()
        {
            this.InitializeComponent();

            this.InitInkCanvas();

            this.SetWindowRect();

            // Clearing both sources drops the window's references to the full-screen capture
            // bitmap once it unloads.
            this.Unloaded += (s, e) =>
            {
                this.RootCanvasBackgroundImage.ImageSource = null;
                this.ShowImage.Source = null;
            };

            // Hooked here rather than in XAML so the handler can unsubscribe itself after the
            // first leave.
            this.InkCanvas.MouseLeave += InkCanvas_MouseLeave;

            this.PreviewKeyDown += FreeScreenshotWindow_PreviewKeyDown;
        }

        private void FreeScreenshotWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Escape is handled; marking it handled stops it reaching other controls before
            // the window closes.
            if (e.Key != Key.Escape)
                return;

            e.Handled = true;
            this.Close();
        }

        #endregion

        /// <summary>
        /// 初始化 Ink Canvas 截图功能
        /// </summary>
        private void InitInkCanvas()
        {
            this.InkCanvas.EditingMode = InkCanvasEditingMode.Ink;
            // The InkCanvas draws its own thin green trail along the lasso while ShowImage's clip
            // follows the same points.
            InkCanvas.DefaultDrawingAttributes.Color = Color.FromRgb(48, 195, 97);
            this.InkCanvas.DefaultDrawingAttributes.Width = 2;
            this.InkCanvas.DefaultDrawingAttributes.Height = 2;
        }

        #region 截取窗口，即使多屏也设置成一样大小

        /// <summary>
        /// 创建截屏图 ,并使截取窗口 "符合屏幕大小"(+ 根 DPI)
        /// </summary>
        private void SetWindowRect()
        {
            // VirtualScreen spans all monitors in physical pixels; Left and Top can be negative
            // when a monitor sits left of or above the primary one.
            var rect = System.Windows.Forms.SystemInformation.VirtualScreen;

            this.RootCanvasBackgroundImage.ImageSource = Snapshot.Take(rect);

            this.ShowImage.Source = this.RootCanvasBackgroundImage.ImageSource;

            // Pixels are divided by the system DPI factor to get WPF units, e.g. a 3840-pixel-wide
            // desktop at factor 1.5 gives a width of 2560.
            this.Left = rect.Left / Cvte.Windows.Dpi.System.FactorX;
            this.Top = rect.Top / Cvte.Windows.Dpi.System.FactorY;
            this.Width = rect.Width / Cvte.Windows.Dpi.System.FactorX;
            this.Height = rect.Height / Cvte.Windows.Dpi.System.FactorY;

            // An empty geometry clips ShowImage away entirely until a lasso exists.
            this.ShowImage.Clip = new PathGeometry();
        }

        #endregion

        #region 交互流程_按下,移动,松开

        #region 鼠标按下,开始截图

        /// <summary>
        /// 鼠标按下，开始记录路径
        /// </summary>
        private void InkCanvas_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.InkCanvas.CaptureDevice();

            // A second press while a lasso is active is ignored so the stroke is not restarted.
            if (this._isMouseLeftButtonDown)
                return;
            this._stylusDevice = e.StylusDevice;
            this._isMouseLeftButtonDown = true;

            // Positions are taken relative to the window, the same space the clip geometry and
            // window size use.
            var point = e.GetPosition(this);
            var stylusPoint = new StylusPoint(point.X, point.Y);

            this._stroke = new Stroke(new StylusPointCollection { stylusPoint });
            this.CreatePathGeometry();
        }

        #endregion

        #region 鼠标移动期间,记录鼠标经过的点

        /// <summary>
        /// 鼠标移动，截取路径
        /// </summary>
        private void InkCanvas_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!this._isMouseLeftButtonDown)
                return;

            // Moves from the stylus that began the lasso add all of its buffered points for a
            // smoother path; any other move, such as a plain mouse, adds only the current
            // position.
            if (this._stylusDevice != null && e.StylusDevice.Equals(this._stylusDevice))
            {
                foreach (var point in e.StylusDevice.GetStylusPoints(this))
                {
                    var stylusPoint = new StylusPoint(point.X, point.Y);
                    this._stroke.StylusPoints.Add(stylusPoint);
                }
                this.CreatePathGeometry();
                return;
            }

            {
                var point = e.GetPosition(this);
                var stylusPoint = new StylusPoint(point.X, point.Y);
                this._stroke.StylusPoints.Add(stylusPoint);
                this.CreatePathGeometry();
            }
        }

        #endregion

        #region 鼠标松开,完成截图

        /// <summary>
        /// 松开鼠标' 结束截取路径
        /// </summary>
        private void InkCanvas_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.FinishScreenShot();
        }

        #endregion

        /// <summary>
        /// 鼠标 移出时候,完成一次截图
        /// </summary>
        private void InkCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            // Unsubscribing keeps later leaves from calling FinishScreenShot again.
            this.InkCanvas.MouseLeave -= InkCanvas_MouseLeave;

            this.FinishScreenShot();
        }


        /// <summary>
        /// 完成截图,关闭窗体
        /// </summary>
        private void FinishScreenShot()
        {
            // The flag makes finishing happen once per lasso; a leave after the release, or a
            // release without a press, does nothing.
            if (!this._isMouseLeftButtonDown)
                return;

            this._isMouseLeftButtonDown = false;
            this._stylusDevice = null;

            // Any failure while cutting or saving is shown to the user, and the window still closes.
            try
            {
                this.CreateImage();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "截图失败");
            }

            // The window closes whether saving succeeded or failed.
            this.Close();
        }

        #endregion

        #region 防止套索成一个圈,无法形成裁切的问题

        /// <summary>
        /// 根据用户鼠标轨迹,创建 Geometry 遮罩,用于图像剪裁
        /// </summary>
        /// <remarks>
        /// 如果用户的套索成了一个环,会导致裁剪不成功,需要纠正 Fill 的值为 NONZERO
        /// </remarks>
        private void CreatePathGeometry()
        {
            // No stroke exists before the first press.
            if (this._stroke == null)
                return;

            var pointQuery = from x in this._stroke.StylusPoints
                             select x.ToPoint();

            // The stroke is created with one point, so First always finds a start point.
            IList<Point> points = pointQuery.ToList();

            PathFigure pathFigure = new PathFigure
            {
                StartPoint = points.First()
            };

            // The figure is not explicitly closed; filling a clip closes it implicitly from the
            // last point back to the start.
            foreach (var point in points.Skip(1))
            {
                pathFigure.Segments.Add(new LineSegment(point, isStroked: true));
            }

            // With Nonzero, an area the lasso circles twice has winding number 2 and stays
            // visible; EvenOdd would cut it out as a hole.
            this.ShowImage.Clip = new PathGeometry
            {
                Figures = new PathFigureCollection() { pathFigure },
                FillRule = FillRule.Nonzero
            };
        }
        #endregion

        #region 将路径围住的部分保存成 Image

        /// <summary>
        /// 将路径围住的部分保存成 Image
        /// </summary>
        private void CreateImage()
        {
            // GetBounds gives the stroke's box in window units, including the pen width.
            Rect rect = (this._stroke?.GetBounds()) ?? Rect.Empty;

            // Clamping shifts a negative origin to 0 without shrinking, forces at least 1×1, then
            // trims to the window, e.g. (-5,10,30,20) becomes (0,10,30,20), and a left of 990 with
            // width 30 in a 1000-wide window keeps width 10.
            if (rect.Left < 0)
                rect.X = 0;
            if (rect.Top < 0)
                rect.Y = 0;
            if (rect.Width < 1)
                rect.Width = 1;
            if (rect.Height < 1)
                rect.Height = 1;
            if (rect.Left + rect.Width > this.Width)
                rect.Width = this.Width - rect.Left;
            if (rect.Top + rect.Height > this.Height)
                rect.Height = this.Height - rect.Top;

            Rect newRect = new Rect(rect.TopLeft, rect.BottomRight);

            // Rect.Scale multiplies position and size, turning WPF units into pixels of the
            // capture, e.g. (100,50,200,100) at factor 1.5 becomes (150,75,300,150).
            newRect.Scale(Cvte.Windows.Dpi.System.FactorX, Cvte.Windows.Dpi.System.FactorY);

            BitmapSource showImageSource = this.ShowImage.Source as BitmapSource;
            BitmapSource res;
            // The full capture goes through a PNG bitmap to be cut to the rectangle; the using
            // blocks dispose both bitmaps once the cropped result is converted back.
            using (var image = showImageSource.ToBitmap(ImageFormat.Png))
            using (var cropped = ExportPictureHelper.ClipImage(image, newRect, ClippingShape.Rectangle))
            {
                res = cropped.ToImageSource();
            }


            string clipImagePath;
            // The clip geometry passed here is still in window units while newRect is in pixels.
            ExportPictureHelper.ExportImage(ExportPictureHelper.ClipImage(newRect, res, this.ShowImage.Clip), out clipImagePath);
        }

        #endregion
    }
}
