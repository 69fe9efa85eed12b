/*
 * Exercises the library's registry helpers and its autologon settings by writing values under HKLM
 * and reading them back through those classes. It also covers detection of Visual C++
 * redistributables, .NET Framework versions and SQL Server instances in the same way. Set creates
 * a key together with any missing parents and writes a single value. Dispose deletes every listed
 * tree whether or not the test used it, so each test can start by asserting that nothing is there.
 * The version Theory skips the registry and passes strings straight to SqlServerInstance's
 * constructor.
 */
using System;
using Microsoft.Win32;
using Xunit;

namespace Garranix.Classes.Tests
{
    /// <summary>
    /// Prerequisite detection, registry access, autologon and the SQL Server instance list, through
    /// Mono's registry. Every key a test adds is removed again, since HKLM outlives the run.
    /// </summary>
    public class RegistryTests : IDisposable
    {
        private const string TestKey = @"SOFTWARE\Garranix\Tests";
        private const string VcKey = @"SOFTWARE\Microsoft\DevDiv\VC\Servicing";
        private const string NdpKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP";
        private const string SqlKey = @"SOFTWARE\Microsoft\Microsoft SQL Server";
        private const string WinlogonKey = @"Software\Microsoft\Windows NT\CurrentVersion\winlogon";

        public void Dispose()
        {
            // The false argument ignores trees that do not exist.
            foreach (string key in new[] { TestKey, VcKey, NdpKey, SqlKey, WinlogonKey })
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
        }

        private static void Set(string key, string name, object value)
        {
            // CreateSubKey opens an existing key or creates it with all its parents.
            using (RegistryKey subKey = Registry.LocalMachine.CreateSubKey(key))
                subKey.SetValue(name, value);
        }

        [Fact]
        public void Registry_values_are_set_read_and_removed()
        {
            // An int write and a string write are both expected to report success.
            Assert.True(RegistryAccess.SetRegistryValue(TestKey, "Count", 3));
            Assert.True(RegistryAccess.SetRegistryValue(TestKey, "Name", "Garranix"));
            // The type of the out variable selects how the stored value is read back.
            Assert.True(RegistryAccess.GetRegistryValue(TestKey, "Count", out int count));
            Assert.Equal(3, count);
            Assert.True(RegistryAccess.GetRegistryValue(TestKey, "Name", out string name, true));
            Assert.Equal("Garranix", name);
            // "1" is not a stored bool: the read fails and gives false.
            Assert.True(RegistryAccess.SetRegistryValue(TestKey, "Flag", "1"));
            Assert.False(RegistryAccess.GetRegistryValue(TestKey, "Flag", out bool flag));
            Assert.False(flag);

            Assert.True(RegistryAccess.RemoveRegistryValue(TestKey, "Count"));
            // After removal, a failed int read is expected to report -1 through the out value.
            Assert.False(RegistryAccess.GetRegistryValue(TestKey, "Count", out count));
            Assert.Equal(-1, count);
            // A missing value under an existing key cannot be deleted; a missing key counts as removed.
            Assert.False(RegistryAccess.RemoveRegistryValue(TestKey, "Count"));
            // The first call deletes the key with its remaining values; the second finds nothing
            // and is still expected to succeed.
            Assert.True(RegistryAccess.RemoveRegistryKey(TestKey));
            Assert.True(RegistryAccess.RemoveRegistryKey(TestKey));
        }

        [Fact]
        public void Autologon_settings_are_stored_in_winlogon()
        {
            // With no winlogon key, autologon is expected off and the user name empty rather than
            // null.
            Assert.False(AutoLogon.Enabled);
            Assert.Equal("", AutoLogon.Username);
            AutoLogon.Enabled = true;
            AutoLogon.Username = "support";
            AutoLogon.Domain = "SHOP";
            Assert.True(AutoLogon.Enabled);
            // Enabled is expected to be stored as the string "1" under AutoAdminLogon, read here
            // straight from the registry.
            Assert.Equal("1", Registry.LocalMachine.OpenSubKey(WinlogonKey).GetValue("AutoAdminLogon"));
            Assert.Equal("support", AutoLogon.Username);
            Assert.Equal("SHOP", AutoLogon.Domain);
            AutoLogon.Enabled = false;
            Assert.False(AutoLogon.Enabled);
        }

        [Fact]
        public void Visual_cpp_redistributables_need_their_install_and_service_pack_values()
        {
            // With no Servicing key the result is expected to be the empty flag set, 0.
            Assert.Equal((VcRedistributables)0, VcRedistributablesDetection.GetInstalledRedistributables(true));
            // Each version sits under version\RED\1033; 8.0 has only an Install value and is still
            // expected to count.
            Set(VcKey + @"\8.0\RED\1033", "Install", 1);
            Set(VcKey + @"\9.0\RED\1033", "Install", 1);
            Set(VcKey + @"\9.0\RED\1033", "SP", 0);
            Set(VcKey + @"\10.0\RED\1033", "Install", 1);
            Set(VcKey + @"\10.0\RED\1033", "SP", 0);
            // 2008 counts from SP1 on; 2010 only needs the SP value.
            Assert.Equal(VcRedistributables.VC8 | VcRedistributables.VC10, VcRedistributablesDetection.GetInstalledRedistributables(true));
            // Raising 9.0's SP from 0 to 1 is expected to add VC9 to the set.
            Set(VcKey + @"\9.0\RED\1033", "SP", 1);
            Assert.Equal(VcRedistributables.VC8 | VcRedistributables.VC9 | VcRedistributables.VC10, VcRedistributablesDetection.GetInstalledRedistributables(true));
        }

