/*
 * Turns platform, Windows version, version-with-service-pack and edition enum values into display
 * text, and maps ProductType codes to WindowsEdition members. Each ToString2 extension is a switch
 * that assigns one fixed string per member and falls back to an unknown label. None of them reads
 * system state. ToWindowsEdition and ToString2(WindowsEdition) work as a chain: the first turns a
 * ProductType into a WindowsEdition, giving EditionUnknown for anything unmapped, and the second
 * turns that member into text. The methods keep no state between calls, so they can be called in
 * any order.
 */
using System;
using System.Collections.Generic;

namespace Garranix.Classes
{


    public static partial class Tools
    {

        /// <summary>
        /// returns a meaningful description for a System.PlatformID value.
        /// </summary>
        /// <param name="platform"></param>
        /// <returns></returns>
        public static string ToString2(this System.PlatformID platform)
        {
            // The extensions are named ToString2 because an extension named ToString would be
            // hidden by the enum's own ToString instance method and never chosen. This starting
            // text is the result for any PlatformID without a case, such as PlatformID.Other or an
            // integer cast to PlatformID that names no member. Giving retval a value here also
            // makes it definitely assigned, so this switch needs no default branch.
            string retval = "Unknown platform";
            //Check for platform
            switch (platform)
            {
                // Each case overwrites retval and breaks; C# forbids running from one non-empty
                // case into the next, so every break here is required.
                case PlatformID.MacOSX:
                    retval = "Mac OS X";
                    break;

                case PlatformID.Unix:
                    retval = "Unix";
                    break;

                // Environment.OSVersion.Platform reports Win32NT for NT-based Windows, so most
                // Windows hosts land in this case.
                case PlatformID.Win32NT:
                    retval = "Windows NT or later";
                    break;

                case PlatformID.Win32S:
                    retval = "Windows 32s, a layer on 16bit Windows for 32 bit applications";
                    break;

                case PlatformID.Win32Windows:
                    retval = "Windows 95 or later";
                    break;

                case PlatformID.WinCE:
                    retval = "Windows CE";
                    break;

                case PlatformID.Xbox:
                    retval = "Xbox 360";
                    break;

            }
            return retval;
        }

        /// <summary>
        /// Returns a meaningful description for a WindowsVersion value.
        /// </summary>
        /// <param name="windowsVersion"></param>
        /// <returns></returns>
        public static string ToString2(this WindowsVersion windowsVersion)
        {
            // retval starts unassigned. The default branch is what makes it assigned on every
            // path, so the method would not compile without default.
            string retval;
            switch (windowsVersion)
            {
                // default sits first but still runs only when no case matches, because a branch's
                // position does not change matching. It receives any integer cast to
                // WindowsVersion that matches no case, and any member that has no case below.
                default:
                    retval = "Unknown Version";
                    break;

                // Unknown and default give different text: Unknown yields "Windows", while an
                // unmatched value yields "Unknown Version", so the two stay apart in the output.
                case WindowsVersion.Unknown:
                    retval = "Windows";
                    break;

                case WindowsVersion.Windows32S:
                    retval = "Windows 32s";
                    break;

                case WindowsVersion.Windows95:
                    retval = "Windows 95";
                    break;

                // The label for Windows95OSR2 reads "SR2", not the "OSR2" of the member name, so
                // text searches should use the label.
                case WindowsVersion.Windows95OSR2:
                    retval = "Windows 95 SR2";
                    break;

                case WindowsVersion.Windows98:
                    retval = "Windows 98";
                    break;

                case WindowsVersion.Windows98SE:
                    retval = "Windows 98 SE";
                    break;

                case WindowsVersion.WindowsMillennium:
                    retval = "Windows Me";
                    break;

                case WindowsVersion.WindowsNT351:
                    retval = "Windows NT 3.51";
                    break;

                case WindowsVersion.WindowsNT40:
                    retval = "Windows NT 4.0";
                    break;

                case WindowsVersion.WindowsNT40Server:
                    retval = "Windows NT 4.0 Server";
                    break;

                case WindowsVersion.Windows2000:
                    retval = "Windows 2000";
                    break;

                case WindowsVersion.WindowsXp:
                    retval = "Windows XP";
                    break;

                // WindowsXpProfessionalx64 has its own label and does not share the WindowsXp
                // text.
                case WindowsVersion.WindowsXpProfessionalx64:
                    retval = "Windows XP Professional x64";
                    break;

                case WindowsVersion.WindowsHomeServer:
                    retval = "Windows Home Server";
                    break;

                case WindowsVersion.WindowsServer2003:
                    retval = "Windows Server 2003";
                    break;

                case WindowsVersion.WindowsServer2003R2:
                    retval = "Windows Server 2003R2";
                    break;

                case WindowsVersion.WindowsVista:
                    retval = "Windows Vista";
                    break;

                case WindowsVersion.WindowsServer2008:
                    retval = "Windows Server 2008";
                    break;

                case WindowsVersion.WindowsServer2008R2:
                    retval = "Windows Server 2008R2";
                    break;

                case WindowsVersion.Windows7:
                    retval = "Windows 7";
                    break;

                // Windows8 is the last case. C# gives no error for an enum switch that leaves
                // members out, so a member added to WindowsVersion without a case here silently
                // shows as "Unknown Version".
                case WindowsVersion.Windows8:
                    retval = "Windows 8";
                    break;
            }
            return retval;
        }

