/*
 * Describes one SQL Server database reached through a shared connection. The constructor runs its
 * queries at once to fill the file list and the newest logged update script. For three known names
 * it also records whether a specific script appears in OESI_UpdateFilesLog. OESI_Param instead
 * queries on every read, so the connection must still be open then. Each query helper logs
 * exceptions and returns a default instead of throwing: an empty string, false, an empty
 * dictionary, or null for the file list.
 */
using System.Collections.Generic;
using System;
using System.Data.SqlClient;
using Garranix.Classes;

namespace Garranix.Tools
{
    public class LORROLIODatabase
    {
        public string Name { get; private set; }
        public List<string> Files { get; private set; }
        public bool CompatibleOESI { get; private set; }
        public string LastUpdateScript { get; private set; }
        /// <summary>
        /// Each get runs a new query and builds a new dictionary; nothing is cached.
        /// </summary>
        public Dictionary<string, string> OESI_Param
        {
            get
            {
                return GetOesiParam(Name, _sqlConn);
            }
        }

        private SqlConnection _sqlConn;

        /// <summary>
        /// Known names match without regard to case, and any other name leaves CompatibleOESI
        /// false. On a connection that is not open, each helper logs the failure and returns its
        /// default.
        /// </summary>
        public LORROLIODatabase(string name, SqlConnection sqlConn)
        {
            _sqlConn = sqlConn;
            Name = name;
            Files = GetDatabaseFiles(name, sqlConn);
            LastUpdateScript = LastOESIScript(name, sqlConn);
            if (name.ToLower() == "ostdb")
            {
                CompatibleOESI = CheckOESIScript("20060999_66_JHB_T_OESI_A_RunOSQLScript.sql", name, sqlConn);
            }
            if (name.ToLower() == "storelogix")
            {
                CompatibleOESI = CheckOESIScript("20060999_66_JHB_B_OESI_A_RunOSQLScript.sql", name, sqlConn);
            }
            if (name.ToLower() == "oscdb")
            {
                CompatibleOESI = CheckOESIScript("20060999_66_JHB_C_OESI_A_RunOSQLScript.sql", name, sqlConn);
            }
        }

        /// <summary>
        /// Uses a fixed query for each known database, taking the newest row by LogDateTime, with
        /// ScriptName descending breaking ties. An unknown name gives an empty string, and an empty
        /// log table gives null from ExecuteScalar.
        /// </summary>
        private static string LastOESIScript(string db, SqlConnection sqlConn)
        {
            try
            {
                SqlCommand sqlLastOESI = null;
                if (db.ToLower() == "ostdb")
                {
                    sqlLastOESI = new SqlCommand("USE OSTdb; select top 1 ScriptName FROM OESI_UpdateFilesLog order by LogDateTime desc, ScriptName desc", sqlConn);
                }
                if (db.ToLower() == "oscdb")
                {
                    // For OSCdb only rows with StoreId 1 count.
                    sqlLastOESI = new SqlCommand("USE OSCdb; select top 1 ScriptName FROM OESI_UpdateFilesLog WHERE StoreId = 1 order by LogDateTime desc, ScriptName desc", sqlConn);
                }
                if (db.ToLower() == "storelogix")
                {
                    sqlLastOESI = new SqlCommand("USE storelogix; select top 1 ScriptName FROM OESI_UpdateFilesLog order by LogDateTime desc, ScriptName desc", sqlConn);
                }
                if (sqlLastOESI != null)
                { 
                    return (string)sqlLastOESI.ExecuteScalar();
                }
                return "";
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(ex.Message);
                return "";
            }
        }

        private static bool CheckOESIScript(string script, string db, SqlConnection sqlConn)
        {
            try
            {
                // Brackets in the name are doubled so it stays one quoted identifier inside USE
                // [...]. The script name goes in as a parameter.
                var sqlCountScript = new SqlCommand("USE [" + db.Replace("]", "]]") + "]; select count(ScriptName) FROM OESI_UpdateFilesLog where ScriptName = @script", sqlConn);
                sqlCountScript.Parameters.Add(new SqlParameter("@script", script));
                int iCount = (int)sqlCountScript.ExecuteScalar();
                return iCount > 0;
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(ex.Message);
                return false;
            }
        }

        private static Dictionary<string, string> GetOesiParam(string db, SqlConnection sqlConn)
        {
            try
            {
                var sqlGetOesiParam = new SqlCommand("USE [" + db.Replace("]", "]]") + "]; select * from OESI_Param", sqlConn);
                // The reader must be closed before another command runs on the same connection, also
                // when the loop throws.
                using var reader = sqlGetOesiParam.ExecuteReader();
                var items = new Dictionary<string, string>();
                while (reader.Read())
                {
                    // Names and values are trimmed. A name that repeats after trimming makes Add
                    // throw, and the catch then returns an empty dictionary, dropping the rows
                    // already read.
                    string sParamName = reader["ParamName"].ToString().Trim();
                    string sParamValue = reader["ParamValue"].ToString().Trim();
                    items.Add(sParamName, sParamValue);
                }
                reader.Close();
                return items;
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(ex.Message);
            }
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Lists the physical file paths SQL Server records for the database. A name with no DB_ID
        /// matches no rows and gives an empty list.
        /// </summary>
        private static List<string> GetDatabaseFiles(string db, SqlConnection sqlConn)
        {
            try
            {
                var listFiles = new SqlCommand("select name, filename from master..sysaltfiles where dbid = DB_ID(@dbname)", sqlConn);
                listFiles.Parameters.Add(new SqlParameter("@dbname", db));
                var reader = listFiles.ExecuteReader();
                var files = new List<string>();
                while (reader.Read())
                {
                    string sFileName = reader["filename"].ToString().Trim();
                    files.Add(sFileName);
                }
                reader.Close();
                return files;
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(ex.Message);
            }
            return null;
        }
    }
}
