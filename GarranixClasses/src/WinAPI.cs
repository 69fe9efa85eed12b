/*
 * Native declarations for reading Windows version, edition and processor details through kernel32
 * and user32, plus the enums that WMI and native results are cast into. The structs mirror native
 * layouts and are filled by the P/Invoke methods, while Constants supplies values compared with
 * struct fields or passed to GetSystemMetrics. Extensions adds major/minor version matching and
 * lenient integer parsing.
 */
namespace Garranix.Classes {
	using System;
	using System.Runtime.InteropServices;
	using System.Security.Principal;

	internal class Constants {
		/// <summary>
		/// Declared uint because 0x80000000 does not fit in an int.
		/// </summary>
		public const uint VER_SERVER_NT = 0x80000000;
		public const uint VER_WORKSTATION_NT = 0x40000000;
		public const int VER_NT_WORKSTATION = 1;
		public const int VER_NT_DOMAIN_CONTROLLER = 2;
		public const int VER_NT_SERVER = 3;
		/// <summary>
		/// These are indexes for GetSystemMetrics, where a nonzero result means the feature is
		/// present, e.g. SM_SERVERR2 is nonzero on Server 2003 R2.
		/// </summary>
		public const int SM_TABLETPC = 86;
		public const int SM_MEDIACENTER = 87;
		public const int SM_STARTER = 88;
		public const int SM_SERVERR2 = 89;

	}

	internal static class Extensions {
		/// <summary>
		/// Only Major and Minor are compared, so 4.0.30319 matches 4.0; a null Version on either
		/// side throws NullReferenceException.
		/// </summary>
		public static bool CompareMajorMinor(this NetVersion version1, Version version2) {
			return version1.Version.Major == version2.Major && version1.Version.Minor == version2.Minor;
		}
		/// <summary>
		/// Null, empty, non-numeric text such as "12.5", and values outside the int range all give
		/// 0, which can't be told apart from a parsed "0".
		/// </summary>
		public static int ToInt(this string sSource) {
			int nResult;
			if (!Int32.TryParse(sSource, out nResult)) {
				nResult = 0;
			}
			return nResult;
		}
	}

	/// <summary>
	/// Relies on implicit numbering 0 to 3, matching dwPlatformId; inserting or reordering members
	/// changes what casts from that field produce.
	/// </summary>
	internal enum PlatformVersion {
		WIN32S,
		WIN32_WINDOWS,
		WIN32_NT,
		WIN32_CE
	}


	/// <summary>
	/// GetBool casts a WMI 0 or 1 straight into False or True; -1 marks a value that could not be
	/// read, and any other number stays unnamed.
	/// </summary>
	public enum AdvBool {
		Not_Supported = -1,
		False = 0,
		True = 1
	}

