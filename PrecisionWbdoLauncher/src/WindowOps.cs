/*
 * Declares user32 and shell32 entry points and uses them to hide chromedriver console windows.
 * MinimizeChromeDriver enumerates every top-level window, collects those whose title ends with
 * "chromedriver.exe", and calls ShowWindowAsync with SW_HIDE on each, so the windows are hidden
 * rather than minimized.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using Precision.Common;

namespace Precision.WbdoLauncher
{
    public class WindowOps
    {
        /// <summary>
        /// These are Win32 ShowWindow command codes; only SW_HIDE is used here, and SW_RESTORE is
        /// public.
        /// </summary>
        private const int SW_HIDE = 0;
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;
        private const int SW_SHOWMAXIMIZED = 3;
        public const int SW_RESTORE = 9;

        [DllImport("User32.dll", SetLastError = true)]
        public static extern IntPtr FindWindow(
            string lpClassName,
            string lpWindowName
        );

        [DllImport("User32.dll")]
        public static extern bool SetForegroundWindow(
            IntPtr hWnd
        );

        [DllImport("user32.dll")]
        public static extern bool ShowWindowAsync(
            IntPtr hWnd,
            int nCmdShow
        );

        public static void MinimizeChromeDriver()
        {
            FindChromeDriverWindows().ForEach(p => ShowWindowAsync(p, SW_HIDE));
        }

        [DllImport("user32.dll", SetLastError = true)]
        static extern uint GetWindowThreadProcessId(
            IntPtr hWnd,
            out uint lpdwProcessId
        );

        private delegate bool EnumWindowsProc(
            IntPtr hWnd,
            int lParam
        );

        [DllImport("USER32.DLL")]
        private static extern bool EnumWindows(EnumWindowsProc enumFunc, int lParam);

        [DllImport("USER32.DLL")]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("USER32.DLL")]
        private static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("USER32.DLL")]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("USER32.DLL")]
        private static extern IntPtr GetShellWindow();

        [DllImport("USER32.DLL")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        [DllImport("shell32.dll", SetLastError = true)]
        public static extern void SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string AppID);

        /// <summary>
        /// Fields follow the native WINDOWPLACEMENT order; Win32 requires length to be set to the
        /// structure's size before GetWindowPlacement is called.
        /// </summary>
        private struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public Point ptMinPosition;
            public Point ptMaxPosition;
            public Rectangle rcNormalPosition;
        }

        private static IntPtr[] FindChromeDriverWindows()
        {
            string targetTitle = "chromedriver.exe";
            var matchingHandles = new List<IntPtr>();

            // The callback returns true so enumeration continues over every top-level window.
            // Visibility is not checked, so windows that are already hidden match again. The
            // buffer is sized at the text length plus one to leave room for the terminator.
            EnumWindows(new EnumWindowsProc((hWnd, lParam) =>
            {
                var sb = new StringBuilder(GetWindowTextLength(hWnd) + 1);
                GetWindowText(hWnd, sb, sb.Capacity);
                string title = sb.ToString();

                // EndsWith lets a title that is a full path ending in chromedriver.exe match, not
                // only the bare file name.
                if (title.EndsWith(targetTitle, StringComparison.OrdinalIgnoreCase))
                {
                    matchingHandles.Add(hWnd);
                }

                return true;
            }), 0);

            return matchingHandles.ToArray();
        }
    }
}
