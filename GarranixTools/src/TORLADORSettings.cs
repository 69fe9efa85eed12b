/*
 * Keeps updater state in the registry through RegistryAccess. Four properties read and write named
 * values under one fixed key, and each falls back to -1 or false when a read fails. Two methods
 * look up or delete a per-configuration override path, keyed by the configuration file's base
 * name.
 */
using System;
using System.IO;

namespace Garranix.Tools
{
	public static class TORLADORSettings
	{
		/// <summary>Index of the current language, -1 when not set.</summary>
		public static int CurrentLanguage
		{
			get
			{
				int iValue;

				// Any failed read maps to -1, so callers can tell an unset value from a stored 0.
				if (Classes.RegistryAccess.GetRegistryValue("SOFTWARE\\Garranix\\SoftwareUpdater\\", "CurrentLanguage", out iValue))
					return iValue;
				else
					return -1;
			}

			set
			{
				Classes.RegistryAccess.SetRegistryValue("SOFTWARE\\Garranix\\SoftwareUpdater\\", "CurrentLanguage", value);
			}
		}

		public static int LogonState
		{
			get
			{
				int iValue;

				if (Classes.RegistryAccess.GetRegistryValue("SOFTWARE\\Garranix\\SoftwareUpdater\\", "LogonState", out iValue))
					return iValue;
				else
					return -1;
			}

			set
			{
				Classes.RegistryAccess.SetRegistryValue("SOFTWARE\\Garranix\\SoftwareUpdater\\", "LogonState", value);
			}
		}

		public static int LastPackage
		{
			get
			{
				int iValue;

				if (Classes.RegistryAccess.GetRegistryValue("SOFTWARE\\Garranix\\SoftwareUpdater\\", "LastPackage", out iValue))
					return iValue;
				else
					return -1;
			}

			set
			{
				Classes.RegistryAccess.SetRegistryValue("SOFTWARE\\Garranix\\SoftwareUpdater\\", "LastPackage", value);
			}
		}

		public static bool ReturnFromStartup
		{
			get
			{
				bool bValue;

				// The stored value name is FromRunOnce, not the property name, and a failed read
				// gives false.
				if (Classes.RegistryAccess.GetRegistryValue("SOFTWARE\\Garranix\\SoftwareUpdater\\", "FromRunOnce", out bValue))
					return bValue;
				else
					return false;
			}

			set
			{
				Classes.RegistryAccess.SetRegistryValue("SOFTWARE\\Garranix\\SoftwareUpdater\\", "FromRunOnce", value);
			}
		}

		public static void CheckPackageOverride(ref string confFile)
		{
			// For example, C:\conf\pkg.xml yields the key pkg. Only the base name is used, so
			// same-named files in different folders share one override entry.
			string sKey = Path.GetFileNameWithoutExtension(Path.GetFileName(confFile));

			Classes.TheLog.WriteLine("Checking package override for:  " + sKey);

			string sPath;

			if (Classes.RegistryAccess.GetRegistryValue("SOFTWARE\\Garranix\\SoftwareUpdater\\Overwrites", sKey, out sPath))
			{
				// An override is used only if it names an existing file. Otherwise confFile stays
				// unchanged, and when a value was found but rejected, nothing is logged.
				if (!String.IsNullOrEmpty(sPath) && File.Exists(sPath))
				{
					confFile = sPath;

					Classes.TheLog.WriteLine("Overwrite found, using config file:  " + sPath);

					return;
				}
			}
			else
			{
				Classes.TheLog.WriteLine("No Overwrite found");
			}
		}

		public static bool RemovePackageOverride(string confFile)
		{
			string sKey = Path.GetFileNameWithoutExtension(Path.GetFileName(confFile));

			Classes.TheLog.WriteLine("Removing package override for:  " + sKey);

			// The key is derived as in CheckPackageOverride, and the result is whatever
			// RegistryAccess reports for the deletion.
			return Classes.RegistryAccess.RemoveRegistryValue("SOFTWARE\\Garranix\\SoftwareUpdater\\Overwrites", sKey);
		}
	}
}
