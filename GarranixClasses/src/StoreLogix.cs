/*
 * Locates the StoreLogix desktop install under Program Files and the SQL Server it uses. The
 * server is the "servername" appSetting in Storelogix.exe.config, read through Configuration. That
 * name drives the master connection string, the terminal check and GetDatabase, which tests the
 * connection before opening a Storelogix wrapper. A missing file or an unreadable config gives
 * null.
 */
using Garranix.Tools;
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using Garranix.Classes;

namespace Garranix.Classes
{
    static public class StoreLogix
    {
        public static string GetVersion()
        {
            // The x86 Program Files folder is tried first. Where it resolves to an empty string,
            // the native folder is used instead.
            string appPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            if (String.IsNullOrEmpty(appPath))
            {
                appPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            }
            appPath = Path.Combine(appPath, "LORROLIO\\StoreLogix\\Storelogix.exe");
            return Tools.GetFileVersion(appPath);
        }

        public static bool RunningOnSQL2008()
        {
            var server = GetServer();
            if (server != null)
            {
                return server.ToLower().Contains(@"\lorrolio");
            }
            TheLog.WriteLine(LogType.Error, "Server not found");
            return false;
        }

        public static bool IsInstalled()
        {
            string appPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            if (String.IsNullOrEmpty(appPath))
            {
                appPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            }
            appPath = Path.Combine(appPath, "LORROLIO\\Storelogix\\Storelogix.exe");
            return File.Exists(appPath);
        }

        public static string GetConnectionString()
        {
            var server = GetServer();
            string connString = null;

            if (!RunningOnSQL2008())
            {
                connString = "Data Source=" + server + ";Initial Catalog=master; Integrated Security=SSPI;";
            }
            else
            {
                connString = "Data Source=" + server + ";Initial Catalog=master; Integrated Security=SSPI;";
            }

            return connString;
        }

        public static string GetServer()
        {
            string storeLogixPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            if (storeLogixPath == "")
            {
                storeLogixPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            }
            storeLogixPath = Path.Combine(storeLogixPath, "LORROLIO\\StoreLogix\\Storelogix.exe.config");
            if (!File.Exists(storeLogixPath))
            {
                return null;
            }

            try
            {
                // Any failure loading or parsing the config is logged and becomes null, as does a
                // config with no servername key.
                return GetServerNameFromAppConfig(storeLogixPath);
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(LogType.Error, ex.Message);
                return null;
            }
        }

        private static string GetServerNameFromAppConfig(string sAppConfigFile)
        {
            var configuration = Configuration.Load(sAppConfigFile);
            foreach (var setting in configuration.AppSettings)
            {
                // The key match ignores case, and the first match wins. Its value is returned as
                // stored, not lowercased.
                if (setting.Key.ToLower() == "servername")
                {
                    return setting.Value;
                }
            }
            return null;
        }


        public static bool IsTerminal()
        {
            var server = GetServer();
            // True only when a server is configured and its host part is not this machine, as
            // decided by Tools.IsServerLocal.
            return server != null && !Tools.IsServerLocal(server);
        }

        public static LORROLIODatabase GetDatabase(string connString = null)
        {
            if (connString == null)
            {
                // Without an argument the string targets master. The wrapper's queries pick their
                // database with USE or master.. prefixes, so that catalog is enough.
                connString = GetConnectionString();
            }
            if (SqlServerAccess.TestConnection(connString))
            {
                return SqlServerAccess.GetDatabase(connString, "Storelogix");
            }
            return null;
        }
    }
}
