/*
 * Defines sequential layouts for passing a power request context to native code, either with one
 * reason string or with detailed reason fields, plus an enum of power request kinds.
 */
using System;
using System.Runtime.InteropServices;

namespace Launcher.Manager
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct POWER_REQUEST_CONTEXT
    {
        public uint Version;
        public uint Flags;
        /// <summary>
        /// Marshalled as a pointer to a null-terminated UTF-16 string.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string SimpleReasonString;
    }    
    
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct POWER_REQUEST_CONTEXT_DETAILED
    {
        public uint Version;
        public uint Flags;
        public PowerRequestContextDetailedInformation DetailedInformation;
    }

    struct PowerRequestContextDetailedInformation
    {
        public IntPtr LocalizedReasonModule;
        public uint LocalizedReasonId;
        public uint ReasonStringCount;
        public IntPtr ReasonStrings;
    }
    enum PowerRequestType
    {
        /// <summary>
        /// Members take implicit values 0 to 3 in declaration order, so reordering them changes
        /// their numbers.
        /// </summary>
        PowerRequestDisplayRequired,
        PowerRequestSystemRequired,
        PowerRequestAwayModeRequired,
        PowerRequestMaximum
    }
}
