/*
 * Checks ExportPictureHelper.ClipImage against a bitmap whose pixels record their own coordinates,
 * so each copied pixel shows which source position it came from. The tests cover fractional Rect
 * bounds, ellipse masking, and offsets or sizes that fall outside the source.
 */
using System.Drawing;
using System.Windows;
using Xunit;
using Rectangle = System.Drawing.Rectangle;

namespace DesktopScreenshot.Tests
{
    public class ExportPictureHelperTests
    {
        // Each pixel's red and green channels hold its own x and y, so a copied pixel tells where it came from.
        private static Bitmap CoordinateBitmap(int width, int height)
        {
            // Color.FromArgb rejects channel values above 255, so width and height must stay at
            // most 256.
            var bitmap = new Bitmap(width, height);
            for (var x = 0; x < width; x++)
                for (var y = 0; y < height; y++)
                    bitmap.SetPixel(x, y, Color.FromArgb(255, x, y, 0));
            return bitmap;
        }

        private static void AssertCopied(Bitmap source, Bitmap result, int left, int top)
        {
            // An offset wrong by even one pixel makes a channel differ and fails the comparison.
            for (var x = 0; x < result.Width; x++)
                for (var y = 0; y < result.Height; y++)
                    Assert.Equal(source.GetPixel(left + x, top + y).ToArgb(), result.GetPixel(x, y).ToArgb());
        }

        [Fact]
        public void ClipByRectCopiesTheAreaAtTruncatedOffsetAndSize()
        {
            using (var source = CoordinateBitmap(40, 30))
            using (var result = ExportPictureHelper.ClipImage(source, new Rect(10.7, 5.2, 8.9, 6.5), ClippingShape.Rectangle))
            {
                // Fractions are dropped rather than rounded: 10.7, 5.2, 8.9 and 6.5 become 10, 5,
                // 8 and 6.
                Assert.Equal(new System.Drawing.Size(8, 6), result.Size);
                AssertCopied(source, result, 10, 5);
            }
        }

        [Fact]
        public void EllipseCopiesTheCentreAndLeavesTheCornersUnfilled()
        {
            using (var source = CoordinateBitmap(40, 30))
            using (var result = ExportPictureHelper.ClipImage(source, new Rectangle(4, 2, 20, 20), ClippingShape.Ellipse))
            {
                // Result pixel (10,10) is the centre of the 20×20 area, and the offset (4,2) maps
                // it to source pixel (14,12).
                Assert.Equal(source.GetPixel(14, 12).ToArgb(), result.GetPixel(10, 10).ToArgb());
                // A corner outside the ellipse reads as ARGB 0, which is fully transparent black.
                Assert.Equal(0, result.GetPixel(0, 0).ToArgb());
                Assert.Equal(0, result.GetPixel(19, 19).ToArgb());
            }
        }

        [Fact]
        public void NegativeOffsetAndZeroOrOversizedSizeArePulledBack()
        {
            using (var source = CoordinateBitmap(40, 30))
            using (var result = ExportPictureHelper.ClipImage(source, new Rectangle(-5, -3, 0, 100), ClippingShape.Rectangle))
            {
                // The offset (-5,-3) is pulled to (0,0), width 0 becomes 1, and height 100 is cut
                // to the source's 30.
                Assert.Equal(new System.Drawing.Size(1, 30), result.Size);
                AssertCopied(source, result, 0, 0);
            }
        }
    }
}
