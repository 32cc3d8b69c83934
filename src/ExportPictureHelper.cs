/*
 * Saves screenshots to PNG files the user picks, and cuts regions out of images. Each ExportImage
 * overload gets its dialog from GetImageExportDialog, proposes a unique default name, forces a
 * .png suffix, writes the image and returns the final path through its out parameter. The GDI+
 * ClipImage pair turns a WPF Rect into integer pixels, clamps the region to the bitmap and can
 * mask it to an ellipse. The WPF ClipImage lays out an off-screen Canvas whose Path is filled with
 * the source image, then renders that canvas to a bitmap.
 */
#region Using Namespace

using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Cvte.Windows.Media.Imaging;

using WinForm = System.Windows.Forms;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Windows.Size;
using Brushes = System.Windows.Media.Brushes;
using Path = System.Windows.Shapes.Path;
#endregion

namespace DesktopScreenshot
{
    /// <summary>
    /// Only Ellipse changes the output of the GDI+ ClipImage; Rectangle and Others both copy the
    /// full rectangular region.
    /// </summary>
    public enum ClippingShape
    {
        /// <summary>矩形</summary>
        Rectangle, 
        /// <summary>椭圆</summary>
        Ellipse, 
        /// <summary>其他</summary>
        Others
    }

    /// <summary>
    /// 导出图片
    /// </summary>
    internal class ExportPictureHelper
    {
        /// <summary>
        /// PNG文件,*.png
        /// </summary>
        public const string PngExts = "*.png";
        /// <summary>
        /// PNG图片扩展名，.png
        /// </summary>
        private const string ImageExtension = ".png";
        /// <summary>
        /// 显示文本和扩展名格式{0}({1})|{1}
        /// </summary>
        private const string ShowTextAndExtsFormat = "{0}({1})|{1}";
        /// <summary>
        /// Prefix for the proposed file name; a new Guid is appended on each call, so repeated
        /// exports never suggest the same name.
        /// </summary>
        private const string ScreenshotNoScale = "screenshotnoscale";

        /// <summary>
        /// 导出图片
        /// </summary>
        /// <param name="image"></param>
        /// <param name="savePath"></param>
        /// <returns></returns>
        public static bool ExportImage(Bitmap image, out string savePath)
        {
            savePath = string.Empty;
            using (var saveFileDialog = GetImageExportDialog())
            {
                saveFileDialog.FileName = ScreenshotNoScale + Guid.NewGuid();
                saveFileDialog.AddExtension = true;
                // Cancelling or closing the dialog returns false with savePath still empty.
                if (saveFileDialog.ShowDialog() != WinForm.DialogResult.OK) return false;

                var info = new FileInfo(saveFileDialog.FileName);
                string filePath = info.FullName;
                // The comparison ignores case, so Shot.PNG is kept as it is, while a name such as
                // shot.jpg becomes shot.jpg.png instead of having its extension replaced.
                if (!string.Equals(info.Extension, ImageExtension, StringComparison.CurrentCultureIgnoreCase))
                    filePath += ImageExtension;

                try
                {
                    image.Save(filePath);
                }
                catch (Exception ex)
                {
                    // Any save failure is shown to the user and reported as false, and savePath
                    // stays empty. It is set only after a successful write.
                    WinForm.MessageBox.Show(ex.Message, "保存截图失败");
                    return false;
                }
                savePath = filePath;
                return true;
            }
        }

        /// <summary>
        /// 导出图片
        /// </summary>
        /// <param name="image"></param>
        /// <param name="savePath"></param>
        /// <returns></returns>
        public static bool ExportImage(BitmapSource image, out string savePath)
        {
            savePath = string.Empty;
            using (var saveFileDialog = GetImageExportDialog())
            {
                saveFileDialog.FileName = ScreenshotNoScale + Guid.NewGuid();
                saveFileDialog.AddExtension = true;
                if (saveFileDialog.ShowDialog() != WinForm.DialogResult.OK) return false;

                var info = new FileInfo(saveFileDialog.FileName);
                string filePath = info.FullName;
                if (!string.Equals(info.Extension, ImageExtension, StringComparison.CurrentCultureIgnoreCase))
                    filePath += ImageExtension;

                try
                {
                    image.SaveToFile(filePath, false);
                }
                catch (Exception ex)
                {
                    WinForm.MessageBox.Show(ex.Message, "保存截图失败");
                    return false;
                }
                savePath = filePath;
                return true;
            }
        }

