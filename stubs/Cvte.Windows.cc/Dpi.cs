// A small replacement for the maker's Cvte.Windows.cc library, written from this project's calls.
using System;
using System.Drawing;

namespace Cvte.Windows
{
    /// <summary>
    /// A DPI as factors of 96.
    /// </summary>
    public sealed class Dpi
    {
        private const double StandardDpi = 96.0;

        private Dpi(double dpiX, double dpiY)
        {
            this.FactorX = dpiX / StandardDpi;
            this.FactorY = dpiY / StandardDpi;
        }

        /// <summary>
        /// The system DPI, read from the screen's device context.
        /// </summary>
        public static Dpi System { get; } = FromScreen();

        public double FactorX { get; }

        public double FactorY { get; }

        private static Dpi FromScreen()
        {
            using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                return new Dpi(graphics.DpiX, graphics.DpiY);
            }
        }
    }
}
