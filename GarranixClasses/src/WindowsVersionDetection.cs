/*
 * Identifies the running Windows release, edition, service pack and processor architecture once,
 * in the constructor, and exposes the results through read-only properties. The constructor reads
 * Environment.OSVersion, fills an OSVERSIONINFOEX through GetVersionEx and a SYSTEM_INFO through
 * GetNativeSystemInfo or GetSystemInfo, and keeps all three in fields that the properties read
 * afterwards. When GetVersionEx succeeds, three static helpers derive the version, edition and
 * service pack text from those structures; when it fails, a registry-based fallback sets version
 * and edition instead. The detected version and the service pack major number are then mapped to
 * one combined enumeration value. The static IsWow64, IsApp32Bit and IsApp64Bit members work
 * without an instance.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Garranix.Classes
{
    /// <summary>
    /// https://stackoverflow.com/questions/19362111/get-windows-version-using-c-sharp/20968565
    /// Version      | Operating System               | PlatformID.Major | PlatformID.Minor | ProductType.Ver
    ///-----------------------------------------------------------------------------------
    ///Windows 95    | Windows 95 	      | Console::OSVersion::PlatformID::Win32Windows |  4 |  0 | NA  
    ///Windows 95 OSR2   | Windows 95 OSR2*  | Console::OSVersion::PlatformID::Win32Windows |  4 |  0 | NA  
    ///Windows 98    | Windows 98        | Console::OSVersion::PlatformID::Win32Windows |  4 | 10 | NA  
    ///Windows 98 SE | Windows 98 SE     | Console::OSVersion::PlatformID::Win32Windows |  4 | 10 | NA  
    ///Windows ME    | Windows ME        | Console::OSVersion::PlatformID::Win32Windows |  4 | 90 | NA  
    ///-----------------------------------------------------------------------------------
    ///Windows NT 4.0    | Windows NT 4.0    | Console::OSVersion::PlatformID::Win32NT | 4 | 0 | NA  
    ///Windows 2000      | Windows  2000     | Console::OSVersion::PlatformID::Win32NT | 5 | 0 | NA  
    ///Windows XP        | Windows  XP       | Console::OSVersion::PlatformID::Win32NT | 5 | 1 | NA  
    ///Windows 2003      | Windows  2003     | Console::OSVersion::PlatformID::Win32NT | 5 | 2 | VER_NT_SERVER  
    ///Home Server       | Windows Home Server     | Console::OSVersion::PlatformID::Win32NT | 5 | 2 |  SM_SERVERR2  
    ///Windows XP       | Windows XP Professional x64 Edition     | Console::OSVersion::PlatformID::Win32NT | 5 | 2 |  SM_SERVERR2(zero)  
    ///Windows Vista      | Windows Vista     | Console::OSVersion::PlatformID::Win32NT | 6 | 0 | VER_NT_WORKSTATION  
    ///Windows Server 2008      | Windows Server 2008     | Console::OSVersion::PlatformID::Win32NT | 6 | 0 | VER_NT_SERVER  
    ///Windows 7     | Windows 7 	  Windows 2003 R2    | Console::OSVersion::PlatformID::Win32NT | 6 | 1 | VER_NT_WORKSTATION  
    ///Windows R2     | Windows Server 2008 R2    | Console::OSVersion::PlatformID::Win32NT | 6 | 1 | VER_NT_SERVER  
    ///Windows 8      | Windows 8     | Console::OSVersion::PlatformID::Win32NT | 6 | 2 | VER_NT_WORKSTATION  
    ///Windows Server 2012      | Windows Server 2012     | Console::OSVersion::PlatformID::Win32NT | 6 | 2 | VER_NT_SERVER 
    /// </summary>     
    public class WindowsVersionDetection
    {
        /// <summary>
        /// The VER_NT_ values of OSVERSIONINFOEX.wProductType, not the PRODUCT_ types that
        /// GetProductInfo returns.
        /// </summary>
        private enum ProductType : byte
        {
            /// <summary>
            /// Each member takes its value from Constants, so the byte casts in the detection
            /// switches compare directly with wProductType; a wProductType equal to none of the
            /// three matches no case in those switches.
            /// </summary>
            VerNtWorkstation = Constants.VER_NT_WORKSTATION,
            VerNtDomainController = Constants.VER_NT_DOMAIN_CONTROLLER,
            VerNtServer = Constants.VER_NT_SERVER
        }

        /// <summary>
        /// Service pack text, set only when GetVersionEx succeeds; on the registry fallback path,
        /// and when OSVersion cannot be read, it stays null, so ServicePackString returns null.
        /// </summary>
        private string _sServicePack;
        /// <summary>
        /// Filled by the single GetVersionEx call in the constructor and read later by
        /// SPMajorVersion and SPMinorVersion, so those two always reflect that one call.
        /// </summary>
        private OSVERSIONINFOEX _osVersionInfoEx;
        /// <summary>
        /// Processor data from GetNativeSystemInfo or GetSystemInfo; both Is64BitPlatform and the
        /// XP x64 test in DetectWindowsVersion read its wProcessorArchitecture.
        /// </summary>
        private SYSTEM_INFO _sysInfo;
        /// <summary>
        /// Assigned only in the constructor, and left null when Environment.OSVersion throws there.
        /// </summary>
        private readonly OperatingSystem _operatingSystem;

        /// <summary>
        /// Specialied type of windows version detection, but not more
        /// detailed as the WindowsVersion type.
        /// </summary>
        public WindowsVersion WindowsVersion { get; private set; }
        /// <summary>
        /// Details of windows edition like Home or Professional.
        /// </summary>
        public WindowsEdition WindowsEdition { get; private set; }
        /// <summary>
        /// Enumeration of windows version and service pack installed.
        /// </summary>
        public WindowsVersionAndServicePack WindowsVersionAndSP { get; private set; }

        /// <summary>
        /// Specifies if the platform is some kind of Windows NT. For example
        /// Windows NT 4.0, Windows 2000 etc. return true. False is returned for the 
        /// Windows 98.
        /// </summary>
        public bool IsNTPlatform => _operatingSystem.Platform == PlatformID.Win32NT;
        /// <summary>
        /// Specifies if the platform is Windows 98.
        /// </summary>
        public bool IsWindowsPlatform => _operatingSystem.Platform == PlatformID.Win32Windows;
        /// <summary>
        /// Specifies if the platform is Windows 3.1.
        /// </summary>
        public bool IsWin32SPlatform => _operatingSystem.Platform == PlatformID.Win32S;
        /// <summary>
        /// Specifies major version of the installed Windows.
        /// </summary>
        public int MajorVersion => _operatingSystem.Version.Major;
        /// <summary>
        /// Specifies minor version of the installed Windows.
        /// </summary>
        public int MinorVersion => _operatingSystem.Version.Minor;
        /// <summary>
        /// Specifies Service Pack major version installed in the Windows.
        /// </summary>
        public int SPMajorVersion => _osVersionInfoEx.wServicePackMajor;
        /// <summary>
        /// Specifies Service Pack minor version installed in the Windows.
        /// </summary>
        public int SPMinorVersion => _osVersionInfoEx.wServicePackMinor;
        /// <summary>
        /// Specifies build number of installed Windows.
        /// </summary>
        public int BuildNumber => _operatingSystem.Version.Build;
        /// <summary>
        /// Specifies revision number of installed Windows.
        /// </summary>
        public int Revision => _operatingSystem.Version.Revision;
        /// <summary>
        /// The platform which is running.
        /// </summary>
        public PlatformID PlatformID => _operatingSystem.Platform;
        /// <summary>
        /// Specifies if the underlying platform is 32 bit.
        /// </summary>
        public bool Is32BitPlatform => !Is64BitPlatform;
        /// <summary>
        /// Specifies if the underlying platform is 64 bit.
        /// </summary>
        public bool Is64BitPlatform => _sysInfo.wProcessorArchitecture == ProcessorArchitecture.IA64 ||
                                       _sysInfo.wProcessorArchitecture == ProcessorArchitecture.AMD64 ||
                                       _sysInfo.wProcessorArchitecture == ProcessorArchitecture.ALPHA64;
        /// <summary>
        /// Specifies if this process is 32 bit.
        /// </summary>
        public static bool IsApp32Bit => (IntPtr.Size*8 == 32);
        /// <summary>
        /// Specifies if this processis 64 bit.
        /// </summary>
        public static bool IsApp64Bit => (IntPtr.Size*8 == 64);
        /// <summary>
        /// Specifies if this process is running under WoW64 layer.
        /// </summary>
        public static bool IsWow64
        {
            // Asks the OS through IsWow64Process first; only when that call reports failure does
            // it fall back to an environment-variable heuristic, and when the entry point is
            // absent it answers false. A 64-bit process gets false from IsWow64Process because
            // WoW64 hosts only 32-bit processes.
            get
            {
                bool isWow64;
                // The process handle is passed to IsWow64Process; the Process object is disposed
                // when the property returns.
                using var p = Process.GetCurrentProcess();
                var processHandle = p.Handle;

                try
                {
                    // The boolean return signals whether the call itself succeeded, not whether
                    // the process runs under WoW64; that answer arrives in isWow64.
                    if (!SafeNativeMethods.IsWow64Process(processHandle, out isWow64))
                    {
                        try
                        {
                            // a 32 bit process on a 64 bit platform runs under WoW64
                            var envvar = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                            // Example: a 32-bit process (IntPtr.Size 4, so 4*8 = 32) on a system
                            // that defines ProgramFiles(x86) yields true; a 64-bit process yields
                            // false whatever the variable holds.
                            isWow64 = !string.IsNullOrEmpty(envvar) && IsApp32Bit;
                        }
                        catch
                        {

                        }
                    }
                }
                catch (EntryPointNotFoundException)
                {
                    // kernel32.dll or IsWow64Process() isn't found on the current platform
                    isWow64 = false;
                }

                return isWow64;
            }
        }
        /// <summary>
        /// WindowsVersion enumeration as a string.
        /// </summary>
        public string WindowsVersionString => WindowsVersion.ToString2();
        /// <summary>
        /// WindowsEdition enumeration as a string.
        /// </summary>
        public string WindowsEditionString => WindowsEdition.ToString2();
        /// <summary>
        /// WindowsVersionAndServicePack enumeration as a string.
        /// </summary>
        public string WindowsVersionAndSPAsString => WindowsVersionAndSP.ToString2();
        /// <summary>
        /// PlatformID enumeration as a string.
        /// </summary>
        public string PlatformString => _operatingSystem.Platform.ToString2();
        /// <summary>
        /// Windows Service Pack detailed information.
        /// </summary>
        public string ServicePackString => _sServicePack;
        /// <summary>
        /// Constructs an instance of this class. No special steps 
        /// are required to create an instance of this class.
        /// </summary>
        public WindowsVersionDetection()
        {
            // Stays true only when Environment.OSVersion succeeds; every later step that reads
            // _operatingSystem is gated on it.
            var osVersionRead = true;

            // On Windows 2000, the call to Environment.OSVersion raises an exception, apparently because 
            //  of its implementation of RtlVerifyVersionInfo.
            try
            {
                // Read once; MajorVersion, MinorVersion, BuildNumber, Revision and PlatformID all
                // come from this snapshot.
                _operatingSystem = Environment.OSVersion;
            }
            catch
            {
                osVersionRead = false;
            }

            _osVersionInfoEx = new OSVERSIONINFOEX();
            // These defaults remain when OSVersion cannot be read or when the detection below
            // finds no matching case.
            WindowsVersion = WindowsVersion.Unknown;
            WindowsEdition = WindowsEdition.EditionUnknown;
            // GetVersionEx uses dwOSVersionInfoSize to decide which structure layout it is
            // filling, so it has to be set before the call; sizing it as OSVERSIONINFOEX requests
            // the extended fields such as wProductType, wSuiteMask and the service pack numbers.
            _osVersionInfoEx.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            // The boolean result chooses the detection path below: true derives everything from
            // the structure, false uses the registry fallback.
            var result = SafeNativeMethods.GetVersionEx(ref _osVersionInfoEx);
            _sysInfo = new SYSTEM_INFO();

            // Reads _operatingSystem only when the earlier read succeeded; otherwise, as on Windows
            // 2000, GetSystemInfo is used. The test accepts 5.1 and above, so Windows 2000 (5.0)
            // and NT 4.0 take the GetSystemInfo path.
            if (osVersionRead && (_operatingSystem.Version.Major > 5 || (_operatingSystem.Version.Major == 5 && _operatingSystem.Version.Minor >= 1)))
            {
                // GetNativeSystemInfo is supported only by versions of Windows starting from Windows XP
                SafeNativeMethods.GetNativeSystemInfo(ref _sysInfo);
            }
            else
            {
                // GetSystemInfo reports the architecture as seen by the calling process, whereas
                // GetNativeSystemInfo reports the machine's own, so on this path a 32-bit process
                // on a 64-bit system sees a 32-bit architecture.
                SafeNativeMethods.GetSystemInfo(ref _sysInfo);
            }


            // When OSVersion could not be read, no detection runs at all, leaving WindowsVersion
            // at Unknown, WindowsEdition at EditionUnknown and WindowsVersionAndSP at its default
            // value.
            if (osVersionRead)
            {
                if (result)
                {
                    // Has to run after the system-info call above, because the XP Professional x64
                    // test inside reads the processor architecture from _sysInfo.
                    WindowsVersion = DetectWindowsVersion(_osVersionInfoEx, _sysInfo);
                    // Branches on the managed major version from _operatingSystem rather than on
                    // dwMajorVersion from the structure.
                    WindowsEdition = DetectWindowsEdition(_osVersionInfoEx, _operatingSystem);
                    _sServicePack = DetectWindowsServicePack(_osVersionInfoEx, _operatingSystem);
                }
                else
                {
                    // Sets WindowsVersion and WindowsEdition directly from the ProductOptions
                    // registry value; _sServicePack stays null on this path.
                    DetectAncientWindowsVersion();
                }

                // Runs on both paths; SPMajorVersion reads wServicePackMajor from the structure
                // that GetVersionEx was given, whatever the call returned. Example: Windows7 with
                // wServicePackMajor 1 gives Windows7_SP1.
                WindowsVersionAndSP = CombineWindowsVersionAndServicePack(WindowsVersion, SPMajorVersion);
            }
        }

        #region Private methods
        /// <summary>
        /// Walks dwPlatformId, then dwMajorVersion, then dwMinorVersion or wProductType, and
        /// returns Unknown for any combination with no case, such as NT 6.3 or any major above 6.
        /// Example: platform Win32NT, version 6.1 and wProductType equal to VerNtWorkstation gives
        /// Windows7; the same version with any other product type gives WindowsServer2008R2.
        /// </summary>
        private static WindowsVersion DetectWindowsVersion(OSVERSIONINFOEX osVersionInfoEx, SYSTEM_INFO sysInfo)
        {
            var currWindowsVersion = WindowsVersion.Unknown;

            // dwPlatformId is compared against the managed PlatformID values cast to int, so both
            // enumerations must agree numerically for these cases to match.
            switch (osVersionInfoEx.dwPlatformId)
            {
                // Win32S needs no version numbers; the platform alone decides the result.
                case (int)PlatformID.Win32S: // Windows 32s
                    {
                        currWindowsVersion = WindowsVersion.Windows32S;
                        break;
                    }
                case (int)PlatformID.Win32Windows: // Windows 9x
                    {
                        // Only major version 4 is recognised on the 9x platform; any other major
                        // leaves the result Unknown.
                        switch (osVersionInfoEx.dwMajorVersion)
                        {
                            case 4:
                                {
                                    switch (osVersionInfoEx.dwMinorVersion)
                                    {
                                        // The first character of szCSDVersion separates the OSR2
                                        // release: 'B' or 'C' gives Windows95OSR2, any other
                                        // character gives Windows95.
                                        case 0:
                                            {
                                                // Windows 95 and potentially Windows 95 OSR2
                                                currWindowsVersion =
                                                    osVersionInfoEx.szCSDVersion[0] is 'B' or 'C' ?
                                                        WindowsVersion.Windows95OSR2 : WindowsVersion.Windows95;
                                                break;
                                            }
                                        // Here only 'A' as the first CSD character selects
                                        // Windows98SE; everything else is plain Windows98.
                                        case 10:
                                            {
                                                // Windows 98 and potentially Windows 98 Second Edition
                                                currWindowsVersion =
                                                    osVersionInfoEx.szCSDVersion[0] is 'A' ?
                                                    WindowsVersion.Windows98SE : WindowsVersion.Windows98;
                                                break;
                                            }
                                        case 90:
                                            {
                                                // Windows Millennium
                                                currWindowsVersion = WindowsVersion.WindowsMillennium;
                                                break;
                                            }
                                    }

                                    break;
                                }
                        }

                        break;
                    }
                // NT majors 3 to 6 are mapped; any newer major falls out of this switch and
                // returns Unknown.
                case (int)PlatformID.Win32NT: // Windows NT
                    {
                        switch (osVersionInfoEx.dwMajorVersion)
                        {
                            // Every NT major 3 maps to NT 3.51 regardless of the minor version.
                            case 3:
                                {
                                    currWindowsVersion = WindowsVersion.WindowsNT351;
                                    break;
                                }
                            case 4:
                                {
                                    // Only the workstation and server product types are matched,
                                    // so an NT 4.0 domain controller leaves the result Unknown.
                                    switch (osVersionInfoEx.wProductType)
                                    {
                                        case (byte)ProductType.VerNtWorkstation:
                                            {
                                                // Windows NT 4.0
                                                currWindowsVersion = WindowsVersion.WindowsNT40;
                                                break;
                                            }
                                        case (byte)ProductType.VerNtServer:
                                            {
                                                // Windows NT 4.0 Server
                                                currWindowsVersion = WindowsVersion.WindowsNT40Server;
                                                break;
                                            }
                                    }
                                    break;
                                }
                            case 5:
                                {
                                    // Minors 0, 1 and 2 are mapped; any other 5.x minor returns
                                    // Unknown.
                                    switch (osVersionInfoEx.dwMinorVersion)
                                    {
                                        case 0:
                                            {
                                                currWindowsVersion = WindowsVersion.Windows2000;
                                                break;
                                            }
                                        case 1:
                                            {
                                                currWindowsVersion = WindowsVersion.WindowsXp;
                                            break;
                                            }
                                        case 2:
                                            {
                                                // This is an equality test on the whole suite mask,
                                                // not a bit test, so a mask carrying
                                                // HomeServerEdition together with any other bit does
                                                // not select Home Server.
                                                if (osVersionInfoEx.wSuiteMask == (ushort)SuiteMask.HomeServerEdition)
                                                {
                                                    currWindowsVersion = WindowsVersion.WindowsHomeServer;
                                                    break;
                                                }
                                                // A workstation product type at 5.2 counts as XP
                                                // Professional x64 only when the architecture is
                                                // AMD64; a workstation on any other architecture
                                                // falls through to the Server 2003 test below.
                                                if (osVersionInfoEx.wProductType == (byte)ProductType.VerNtWorkstation &&
                                                    sysInfo.wProcessorArchitecture == ProcessorArchitecture.AMD64)
                                                {
                                                    currWindowsVersion = WindowsVersion.WindowsXpProfessionalx64;
                                                    break;
                                                }
                                                // SM_SERVERR2 is nonzero on the R2 release and zero
                                                // otherwise, which separates Server 2003 from Server
                                                // 2003 R2.
                                                currWindowsVersion = SafeNativeMethods.GetSystemMetrics(Constants.SM_SERVERR2) == 0 ?
                                                    WindowsVersion.WindowsServer2003 : WindowsVersion.WindowsServer2003R2;
                                                break;
                                            }
                                    }
                                    break;
                                }
                            case 6:
                                {
                                    // Minors 0 to 2 are mapped; any other 6.x minor returns
                                    // Unknown.
                                    switch (osVersionInfoEx.dwMinorVersion)
                                    {
                                        case 0:
                                            {
                                                // At major 6 the workstation product type picks the
                                                // client release, and every other product type,
                                                // domain controller included, picks the server
                                                // release.
                                                currWindowsVersion = osVersionInfoEx.wProductType == (byte)ProductType.VerNtWorkstation ?
                                                    WindowsVersion.WindowsVista : WindowsVersion.WindowsServer2008;
                                                break;
                                            }
                                        case 1:
                                            {
                                                currWindowsVersion = osVersionInfoEx.wProductType == (byte)ProductType.VerNtWorkstation ?
                                                    WindowsVersion.Windows7 : WindowsVersion.WindowsServer2008R2;
                                                break;
                                            }
                                        case 2:
                                            {
                                                currWindowsVersion = osVersionInfoEx.wProductType == (byte)ProductType.VerNtWorkstation ?
                                                    WindowsVersion.Windows8 : WindowsVersion.WindowsServer2012;
                                                break;
                                            }
                                    }
                                    break;
                                }
                        }

                        break;
                    }
            }

            return currWindowsVersion;
        }

        /// <summary>
        /// Used when GetVersionEx fails: reads the ProductType string under ProductOptions and
        /// combines it, after uppercasing, with the managed major and minor version. The three
        /// tests are separate ifs, but the strings differ, so at most one block applies. Example:
        /// "LanmanNT" at version 5.0 gives Windows2000 with edition Server; "WinNT" at version 5.x
        /// matches no version test, so both properties keep their Unknown defaults.
        /// </summary>
        private void DetectAncientWindowsVersion()
        {
            string productType;

            RegistryAccess.GetRegistryValue("SYSTEM\\CurrentControlSet\\Control\\ProductOptions", "ProductType",
                out productType);

            // WINNT is mapped only for major 4 and below, and always to NT 4.0 Workstation.
            if (productType.ToUpper().Equals("WINNT") && _operatingSystem.Version.Major <= 4)
            {
                WindowsVersion = WindowsVersion.WindowsNT40;
                WindowsEdition = WindowsEdition.Workstation;
            }

            // Compared after uppercasing, so a registry value such as "LanmanNT" matches this
            // test.
            if (productType.ToUpper().Equals("LANMANNT"))
            {
                // For 5.2 only the version is set, so WindowsEdition stays EditionUnknown on this
                // branch.
                if (_operatingSystem.Version.Major == 5 && _operatingSystem.Version.Minor == 2)
                    WindowsVersion = WindowsVersion.WindowsServer2003;
                if (_operatingSystem.Version.Major == 5 && _operatingSystem.Version.Minor == 0)
                {
                    WindowsVersion = WindowsVersion.Windows2000;
                    WindowsEdition = WindowsEdition.Server;
                }
                // Major 4 and below, including 3.x, is reported as NT 4.0.
                if (_operatingSystem.Version.Major <= 4)
                {
                    WindowsVersion = WindowsVersion.WindowsNT40;
                    WindowsEdition = WindowsEdition.Server;
                }
            }
            // SERVERNT maps 5.2 and major 4 or below to EnterpriseServer, but 5.0 to
            // AdvancedServer.
            if (productType.ToUpper().Equals("SERVERNT"))
            {
                if (_operatingSystem.Version.Major == 5 && _operatingSystem.Version.Minor == 2)
                {
                    WindowsVersion = WindowsVersion.WindowsServer2003;
                    WindowsEdition = WindowsEdition.EnterpriseServer;
                }
                if (_operatingSystem.Version.Major == 5 && _operatingSystem.Version.Minor == 0)
                {
                    WindowsVersion = WindowsVersion.Windows2000;
                    WindowsEdition = WindowsEdition.AdvancedServer;
                }
                if (_operatingSystem.Version.Major <= 4)
                {
                    WindowsVersion = WindowsVersion.WindowsNT40;
                    WindowsEdition = WindowsEdition.EnterpriseServer;
                }
            }
        }

        /// <summary>
        /// Chooses the edition from wProductType and wSuiteMask bits for majors 4 and 5, and asks
        /// GetProductInfo for major 6; any other major, and any product type a branch does not
        /// handle such as a domain controller, returns EditionUnknown.
        /// </summary>
        private static WindowsEdition DetectWindowsEdition(OSVERSIONINFOEX osVersionInfoEx, OperatingSystem operatingSystem)
        {
            var currWindowsEdition = WindowsEdition.EditionUnknown;

            switch (operatingSystem.Version.Major)
            {
                // Windows NT 4.0
                case 4:
                    {
                        switch (osVersionInfoEx.wProductType)
                        {
                            case (byte)ProductType.VerNtWorkstation:
                                {
                                    // Windows NT 4.0 Workstation
                                    currWindowsEdition = WindowsEdition.Workstation;
                                    break;
                                }
                            case (byte)ProductType.VerNtServer:
                                {
                                    // Bit test: a server whose suite mask has the Enterprise bit
                                    // set is Enterprise Server, whatever other bits are present;
                                    // otherwise it is Standard Server.
                                    if ((osVersionInfoEx.wSuiteMask & (uint)SuiteMask.Enterprise) != 0)
                                    {
                                        // Windows NT Enterprise Server
                                        currWindowsEdition = WindowsEdition.EnterpriseServer;
                                    }
                                    else
                                    {
                                        // Windows NT Server
                                        currWindowsEdition = WindowsEdition.StandardServer;
                                    }

                                    break;
                                }
                        }

                        break;
                    }
                case 5:
                    {
                        switch (osVersionInfoEx.wProductType)
                        {
                            // Any 5.x minor with a workstation product type lands here; only the
                            // Personal suite bit separates Personal from Professional. Example: a
                            // mask with the Personal bit gives Personal, a mask of zero gives
                            // Professional.
                            case (byte)ProductType.VerNtWorkstation:
                                {
                                    // Windows XP
                                    currWindowsEdition = ((osVersionInfoEx.wSuiteMask & (ushort)SuiteMask.Personal) != 0) ? WindowsEdition.Personal : WindowsEdition.Professional;
                                    break;
                                }
                            case (byte)ProductType.VerNtServer:
                                {
                                    switch (operatingSystem.Version.Minor)
                                    {
                                        // Windows 2000
                                        case 0:
                                            {
                                                // The checks run in order, so a mask with both
                                                // Datacenter and Enterprise bits is reported as
                                                // DatacenterServer; on 5.0 the Enterprise bit maps
                                                // to AdvancedServer and no bit at all maps to
                                                // Server.
                                                if ((osVersionInfoEx.wSuiteMask & (uint)SuiteMask.DatacenterEdition) != 0)
                                                {
                                                    currWindowsEdition = WindowsEdition.DatacenterServer;
                                                }
                                                else if ((osVersionInfoEx.wSuiteMask & (uint)SuiteMask.Enterprise) != 0)
                                                {
                                                    currWindowsEdition = WindowsEdition.AdvancedServer;
                                                }
                                                else
                                                {
                                                    currWindowsEdition = WindowsEdition.Server;
                                                }

                                                break;
                                            }
                                        // Every minor other than 0 adds a Blade test for WebServer
                                        // and maps the Enterprise bit to EnterpriseServer instead
                                        // of AdvancedServer; no matching bit gives StandardServer.
                                        default:
                                            {
                                                if ((osVersionInfoEx.wSuiteMask & (uint)SuiteMask.DatacenterEdition) != 0)
                                                {
                                                    currWindowsEdition = WindowsEdition.DatacenterServer;
                                                }
                                                else if ((osVersionInfoEx.wSuiteMask & (uint)SuiteMask.Enterprise) != 0)
                                                {
                                                    currWindowsEdition = WindowsEdition.EnterpriseServer;
                                                }
                                                else if ((osVersionInfoEx.wSuiteMask & (uint)SuiteMask.Blade) != 0)
                                                {
                                                    currWindowsEdition = WindowsEdition.WebServer;
                                                }
                                                else
                                                {
                                                    currWindowsEdition = WindowsEdition.StandardServer;
                                                }
                                                break;
                                            }
                                    }

                                    break;
                                }
                        }

                        break;
                    }
                case (6):
                    {
                        // The service pack numbers from the structure are passed as the service
                        // pack arguments; the product type it writes out is mapped by
                        // ToWindowsEdition and returned directly, bypassing currWindowsEdition.
                        SafeNativeMethods.GetProductInfo(osVersionInfoEx.dwMajorVersion, osVersionInfoEx.dwMinorVersion,
                            osVersionInfoEx.wServicePackMajor, osVersionInfoEx.wServicePackMinor, out var productType);
                        return productType.ToWindowsEdition();
                    }
            }

            return currWindowsEdition;
        }

        /// <summary>
        /// Returns the managed ServicePack string in every case but one: major 4 with CSD text
        /// exactly "Service Pack 6" and the Q246009 hotfix key present yields "Service Pack 6a".
        /// </summary>
        private static string DetectWindowsServicePack(OSVERSIONINFOEX osVersionInfoEx, OperatingSystem operatingSystem)
        {
            string servicePack;

            if (osVersionInfoEx.dwMajorVersion == 4 &&
                osVersionInfoEx.szCSDVersion.Equals("Service Pack 6"))
            {
                // OpenSubKey returns null when the key does not exist, which the null test below
                // relies on; opening it read-only is enough because only its presence matters.
                var hotfixKey =
                    Registry.LocalMachine.OpenSubKey(
                        @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Hotfix\Q246009");
                // The hotfix key's presence is what selects the SP6a text; without the key the
                // plain text from the managed API is kept.
                if (hotfixKey == null)
                {
                    servicePack = operatingSystem.ServicePack;
                }
                else
                {
                    servicePack = "Service Pack 6a";
                    // Only the key opened here needs closing; the null branch holds nothing to
                    // release.
                    hotfixKey.Close();
                }
            }
            else
            {
                servicePack = operatingSystem.ServicePack;
            }

            return servicePack;
        }

        /// <summary>
        /// Pairs a WindowsVersion with the service pack major number; each version has its own set
        /// of recognised numbers and everything else maps to Unknown. Versions with no case at all,
        /// such as WindowsXpProfessionalx64, keep the initial Unknown. Example: WindowsXp with 3
        /// gives WindowsXP_SP3, with 4 gives Unknown.
        /// </summary>
        private static WindowsVersionAndServicePack CombineWindowsVersionAndServicePack(WindowsVersion windowsVersion, int spMajorVersion)
        {
            var winvasp = WindowsVersionAndServicePack.Unknown;

            switch (windowsVersion)
            {
                // These versions have no combined values, so they map to Unknown whatever the
                // service pack number.
                case WindowsVersion.Unknown:
                case WindowsVersion.Windows32S:
                case WindowsVersion.Windows95:
                case WindowsVersion.Windows95OSR2:
                case WindowsVersion.Windows98:
                case WindowsVersion.Windows98SE:
                case WindowsVersion.WindowsMillennium:
                case WindowsVersion.WindowsNT351:
                case WindowsVersion.WindowsNT40:
                case WindowsVersion.WindowsNT40Server:
                case WindowsVersion.WindowsHomeServer:
                    {
                        winvasp = WindowsVersionAndServicePack.Unknown;
                        break;
                    }
                case WindowsVersion.Windows2000:
                    {
                        // Only service pack 4 is mapped for Windows 2000; 0 to 3 and anything
                        // higher give Unknown.
                        switch (spMajorVersion)
                        {
                            case 0:
                            case 1:
                            case 2:
                            case 3:
                                {
                                    winvasp = WindowsVersionAndServicePack.Unknown;
                                    break;
                                }
                            case 4:
                                {
                                    winvasp = WindowsVersionAndServicePack.Windows2000_SP4;
                                    break;
                                }
                            default:
                                {
                                    winvasp = WindowsVersionAndServicePack.Unknown;
                                    break;
                                }
                        }

                        break;
                    }
                case WindowsVersion.WindowsXp:
                    {
                        // XP maps service packs 0 to 3, with 0 standing for the RTM value.
                        switch (spMajorVersion)
                        {
                            case 0:
                                {
                                    winvasp = WindowsVersionAndServicePack.WindowsXP_RTM;
                                    break;
                                }
                            case 1:
                                {
                                    winvasp = WindowsVersionAndServicePack.WindowsXP_SP1;
                                    break;
                                }
                            case 2:
                                {
                                    winvasp = WindowsVersionAndServicePack.WindowsXP_SP2;
                                    break;
                                }
                            case 3:
                                {
                                    winvasp = WindowsVersionAndServicePack.WindowsXP_SP3;
                                    break;
                                }
                            default:
                                {
                                    winvasp = WindowsVersionAndServicePack.Unknown;
                                    break;
                                }
                        }

                        break;
                    }
                case WindowsVersion.WindowsVista:
                    {
                        // Vista, like Windows 7, Server 2003, Server 2008 and Server 2008 R2
                        // below, maps service packs 0 to 2 with 0 as RTM.
                        switch (spMajorVersion)
                        {
                            case 0:
                                {
                                    winvasp = WindowsVersionAndServicePack.WindowsVista_RTM;
                                    break;
                                }
                            case 1:
                                {
                                    winvasp = WindowsVersionAndServicePack.WindowsVista_SP1;
                                    break;
                                }
                            case 2:
                                {
                                    winvasp = WindowsVersionAndServicePack.WindowsVista_SP2;
                                    break;
                                }
                            default:
                                {
                                    winvasp = WindowsVersionAndServicePack.Unknown;
                                    break;
                                }
                        }

                        break;
                    }
                case WindowsVersion.Windows7:
                    {
                        switch (spMajorVersion)
                        {
                            case 0:
                                {
                                    winvasp = WindowsVersionAndServicePack.Windows7_RTM;
                                    break;
                                }
                            case 1:
                                {
                                    winvasp = WindowsVersionAndServicePack.Windows7_SP1;
                                    break;
                                }
                            case 2:
                                {
                                    winvasp = WindowsVersionAndServicePack.Windows7_SP2;
                                    break;
                                }
                            default:
                                {
                                    winvasp = WindowsVersionAndServicePack.Unknown;
                                    break;
                                }
                        }

                        break;
                    }
                case WindowsVersion.WindowsServer2003:
                    {
                        switch (spMajorVersion)
                        {
                            case 0:
                                {
                                    winvasp = WindowsVersionAndServicePack.WindowsServer2003_RTM;
                                    break;
                                }
                            case 1:
                                {
                                    winvasp = WindowsVersionAndServicePack.WindowsServer2003_SP1;
                                    break;
                                }
                            case 2:
                                {
                                    winvasp = WindowsVersionAndServicePack.WindowsServer2003_SP2;
                                    break;
                                }
                            default:
                                {
                                    winvasp = WindowsVersionAndServicePack.Unknown;
                                    break;
                                }
                        }

                        break;
                    }
                case WindowsVersion.WindowsServer2003R2:
                    {
                        // The R2 release has no RTM value here, so service pack 0 gives Unknown
                        // while 1 and 2 are mapped.
                        switch (spMajorVersion)
                        {
                            case 0:
                                {
                                    winvasp = WindowsVersionAndServicePack.Unknown;
                                    break;
                                }
                            case 1:
                                {
                                    winvasp = WindowsVersionAndServicePack.WindowsServer2003R2_SP1;
                                    break;
                                }
                            case 2:
                                {
                                    winvasp = WindowsVersionAndServicePack.WindowsServer2003R2_SP2;
                                    break;
                                }
                            default:
                                {
                                    winvasp = WindowsVersionAndServicePack.Unknown;
                                    break;
                                }
                        }

                        break;
                    }
                case WindowsVersion.WindowsServer2008:
                    {
                        switch (spMajorVersion)
                        {
                            case 0:
                                {
                                    winvasp = WindowsVersionAndServicePack.WindowsServer2008_RTM;
                                    break;
                                }
                            case 1:
                                {
                                    winvasp = WindowsVersionAndServicePack.WindowsServer2008_SP1;
                                    break;
                                }
                            case 2:
                                {
                                    winvasp = WindowsVersionAndServicePack.WindowsServer2008_SP2;
                                    break;
                                }
                            default:
                                {
                                    winvasp = WindowsVersionAndServicePack.Unknown;
                                    break;
                                }
                        }

                        break;
                    }
                case WindowsVersion.WindowsServer2008R2:
                    {
                        switch (spMajorVersion)
                        {
                            case 0:
                                {
                                    winvasp = WindowsVersionAndServicePack.WindowsServer2008R2_RTM;
                                    break;
                                }
                            case 1:
                                {
                                    winvasp = WindowsVersionAndServicePack.WindowsServer2008R2_SP1;
                                    break;
                                }
                            case 2:
                                {
                                    winvasp = WindowsVersionAndServicePack.WindowsServer2008R2_SP2;
                                    break;
                                }
                            default:
                                {
                                    winvasp = WindowsVersionAndServicePack.Unknown;
                                    break;
                                }
                        }

                        break;
                    }
                case WindowsVersion.Windows8:
                    {
                        // Windows 8 and Server 2012 accept only 0 and 1; service pack 2 or higher
                        // gives Unknown.
                        switch (spMajorVersion)
                        {
                            case 0:
                                {
                                    winvasp = WindowsVersionAndServicePack.Windows8_RTM;
                                    break;
                                }
                            case 1:
                                {
                                    winvasp = WindowsVersionAndServicePack.Windows8_SP1;
                                    break;
                                }
                            default:
                                {
                                    winvasp = WindowsVersionAndServicePack.Unknown;
                                    break;
                                }
                        }
                        break;
                    }
                case WindowsVersion.WindowsServer2012:
                    {
                        switch (spMajorVersion)
                        {
                            case 0:
                                {
                                    winvasp = WindowsVersionAndServicePack.WindowsServer2012_RTM;
                                    break;
                                }
                            case 1:
                                {
                                    winvasp = WindowsVersionAndServicePack.WindowsServer2012_SP1;
                                    break;
                                }
                            default:
                                {
                                    winvasp = WindowsVersionAndServicePack.Unknown;
                                    break;
                                }
                        }
                        break;
                    }
            }

            // Callers get Unknown both for unmapped service pack numbers and for undetected
            // versions, so this value alone cannot tell those two cases apart.
            return winvasp;
        }

        #endregion
    }
}