        /// <summary>
        /// 获取图片导出Dialog
        /// </summary>
        /// <returns></returns>
        public static WinForm.SaveFileDialog GetImageExportDialog()
        {
            // The filter takes the display|pattern form, giving 保存为图片(*.png)|*.png, so the dialog
            // offers only PNG files.
            return new WinForm.SaveFileDialog
            {
                Filter = string.Format(ShowTextAndExtsFormat, "保存为图片", PngExts),
                Title = "保存截图"
            };
        }

        /// <summary>
        /// 从图像中裁剪图片
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="rect"></param>
        /// <param name="shape"></param>
        /// <returns></returns>
        public static Bitmap ClipImage(Bitmap bitmap, Rect rect, ClippingShape shape)
        {
            // The casts truncate toward zero, so a Rect of (10.7, 20.2, 99.9, 50.5) becomes the
            // pixel rectangle (10, 20, 99, 50).
            var rectangle = new Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
            return ClipImage(bitmap, rectangle, shape);
        }

        /// <summary>
        /// 从图像中裁剪图片
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="rect"></param>
        /// <param name="shape"></param>
        /// <returns></returns>
        public static Bitmap ClipImage(Bitmap bitmap, Rectangle rect, ClippingShape shape)
        {
            // 参数验证
            if (rect.X < 0) rect.X = 0;
            if (rect.Y < 0) rect.Y = 0;
            // Together these clamps keep the region drawable: on a 1920x1080 bitmap, (-5, 20, 0,
            // 5000) becomes (0, 20, 1, 1080).
            if (rect.Width <= 0) rect.Width = 1;
            if (rect.Height <= 0) rect.Height = 1;
            if (rect.Width > bitmap.Width) rect.Width = bitmap.Width;
            if (rect.Height > bitmap.Height) rect.Height = bitmap.Height;

            // The output has the clamped size and starts fully transparent, so any area that is
            // not drawn stays transparent.
            var croppedBitmap = new Bitmap(rect.Width, rect.Height);
            using (var graphics = System.Drawing.Graphics.FromImage(croppedBitmap))
            {
                if (shape == ClippingShape.Ellipse)
                {
                    // Create graphics path for clipping
                    using (var path = new System.Drawing.Drawing2D.GraphicsPath())
                    {
                        path.AddEllipse(new Rectangle(0, 0, rect.Width, rect.Height));
                        // The ellipse is inscribed in the output bounds at the origin, and Replace
                        // makes it the only clip, so DrawImage paints only inside it and the
                        // corners stay transparent.
                        graphics.SetClip(path, System.Drawing.Drawing2D.CombineMode.Replace);
                    }
                }

                // Copies the source rectangle one to one, in pixel units, to the origin of the
                // output.
                graphics.DrawImage(bitmap, new Rectangle(0, 0, rect.Width, rect.Height), rect, GraphicsUnit.Pixel);
            }
            return croppedBitmap;
        }

        /// <summary>
        /// 从图像中裁剪图片
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="imageSource"></param>
        /// <param name="geometry"></param>
        /// <returns></returns>
        public static BitmapSource ClipImage(Rect rect, BitmapSource imageSource, Geometry geometry)
        {
            //创建一个带图片的画刷
            var brush = new ImageBrush(imageSource);
            //新建要被裁剪形状的Path
            var path = new Path
            {
                Stroke = Brushes.Transparent,
                StrokeThickness = 0,
                Data = geometry,
                Fill = brush,
                Stretch = Stretch.Fill
            };
            //创建画布，并添加path
            var canvas = new Canvas
            {
                Background = Brushes.Transparent,
                Width = rect.Width,
                Height = rect.Height,
            };

            // Stretch.Fill scales the geometry to the region size, so the shape spans the canvas
            // and the image brush is stretched across the shape's bounds.
            path.Width = rect.Width;
            path.Height = rect.Height;

            //将path添加到画布上
            canvas.Children.Add(path);
            //使得控件大小为实际大小
            canvas.Measure(new Size(rect.Width, rect.Height));
            // The canvas is never shown, so Measure and Arrange must run here to give the Path a
            // layout before it is rendered.
            canvas.Arrange(new Rect(0, 0, rect.Width, rect.Height));
            //渲染
            BitmapSource saveImage = null;
            // A width or height at or near zero skips rendering and returns null, so callers must
            // handle a null result.
            if (Math.Abs(rect.Size.Width) > 1e-3 && Math.Abs(rect.Size.Height) > 1e-3)
            {
                saveImage = canvas.ToImageSource(rect.Size, 96, 96);
            }
            return saveImage;
        }
    }
}
