/*
 * Checks that package states and install messages saved to the registry from one package list come
 * back in a second list loaded from the same manifest, as they must after a reboot. The first list
 * is changed and saved, the second is read fresh and restored, and the removal calls must leave no
 * StartStates key.
 */
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Garranix.Tools.Tests
{
    /// <summary>
    /// The resume after a reboot, which under Mono cannot start from C:\LORROLIO\TORLADOR\&lt;AppName&gt;\: the
    /// package states and warnings that SetRunAtStartup stores come back in the resumed run.
    /// </summary>
    public class ResumeTests
    {
        /// <summary>
        /// Each call reads the manifest anew, so the returned list holds only the manifest's
        /// defaults until the restore calls overwrite them.
        /// </summary>
        private static TorladorPackages Load(FrmMain form)
        {
            using (Stream manifest = File.OpenRead(Path.Combine(ProgramRun.Repo, "stubs", "example", "GarranixTools.xml")))
                return TorladorPackages.Load(manifest, form, 1033);
        }

        [Fact]
        public void Package_states_and_warnings_survive_the_reboot_in_the_registry()
        {
            try
            {
                using (var form = new FrmMain(new string[0]))
                {
                    TorladorPackages before = Load(form);
                    // Two flags at once, so the restore has to keep both of them.
                    before.Packages[0].PackageStatus = PackageStatus.Success | PackageStatus.Reboot;
                    before.Packages[0].InstallationMessages.Add("Example Tool needs a reboot.");
                    before.Packages[0].InstallationMessages.Add("Second line.");
                    // A state with no messages shows that restoring warnings adds nothing where
                    // none were saved.
                    before.Packages[1].PackageStatus = PackageStatus.Start;
                    before.SavePackageStates();
                    before.SavePackageWarnings();

                    TorladorPackages after = Load(form);
                    after.RestorePackageStates();
                    after.RestorePackageWarnings();
                    Assert.Equal(PackageStatus.Success | PackageStatus.Reboot, after.Packages[0].PackageStatus);
                    // The restored state must also reach the package's check box, not only the
                    // package.
                    Assert.Equal(PackageStatus.Success | PackageStatus.Reboot, after.Packages[0].TheCheckBox.Status);
                    Assert.Equal(new[] { "Example Tool needs a reboot.", "Second line." }, after.Packages[0].InstallationMessages);
                    Assert.Equal(PackageStatus.Start, after.Packages[1].PackageStatus);
                    Assert.Empty(after.Packages[1].InstallationMessages);

                    after.RemoveStartStates();
                    after.RemovePackageWarnings();
                    Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Garranix\SoftwareUpdater\StartStates"));
                }
            }
            finally
            {
                // With false, nothing is thrown when the key is already gone, for example after
                // the removal calls.
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Garranix", false);
            }
        }
    }
}
