/*
 * Wraps a WPF window's native handle in a WinForms IWin32Window, so WinForms dialogs can take a
 * WPF window as their owner.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace CardEditor.Util
{
    public static class WindowsExtensions
    {
        public static System.Windows.Forms.IWin32Window GetIWin32Window(this Window systemWindow)
        {
            var source = PresentationSource.FromVisual(systemWindow) as HwndSource;
            // A window without an HwndSource presentation source gets an InvalidCastException.
            if (source == null)
                throw new InvalidCastException("Unable to get presentation source from Window");

            return new Win32Wrapper(source.Handle);
        }

        private class Win32Wrapper : System.Windows.Forms.IWin32Window
        {
            private readonly IntPtr _handle;
            public Win32Wrapper(IntPtr handle) => _handle = handle;
            /// <summary>
            /// The explicit implementation exposes the handle only through the interface.
            /// </summary>
            IntPtr System.Windows.Forms.IWin32Window.Handle => _handle;
        }
    }
}
