using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;

using Garranix.Classes;
using Microsoft.Win32;

namespace Garranix.Tools
{
    /// <summary>
    /// The detection and system helpers: installed software, platform and terminal server checks,
    /// rights, autologon and restart entries, Windows programs, logon checks and the reboot. The
    /// container and file helpers are in Utils.cs.
    /// </summary>
    public static partial class Utils
    {
        private const string RunOnceKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";
        private const string ApplicationEventLogKey = @"SYSTEM\CurrentControlSet\Services\EventLog\Application";

        /// <summary>
        /// 20 MB, the size Windows Vista and later give the Application event log. MaxSize must be
        /// a multiple of 64 KB.
        /// </summary>
        private const int EventLogMaxSize = 20 * 1024 * 1024;

        private const string SupportAccountName = "LorrolioSupport";

        /// <summary>
        /// The well-known SID of the local Administrators group, whose name depends on the language
        /// of Windows.
        /// </summary>
        private const string AdministratorsSid = "S-1-5-32-544";

        private const uint TOKEN_ADJUST_PRIVILEGES = 0x0020;
        private const uint TOKEN_QUERY = 0x0008;
        private const int SE_PRIVILEGE_ENABLED = 0x00000002;
        private const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";
        private const int ERROR_NOT_ALL_ASSIGNED = 1300;

        #region Detection

        /// <summary>
        /// Whether a file or folder exists at the path. Environment variables in it are expanded
        /// first, e.g. %ProgramFiles%\App\App.exe. An empty path finds nothing.
        /// </summary>
        public static bool CheckPackageByPath(string sPath)
        {
            if (string.IsNullOrEmpty(sPath))
                return false;

            string sExpanded = Environment.ExpandEnvironmentVariables(sPath);

            return File.Exists(sExpanded) || Directory.Exists(sExpanded);
        }

        /// <summary>
        /// Whether a registry key, value or value content exists under HKLM, HKCU or both. An empty
        /// value name with an empty expected value only asks for the key; an empty expected value
        /// asks for the value to exist; otherwise the value's text must equal it, ignoring case (a
        /// DWORD as its decimal number, a multi-string when any of its strings does).
        /// </summary>
        /// <param name="root">The roots to search; None finds nothing.</param>
        /// <param name="sKey">The key below the root, e.g. SOFTWARE\LORROLIO\OpenStore.</param>
        /// <param name="sName">The value name; empty for the default value.</param>
        /// <param name="sValue">The expected content, empty for any.</param>
        /// <param name="bWow64">true reads the 32-bit view (WOW6432Node) of the registry.</param>
        public static bool CheckPackageByReg(SearchRegRoot root, string sKey, string sName, string sValue, bool bWow64)
        {
            if (root == SearchRegRoot.None || string.IsNullOrEmpty(sKey))
                return false;

            if (root.HasFlag(SearchRegRoot.HKLM) && CheckRegistryValue(RegistryHive.LocalMachine, sKey, sName, sValue, bWow64))
                return true;

            return root.HasFlag(SearchRegRoot.HKCU) && CheckRegistryValue(RegistryHive.CurrentUser, sKey, sName, sValue, bWow64);
        }

        /// <summary>
        /// The installed MSI product with one of the product codes, tried in the order of the list.
        /// Codes match with or without braces, in any case.
        /// </summary>
        /// <returns>The product, or null when none of the codes is installed.</returns>
        public static TORLADORInstallInfo FindPackageByMsiGUID(List<string> guids)
        {
            if (guids == null || guids.Count == 0)
                return null;

            List<TORLADORInstallInfo> products = TORLADORInstallInfo.GetMsiInstalledProducts();

            foreach (string sGuid in guids)
            {
                Guid wanted;
                if (string.IsNullOrEmpty(sGuid) || !Guid.TryParse(sGuid.Trim(), out wanted))
                {
                    TheLog.WriteLine(LogType.Warning, "\tMSI product code <{0}> is not a GUID", sGuid);
                    continue;
                }

                foreach (TORLADORInstallInfo product in products)
                {
                    Guid productCode;
                    if (Guid.TryParse(product.Guid, out productCode) && productCode == wanted)
                        return product;
                }
            }

            return null;
        }

