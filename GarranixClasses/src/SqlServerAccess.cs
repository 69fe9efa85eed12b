/*
 * Helpers for opening SQL Server connections and running small queries on them. TestConnection
 * probes a connection string with a throwaway connection. GetDatabase and GetDatabases open a
 * connection and hand it to LORROLIODatabase constructors, which query through it at once. Most
 * failures are logged and turned into false, null, -1 or an empty list.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using Garranix.Tools;

namespace Garranix.Classes
{
    static public class SqlServerAccess
    {
        /// <summary>
        /// Any exception from Open gives false, including Open on a connection that is already
        /// open. On success the connection is closed again.
        /// </summary>
        public static bool CanOpenSQLConnection(this SqlConnection connection)
        {
            try
            {
                if (connection == null)
                {
                    return false;
                }
                connection.Open();
                var result = (connection.State == System.Data.ConnectionState.Open);
                connection.Close();
                return result;
            }
            catch
            {
                return false;
            }
        }
        
        /// <summary>
        /// The probe connection is created only for this test and is not returned.
        /// </summary>
        public static bool TestConnection(string sql2008ConnString)
        {
            var sqlConn = new SqlConnection(sql2008ConnString);
            return sqlConn.CanOpenSQLConnection();
        }


        public static LORROLIODatabase GetDatabase(string sqlConnString, string sDatabase)
        {
            // The connection is left open and handed to the returned LORROLIODatabase.
            var sqlConn = new SqlConnection(sqlConnString);
            // Open is outside any try, so an unreachable server throws here; OpenStore,
            // StoreCenter and StoreLogix test the connection before calling.
            sqlConn.Open();
            return new LORROLIODatabase(sDatabase, sqlConn);
        }

        /// <summary>
        /// Names are compared in lowercase, and each database found is wrapped with a fixed casing;
        /// all wrappers share one connection, which is closed once they are built. Any exception
        /// discards partial results and gives an empty list.
        /// </summary>
        public static List<LORROLIODatabase> GetDatabases(string sqlConnString)
        {
            var list = new List<LORROLIODatabase>();
            try
            {
                var sqlConn = new SqlConnection(sqlConnString);
                sqlConn.Open();
                var databases = ListDatabases(sqlConn);
                if (databases.Contains("ostdb"))
                {
                    list.Add(new LORROLIODatabase("OSTdb", sqlConn));
                }
                if (databases.Contains("oscdb"))
                {
                    list.Add(new LORROLIODatabase("OSCdb", sqlConn));
                }
                if (databases.Contains("storelogix"))
                {
                    list.Add(new LORROLIODatabase("Storelogix", sqlConn));
                }
                if (databases.Contains("winwa"))
                {
                    list.Add(new LORROLIODatabase("WinWa", sqlConn));
                }
                sqlConn.Close();
            } 
            catch (Exception ex)
            {
                TheLog.WriteLine("SQL Server instance not found: " + ex.Message);
                list = new List<LORROLIODatabase>();
            }
            return list;
        }

        private static List<string> ListDatabases(SqlConnection sqlConn)
        {
            var listDatabases = new SqlCommand("select name from master..sysdatabases", sqlConn);
            var reader = listDatabases.ExecuteReader();
            var items = new List<string>();
            while (reader.Read())
            {
                items.Add(reader["name"].ToString().ToLower());
            }
            reader.Close();
            return items;
        }

        /// <summary>
        /// Returns the first column of the first row as text. A NULL value gives an empty string,
        /// while no rows or an error give null after logging.
        /// </summary>
        public static string RunQuery(SqlConnection sqlConn, string query)
        {
            try
            {
                var cmd = new SqlCommand(query, sqlConn);
                var value = cmd.ExecuteScalar();
                return value.ToString();
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(ex.Message);
                return null;
            }
        }

        public static int GetOpenConnections(string sDatabase, SqlConnection sqlConn)
        {
            TheLog.WriteLine("Checking for open connections to " + sDatabase);
            try
            {
                // Counts server processes attached to the named database. An unknown name matches
                // no DB_ID and counts 0, while a failed query returns -1.
                var sqlCountConnections = new SqlCommand("select count(SPId) from MASTER..SysProcesses WHERE DBId = DB_ID(@dbname);", sqlConn);
                sqlCountConnections.Parameters.Add(new SqlParameter("@dbname", sDatabase));
                int iCount = (int)sqlCountConnections.ExecuteScalar();
                TheLog.WriteLine(iCount + " connections open to " + sDatabase);
                return iCount;
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(ex.Message);
                return -1;
            }
        }
    }
}
