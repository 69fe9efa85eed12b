/*
 * Finds SQL Server instances in the registry, maps their version strings to SqlServerVersion
 * values, and reads a server's reported product version and service pack level over a connection.
 * GetInstances lists instance names and ids under the Instance Names\SQL key and reads each
 * instance's CurrentVersion. It builds a SqlServerInstance for each, whose constructor calls
 * GetVersion to classify it. GetSQLVersion may start local SQL services through TORLADORServices
 * before opening a connection to master, and fills a SQLVersionInfo. The three detection methods
 * catch their exceptions and return a default or partial result instead of throwing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Data.SqlClient;

namespace Garranix.Classes
{
    /// <summary>
    /// Represents a SQL Server instance
    /// </summary>
    public class SqlServerInstance
    {
        /// <summary>
        /// Name is the registry value name, Id is its data (the instance key), and Version is the
        /// CurrentVersion text or "Unknown".
        /// </summary>
        public string Name;
        public string Id;
        public string Version;
        public SqlServerVersion SqlServer;

        public SqlServerInstance(string sId, string sName, string sVersion)
        {
            Name = sName;
            Id = sId;
            Version = sVersion;
            // SqlServer is computed once here, so assigning Version later doesn't update it.
            SqlServer = GetVersion(sVersion);
        }

        /// <summary>
        /// Chooses by Major, then by Minor for 6 and 10, and within that returns the first Build
        /// threshold reached, checked from highest down. For "8.00.2039", Major is 8 and 2039 &gt;=
        /// 2026, giving SqlServer2000SP4. "10.50.1600" gives SqlServer2008R2 whatever the build.
        /// </summary>
        public SqlServerVersion GetVersion(string sVersion)
        {
            Version vVersion;
            // Text such as "Unknown" fails to parse and ends as Unknown.
            if (!System.Version.TryParse(sVersion, out vVersion))
                return SqlServerVersion.Unknown;
            // Majors outside 6 to 10 fall through to Unknown.
            switch (vVersion.Major)
            {
                case 6: {
                            // Minors other than 0 and 50 give Unknown, as do builds below the
                            // lowest threshold, e.g. 6.0.120.
                            switch (vVersion.Minor)
                            {
                                case 0:
                                    if (vVersion.Build >= 151)
                                        return SqlServerVersion.SqlServer6SP3;
                                    if (vVersion.Build >= 139)
                                        return SqlServerVersion.SqlServer6SP2;
                                    if (vVersion.Build >= 124)
                                        return SqlServerVersion.SqlServer6SP1;
                                    if (vVersion.Build >= 121)
                                        return SqlServerVersion.SqlServer6;
                                    break;
                                case 50:
                                    if (vVersion.Build >= 479)
                                        return SqlServerVersion.SqlServer65SP5a;
                                    if (vVersion.Build >= 415)
                                        return SqlServerVersion.SqlServer65SP5;
                                    if (vVersion.Build >= 297)
                                        return SqlServerVersion.SqlServer65_Site_Server3;
                                    if (vVersion.Build >= 281)
                                        return SqlServerVersion.SqlServer65SP4;
                                    if (vVersion.Build >= 252)
                                        return SqlServerVersion.SqlServer65SP3;
                                    if (vVersion.Build >= 240)
                                        return SqlServerVersion.SqlServer65SP2;
                                    if (vVersion.Build >= 213)
                                        return SqlServerVersion.SqlServer65SP1;
                                    if (vVersion.Build >= 201)
                                        return SqlServerVersion.SqlServer65;
                                    break;
                            }
                            break;}

                case 7: {
                            if (vVersion.Build >= 1063)
                                return SqlServerVersion.SqlServer7SP4;
                            if (vVersion.Build >= 961)
                                return SqlServerVersion.SqlServer7SP3;
                            if (vVersion.Build >= 835)
                                return SqlServerVersion.SqlServer7SP2;
                            if (vVersion.Build >= 689)
                                return SqlServerVersion.SqlServer7SP1;
                            // A two-part string such as "7.0" has Build -1, so it fails even this
                            // >= 0 test and ends as Unknown; the same holds for majors 8, 9 and
                            // 10.0.
                            if (vVersion.Build >= 0)
                                return SqlServerVersion.SqlServer7;
                            break;}
                case 8: {
                            if (vVersion.Build >= 2026)
                                return SqlServerVersion.SqlServer2000SP4;
                            if (vVersion.Build >= 760)
                                return SqlServerVersion.SqlServer2000SP3;
                            if (vVersion.Build >= 532)
                                return SqlServerVersion.SqlServer2000SP2;
                            if (vVersion.Build >= 384)
                                return SqlServerVersion.SqlServer2000SP1;
                            if (vVersion.Build >= 0)
                                return SqlServerVersion.SqlServer2000;
                            break;}
                case 9: {
                            if (vVersion.Build >= 4035)
                                return SqlServerVersion.SqlServer2005SP3;
                            if (vVersion.Build >= 3027)
                                return SqlServerVersion.SqlServer2005SP2;
                            if (vVersion.Build >= 2040)
                                return SqlServerVersion.SqlServer2005SP1;
                            if (vVersion.Build >= 0)
                                return SqlServerVersion.SqlServer2005;
                            break;}

                case 10: {
                            switch (vVersion.Minor)
                            {
                                case 0:
                                    if (vVersion.Build >= 4000)
                                        return SqlServerVersion.SqlServer2008SP2;
                                    if (vVersion.Build >= 2531)
                                        return SqlServerVersion.SqlServer2008SP1;
                                    if (vVersion.Build >= 0)
                                        return SqlServerVersion.SqlServer2008;
                                    break;
                                // Any build under minor 50 maps to R2.
                                case 50:
                                    return SqlServerVersion.SqlServer2008R2;
                            }
                            break;}
            }
            return SqlServerVersion.Unknown;
        }
    }

    /// <summary>
    /// Determines sql server instances.
    /// </summary>
	public static class SqlServerVersionDetection
    {
        /// <summary>
        /// True only if the SQL Server key exists under HKLM; any error while opening it reads as
        /// not installed.
        /// </summary>
        public static bool IsSqlServerInstalled()
        {
			try
			{
                // Opened read-only, so a caller without administrator rights gets the same answer.
                using (RegistryKey rMicrosoftSqlServer = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Microsoft SQL Server", false))
                    return rMicrosoftSqlServer != null;
			}
			catch (Exception)
			{
                return false;
            }
        }

        /// <summary>
        /// Gets the SQL instances installed on the machine
        /// </summary>
        /// <returns>List of instances</returns>
        public static List<SqlServerInstance> GetInstances()
        {
			// Some fields can be NULL, so handle that properly

			List<SqlServerInstance> instances = new List<SqlServerInstance>();
            // A throw inside the loop returns the instances added so far, so a failure partway
            // gives a partial list rather than an empty one.
            try
            {
                using RegistryKey rInstanceNames = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Microsoft SQL Server\\Instance Names\\SQL", false);
                // With no Instance Names key, rInstanceNames is null; the throw is caught and an
                // empty list is returned.
                string[] instanceNames = rInstanceNames.GetValueNames();

                // Each value name under the key is an instance name, and its data is the instance
                // id used to build the path of the version key.
                foreach (string instanceName in instanceNames)
                {
                    string instanceId = rInstanceNames.GetValue(instanceName).ToString(); // MSSQL10_50.MSSQLSERVER / MSSQL.1
                    using RegistryKey rVersion = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Microsoft SQL Server\\" + instanceId + @"\MSSQLServer\CurrentVersion", false);
                    // Stays "Unknown" when the version key or value is missing, because the inner
                    // catch swallows the null reference. The instance is still listed and
                    // GetVersion classifies it as Unknown.
                    string instanceVersion = "Unknown";
					try
					{
						instanceVersion = rVersion.GetValue("CurrentVersion").ToString();
					}
					catch(Exception)
					{

					}

                    instances.Add(new SqlServerInstance(instanceId, instanceName, instanceVersion));
                }
                return instances;
            }
            catch (Exception)
            {
                return instances;
            }


        }

        /// <summary>
        /// Gets the version of the SQL server.
        /// </summary>
        /// <param name="sServer">The server name.</param>
        /// <param name="sInstance">The instance name.</param>
        /// <param name="sUserName">Name of the user.</param>
        /// <param name="sPassword">The password.</param>
        /// <returns></returns>
        public static SQLVersionInfo GetSQLVersion(string sServer, string sInstance, string sUserName = null, string sPassword = null)
        {
            SQLVersionInfo versionInfo = new SQLVersionInfo(false, "", new Version(0, 0, 0, 0), 0);

            try
            {
	            // An empty or null server means the local machine, written ".".
	            if (string.IsNullOrEmpty(sServer))
	                sServer = ".";

                if (sServer == ".")
                {
                    // Ensure a locally running service is running - otherwise the connection WILL fail.
                    if (sInstance == "")
                        TORLADORServices.StartSQL2KService(true);

                    // Called for every local connection; an empty instance asks for a service
                    // named "MSSQL$". A null instance skips the default-instance start above,
                    // since only "" is compared. The start results are ignored, and a service that
                    // doesn't exist is only logged.
                    TORLADORServices.StartSQL2K8Service(sInstance, true);
                }

                // Server "db1" with instance "INST" gives data source db1\INST; an empty or null
                // instance leaves just db1.
                string sDataSource = sServer;
                if (!string.IsNullOrEmpty(sInstance))
                    sDataSource = sDataSource + @"\" + sInstance;

                SqlConnectionStringBuilder connectionBuilder = new SqlConnectionStringBuilder();
                connectionBuilder.DataSource = sDataSource;
                connectionBuilder.InitialCatalog = "master";
                // Credentials are used only when both are non-null; if either one is missing, the
                // connection falls back to Windows integrated security.
                if ((sUserName != null) && (sPassword != null))
                {
                    connectionBuilder.UserID = sUserName;
                    connectionBuilder.Password = sPassword;
                }
                else
                    connectionBuilder.IntegratedSecurity = true;
                string sConnectionString = connectionBuilder.ConnectionString;


                using (SqlConnection connection = new SqlConnection(sConnectionString))
                {
                    // Retrieving version info from Sql Server,  query [ select serverproperty('productversion')]
                    connection.Open();
                    SqlCommand myCommand = connection.CreateCommand();
                    myCommand.CommandText = "select serverproperty('productversion'),serverproperty('productlevel'),serverproperty('edition')";

                    // Only the first row is read; if there is no row, the failed defaults are
                    // returned.
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    
                    if (myReader.Read())
                    {
                        string sVersion = myReader.GetSqlString(0).ToString();
                        // new Version throws on text it can't parse; the throw lands in the catch
                        // before any field of versionInfo has changed.
                        Version vVersion = new Version(sVersion);
                        string sSPLevel = myReader.GetSqlString(1).ToString();
                        // "SP2" becomes 2 once its first two characters are removed; "RTM" or any
                        // level not starting with SP gives 0.
                        versionInfo.SqlSPLevel = sSPLevel.StartsWith("SP") ? Convert.ToInt32(sSPLevel.Remove(0,2)) : 0;
                        versionInfo.VersionString = sVersion;
                        versionInfo.Version = vVersion;
                        // Set last, so it is true only after every parse above has succeeded.
                        versionInfo.ConnectionSucceeded = true;
                    }
                }
            }
            catch (Exception)
            {
                versionInfo.ConnectionSucceeded = false;
            }
            return versionInfo;
        }

    }

    /// <summary>
    /// Result of a SQL Server version query
    /// </summary>
    public class SQLVersionInfo
    {
        /// <summary>
        /// ConnectionSucceeded is true only when a row was read and parsed; the other fields then
        /// hold the server's product version text, its parsed Version and the service pack number.
        /// </summary>
        public bool ConnectionSucceeded;
        public string VersionString;
        public Version Version;
        public int SqlSPLevel;

        public SQLVersionInfo(bool bConnectionSucceeded, string sVersion, Version vVersion, int nSqlSPLevel)
        {
            ConnectionSucceeded = bConnectionSucceeded;
            VersionString = sVersion;
            Version = vVersion;
            SqlSPLevel = nSqlSPLevel;
        }
    }
}
