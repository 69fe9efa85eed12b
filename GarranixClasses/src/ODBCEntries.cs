using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Garranix.Classes
{
    public class ODBCParameter
    {
        public string Name;
        public object Value;

        public ODBCParameter(string sName, object value)
        {
            Name = sName;
            Value = value;
        }
    }

    /// <summary>
    /// The values of one ODBC data source. Names are not case sensitive, as in the registry; a
    /// missing name gives a parameter whose Value is null.
    /// </summary>
    public class ODBCParameters : Dictionary<string, ODBCParameter>
    {
        public ODBCParameters() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public new ODBCParameter this[string sName]
        {
            get { return TryGetValue(sName, out var parameter) ? parameter : new ODBCParameter(sName, null); }
        }
    }

    public class ODBCEntry
    {
        public string Name;
        public ODBCParameters Parameters = new ODBCParameters();
    }

    /// <summary>
    /// Reads the ODBC data sources of the machine from SOFTWARE\ODBC\ODBC.INI.
    /// </summary>
    public static class ODBCEntries
    {
        private const string OdbcIniKey = @"SOFTWARE\ODBC\ODBC.INI\";

        /// <summary>
        /// The values of data source sDsn, or null when there is none. bForceWow64 reads the
        /// 32-bit view, as RegistryAccess does.
        /// </summary>
        public static ODBCEntry GetEntry(string sDsn, bool bForceWow64)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, bForceWow64 ? RegistryView.Registry32 : RegistryView.Default))
            using (RegistryKey key = baseKey.OpenSubKey(OdbcIniKey + sDsn))
            {
                if (key == null) return null;
                var entry = new ODBCEntry { Name = sDsn };
                foreach (string sName in key.GetValueNames())
                {
                    entry.Parameters.Add(sName, new ODBCParameter(sName, key.GetValue(sName)));
                }
                return entry;
            }
        }
    }
}
