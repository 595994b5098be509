/*
 * Finds the viewer's windows through user32 and brings them to the front. The viewer,
 * lannofenviewer.exe, runs with -pipeName=<jid>; while it asks for the passcode, its window is
 * owned by this program's ConnectingWindow, whose handle it asked for ("getWindow"). Each method
 * returns whether it found a window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;

namespace TalroLin
{
    public static class VncWindowHelper
    {
        private const int SwRestore = 9;
        private const uint GwOwner = 4;

        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc callback, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int command);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern IntPtr GetWindow(IntPtr hWnd, uint command);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        public static bool BringWindowToFront(IntPtr handle)
        {
            if (!IsWindow(handle)) return false;
            if (IsIconic(handle)) ShowWindow(handle, SwRestore);
            SetForegroundWindow(handle);
            return true;
        }

        public static bool BringViewerToFrontByJid(string jid)
        {
            var viewers = ViewerProcessIds("-pipeName=" + jid);
            return BringFirstToFront(hWnd => viewers.Contains(ProcessOf(hWnd)));
        }

        public static bool BringAuthToFrontBySearch()
        {
            var viewers = ViewerProcessIds(null);
            var self = (uint)Process.GetCurrentProcess().Id;
            return BringFirstToFront(hWnd => viewers.Contains(ProcessOf(hWnd)) &&
                                             GetWindow(hWnd, GwOwner) != IntPtr.Zero &&
                                             ProcessOf(GetWindow(hWnd, GwOwner)) == self);
        }

        private static uint ProcessOf(IntPtr hWnd)
        {
            GetWindowThreadProcessId(hWnd, out var processId);
            return processId;
        }

        /// <summary>
        /// Brings the first visible top-level window that matches to the front.
        /// </summary>
        private static bool BringFirstToFront(Func<IntPtr, bool> matches)
        {
            var found = IntPtr.Zero;
            EnumWindows((hWnd, lParam) =>
            {
                if (!IsWindowVisible(hWnd) || !matches(hWnd)) return true;
                found = hWnd;
                return false;
            }, IntPtr.Zero);
            return found != IntPtr.Zero && BringWindowToFront(found);
        }

        /// <summary>
        /// The viewer processes, those started with the given argument when it is not null. Another
        /// process's command line can only be read through WMI.
        /// </summary>
        private static HashSet<uint> ViewerProcessIds(string argument)
        {
            var ids = new HashSet<uint>();
            using (var searcher = new ManagementObjectSearcher(
                       "SELECT ProcessId, CommandLine FROM Win32_Process WHERE Name = 'lannofenviewer.exe'"))
            {
                foreach (var process in searcher.Get())
                {
                    var commandLine = (string)process["CommandLine"] ?? "";
                    if (argument == null || commandLine.Split(' ').Contains(argument))
                        ids.Add((uint)process["ProcessId"]);
                }
            }
            return ids;
        }
    }
}
