// Tests of the library's SQL Server jobs against the stand-in for Microsoft SQL Server (test use only)
// in stubs/sqlserver.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Garranix.Classes;
using Garranix.Tools;
using Xunit;

namespace Garranix.Classes.Tests
{
    /// <summary>
    /// The SQL Server jobs of the library against the stand-in in stubs/sqlserver (started by .ci/run
    /// with stubs/sqlserver/seed.sql). GARRANIX_SQL_SERVER (e.g. "127.0.0.1,14330"), GARRANIX_SQL_USER
    /// and GARRANIX_SQL_PASSWORD name the server and its login; GARRANIX_SQL_VERSION is the version
    /// the stand-in was started with.
    /// </summary>
    public class SqlServerJobsTests
    {
        /// <summary>
        /// Reads a required environment variable and throws, with setup instructions, when it is
        /// unset or empty, so each test fails at its first use of a missing setting.
        /// </summary>
        static string Env(string name)
        {
            var value = Environment.GetEnvironmentVariable(name);
            if (string.IsNullOrEmpty(value))
                throw new InvalidOperationException(name + " is not set: start stubs/sqlserver/sqlserver_stub.py "
                    + "and set GARRANIX_SQL_SERVER, GARRANIX_SQL_USER, GARRANIX_SQL_PASSWORD and GARRANIX_SQL_VERSION.");
            return value;
        }

        /// <summary>
        /// These are properties, so every read goes through Env again.
        /// </summary>
        static string Server => Env("GARRANIX_SQL_SERVER");
        static string User => Env("GARRANIX_SQL_USER");
        static string Password => Env("GARRANIX_SQL_PASSWORD");

        // No pooling, so each connection the library opens is a connection of its own on the server.
        static string ConnectionString(string database, string password = null)
        {
            // SQL authentication with the configured login, and a connect timeout of 10 seconds.
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = Server,
                InitialCatalog = database,
                UserID = User,
                Password = password ?? Password,
                Pooling = false,
                ConnectTimeout = 10,
            };
            return builder.ConnectionString;
        }

        static SqlConnection Open(string database)
        {
            // Returns an open connection that the caller must dispose.
            var connection = new SqlConnection(ConnectionString(database));
            connection.Open();
            return connection;
        }

        [Fact]
        public void GetSQLVersion_with_the_right_login_reads_the_configured_version()
        {
            var expected = Env("GARRANIX_SQL_VERSION");
            // The second argument is passed empty.
            var info = SqlServerVersionDetection.GetSQLVersion(Server, "", User, Password);
            Assert.True(info.ConnectionSucceeded);
            Assert.Equal(expected, info.VersionString);
            // VersionString must parse as a System.Version, for example 10.50.1600.1.
            Assert.Equal(new Version(expected), info.Version);
            Assert.Equal(3, info.SqlSPLevel); // the stand-in's product level is SP3
        }

        [Fact]
        public void GetSQLVersion_with_a_wrong_password_fails()
        {
            var info = SqlServerVersionDetection.GetSQLVersion(Server, "", User, Password + "-wrong");
            Assert.False(info.ConnectionSucceeded);
            Assert.Equal("", info.VersionString);
            Assert.Equal(new Version(0, 0, 0, 0), info.Version);
        }

        [Fact]
        public void TestConnection_tells_a_good_login_from_a_wrong_one()
        {
            // Only the password differs between the two calls, and a bad login is expected to give
            // false rather than an exception.
            Assert.True(SqlServerAccess.TestConnection(ConnectionString("master")));
            Assert.False(SqlServerAccess.TestConnection(ConnectionString("master", Password + "-wrong")));
        }

        [Fact]
        public void GetDatabases_lists_the_two_product_databases()
        {
            var databases = SqlServerAccess.GetDatabases(ConnectionString("master"));
            // Both the names and their order are checked: OSTdb first, then OSCdb.
            Assert.Equal(new[] { "OSTdb", "OSCdb" }, databases.ConvertAll(d => d.Name).ToArray());
            Assert.Equal("20110715_02_JHB_T_PriceView.sql", databases[0].LastUpdateScript);
            // The data file is expected before the log file, both as full server-side paths.
            Assert.Equal(new List<string> {
                @"C:\Program Files\Microsoft SQL Server\MSSQL10_50.LORROLIO\MSSQL\DATA\OSTdb.mdf",
                @"C:\Program Files\Microsoft SQL Server\MSSQL10_50.LORROLIO\MSSQL\DATA\OSTdb_log.ldf" },
                databases[0].Files);
        }

