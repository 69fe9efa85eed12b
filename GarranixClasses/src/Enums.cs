/*
 * Declares the enums that describe a machine: Windows release, edition, release with service pack,
 * SQL Server release, installed Visual C++ runtimes, three Terminal Services settings and the
 * OSVERSIONINFOEX suite bits. Enums without explicit values are numbered from 0 in declaration
 * order, so their first member, Unknown or EditionUnknown, is also the default of an unset field.
 * Explicit values either equal an outside number, so an integer read from it casts straight to the
 * enum, or are single bits meant to be combined.
 */
namespace Garranix.Classes
{
    /// <summary>
    /// Values follow declaration order, so adding a member anywhere but at the end renumbers every
    /// later one and changes any integer already stored or compared.
    /// </summary>
    public enum WindowsVersion
    {
        Unknown,
        Windows32S,
        Windows95,
        Windows95OSR2,
        Windows98,
        Windows98SE,
        WindowsMillennium,
        WindowsNT351,
        WindowsNT40,
        WindowsNT40Server,
        Windows2000,
        WindowsXp,
        WindowsXpProfessionalx64,
        WindowsHomeServer,
        WindowsServer2003,
        WindowsServer2003R2,
        WindowsVista,
        WindowsServer2008,
        Windows7,
        WindowsServer2008R2,
        Windows8,
        WindowsServer2012
    }

    /// <summary>
    /// EditionUnknown is 0; suffixed names such as Professional_N or DatacenterServer_V are
    /// separate members with their own values, not modifiers of the base member.
    /// </summary>
    public enum WindowsEdition
    {
        EditionUnknown,
        Workstation,
        Server,
        AdvancedServer,
        Home,
        Personal,
        Professional,
        Professional_E,
        Professional_N,
        HomeBasic,
        HomeBasic_E,
        HomeBasic_N,
        HomePremium,
        HomePremium_E,
        HomePremium_N,
        HomePremiumServer,
        HomeServer,
        Business,
        Business_N,
        Enterprise,
        Enterprise_E,
        Enterprise_N,
        Ultimate,
        Ultimate_E,
        Ultimate_N,
        Starter,
        Starter_E,
        Starter_N,
        Embedded,
        HyperV,
        ClusterServer,
        ClusterServer_V,
        DatacenterServer,
        DatacenterServer_V,
        DatacenterServerCore,
        DatacenterServerCore_V,
        EnterpriseServer,
        EnterpriseServer_V,
        EnterpriseServerCore,
        EnterpriseServerCore_V,
        EnterpriseServerIA64,
        StandardServer,
        StandardServer_V,
        StandardServerCore,
        StandardServerCore_V,
        StandardServerSolutions,
        StandardServerSolutionsCore,
        WebServer,
        WebServerCore,
        SmallBusinessServer,
        SmallBusinessServerPremium,
        SmallBusinessServerPremiumCore,
        ServerForSmallBusiness,
        ServerForSmallBusiness_V,
        ServerFoundation,
        SBSolutionServer,
        SBSolutionServer_EM,
        ServerForSBSolution,
        ServerForSBSolution_EM,
        SolutionEmbeddedServer,
        SolutionEmbeddedServerCore,
        EssentialBusinessServerMGMT,
        EssentialBusinessServerADDL,
        EssentialBusinessServerMGMTSVC,
        EssentialBusinessServerADDLSVC,
        MediumBusinessServerManagement,
        MediumBusinessServerSecurity,
        MediumBusinessServerMessaging,
        StorageExpressServer,
        StorageExpressServerCore,
        StorageStandardServer,
        StorageStandardServerCore,
        StorageWorkgroupServer,
        StorageWorkgroupServerCore,
        StorageEnterpriseServer,
        StorageEnterpriseServerCore
    }

    /// <summary>
    /// Within one product the values climb from RTM through its service packs, e.g. WindowsXP_RTM
    /// is 2 and WindowsXP_SP3 is 5, so a greater-than comparison means a later service pack only
    /// when both values name the same product.
    /// </summary>
    public enum WindowsVersionAndServicePack
    {
        Unknown,
        Windows2000_SP4,
        WindowsXP_RTM,
        WindowsXP_SP1,
        WindowsXP_SP2,
        WindowsXP_SP3,
        WindowsServer2003_RTM,
        WindowsServer2003_SP1,
        WindowsServer2003_SP2,
        WindowsServer2003R2_SP1,
        WindowsServer2003R2_SP2,
        WindowsVista_RTM,
        WindowsVista_SP1,
        WindowsVista_SP2,
        WindowsServer2008_RTM,
        WindowsServer2008_SP1,
        WindowsServer2008_SP2,
        Windows7_RTM,
        Windows7_SP1,
        Windows7_SP2,
        WindowsServer2008R2_RTM,
        WindowsServer2008R2_SP1,
        WindowsServer2008R2_SP2,
        Windows8_RTM,
        Windows8_SP1,
        WindowsServer2012_RTM,
        WindowsServer2012_SP1
    }

