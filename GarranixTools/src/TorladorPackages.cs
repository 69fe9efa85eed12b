/*
 * Turns a package definition read from XML into a working installation session. The Load methods
 * build the object and pick the display language. The caller then drives system logging,
 * prerequisite detection and install, software detection, package checks, the checkbox grid, local
 * copying and the sequential package runs. CheckPrerequisites must run before
 * InstallPrerequisites, because it fills the private install flags that the latter reads. Two
 * registry keys carry package start states and warning messages across a reboot, so a resumed run
 * can restore them, and checkbox clicks pass check and uncheck changes on to grouped and dependent
 * packages by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using Garranix.Classes;
using Garranix.Tools.Controls;

using File = System.IO.File;

namespace Garranix.Tools
{
    /// <summary>
    /// Extends the XML model with runtime state; members such as Prerequisites, Configuration,
    /// Text, PasswordCheck and DetectSoftware come from the base class and are read here directly.
    /// </summary>
    public class TorladorPackages : XmlPackages
    {
        /// <summary>
        /// Set by Load and used for the language lookup, loading messages, message boxes and the
        /// checkbox grid, so most instance methods need it set first.
        /// </summary>
        public FrmMain MainForm;
        /// <summary>
        /// Becomes true only when RunPackages walks past the last package without breaking off for
        /// an immediate reboot.
        /// </summary>
        public bool ProcessedAllPackages { get; private set; }
        /// <summary>
        /// Created once in the constructor and read for the platform and Windows version decisions
        /// in the prerequisite and logging code.
        /// </summary>
        private readonly WindowsVersionDetection _sysInfo;

        /// <summary>
        /// Ordered list that RunPackages walks by index; that index is what the form receives for
        /// resuming after a reboot, so the order matters.
        /// </summary>
        public List<TorladorPackage> Packages { get; set; }

        /// <summary>
        /// Install decisions computed by CheckPrerequisites and consumed by InstallPrerequisites;
        /// all of them stay false until CheckPrerequisites runs with prerequisites defined.
        /// </summary>
        private bool _bInstallVCredist2005X64;
        private bool _bInstallVCredist2008X64;
        private bool _bInstallVCredist2010X64;
        private bool _bInstallVCredist2005X86;
        private bool _bInstallVCredist2008X86;
        private bool _bInstallVCredist2010X86;
        private bool _bInstallDotNet35Sp1;
        private bool _bInstallWindowsInstaller45;

        /// <summary>
        /// Not assigned anywhere in this class; Save serializes whatever the caller has put here.
        /// </summary>
        public XmlPackages Base { get; set; }

        /// <summary>
        /// Only creates the system-information helper; every other piece of state comes from the
        /// XML conversion in Load.
        /// </summary>
        public TorladorPackages()
        {
            _sysInfo = new WindowsVersionDetection();
        }

        /// <summary>
        /// Deserializes the stream with the base loader and hands the result to the overload below,
        /// so the same language rules apply.
        /// </summary>
        public static TorladorPackages Load(Stream stream, FrmMain form, int languageId = -1)
        {
            TheLog.WriteLine("Loading Xml file");

            XmlPackages xml = XmlPackages.Load(stream);

            TheLog.WriteLine("Parsing Xml File");
            return Load(xml, form, languageId);
        }

        /// <summary>
        /// Converts the XML model, wires up the main form and picks the form's current language.
        /// Example: languageId -1 with DefaultLanguage 0 falls through to the installed UI culture
        /// LCID, and if no Text entry has that Id, the first entry is used.
        /// </summary>
        public static TorladorPackages Load(XmlPackages xmlPackages, FrmMain form, int languageId = -1)
        {
            TorladorPackages result = xmlPackages.ToTorladorPackages();
            result.MainForm = form;
            // A value of -1 means no language was requested, so the configured default applies.
            if (languageId == -1)
                languageId = result.Configuration.DefaultLanguage;
            // The configured default can itself be -1 or 0, and in that case the operating
            // system's installed UI culture decides.
            if (languageId == -1 || languageId == 0)
                languageId = System.Globalization.CultureInfo.InstalledUICulture.LCID;
            form.CurrentLanguage = result.Text.FirstOrDefault(lang => lang.Id == languageId);
            
            // First throws on an empty sequence, so the definition must contain at least one Text
            // entry.
            if (form.CurrentLanguage == null)
                form.CurrentLanguage = result.Text.First();

            return result;
        }

        /// <summary>
        /// Creates or overwrites sFile with the XML form of Base. Serializer errors are logged and
        /// then rethrown, so the caller still sees the failure.
        /// </summary>
        public void Save(string sFile)
        {
            try
            {
                XmlSerializer oSerializer = new XmlSerializer(typeof(XmlPackages));
                using (Stream writer = File.Create(sFile))
                {
                    // Writes Base, not this object. Create truncates an existing file.
                    oSerializer.Serialize(writer, this.Base);
                }
            }
            catch (InvalidOperationException ex)
            {
                TheLog.WriteLine(LogType.Error, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Walks every condition and every action in order, and the last matching action wins. A
        /// matching Check sets the result to true; a matching UnCheck resets it to false. Example:
        /// Check matches on the first condition and UnCheck matches on the second, so no password
        /// is needed. With no conditions at all, the result is false.
        /// </summary>
        public bool CheckPassword()
        {
            TheLog.WriteLine("Checking Password Dialog Conditions");

            bool result = false;
            foreach (PasswordCheckCondition passwordCheck in this.PasswordCheck.Condition)
            {
                foreach (PackageAction action in passwordCheck.Actions)
                {
                    switch (action.Action)
                    {
                        case Action.Check:
                            if (this.GetConditionState(passwordCheck, action))
                                result = true;
                            break;
                        case Action.UnCheck:
                            if (this.GetConditionState(passwordCheck, action))
                                result = false;
                            break;
                    }
                }
            }
            TheLog.WriteLine(result ? "\tPassword needed." : "\tPassword not needed.");
            return result;
        }

        /// <summary>
        /// Evaluates one action's condition flags against one password-check entry. All probes
        /// (path, registry, MSI GUID and name) run first, whichever flags are set, and each set
        /// flag then ORs its probe result into the answer.
        /// </summary>
        private bool GetConditionState(PasswordCheckCondition passwordCheck, PackageAction action)
        {

            bool bIsPackageFoundByPath = Utils.CheckPackageByPath(passwordCheck.SearchPath);
            bool bIsPackageFoundByReg = Utils.CheckPackageByReg(passwordCheck.SearchRegRoot,
                passwordCheck.SearchRegKey, passwordCheck.SearchRegName,
                passwordCheck.SearchRegValue, passwordCheck.Wow64);

            TORLADORInstallInfo foundPackage = Utils.FindPackageByMsiGUID(passwordCheck.MsiGUID);
            bool bIsPackageFoundByGUID = (foundPackage != null);
            
            bool bIsPackageFoundByProdName = false; 
            // The product-name lookup runs only when the GUID lookup misses, so
            // FoundOnSystemByProdName can only be true for software that was not found by GUID.
            if (!bIsPackageFoundByGUID)
            {
                foundPackage = Utils.FindPackageByMsiDisplayName(passwordCheck.MsiProdName);
                bIsPackageFoundByProdName = (foundPackage != null);
            }

            Condition packageCondition = action.Condition;
            
            bool bMeetsCondition = false;

            // Flags combine with OR: any one set flag whose test passes makes the condition true,
            // and Always makes it true outright.
            if (packageCondition.HasFlag(Condition.Always))
            {
                bMeetsCondition = true;
            }
            if (packageCondition.HasFlag(Condition.FoundOnSystem))
            {
                bMeetsCondition = bMeetsCondition || bIsPackageFoundByGUID ||
                                    bIsPackageFoundByProdName || bIsPackageFoundByReg ||
                                    bIsPackageFoundByPath;
            }
            if (packageCondition.HasFlag(Condition.FoundOnSystemByGUID))
            {
                bMeetsCondition = bMeetsCondition || bIsPackageFoundByGUID;
            }
            if (packageCondition.HasFlag(Condition.FoundOnSystemByProdName))
            {
                bMeetsCondition = bMeetsCondition || bIsPackageFoundByProdName;
            }
            if (packageCondition.HasFlag(Condition.FoundOnSystemByReg))
            {
                bMeetsCondition = bMeetsCondition || bIsPackageFoundByReg;
            }
            if (packageCondition.HasFlag(Condition.FoundOnSystemByPath))
            {
                bMeetsCondition = bMeetsCondition || bIsPackageFoundByPath;
            }
            if (packageCondition.HasFlag(Condition.IsTerminalServer))
            {
                bMeetsCondition = bMeetsCondition || Utils.IsTerminalServer();
            }
            if (packageCondition.HasFlag(Condition.IsOSTerminalClient))
            {
                bMeetsCondition = bMeetsCondition || OpenStore.IsTerminal();
            }
            if (packageCondition.HasFlag(Condition.IsSlxTerminalClient))
            {
                bMeetsCondition = bMeetsCondition || StoreLogix.IsTerminal();
            }
            if (packageCondition.HasFlag(Condition.Is32BitOS))
            {
                bMeetsCondition = bMeetsCondition || Utils.Is32BitPlatform();
            }
            if (packageCondition.HasFlag(Condition.Is64BitOS))
            {
                bMeetsCondition = bMeetsCondition || Utils.Is64BitPlatform();
            }
            // Not is applied last and inverts the combined result. Example: FoundOnSystemByReg |
            // Not with the registry value present yields false, while Not on its own yields true
            // because nothing was ORed in.
            if (packageCondition.HasFlag(Condition.Not))
            {
                bMeetsCondition = !bMeetsCondition;
            }

            TheLog.WriteLine("\t\t{0}={1}", packageCondition.ToString(), bMeetsCondition);
            return bMeetsCondition;
        }

        /// <summary>
        /// Writes the OS version, edition, service pack, build, platform bitness and process
        /// bitness to the log, using the helper created in the constructor.
        /// </summary>
        public void LogSystem()
        {
            TheLog.WriteLine("");
            TheLog.WriteLine("System Information...");
            TheLog.WriteLine("\tVersion     : {0}", _sysInfo.WindowsVersionString);
            TheLog.WriteLine("\tEdition     : {0}", _sysInfo.WindowsEditionString);
            TheLog.WriteLine("\tSP          : {0}", _sysInfo.ServicePackString);
            TheLog.WriteLine("\tBuild       : {0}", _sysInfo.BuildNumber);
            TheLog.WriteLine("\tRevision    : {0}", _sysInfo.Revision);
            TheLog.WriteLine("\tPlatform    : {0}", _sysInfo.Is32BitPlatform ? "32-bit" : "64-bit");
            TheLog.WriteLine("\tApplication : {0}", WindowsVersionDetection.IsApp32Bit ? "32-bit" : "64-bit");
            TheLog.WriteLine("\tIsWow64     : {0}", WindowsVersionDetection.IsWow64);
            TheLog.WriteLine("");
        }

        /// <summary>
        /// Detects Windows Installer, .NET 3.5 and the Visual C++ runtimes, then turns the
        /// configured prerequisites into the private install flags. Prerequisites itself is changed
        /// along the way, so on 32-bit systems or Windows 2000 the configured switches differ after
        /// this call.
        /// </summary>
        public void CheckPrerequisites()
        {
            TheLog.WriteLine("Checking Prerequisites");
            if (Prerequisites == null)
            {
                TheLog.WriteLine("No prerequisites defined, skipping.");
                return;
            }
            // Both lookups may return null; the logging below and the .NET flag handle the null
            // case.
            Version msiVersion = TORLADORInstallInfo.GetMsiVersion();
            NetVersion netVersion = FrameworkVersionDetection.GetVersion(new Version(3, 5));

            VcRedistributables localRedist = VcRedistributablesDetection.GetInstalledRedistributables(true);
            // localRedist feeds the x86 decisions and systemRedist the x64 ones. On a 32-bit
            // platform systemRedist is the empty flag value 0, so every x64 HasFlag test below is
            // false.
            VcRedistributables systemRedist = _sysInfo.Is64BitPlatform ? VcRedistributablesDetection.GetInstalledRedistributables(false) : 0;
            if (msiVersion != null)
                TheLog.WriteLine("   Windows Installer {0} is installed.", msiVersion);
            if (localRedist.HasFlag(VcRedistributables.VC8))
                TheLog.WriteLine("   Visual C++ Redistributable 2005 SP1 (x86) are installed.");
            if (localRedist.HasFlag(VcRedistributables.VC9))
                TheLog.WriteLine("   Visual C++ Redistributable 2008 SP1 (x86) are installed.");
            if (localRedist.HasFlag(VcRedistributables.VC10))
                TheLog.WriteLine("   Visual C++ Redistributable 20010 (x86) are installed.");
            if (systemRedist.HasFlag(VcRedistributables.VC8))
                TheLog.WriteLine("   Visual C++ Redistributable 2005 SP1 (x64) are installed.");
            if (systemRedist.HasFlag(VcRedistributables.VC9))
                TheLog.WriteLine("   Visual C++ Redistributable 2008 SP1 (x64) are installed.");
            if (systemRedist.HasFlag(VcRedistributables.VC10))
                TheLog.WriteLine("   Visual C++ Redistributable 20010 (x64) are installed.");
            if (netVersion != null && netVersion.SP > 0)
                TheLog.WriteLine("   Microsoft .Net 3.5 SP1 is installed");

            // The x64 switches are cleared before the flags are computed, so a 32-bit system never
            // schedules an x64 runtime, even with ForceVCRedistReinstall set.
            if (!_sysInfo.Is64BitPlatform)
            {
                //Haal alle 64bit redistributable boeltjes er af;
                TheLog.WriteLine("   Running on a 32bit system, disabling 64bit redistributables");
                Prerequisites.VCRedist2005_X64 = false;
                Prerequisites.VCRedist2008_X64 = false;
                Prerequisites.VCRedist2010_X64 = false;
            }

            // Windows 2000 loses the 2008 and 2010 runtimes for both architectures. Like the block
            // above, this runs before the force-reinstall step, so that step cannot turn them back
            // on.
            if (_sysInfo.WindowsVersion == WindowsVersion.Windows2000)
            {
                TheLog.WriteLine("   Running windows 2000, disabling vcredist 2008/2010");
                Prerequisites.VCRedist2008_X86 = false;
                Prerequisites.VCRedist2010_X86 = false;
                Prerequisites.VCRedist2008_X64 = false;
                Prerequisites.VCRedist2010_X64 = false;
            }

            //Check flags
            _bInstallVCredist2005X86 = Prerequisites.VCRedist2005_X86 && !localRedist.HasFlag(VcRedistributables.VC8);
            // Each runtime is scheduled only when it is configured and not already detected.
            // Example: VCRedist2008_X86 true with VC9 present in localRedist gives false.
            _bInstallVCredist2008X86 = Prerequisites.VCRedist2008_X86 && !localRedist.HasFlag(VcRedistributables.VC9);
            _bInstallVCredist2010X86 = Prerequisites.VCRedist2010_X86 && !localRedist.HasFlag(VcRedistributables.VC10);

            _bInstallVCredist2005X64 = Prerequisites.VCRedist2005_X64 && !systemRedist.HasFlag(VcRedistributables.VC8);
            _bInstallVCredist2008X64 = Prerequisites.VCRedist2008_X64 && !systemRedist.HasFlag(VcRedistributables.VC9);
            _bInstallVCredist2010X64 = Prerequisites.VCRedist2010_X64 && !systemRedist.HasFlag(VcRedistributables.VC10);

            // .NET 3.5 SP1 is scheduled unless detection returns a version whose SP is exactly 1;
            // a null result also schedules it.
            _bInstallDotNet35Sp1 = netVersion == null || netVersion.SP != 1;
            // Windows Installer 4.5 is scheduled without any detection whenever prerequisites are
            // defined.
            _bInstallWindowsInstaller45 = true;

            // Forcing copies the configured switches straight into the flags and ignores
            // detection. The 32-bit and Windows 2000 clearing done above still holds, because
            // those switches were already reset.
            if (Prerequisites.ForceVCRedistReinstall)
            {
                TheLog.WriteLine("   Forcing install of the Visual C++ Redistributables.");
                _bInstallVCredist2005X86 = Prerequisites.VCRedist2005_X86;
                _bInstallVCredist2008X86 = Prerequisites.VCRedist2008_X86;
                _bInstallVCredist2010X86 = Prerequisites.VCRedist2010_X86;

                _bInstallVCredist2005X64 = Prerequisites.VCRedist2005_X64;
                _bInstallVCredist2008X64 = Prerequisites.VCRedist2008_X64;
                _bInstallVCredist2010X64 = Prerequisites.VCRedist2010_X64;
            }

            //Log actions
            if (_bInstallVCredist2005X86)
                TheLog.WriteLine("   Visual C++ Redistributable 2005 SP1 (x86) will be installed.");
            if (_bInstallVCredist2008X86)
                TheLog.WriteLine("   Visual C++ Redistributable 2008 SP1 (x86) will be installed.");
            if (_bInstallVCredist2010X86)
                TheLog.WriteLine("   Visual C++ Redistributable 20010 (x86) will be installed.");
            if (_bInstallVCredist2005X64)
                TheLog.WriteLine("   Visual C++ Redistributable 2005 SP1 (x64) will be installed.");
            if (_bInstallVCredist2008X64)
                TheLog.WriteLine("   Visual C++ Redistributable 2008 SP1 (x64) will be installed.");
            if (_bInstallVCredist2010X64)
                TheLog.WriteLine("   Visual C++ Redistributable 20010 (x64) will be installed.");
            if (_bInstallDotNet35Sp1)
                TheLog.WriteLine("   Microsoft .Net 3.5 SP1 will be installed");
            if (_bInstallWindowsInstaller45)
                TheLog.WriteLine("   Windows Installer 4.5 will be installed/updated");
            TheLog.WriteLine("Finished with system checks");
        }

        /// <summary>
        /// Runs every scheduled prerequisite in a fixed order: Windows Installer, support account,
        /// the x86 runtimes then the x64 runtimes by year, .NET, and finally folder and registry
        /// security. Each step is its own statement, so one failure does not stop the later steps,
        /// and the combined result is true only when all of them succeeded. bRestartRequested is
        /// reset here and set by any step whose exit code asks for a restart.
        /// </summary>
        public bool InstallPrerequisites(out bool bRestartRequested)
        {
            bRestartRequested = false;

            // currentLang is null when no Text entry has the form's language Id; the runtime, .NET
            // and security installers then fall back to their built-in English message.
            Lang currentLang = Text.FirstOrDefault(lang => lang.Id == this.MainForm.CurrentLanguage.Id);

            // The "!flag ||" form skips the call entirely when nothing needs installing, and
            // counts the skipped step as a success.
            bool bWindowsInstaller = !_bInstallWindowsInstaller45 || InstallWindowsInstaller45(currentLang, ref bRestartRequested);
            bool bSupportAccount = !this.Prerequisites.SupportAccount || Utils.CreateLorrolioSupportAccount();
            bool bVc2005X86 = !_bInstallVCredist2005X86 || InstallVc2005(currentLang, ref bRestartRequested, true);
            bool bVc2008X86 = !_bInstallVCredist2008X86 || InstallVc2008(currentLang, ref bRestartRequested, true);
            bool bVc2010X86 = !_bInstallVCredist2010X86 || InstallVc2010(currentLang, ref bRestartRequested, true);
            bool bVc2005X64 = !_bInstallVCredist2005X64 || InstallVc2005(currentLang, ref bRestartRequested, false);
            bool bVc2008X64 = !_bInstallVCredist2008X64 || InstallVc2008(currentLang, ref bRestartRequested, false);
            bool bVc2010X64 = !_bInstallVCredist2010X64 || InstallVc2010(currentLang, ref bRestartRequested, false);
            bool bDotNet35 = !_bInstallDotNet35Sp1 || InstallDotNet35Sp1(currentLang, ref bRestartRequested);
            bool bSecurity = !Prerequisites.SetFolderRegistrySecurity || SetFolderRegistrySecurity(currentLang, ref bRestartRequested);

            return bSupportAccount && bVc2005X86 && bVc2008X86 && bVc2010X86 && bVc2005X64 && bVc2008X64 &&
                   bVc2010X64 && bDotNet35 && bSecurity && bWindowsInstaller;
        }

        /// <summary>
        /// Both accepted exit codes are passed in the restart list and the plain success list is
        /// empty, so any accepted result, including 0, sets bRestartRequested.
        /// </summary>
        private bool InstallWindowsInstaller45(Lang currentLang, ref bool bRestartRequested)
        {
            string installMessage = currentLang.WindowsInstallerInstallMessage;

            //Start Windows Installer setup
            return StartExecutable(@"System\WindowsInstaller45\", "WindowsInstaller45.exe", " /S",
                                   installMessage, currentLang, ref bRestartRequested,
                                   new int[] { },
                                   new[] { 0, unchecked((int)0x80042000) });
        }

        /// <summary>
        /// Uses the localized message for the requested architecture when one is set, otherwise the
        /// built-in text, and runs the 2005 package with /Q. Only exit code 0 counts as success.
        /// </summary>
        private bool InstallVc2005(Lang currentLang, ref bool bRestartRequested, bool x86)
        {
            const string ARCH = "(x64)";
            string installMessage = "Installing Visual C++ Redistributable 2005 SP1" + (x86 ? " (x86)" : ARCH);
            if (x86 && currentLang != null && !string.IsNullOrEmpty(currentLang.VC2005X86InstallMessage))
            {
                installMessage = currentLang.VC2005X86InstallMessage;
            }

            if (!x86 && currentLang != null && !string.IsNullOrEmpty(currentLang.VC2005X64InstallMessage))
            {
                installMessage = currentLang.VC2005X64InstallMessage;
            }

            //Ok, start setup
            return StartExecutable(@"System\VCRedists\2005\",
                                   x86 ? "vcredist_x86.exe" : "vcredist_x64.exe", " /Q",
                                   installMessage, currentLang, ref bRestartRequested,
                                   new[] { 0 }, new int[] { });
        }

        /// <summary>
        /// Installs in two stages. The redistributable is first run with /x to unpack into
        /// %temp%\vcredist\, and the unpacked vc_red.msi is then installed through msiexec with
        /// reboot suppressed. On Windows 2000 it returns false, as a second guard next to the
        /// clearing in CheckPrerequisites.
        /// </summary>
        private bool InstallVc2008(Lang currentLang, ref bool bRestartRequested, bool x86)
        {
            if (_sysInfo.WindowsVersion == WindowsVersion.Windows2000)
            {
                return false; //Not supported on w2k
            }

            const string ARCH = "(x64)";
            string beforeInstallMessage = "Unpacking Visual C++ Redistributable 2008 SP1" + (x86 ? " (x86)" : ARCH);
            string installMessage = "Installing Visual C++ Redistributable 2008 SP1" + (x86 ? " (x86)" : ARCH);
            if (x86 && currentLang != null && !string.IsNullOrEmpty(currentLang.VC2008X86InstallMessage))
            {
                installMessage = currentLang.VC2008X86InstallMessage;
            }
            if (!x86 && currentLang != null && !string.IsNullOrEmpty(currentLang.VC2008X64InstallMessage))
            {
                installMessage = currentLang.VC2008X64InstallMessage;
            }

            string tempFolder = Environment.ExpandEnvironmentVariables(@"%temp%\vcredist\");
            string path = @"System\VCRedists\2008\";

            string programName = x86 ? "vcredist_x86.exe" : "vcredist_x64.exe";
            string parameters = @"/x:""" + tempFolder + @""" /q";

            // The result of the unpack run is not used; whether the install goes ahead depends
            // only on vc_red.msi being present afterwards.
            StartExecutable(path, programName, parameters, beforeInstallMessage, currentLang, ref bRestartRequested,
                            new[] { 0 }, new int[] { });

            //Ok, start 2008 setup
            if (File.Exists(Path.Combine(tempFolder, "vc_red.msi")))
            {
                // path stays the 2008 folder, so StartExecutable first looks for msiexec.exe
                // inside that container folder and otherwise resolves it through
                // Utils.GetFullPath.
                programName = "msiexec.exe";
                parameters = @" /i """ + tempFolder + @"vc_red.msi"" /qn REBOOT=ReallySuppress USING_EXUIH=1";

                return StartExecutable(path, programName, parameters, installMessage, currentLang, ref bRestartRequested,
                                       new[] { 0 }, new int[] { });
            }

            // Reached when unpacking did not produce vc_red.msi, which counts as a failed install.
            return false;
        }

        /// <summary>
        /// Same pattern as the 2005 installer, but with /q /norestart and a Windows 2000 guard that
        /// returns false.
        /// </summary>
        private bool InstallVc2010(Lang currentLang, ref bool bRestartRequested, bool x86)
        {
            if (_sysInfo.WindowsVersion == WindowsVersion.Windows2000)
            {
                return false; //Not supported on w2k
            }

            const string ARCH = "(x64)";
            string installMessage = "Installing Visual C++ Redistributable 2010" + (x86 ? " (x86)" : ARCH);
            if (x86 && currentLang != null && !string.IsNullOrEmpty(currentLang.VC2010X86InstallMessage))
            {
                installMessage = currentLang.VC2010X86InstallMessage;
            }
            if (!x86 && currentLang != null && !string.IsNullOrEmpty(currentLang.VC2010X64InstallMessage))
            {
                installMessage = currentLang.VC2010X64InstallMessage;
            }

            //Ok, start setup
            return StartExecutable(@"System\VCRedists\2010\",
                                   x86 ? "vcredist_x86.exe" : "vcredist_x64.exe", "/q /norestart",
                                   installMessage, currentLang, ref bRestartRequested,
                                   new[] { 0 }, new int[] { });
        }

        /// <summary>
        /// Runs the bundled .NET installer without arguments. Exit codes 0 and -2 count as plain
        /// success; 1641 and 3010 count as success that needs a restart.
        /// </summary>
        private bool InstallDotNet35Sp1(Lang currentLang, ref bool bRestartRequested)
        {
            string installMessage = "Installing .Net Framework 3.5 SP1...";
            if (currentLang != null && !string.IsNullOrEmpty(currentLang.DotNet35Sp1InstallMessage))
            {
                installMessage = currentLang.DotNet35Sp1InstallMessage;
            }

            return StartExecutable(@"System\DotNet35\", "TORLADORDotNet35.exe", "", installMessage, currentLang,
                                   ref bRestartRequested,
                                   new[] { 0, -2 }, new[] { 1641, 3010 });
        }

        /// <summary>
        /// Runs ACAFRS.exe with /L under the localized or the default message; only exit code 0
        /// counts as success.
        /// </summary>
        private bool SetFolderRegistrySecurity(Lang currentLang, ref bool bRestartRequested)
        {
            string installMessage = "Settings folder and registry security...";
            if (currentLang != null && !string.IsNullOrEmpty(currentLang.ACAFRSInstallMessage))
            {
                installMessage = currentLang.ACAFRSInstallMessage;
            }

            return StartExecutable(@"System\ACAFRS\", "ACAFRS.exe", "/L", installMessage, currentLang, ref bRestartRequested,
                                   new[] {0}, new int[] { });
        }

        /// <summary>
        /// Shared runner for every prerequisite. It checks that the program is available, extracts
        /// its container folder to the temp directory, runs the program while pumping UI messages,
        /// and maps the exit code. It returns true for a code in retSuccess, true with
        /// bRestartRequested set for a code in retSuccessRestart, and false for any other code, a
        /// missing program or a start failure.
        /// </summary>
        private bool StartExecutable(string sPath, string sExecutable, string sParam, string sInstallMessage, Lang currentLang, ref bool bRestartRequested, int[] retSuccess, int[] retSuccessRestart)
        {
            //Check for medium scan, if file/folder not found exit
            TheLog.WriteLine(sInstallMessage);
            string sExecCheck;
            bool bExecCheck;
            
            // For a rooted executable only the container folder sPath is checked, not the file
            // itself.
            if (System.IO.Path.IsPathRooted(sExecutable))
            {
                sExecCheck = sExecutable;
                bExecCheck = Program.FileContainer.DirectoryExists(sPath);
            }
            else
            {
                // A relative name is looked up inside the container first; when that misses,
                // Utils.GetFullPath is tried, and a null result means the program is unavailable.
                sExecCheck = System.IO.Path.Combine(sPath, sExecutable);
                bExecCheck = Program.FileContainer.FileExists(sExecCheck);
                if (!bExecCheck)
                {
                    string sFile = Utils.GetFullPath(sExecutable);
                    sExecCheck = sFile;
                    bExecCheck = sFile != null;
                }
            }
            // DoEvents keeps the form repainting during these blocking steps; the same call recurs
            // throughout this method.
            Application.DoEvents();
            
            if (!bExecCheck)
            {
                //File not found!
                TheLog.WriteLine(LogType.Warning, "Redistributable not included on medium.");
                return false;
            }
            
            TheLog.WriteLine("Program = <{0}>, Params = <{1}>", sExecCheck, sParam);

            //Update Message box
            this.MainForm.SetLoadingMessage(sInstallMessage);
            this.MainForm.ShowLoading(0, 10, TimerStyle.Continuous);
            Application.DoEvents();
            // Extraction happens even when the program was found outside the container. The fixed
            // 3000 ms wait follows it to give a virus scanner time with the new files.
            Utils.CleanupAndExtractFromContainer(sPath, Program.TORLADORTempDir);
            TheLog.WriteLine("\twait 3 secs for virusscanner");
            Utils.WaitNoLock(3000);
            this.MainForm.HideLoading();
            Application.DoEvents();
            string sExec;
            // A rooted path from the checks above runs where it is; a relative one runs from the
            // temp directory where the container folder was just extracted.
            if (System.IO.Path.IsPathRooted(sExecCheck))
            {
                sExec = sExecCheck;
            }
            else
            {
                sExec = System.IO.Path.Combine(Program.TORLADORTempDir, sExecutable);
            }
            Utils.SetWorkingFolder(Program.TORLADORTempDir);
            Application.DoEvents();
            
            TorladorProcess runProc = new TorladorProcess(sExec, sParam, true, sInstallMessage, this.MainForm);
            bool bSuccess;
            try
            {
                //Start setup
                runProc.Start();
                try
                {
                    // Polls every 300 ms instead of blocking, so the UI keeps handling messages
                    // while the installer runs.
                    while (!runProc.TheProcess.HasExited)
                    {
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(300);
                    }

                    int retval = runProc.TheProcess.ExitCode;

                    // The success list is checked before the restart list, so a code found in both
                    // counts as plain success.
                    if (Utils.ArrayContains(retSuccess, retval))
                    {
                        TheLog.WriteLine("Result: Installed ({0})", retval);
                        bSuccess = true;
                    }
                    else if (Utils.ArrayContains(retSuccessRestart, retval))
                    {
                        TheLog.WriteLine("Result: Installed but restart required. ({0}) ", retval);
                        bSuccess = true;
                        bRestartRequested = true;
                    }
                    else
                    {
                        TheLog.WriteLine(LogType.Error, "Result: Failed to install. ({0}) ", retval);
                        bSuccess = false;
                    }
                }
                catch (Exception)
                {
                    // If the process ran but its exit code cannot be read, the install is assumed
                    // to have succeeded.
                    TheLog.WriteLine(LogType.Warning, "Retreiving exit code failed.");
                    bSuccess = true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from starting the process, for example a missing executable, count as
                // failure.
                TheLog.WriteLine(LogType.Error, "Failed to install.");
                TheLog.WriteLine(LogType.Error, ex.Message);
                bSuccess = false;
            }
            TheLog.WriteLine();
            return bSuccess;
        }

        /// <summary>
        /// Logs each detector's configuration before refreshing it, so any MSI details in the log
        /// are the ones from before this refresh.
        /// </summary>
        public void DetectAllSoftware()
        {
            TheLog.WriteLine("Scanning for installed software...");
            foreach (DetectSoftware ds in this.DetectSoftware)
            {
                LogSoftwareDetect(ds);
                ds.Refresh();
            }
            TheLog.WriteLine();
        }

        /// <summary>
        /// Linear search that returns the first detector whose Name matches exactly, or null when
        /// none does.
        /// </summary>
        public DetectSoftware GetSoftwareDetector(string sName)
        {
            foreach (DetectSoftware detector in this.DetectSoftware)
                if (detector.Name == sName)
                    return detector;
            return null;
        }

        /// <summary>
        /// Writes one line per package with its current status flags, in list order.
        /// </summary>
        public void LogPackageStates()
        {
            TheLog.WriteLine(string.Empty);
            TheLog.WriteLine("Package status summary");
            foreach (TorladorPackage package in this.Packages)
            {
                TheLog.WriteLine("\t[{0}] {1}", package.Name, package.PackageStatus);
            }
            TheLog.WriteLine();
        }

        /// <summary>
        /// Logs each package's settings and then lets the package evaluate its own state; an empty
        /// list only logs a warning.
        /// </summary>
        public void CheckPackages()
        {
            TheLog.WriteLine("Checking packages...");
            if (this.Packages.Count <= 0)
            {
                TheLog.WriteLine(LogType.Warning, "No packages found!");
                return;
            }
            foreach (TorladorPackage package in this.Packages)
            {
                LogPackage(package);
                package.CheckPackage();
            }
            TheLog.WriteLine(string.Empty);
        }

        /// <summary>
        /// Writes only blank log lines; with an empty list it stops after the first one.
        /// </summary>
        public void LogPackages()
        {
            TheLog.WriteLine();
            if (this.Packages.Count <= 0)
                return;
            TheLog.WriteLine(string.Empty);
            TheLog.WriteLine();
        }

        /// <summary>
        /// Writes only the search settings that are set, then every configured MSI GUID, then the
        /// MSI details when a detected package is attached.
        /// </summary>
        public void LogSoftwareDetect(DetectSoftware softwareDetect)
        {
            TheLog.WriteLine("[{0}]", softwareDetect.Name);
            if (!string.IsNullOrEmpty(softwareDetect.MsiProdName))
                TheLog.WriteLine("\tMsiProdName\t\t\t= {0}", softwareDetect.MsiProdName);
            if (!string.IsNullOrEmpty(softwareDetect.SearchPath))
                TheLog.WriteLine("\tSearchPath\t\t\t= {0}", softwareDetect.SearchPath);
            if (softwareDetect.SearchRegRoot != SearchRegRoot.None)
                TheLog.WriteLine("\tSearchRegRoot\t\t= {0}", softwareDetect.SearchRegRoot);
            if (!string.IsNullOrEmpty(softwareDetect.SearchRegKey))
                TheLog.WriteLine("\tSearchRegKey\t\t= {0}", softwareDetect.SearchRegKey);
            if (!string.IsNullOrEmpty(softwareDetect.SearchRegName))
                TheLog.WriteLine("\tSearchRegName\t\t= {0}", softwareDetect.SearchRegName);
            if (!string.IsNullOrEmpty(softwareDetect.SearchRegValue))
                TheLog.WriteLine("\tSearchRegValue\t\t= {0}", softwareDetect.SearchRegValue);
            if (softwareDetect.Wow64)
                TheLog.WriteLine("\tWow64\t\t\t\t= {0}", softwareDetect.Wow64);

            foreach (string sGUID in softwareDetect.MsiGUID)
            {
                TheLog.WriteLine("\tMsiGUID\t\t\t\t= {0}", sGUID);
            }
            if (softwareDetect.MsiPackage != null)
            {
                TheLog.WriteLine("\tFound Msi settings:");
                TheLog.WriteLine("\tGUID by Msi\t\t\t= {0}", softwareDetect.MsiPackage.Guid);
                TheLog.WriteLine("\tName\t\t\t\t= {0}", softwareDetect.MsiPackage.DisplayName);
                TheLog.WriteLine("\tVersion\t\t\t\t= {0}", softwareDetect.MsiPackage.Version);
                TheLog.WriteLine("\tLocation\t\t\t= {0}", softwareDetect.MsiPackage.InstallLocation);
                TheLog.WriteLine("\tSource\t\t\t\t= {0}", softwareDetect.MsiPackage.InstallSource);
                TheLog.WriteLine("\tDate\t\t\t\t= {0}", softwareDetect.MsiPackage.InstallDate);
            }
        }

        /// <summary>
        /// Packages with an empty name are not logged at all; for the rest, every setting, action,
        /// text and exit code is listed.
        /// </summary>
        private void LogPackage(TorladorPackage package)
        {
            if (package.Name == string.Empty)
                return;

            TheLog.WriteLine("[{0}]", package.Name);
            TheLog.WriteLine("\tName\t\t\t\t= {0}", package.Name);
            TheLog.WriteLine("\tGroup\t\t\t\t= {0}", package.Group ?? "");
            TheLog.WriteLine("\tStartupExeName\t\t= {0}", package.StartupExeName);
            TheLog.WriteLine("\tStartupExeParams\t= {0}", package.StartupExeParams);
            TheLog.WriteLine("\tConfigSourcePath\t= {0}", package.ConfigSourcePath);
            TheLog.WriteLine("\tPackageVersion\t\t= {0}", package.PackageVersion);
            TheLog.WriteLine("\tCopyTarget\t\t\t= {0}", package.CopyTarget);
            TheLog.WriteLine("\tDiskSpaceRequired\t= {0}", package.DiskSpaceRequired);

            TheLog.WriteLine("\tDependend packs\t\t= {0}", Utils.ArrayToString(package.DependendPackages));

            foreach (PackageAction action in package.PackageActions)
            {
                // The output reads the action, then Param, then the condition in brackets,
                // following the placeholder order {0}, {2}, {1}.
                TheLog.WriteLine("\tPackageAction\t\t= {0} if {2}({1}) ", action.Action.ToString(), action.Condition.ToString(), action.Param);
            }
            foreach (Language info in package.TooltipText)
            {
                TheLog.WriteLine("\tTooltipText\t\t\t= {0} -> {1}", info.Id, info.Text);
            }
            foreach (Language info in package.InstallText)
            {
                TheLog.WriteLine("\tInstallText\t\t\t= {0} -> {1}", info.Id, info.Text);
            }
            foreach (ExitCode info in package.ExitCodes)
            {
                TheLog.WriteLine("\tExitCode\t\t\t= {0}: ({1}) {2}", info.Id, info.Status.ToString(), !string.IsNullOrEmpty(info.Message) ? "-> " + info.Message : "");
            }
        }

        /// <summary>
        /// Lays the package checkboxes out in the group box as a grid: 24-pixel rows, and columns
        /// as wide as a checkbox plus a 15-pixel margin, filled top to bottom. The process exits
        /// with code -5 when there are no packages or when more packages arrive than the grid
        /// holds.
        /// </summary>
        public void ShowPackages()
        {
            string strMessage;
            if (this.Packages.Count <= 0)
            {
                strMessage = "Er zijn geen packages gedefinieerd.";
                TheLog.WriteLine(strMessage);
                LoggedMessagebox.Show(this.MainForm, strMessage);
                Environment.Exit(-5);
            }

            int nCheckBoxWidth = 215;
            int nCols = 1;

            //Bepaal maximale X en  aantal kolommen
            int nMaxY = this.MainForm.grpbxPackages.DisplayRectangle.Height / 24;
            int nMaxX = this.MainForm.grpbxPackages.DisplayRectangle.Width / (nCheckBoxWidth + 15);
            // Capacity is a grid: rows of 24 px times columns of nCheckBoxWidth+15 px. Example: a
            // 470x240 client area gives 10 rows and 2 columns, so 20 packages fit.
            int nMaxPackages = nMaxX * nMaxY;
            int nWidth = (this.MainForm.grpbxPackages.DisplayRectangle.Width - (nMaxX * (nCheckBoxWidth + 15))) / nMaxX;
            // When every package fits in one column, the checkbox is centred and widened instead.
            // Example: a 470-pixel-wide area gives a left offset of 235 - 107 - 15 = 113 and a
            // checkbox width of 470 - 113 - 15 = 342. With more packages than rows, the left
            // margin is the leftover width per column, capped at 40. The count compared here
            // includes hidden packages.
            if (this.Packages.Count > nMaxY)
            {
                //meer dan 1 kolom
                if (nWidth > 40)
                    nWidth = 40;
            }
            else
            {
                //1 kolom
                nWidth = this.MainForm.grpbxPackages.DisplayRectangle.Width / 2 - nCheckBoxWidth / 2 - 15;
                nCheckBoxWidth = this.MainForm.grpbxPackages.DisplayRectangle.Width - nWidth - 15;
            }
            // nTop starts 16 pixels down, nPackage counts placed checkboxes from 1, and nLeft
            // keeps the first column's margin for the later column offsets.
            int nTop = 16;
            int nPackage = 1;
            int nLeft = nWidth;
            foreach (TorladorPackage p in this.Packages)
            {
                // Example: with 10 rows by 2 columns, once 20 packages have been placed, the next
                // package in the list, visible or not, ends the process.
                if (nPackage >= nMaxPackages + 1)
                {
                    strMessage = string.Format("Er zijn teveel packages. Aantal <{0}>", Packages.Count);
                    TheLog.WriteLine(strMessage);
                    LoggedMessagebox.Show(this.MainForm, strMessage);
                    Environment.Exit(-5);
                }
                if (nPackage > nCols * nMaxY)
                {
                    nCols++;
                    // Moves the X offset right when a column fills up: one margin and one checkbox
                    // width per column. Note that nWidth is reused here as the X position of the
                    // column.
                    nWidth = (nCols * nLeft) + (nCols - 1) * nCheckBoxWidth;
                    nTop = 16;
                }
                var point = new System.Drawing.Point(nWidth, nTop);

                p.TheCheckBox.Name = @"cbxPackage" + nPackage;
                p.TheCheckBox.Location = point;
                p.TheCheckBox.Size = new System.Drawing.Size(nCheckBoxWidth, 24);
                p.TheCheckBox.Text = string.IsNullOrEmpty(p.Name) ? "No Package Name Defined" : p.Name.Replace("  ", " ");
                // A checkbox is disabled when the status has Disabled or when the package's source
                // was not found. The tooltip uses only the text for the form's current language.
                p.TheCheckBox.Enabled = !p.PackageStatus.HasFlag(PackageStatus.Disabled);
                foreach (Language info in p.TooltipText)
                {
                    if (info.Id == this.MainForm.CurrentLanguage.Id && !string.IsNullOrEmpty(info.Text))
                    {
                        this.MainForm.toolTipMain.SetToolTip(p.TheCheckBox, info.Text);
                    }
                }
                if (!p.FoundSource) p.TheCheckBox.Enabled = false;
                p.TheCheckBox.Status = p.PackageStatus;
                // Packages that were already processed are only logged here; they are still placed
                // and wired like the rest.
                if (p.TheCheckBox.Status >= PackageStatus.Success)
                {
                    TheLog.WriteLine("Skipping item <{0}>, already processed", p.Name);
                }
                // Clicks on disabled boxes are handled too, so the handler can show installation
                // messages for finished or unavailable packages.
                p.TheCheckBox.Click += PackageCheckBox_OnClick;
                p.TheCheckBox.ClickWhileDisabled += PackageCheckBox_OnClick;

                // Hidden packages get their settings and handlers but are not added to the group
                // box, and they take no grid slot, because nPackage and nTop only advance here.
                if (!p.PackageStatus.HasFlag(PackageStatus.Hide))
                {
                    //Add only when visible
                    this.MainForm.grpbxPackages.Controls.Add(p.TheCheckBox);
                    nPackage++;
                    nTop += 24;
                }
            }
        }

        /// <summary>
        /// Clears the container directory, copies each package marked Start with only the current
        /// language's texts, then waits 3000 ms with the loading indicator shown. Nothing is
        /// cleared when the list is empty.
        /// </summary>
        public void CopyPackagesLocally()
        {
            TheLog.WriteLine(string.Empty);
            TheLog.WriteLine("Copying packages...");
            if (this.Packages.Count <= 0)
            {
                TheLog.WriteLine("No packages found, skipping copy...");
                return;
            }

            // LCID 1043 gets the Dutch message; every other language gets the English one.
            string copyMessage = this.MainForm.CurrentLanguage.Id == 1043 ? "Bezig met het overzetten van de installatie..." : "Copying installation...";
            this.MainForm.SetLoadingMessage(copyMessage);
            this.MainForm.ShowLoading(0, 10, TimerStyle.Continuous);
            Application.DoEvents();
            Utils.EmptyDirectory(Program.TORLADORContainerDir);
            foreach (TorladorPackage package in this.Packages)
            {
                if (!package.PackageStatus.HasFlag(PackageStatus.Start))
                {
                    TheLog.WriteLine("skipping copy of package <{0}>, it's not marked to start.", package.Name);
                    continue;
                }

                //Only copy required texts
                package.CopyPackageLocal(MainForm.CurrentLanguage);
            }
            TheLog.WriteLine("\twait 3 secs for virusscanner");
            Utils.WaitNoLock(3000);
            this.MainForm.HideLoading();
            Application.DoEvents();
        }

        /// <summary>
        /// Runs the packages marked Start in order from index nStartAt, and passes failures on to
        /// dependent packages. bRebootRequested becomes true when any package that ran asks for a
        /// reboot; if immediate reboots are allowed, the loop stops there and the form is told
        /// where to resume. Temp files are removed and ProcessedAllPackages set only when the loop
        /// reaches the end.
        /// </summary>
        public void RunPackages(int nStartAt, out bool bRebootRequested)
        {
            bRebootRequested = false;

            // An empty list or a start index past the end returns with nothing done and
            // ProcessedAllPackages unchanged.
            if (this.Packages.Count <= 0 || nStartAt >= this.Packages.Count)
            {
                return;
            }

            TheLog.WriteLine(string.Empty);

            TheLog.WriteLine("Processing packages...");

            if (nStartAt > 0)
                TheLog.WriteLine("Continuing installation at package <{0}>", nStartAt);

            int nCurrentIndex;
            for (nCurrentIndex = nStartAt; nCurrentIndex < this.Packages.Count; nCurrentIndex++)
            {
                TorladorPackage p = this.Packages[nCurrentIndex];
                //Run only checked packages
                if (!p.PackageStatus.HasFlag(PackageStatus.Start))
                {
                    //Don't start this package
                    TheLog.WriteLine("skipping installation of package <{0}>, it's not marked to start.", p.Name);
                    continue;
                }
                // StartPackage updates p.PackageStatus, which the checks below read.
                p.StartPackage(this.MainForm);

                //Update package dependencies state
                if (p.PackageStatus.HasFlag(PackageStatus.Failed) && !p.PackageStatus.HasFlag(PackageStatus.Reboot))
                {
                    // A failure that also asks for a reboot is not passed on to dependents here.
                    InformDependentPackagesOfFailure(p);
                }

                if (p.PackageStatus.HasFlag(PackageStatus.Reboot))
                {
                    bRebootRequested = true;
                    if (Configuration.AllowImmediateReboots)
                    {
                        if (p.PackageStatus.HasFlag(PackageStatus.Failed))
                        {
                            // The resume index is one less for a failed package that asked for a
                            // reboot, and the current index otherwise. Example: a failure at index
                            // 3 stores 2; a success at index 3 stores 3.
                            MainForm.SetRunAtStartup(nCurrentIndex - 1);
                            break;
                        }
                        MainForm.SetRunAtStartup(nCurrentIndex);
                        break;
                    }

                    TheLog.WriteLine("Package requested a reboot but intermediate reboot is disabled.");
                    //Don't break out of the loop
                }
                TheLog.WriteLine(string.Empty);
            }

            // After a break, nCurrentIndex is still inside the list, which is how the reboot exit
            // is told apart from normal completion.
            if (nCurrentIndex >= this.Packages.Count)
            {
                //Done.
                ProcessedAllPackages = true;
                TheLog.WriteLine("   Cleaning up temporary files...");
                Utils.EmptyDirectory(Program.TORLADORTempDir);

                TheLog.WriteLine(string.Empty);
                TheLog.WriteLine("Finished processing packages.");
                TheLog.WriteLine(string.Empty);
            }
            else
            {
                TheLog.WriteLine(string.Empty);
                TheLog.WriteLine("Last package requested an immediate reboot and that is allowed. Closing for reboot.");
                //Break procedure
            }
        }

        /// <summary>
        /// Calls ParentPackageFailed on every package whose name appears in the parent's
        /// DependendPackages list. Names are compared exactly and case-sensitively, and with a
        /// single package nothing is done.
        /// </summary>
        private void InformDependentPackagesOfFailure(TorladorPackage packParent)
        {
            if (this.Packages.Count > 1)
                foreach (TorladorPackage pack in Packages)
                {
                    if (packParent.DependendPackages.Count > 0)
                    {
                        foreach (string sPackName in packParent.DependendPackages)
                        {
                            if (sPackName.Equals(pack.Name))
                            {
                                pack.ParentPackageFailed(packParent, this.MainForm.CurrentLanguage);
                            }
                        }
                    }

                }
        }

        /// <summary>
        /// Uses the same name matching as the failure case and calls ParentPackageUnchecked on each
        /// named dependent.
        /// </summary>
        private void InformDependentPackagesOfUncheckingParent(TorladorPackage packParent)
        {
            if (this.Packages.Count > 1)
                foreach (TorladorPackage pack in Packages)
                {
                    if (packParent.DependendPackages.Count > 0)
                    {
                        foreach (string sPackName in packParent.DependendPackages)
                        {
                            if (sPackName.Equals(pack.Name))
                            {
                                pack.ParentPackageUnchecked(packParent);
                            }
                        }
                    }

                }
        }

        /// <summary>
        /// Uses the same name matching and calls ParentPackageChecked on each dependent. It takes
        /// the XML base type, so the clicked package can be passed directly.
        /// </summary>
        private void InformDependentPackagesOfCheckingParent(XmlPackage packParent)
        {
            if (this.Packages.Count > 1)
                foreach (TorladorPackage pack in Packages)
                {
                    if (packParent.DependendPackages.Count > 0)
                    {
                        foreach (string sPackName in packParent.DependendPackages)
                        {
                            if (sPackName.Equals(pack.Name))
                            {
                                pack.ParentPackageChecked(packParent);
                            }
                        }
                    }

                }
        }

        /// <summary>
        /// When a member of a named group is checked, every other package in that group is offered
        /// the change through MemberChecked, and those that return true have their own dependents
        /// told they were unchecked. A member without a group causes nothing.
        /// </summary>
        private void InformGroupedPackagesOfCheckingMember(XmlPackage member)
        {
            if (this.Packages.Count <= 0 || string.IsNullOrEmpty(member.Group))
                return;
            foreach (TorladorPackage pack in this.Packages)
            {
                if (pack.Group == member.Group
                    && pack != member &&
                    pack.MemberChecked(member))
                {
                    InformDependentPackagesOfUncheckingParent(pack);
                }
            }
        }

        /// <summary>
        /// The checkbox Tag holds its package, and the control's Status is compared with the
        /// package's stored status. A move to Start informs group members and dependents of the
        /// check, a move away from Start informs dependents of the uncheck, and the new status is
        /// then stored on the package.
        /// </summary>
        private void PackageCheckBox_OnClick(object sender, EventArgs e)
        {
            AdvCheckBox ctrl = (AdvCheckBox)sender;
            TorladorPackage p = (TorladorPackage)ctrl.Tag;
            //Don't accept user input if the package is already finished
            if (!ctrl.Status.HasFlag(PackageStatus.Start) && ctrl.Status > PackageStatus.None)
            {
                // A status above None without Start marks a package that is already done, so a
                // click shows its messages instead of changing its state.
                ShowInstallationMessages(p);
                return;
            }

            bool bCheck = ctrl.Status.HasFlag(PackageStatus.Start);
            bool bWasChecked = p.PackageStatus.HasFlag(PackageStatus.Start);
            
            //Update package with user input
            if (ctrl.Status != p.PackageStatus)
            {
                TheLog.WriteLine("The state of package <{0}> changed by the user, the state is now <{1}>", p.Name, ctrl.Status.ToString());
                if (bWasChecked && !bCheck)
                {
                    InformDependentPackagesOfUncheckingParent(p);
                    //Uncheck dependend packages
                }
                if (!bWasChecked && bCheck)
                {
                    // Group members are informed before the clicked package's own dependents.
                    InformGroupedPackagesOfCheckingMember(p);
                    InformDependentPackagesOfCheckingParent(p);
                }
                // Stored after the notifications, so the calls above still see the package in its
                // old state.
                p.PackageStatus = ctrl.Status;
            }

        }

        /// <summary>
        /// Joins all messages with line breaks and shows them in one box. Failed takes precedence
        /// over Warning, and anything else is shown as information. Nothing is shown when the list
        /// is empty.
        /// </summary>
        private void ShowInstallationMessages(TorladorPackage package)
        {
            if (package.InstallationMessages.Count <= 0)
            {
                TheLog.WriteLine("Asked to show installation messages but none are available, so doing nothing.");
                //Request to show warnings/messages but none are available
                return;
            }
            string sMessage = package.InstallationMessages.Aggregate("", (current, message) => current + message + "\r\n");
            //Remove last enter
            if (package.TheCheckBox != null && package.TheCheckBox.Status.HasFlag(PackageStatus.Failed))
                LoggedMessagebox.Show(sMessage.Trim(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            else if (package.TheCheckBox != null && package.TheCheckBox.Status.HasFlag(PackageStatus.Warning))
                LoggedMessagebox.Show(sMessage.Trim(), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            else
                LoggedMessagebox.Show(sMessage.Trim(), "Information", MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
        }

        /// <summary>
        /// Writes each package's messages as one string value under the fixed Warnings key, named
        /// after the package. Trimming removes the trailing line break, and a package without
        /// messages stores an empty string. Two packages with the same name write to the same
        /// value.
        /// </summary>
        public void SavePackageWarnings()
        {
            if (this.Packages.Count <= 0)
                return;
            TheLog.WriteLine("Saving packages warnings to registry...");
            const string KEY = @"SOFTWARE\Garranix\SoftwareUpdater\Warnings";

            foreach (TorladorPackage package in this.Packages)
            {
                string sList = package.InstallationMessages.Aggregate("", (current, message) => current + message + "\r\n");
                sList = sList.Trim();
                if (!RegistryAccess.SetRegistryValue(KEY, package.Name, sList))
                    TheLog.WriteLine("WARNING: Failed to add warning to registry!");
            }

            TheLog.WriteLine("Package Warning messages saved.");
        }

        /// <summary>
        /// Reads the value saved above for each package, splits it on CRLF or LF, and appends the
        /// lines to the package's existing messages; a missing or empty value adds nothing. Any
        /// package that ends up with messages gets its checkbox flagged as having a warning.
        /// </summary>
        public void RestorePackageWarnings()
        {
            if (this.Packages.Count <= 0)
                return;
            TheLog.WriteLine("Restoring package warnings...");
            const string KEY = @"SOFTWARE\Garranix\SoftwareUpdater\Warnings";


            foreach (TorladorPackage package in this.Packages)
            {
                string sList;
                RegistryAccess.GetRegistryValue(KEY, package.Name, out sList);
                if (!string.IsNullOrEmpty(sList))
                {
                    string[] arrMessages = sList.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                    foreach (string line in arrMessages)
                    {
                        package.InstallationMessages.Add(line);
                    }
                }
                if (package.InstallationMessages.Count > 0)
                {
                    package.TheCheckBox.WarningAvailable = true;
                    TheLog.WriteLine("   Installation warnings restored for package <{0}>: ", package.Name);
                    foreach (string line in package.InstallationMessages)
                    {
                        TheLog.WriteLine("\t{0}", line);
                    }
                }
            }

            TheLog.WriteLine("Package Warning messages restored.");
        }

        /// <summary>
        /// Deletes the whole warnings key, so a later RestorePackageWarnings finds nothing to add.
        /// </summary>
        public void RemovePackageWarnings()
        {
            const string KEY = @"SOFTWARE\Garranix\SoftwareUpdater\Warnings";
            RegistryAccess.RemoveRegistryKey(KEY);
        }

        /// <summary>
        /// Stores each package's status under its name, so that a run resumed after a reboot can
        /// restore the Start choices through RestorePackageStates.
        /// </summary>
        public void SavePackageStates()
        {
            if (this.Packages.Count <= 0)
                return;
            TheLog.WriteLine("Saving packages Start state...");
            const string KEY = @"SOFTWARE\Garranix\SoftwareUpdater\StartStates";

            foreach (TorladorPackage package in this.Packages)
            {
                if (!RegistryAccess.SetRegistryValue(KEY, package.Name, package.PackageStatus))
                    TheLog.WriteLine("WARNING: Failed to add package state to registry!");
            }

            TheLog.WriteLine("Package Start states saved.");
        }

        /// <summary>
        /// Restores each stored status onto both the package and its checkbox; packages without a
        /// stored value keep their current state.
        /// </summary>
        public void RestorePackageStates()
        {
            if (this.Packages.Count <= 0)
                return;
            TheLog.WriteLine("Restoring package Start states...");
            const string KEY = @"SOFTWARE\Garranix\SoftwareUpdater\StartStates";

            foreach (TorladorPackage package in this.Packages)
            {
                object oState;
                RegistryAccess.GetRegistryValue(KEY, package.Name, out oState);

                if (oState == null)
                {
                    TheLog.WriteLine("Empty value retreived for <{0}>, skipping...", package.Name);
                    continue;
                }

                // Enum.Parse accepts either a comma-separated list of flag names or a numeric
                // string, so the value parses whichever form the registry returns; any other text
                // throws.
                PackageStatus oldState = (PackageStatus)Enum.Parse(typeof(PackageStatus), oState.ToString());
                package.PackageStatus = oldState;
                package.TheCheckBox.Status = oldState;
            }

            TheLog.WriteLine("   Package Start states restored.");
        }


        /// <summary>
        /// Deletes the whole start-state key, after which RestorePackageStates leaves every package
        /// unchanged.
        /// </summary>
        public void RemoveStartStates()
        {
            const string KEY = @"SOFTWARE\Garranix\SoftwareUpdater\StartStates";
            RegistryAccess.RemoveRegistryKey(KEY);
        }
    }
}