        /// <summary>
        /// Returns a meaningful description for a WindowsVersionAndServicePack value.
        /// </summary>
        /// <param name="windowsVersionAndSP"></param>
        /// <returns></returns>
        public static string ToString2(this WindowsVersionAndServicePack windowsVersionAndSP)
        {
            // As in the other switches, retval relies on default for definite assignment.
            string retval;
            switch (windowsVersionAndSP)
            {
                // default and Unknown produce the same "Unknown VersionAndSP" text. A caller that
                // has to tell an out-of-range value from Unknown must compare the enum value
                // itself, not the string.
                default:
                    retval = "Unknown VersionAndSP";
                    break;

                case WindowsVersionAndServicePack.Unknown:
                    retval = "Unknown VersionAndSP";
                    break;

                case WindowsVersionAndServicePack.Windows2000_SP4:
                    retval = "Windows 2000 SP4";
                    break;

                // The cases are not in release order; Windows8_RTM follows Windows2000_SP4.
                // Matching is by value, so order has no effect, but C# rejects a second case with
                // the same label.
                case WindowsVersionAndServicePack.Windows8_RTM:
                    retval = "Windows 8 RTM";
                    break;

                case WindowsVersionAndServicePack.Windows7_RTM:
                    retval = "Windows 7 RTM";
                    break;

                case WindowsVersionAndServicePack.Windows7_SP1:
                    retval = "Windows 7 SP1";
                    break;

                case WindowsVersionAndServicePack.Windows7_SP2:
                    retval = "Windows 7 SP2";
                    break;

                case WindowsVersionAndServicePack.WindowsServer2003_RTM:
                    retval = "Windows Server 2003 RTM";
                    break;

                case WindowsVersionAndServicePack.WindowsServer2003_SP1:
                    retval = "Windows Server 2003 SP1";
                    break;

                case WindowsVersionAndServicePack.WindowsServer2003_SP2:
                    retval = "Windows Server 2003 SP2";
                    break;

                case WindowsVersionAndServicePack.WindowsServer2003R2_SP1:
                    retval = "Windows Server 2003R2 SP1";
                    break;

                case WindowsVersionAndServicePack.WindowsServer2003R2_SP2:
                    retval = "Windows Server 2003R2 SP2";
                    break;

                // The WindowsServer2008 and WindowsServer2008R2 labels read "Windows 2008..."
                // without the word "Server", unlike the WindowsServer2003 labels above, so string
                // matching on this output must expect that form.
                case WindowsVersionAndServicePack.WindowsServer2008_RTM:
                    retval = "Windows 2008 RTM";
                    break;

                case WindowsVersionAndServicePack.WindowsServer2008_SP1:
                    retval = "Windows 2008 SP1";
                    break;

                case WindowsVersionAndServicePack.WindowsServer2008_SP2:
                    retval = "Windows 2008 SP2";
                    break;

                case WindowsVersionAndServicePack.WindowsServer2008R2_RTM:
                    retval = "Windows 2008R2 RTM";
                    break;

                case WindowsVersionAndServicePack.WindowsServer2008R2_SP1:
                    retval = "Windows 2008R2 SP1";
                    break;

                case WindowsVersionAndServicePack.WindowsServer2008R2_SP2:
                    retval = "Windows 2008R2 SP2";
                    break;

                case WindowsVersionAndServicePack.WindowsVista_RTM:
                    retval = "Windows Vista RTM";
                    break;

                case WindowsVersionAndServicePack.WindowsVista_SP1:
                    retval = "Windows Vista SP1";
                    break;

                case WindowsVersionAndServicePack.WindowsVista_SP2:
                    retval = "Windows Vista SP2";
                    break;

                case WindowsVersionAndServicePack.WindowsXP_RTM:
                    retval = "Windows XP RTM";
                    break;

                case WindowsVersionAndServicePack.WindowsXP_SP1:
                    retval = "Windows XP SP1";
                    break;

                case WindowsVersionAndServicePack.WindowsXP_SP2:
                    retval = "Windows XP SP2";
                    break;
                    
                // WindowsXP_SP3 is the last case. Any member added to WindowsVersionAndServicePack
                // needs a case of its own, or it falls into default and reads "Unknown
                // VersionAndSP".
                case WindowsVersionAndServicePack.WindowsXP_SP3:
                    retval = "Windows XP SP3";
                    break;
            }
            return retval;
        }

