/*
 * Bit flags for the allowed connection kinds. Each combined member is an OR of the single bits:
 * for example, ProfileAndAttach 0x0005 = Profile 0x0001 | LowLevel 0x0004, and All 0x0007 sets all
 * three bits.
 */
using System;

namespace UiPath.Terminal.Enums
{
    [Flags]
    public enum AllowedConnectionType
    {
        None = 0,
        Profile = 0x0001,
        Host = 0x0002,
        LowLevel = 0x0004,
        ProfileAndHost = 0x0003,
        ProfileAndAttach = 0x0005,
        HostAndAttach = 0x0006,
        All = 0x0007
    }
}
