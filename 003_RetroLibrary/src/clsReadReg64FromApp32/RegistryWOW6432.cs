using System;
using Microsoft.Win32;

namespace clsReadReg64FromApp32
{
    /// <summary>
    /// Reads values from the 64-bit view of the registry, also from a 32-bit process.
    /// </summary>
    public static class RegistryWOW6432
    {
        /// <summary>
        /// The value of valueName under subKey of the hive (a RegHive value), or null when the key
        /// or the value does not exist.
        /// </summary>
        public static string getRegKeyVal(UIntPtr hive, string subKey, string valueName)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey((RegistryHive)(int)hive.ToUInt32(), RegistryView.Registry64))
            using (RegistryKey key = baseKey.OpenSubKey(subKey))
            {
                object value = key == null ? null : key.GetValue(valueName);
                return value == null ? null : value.ToString();
            }
        }
    }
}
