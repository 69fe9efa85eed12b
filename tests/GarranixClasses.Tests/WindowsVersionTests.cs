/*
 * Checks WindowsVersionDetection by setting GARRANIX_ environment variables and then creating a
 * new detection to read its properties. Detect writes five of the seven settings; the edition test
 * sets GARRANIX_PRODUCTINFO itself, and GARRANIX_SUITEMASK is only ever cleared. Dispose sets all
 * seven to null, which removes them from the process environment, so values do not carry over from
 * one test to the next.
 */
using System;
using Microsoft.Win32;
using Xunit;

namespace Garranix.Classes.Tests
{
    /// <summary>
    /// Windows version detection through the Windows API stand-in, whose answers come from
    /// GARRANIX_ environment variables.
    /// </summary>
    public class WindowsVersionTests : IDisposable
    {
        /// <summary>
        /// Every setting a test may touch; Dispose clears them all.
        /// </summary>
        private static readonly string[] Settings =
            { "GARRANIX_WINVER", "GARRANIX_PRODUCTTYPE", "GARRANIX_SERVICEPACK", "GARRANIX_SERVERR2", "GARRANIX_ARCHITECTURE", "GARRANIX_PRODUCTINFO", "GARRANIX_SUITEMASK" };

        public void Dispose()
        {
            foreach (string setting in Settings)
                Environment.SetEnvironmentVariable(setting, null);
        }

        /// <summary>
        /// By default serverR2 is 0 and architecture is 9, the value for which Is64BitPlatform is
        /// expected true.
        /// </summary>
        private static WindowsVersionDetection Detect(string version, int productType, int servicePack, int serverR2 = 0, int architecture = 9)
        {
            Environment.SetEnvironmentVariable("GARRANIX_WINVER", version);
            Environment.SetEnvironmentVariable("GARRANIX_PRODUCTTYPE", productType.ToString());
            Environment.SetEnvironmentVariable("GARRANIX_SERVICEPACK", servicePack.ToString());
            Environment.SetEnvironmentVariable("GARRANIX_SERVERR2", serverR2.ToString());
            Environment.SetEnvironmentVariable("GARRANIX_ARCHITECTURE", architecture.ToString());
            return new WindowsVersionDetection();
        }

        [Fact]
        public void Workstation_with_service_pack_1_is_windows_7_sp1()
        {
            // Version 6.1.7601 with product type 1 and service pack 1 is expected to give Windows
            // 7 SP1 on a 64-bit platform.
            var detection = Detect("6.1.7601", 1, 1);
            Assert.Equal(WindowsVersion.Windows7, detection.WindowsVersion);
            Assert.Equal(WindowsVersionAndServicePack.Windows7_SP1, detection.WindowsVersionAndSP);
            Assert.Equal("Windows 7", detection.WindowsVersionString);
            Assert.Equal(1, detection.SPMajorVersion);
            Assert.True(detection.Is64BitPlatform);
        }

        /// <summary>
        /// The build 5.2.3790 gives four different results. With product type 3, the serverR2 flag
        /// chooses between 2003 R2 and 2003. With product type 1, architecture 9 gives XP
        /// Professional x64 with Unknown as the version and service pack pair, while architecture
        /// 12 gives Server 2003 SP2.
        /// </summary>
        [Theory]
        [InlineData("6.1.7600", 3, 0, 0, 9, WindowsVersion.WindowsServer2008R2, WindowsVersionAndServicePack.WindowsServer2008R2_RTM)]
        [InlineData("6.0.6002", 3, 2, 0, 9, WindowsVersion.WindowsServer2008, WindowsVersionAndServicePack.WindowsServer2008_SP2)]
        [InlineData("5.2.3790", 3, 2, 1, 0, WindowsVersion.WindowsServer2003R2, WindowsVersionAndServicePack.WindowsServer2003R2_SP2)]
        [InlineData("5.2.3790", 3, 1, 0, 0, WindowsVersion.WindowsServer2003, WindowsVersionAndServicePack.WindowsServer2003_SP1)]
        [InlineData("5.2.3790", 1, 2, 0, 9, WindowsVersion.WindowsXpProfessionalx64, WindowsVersionAndServicePack.Unknown)]
        [InlineData("5.2.3790", 1, 2, 0, 12, WindowsVersion.WindowsServer2003, WindowsVersionAndServicePack.WindowsServer2003_SP2)]
        public void Version_product_type_and_architecture_pick_the_windows_version(string version, int productType, int servicePack, int serverR2, int architecture, WindowsVersion expected, WindowsVersionAndServicePack expectedWithSP)
        {
            var detection = Detect(version, productType, servicePack, serverR2, architecture);
            Assert.Equal(expected, detection.WindowsVersion);
            Assert.Equal(expectedWithSP, detection.WindowsVersionAndSP);
        }

        [Fact]
        public void Architecture_decides_the_64_bit_platform()
        {
            // Only the architecture setting differs between the two calls: 9 is expected to give
            // 64-bit and 0 not.
            Assert.True(Detect("6.1.7601", 1, 1, 0, 9).Is64BitPlatform);
            Assert.False(Detect("6.1.7601", 1, 1, 0, 0).Is64BitPlatform);
        }

        [Fact]
        public void Edition_of_windows_6_comes_from_the_product_info()
        {
            // The edition rules follow Environment.OSVersion's major version, which under Mono is
            // the kernel's: 6 on these machines.
            Assert.Equal(6, Environment.OSVersion.Version.Major);
            // Set before Detect, which leaves GARRANIX_PRODUCTINFO alone; the value is a hex
            // string with a 0x prefix.
            Environment.SetEnvironmentVariable("GARRANIX_PRODUCTINFO", "0x04");
            var detection = Detect("6.1.7601", 1, 1);
            Assert.Equal(WindowsEdition.Enterprise, detection.WindowsEdition);
            // Expected to be the version name followed by "SP1".
            Assert.Equal("Windows 7 SP1", detection.WindowsVersionAndSPAsString);

            // A code with its own name in the table, and one newer than the table.
            Environment.SetEnvironmentVariable("GARRANIX_PRODUCTINFO", "0x38");
            // With product type 3, code 0x38 is expected to give its own edition string.
            Assert.Equal("Solution Embedded Server Edition", Detect("6.1.7601", 3, 1).WindowsEditionString);
            Environment.SetEnvironmentVariable("GARRANIX_PRODUCTINFO", "0xAB");
            // Code 0xAB is expected to fall outside the table and give EditionUnknown.
            Assert.Equal(WindowsEdition.EditionUnknown, Detect("6.1.7601", 1, 1).WindowsEdition);
        }

        [Fact]
        public void NT_4_service_pack_6_is_6a_only_with_its_hotfix_key()
        {
            const string hotfix = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Hotfix\Q246009";
            // Without the hotfix key, ServicePackString is expected to equal the test machine's
            // own Environment.OSVersion.ServicePack, not to depend on the GARRANIX_SERVICEPACK
            // value.
            Assert.Equal(Environment.OSVersion.ServicePack, Detect("4.0.1381", 1, 6).ServicePackString);
            // Dispose only closes the returned handle and leaves the empty key in place.
            Registry.LocalMachine.CreateSubKey(hotfix).Dispose();
            try
            {
                // With the key present, version 4.0 with service pack 6 is expected to read
                // "Service Pack 6a".
                Assert.Equal("Service Pack 6a", Detect("4.0.1381", 1, 6).ServicePackString);
            }
            finally
            {
                // Runs even when the assert fails, so the next run starts without the key.
                Registry.LocalMachine.DeleteSubKeyTree(hotfix, false);
            }
        }
    }
}
