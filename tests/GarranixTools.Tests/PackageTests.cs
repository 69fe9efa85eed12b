/*
 * Drives the GarranixTools program end to end through ProgramRun. Each test gets a fresh run on a
 * copy of the example container and may change that run's manifest, registry or environment before
 * Start. It then clicks through the program's windows and checks the program's log, its windows
 * and the example installs.log file.
 */
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace Garranix.Tools.Tests
{
    /// <summary>
    /// Detection, the package actions and choosing packages on the example container.
    /// </summary>
    public class PackageTests
    {
        /// <summary>
        /// Builds one PackageActions entry whose Action, Condition and Param values are all
        /// attribute strings.
        /// </summary>
        private static XElement Action(string action, string condition, string param) =>
            new XElement("Action", new XAttribute("Action", action), new XAttribute("Condition", condition), new XAttribute("Param", param));

        [Fact]
        public void Detected_software_and_the_package_actions_set_each_package_state()
        {
            using (var run = new ProgramRun())
            {
                // Written before Start; with this value, the Hide action added below is expected
                // to apply to Example Plugin.
                ProgramRun.SetRegistryValue(@"SOFTWARE\Garranix\Example", "Edition", "Professional");
                run.EditManifest(manifest =>
                {
                    run.Package(manifest, "Example Plugin").Element("PackageActions").Add(Action("Hide", "FoundOnSystemByReg", "ExampleEdition"));
                    // With the "Not" form of the condition, the log expects Example Tool to be
                    // Disabled.
                    run.Package(manifest, "Example Tool").Element("PackageActions").Add(Action("Disable", "FoundOnSystemByPath Not", "ExampleTool"));
                    // A copy of Example Standard under a new name; its Path points to
                    // Packages/Missing, which the copied container does not have.
                    XElement missing = new XElement(run.Package(manifest, "Example Standard"));
                    missing.SetAttributeValue("Name", "Example Missing");
                    // Setting the attribute to null removes Group from the copy.
                    missing.SetAttributeValue("Group", null);
                    missing.Element("Path").Value = "Packages/Missing";
                    manifest.Element("Packages").Add(missing);
                });
                run.Start();
                // Waits for the main dialog's log line, so the log already holds every package's
                // first state.
                run.WaitLog("Showing the main dialog");

                string log = run.Log;
                // Each state line starts with a tab and the package name in brackets.
                Assert.Contains("\t[Example Tool] Start, Disabled", log);
                Assert.Contains("\t[Example Plugin] Start, Hide", log);
                Assert.Contains("\t[Example Standard] None", log);
                Assert.Contains("\t[Example Professional] Start", log);
                Assert.Contains("Install/Update of package <Example Missing> not found in container.", log);
                Assert.Contains("\t[Example Missing] Disabled", log);
                // A hidden package is expected to have no visible window of its own.
                Assert.Null(run.FindWindow("Example Plugin"));
            }
        }

        [Fact]
        public void A_click_checks_a_package_unchecks_its_group_and_its_dependents_follow_their_parent()
        {
            using (var run = new ProgramRun())
            {
                run.Start();
                // Checking Professional is expected to uncheck Example Standard in the same group.
                run.Click("Example Professional");
                run.WaitLog("The Start state of package <Example Standard> will be set to False because groupmember package <Example Professional> was checked.");
                // The first click unchecks Example Tool and with it Example Plugin; the second
                // click checks it again, and the plugin is expected back in Start.
                run.Click("Example Tool");
                run.WaitLog("The Start state of package <Example Plugin> will be set to False because the parent package <Example Tool> was unchecked.");
                run.Click("Example Tool");
                run.WaitLog("The state of package <Example Plugin> is <Start>.");

                run.Click("Start");
                run.Click("Yes");
                run.WaitLog("Messagebox: Finished installing the example packages.");
                // Each line of installs.log starts with the package name, so the first word of
                // each line gives the order of the installs.
                string[] installs = File.ReadAllLines(Path.Combine(ProgramRun.ExampleFolder, "installs.log"));
                Assert.Equal(new[] { "ExampleTool", "ExamplePlugin", "ExampleProfessional" }, System.Array.ConvertAll(installs, line => line.Split(' ')[0]));
            }
        }

        [Fact]
        public void A_finished_package_shows_its_messages_instead_of_changing()
        {
            using (var run = new ProgramRun())
            {
                // Set before Start so that the child process gets it; the asserts expect a plugin
                // exit value of 2 to end in warnings.
                run.Environment["GARRANIX_EXAMPLE_EXIT_PLUGIN"] = "2";
                run.Start();
                run.Click("Start");
                run.Click("Yes");
                run.WaitLog("Messagebox: Finished installing the example packages.");
                // Closes the box that reports the finished install.
                run.Click("OK");
                // Clicking a package that has already finished is expected to open a Warning
                // window instead of changing its state.
                run.Click("Example Plugin");
                run.WaitWindow("Warning");
                Assert.Contains("Messagebox: Example Plugin was installed with warnings.", run.Log);
                // The second message line is expected to be indented by 20 spaces in the log.
                Assert.Contains(new string(' ', 20) + "Example Plugin kept its old settings.", run.Log);
                Assert.DoesNotContain("The state of package <Example Plugin> changed by the user", run.Log);
            }
        }
    }
}