        /// <summary>
        /// Returns a meaningful description for a WindowsEdition value.
        /// </summary>
        /// <param name="windowsEdition"></param>
        /// <returns></returns>
        public static string ToString2(this WindowsEdition windowsEdition)
        {
            // retval is assigned on every path only because of the default branch.
            string retval;
            switch (windowsEdition)
            {
                // This text differs from the EditionUnknown case below: "Unknown Edition" marks a
                // value with no case, and "Edition unknown Edition" marks the EditionUnknown
                // member.
                default:
                    retval = "Unknown Edition";
                    break;

                // EditionUnknown is also what ToWindowsEdition returns for UNDEFINED and for codes
                // missing from its table. For example, ProductType.UNDEFINED becomes
                // EditionUnknown there and "Edition unknown Edition" here. Every edition
                // ToWindowsEdition can return has a case in this switch, so text reached through
                // that method never comes from default.
                case WindowsEdition.EditionUnknown:
                    retval = "Edition unknown Edition";
                    break;

                // Workstation, Server, AdvancedServer and Home have no entry in ToWindowsEdition's
                // table, so that method never returns them. A value reaching these four cases was
                // assigned without that conversion.
                case WindowsEdition.Workstation:
                    retval = "Workstation Edition";
                    break;

                case WindowsEdition.Server:
                    retval = "Server Edition";
                    break;

                case WindowsEdition.AdvancedServer:
                    retval = "Advanced Server Edition";
                    break;

                case WindowsEdition.Home:
                    retval = "Home Edition";
                    break;

                // From Ultimate onward, the cases follow the same order as the entries in
                // ToWindowsEdition's table. Adding a new edition at the same position in both
                // keeps the two easy to compare.
                case WindowsEdition.Ultimate:
                    retval = "Ultimate Edition";
                    break;

                case WindowsEdition.HomeBasic:
                    retval = "Home Basic Edition";
                    break;

                case WindowsEdition.HomePremium:
                    retval = "Home Premium Edition";
                    break;

                case WindowsEdition.Enterprise:
                    retval = "Enterprise Edition";
                    break;

                // An _N suffix in a member name shows up as " N" before "Edition" in the label;
                // the letter is kept as it stands.
                case WindowsEdition.HomeBasic_N:
                    retval = "Home Basic N Edition";
                    break;

                case WindowsEdition.Business:
                    retval = "Business Edition";
                    break;

                case WindowsEdition.StandardServer:
                    retval = "Standard Server Edition";
                    break;

                case WindowsEdition.DatacenterServer:
                    retval = "Datacenter Server Edition";
                    break;

                case WindowsEdition.SmallBusinessServer:
                    retval = "Small Business Server Edition";
                    break;

                case WindowsEdition.EnterpriseServer:
                    retval = "Enterprise Server Edition";
                    break;

                case WindowsEdition.Starter:
                    retval = "Starter Edition";
                    break;

                case WindowsEdition.DatacenterServerCore:
                    retval = "Datacenter Server Core Edition";
                    break;

                case WindowsEdition.StandardServerCore:
                    retval = "Standard Server Core Edition";
                    break;

                case WindowsEdition.EnterpriseServerCore:
                    retval = "Enterprise Server Core Edition";
                    break;

                case WindowsEdition.EnterpriseServerIA64:
                    retval = "Enterprise Server IA64 Edition";
                    break;

                case WindowsEdition.Business_N:
                    retval = "Business N Edition";
                    break;

                case WindowsEdition.WebServer:
                    retval = "Web Server Edition";
                    break;

                case WindowsEdition.ClusterServer:
                    retval = "Cluster Server Edition";
                    break;

                case WindowsEdition.HomeServer:
                    retval = "Home Server Edition";
                    break;

                case WindowsEdition.StorageExpressServer:
                    retval = "Storage Express Server Edition";
                    break;

                case WindowsEdition.StorageStandardServer:
                    retval = "Storage Standard Server Edition";
                    break;

                case WindowsEdition.StorageWorkgroupServer:
                    retval = "Storage Workgroup Server Edition";
                    break;

                case WindowsEdition.StorageEnterpriseServer:
                    retval = "Storage Enterprise Server Edition";
                    break;

                case WindowsEdition.ServerForSmallBusiness:
                    retval = "Server For Small Business Edition";
                    break;

                case WindowsEdition.SmallBusinessServerPremium:
                    retval = "Small Business Server Premium Edition";
                    break;

                case WindowsEdition.HomePremium_N:
                    retval = "Home Premium N Edition";
                    break;

                case WindowsEdition.Enterprise_N:
                    retval = "Enterprise N Edition";
                    break;

                case WindowsEdition.Ultimate_N:
                    retval = "Ultimate N Edition";
                    break;

                case WindowsEdition.WebServerCore:
                    retval = "Web Server Core Edition";
                    break;

                case WindowsEdition.MediumBusinessServerManagement:
                    retval = "Medium Business Server Management Edition";
                    break;

                case WindowsEdition.MediumBusinessServerSecurity:
                    retval = "Medium Business Server Security Edition";
                    break;

                case WindowsEdition.MediumBusinessServerMessaging:
                    retval = "Medium Business Server Messaging Edition";
                    break;

                case WindowsEdition.ServerFoundation:
                    retval = "Server Foundation Edition";
                    break;

                case WindowsEdition.HomePremiumServer:
                    retval = "Home Premium Server Edition";
                    break;

                // The _V members follow the same rule: the suffix becomes " V" before "Edition".
                case WindowsEdition.ServerForSmallBusiness_V:
                    retval = "Server For Small Business V Edition";
                    break;

                case WindowsEdition.StandardServer_V:
                    retval = "Standard Server V Edition";
                    break;

                case WindowsEdition.DatacenterServer_V:
                    retval = "Datacenter Server V Edition";
                    break;

                case WindowsEdition.EnterpriseServer_V:
                    retval = "Enterprise Server V Edition";
                    break;

                case WindowsEdition.DatacenterServerCore_V:
                    retval = "Datacenter Server Core V Edition";
                    break;

                case WindowsEdition.StandardServerCore_V:
                    retval = "Standard Server Core V Edition";
                    break;

                case WindowsEdition.EnterpriseServerCore_V:
                    retval = "Enterprise Server Core V Edition";
                    break;

                case WindowsEdition.HyperV:
                    retval = "Hyper-V Edition";
                    break;

                case WindowsEdition.StorageExpressServerCore:
                    retval = "Storage Express Server Core Edition";
                    break;

                case WindowsEdition.StorageStandardServerCore:
                    retval = "Storage Standard Server Core Edition";
                    break;

                case WindowsEdition.StorageWorkgroupServerCore:
                    retval = "Storage Workgroup Server Core Edition";
                    break;

                case WindowsEdition.StorageEnterpriseServerCore:
                    retval = "Storage Enterprise Server Core Edition";
                    break;

                case WindowsEdition.Starter_N:
                    retval = "Starter N Edition";
                    break;

                // Traced example: ToWindowsEdition(ProductType.PROFESSIONAL) gives Professional,
                // and this case turns it into "Professional Edition".
                case WindowsEdition.Professional:
                    retval = "Professional Edition";
                    break;

                case WindowsEdition.Professional_N:
                    retval = "Professional N Edition";
                    break;

                // Here the label is not just the member name split into words: "SB" is written as
                // "Small Business", so searching the output for "SBSolution" finds nothing.
                case WindowsEdition.SBSolutionServer:
                    retval = "Small Business Solution Server Edition";
                    break;

                case WindowsEdition.ServerForSBSolution:
                    retval = "Server For Small Business Solution Edition";
                    break;

                case WindowsEdition.StandardServerSolutions:
                    retval = "Standard Server Solutions Edition";
                    break;

                case WindowsEdition.StandardServerSolutionsCore:
                    retval = "Standard Server Solutions Core Edition";
                    break;

                // An _EM suffix becomes " EM" in the label, like the _N and _V suffixes above.
                case WindowsEdition.SBSolutionServer_EM:
                    retval = "Small Business Solution Server EM Edition";
                    break;

                case WindowsEdition.ServerForSBSolution_EM:
                    retval = "Server For Small Business Solution EM Edition";
                    break;

                case WindowsEdition.SolutionEmbeddedServer:
                    retval = "Solution Embedded Server Edition";
                    break;

                case WindowsEdition.SolutionEmbeddedServerCore:
                    retval = "Solution Embedded Server Core Edition";
                    break;

                case WindowsEdition.SmallBusinessServerPremiumCore:
                    retval = "Small Business Server Premium Core Edition";
                    break;

                // The labels for the EssentialBusinessServer members write their abbreviations out
                // as words. The member name and the displayed text therefore differ beyond
                // spacing.
                case WindowsEdition.EssentialBusinessServerMGMT:
                    retval = "Essential Business Server Management Edition";
                    break;

                case WindowsEdition.EssentialBusinessServerADDL:
                    retval = "Essential Business Server Additional Edition";
                    break;

                case WindowsEdition.EssentialBusinessServerMGMTSVC:
                    retval = "Essential Business Server Management Service Edition";
                    break;

                case WindowsEdition.EssentialBusinessServerADDLSVC:
                    retval = "Essential Business Server Additinal Service Edition";
                    break;

                case WindowsEdition.ClusterServer_V:
                    retval = "Cluster Server V Edition";
                    break;

                // The _E members after Embedded use the same suffix rule: " E" before "Edition".
                case WindowsEdition.Embedded:
                    retval = "Embedded Edition";
                    break;

                case WindowsEdition.Starter_E:
                    retval = "Starter E Edition";
                    break;

                case WindowsEdition.HomeBasic_E:
                    retval = "Home Basic E Edition";
                    break;

                case WindowsEdition.HomePremium_E:
                    retval = "Home Premium E Edition";
                    break;

                case WindowsEdition.Professional_E:
                    retval = "Professional E Edition";
                    break;

                case WindowsEdition.Enterprise_E:
                    retval = "Enterprise E Edition";
                    break;

                // Ultimate_E is the last case. A new WindowsEdition member needs a case here and,
                // if it comes from a ProductType, an entry in ToWindowsEdition's table. Without
                // the case, it would display as "Unknown Edition".
                case WindowsEdition.Ultimate_E:
                    retval = "Ultimate E Edition";
                    break;
            }
            return retval;
        }