    /// <summary>
    /// Each service pack follows its release, from SqlServer6 at 1 to SqlServer2008R2 at 30;
    /// SqlServer65_Site_Server3 sits between SqlServer65SP4 and SqlServer65SP5.
    /// </summary>
    public enum SqlServerVersion
    {
        Unknown,
        SqlServer6,
        SqlServer6SP1,
        SqlServer6SP2,
        SqlServer6SP3,
        SqlServer65,
        SqlServer65SP1,
        SqlServer65SP2,
        SqlServer65SP3,
        SqlServer65SP4,
        SqlServer65_Site_Server3,
        SqlServer65SP5,
        SqlServer65SP5a,
        SqlServer7,
        SqlServer7SP1,
        SqlServer7SP2,
        SqlServer7SP3,
        SqlServer7SP4,
        SqlServer2000,
        SqlServer2000SP1,
        SqlServer2000SP2,
        SqlServer2000SP3,
        SqlServer2000SP4,
        SqlServer2005,
        SqlServer2005SP1,
        SqlServer2005SP2,
        SqlServer2005SP3,
        SqlServer2008,
        SqlServer2008SP1,
        SqlServer2008SP2,
        SqlServer2008R2
    }

    /// <summary>
    /// The Visual C++ runtimes found installed: 2005 (VC8), 2008 (VC9) and 2010 (VC10).
    /// </summary>
    [System.Flags]
    public enum VcRedistributables
    {
        /// <summary>
        /// Each member is its own bit, so VC8 | VC10 is 5 and HasFlag(VC9) on it is false; 0 has no
        /// name and means no bit is set.
        /// </summary>
        VC8 = 1,
        VC9 = 2,
        VC10 = 4
    }

    /// <summary>
    /// Win32_TerminalServiceSetting.TerminalServerMode; -1 when it could not be read.
    /// </summary>
    public enum TerminalServerMode
    {
        /// <summary>
        /// 0 and 1 equal the property's own values, so the integer read casts straight to this
        /// enum; -1 lies outside them and cannot be mistaken for a read value.
        /// </summary>
        Not_Supported = -1,
        RemoteAdministration = 0,
        ApplicationServer = 1
    }

    /// <summary>
    /// The PolicySource properties of Win32_TerminalServiceSetting: who configured the setting.
    /// </summary>
    public enum ServerOrGroupPolicy
    {
        /// <summary>
        /// Same layout as TerminalServerMode: -1 when unread, 0 and 1 as the property reports them.
        /// </summary>
        Not_Supported = -1,
        Server = 0,
        GroupPolicy = 1
    }

    /// <summary>
    /// Win32_TerminalServiceSetting.SessionBrokerDrainMode.
    /// </summary>
    public enum SessionBrokerDrainMode
    {
        /// <summary>
        /// Three read values, 0 to 2, plus -1 when unread; a cast from any other integer still
        /// succeeds but matches no named member.
        /// </summary>
        Not_Supported = -1,
        AllowAllConnections = 0,
        AllowReconnectionsUntilReboot = 1,
        AllowReconnections = 2
    }

    /// <summary>
    /// The VER_SUITE_ bits of OSVERSIONINFOEX.wSuiteMask.
    /// </summary>
    internal enum SuiteMask : ushort
    {
        /// <summary>
        /// The ushort base matches the 16-bit wSuiteMask field, so a mask casts in without loss;
        /// test a bit with (mask &amp; SuiteMask.Terminal) != 0. There is no Flags attribute, so
        /// ToString of a combined mask gives a number, and the bits 0x0800 and 0x1000 have no
        /// member.
        /// </summary>
        SmallBusiness = 0x0001,
        Enterprise = 0x0002,
        BackOffice = 0x0004,
        Communications = 0x0008,
        Terminal = 0x0010,
        SmallBusinessRestricted = 0x0020,
        EmbeddedNT = 0x0040,
        DatacenterEdition = 0x0080,
        SingleUserTS = 0x0100,
        Personal = 0x0200,
        Blade = 0x0400,
        StorageServer = 0x2000,
        ComputeServer = 0x4000,
        HomeServerEdition = 0x8000
    }
}
