/*
 * Presses Start on the example container and checks what the update run leaves behind: the order
 * of installs, the log and summary texts, registry values for resuming, the deployed updater with
 * its logon task, and the recorded reboot call. Environment variables set the example installers'
 * exit codes, and manifest edits switch reboot options or add failing conditions before the
 * program starts. Installs reads installs.log, where each installer that runs adds a line.
 * WaitReboot polls for the reboot record after the final OK.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

namespace Garranix.Tools.Tests
{
    /// <summary>
    /// The update run from the Start button, with its reboots, on the example
    /// container. The reboot itself is the Windows API stand-in's record of ExitWindowsEx.
    /// </summary>
    public class UpdateTests
    {
        private const string UpdaterKey = @"SOFTWARE\Garranix\SoftwareUpdater";

        /// <summary>
        /// Yes answers the confirmation question; the autologon test clicks Start alone, because
        /// its first question is a different one.
        /// </summary>
        private static void StartUpdate(ProgramRun run)
        {
            run.Click("Start");
            run.Click("Yes");
        }

        /// <summary>
        /// Keeps the first space-separated word of each line, in order, so "ExampleTool ..."
        /// becomes "ExampleTool". It throws when the file does not exist, so tests that expect no
        /// install check File.Exists instead.
        /// </summary>
        private static string[] Installs() =>
            File.ReadAllLines(Path.Combine(ProgramRun.ExampleFolder, "installs.log")).Select(line => line.Split(' ')[0]).ToArray();

        /// <summary>
        /// A missing key or value gives null rather than throwing, and ToString turns a stored
        /// value into text such as "0".
        /// </summary>
        private static string RegistryValue(string key, string name) =>
            (string)Registry.LocalMachine.OpenSubKey(key)?.GetValue(name)?.ToString();

        /// <summary>
        /// Sets the text of an element under Configuration; the element must already exist in the
        /// manifest.
        /// </summary>
        private static void SetConfiguration(ProgramRun run, string name, string value) =>
            run.EditManifest(manifest => manifest.Element("Configuration").Element(name).Value = value);

        [Fact]
        public void Every_checked_installer_runs_and_the_summary_is_written()
        {
            using (var run = new ProgramRun())
            {
                // Exit code 2 from the plugin appears in the summary below as "Success, Warning"
                // together with its message line.
                run.Environment["GARRANIX_EXAMPLE_EXIT_PLUGIN"] = "2";
                run.Start();
                StartUpdate(run);
                run.WaitLog("Messagebox: Finished installing the example packages.");

                // Professional is not checked, so it never runs and its summary state is "None".
                Assert.Equal(new[] { "ExampleTool", "ExamplePlugin", "ExampleStandard" }, Installs());
                string summary = File.ReadAllText(run.LorrolioPath(Path.Combine("Logs", "GarranixTools Summary.log")));
                Assert.Contains("[Example Tool] Success (exit code 0)", summary);
                Assert.Contains("[Example Plugin] Success, Warning (exit code 2)", summary);
                Assert.Contains("\tExample Plugin kept its old settings.", summary);
                Assert.Contains("[Example Professional] None", summary);
                Assert.True(File.Exists("/tmp/garranix-example/target/installed.txt"));
            }
        }

        [Fact]
        public void A_failed_package_skips_its_dependents_and_an_unknown_exit_code_fails()
        {
            using (var run = new ProgramRun())
            {
                // Code 1 fails the tool, so the plugin that depends on it is skipped. Code 7 fails
                // Standard as an unknown exit code, yet Standard still runs because it does not
                // depend on the tool.
                run.Environment["GARRANIX_EXAMPLE_EXIT_TOOL"] = "1";
                run.Environment["GARRANIX_EXAMPLE_EXIT_STANDARD"] = "7";
                run.Start();
                StartUpdate(run);
                run.WaitLog("Messagebox: Installing the example packages failed!");

                Assert.Equal(new[] { "ExampleTool", "ExampleStandard" }, Installs());
                string log = run.Log;
                Assert.Contains("Package <Example Tool> returned status <Failed>.", log);
                Assert.Contains("The Start state of package <Example Plugin> will be set to False because the parent package <Example Tool> has failed.", log);
                Assert.Contains("Package <Example Standard> returned status <Failed>.", log);
                // OK closes the failure message; clicking the skipped package then shows why it
                // was skipped.
                run.Click("OK");
                run.Click("Example Plugin");
                run.WaitLog("Messagebox: The package was skipped because the dependant package <Example Tool> failed");
            }
        }

        [Fact]
        public void A_package_needing_more_disk_space_than_is_free_fails_without_running()
        {
            using (var run = new ProgramRun())
            {
                // Standard requires far more disk space than is free, so it fails before its
                // installer is started, which is why it is missing from Installs.
                run.EditManifest(manifest => run.Package(manifest, "Example Standard").Add(new XElement("DiskSpaceRequired", "999999999")));
                run.Start();
                StartUpdate(run);
                run.WaitLog("Messagebox: Installing the example packages failed!");

                Assert.Equal(new[] { "ExampleTool", "ExamplePlugin" }, Installs());
                Assert.Contains("<Example Standard>: Not enough disk space available", run.Log);
            }
        }

        [Fact]
        public void An_error_while_installing_fails_the_package()
        {
            using (var run = new ProgramRun())
            {
                // Without StartupExeName, installing Standard ends in an error, and the other two
                // packages still run.
                run.EditManifest(manifest => run.Package(manifest, "Example Standard").Element("StartupExeName").Remove());
                run.Start();
                StartUpdate(run);
                run.WaitLog("Messagebox: Installing the example packages failed!");

                Assert.Equal(new[] { "ExampleTool", "ExamplePlugin" }, Installs());
                Assert.Contains("ERROR: The installation/update of <Example Standard> failed!", run.Log);
            }
        }

        [Fact]
        public void A_prerequisite_in_the_system_folder_is_found_and_extracted_to_run()
        {
            // Mono cannot start the extracted copy by its Windows path C:\LORROLIO\TORLADOR\Temp\.
            using (var run = new ProgramRun())
            {
                // A shell script named as the installer, placed in the container's System folder,
                // is what the run must find and extract.
                string folder = Path.Combine(run.Container, "System", "WindowsInstaller45");
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "WindowsInstaller45.exe"), "#!/bin/sh\nexit 0\n");
                run.Start();
                StartUpdate(run);
                run.WaitLog("Messagebox: Finished installing the example packages.");

                Assert.Contains(@"Program = <System\WindowsInstaller45\WindowsInstaller45.exe>, Params = < /S>", run.Log);
                Assert.Contains("\tExtracting <System\\WindowsInstaller45\\> to <C:\\LORROLIO\\TORLADOR\\Temp\\>", run.Log);
                Assert.Contains("1 file(s) extracted.", run.Log);
                Assert.Contains("Installing the .Net Framework 3.5 SP1", run.Log);
            }
        }

        [Fact]
        public void Autologon_credentials_are_checked_until_right_and_replace_the_confirmation()
        {
            using (var run = new ProgramRun())
            {
                // Each line of the file is "user:password", giving the current user one valid
                // password.
                string logons = Path.Combine(run.Folder, "logons");
                File.WriteAllText(logons, System.Environment.UserName + ":Geheim#1\n");
                run.Environment["GARRANIX_LOGONS"] = logons;
                // AllowAutoReboot makes Start ask about automatic logon in place of the usual
                // confirmation, which the last assertion checks.
                SetConfiguration(run, "AllowAutoReboot", "true");
                run.Start();
                run.Click("Start");
                run.WaitLog("Messagebox: Do you want to turn on automatic logon during the installation?");
                run.Click("Yes");
                run.Type("Login details", "wrong");
                run.WaitLog("Messagebox: Logging on failed.");
                run.Click("OK");
                run.Type("Login details", "Geheim#1");
                run.WaitLog("Messagebox: Finished installing the example packages.");

                Assert.Contains("Username & Password verified, saving data for autologon.", run.Log);
                Assert.DoesNotContain("Are you sure you want to start", run.Log);
            }
        }

        [Fact]
        public void A_package_asking_for_a_reboot_stores_the_run_deploys_the_updater_and_reboots()
        {
            using (var run = new ProgramRun())
            {
                // Exit code 3 makes the tool ask for a reboot, so the run stops after it with
                // LastPackage "0" and the remaining packages still in the Start state.
                run.Environment["GARRANIX_EXAMPLE_EXIT_TOOL"] = "3";
                SetConfiguration(run, "AllowImmediateReboots", "true");
                run.Start();
                StartUpdate(run);
                run.WaitLog("Messagebox: An intermediate reboot is required.");

                Assert.Equal(new[] { "ExampleTool" }, Installs());
                Assert.Equal("0", RegistryValue(UpdaterKey, "LastPackage"));
                Assert.Equal("True", RegistryValue(UpdaterKey, "FromRunOnce"));
                Assert.Equal("Success, Reboot", RegistryValue(UpdaterKey + @"\StartStates", "Example Tool"));
                Assert.Equal("Start", RegistryValue(UpdaterKey + @"\StartStates", "Example Plugin"));
                Assert.Equal("Example Tool needs a reboot.", RegistryValue(UpdaterKey + @"\Warnings", "Example Tool"));

                string deployed = run.LorrolioPath(Path.Combine("TORLADOR", "GarranixTools"));
                Assert.True(File.Exists(Path.Combine(deployed, "GarranixTools.exe")));
                Assert.True(File.Exists(Path.Combine(deployed, "GarranixTools.xml")));
                // The logon task written for the resume must start the deployed copy of the
                // program, not the one in the container.
                XDocument task = XDocument.Parse(File.ReadAllText(Path.Combine(run.State, "schtasks", "WelveNex.xml")));
                XNamespace ns = "http://schemas.microsoft.com/windows/2004/02/mit/task";
                Assert.NotNull(task.Root.Element(ns + "Triggers").Element(ns + "LogonTrigger"));
                Assert.Equal(Path.Combine(deployed, "GarranixTools.exe"), task.Root.Element(ns + "Actions").Element(ns + "Exec").Element(ns + "Command").Value);

                // After OK the program goes on to the reboot, which WaitReboot reads from the
                // reboot file.
                run.Click("OK");
                run.WaitLog("Messagebox: An intermediate reboot is required.");
                WaitReboot(run);
            }
        }

        [Fact]
        public void A_failed_package_asking_for_a_reboot_resumes_at_the_package_before_it()
        {
            using (var run = new ProgramRun())
            {
                // The added exit code maps 5 to "Failed Reboot". The plugin is package 1, and
                // LastPackage is "0", the package before it.
                run.Environment["GARRANIX_EXAMPLE_EXIT_PLUGIN"] = "5";
                run.EditManifest(manifest =>
                {
                    manifest.Element("Configuration").Element("AllowImmediateReboots").Value = "true";
                    run.Package(manifest, "Example Plugin").Element("ExitCodes").Add(
                        new XElement("ExitCode", new XAttribute("Id", "5"), new XAttribute("Status", "Failed Reboot")));
                });
                run.Start();
                StartUpdate(run);
                run.WaitLog("Messagebox: An intermediate reboot is required.");

                Assert.Equal(new[] { "ExampleTool", "ExamplePlugin" }, Installs());
                Assert.Equal("0", RegistryValue(UpdaterKey, "LastPackage"));
                Assert.Equal("Start, Failed, Reboot", RegistryValue(UpdaterKey + @"\StartStates", "Example Plugin"));
            }
        }

        [Fact]
        public void A_locked_file_asks_for_a_reboot_before_any_package()
        {
            using (var run = new ProgramRun())
            {
                // Mono does not lock files between processes; a socket is a file that cannot be
                // opened at all.
                string locked = Path.Combine(run.Folder, "locked");
                // python3 binds a Unix socket at that path, leaving a file that cannot be opened,
                // which the LockedFiles check counts as locked.
                Process.Start("python3", "-c \"import socket; socket.socket(socket.AF_UNIX).bind('" + locked + "')\"").WaitForExit();
                run.EditManifest(manifest => manifest.Add(new XElement("LockedFiles", new XElement("File", locked))));
                run.Start();
                StartUpdate(run);
                run.WaitLog("Messagebox: An intermediate reboot is required.");

                Assert.Contains("Locked files found, requesting reboot.", run.Log);
                // No installs.log means no installer ran before the reboot request.
                Assert.False(File.Exists(Path.Combine(ProgramRun.ExampleFolder, "installs.log")));
                Assert.Equal("0", RegistryValue(UpdaterKey, "LastPackage"));
            }
        }

        [Fact]
        public void A_reboot_before_installation_runs_no_package()
        {
            using (var run = new ProgramRun())
            {
                // With RebootBeforeInstall, the reboot comes first, and LastPackage "0" marks
                // where the run resumes.
                SetConfiguration(run, "RebootBeforeInstall", "true");
                run.Start();
                StartUpdate(run);
                run.WaitLog("Messagebox: An intermediate reboot is required.");

                Assert.False(File.Exists(Path.Combine(ProgramRun.ExampleFolder, "installs.log")));
                Assert.Equal("0", RegistryValue(UpdaterKey, "LastPackage"));
                run.Click("OK");
                WaitReboot(run);
            }
        }

        [Fact]
        public void The_reboot_after_installation_counts_down_and_can_be_cancelled()
        {
            using (var run = new ProgramRun())
            {
                // AutoAdminLogon "1" sits next to AllowAutoReboot for the automatic reboot with
                // its countdown, which Cancel stops.
                ProgramRun.SetRegistryValue(@"Software\Microsoft\Windows NT\CurrentVersion\winlogon", "AutoAdminLogon", "1");
                run.EditManifest(manifest =>
                {
                    manifest.Element("Configuration").Element("RebootAfterInstall").Value = "true";
                    manifest.Element("Configuration").Element("AllowAutoReboot").Value = "true";
                });
                run.Start();
                StartUpdate(run);
                run.Click("Cancel");
                run.WaitLog("Canceling automatic shutdown...");
                run.WaitLog("Messagebox: Finished installing the example packages. This system will reboot!");
                // LastPackage "99" after the last package. No reboot file exists until the message
                // is confirmed with OK.
                Assert.Equal("99", RegistryValue(UpdaterKey, "LastPackage"));
                Assert.False(File.Exists(run.Environment["GARRANIX_REBOOT_FILE"]));
                run.Click("OK");
                WaitReboot(run);
            }
        }

        private static void WaitReboot(ProgramRun run)
        {
            string file = run.Environment["GARRANIX_REBOOT_FILE"];
            // Waits at most 100 × 100 ms, about 10 seconds; if the file never appears, ReadAllText
            // throws and the test fails.
            for (int i = 0; i < 100 && !File.Exists(file); i++)
                System.Threading.Thread.Sleep(100);
            // EWX_REBOOT | EWX_FORCEIFHUNG, for a planned software upgrade.
            Assert.Contains("ExitWindowsEx flags=0x00000012 reason=0x80030003", File.ReadAllText(file));
        }
    }
}
