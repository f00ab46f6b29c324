using System;
using System.Runtime.InteropServices;

namespace VI_Millionaire
{
    /// <summary>
    /// Shows or hides the loader's console window by the ShowConsole setting. Without a console
    /// window there is nothing to do.
    /// </summary>
    public static class ConsoleWindow
    {
        private const int SwHide = 0;
        private const int SwShow = 5;

        public static void ApplyPreference()
        {
            try
            {
                IntPtr window = GetConsoleWindow();
                if (window == IntPtr.Zero) return;
                ShowWindow(window, AccessSettings.ShowConsole ? SwShow : SwHide);
            }
            catch (Exception ex)
            {
                Log.Exception("ConsoleWindow.ApplyPreference", ex);
            }
        }

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
    }
}
