/*
 * Reads, writes and deletes values under HKEY_LOCAL_MACHINE, and reports each outcome as a bool
 * instead of letting registry exceptions escape. Every read goes through the private object
 * overload, which can open the 32-bit registry view. The bool, int and string overloads convert
 * that overload's result, and the overloads without a view flag pass false. Writes and deletions
 * work on the process's default LocalMachine view, and writing there usually needs administrator
 * rights.
 */
using System;
using Microsoft.Win32;

namespace Garranix.Classes
{
    public static class RegistryAccess // ReSharper disable once InconsistentNaming
    {
        public static bool SetRegistryValue(string sSubKey, string sName, object sValue)
        {
            try
            {
                // CreateSubKey opens the key if it exists and otherwise creates it along with any
                // missing parent keys, so a new path is created rather than rejected.
                using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(sSubKey))
                {
                    if (key == null) return false;
                    // With no kind given, SetValue stores an int as a DWORD and a string as
                    // REG_SZ, and other types as the text of their ToString; a bool true is stored
                    // as "True", which the bool reader turns back into true.
                    key.SetValue(sName, sValue);
                    return true;
                }
            }

            catch (Exception)
            {
                return false;

            }
        }

        public static bool GetRegistryValue(string sSubKey, string sName, out bool result, bool bForceWow64)
        {
            object resultObj;

            var bRet = GetRegistryValue(sSubKey, sName, out resultObj, bForceWow64);
            // Runs even when the read failed. A missing value yields false because
            // Convert.ToBoolean(null) is false. A stored string other than True or False, such as
            // "1", gives false and a failed read.
            try
            {
                result = Convert.ToBoolean(resultObj);
            }
            catch (FormatException)
            {
                result = false;
                return false;
            }

            return bRet;
        }

        public static bool GetRegistryValue(string sSubKey, string sName, out int result, bool bForceWow64)
        {
            // -1 is also the result on a failed read, so only the returned bool separates a stored
            // -1 from a missing value.
            result = -1;
            object resultObj;
            var bRet = GetRegistryValue(sSubKey, sName, out resultObj, bForceWow64);
            if (bRet)
                result = Convert.ToInt32(resultObj);
            return bRet;
        }

        public static bool GetRegistryValue(string sSubKey, string sName, out string result, bool bForceWow64)
        {
            result = "";
            object resultObj;
            var bRet = GetRegistryValue(sSubKey, sName, out resultObj, bForceWow64);
            if (bRet)
                result = Convert.ToString(resultObj);
            return bRet;
        }

        private static bool GetRegistryValue(string sSubKey, string sName, out object result, bool bForceWow64)
        {
            result = null;

            try
            {
                RegistryKey localKey = null;

                // Registry32 reads the 32-bit view even from a 64-bit process; with false,
                // Registry.LocalMachine follows the bitness of the running process.
                if (bForceWow64)
                    localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                else
                    localKey = Microsoft.Win32.Registry.LocalMachine;

                using (RegistryKey key = localKey.OpenSubKey(sSubKey))
                {
                    // A missing key and a missing value both return false and leave result null.
                    if (key == null) return false;
                    var keyVal = key.GetValue(sName);
                    if (keyVal == null) return false;
                    result = keyVal;
                    return true;
                }
            }

            catch (Exception)
            {
                return false;
            }
        }

        public static bool GetRegistryValue(string sSubKey, string sName, out bool result)
        {
            return GetRegistryValue(sSubKey, sName, out result, false);
        }

        public static bool GetRegistryValue(string sSubKey, string sName, out int result)
        {
            return GetRegistryValue(sSubKey, sName, out result, false);
        }

        public static bool GetRegistryValue(string sSubKey, string sName, out string result)
        {
            return GetRegistryValue(sSubKey, sName, out result, false);
        }

        public static bool GetRegistryValue(string sSubKey, string sName, out object result)
        {
            return GetRegistryValue(sSubKey, sName, out result, false);
        }

        public static bool RemoveRegistryValue(string sSubKey, string sName)
        {
            try
            {
                // The key is opened writable because DeleteValue needs write access.
                using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(sSubKey, true))
                {
                    // A missing key counts as success, since there is no value to remove.
                    if (key == null) return true;
                    // DeleteValue throws when the name is absent, so removing a value the existing
                    // key doesn't hold ends in the catch and returns false.
                    key.DeleteValue(sName);
                    return true;
                }
            }

            catch (Exception)
            {
                return false;

            }
        }

        public static bool RemoveRegistryKey(string sSubKey)
        {
            try
            {
                // The using only tests whether the key exists, and it closes the handle before the
                // deletion below.
                using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(sSubKey, true))
                    if (key == null) return true;
                // DeleteSubKey throws when the key still has subkeys, so only a leaf key is
                // removed, and otherwise the call returns false.
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKey(sSubKey);
                return true;
            }

            catch (Exception)
            {
                return false;

            }
        }

    }
}
