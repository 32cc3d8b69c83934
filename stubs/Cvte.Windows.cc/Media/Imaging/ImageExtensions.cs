// A small replacement for the maker's Cvte.Windows.cc library, written from this project's calls.
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using Size = System.Windows.Size;

namespace Cvte.Windows.Media.Imaging
{
    public static class ImageExtensions
    {
        /// <summary>
        /// Passes the image through the encoder of the format and reads it back as a Bitmap of the same pixels.
        /// </summary>
        public static Bitmap ToBitmap(this BitmapSource source, ImageFormat format)
        {
            var encoder = format == ImageFormat.Jpg ? (BitmapEncoder)new JpegBitmapEncoder() : new PngBitmapEncoder();
            // The Bitmap reads from the stream for as long as it lives, so the stream stays open.
            return new Bitmap(Encode(source, encoder));
        }

        /// <summary>
        /// Copies the Bitmap's pixels into a frozen image at 96 DPI.
        /// </summary>
        public static BitmapSource ToImageSource(this Bitmap bitmap)
        {
            var area = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            var data = bitmap.LockBits(area, System.Drawing.Imaging.ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                var source = BitmapSource.Create(bitmap.Width, bitmap.Height, 96, 96, PixelFormats.Bgra32, null,
                    data.Scan0, data.Stride * bitmap.Height, data.Stride);
                source.Freeze();
                return source;
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }

        /// <summary>
        /// Renders the laid-out visual into a frozen image of the given size at the given DPI.
        /// </summary>
        public static BitmapSource ToImageSource(this Visual visual, Size size, double dpiX, double dpiY)
        {
            var pixelWidth = (int)Math.Ceiling(size.Width * dpiX / 96);
            var pixelHeight = (int)Math.Ceiling(size.Height * dpiY / 96);
            var target = new RenderTargetBitmap(pixelWidth, pixelHeight, dpiX, dpiY, PixelFormats.Pbgra32);
            target.Render(visual);
            target.Freeze();
            return target;
        }

        /// <summary>
        /// Writes the image to the path as PNG, replacing an existing file; with isAsync the file is written in the background.
        /// </summary>
        public static void SaveToFile(this BitmapSource source, string path, bool isAsync)
        {
            var bytes = Encode(source, new PngBitmapEncoder()).ToArray();
            if (isAsync)
                Task.Run(() => File.WriteAllBytes(path, bytes));
            else
                File.WriteAllBytes(path, bytes);
        }

        private static MemoryStream Encode(BitmapSource source, BitmapEncoder encoder)
        {
            encoder.Frames.Add(BitmapFrame.Create(source));
            var stream = new MemoryStream();
            encoder.Save(stream);
            stream.Position = 0;
            return stream;
        }
    }
}
