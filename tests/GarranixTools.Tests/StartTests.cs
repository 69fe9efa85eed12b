/*
 * Starts the built program as a separate process through ProgramRun, then clicks and types into
 * its windows and reads its log to check how it starts. The cases are a second instance, missing
 * rights, zip, self-extracting and HTTP containers, a manifest replaced through the registry, a
 * language switch, the manifest password, the help and document buttons, and the logo's hidden
 * dialogs. Manifest changes go through EditManifest before Start, and registry values set for a
 * test are removed in finally blocks. Two helpers support these cases: one builds the encrypted
 * password text the program expects, and the other serves a container folder over HTTP from a
 * background thread.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace Garranix.Tools.Tests
{
    /// <summary>
    /// The program started with stubs/start and used by hand.
    /// Exit codes are a byte on Linux: -3 reads 253.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// The title the main window is found by; the language test expects it to change to the
        /// Dutch title.
        /// </summary>
        private const string MainWindow = "Garranix Example Updater";

        [Fact]
        public void Start_shows_the_main_window_and_logs_its_start()
        {
            using (var run = new ProgramRun())
            {
                run.Start();
                run.WaitLog("Showing the main dialog");
                // The splash window must already be closed by the time the main dialog is logged.
                Assert.Null(run.FindWindow("Loading, please wait..."));
                string log = run.Log;
                Assert.Contains("------- GarranixTools ", log);
                Assert.Contains("Showing splash screen", log);
                Assert.Contains("Loading directory container <" + run.Container + ">", log);

                // A second copy brings the first forward and ends.
                run.Start(mainWindow: null);
                // The second copy ends with 0, and the first copy's window is still there
                // afterwards.
                Assert.Equal(0, run.WaitForExit());
                Assert.NotNull(run.FindWindow(MainWindow));
            }
        }

        [Fact]
        public void Without_administrator_rights_it_says_so_and_exits_minus_3()
        {
            using (var run = new ProgramRun())
            {
                // The other user needs the run's folder and, under xvfb-run, the display's key.
                string xauthority = System.Environment.GetEnvironmentVariable("XAUTHORITY");
                // Only when a display key exists is it copied into the run folder, so that the
                // chmod below also opens it to the other user.
                if (!string.IsNullOrEmpty(xauthority))
                {
                    run.Environment["XAUTHORITY"] = Path.Combine(run.Folder, "Xauthority");
                    File.Copy(xauthority, run.Environment["XAUTHORITY"]);
                }
                // a+rwX gives everyone read and write access, and execute access only to
                // directories and files that are already executable, so "nobody" can reach the
                // whole run folder.
                System.Diagnostics.Process.Start("chmod", "-R a+rwX " + run.Folder).WaitForExit();
                run.Start(user: "nobody", mainWindow: "Error");
                Assert.Contains("Started without elevated rights", run.Log);
                run.Click("OK");
                Assert.Equal(253, run.WaitForExit());
            }
        }

        [Fact]
        public void Zip_and_self_extracting_containers_open()
        {
            using (var run = new ProgramRun())
            {
                string zip = Path.Combine(run.Folder, "example.zip");
                // The archive holds the container's contents at its root, without the container
                // folder itself.
                ZipFile.CreateFromDirectory(run.Container, zip);
                run.Start(zip);
                Assert.Null(run.FindWindow("Error"));
                run.Stop();

                // A self-extracting file: a program stub in front of the zip.
                string selfExtracting = Path.Combine(run.Folder, "example.exe");
                // 4096 zero bytes are placed before the zip, so the program must find the archive
                // after them; the click and the log line show that its packages were read.
                File.WriteAllBytes(selfExtracting, new byte[4096].Concat(File.ReadAllBytes(zip)).ToArray());
                run.Start(selfExtracting);
                run.Click("Example Tool");
                run.WaitLog("The state of package <Example Tool> changed by the user");
            }
        }

        [Fact]
        public void Http_folder_container_opens_through_its_directory_txt()
        {
            using (var run = new ProgramRun())
            using (var listener = new HttpListener())
            {
                string url = "http://127.0.0.1:" + FreePort() + "/example/";
                listener.Prefixes.Add(url);
                listener.Start();
                // A package found by its folder alone, whose folder name only starts the same.
                run.EditManifest(manifest => run.Package(manifest, "Example Professional").Element("StartupExeName").Remove());
                Directory.Move(Path.Combine(run.Container, "Packages", "ExampleProfessional"), Path.Combine(run.Container, "Packages", "ExampleProfessionalOld"));
                // GetFiles runs before the file is written, so directory.txt does not list itself.
                // Substring drops the container path and its separator, so
                // "<container>/Packages/X/a.exe" becomes "Packages/X/a.exe".
                File.WriteAllLines(Path.Combine(run.Container, "directory.txt"),
                    Directory.GetFiles(run.Container, "*", SearchOption.AllDirectories).Select(f => f.Substring(run.Container.Length + 1)));
                // As a background thread it does not keep the test process alive; Serve returns
                // once the listener is disposed at the end of the using block.
                new Thread(() => Serve(listener, run.Container)) { IsBackground = true }.Start();

                run.Start(url);
                run.WaitLog("Showing the main dialog");
                Assert.DoesNotContain("Failed to start", run.Log);
                Assert.NotNull(run.FindWindow("Example Professional"));
                // The package shows in the window even though its install is not found in the
                // container.
                Assert.Contains("Install/Update of package <Example Professional> not found in container.", run.Log);
            }
        }

        [Fact]
        public void A_registry_override_replaces_the_manifest()
        {
            using (var run = new ProgramRun())
            {
                string local = Path.Combine(run.Folder, "local.xml");
                XDocument manifest = XDocument.Load(run.ManifestPath);
                // Only the copy gets the new title, so seeing "Local Updater" proves that the copy
                // named in the registry was loaded.
                manifest.Root.Element("Text").Elements("Language").First().Element("Title").Value = "Local Updater";
                manifest.Save(local);
                ProgramRun.SetRegistryValue(@"SOFTWARE\Garranix\SoftwareUpdater\Overwrites", "GarranixTools", local);

                run.Start(mainWindow: "Local Updater");
                Assert.Contains("Opening settings file " + local, run.Log);
            }
        }

        [Fact]
        public void A_language_choice_retranslates_the_window_and_is_remembered()
        {
            using (var run = new ProgramRun())
            {
                run.Start();
                // Two clicks at 140,66 in the main window, with a Down key pressed by xdotool in
                // between, move the language choice one entry on.
                run.Click(MainWindow, 140, 66);
                System.Diagnostics.Process.Start("xdotool", "key Down").WaitForExit();
                run.Click(MainWindow, 140, 66);
                run.WaitWindow("Garranix Voorbeeld Updater");
                Assert.NotNull(run.FindWindow("Sluiten"));
                run.Click("Sluiten");
                // A clean close exits with 0; the restart below then has to open straight in
                // Dutch, which shows that the choice was stored.
                Assert.Equal(0, run.WaitForExit());

                run.Start(mainWindow: "Garranix Voorbeeld Updater");
                Assert.Contains("TooltipText\t\t\t= 1043 -> Voorbeeldprogramma", run.Log);
            }
        }

        [Fact]
        public void The_manifest_password_is_asked_again_until_right_and_cancel_exits_minus_3()
        {
            using (var run = new ProgramRun())
            {
                // An Always condition with a Check action makes the program ask for the password
                // on every start.
                run.EditManifest(manifest => manifest.Add(new XElement("PasswordCheck",
                    new XElement("Password", Encrypt("geheim", "DECRYPTION-KEY-PLACEHOLDER")),
                    new XElement("Condition", new XElement("Actions", new XElement("Action", new XAttribute("Action", "Check"), new XAttribute("Condition", "Always")))))));
                run.Start(mainWindow: "Password");
                run.Type("Password", "wrong");
                // A wrong entry brings up the retry message, and the right one then reaches the
                // main dialog.
                run.WaitWindow("The password is incorrect. Please try again.");
                run.Type("Password", "geheim");
                run.WaitLog("Showing the main dialog");
                run.Click("Close");
                run.WaitForExit();

                // A fresh start asks again; cancelling ends the program with 253.
                run.Start(mainWindow: "Password");
                run.Click("&Cancel");
                Assert.Equal(253, run.WaitForExit());
                Assert.Contains("Password dialog canceled, closing down...", run.Log);
            }
        }

        [Fact]
        public void No_password_is_asked_when_its_conditions_do_not_hold()
        {
            using (var run = new ProgramRun())
            {
                // The run folder exists, so "FoundOnSystemByPath Not" does not hold and the check
                // is skipped.
                run.EditManifest(manifest => manifest.Add(new XElement("PasswordCheck",
                    new XElement("Password", Encrypt("geheim", "DECRYPTION-KEY-PLACEHOLDER")),
                    new XElement("Condition", new XElement("SearchPath", run.Folder),
                        new XElement("Actions", new XElement("Action", new XAttribute("Action", "Check"), new XAttribute("Condition", "FoundOnSystemByPath Not")))))));
                run.Start();
                Assert.Contains("Password not needed.", run.Log);
            }
        }

        [Fact]
        public void Help_and_documents_are_copied_out_of_the_container()
        {
            // Opening them with the shell is where Mono stops: it cannot start a Windows path.
            using (var run = new ProgramRun())
            {
                run.Start();
                run.Click("Help");
                // Help fails at opening the file; Documents must still have copied these three
                // files to the Documents folder.
                run.WaitLog("Error trying to open the helpfile");
                run.Click("Documents");
                string documents = run.LorrolioPath("Documents");
                Assert.True(File.Exists(Path.Combine(documents, "GarranixTools.html")));
                Assert.True(File.Exists(Path.Combine(documents, "ReadMe.txt")));
                Assert.True(File.Exists(Path.Combine(documents, "ReleaseNotes.txt")));
            }
        }

        [Fact]
        public void The_logo_shows_the_log_and_the_explanation_the_installed_products()
        {
            using (var run = new ProgramRun())
            {
                // An uninstall entry with a DisplayName is created so the installed-products list
                // has a known name to show; finally removes it again.
                ProgramRun.SetRegistryValue(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{11111111-2222-3333-4444-555555555555}", "DisplayName", "Garranix Test Product");
                try
                {
                    run.Start();
                    // 30,25 is the logo; 100,90 opens the installed-products window. Both points
                    // are relative to the main window.
                    run.Click(MainWindow, 30, 25);
                    run.WaitWindow("Log File");
                    run.Click("OK");
                    run.WaitClosed("Log File");
                    run.Click(MainWindow, 100, 90);
                    run.WaitWindow("Installed MSI products");
                    Assert.Contains("Garranix Test Product", ProgramRun.WindowNames());
                }
                finally
                {
                    Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{11111111-2222-3333-4444-555555555555}");
                }
            }
        }

        /// <summary>
        /// The manifest's encrypted form: base64 of a random IV and the AES-CBC cipher text, under
        /// the SHA-256 of the key the program passes.
        /// </summary>
        private static string Encrypt(string text, string key)
        {
            using (var aes = Aes.Create())
            using (var sha = SHA256.Create())
            {
                // SHA-256 always yields 32 bytes, so the key is AES-256 whatever the length of the
                // text key. Aes.Create supplies a random IV and uses CBC with PKCS7 padding by
                // default.
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                byte[] plain = Encoding.UTF8.GetBytes(text);
                // For example, "geheim" is 6 bytes, which pads to one 16-byte block. Adding the
                // 16-byte IV gives 32 bytes, which is 44 base64 characters.
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }

        private static int FreePort()
        {
            // Port 0 makes the system pick a free port. The socket is closed again so that
            // HttpListener can take that port.
            var socket = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        private static void Serve(HttpListener listener, string folder)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once the listener is stopped or disposed, which ends the
                // thread.
                try { context = listener.GetContext(); }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }
                // The "/example/" prefix is cut off after unescaping, so
                // "/example/Packages/a%20b.exe" becomes "Packages/a b.exe" inside the folder.
                string relative = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).Substring("/example/".Length);
                string file = Path.Combine(folder, relative);
                if (File.Exists(file))
                {
                    byte[] data = File.ReadAllBytes(file);
                    context.Response.ContentLength64 = data.Length;
                    context.Response.OutputStream.Write(data, 0, data.Length);
                }
                else
                {
                    // A missing file gets 404 with no body; Close sends the response in both
                    // branches.
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }
    }
}
