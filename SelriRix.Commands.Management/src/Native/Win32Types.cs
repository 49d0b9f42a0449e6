/*
 * Native-layout structure and flag enums passed to the Win32 declarations: one privilege record
 * for token adjustment, and the flag sets for ExitWindowsEx, SetDisplayConfig and
 * SetThreadExecutionState.
 */
using System;
using System.Runtime.InteropServices;

namespace SelriRix.Commands.Management.Native
{
    /// <summary>
    /// Pack = 1 puts the 8-byte Luid right after PrivilegeCount at offset 4, for 16 bytes in all,
    /// which is the layout of a privilege list with one entry; default packing would move Luid to
    /// offset 8.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TOKEN_PRIVILEGES
    {
        public int PrivilegeCount;
        public long Luid;
        public int Attributes;
    }

    // ExitWindowsEx uFlags
    [Flags]
    public enum ExitWindows : uint
    {
        /// <summary>
        /// LogOff is 0, so it means no other flag is set, and HasFlag(LogOff) is true for every
        /// value.
        /// </summary>
        LogOff = 0x00,
        ShutDown = 0x01,
        Reboot = 0x02,
        Force = 0x04,
        PowerOff = 0x08,
        ForceIfHung = 0x10
    }

    // ExitWindowsEx dwReason
    [Flags]
    public enum ShutdownReason : uint
    {
        /// <summary>
        /// MajorOther and MinorOther are both 0, so adding either to a reason changes nothing.
        /// </summary>
        MajorOther = 0x00000000,
        MinorOther = 0x00000000,
        FlagUserDefined = 0x40000000,
        FlagPlanned = 0x80000000
    }

    // SetDisplayConfig flags
    [Flags]
    public enum SetDisplayConfigFlags : uint
    {
        TopologyInternal = 0x00000001,
        TopologyClone = 0x00000002,
        TopologyExtend = 0x00000004,
        TopologyExternal = 0x00000008,
        Apply = 0x00000080
    }

    // SetThreadExecutionState flags
    [Flags]
    public enum ExecutionState : uint
    {
        SystemRequired = 0x00000001,
        DisplayRequired = 0x00000002,
        Continuous = 0x80000000
    }
}
