using System;
using System.Security;
using Microsoft.Win32.SafeHandles;

#pragma warning disable 1591

namespace clsReadReg64FromApp32
{
    /// <summary>
    /// Provides access to some important registry hive root keys.
    /// </summary>
    public static class RegHive
    {
        /// <summary>
        /// Corresponds to <c>HKEY_LOCAL_MACHINE</c>.
        /// </summary>
        public static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);

        /// <summary>
        /// Corresponds to <c>HKEY_CURRENT_USER</c>.
        /// </summary>
        public static UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001u);
    }
}
