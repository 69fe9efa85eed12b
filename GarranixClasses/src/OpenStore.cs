using System;
using System.Data.SqlClient;
using Microsoft.Win32;
using Garranix.Tools;
using Garranix.Classes;
using System.IO;

namespace Garranix.Classes
{
    /// <summary>
    /// Point-of-sale product, detected by its executable; its server comes from the ODBC entry
    /// named "OpenStore".
    /// </summary>
    public static class OpenStore
    {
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

        public static string GetVersion()
        {
            // The file version resource is reported; the result is null if the executable is
            // missing or has no version.
            string appPath = @"c:\OpenStore\Framework\OpenStorePos.exe";
            return Tools.GetFileVersion(appPath);
        }

        public static bool IsInstalled()
        {
            string appPath = @"c:\OpenStore\Framework\OpenStorePos.exe";
            return File.Exists(appPath);
        }

        /// <summary>
        /// This connects to master; product queries select their database with USE.
        /// </summary>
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
            try
            {
                var entry = ODBCEntries.GetEntry("OpenStore", true);
                if (entry == null)
                {
                    // No ODBC entry means no server and, through IsTerminal, not a terminal.
                    return null;
                }
                // A missing or non-string Server value becomes an empty string; the result is
                // always lowercase.
                return (entry.Parameters["Server"].Value as string ?? "").ToLower();
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(LogType.Error, "Can't access ODBC keys: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// A terminal is a machine whose ODBC entry points at another computer.
        /// </summary>
        public static bool IsTerminal()
        {
            var server = GetServer();
            return server != null && !Tools.IsServerLocal(server);
        }

        /// <summary>
        /// A null argument uses the master connection string; the result is null when the server
        /// cannot be reached.
        /// </summary>
        public static LORROLIODatabase GetDatabase(string connString = null)
        {
            if (connString == null)
            {
                connString = GetConnectionString();
            }
            if (SqlServerAccess.TestConnection(connString))
            {
                return SqlServerAccess.GetDatabase(connString, "OSTdb");
            }
            return null;
        }
    }
}
