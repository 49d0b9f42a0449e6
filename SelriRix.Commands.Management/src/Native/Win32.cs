/*
 * Declares the Win32 entry points the management commands call in user32, powrprof, kernel32 and
 * advapi32, along with the constants for the monitor power message. Declarations marked
 * SetLastError = true keep the Win32 error code, so callers can read it through
 * Marshal.GetLastWin32Error after a false or zero result. OpenProcessToken, LookupPrivilegeValue
 * and AdjustTokenPrivileges are the Windows calls that, together with GetCurrentProcess, enable a
 * privilege on the current process token. The waitable timer functions work as a set: create a
 * timer, arm it, wait on it, then cancel it and close its handle.
 */
using System;
using System.Runtime.InteropServices;

namespace SelriRix.Commands.Management.Native
{
    /// <summary>
    /// Win32 declarations for the power, monitor and wake timer functions.
    /// Under Mono the DLL names are mapped to the native stand-in by SelriRix.Commands.Management.dll.config.
    /// </summary>
    public static class Win32
    {
        #region user32
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool LockWorkStation();

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool ExitWindowsEx(ExitWindows uFlags, ShutdownReason dwReason);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern int SetDisplayConfig(uint numPathArrayElements, IntPtr pathArray, uint numModeInfoArrayElements, IntPtr modeInfoArray, SetDisplayConfigFlags flags);
        #endregion

        #region powrprof
        /// <summary>
        /// The U1 return marshalling reads a one-byte BOOLEAN, which is what these powrprof
        /// functions return, rather than the four-byte BOOL that bool is marshalled as by default.
        /// </summary>
        [DllImport("powrprof.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool IsPwrSuspendAllowed();

        [DllImport("powrprof.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool IsPwrHibernateAllowed();
        #endregion

        #region kernel32
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool SetSystemPowerState(bool fSuspend, bool fForce);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr CreateWaitableTimer(IntPtr lpTimerAttributes, bool bManualReset, string lpTimerName);

        /// <summary>
        /// pDueTime is in 100-nanosecond units; a negative value counts from now and a positive one
        /// is an absolute FILETIME. fResume true asks Windows to wake a suspended system when the
        /// timer fires.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool SetWaitableTimer(IntPtr hTimer, [In] ref long pDueTime, int lPeriod, IntPtr pfnCompletionRoutine, IntPtr lpArgToCompletionRoutine, bool fResume);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CancelWaitableTimer(IntPtr hTimer);

        /// <summary>
        /// A return of WAIT_OBJECT_0 means the handle was signalled; a timeout or failure gives a
        /// different value.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Returns the previous execution state, or 0 when the call fails.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern ExecutionState SetThreadExecutionState(ExecutionState esFlags);
        #endregion

        #region advapi32
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool LookupPrivilegeValue(string host, string name, ref long pluid);

        /// <summary>
        /// len is the size of newst in bytes; passing IntPtr.Zero for prev and relen means the
        /// previous privilege state is not returned.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool AdjustTokenPrivileges(IntPtr htok, bool disall, ref TOKEN_PRIVILEGES newst, int len, IntPtr prev, IntPtr relen);
        #endregion

        #region constants
        /// <summary>
        /// 0xFFFF is the handle that sends the message to every top-level window, not to one
        /// window.
        /// </summary>
        public static readonly IntPtr HWND_BROADCAST = new IntPtr(0xFFFF);
        public const uint WM_SYSCOMMAND = 0x0112;
        public const int SC_MONITORPOWER = 0xF170;
        // SC_MONITORPOWER lParam values
        public const int MONITOR_ON = -1;
        /// <summary>
        /// Low power and off are the positive SC_MONITORPOWER values; on is -1.
        /// </summary>
        public const int MONITOR_LOWPOWER = 1;
        public const int MONITOR_OFF = 2;

        /// <summary>
        /// WaitForSingleObject returns this value when the waited-on object is signalled.
        /// </summary>
        public const uint WAIT_OBJECT_0 = 0;
        #endregion
    }
}
