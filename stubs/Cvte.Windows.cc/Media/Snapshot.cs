// A small replacement for the maker's Cvte.Windows.cc library, written from this project's calls.
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Media.Imaging;
using Cvte.Windows.Media.Imaging;

namespace Cvte.Windows.Media
{
    public static class Snapshot
    {
        /// <summary>
        /// Copies an area of the screen, in physical pixels, into a frozen image of the same pixel size.
        /// </summary>
        public static BitmapSource Take(Rectangle area)
        {
            using (var bitmap = new Bitmap(area.Width, area.Height, PixelFormat.Format32bppArgb))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.CopyFromScreen(area.Left, area.Top, 0, 0, area.Size);
                }
                return bitmap.ToImageSource();
            }
        }
    }
}