	/// <summary>
	/// Edition codes returned by GetProductInfo; codes not listed, such as those above 0x47, come
	/// through as unnamed values.
	/// </summary>
	internal enum ProductType {
		UNDEFINED = 0,
		ULTIMATE = 0x00000001,
		HOME_BASIC = 0x00000002,
		HOME_PREMIUM = 0x00000003,
		ENTERPRISE = 0x00000004,
		HOME_BASIC_N = 0x00000005,
		BUSINESS = 0x00000006,
		STANDARD_SERVER = 0x00000007,
		DATACENTER_SERVER = 0x00000008,
		SMALLBUSINESS_SERVER = 0x00000009,
		ENTERPRISE_SERVER = 0x0000000A,
		STARTER = 0x0000000B,
		DATACENTER_SERVER_CORE = 0x0000000C,
		STANDARD_SERVER_CORE = 0x0000000D,
		ENTERPRISE_SERVER_CORE = 0x0000000E,
		ENTERPRISE_SERVER_IA64 = 0x0000000F,
		BUSINESS_N = 0x00000010,
		WEB_SERVER = 0x00000011,
		CLUSTER_SERVER = 0x00000012,
		HOME_SERVER = 0x00000013,
		STORAGE_EXPRESS_SERVER = 0x00000014,
		STORAGE_STANDARD_SERVER = 0x00000015,
		STORAGE_WORKGROUP_SERVER = 0x00000016,
		STORAGE_ENTERPRISE_SERVER = 0x00000017,
		SERVER_FOR_SMALLBUSINESS = 0x00000018,
		SMALLBUSINESS_SERVER_PREMIUM = 0x00000019,
		HOME_PREMIUM_N = 0x0000001A,
		ENTERPRISE_N = 0x0000001B,
		ULTIMATE_N = 0x0000001C,
		WEB_SERVER_CORE = 0x0000001D,
		MEDIUMBUSINESS_SERVER_MANAGEMENT = 0x0000001E,
		MEDIUMBUSINESS_SERVER_SECURITY = 0x0000001F,
		MEDIUMBUSINESS_SERVER_MESSAGING = 0x00000020,
		SERVER_FOUNDATION = 0x00000021,
		HOME_PREMIUM_SERVER = 0x00000022,
		SERVER_FOR_SMALLBUSINESS_V = 0x00000023,
		STANDARD_SERVER_V = 0x00000024,
		DATACENTER_SERVER_V = 0x00000025,
		ENTERPRISE_SERVER_V = 0x00000026,
		DATACENTER_SERVER_CORE_V = 0x00000027,
		STANDARD_SERVER_CORE_V = 0x00000028,
		ENTERPRISE_SERVER_CORE_V = 0x00000029,
		HYPERV = 0x0000002A,
		STORAGE_EXPRESS_SERVER_CORE = 0x0000002B,
		STORAGE_STANDARD_SERVER_CORE = 0x0000002C,
		STORAGE_WORKGROUP_SERVER_CORE = 0x0000002D,
		STORAGE_ENTERPRISE_SERVER_CORE = 0x0000002E,
		STARTER_N = 0x0000002F,
		PROFESSIONAL = 0x00000030,
		PROFESSIONAL_N = 0x00000031,
		SB_SOLUTION_SERVER = 0x00000032,
		SERVER_FOR_SB_SOLUTIONS = 0x00000033,
		STANDARD_SERVER_SOLUTIONS = 0x00000034,
		STANDARD_SERVER_SOLUTIONS_CORE = 0x00000035,
		SB_SOLUTION_SERVER_EM = 0x00000036,
		SERVER_FOR_SB_SOLUTIONS_EM = 0x00000037,
		SOLUTION_EMBEDDEDSERVER = 0x00000038,
		SOLUTION_EMBEDDEDSERVER_CORE = 0x00000039,
		SMALLBUSINESS_SERVER_PREMIUM_CORE = 0x0000003F,
		ESSENTIALBUSINESS_SERVER_MGMT = 0x0000003B,
		ESSENTIALBUSINESS_SERVER_ADDL = 0x0000003C,
		ESSENTIALBUSINESS_SERVER_MGMTSVC = 0x0000003D,
		ESSENTIALBUSINESS_SERVER_ADDLSVC = 0x0000003E,
		CLUSTER_SERVER_V = 0x00000040,
		EMBEDDED = 0x00000041,
		STARTER_E = 0x00000042,
		HOME_BASIC_E = 0x00000043,
		HOME_PREMIUM_E = 0x00000044,
		PROFESSIONAL_E = 0x00000045,
		ENTERPRISE_E = 0x00000046,
		ULTIMATE_E = 0x00000047

	}

	/// <summary>
	/// Field order and sizes must match the native structure. Set dwOSVersionInfoSize to
	/// Marshal.SizeOf of this struct before calling GetVersionEx, which fails otherwise.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct OSVERSIONINFOEX
	{
		public int dwOSVersionInfoSize;
		public int dwMajorVersion;
		public int dwMinorVersion;
		public int dwBuildNumber;
		public int dwPlatformId;
		/// <summary>
		/// With no CharSet given, the string marshals as ANSI, so the inline buffer is 128 bytes,
		/// matching the ANSI GetVersionEx entry point that the default DllImport resolves to.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
		public string szCSDVersion;
		public UInt16 wServicePackMajor;
		public UInt16 wServicePackMinor;
		public UInt16 wSuiteMask;
		public byte wProductType;
		public byte wReserved;
	}

	public enum FallbackPrintDriverType {
		NoFallback = 0,
		BestGuess = 1,
		BestGuessOrPCL = 2,
		BestGuessOrPS = 3,
		BestGuessOrShowPsPCL = 4
	}

