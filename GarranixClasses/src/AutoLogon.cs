/*
 * Gets and sets the automatic logon settings held as values under the winlogon key, going through
 * RegistryAccess for every read and write. Each property touches exactly one value and none
 * depends on another, so they can be used in any order.
 */
using Microsoft.Win32;

namespace Garranix.Classes
{
    /// <summary>
    /// Reads and writes the Windows automatic logon settings.
    /// </summary>
    public static class AutoLogon
    {
        /// <summary>
        /// True only when the read succeeds and yields the integer 1; a missing value or any other
        /// number reads as false. Setting writes the text "1" or "0", not an integer.
        /// </summary>
        public static bool Enabled
        {
            get
            {
                int data;
		        return (RegistryAccess.GetRegistryValue(@"Software\Microsoft\Windows NT\CurrentVersion\winlogon", "AutoAdminLogon", out data)
		                && data == 1);
            }
            set
            {
		        string data = (value ? "1" : "0");
		        RegistryAccess.SetRegistryValue(@"Software\Microsoft\Windows NT\CurrentVersion\winlogon", "AutoAdminLogon", data);
            }
        }

        public static string Username
        {
            // Returns an empty string, never null, when the value can't be read, so to a caller an
            // absent value looks the same as an empty one.
            get
            {
                string data;
                if (RegistryAccess.GetRegistryValue(@"Software\Microsoft\Windows NT\CurrentVersion\winlogon", "DefaultUserName", out data))
                {
                    return data;
                }
                return "";
            }
            set
            {
                RegistryAccess.SetRegistryValue(@"Software\Microsoft\Windows NT\CurrentVersion\winlogon", "DefaultUserName", value);
            }
        }

        /// <summary>
        /// Reads and writes DefaultPassword with the same empty-string fallback as Username.
        /// </summary>
        public static string Password
        {
            get
            {
                string data;
                if (RegistryAccess.GetRegistryValue(@"Software\Microsoft\Windows NT\CurrentVersion\winlogon", "DefaultPassword", out data))
                {
                    return data;
                }
                return "";
            }
            set
            {
                RegistryAccess.SetRegistryValue(@"Software\Microsoft\Windows NT\CurrentVersion\winlogon", "DefaultPassword", value);
            }
        }

        public static string Domain
        {
            get
            {
                string data;
                if (RegistryAccess.GetRegistryValue(@"Software\Microsoft\Windows NT\CurrentVersion\winlogon", "DefaultDomainName", out data))
                {
                    return data;
                }
                return "";
            }
            set
            {
                RegistryAccess.SetRegistryValue(@"Software\Microsoft\Windows NT\CurrentVersion\winlogon", "DefaultDomainName", value);
            }
        }
    }
}
