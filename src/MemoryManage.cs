/*
 * Frees memory after picture work: a full collection, then pending finalizers, then a request to
 * Windows to trim the process's working set.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace CartoonizePainter
{
    public static class MemoryManage
    {
        [DllImport("kernel32.dll")]
        private static extern bool SetProcessWorkingSetSize(IntPtr process, int minimumWorkingSetSize, int maximumWorkingSetSize);

        /// <summary>
        /// Releases memory after a picture is loaded or changed.
        /// </summary>
        public static void minimizeMemory()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // Passing -1 for both sizes asks Windows to remove as many pages as it can.
            SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
        }
    }
}
