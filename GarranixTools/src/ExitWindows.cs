using System;
using System.Runtime.InteropServices;

namespace Garranix.Tools
{
    #region Enumerations
    [Flags]
    public enum ShutdownReason : uint
    {
        // Microsoft major reasons.            
        MajorSoftware = 0x00030000,
        // Flags that end up in the event log code.            
        MinorUpgrade = 0x00000003,
        /// <summary>
        /// 0x80000000 needs the uint base type, since it does not fit in int.
        /// </summary>
        FlagPlanned = 0x80000000,
    }
    #endregion

    #region Enumerations
    [Flags]
    public enum ExitWindows : uint
    {
        // ONE of the following four:
        LogOff = 0x00,
        ShutDown = 0x01,
        Reboot = 0x02,
        PowerOff = 0x08,

        // plus AT MOST ONE of the following two:
        Force = 0x04,
        ForceIfHung = 0x10,
    }
    #endregion

    /// <summary>
    /// Pack = 1 puts Luid right after the 4-byte count with no padding, giving 16 bytes for a
    /// single privilege entry.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TOKEN_PRIVILEGES
    {
        public int PrivilegeCount;
        public long Luid;
        public int Attributes;
    }
}