        [Fact]
        public void Framework_version_is_found_by_major_and_minor_with_its_service_pack()
        {
            // With no NDP key the lookup is expected to return null.
            Assert.Null(FrameworkVersionDetection.GetVersion(new Version(3, 5)));
            Set(NdpKey + @"\v2.0.50727", "Install", 1);
            Set(NdpKey + @"\v2.0.50727", "Version", "2.0.50727.4927");
            Set(NdpKey + @"\v2.0.50727", "SP", 2);
            Set(NdpKey + @"\v3.5", "Install", 1);
            Set(NdpKey + @"\v3.5", "Version", "3.5.30729.4926");
            Set(NdpKey + @"\v3.5", "SP", 1);
            // The v4 entry sits one level deeper, under Full, and that subkey name is expected
            // back as the Edition.
            Set(NdpKey + @"\v4\Full", "Install", 1);
            Set(NdpKey + @"\v4\Full", "Version", "4.8.03761");

            NetVersion net35 = FrameworkVersionDetection.GetVersion(new Version(3, 5));
            // The Version string 3.5.30729.4926 is expected to be parsed into all four parts.
            Assert.Equal(new Version(3, 5, 30729, 4926), net35.Version);
            Assert.Equal(1, net35.SP);
            // Asking for 4.8 is expected to match v4\Full, whose Version 4.8.03761 has major 4 and
            // minor 8.
            Assert.Equal("Full", FrameworkVersionDetection.GetVersion(new Version(4, 8)).Edition);
            // 3.0 is expected to give null even though both 2.0 and 3.5 are present.
            Assert.Null(FrameworkVersionDetection.GetVersion(new Version(3, 0)));

            // Setting Install to 0 is expected to hide an otherwise complete 3.5 entry.
            Set(NdpKey + @"\v3.5", "Install", 0);
            Assert.Null(FrameworkVersionDetection.GetVersion(new Version(3, 5)));
        }

        [Fact]
        public void Sql_server_instances_are_listed_with_their_version()
        {
            // Expected to be an empty list, not null.
            Assert.Empty(SqlServerVersionDetection.GetInstances());
            // Instance Names\SQL maps each instance name to an id, and that id names the key that
            // holds the version.
            Set(SqlKey + @"\Instance Names\SQL", "LORROLIO", "MSSQL10_50.LORROLIO");
            Set(SqlKey + @"\Instance Names\SQL", "MSSQLSERVER", "MSSQL.1");
            Set(SqlKey + @"\MSSQL10_50.LORROLIO\MSSQLServer\CurrentVersion", "CurrentVersion", "10.50.1600.1");

            var instances = SqlServerVersionDetection.GetInstances();
            Assert.Equal(2, instances.Count);
            var lorrolio = instances.Find(i => i.Name == "LORROLIO");
            Assert.Equal("MSSQL10_50.LORROLIO", lorrolio.Id);
            // A version of 10.50.1600.1 is expected to map to SQL Server 2008 R2.
            Assert.Equal(SqlServerVersion.SqlServer2008R2, lorrolio.SqlServer);
            // An instance without a version key is kept, as Unknown.
            Assert.Equal(SqlServerVersion.Unknown, instances.Find(i => i.Name == "MSSQLSERVER").SqlServer);
        }

        /// <summary>
        /// The same major version maps to different releases by build number: 8.00.2039 gives 2000
        /// SP4 and 8.00.194 gives 2000. A major version the table does not know, like 12, gives
        /// Unknown, and so does an unparsable string.
        /// </summary>
        [Theory]
        [InlineData("8.00.2039", SqlServerVersion.SqlServer2000SP4)]
        [InlineData("8.00.194", SqlServerVersion.SqlServer2000)]
        [InlineData("9.00.4035", SqlServerVersion.SqlServer2005SP3)]
        [InlineData("10.0.2531", SqlServerVersion.SqlServer2008SP1)]
        [InlineData("6.50.479", SqlServerVersion.SqlServer65SP5a)]
        [InlineData("7.00.1063", SqlServerVersion.SqlServer7SP4)]
        [InlineData("12.0.2000", SqlServerVersion.Unknown)]
        [InlineData("not a version", SqlServerVersion.Unknown)]
        public void Sql_server_version_numbers_map_to_releases(string version, SqlServerVersion expected)
        {
            // The id and name are fixed, so only the version string decides the release.
            Assert.Equal(expected, new SqlServerInstance("MSSQL.1", "MSSQLSERVER", version).SqlServer);
        }
    }
}
