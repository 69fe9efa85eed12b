/*
 * Shared helpers for the product classes: reading a file's version resource, logging a summary of
 * the databases found, finding a database by name, splitting connection strings, and deciding
 * whether a server name points at this machine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Garranix.Classes;
using Garranix.Tools;
using System.Diagnostics;

namespace Garranix.Classes
{
    static partial class Tools
    {
        public static string GetFileVersion(string sFileName)
        {
            // A missing file, or one with no version resource, gives null.
            if (File.Exists(sFileName))
            {
                FileVersionInfo fVersion = FileVersionInfo.GetVersionInfo(sFileName);
                if (fVersion.FileVersion != null)
                {
                    return fVersion.FileVersion;
                }
            }

            return null;
        }

        public static void LogDatabases(List<LORROLIODatabase> sql2KDatabases, string title)
        {
            TheLog.WriteLine("----------- " + title + " --------------");

            // The title line is written even when the list is empty.
            if (sql2KDatabases.Count == 0)
            {
                TheLog.WriteLine("No databases found.");
            }

            foreach (var database in sql2KDatabases)
            {
                TheLog.WriteLine(database.Name + " database found");

                TheLog.WriteLine("OESI Layer compatible: " + database.CompatibleOESI);
                TheLog.WriteLine("Last Update script: " + database.LastUpdateScript);

                TheLog.WriteLine("---------------------------------------------");
            }
        }

        //extension method for enumerable lists
        public static LORROLIODatabase FindDatabase(this IEnumerable<LORROLIODatabase> databases, string sName)
        {
            // Names are compared in lowercase, so "storelogix" finds the "Storelogix" entry; no
            // match gives null.
            foreach (var lorrolioDatabase in databases)
            {
                if (lorrolioDatabase.Name.ToLower() == sName.ToLower())
                {
                    return lorrolioDatabase;
                }
            }
            return null;
        }

        public static Dictionary<string, string> SplitConnectionString(string data)
        {
            // The whole string is lowercased first, so keys and values are both lowercase, e.g.
            // "Data Source=SRV\LORROLIO;Initial Catalog=OSCdb" gives {"data source":"srv\lorrolio","initial
            // catalog":"oscdb"}.
            data = data.ToLower();
            var dic = new Dictionary<string, string>();
            foreach (var item in data.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Only items with exactly one '=' are kept, so a value that contains '=' is
                // dropped. Keys are not trimmed, and a repeated key makes Add throw.
                var keyValue = item.Split('=');
                if (keyValue.Length == 2)
                {
                    dic.Add(keyValue[0], keyValue[1]);
                }
            }
            return dic;
        }

        public static bool IsServerLocal(string sServer)
        {
            var lowercaseServer = sServer.ToLower();
            var lowercaseMachine = Environment.MachineName.ToLower();
            string server, instance;

            var parts = lowercaseServer.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            server = parts[0];
            if (parts.Length > 1)
            {
                instance = parts[1];
            }
            if (
                server == lowercaseMachine ||
                server == "localhost" || server == "(local)" ||
                server == "." ||
                server == "127.0.0.1"
            )
            {
                return true;
            }
            return false;
        }
    }
}
