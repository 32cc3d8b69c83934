// A small replacement for the maker's Cvte.Windows.cc library, written from this project's calls.
using System.Windows;

namespace Cvte.Windows.Input
{
    public static class DeviceInput
    {
        /// <summary>
        /// Captures the mouse and the stylus to the element, so that moves outside it still arrive there.
        /// </summary>
        public static void CaptureDevice(this UIElement element)
        {
            element.CaptureMouse();
            element.CaptureStylus();
        }

        /// <summary>
        /// Releases the mouse and the stylus captured by the element.
        /// </summary>
        public static void ReleaseDeviceCapture(this UIElement element)
        {
            element.ReleaseMouseCapture();
            element.ReleaseStylusCapture();
        }
    }
}