	/// <summary>
	/// Names that are used in Iss script.
	/// </summary>
	public enum InternetInformationServicesComponent {
		/// <summary>Common tools</summary>
		Common,
		/// <summary>Active Server Pages</summary>
		ASP,
		/// <summary>Ftp Server</summary>
		FTP,
		/// <summary>Internet Manager</summary>
		InetMgr,
		/// <summary>Internet Data Connector</summary>
		InternetDataConnector,
		/// <summary>News Server</summary>
		NNTP,
		/// <summary>Server Side Includes</summary>
		ServerSideIncludes,
		/// <summary>Mail Server</summary>
		SMTP,
		/// <summary>WebDAV Publishing</summary>
		WebDAV,
		/// <summary>World Wide Web</summary>
		WWW,
		/// <summary>Remote Administration ActiveX control and HTML</summary>
		RemoteAdmin,
		/// <summary>Isapi extension to log bits client requests</summary>
		BitsISAPI,
		/// <summary>Component to support Background Intelligent Transfer Service</summary>
		Bits,
		/// <summary>Support for FrontPage 2002/2000 extensions</summary>
		FrontPageExtensions,
		/// <summary>for printing over the Internet</summary>
		InternetPrinting,
		/// <summary>ability to automatically configure clients to use Windows Terminal Serices ActiveX control.</summary>
		TSWebClient

	}

	// Types of licensing mode.
	public enum LicensingType {
		/// <summary>
		/// -1 is GetInt's failure value, not a code the property reports, and 3 has no member.
		/// </summary>
		Not_Supported = -1,
		Personal_RD_Session_Host = 0,
		Remote_Desktop_for_Administration = 1,
		Per_Device = 2,
		Per_User = 4,
		Not_Configured = 5
	}

	// Set of options of possible licensing modes.
	public enum LicensingTypes {
		Not_Supported = -1,
		Personal_RD_Session_Host_server = 1,
		Remote_Desktop = 2,
		Per_Device = 4,
		Per_User = 8
	}

	/// <summary>
	/// ushort matches the native WORD field, and 0xffff is the API's unknown value.
	/// </summary>
	internal enum ProcessorArchitecture : ushort {
		INTEL = 0,
		IA64 = 6,
		AMD64 = 9,
		ALPHA64 = 7,
		UNKNOWN = 0xffff
	};

	/// <summary>
	/// wProcessorArchitecture and wReserved stand in for the native union's dwOemId, and the IntPtr
	/// fields make the size follow the process bitness.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct SYSTEM_INFO
	{
		internal ProcessorArchitecture wProcessorArchitecture;
		public ushort wReserved;
		public uint dwPageSize;
		public IntPtr lpMinimumApplicationAddress;
		public IntPtr lpMaximumApplicationAddress;
		public UIntPtr dwActiveProcessorMask;
		public uint dwNumberOfProcessors;
		public uint dwProcessorType;
		public uint dwAllocationGranularity;
		public ushort wProcessorLevel;
		public ushort wProcessorRevision;
	};
	/// <summary>
	/// The Windows API functions that WindowsVersionDetection calls.
	/// </summary>
	internal static class SafeNativeMethods {
		/// <summary>
		/// Returns false on failure. On Windows 8.1 and later it reports the version the
		/// application manifest declares, not necessarily the real one.
		/// </summary>
		[DllImport("kernel32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

		/// <summary>
		/// Reports the real architecture even in a 32-bit process on 64-bit Windows, where
		/// GetSystemInfo reports the emulated x86 one.
		/// </summary>
		[DllImport("kernel32.dll")]
		public static extern void GetNativeSystemInfo(ref SYSTEM_INFO systemInfo);

		[DllImport("kernel32.dll")]
		public static extern void GetSystemInfo(ref SYSTEM_INFO systemInfo);

		/// <summary>
		/// The return value only says whether the call succeeded; wow64Process is true only for a
		/// 32-bit process running on 64-bit Windows.
		/// </summary>
		[DllImport("kernel32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool IsWow64Process(IntPtr hProcess, [MarshalAs(UnmanagedType.Bool)] out bool wow64Process);

		/// <summary>
		/// Available from Windows Vista (6.0); ProductType's int underlying type matches the native
		/// DWORD output.
		/// </summary>
		[DllImport("kernel32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool GetProductInfo(int osMajorVersion, int osMinorVersion, int spMajorVersion, int spMinorVersion, out ProductType returnedProductType);

		/// <summary>
		/// Pass SM_* indexes from Constants; returns 0 both for absent features and for indexes the
		/// system doesn't know.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern int GetSystemMetrics(int index);
	}
}
