// A small replacement for the maker's Cvte.Windows.cc library, written from this project's calls.
using System;
using System.Runtime.InteropServices;

namespace Cvte.Windows.Native.Win32
{
    public static class User32
    {
        /// <summary>
        /// Returns the id of the thread that created the window; the process id is written to lpdwProcessId when it is not zero.
        /// </summary>
        [DllImport("user32")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr lpdwProcessId);
    }
}
