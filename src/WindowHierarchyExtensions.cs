/*
 * Extends WindowInteropHelper with RootHandle. RootHandle makes sure the window has a native
 * handle, then passes it to user32 GetAncestor with GaFlags.Root (2) and returns the top-level
 * window that the parent chain leads to.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows;

namespace DesktopScreenshot
{
    public static class WindowHierarchyExtensions
    {
        public static IntPtr RootHandle(this WindowInteropHelper windowInteropHelper)
        {
            return GetAncestor(windowInteropHelper.EnsureHandle(), GaFlags.Root);
        }

        #region NativeMethods

        [DllImport("user32", EntryPoint = "GetAncestor")]
        private static extern IntPtr GetAncestor(IntPtr hwnd, GaFlags gaFlags);

        private enum GaFlags
        {
            Parent = 1,

            Root = 2,

            RootOwner = 3,
        }
        #endregion
    }
}
