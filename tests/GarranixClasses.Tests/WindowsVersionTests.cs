using System;
using Garranix.Classes;
using Xunit;

namespace Garranix.Classes.Tests
{
    /// <summary>
    /// L1 through the Windows API stand-in, whose answers come from GARRANIX_ environment variables.
    /// </summary>
    public class WindowsVersionTests
    {
        [Fact]
        public void Workstation_with_service_pack_1_is_windows_7_sp1()
        {
            var detection = new WindowsVersionDetection();
            Assert.Equal(WindowsVersion.Windows7, detection.WindowsVersion);
            Assert.Equal(WindowsVersionAndServicePack.Windows7_SP1, detection.WindowsVersionAndSP);
            Assert.Equal(1, detection.SPMajorVersion);
            Assert.Equal("Windows 7", detection.WindowsVersionString);
        }
    }
}
