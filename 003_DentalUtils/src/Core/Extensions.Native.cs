using System;
using System.Runtime.InteropServices;

namespace Dental.Utils
{
    public static partial class Extensions
    {
        /// <summary>The show commands of the Windows ShowWindow call that the program uses.</summary>
        public enum SHOW_WINDOW_CMD
        {
            SW_HIDE = 0,
            SW_SHOWNORMAL = 1,
            SW_SHOWMINIMIZED = 2,
            SW_SHOWMAXIMIZED = 3,
            SW_SHOW = 5,
            SW_RESTORE = 9,
        }

        /// <summary>Shows the window in the given way; true when it was visible before.</summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShowWindow(IntPtr hWnd, SHOW_WINDOW_CMD nCmdShow);
    }
}