        [Theory]
        [InlineData("OSTdb", "20110715_02_JHB_T_PriceView.sql", true)]    // tie on time: highest name
        [InlineData("OSCdb", "20110620_01_JHB_C_StoreReports.sql", false)] // StoreId 1 only, no C OESI script
        public void Last_OESI_script_and_OESI_compatibility(string name, string lastScript, bool compatible)
        {
            // Each database is looked up by name through a connection to master.
            var database = SqlServerAccess.GetDatabase(ConnectionString("master"), name);
            Assert.Equal(name, database.Name);
            Assert.Equal(lastScript, database.LastUpdateScript);
            Assert.Equal(compatible, database.CompatibleOESI);
        }

        [Fact]
        public void OESI_Param_reads_the_trimmed_parameters()
        {
            var database = SqlServerAccess.GetDatabase(ConnectionString("master"), "OSTdb");
            var expected = new Dictionary<string, string> { { "StoreId", "1" }, { "OESIVersion", "2.3" }, { "Country", "ZA" } };
            // Expected as a dictionary of names to values, with the values trimmed.
            Assert.Equal(expected, database.OESI_Param);

            // A repeated name gives no parameters and leaves the shared connection usable.
            using (var connection = Open("OSTdb"))
            {
                // A second Country row is inserted through a separate connection, and finally
                // removes it by its value NL, so the seeded row survives even if the assert fails.
                SqlServerAccess.RunQuery(connection, "insert into OESI_Param values ('Country', 'NL')");
                try { Assert.Empty(database.OESI_Param); }
                finally { SqlServerAccess.RunQuery(connection, "delete from OESI_Param where ParamValue = 'NL'"); }
            }
            // The same database object is expected to give the full set again, so OESI_Param must
            // read the table on every access.
            Assert.Equal(expected, database.OESI_Param);
        }

        [Fact]
        public void GetOpenConnections_counts_the_connections_to_a_database()
        {
            // The counts are taken through this connection to master, which is not itself
            // connected to msdb.
            using (var connection = Open("master"))
            {
                Assert.Equal(0, SqlServerAccess.GetOpenConnections("msdb", connection));
                using (Open("msdb"))
                using (Open("msdb"))
                {
                    // Pooling is off, so each Open is a separate server session and two open
                    // connections are expected to count as 2.
                    Assert.Equal(2, SqlServerAccess.GetOpenConnections("msdb", connection));
                }
                // An unknown database is expected to give 0 rather than an error.
                Assert.Equal(0, SqlServerAccess.GetOpenConnections("NoSuchDatabase", connection));
            }
        }

        [Fact]
        public void RunQuery_reads_a_value_and_gives_null_for_a_bad_statement()
        {
            using (var connection = Open("OSCdb"))
            {
                // The value is trimmed before it is compared to 4.2.1.7.
                Assert.Equal("4.2.1.7", SqlServerAccess.RunQuery(connection, "select sysval from wwwsysstatus where sysid = 10").Trim());
                // Both a missing table and a statement that does not parse are expected to give
                // null instead of throwing.
                Assert.Null(SqlServerAccess.RunQuery(connection, "select sysval from NoSuchTable"));
                Assert.Null(SqlServerAccess.RunQuery(connection, "this is not a statement"));
            }
        }

        [Fact]
        public void Product_GetDatabase_with_a_connection_string()
        {
            // OpenStore finds its OSTdb database from a connection string to master.
            var openStore = OpenStore.GetDatabase(ConnectionString("master"));
            Assert.Equal("OSTdb", openStore.Name);
            Assert.True(openStore.CompatibleOESI);

            // Here the connection string already names OSCdb.
            var storeCenter = StoreCenter.GetDatabase(ConnectionString("OSCdb"));
            Assert.Equal("OSCdb", storeCenter.Name);
            Assert.Equal("20110620_01_JHB_C_StoreReports.sql", storeCenter.LastUpdateScript);
            Assert.Equal(2, storeCenter.Files.Count);

            // The stand-in has no Storelogix database: no files, and the failed USE gives "".
            var storeLogix = StoreLogix.GetDatabase(ConnectionString("master"));
            Assert.Empty(storeLogix.Files);
            Assert.Equal("", storeLogix.LastUpdateScript);
            Assert.False(storeLogix.CompatibleOESI);

            // A wrong password is expected to give null rather than an exception.
            Assert.Null(OpenStore.GetDatabase(ConnectionString("master", Password + "-wrong")));
        }
    }
}
