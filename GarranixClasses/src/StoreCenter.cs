/*
 * Locates the StoreCenter web application and its SQL Server. The server is the "data source" of
 * the first connection string in the site's web.config, read through Configuration and split by
 * Tools.SplitConnectionString. That server builds connection strings for a chosen catalog, which
 * are used to read the version from OSCdb and to open an OSCdb wrapper after a connection test. A
 * missing file, an unreadable config or an unreachable server gives null.
 */
using Garranix.Tools;
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using Garranix.Classes;

namespace Garranix.Classes
{
    static public class StoreCenter
    {
        public static string GetVersion()
        {
            string sQuery = "select sysval from wwwsysstatus where sysid = 10";
            string sSqlConn = GetConnectionString("OSCdb");
            // Testing first means an unreachable server yields null instead of an exception from
            // Open; a failed query or a missing row yields null too.
            if (SqlServerAccess.TestConnection(sSqlConn))
            {
                using SqlConnection oConn = new SqlConnection(sSqlConn);
                oConn.Open();
                string sValue = SqlServerAccess.RunQuery(oConn, sQuery);
                return sValue?.Trim();
            }
            return null;
        }

        public static bool RunningOnSQL2008()
        {
            var server = GetServer();
            if (server != null)
            {
                // A server name containing a backslash followed by "lorrolio" counts as that named
                // instance; the match ignores case, so "SHOP01\LORROLIO" gives true.
                return server.ToLower().Contains(@"\lorrolio");
            }
            TheLog.WriteLine(LogType.Error, "Server not found");
            return false;
        }

        public static bool IsInstalled()
        {
            return File.Exists(@"C:\Inetpub\wwwroot\OSC_Web\web.config");
        }

        public static string GetConnectionString(string database)
        {
            var server = GetServer();
            string connString = null;

            // A null database falls back to master, so the connection string always names a
            // catalog.
            if (database == null)
            {
                database = "master";
            }

            if (!RunningOnSQL2008())
            {
                connString = "Data Source=" + server + ";Initial Catalog=" + database + "; Integrated Security=SSPI;";
            }
            else
            {
                connString = "Data Source=" + server + ";Initial Catalog=" + database + "; Integrated Security=SSPI;";
            }

            return connString;
        }

        public static string GetServer()
        {
            const string sPath = @"c:\inetpub\wwwroot\OSC_Web\web.config";

            if (!File.Exists(sPath))
            {
                TheLog.WriteLine("No web.config file found, StoreCenter not present.");
                return null;
            }

            try
            {
                var dbconnection = GetDatabaseConnectionFromWebConfig(sPath);
                // SplitConnectionString lowercases everything, so the lookup key must be lowercase
                // and the returned server is lowercase too. A connection string that names its
                // server under another key, such as "server", yields null.
                var dicParams = Tools.SplitConnectionString(dbconnection);
                if (dicParams.ContainsKey("data source"))
                {
                    return dicParams["data source"];
                }
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(LogType.Error, ex.Message);
                return null;
            }
            return null;
        }

        /// <summary>
        /// With no argument the connection string targets OSCdb directly; a string that is passed
        /// in is used as given.
        /// </summary>
        public static LORROLIODatabase GetDatabase(string connString = null)
        {
            if (connString == null)
            {
                connString = GetConnectionString("OSCdb");
            }
            if (SqlServerAccess.TestConnection(connString))
            {
                return SqlServerAccess.GetDatabase(connString, "OSCdb");
            }
            return null;
        }

        /// <summary>
        /// Only the first entry under connectionStrings is used, whatever its name; an empty list
        /// gives null.
        /// </summary>
        private static string GetDatabaseConnectionFromWebConfig(string sWebConfigFile)
        {
            var configuration = Configuration.Load(sWebConfigFile);
            foreach (var connection in configuration.ConnectionStrings)
            {
                return connection.ConnectionString;
            }
            return null;
        }
    }
}
