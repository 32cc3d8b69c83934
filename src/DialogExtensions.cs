/*
 * Shows a WPF window as a modal dialog and also disables the owner's top-level root window when
 * that root runs on another thread. EnsureShowModalDialog takes the plain ShowDialog path when the
 * owner is missing, when the owner is itself the root, or when it shares the root's thread.
 * EnsureShowModalDialogAsync queues the same call on the window's dispatcher.
 */
namespace DesktopScreenshot
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Threading;
    using Cvte.Windows.Native.Win32;

    public static class DialogExtensions
    {
        [DllImport("user32")]
        private static extern bool EnableWindow(IntPtr hwnd, bool bEnable);

        public static bool? EnsureShowModalDialog(this Window window)
        {
            if (window == null)
                throw new ArgumentNullException(nameof(window));

            if (window.Owner == null)
                return window.ShowDialog();

            var ownerHelper = new WindowInteropHelper(window.Owner);
            var ownerHandle = ownerHelper.EnsureHandle();
            var ownerRootHandle = ownerHelper.RootHandle();

            if (ownerHandle == ownerRootHandle)
                return window.ShowDialog();

            var ownerThreadId = User32.GetWindowThreadProcessId(ownerHandle, IntPtr.Zero);
            var rootThreadId = User32.GetWindowThreadProcessId(ownerRootHandle, IntPtr.Zero);

            // ShowDialog already disables the windows of the calling thread, so only a root on a
            // different thread has to be disabled by hand.
            if (ownerThreadId == rootThreadId)
                return window.ShowDialog();

            // 禁用主界面
            EnableWindow(ownerRootHandle, false);
            // The finally block re-enables the root even if ShowDialog throws.
            try
            {
                return window.ShowDialog();
            }
            finally
            {
                // 启用主界面
                EnableWindow(ownerRootHandle, true);
            }
        }

        public static DispatcherOperation<bool?> EnsureShowModalDialogAsync(this Window window, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            if (window == null)
                throw new ArgumentNullException(nameof(window));

            return window.Dispatcher.InvokeAsync(() => window.EnsureShowModalDialog(), priority);
        }

        public static void DangerousRestoreModalState(Window window)
        {
            var interopHelper = new WindowInteropHelper(window);
            var windowHandle = interopHelper.Handle;
            // Handle is zero until the window has a native handle, so nothing is enabled before
            // one exists.
            if (windowHandle != IntPtr.Zero)
                EnableWindow(windowHandle, true);
        }
    }
}
