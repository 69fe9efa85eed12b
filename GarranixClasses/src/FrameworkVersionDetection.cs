using System;
using Microsoft.Win32;

namespace Garranix.Classes
{
    /// <summary>
    /// Installed .NET Framework versions, from the registry's NET Framework Setup\NDP keys.
    /// </summary>
    public static class FrameworkVersionDetection
    {
        private const string RegKeyNdp = @"SOFTWARE\Microsoft\NET Framework Setup\NDP";

        /// <summary>
        /// The installed framework with the major and minor of version, with its service pack;
        /// null when it is not installed.
        /// </summary>
        public static NetVersion GetVersion(Version version)
        {
            using (RegistryKey ndpKey = Registry.LocalMachine.OpenSubKey(RegKeyNdp))
            {
                if (ndpKey == null) return null;
                foreach (string sSubKey in ndpKey.GetSubKeyNames())
                {
                    if (!sSubKey.StartsWith("v")) continue;
                    // Version 4 keeps its values in the Full and Client profile subkeys.
                    using (RegistryKey key = ndpKey.OpenSubKey(sSubKey))
                    using (RegistryKey fullKey = key.OpenSubKey("Full"))
                    using (RegistryKey clientKey = key.OpenSubKey("Client"))
                    {
                        NetVersion netVersion = ReadVersion(key, "", version) ??
                                                ReadVersion(fullKey, "Full", version) ??
                                                ReadVersion(clientKey, "Client", version);
                        if (netVersion != null) return netVersion;
                    }
                }
            }
            return null;
        }

        private static NetVersion ReadVersion(RegistryKey key, string sEdition, Version version)
        {
            Version installed;
            if (key == null || Convert.ToString(key.GetValue("Install")).ToInt() != 1 ||
                !Version.TryParse(Convert.ToString(key.GetValue("Version")), out installed))
                return null;
            var netVersion = new NetVersion(installed, Convert.ToString(key.GetValue("SP")).ToInt(), sEdition);
            return netVersion.CompareMajorMinor(version) ? netVersion : null;
        }
    }
}
