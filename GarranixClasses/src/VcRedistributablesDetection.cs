/*
 * Reports which Visual C++ redistributables are installed by reading the Install and SP values
 * under the 8.0, 9.0 and 10.0 servicing keys through RegistryAccess. The Is...Installed methods
 * test for Install equal to 1, and the SP-level methods return the SP value or -1.
 * GetInstalledRedistributables combines these into VcRedistributables flags. The x86 flag is
 * passed unchanged to every registry read.
 */
using Microsoft.Win32;


namespace Garranix.Classes
{
    public static class VcRedistributablesDetection
    {
        // VC 8
        private const string RegKeyVC8 = "SOFTWARE\\Microsoft\\DevDiv\\VC\\Servicing\\8.0\\RED\\1033";
        private const string RegKeyVC8RegValueName = "Install";
        private const string RegKeyVC8SPxRegValueName = "SP";

        // VC 9
        private const string RegKeyVC9 = "SOFTWARE\\Microsoft\\DevDiv\\VC\\Servicing\\9.0\\RED\\1033";
        private const string RegKeyVC9RegValueName = "Install";
        private const string RegKeyVC9SPxRegValueName = "SP";

        // VC 10
        private const string RegKeyVC10 = "SOFTWARE\\Microsoft\\DevDiv\\VC\\Servicing\\10.0\\RED\\1033";
        private const string RegKeyVC10RegValueName = "Install";
        private const string RegKeyVC10SPxRegValueName = "SP";

        /// <summary>
        /// Starts with all three flags set and clears each one whose check fails. VC8 checks
        /// Install alone. VC9 also needs SP of at least 1, so Install=1 with SP=0 clears VC9. VC10
        /// needs SP &gt;= 0, which excludes only an unreadable SP value (-1).
        /// </summary>
        public static VcRedistributables GetInstalledRedistributables(bool x86)
        {
            var vc8Installed = IsVCRedist2005Installed(x86);
            var vc9Installed = IsVCRedist2008Installed(x86) && GetVCRedist2008SPLevel(x86) >= 1;
            var vc10Installed = IsVCRedist2010Installed(x86) && GetVCRedist2010SPLevel(x86) >= 0;

            var redistributablesInstalled = VcRedistributables.VC8 | VcRedistributables.VC9 | VcRedistributables.VC10;
            if (!vc8Installed)
            {
                redistributablesInstalled &= ~VcRedistributables.VC8;
            }
            if (!vc9Installed)
            {
                redistributablesInstalled &= ~VcRedistributables.VC9;
            }
            if (!vc10Installed)
            {
                redistributablesInstalled &= ~VcRedistributables.VC10;
            }

            return redistributablesInstalled;
        }

        public static bool IsVCRedist2005Installed(bool x86)
        {
            int res;
            // A missing value and a value other than 1 both give false.
            if (RegistryAccess.GetRegistryValue(RegKeyVC8, RegKeyVC8RegValueName, out res, x86))
            {
                if (res == 1)
                {
                    return true;
                }
            }
            return false;
        }

        public static int GetVCRedist2005SPLevel(bool x86)
        {
            int res;
            // -1 marks an SP value that couldn't be read, which keeps it distinct from a real
            // level 0.
            int spLevel = -1;
            if (RegistryAccess.GetRegistryValue(RegKeyVC8, RegKeyVC8SPxRegValueName, out res, x86))
            {
                spLevel = res;
            }
            return spLevel;
        }

        public static bool IsVCRedist2008Installed(bool x86)
        {
            int res;
            // Reads Install under the 9.0 key, returning true only for 1, the same test as for
            // 2005.
            if (RegistryAccess.GetRegistryValue(RegKeyVC9, RegKeyVC9RegValueName, out res, x86))
            {
                if (res == 1)
                {
                    return true;
                }
            }
            return false;
        }

        public static int GetVCRedist2008SPLevel(bool x86)
        {
            int res;
            // Returns -1 when unreadable; GetInstalledRedistributables needs at least 1 here.
            int spLevel = -1;
            if (RegistryAccess.GetRegistryValue(RegKeyVC9, RegKeyVC9SPxRegValueName, out res, x86))
            {
                spLevel = res;
            }
            return spLevel;
        }

        public static bool IsVCRedist2010Installed(bool x86)
        {
            int res;
            if (RegistryAccess.GetRegistryValue(RegKeyVC10, RegKeyVC10RegValueName, out res, x86))
            {
                if (res == 1)
                {
                    return true;
                }
            }
            return false;
        }

        public static int GetVCRedist2010SPLevel(bool x86)
        {
            int res;
            // Returns -1 when unreadable; GetInstalledRedistributables needs 0 or more here, so
            // any readable value passes.
            int spLevel = -1;
            if (RegistryAccess.GetRegistryValue(RegKeyVC10, RegKeyVC10SPxRegValueName, out res, x86))
            {
                spLevel = res;
            }
            return spLevel;
        }
    }
}
