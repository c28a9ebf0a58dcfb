/*
 * Finds running processes by name and brings the first one that has a main window to the
 * foreground through the Win32 SetForegroundWindow call.
 */
namespace MPDisplay.Utils {
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Brings another program's main window to the foreground (Windows only).
    /// </summary>
    public static class FocusHelper {
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        public static void ActivateApplication(string processName) {
            // processName is given without ".exe"; when nothing matches, nothing happens.
            foreach(Process process in Process.GetProcessesByName(processName)) {
                if(process.MainWindowHandle != IntPtr.Zero) {
                    SetForegroundWindow(process.MainWindowHandle);
                    return;
                }
            }
        }
    }
}