        /// <summary>
        /// converts a PRODUCT_ value to a WindowsEdition value
        /// </summary>
        /// <param name="dwReturnedProductType"></param>
        /// <returns></returns>
        internal static WindowsEdition ToWindowsEdition(this ProductType dwReturnedProductType)
        {
            // The table is rebuilt on every call, so each conversion performs 71 insertions and
            // keeps nothing between calls. The lookup at the end is the only use of the table, so
            // building it once and reusing it would give the same results.
            Dictionary<ProductType, WindowsEdition> tbl = new Dictionary<ProductType, WindowsEdition>();
            // UNDEFINED is mapped to EditionUnknown, which is also the fallback for unmapped codes.
            tbl.Add(ProductType.UNDEFINED, WindowsEdition.EditionUnknown);
            // Dictionary.Add throws ArgumentException on a repeated key, so each ProductType may
            // appear only once. A second entry for the same name, or two ProductType names that
            // share one numeric value, would make every call throw before the lookup is reached.
            tbl.Add(ProductType.ULTIMATE, WindowsEdition.Ultimate);
            tbl.Add(ProductType.HOME_BASIC, WindowsEdition.HomeBasic);
            tbl.Add(ProductType.HOME_PREMIUM, WindowsEdition.HomePremium);
            tbl.Add(ProductType.ENTERPRISE, WindowsEdition.Enterprise);
            tbl.Add(ProductType.HOME_BASIC_N, WindowsEdition.HomeBasic_N);
            tbl.Add(ProductType.BUSINESS, WindowsEdition.Business);
            tbl.Add(ProductType.STANDARD_SERVER, WindowsEdition.StandardServer);
            tbl.Add(ProductType.DATACENTER_SERVER, WindowsEdition.DatacenterServer);
            tbl.Add(ProductType.SMALLBUSINESS_SERVER, WindowsEdition.SmallBusinessServer);
            tbl.Add(ProductType.ENTERPRISE_SERVER, WindowsEdition.EnterpriseServer);
            tbl.Add(ProductType.STARTER, WindowsEdition.Starter);
            tbl.Add(ProductType.DATACENTER_SERVER_CORE, WindowsEdition.DatacenterServerCore);
            tbl.Add(ProductType.STANDARD_SERVER_CORE, WindowsEdition.StandardServerCore);
            tbl.Add(ProductType.ENTERPRISE_SERVER_CORE, WindowsEdition.EnterpriseServerCore);
            tbl.Add(ProductType.ENTERPRISE_SERVER_IA64, WindowsEdition.EnterpriseServerIA64);
            tbl.Add(ProductType.BUSINESS_N, WindowsEdition.Business_N);
            tbl.Add(ProductType.WEB_SERVER, WindowsEdition.WebServer);
            tbl.Add(ProductType.CLUSTER_SERVER, WindowsEdition.ClusterServer);
            tbl.Add(ProductType.HOME_SERVER, WindowsEdition.HomeServer);
            tbl.Add(ProductType.STORAGE_EXPRESS_SERVER, WindowsEdition.StorageExpressServer);
            tbl.Add(ProductType.STORAGE_STANDARD_SERVER, WindowsEdition.StorageStandardServer);
            tbl.Add(ProductType.STORAGE_WORKGROUP_SERVER, WindowsEdition.StorageWorkgroupServer);
            tbl.Add(ProductType.STORAGE_ENTERPRISE_SERVER, WindowsEdition.StorageEnterpriseServer);
            tbl.Add(ProductType.SERVER_FOR_SMALLBUSINESS, WindowsEdition.ServerForSmallBusiness);
            tbl.Add(ProductType.SMALLBUSINESS_SERVER_PREMIUM, WindowsEdition.SmallBusinessServerPremium);
            tbl.Add(ProductType.HOME_PREMIUM_N, WindowsEdition.HomePremium_N);
            tbl.Add(ProductType.ENTERPRISE_N, WindowsEdition.Enterprise_N);
            tbl.Add(ProductType.ULTIMATE_N, WindowsEdition.Ultimate_N);
            tbl.Add(ProductType.WEB_SERVER_CORE, WindowsEdition.WebServerCore);
            // The WindowsEdition names need not mirror the ProductType names letter for letter;
            // for instance, MEDIUMBUSINESS_SERVER_MANAGEMENT maps to
            // MediumBusinessServerManagement.
            tbl.Add(ProductType.MEDIUMBUSINESS_SERVER_MANAGEMENT, WindowsEdition.MediumBusinessServerManagement);
            tbl.Add(ProductType.MEDIUMBUSINESS_SERVER_SECURITY, WindowsEdition.MediumBusinessServerSecurity);
            tbl.Add(ProductType.MEDIUMBUSINESS_SERVER_MESSAGING, WindowsEdition.MediumBusinessServerMessaging);
            tbl.Add(ProductType.SERVER_FOUNDATION, WindowsEdition.ServerFoundation);
            tbl.Add(ProductType.HOME_PREMIUM_SERVER, WindowsEdition.HomePremiumServer);
            tbl.Add(ProductType.SERVER_FOR_SMALLBUSINESS_V, WindowsEdition.ServerForSmallBusiness_V);
            tbl.Add(ProductType.STANDARD_SERVER_V, WindowsEdition.StandardServer_V);
            tbl.Add(ProductType.DATACENTER_SERVER_V, WindowsEdition.DatacenterServer_V);
            tbl.Add(ProductType.ENTERPRISE_SERVER_V, WindowsEdition.EnterpriseServer_V);
            tbl.Add(ProductType.DATACENTER_SERVER_CORE_V, WindowsEdition.DatacenterServerCore_V);
            tbl.Add(ProductType.STANDARD_SERVER_CORE_V, WindowsEdition.StandardServerCore_V);
            tbl.Add(ProductType.ENTERPRISE_SERVER_CORE_V, WindowsEdition.EnterpriseServerCore_V);
            // HYPERV maps to HyperV, whose ToString2 label is "Hyper-V Edition".
            tbl.Add(ProductType.HYPERV, WindowsEdition.HyperV);
            tbl.Add(ProductType.STORAGE_EXPRESS_SERVER_CORE, WindowsEdition.StorageExpressServerCore);
            tbl.Add(ProductType.STORAGE_STANDARD_SERVER_CORE, WindowsEdition.StorageStandardServerCore);
            tbl.Add(ProductType.STORAGE_WORKGROUP_SERVER_CORE, WindowsEdition.StorageWorkgroupServerCore);
            tbl.Add(ProductType.STORAGE_ENTERPRISE_SERVER_CORE, WindowsEdition.StorageEnterpriseServerCore);
            tbl.Add(ProductType.STARTER_N, WindowsEdition.Starter_N);
            tbl.Add(ProductType.PROFESSIONAL, WindowsEdition.Professional);
            tbl.Add(ProductType.PROFESSIONAL_N, WindowsEdition.Professional_N);
            tbl.Add(ProductType.SB_SOLUTION_SERVER, WindowsEdition.SBSolutionServer);
            // The plural SERVER_FOR_SB_SOLUTIONS maps to the singular ServerForSBSolution.
            // Matching is by the key's value, not by name.
            tbl.Add(ProductType.SERVER_FOR_SB_SOLUTIONS, WindowsEdition.ServerForSBSolution);
            tbl.Add(ProductType.STANDARD_SERVER_SOLUTIONS, WindowsEdition.StandardServerSolutions);
            tbl.Add(ProductType.STANDARD_SERVER_SOLUTIONS_CORE, WindowsEdition.StandardServerSolutionsCore);
            tbl.Add(ProductType.SB_SOLUTION_SERVER_EM, WindowsEdition.SBSolutionServer_EM);
            tbl.Add(ProductType.SERVER_FOR_SB_SOLUTIONS_EM, WindowsEdition.ServerForSBSolution_EM);
            tbl.Add(ProductType.SOLUTION_EMBEDDEDSERVER, WindowsEdition.SolutionEmbeddedServer);
            tbl.Add(ProductType.SOLUTION_EMBEDDEDSERVER_CORE, WindowsEdition.SolutionEmbeddedServerCore);
            tbl.Add(ProductType.SMALLBUSINESS_SERVER_PREMIUM_CORE, WindowsEdition.SmallBusinessServerPremiumCore);
            tbl.Add(ProductType.ESSENTIALBUSINESS_SERVER_MGMT, WindowsEdition.EssentialBusinessServerMGMT);
            tbl.Add(ProductType.ESSENTIALBUSINESS_SERVER_ADDL, WindowsEdition.EssentialBusinessServerADDL);
            tbl.Add(ProductType.ESSENTIALBUSINESS_SERVER_MGMTSVC, WindowsEdition.EssentialBusinessServerMGMTSVC);
            tbl.Add(ProductType.ESSENTIALBUSINESS_SERVER_ADDLSVC, WindowsEdition.EssentialBusinessServerADDLSVC);
            tbl.Add(ProductType.CLUSTER_SERVER_V, WindowsEdition.ClusterServer_V);
            tbl.Add(ProductType.EMBEDDED, WindowsEdition.Embedded);
            tbl.Add(ProductType.STARTER_E, WindowsEdition.Starter_E);
            tbl.Add(ProductType.HOME_BASIC_E, WindowsEdition.HomeBasic_E);
            tbl.Add(ProductType.HOME_PREMIUM_E, WindowsEdition.HomePremium_E);
            tbl.Add(ProductType.PROFESSIONAL_E, WindowsEdition.Professional_E);
            tbl.Add(ProductType.ENTERPRISE_E, WindowsEdition.Enterprise_E);
            // ULTIMATE_E is the last entry. A ProductType not added here reaches the TryGetValue
            // fallback below rather than an exception.
            tbl.Add(ProductType.ULTIMATE_E, WindowsEdition.Ultimate_E);
            // A ProductType with no entry above, such as a code of a newer Windows release, gives
            // EditionUnknown.
            return tbl.TryGetValue(dwReturnedProductType, out WindowsEdition edition) ? edition : WindowsEdition.EditionUnknown;
        }



    }
}
