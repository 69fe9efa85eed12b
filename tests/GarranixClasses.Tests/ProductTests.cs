/*
 * Checks how the OpenStore, StoreCenter and StoreLogix classes find their SQL server name: from an
 * ODBC registry value, from a web.config file and from an exe.config file. It also checks two
 * Tools helpers, one that judges whether a server name is local and one that splits connection
 * strings. Each test instance makes a uniquely named temp folder and switches the process's
 * working folder to it, so the Windows-style file names the tests write land there. Dispose puts
 * the working folder back, deletes the scratch folder and removes the ODBC registry tree.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Garranix.Classes.Tests
{
    /// <summary>
    /// The products without a database. The products read Windows paths such as c:\inetpub\...; without
    /// MONO_IOMAP Mono takes such a path as one file name in the working folder, so each test
    /// works in a scratch folder that holds the product's file under that name.
    /// </summary>
    public class ProductTests : IDisposable
    {
        /// <summary>
        /// HKLM path of the ODBC data source; Dispose deletes its tree with throwOnMissing false,
        /// so a test that never created it still disposes cleanly.
        /// </summary>
        private const string OdbcKey = @"SOFTWARE\ODBC\ODBC.INI\OpenStore";
        private readonly string _previousFolder = Directory.GetCurrentDirectory();
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so every test instance gets a folder
        /// name of its own.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "garranix-products-" + Guid.NewGuid().ToString("N"));

        public ProductTests()
        {
            Directory.CreateDirectory(_folder);
            // The working folder is process-wide state, which is why Dispose must restore it.
            Directory.SetCurrentDirectory(_folder);
        }

        public void Dispose()
        {
            // The old working folder is restored first, so the scratch folder is no longer current
            // when it is deleted recursively.
            Directory.SetCurrentDirectory(_previousFolder);
            Directory.Delete(_folder, true);
            Registry.LocalMachine.DeleteSubKeyTree(OdbcKey, false);
        }

        [Fact]
        public void OpenStore_server_comes_from_its_odbc_data_source()
        {
            // With no ODBC key yet, the asserts expect no server and a non-terminal machine.
            Assert.Null(OpenStore.GetServer());
            Assert.False(OpenStore.IsTerminal());
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(OdbcKey))
                key.SetValue("Server", @"SHOP01\LORROLIO");

            // The value is stored in upper case and expected back lower-cased: SHOP01\LORROLIO
            // becomes shop01\lorrolio, and the connection string uses master with integrated
            // security.
            Assert.Equal(@"shop01\lorrolio", OpenStore.GetServer());
            Assert.True(OpenStore.RunningOnSQL2008());
            Assert.True(OpenStore.IsTerminal());
            Assert.Equal(@"Data Source=shop01\lorrolio;Initial Catalog=master; Integrated Security=SSPI;", OpenStore.GetConnectionString());

            // Rewriting the same value to (local) makes IsTerminal false, in line with the names
            // that Tools.IsServerLocal treats as local.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(OdbcKey))
                key.SetValue("Server", "(local)");
            Assert.False(OpenStore.IsTerminal());
        }

        [Fact]
        public void StoreCenter_server_comes_from_its_web_config()
        {
            Assert.Null(StoreCenter.GetServer());
            // The whole Windows path becomes a single file name in the scratch folder.
            File.WriteAllText(@"c:\inetpub\wwwroot\OSC_Web\web.config",
                "<configuration><connectionStrings><add name=\"OSC\" connectionString=\"Data Source=Office\\LORROLIO;Initial Catalog=OSCdb\" /></connectionStrings></configuration>");

            // The Data Source Office\LORROLIO from the OSC entry comes back lower-cased, while the
            // catalog comes from GetConnectionString's argument.
            Assert.Equal(@"office\lorrolio", StoreCenter.GetServer());
            Assert.True(StoreCenter.RunningOnSQL2008());
            Assert.Equal(@"Data Source=office\lorrolio;Initial Catalog=OSCdb; Integrated Security=SSPI;", StoreCenter.GetConnectionString("OSCdb"));
        }

        [Fact]
        public void StoreLogix_server_comes_from_its_exe_config()
        {
            // Mono has no Program Files folder, so the product's path stays relative.
            string config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "LORROLIO\\StoreLogix\\Storelogix.exe.config");
            // No config file exists yet, so the asserts expect no server.
            Assert.Null(StoreLogix.GetServer());
            File.WriteAllText(config, "<configuration><appSettings><add key=\"Port\" value=\"1\" /><add key=\"ServerName\" value=\"WAREHOUSE\\SQLEXPRESS\" /></appSettings></configuration>");

            // Unlike the other two products, the ServerName setting is expected with its case
            // kept, and a SQLEXPRESS server is expected not to count as SQL 2008.
            Assert.Equal(@"WAREHOUSE\SQLEXPRESS", StoreLogix.GetServer());
            Assert.False(StoreLogix.RunningOnSQL2008());
            Assert.True(StoreLogix.IsTerminal());

            File.WriteAllText(config, "<configuration><appSettings><add key=\"ServerName\" value=\"127.0.0.1\\LORROLIO\" /></appSettings></configuration>");
            Assert.False(StoreLogix.IsTerminal());
            // Truncated XML is expected to give a null server rather than an exception.
            File.WriteAllText(config, "<configuration><appSettings");
            Assert.Null(StoreLogix.GetServer());
        }

        [Fact]
        public void Server_names_are_local_by_machine_name_dot_loopback_or_local()
        {
            // The machine name is upper-cased and is still expected to count as local, with an
            // instance name after the backslash.
            Assert.True(Tools.IsServerLocal(Environment.MachineName.ToUpper() + @"\LORROLIO"));
            Assert.True(Tools.IsServerLocal(@".\SQLEXPRESS"));
            Assert.True(Tools.IsServerLocal("(local)"));
            Assert.True(Tools.IsServerLocal("127.0.0.1"));
            Assert.True(Tools.IsServerLocal("localhost"));
            Assert.False(Tools.IsServerLocal(@"OFFICE\LORROLIO"));
            // SHOPLOCAL02 contains "LOCAL" but is expected not to be local, so a substring match
            // would not give these results.
            Assert.False(Tools.IsServerLocal(@"SHOPLOCAL02\LORROLIO"));
        }

        [Fact]
        public void Connection_strings_split_into_lowercase_pairs()
        {
            // "Broken" has no '=' and the trailing ';' leaves an empty piece, so only 3 pairs are
            // expected; keys and values come back lower-cased.
            var parts = Tools.SplitConnectionString("Data Source=SRV\\LORROLIO;Initial Catalog=OSCdb;Broken;Integrated Security=SSPI;");
            Assert.Equal(3, parts.Count);
            Assert.Equal(@"srv\lorrolio", parts["data source"]);
            Assert.Equal("oscdb", parts["initial catalog"]);
        }
    }
}