        /// <summary>
        /// The first installed MSI product whose display name equals the name, ignoring case and
        /// surrounding spaces.
        /// </summary>
        /// <returns>The product, or null when the name is empty or not installed.</returns>
        public static TORLADORInstallInfo FindPackageByMsiDisplayName(string sDisplayName)
        {
            if (string.IsNullOrEmpty(sDisplayName) || sDisplayName.Trim().Length == 0)
                return null;

            foreach (TORLADORInstallInfo product in TORLADORInstallInfo.GetMsiInstalledProducts())
            {
                if (product.DisplayName != null &&
                    string.Equals(product.DisplayName.Trim(), sDisplayName.Trim(), StringComparison.OrdinalIgnoreCase))
                    return product;
            }

            return null;
        }

        /// <summary>
        /// Whether Windows itself is 32-bit, whatever this process is.
        /// </summary>
        public static bool Is32BitPlatform()
        {
            return new WindowsVersionDetection().Is32BitPlatform;
        }

        /// <summary>
        /// Whether Windows itself is 64-bit, whatever this process is.
        /// </summary>
        public static bool Is64BitPlatform()
        {
            return new WindowsVersionDetection().Is64BitPlatform;
        }

        /// <summary>
        /// Whether this is a terminal server in application mode (Remote Desktop Session Host), where
        /// software must be installed in install mode. When WMI cannot tell (e.g. under Mono), it is
        /// not.
        /// </summary>
        public static bool IsTerminalServer()
        {
            try
            {
                return TerminalServices.Settings().TerminalServerMode == TerminalServerMode.ApplicationServer;
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(LogType.Warning, "Could not read the terminal server mode, taking no terminal server: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Whether a LORROLIO product of this system (OpenStore, StoreCenter or StoreLogix) uses
        /// the SQL Server 2008 instance LORROLIO for its database (RunningOnSQL2008), so the system
        /// needs SQL Server 2008. Products that are not there are skipped.
        /// </summary>
        public static bool SystemNeedsSQL2008()
        {
            bool bNeeded = false;

            if (OpenStore.GetServer() != null && OpenStore.RunningOnSQL2008())
            {
                TheLog.WriteLine("\tOpenStore uses SQL Server 2008");
                bNeeded = true;
            }

            if (StoreCenter.IsInstalled() && StoreCenter.RunningOnSQL2008())
            {
                TheLog.WriteLine("\tStoreCenter uses SQL Server 2008");
                bNeeded = true;
            }

            if (StoreLogix.GetServer() != null && StoreLogix.RunningOnSQL2008())
            {
                TheLog.WriteLine("\tStoreLogix uses SQL Server 2008");
                bNeeded = true;
            }

            return bNeeded;
        }

        /// <summary>
        /// Whether this is a LORROLIO cloud system. Nothing in this program or its library marks a
        /// cloud system, so it cannot be detected and the answer is no.
        /// </summary>
        public static bool IsLORROLIOCloud()
        {
            TheLog.WriteLine(LogType.Warning, "\tA LORROLIO cloud system cannot be detected, taking no cloud system");
            return false;
        }

        /// <summary>
        /// Whether a NAV scan is required. Nothing in this program or its library says when, so it
        /// cannot be detected and the answer is no.
        /// </summary>
        public static bool NavScanRequired()
        {
            TheLog.WriteLine(LogType.Warning, "\tWhether a NAV scan is required cannot be detected, taking not required");
            return false;
        }

        /// <summary>
        /// Whether a mobile scan is required. Nothing in this program or its library says when, so
        /// it cannot be detected and the answer is no.
        /// </summary>
        public static bool MobileScanRequired()
        {
            TheLog.WriteLine(LogType.Warning, "\tWhether a mobile scan is required cannot be detected, taking not required");
            return false;
        }

        #endregion

        #region System

        /// <summary>
        /// Whether this process runs with administrator rights: on Windows an elevated member of
        /// Administrators (under UAC a filtered token is not), under Mono on Linux root.
        /// </summary>
        public static bool IsElevated()
        {
            try
            {
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(LogType.Error, "Could not read the rights of this process: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Raises the maximum size of the Application event log to 20 MB, so the installers' events
        /// do not push the older ones out. A larger size is left alone.
        /// </summary>
        public static void IncreaseEventLogMemory()
        {
            int currentSize;
            if (RegistryAccess.GetRegistryValue(ApplicationEventLogKey, "MaxSize", out currentSize) && currentSize >= EventLogMaxSize)
            {
                TheLog.WriteLine("Application event log maximum size is {0} KB, leaving it.", currentSize / 1024);
                return;
            }

            if (RegistryAccess.SetRegistryValue(ApplicationEventLogKey, "MaxSize", EventLogMaxSize))
                TheLog.WriteLine("Application event log maximum size set to {0} KB.", EventLogMaxSize / 1024);
            else
                TheLog.WriteLine(LogType.Warning, "Could not set the Application event log maximum size.");
        }

        /// <summary>
        /// Puts the terminal server into install mode (change user /install).
        /// </summary>
        /// <returns>true when change.exe reports success, which it does with exit code 1.</returns>
        public static bool TerminalServerEnableInstallMode()
        {
            return ChangeUser("/install");
        }

        /// <summary>
        /// Puts the terminal server back into execute mode (change user /execute).
        /// </summary>
        /// <returns>true when change.exe reports success, which it does with exit code 1.</returns>
        public static bool TerminalServerDisableInstallMode()
        {
            return ChangeUser("/execute");
        }

        /// <summary>
        /// Runs a program without a window and waits for it to end. Its error output is logged.
        /// </summary>
        /// <param name="sExecutable">The program, e.g. "schtasks"; without a folder it is looked
        /// up on the PATH.</param>
        /// <param name="sArguments">The command line arguments.</param>
        /// <param name="exitCode">The exit code of the program, -1 when it did not start.</param>
        /// <returns>The standard output of the program, or null when it could not be started.</returns>
        public static string RunProcess(string sExecutable, string sArguments, out int exitCode)
        {
            exitCode = -1;

            ProcessStartInfo startInfo = new ProcessStartInfo(sExecutable, sArguments ?? string.Empty);
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;

            try
            {
                using (Process process = new Process())
                {
                    StringBuilder errors = new StringBuilder();
                    process.StartInfo = startInfo;
                    // Error output is read on its own thread, so that neither pipe can fill up and
                    // block the program while the other one is read.
                    process.ErrorDataReceived += (sender, e) =>
                                                 {
                                                     if (e.Data != null)
                                                         lock (errors) errors.AppendLine(e.Data);
                                                 };

                    process.Start();
                    process.BeginErrorReadLine();
                    string sOutput = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();

                    exitCode = process.ExitCode;

                    string sErrors;
                    lock (errors) sErrors = errors.ToString().Trim();
                    if (sErrors.Length > 0)
                        TheLog.WriteLine(LogType.Warning, "\t{0}: {1}", sExecutable, sErrors);

                    return sOutput;
                }
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(LogType.Error, "Could not run <{0} {1}>: {2}", sExecutable, sArguments, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Checks a Windows account by logging it on (LogonUser, interactive logon) and closing the
        /// logon again.
        /// </summary>
        /// <param name="sDomain">The domain; empty means an account of this computer.</param>
        /// <returns>true when the user name and password are right.</returns>
        public static bool ValidateWindowsPassword(string sDomain, string sUsername, string sPassword)
        {
            if (string.IsNullOrEmpty(sUsername))
                return false;

            // "." makes LogonUser look only at the accounts of this computer.
            string sLogonDomain = string.IsNullOrEmpty(sDomain) ? "." : sDomain;

            try
            {
                IntPtr token;
                if (!LogonUser(sUsername, sLogonDomain, sPassword ?? string.Empty,
                               (int)LogonType.Interactive, (int)LogonProvider.Default, out token))
                {
                    TheLog.WriteLine(LogType.Warning, "Logon of <{0}\\{1}> failed, error {2}",
                                     sLogonDomain, sUsername, Marshal.GetLastWin32Error());
                    return false;
                }

                CloseHandle(token);
                return true;
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(LogType.Error, "Could not check the logon of <{0}\\{1}>: {2}", sLogonDomain, sUsername, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Turns on automatic logon with this account, so the updater can go on after a reboot.
        /// The password is stored as Winlogon wants it, in plain text.
        /// </summary>
        public static void EnableAutoLogon(string sDomain, string sUsername, string sPassword)
        {
            AutoLogon.Domain = sDomain ?? string.Empty;
            AutoLogon.Username = sUsername ?? string.Empty;
            AutoLogon.Password = sPassword ?? string.Empty;
            AutoLogon.Enabled = true;

            TheLog.WriteLine("Autologon enabled for <{0}\\{1}>.", sDomain, sUsername);
        }

        /// <summary>
        /// Turns off automatic logon and clears the stored password. Domain and user name stay, as
        /// Windows keeps them to fill in the logon screen.
        /// </summary>
        public static void DisableAutoLogon()
        {
            AutoLogon.Enabled = false;
            AutoLogon.Password = string.Empty;

            TheLog.WriteLine("Autologon disabled.");
        }

        /// <summary>
        /// Makes Windows run the program once at the next logon (HKLM RunOnce). A name starting
        /// with '!' keeps the entry until the program has run successfully.
        /// </summary>
        public static void AddRunOnceKey(string sName, string sExecutable)
        {
            if (RegistryAccess.SetRegistryValue(RunOnceKey, sName, "\"" + sExecutable + "\""))
                TheLog.WriteLine("RunOnce entry <{0}> set to <{1}>.", sName, sExecutable);
            else
                TheLog.WriteLine(LogType.Error, "Could not set the RunOnce entry <{0}>.", sName);
        }

        /// <summary>
        /// Removes the RunOnce entry; one that is not there is no error.
        /// </summary>
        public static void RemoveRunOnceKey(string sName)
        {
            string sValue;
            if (!RegistryAccess.GetRegistryValue(RunOnceKey, sName, out sValue))
                return;

            if (RegistryAccess.RemoveRegistryValue(RunOnceKey, sName))
                TheLog.WriteLine("RunOnce entry <{0}> removed.", sName);
            else
                TheLog.WriteLine(LogType.Error, "Could not remove the RunOnce entry <{0}>.", sName);
        }

        /// <summary>
        /// Copies the running updater to Program.TORLADORContainerDir, so that it can be started
        /// after a reboot without its medium: the files of its folder (the executable, its .config
        /// and the libraries) and the manifest of the container, which it opens from there as its
        /// container. When it runs from there already nothing is copied.
        /// </summary>
        /// <returns>The path of the copied executable; when the copy fails, the path of the running
        /// one, so the restart entry still points at a program.</returns>
        public static string DeploySoftwareUpdaterToTORLADORContainerDir()
        {
            string sExecutable = Application.ExecutablePath;
            string sSourceDir = Path.GetDirectoryName(sExecutable);
            string sTargetDir = ToLocalPath(Program.TORLADORContainerDir);

            try
            {
                // Full, so that under Mono the restart entry does not depend on the current folder.
                string sTarget = Path.GetFullPath(Path.Combine(sTargetDir, Path.GetFileName(sExecutable)));

                if (string.Equals(sTarget, Path.GetFullPath(sExecutable), StringComparison.OrdinalIgnoreCase))
                {
                    TheLog.WriteLine("Running from <{0}> already, nothing to copy.", sTargetDir);
                    return sTarget;
                }

                Directory.CreateDirectory(sTargetDir);

                foreach (string sFile in Directory.GetFiles(sSourceDir))
                {
                    string sCopy = Path.Combine(sTargetDir, Path.GetFileName(sFile));
                    if (File.Exists(sCopy))
                        File.SetAttributes(sCopy, FileAttributes.Normal);

                    File.Copy(sFile, sCopy, true);
                    TheLog.WriteLine("\tCopied <{0}> to <{1}>", sFile, sCopy);
                }

                using (Stream settings = Program.FileContainer.OpenFile(FindSettingsXml(), FileAccess.Read))
                {
                    WriteStreamToFile(settings, Path.Combine(sTargetDir, Program.AppName + ".xml"));
                }

                return sTarget;
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(LogType.Error, "Could not copy the updater to <{0}>: {1}", sTargetDir, ex.Message);
                TheLog.WriteLine(LogType.Warning, "The restart will use <{0}>.", sExecutable);
                return sExecutable;
            }
        }

        /// <summary>
        /// Reboots Windows for the update: takes the shutdown privilege and asks for a reboot,
        /// planned, reason software upgrade. Programs that hang are closed; others may still ask
        /// to save their work.
        /// </summary>
        public static void RebootThisSystem()
        {
            TheLog.WriteLine("Rebooting the system...");

            try
            {
                IntPtr token;
                if (!OpenProcessToken(Process.GetCurrentProcess().Handle, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out token))
                {
                    TheLog.WriteLine(LogType.Error, "OpenProcessToken failed, error {0}", Marshal.GetLastWin32Error());
                }
                else
                {
                    TOKEN_PRIVILEGES privileges = new TOKEN_PRIVILEGES();
                    privileges.PrivilegeCount = 1;
                    privileges.Attributes = SE_PRIVILEGE_ENABLED;

                    if (!LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, out privileges.Luid))
                    {
                        TheLog.WriteLine(LogType.Error, "LookupPrivilegeValue failed, error {0}", Marshal.GetLastWin32Error());
                    }
                    else if (!AdjustTokenPrivileges(token, false, ref privileges, 0, IntPtr.Zero, IntPtr.Zero))
                    {
                        TheLog.WriteLine(LogType.Error, "AdjustTokenPrivileges failed, error {0}", Marshal.GetLastWin32Error());
                    }
                    else if (Marshal.GetLastWin32Error() == ERROR_NOT_ALL_ASSIGNED)
                    {
                        // The call succeeds without granting a privilege the account does not hold.
                        TheLog.WriteLine(LogType.Error, "This account does not hold the shutdown privilege.");
                    }

                    CloseHandle(token);
                }

                const ExitWindows flags = ExitWindows.Reboot | ExitWindows.ForceIfHung;
                const ShutdownReason reason = ShutdownReason.MajorSoftware | ShutdownReason.MinorUpgrade | ShutdownReason.FlagPlanned;

                if (!ExitWindowsEx((uint)flags, (uint)reason))
                    TheLog.WriteLine(LogType.Error, "ExitWindowsEx failed, error {0}", Marshal.GetLastWin32Error());
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(LogType.Error, "Could not reboot the system: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Creates the local account LorrolioSupport for LORROLIO support and makes it a member of
        /// the Administrators group. No password is known here, so a new account is created
        /// disabled and without one; support gives it a password and enables it when needed. An
        /// account that exists already is left as it is.
        /// </summary>
        /// <returns>true when the account exists and is an administrator afterwards.</returns>
        public static bool CreateLorrolioSupportAccount()
        {
            TheLog.WriteLine("Creating the support account <{0}>", SupportAccountName);

            int exitCode;
            string sOutput = RunProcess("net", "user " + SupportAccountName, out exitCode);
            if (sOutput != null && exitCode == 0)
            {
                TheLog.WriteLine("\tThe account exists already.");
            }
            else
            {
                sOutput = RunProcess("net", "user " + SupportAccountName + " /add /active:no", out exitCode);
                if (sOutput == null || exitCode != 0)
                {
                    TheLog.WriteLine(LogType.Error, "\tCould not create the account, exit code {0}", exitCode);
                    return false;
                }
            }

            string sGroup = GetAdministratorsGroupName();
            sOutput = RunProcess("net", "localgroup \"" + sGroup + "\" " + SupportAccountName + " /add", out exitCode);
            if (sOutput != null && exitCode == 0)
            {
                TheLog.WriteLine("\tAdded to <{0}>.", sGroup);
                return true;
            }

            // Adding fails as well when the account is a member already, so the members decide.
            sOutput = RunProcess("net", "localgroup \"" + sGroup + "\"", out exitCode);
            if (sOutput != null && exitCode == 0)
            {
                foreach (string sLine in sOutput.Split('\n'))
                {
                    if (string.Equals(sLine.Trim(), SupportAccountName, StringComparison.OrdinalIgnoreCase))
                    {
                        TheLog.WriteLine("\tMember of <{0}> already.", sGroup);
                        return true;
                    }
                }
            }

            TheLog.WriteLine(LogType.Error, "\tCould not add the account to <{0}>", sGroup);
            return false;
        }

        #endregion

        #region Private helpers

        private static bool CheckRegistryValue(RegistryHive hive, string sKey, string sName, string sValue, bool bWow64)
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, bWow64 ? RegistryView.Registry32 : RegistryView.Default))
                using (RegistryKey key = baseKey.OpenSubKey(sKey))
                {
                    if (key == null)
                        return false;

                    if (string.IsNullOrEmpty(sName) && string.IsNullOrEmpty(sValue))
                        return true;

                    object data = key.GetValue(sName ?? string.Empty);
                    if (data == null)
                        return false;

                    if (string.IsNullOrEmpty(sValue))
                        return true;

                    string[] texts = data as string[] ?? new[] { Convert.ToString(data, CultureInfo.InvariantCulture) };
                    foreach (string sText in texts)
                    {
                        if (string.Equals((sText ?? string.Empty).Trim(), sValue.Trim(), StringComparison.OrdinalIgnoreCase))
                            return true;
                    }

                    return false;
                }
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(LogType.Warning, "\tCould not read <{0}\\{1}>: {2}", hive, sKey, ex.Message);
                return false;
            }
        }

        private static bool ChangeUser(string sMode)
        {
            int exitCode;
            string sOutput = RunProcess("change", "user " + sMode, out exitCode);
            if (sOutput == null)
                return false;

            TheLog.WriteLine("\tchange user {0}: {1} (exit code {2})", sMode, sOutput.Trim(), exitCode);

            return exitCode == 1;
        }

        /// <summary>
        /// The name of the local Administrators group in the language of Windows, "Administrators"
        /// where the name cannot be looked up.
        /// </summary>
        private static string GetAdministratorsGroupName()
        {
            try
            {
                string sName = new SecurityIdentifier(AdministratorsSid).Translate(typeof(NTAccount)).Value;

                // The name comes as BUILTIN\Administrators.
                return sName.Substring(sName.IndexOf('\\') + 1);
            }
            catch (Exception)
            {
                return "Administrators";
            }
        }

        #endregion

        #region Windows API

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword,
                                             int dwLogonType, int dwLogonProvider, out IntPtr phToken);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool CloseHandle(IntPtr hObject);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool LookupPrivilegeValue(string lpSystemName, string lpName, out long lpLuid);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool AdjustTokenPrivileges(IntPtr tokenHandle, [MarshalAs(UnmanagedType.Bool)] bool disableAllPrivileges,
                                                         ref TOKEN_PRIVILEGES newState, int bufferLength,
                                                         IntPtr previousState, IntPtr returnLength);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ExitWindowsEx(uint uFlags, uint dwReason);

        #endregion
    }
}
