using System;
using System.Threading;

namespace DorvaRel.Helper
{
    /// <summary>
    /// Keeps the program to one instance: the first holds a named mutex while it runs, and a later
    /// start broadcasts a window message that brings the first one's window to the front.
    /// </summary>
    public static class SingleInstance
    {
        private const string InstanceName = "DorvaRel-SQLQueryStoreOptimizer-9F6B2C1E";

        /// <summary>
        /// Window message that asks the first instance to show its window
        /// </summary>
        public static readonly int WM_SHOWFIRSTINSTANCE = WinApi.RegisterWindowMessage("WM_SHOWFIRSTINSTANCE|" + InstanceName);

        private static Mutex _mutex;

        /// <summary>
        /// True when this is the first instance, which then holds the mutex until Stop
        /// </summary>
        public static bool Start()
        {
            bool onlyInstance;
            _mutex = new Mutex(true, "Local\\" + InstanceName, out onlyInstance);
            return onlyInstance;
        }

        public static void ShowFirstInstance()
        {
            WinApi.PostMessage((IntPtr)WinApi.HWND_BROADCAST, WM_SHOWFIRSTINSTANCE, IntPtr.Zero, IntPtr.Zero);
        }

        public static void Stop()
        {
            _mutex.ReleaseMutex();
        }
    }
}
