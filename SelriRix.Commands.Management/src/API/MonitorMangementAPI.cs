/*
 * Turns the local monitors on, off or to low power and switches the display topology; each public
 * method passes one fixed value to one of two private helpers. Power changes go out as a broadcast
 * WM_SYSCOMMAND message carrying SC_MONITORPOWER, and topology changes call SetDisplayConfig with
 * no path or mode arrays, so Windows applies one of its preset topologies. Neither helper looks at
 * the result of its Win32 call.
 */
using System;
using SelriRix.Commands.Management.Native;

namespace SelriRix.Commands.Management.API
{
    /// <summary>
    /// Wraps Win32 calls that change the monitor power state and the display topology of the
    /// local machine.
    /// </summary>
    public class MonitorMangementAPI
    {
        public void MonitorOn()
        {
            SetMonitorPower(Win32.MONITOR_ON);
        }

        public void MonitorOff()
        {
            SetMonitorPower(Win32.MONITOR_OFF);
        }

        public void MonitorLowPower()
        {
            SetMonitorPower(Win32.MONITOR_LOWPOWER);
        }

        public void Duplicate()
        {
            SetTopology(SetDisplayConfigFlags.TopologyClone);
        }

        public void Extend()
        {
            SetTopology(SetDisplayConfigFlags.TopologyExtend);
        }

        public void Internal()
        {
            SetTopology(SetDisplayConfigFlags.TopologyInternal);
        }

        public void External()
        {
            SetTopology(SetDisplayConfigFlags.TopologyExternal);
        }

        #region PRIVATE METHODS
        private void SetMonitorPower(int state)
        {
            // The command code travels in wParam and the requested state in lParam, for example
            // lParam 2 for off or -1 for on.
            Win32.SendMessage(Win32.HWND_BROADCAST, Win32.WM_SYSCOMMAND, new IntPtr(Win32.SC_MONITORPOWER), new IntPtr(state));
        }

        private void SetTopology(SetDisplayConfigFlags topology)
        {
            // Apply is OR'd in so the topology is applied rather than only validated; Extend, for
            // example, passes 0x04 | 0x80 = 0x84.
            Win32.SetDisplayConfig(0, IntPtr.Zero, 0, IntPtr.Zero, topology | SetDisplayConfigFlags.Apply);
        }
        #endregion
    }
}
