/*
 * Starts the program under test as a child process, drives its X windows with xdotool and polls
 * until log text or windows appear. The constructor clears the listed registry trees and the
 * shared example folder, makes a scratch folder, copies the example container into it and presets
 * two variables. Tests may edit the manifest or add variables up to Start, which is when the
 * dictionary is copied into the child's environment. On timeout, waits fail the test with the exit
 * code, the window names and the end of the log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

namespace Garranix.Tools.Tests
{
    /// <summary>
    /// One start of GarranixTools.exe through stubs/start, in a scratch folder of its own, on a
    /// copy of the example container; its windows are driven on the test's X display with
    /// xdotool. Disposing ends the program and removes what the run left behind, in the registry
    /// too.
    /// </summary>
    public sealed class ProgramRun : IDisposable
    {
        /// <summary>
        /// Found once per test process, by walking up from the test assembly's folder.
        /// </summary>
        public static readonly string Repo = FindRepo();
        /// <summary>
        /// A fixed path that every run shares; the constructor and Dispose both delete it.
        /// </summary>
        public const string ExampleFolder = "/tmp/garranix-example";
        /// <summary>
        /// HKLM trees the runs may write to; each is deleted before and after every run.
        /// </summary>
        private static readonly string[] RegistryKeys =
        {
            @"SOFTWARE\Garranix", @"Software\Microsoft\Windows NT\CurrentVersion\winlogon",
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", @"SYSTEM\CurrentControlSet\Services\EventLog"
        };

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "garranix-test-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Entries are copied over the inherited variables of the child process at Start.
        /// </summary>
        public readonly Dictionary<string, string> Environment = new Dictionary<string, string>();
        private Process _process;

        public ProgramRun()
        {
            Cleanup();
            Directory.CreateDirectory(Folder);
            CopyFolder(Path.Combine(Repo, "stubs", "example"), Container);
            Environment["GARRANIX_WORK"] = Work;
            Environment["GARRANIX_REBOOT_FILE"] = Path.Combine(Folder, "reboot.log");
        }

        public string Container => Path.Combine(Folder, "container");
        public string Work => Path.Combine(Folder, "work");
        public string State => Path.Combine(Work, "state");
        /// <summary>
        /// The program's C:\LORROLIO maps to a folder literally named "C:" in the work folder:
        /// LorrolioPath("Logs") gives Folder/work/C:/LORROLIO/Logs.
        /// </summary>
        public string LorrolioPath(string path) => Path.Combine(Work, "C:", "LORROLIO", path);
        public string ManifestPath => Path.Combine(Container, "GarranixTools.xml");
        /// <summary>
        /// Null before Start and while the process is still running.
        /// </summary>
        public int? ExitCode => _process != null && _process.HasExited ? _process.ExitCode : (int?)null;

        public void EditManifest(Action<XElement> edit)
        {
            // Loads, edits in place and saves back to the container, so edits only count if made
            // before Start.
            XDocument manifest = XDocument.Load(ManifestPath);
            edit(manifest.Root);
            manifest.Save(ManifestPath);
        }

        /// <summary>
        /// Single throws when no package, or more than one, has the name.
        /// </summary>
        public XElement Package(XElement manifest, string name) =>
            manifest.Element("Packages").Elements("XmlPackage").Single(p => (string)p.Attribute("Name") == name);

        /// <summary>Starts the program and waits for its main window.</summary>
        public void Start(string container = null, string user = null, string mainWindow = "Garranix Example Updater")
        {
            string start = Path.Combine(Repo, "stubs", "start");
            // With a user, the command becomes runuser -u user -- start "container"; the container
            // path is quoted in both forms.
            var info = new ProcessStartInfo(user == null ? start : "runuser", (user == null ? "" : "-u " + user + " -- " + start + " ") + "\"" + (container ?? Container) + "\"")
            {
                UseShellExecute = false
            };
            foreach (var variable in Environment)
                info.EnvironmentVariables[variable.Key] = variable.Value;
            _process = Process.Start(info);
            // Passing null for mainWindow returns as soon as the process has started.
            if (mainWindow != null)
                WaitWindow(mainWindow);
        }

        public string Log
        {
            get
            {
                string file = LorrolioPath(Path.Combine("Logs", "GarranixTools.log"));
                // The log does not exist until the program writes it, so an empty string stands
                // for no log.
                if (!File.Exists(file)) return "";
                // FileShare.ReadWrite allows reading while the program still has the file open for
                // writing; the log is read as UTF-16 (Encoding.Unicode).
                using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(stream, Encoding.Unicode))
                    return reader.ReadToEnd();
            }
        }

        public void WaitLog(string text, int seconds = 60)
        {
            Wait(() => Log.Contains(text), seconds, "log line <" + text + ">");
        }

        /// <summary>The id of the newest window whose whole name is name.</summary>
        public string WaitWindow(string name, int seconds = 60)
        {
            string id = null;
            // The lambda stores each lookup in id, so the id from the successful poll is the one
            // returned.
            Wait(() => (id = FindWindow(name)) != null, seconds, "window <" + name + ">");
            return id;
        }

        public void WaitClosed(string name, int seconds = 60)
        {
            Wait(() => FindWindow(name) == null, seconds, "window <" + name + "> to close");
        }

        public string FindWindow(string name)
        {
            // The name is anchored with ^ and $, so only whole names match, and double quotes are
            // escaped; the last id printed is taken, or null when there is none.
            string found = Xdotool("search --onlyvisible --name \"^" + name.Replace("\"", "\\\"") + "$\"");
            return found.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
        }

        /// <summary>Clicks the control or window named name, at x, y inside it.</summary>
        public void Click(string name, int x = 8, int y = 8)
        {
            string id = WaitWindow(name);
            // A window that has just appeared may not take clicks yet.
            Thread.Sleep(500);
            // The coordinates are relative to the window, 8, 8 from its corner by default.
            Xdotool("mousemove --window " + id + " " + x + " " + y + " click 1");
            Thread.Sleep(500);
        }

        /// <summary>
        /// Focuses the window named name, empties its focused box and types text into it, then
        /// presses Return.
        /// </summary>
        public void Type(string name, string text)
        {
            Xdotool("windowfocus --sync " + WaitWindow(name));
            // Twenty BackSpace presses clear at most 20 characters of existing text.
            Xdotool("key --repeat 20 BackSpace");
            Xdotool("type --delay 30 \"" + text + "\"");
            Xdotool("key Return");
            Thread.Sleep(500);
        }

        public int WaitForExit(int seconds = 60)
        {
            // The timeout is given in milliseconds, and the test fails if the process has not
            // ended by then.
            Assert.True(_process.WaitForExit(seconds * 1000), "the program did not end");
            return _process.ExitCode;
        }

        public void Dispose()
        {
            // The program is ended before the registry and folders it uses are removed.
            Stop();
            Cleanup();
            Directory.Delete(Folder, true);
        }

        /// <summary>Ends the program.</summary>
        public void Stop()
        {
            // The tests run one at a time, so every copy of the program is this run's.
            Process.Start("pkill", "-f GarranixTools.exe").WaitForExit();
            // The ?. covers a run that never started, and the wait is bounded to 10 seconds.
            _process?.WaitForExit(10000);
        }

        /// <summary>The names of all windows on the display, one a line.</summary>
        public static string WindowNames()
        {
            // The pattern "." matches any window with a name, visible or not.
            string ids = Xdotool("search --name \".\"");
            return string.Join("\n", ids.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(id => Xdotool("getwindowname " + id)));
        }

        public static void SetRegistryValue(string key, string name, object value)
        {
            using (RegistryKey subKey = Registry.LocalMachine.CreateSubKey(key))
                subKey.SetValue(name, value);
        }

        private static void Cleanup()
        {
            foreach (string key in RegistryKeys)
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            if (Directory.Exists(ExampleFolder))
                Directory.Delete(ExampleFolder, true);
        }

        private static string Xdotool(string arguments)
        {
            var info = new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process process = Process.Start(info))
            {
                // Output is read to the end before WaitForExit, so a full pipe cannot block
                // xdotool.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private void Wait(Func<bool> condition, int seconds, string what)
        {
            // The condition is checked at least once, and the deadline only after a failed check.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    string log = Log;
                    // Assert.True(false) throws and ends the loop; only the last 3000 characters
                    // of the log are included.
                    Assert.True(false, "timed out waiting for " + what + "; program exit code: " + ExitCode + "\nwindows:\n" +
                                       WindowNames() + "\nlog:\n" + log.Substring(Math.Max(0, log.Length - 3000)));
                }
                Thread.Sleep(250);
            }
        }

        private static void CopyFolder(string source, string target)
        {
            // The target does not exist yet, so cp -r makes it the copy itself rather than a
            // subfolder of it.
            Process.Start("cp", "-r \"" + source + "\" \"" + target + "\"").WaitForExit();
        }

        private static string FindRepo()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // If no folder up to the root holds stubs, GetDirectoryName returns null and
            // Path.Combine throws.
            while (!Directory.Exists(Path.Combine(folder, "stubs")))
                folder = Path.GetDirectoryName(folder);
            return folder;
        }
    }
}
