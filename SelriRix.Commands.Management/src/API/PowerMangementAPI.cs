/*
 * Wraps Win32 calls that lock the workstation, end the session, shut down, reboot, power off,
 * suspend or hibernate the machine. Each method except LockComputer first enables the shutdown
 * privilege on the process token through EnableShutdownPrivilage. It then turns the Force value
 * into ExitWindowsEx flags or into the force argument of SetSystemPowerState. Suspend and
 * Hibernate first check that the system allows that state and return without action if it does
 * not. Only LockComputer hands a native result back to the caller.
 */
using System;
using SelriRix.Commands.Management.Native;
using SelriRix.Commands.Management.Share;

namespace SelriRix.Commands.Management.API
{
    public class PowerMangementAPI
    {
        public bool LockComputer()
        {
            // No token privilege is adjusted before locking; the native success flag is returned
            // as is.
            return Win32.LockWorkStation();
        }

        public void LogOff(Force force)
        {
            EnableShutdownPrivilage();

            // Force.Force and Force.ForceIfHung each pass their own ExitWindows flag, and any
            // other value passes a plain log-off; every call gives a planned shutdown reason.
            if (force == Force.Force)
            {
                Win32.ExitWindowsEx(ExitWindows.Force, ShutdownReason.FlagPlanned);
            }
            else if (force == Force.ForceIfHung)
            {
                Win32.ExitWindowsEx(ExitWindows.ForceIfHung, ShutdownReason.FlagPlanned);
            }
            else
            {
                Win32.ExitWindowsEx(ExitWindows.LogOff, ShutdownReason.FlagPlanned);
            }
        }

        public void Shutdown(Force force)
        {
            EnableShutdownPrivilage();

            if (force == Force.Force)
            {
                // The action flag and the force flag are combined with a bitwise OR, so one call
                // sets both what happens and how running processes are handled.
                Win32.ExitWindowsEx(ExitWindows.ShutDown | ExitWindows.Force, ShutdownReason.FlagPlanned);
            }
            else if (force == Force.ForceIfHung)
            {
                Win32.ExitWindowsEx(ExitWindows.ShutDown | ExitWindows.ForceIfHung, ShutdownReason.FlagPlanned);
            }
            else
            {

                Win32.ExitWindowsEx(ExitWindows.ShutDown, ShutdownReason.FlagPlanned);
            }
        }

        public void Reboot(Force force)
        {
            EnableShutdownPrivilage();

            if (force == Force.Force)
            {
                Win32.ExitWindowsEx(ExitWindows.Reboot | ExitWindows.Force, ShutdownReason.FlagPlanned);
            }
            else if (force == Force.ForceIfHung)
            {
                Win32.ExitWindowsEx(ExitWindows.Reboot | ExitWindows.ForceIfHung, ShutdownReason.FlagPlanned);
            }
            else
            {
                Win32.ExitWindowsEx(ExitWindows.Reboot, ShutdownReason.FlagPlanned);
            }

        }


        public void PowerOff(Force force)
        {
            EnableShutdownPrivilage();

            if (force == Force.Force)
            {
                Win32.ExitWindowsEx(ExitWindows.Force | ExitWindows.PowerOff, ShutdownReason.FlagPlanned);
            }
            else if (force == Force.ForceIfHung)
            {
                Win32.ExitWindowsEx(ExitWindows.PowerOff | ExitWindows.ForceIfHung, ShutdownReason.FlagPlanned);
            }
            else
            {
                Win32.ExitWindowsEx(ExitWindows.PowerOff, ShutdownReason.FlagPlanned);
            }
        }


        public void Suspend(Force force)
        {
            if (Win32.IsPwrSuspendAllowed() == false)
                return;

            EnableShutdownPrivilage();

            // Force.Force and Force.ForceIfHung both become a forced suspend here, because
            // SetSystemPowerState takes only a true or false force argument; the first argument
            // true selects suspend.
            if (force != Force.No)
            {
                Win32.SetSystemPowerState(true, true);
            }
            else
            {
                Win32.SetSystemPowerState(true, false);
            }
        }


        public void Hibernate(Force force)
        {
            if (Win32.IsPwrHibernateAllowed() == false)
                return;

            EnableShutdownPrivilage();

            // A first argument of false selects hibernate instead of suspend; as in Suspend, any
            // value other than Force.No forces it.
            if (force != Force.No)
            {
                Win32.SetSystemPowerState(false, true);
            }
            else
            {
                Win32.SetSystemPowerState(false, false);
            }
        }

        #region PRIVATE METHODS
        /// <summary>
        /// Enables SeShutdownPrivilege on the current process token so that the later power calls
        /// are allowed. Returns false if the token cannot be opened or the privilege name cannot be
        /// looked up.
        /// </summary>
        private bool EnableShutdownPrivilage()
        {
            const int SE_PRIVILEGE_ENABLED = 2;
            const int TOKEN_QUERY = 0x00000008;
            const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
            const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";

            TOKEN_PRIVILEGES tp;
            IntPtr hproc = Win32.GetCurrentProcess();
            IntPtr htok = IntPtr.Zero;
            // The token is opened for both query and privilege adjustment, so the access mask is
            // 0x20 | 0x08 = 0x28.
            bool retVal = Win32.OpenProcessToken(hproc, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref htok);
            if (retVal == false)
                return false;

            // A single privilege entry is passed and marked enabled; its LUID is filled in by the
            // lookup below.
            tp.PrivilegeCount = 1;
            tp.Luid = 0;
            tp.Attributes = SE_PRIVILEGE_ENABLED;

            retVal = Win32.LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, ref tp.Luid);
            if (retVal == false)
            {
                // The token handle is closed on this early return as well as on the normal path.
                Win32.CloseHandle(htok);
                return false;
            }

            // The previous state is not requested, so the privilege stays enabled for the life of
            // the process; closing the token handle does not undo it.
            retVal = Win32.AdjustTokenPrivileges(htok, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero);
            Win32.CloseHandle(htok);
            return retVal;
        }
        #endregion
    }
}
