using System;


namespace clsReadReg64FromApp32
{
    /// <summary>
    /// Root key handles for native registry calls that take an HKEY.
    /// </summary>
    public static class RegHive
    {    //Declaring our HKEY_LOCAL_MACHINE and HKEY_CURRENT_USER generic variables
        public static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
        public static UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001u);
    }
}
