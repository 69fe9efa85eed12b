/*
 * Loads the WMI Win32_TerminalServiceSetting values into a plain settings object.
 * TerminalServices.Settings only constructs a TerminalServiceSettings, and that constructor does
 * all the work: it picks the namespace by OS version, connects, runs the query and copies each
 * property through the Functions helpers. Properties missing on this system come back as sentinels
 * instead of throwing, while connection or query failures reach the caller. Integer codes are cast
 * into enums unchecked, so an unknown code survives as an unnamed enum value.
 */
namespace Garranix.Classes {
	using System.Management;

	public static class TerminalServices {
		/// <summary>
		/// Each call runs a new WMI query; nothing is cached between calls.
		/// </summary>
		public static TerminalServiceSettings Settings() {
			return new TerminalServiceSettings();
		}
	}

	/// <summary>
	/// If the query returns no instance, every property keeps its default: null strings, zero ints,
	/// and AdvBool.False rather than Not_Supported, so an empty result looks like settings turned
	/// off.
	/// </summary>
	public class TerminalServiceSettings {
		public AdvBool ActiveDesktop { get; set; }
		public AdvBool AllowTSConnections { get; set; }
		public string Caption { get; set; }
		public AdvBool DeleteTempFolders { get; set; }
		public string Description { get; set; }
		public AdvBool EnableDFSS { get; set; }
		public AdvBool EnableRemoteDesktopMSI { get; set; }
		public string HomeDirectory { get; set; }
		public string LicensingDescription { get; set; }
		public string LicensingName { get; set; }
		public LicensingType LicensingType { get; set; }
		public int LimitedUserSessions { get; set; }
		public object Logons { get; set; }
		public AdvBool PolicySourceEnableDFSS { get; set; }
		public AdvBool PolicySourceEnableRemoteDesktopMSI { get; set; }
		public string ProfilePath { get; set; }
		public string ServerName { get; set; }
		public AdvBool SingleSession { get; set; }
		public TerminalServerMode TerminalServerMode { get; set; }
		public AdvBool TimeZoneRedirection { get; set; }
		public AdvBool UserPermission { get; set; }
		public AdvBool UseTempFolders { get; set; }
		public AdvBool DisableForcibleLogoff { get; set; }
		public string DirectConnectLicenseServers { get; set; }
		public FallbackPrintDriverType FallbackPrintDriverType { get; set; }
		public int GetCapabilitiesID { get; set; }
		public ServerOrGroupPolicy PolicySourceAllowTSConnections { get; set; }
		public ServerOrGroupPolicy PolicySourceConfiguredLicenseServers { get; set; }
		public ServerOrGroupPolicy PolicySourceDeleteTempFolders { get; set; }
		public ServerOrGroupPolicy PolicySourceDirectConnectLicenseServers { get; set; }
		public ServerOrGroupPolicy PolicySourceFallbackPrintDriverType { get; set; }
		public ServerOrGroupPolicy PolicySourceHomeDirectory { get; set; }
		public ServerOrGroupPolicy PolicySourceLicensingType { get; set; }
		public ServerOrGroupPolicy PolicySourceProfilePath { get; set; }
		public ServerOrGroupPolicy PolicySourceSingleSession { get; set; }
		public ServerOrGroupPolicy PolicySourceTimeZoneRedirection { get; set; }
		public ServerOrGroupPolicy PolicySourceUseTempFolders { get; set; }
		public LicensingTypes PossibleLicensingTypes { get; set; }
		public SessionBrokerDrainMode SessionBrokerDrainMode { get; set; }

