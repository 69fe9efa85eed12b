using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Garranix.Classes;
using Microsoft.Win32;

namespace Garranix.Tools
{
    /// <summary>
    /// One Windows Installer product of this machine, as registered under
    /// HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{GUID}. 64-bit and 32-bit products
    /// are registered in different registry views, so both views are read.
    /// </summary>
    public class TORLADORInstallInfo
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Product code as the key is named, braces included, e.g. {12345678-1234-1234-1234-123456789ABC}.
        /// </summary>
        public string Guid { get; set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// DisplayVersion of the product, 0.0.0.0 when it is missing or cannot be parsed.
        /// </summary>
        public Version Version { get; set; }

        public string InstallLocation { get; set; }

        public string InstallSource { get; set; }

        /// <summary>
        /// The date as the registry holds it, normally yyyyMMdd.
        /// </summary>
        public string InstallDate { get; set; }

        #region Static Methods

        /// <summary>
        /// Lists the installed MSI products: every Uninstall subkey named by a GUID, from the
        /// 64-bit view first and then from the 32-bit (WOW6432Node) view. A product code found in
        /// both views is listed once. On a 32-bit system both views are the same key.
        /// </summary>
        /// <returns>The installed products, an empty list when none can be read.</returns>
        public static List<TORLADORInstallInfo> GetMsiInstalledProducts()
        {
            List<TORLADORInstallInfo> result = new List<TORLADORInstallInfo>();

            foreach (RegistryView view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                try
                {
                    using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                    using (RegistryKey uninstallKey = baseKey.OpenSubKey(UninstallKey))
                    {
                        if (uninstallKey == null)
                            continue;

                        foreach (string sKeyName in uninstallKey.GetSubKeyNames())
                        {
                            System.Guid productCode;
                            // Only product codes name their key {GUID}; other programs use any name.
                            if (!sKeyName.StartsWith("{") || !System.Guid.TryParse(sKeyName, out productCode))
                                continue;

                            if (result.Any(info => string.Equals(info.Guid, sKeyName, StringComparison.OrdinalIgnoreCase)))
                                continue;

                            using (RegistryKey productKey = uninstallKey.OpenSubKey(sKeyName))
                            {
                                if (productKey != null)
                                    result.Add(FromRegistryKey(sKeyName, productKey));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    TheLog.WriteLine(LogType.Warning, "Reading the installed products ({0}) failed: {1}", view, ex.Message);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the version of the installed Windows Installer, the file version of msi.dll in the
        /// system folder.
        /// </summary>
        /// <returns>The version, or null when msi.dll is not found or cannot be read.</returns>
        public static Version GetMsiVersion()
        {
            try
            {
                // An empty system folder (no Windows) would make the path relative to the
                // current directory.
                string sSystemDir = Environment.SystemDirectory;
                if (string.IsNullOrEmpty(sSystemDir))
                    return null;

                string sMsiDll = Path.Combine(sSystemDir, "msi.dll");
                if (!File.Exists(sMsiDll))
                    return null;

                FileVersionInfo info = FileVersionInfo.GetVersionInfo(sMsiDll);
                return new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(LogType.Warning, "Reading the Windows Installer version failed: {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Shows the installed MSI products, sorted by name, in a log window and waits until it is
        /// closed.
        /// </summary>
        public static void ShowMsiInstalledProducts()
        {
            TheLog.WriteLine("Showing the installed MSI products");

            List<string> lines = new List<string>();
            foreach (TORLADORInstallInfo info in GetMsiInstalledProducts().OrderBy(info => info.DisplayName ?? string.Empty))
            {
                lines.Add(string.Format("{0,-38} {1,-16} {2,-8} {3}", info.Guid, info.Version, info.InstallDate, info.DisplayName));
                if (!string.IsNullOrEmpty(info.InstallLocation))
                    lines.Add("\tLocation : " + info.InstallLocation);
                if (!string.IsNullOrEmpty(info.InstallSource))
                    lines.Add("\tSource   : " + info.InstallSource);
            }

            if (lines.Count == 0)
                lines.Add("No installed MSI products found.");

            using (FrmLog frmLog = new FrmLog(lines.ToArray()))
            {
                frmLog.Text = "Installed MSI products";
                frmLog.ShowDialog();
            }
        }

        /// <summary>
        /// Reads one product from its Uninstall key.
        /// </summary>
        private static TORLADORInstallInfo FromRegistryKey(string sGuid, RegistryKey key)
        {
            Version version;
            string sVersion = key.GetValue("DisplayVersion") as string;
            if (string.IsNullOrEmpty(sVersion) || !Version.TryParse(sVersion.Trim(), out version))
                version = new Version(0, 0, 0, 0);

            return new TORLADORInstallInfo
                       {
                           Guid = sGuid,
                           DisplayName = key.GetValue("DisplayName") as string,
                           Version = version,
                           InstallLocation = key.GetValue("InstallLocation") as string,
                           InstallSource = key.GetValue("InstallSource") as string,
                           InstallDate = key.GetValue("InstallDate") as string
                       };
        }

        #endregion
    }
}