		public TerminalServiceSettings() {
			// Windows versions with a major version below 6 expose the class in root\CIMV2, while
			// 6 and later use the root\CIMV2\TerminalServices namespace.
			string nameSpace = System.Environment.OSVersion.Version.Major < 6 ? @"root\CIMV2" : @"root\CIMV2\TerminalServices";

			ManagementScope ms = new ManagementScope(nameSpace);

			// Nothing here catches failures, so a missing namespace or denied access throws out of
			// the constructor and no object is produced.
			ms.Connect();

			ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_TerminalServiceSetting");

			using ManagementObjectSearcher qr = new ManagementObjectSearcher(ms, query);
			using ManagementObjectCollection results = qr.Get();

			// Each instance overwrites all properties, so when there is more than one, only the
			// last instance's values remain.
			foreach (ManagementObject queryObj in results) {
				ActiveDesktop = queryObj.GetBool("ActiveDesktop");
				AllowTSConnections = queryObj.GetBool("AllowTSConnections");
				Caption = queryObj.GetString("Caption");
				DeleteTempFolders = queryObj.GetBool("DeleteTempFolders");
				Description = queryObj.GetString("Description");
				EnableDFSS = queryObj.GetBool("EnableDFSS");
				EnableRemoteDesktopMSI = queryObj.GetBool("EnableRemoteDesktopMSI");
				HomeDirectory = queryObj.GetString("HomeDirectory");
				LicensingDescription = queryObj.GetString("LicensingDescription");
				LicensingName = queryObj.GetString("LicensingName");
				// A failed read gives -1, which casts to LicensingType.Not_Supported; a reported
				// 3, which the enum does not name, stays as an unnamed value 3.
				LicensingType = (LicensingType)queryObj.GetInt("LicensingType");
				LimitedUserSessions = queryObj.GetInt("LimitedUserSessions");
				// Logons is typed object but is filled as a string: the property text, null, or
				// "NOTDEFINED".
				Logons = queryObj.GetString("Logons");
				PolicySourceEnableDFSS = queryObj.GetBool("PolicySourceEnableDFSS");
				PolicySourceEnableRemoteDesktopMSI = queryObj.GetBool("PolicySourceEnableRemoteDesktopMSI");
				ProfilePath = queryObj.GetString("ProfilePath");
				ServerName = queryObj.GetString("ServerName");
				SingleSession = queryObj.GetBool("SingleSession");
				TerminalServerMode = (TerminalServerMode)queryObj.GetInt("TerminalServerMode");
				TimeZoneRedirection = queryObj.GetBool("TimeZoneRedirection");
				UserPermission = queryObj.GetBool("UserPermission");
				UseTempFolders = queryObj.GetBool("UseTempFolders");
				DisableForcibleLogoff = queryObj.GetBool("DisableForcibleLogoff");
				DirectConnectLicenseServers = queryObj.GetString("DirectConnectLicenseServers");
				// FallbackPrintDriverType has no member for -1, so a failed read leaves an unnamed
				// -1 here.
				FallbackPrintDriverType = (FallbackPrintDriverType)queryObj.GetInt("FallbackPrintDriverType");
				// Kept as a raw int; -1 means the property could not be read.
				GetCapabilitiesID = queryObj.GetInt("GetCapabilitiesID");
				PolicySourceAllowTSConnections = (ServerOrGroupPolicy)queryObj.GetInt("PolicySourceAllowTSConnections");
				PolicySourceConfiguredLicenseServers = (ServerOrGroupPolicy)queryObj.GetInt("PolicySourceConfiguredLicenseServers");
				PolicySourceDeleteTempFolders = (ServerOrGroupPolicy)queryObj.GetInt("PolicySourceDeleteTempFolders");
				PolicySourceDirectConnectLicenseServers = (ServerOrGroupPolicy)queryObj.GetInt("PolicySourceDirectConnectLicenseServers");
				PolicySourceFallbackPrintDriverType = (ServerOrGroupPolicy)queryObj.GetInt("PolicySourceFallbackPrintDriverType");
				PolicySourceHomeDirectory = (ServerOrGroupPolicy)queryObj.GetInt("PolicySourceHomeDirectory");
				PolicySourceLicensingType = (ServerOrGroupPolicy)queryObj.GetInt("PolicySourceLicensingType");
				PolicySourceProfilePath = (ServerOrGroupPolicy)queryObj.GetInt("PolicySourceProfilePath");
				PolicySourceSingleSession = (ServerOrGroupPolicy)queryObj.GetInt("PolicySourceSingleSession");
				PolicySourceTimeZoneRedirection = (ServerOrGroupPolicy)queryObj.GetInt("PolicySourceTimeZoneRedirection");
				PolicySourceUseTempFolders = (ServerOrGroupPolicy)queryObj.GetInt("PolicySourceUseTempFolders");
				// The value is a bit set: 12 means Per_Device (4) plus Per_User (8).
				// LicensingTypes has no [Flags] attribute, so 12 formats as "12" rather than as
				// member names.
				PossibleLicensingTypes = (LicensingTypes)queryObj.GetInt("PossibleLicensingTypes");
				SessionBrokerDrainMode = (SessionBrokerDrainMode)queryObj.GetInt("SessionBrokerDrainMode");
			}
		}
	}
}
