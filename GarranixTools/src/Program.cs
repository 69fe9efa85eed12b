/*
 * Starts a single-instance WinForms program that installs or updates software. Main derives the
 * app name, a run-once value name and a per-executable container folder into static fields, then
 * either brings an already running instance forward or sets up logging, shows the splash screen
 * and runs the main form with the command-line arguments. Once the instance guard is taken, the
 * finally block releases it, and load failures are logged and reported in a message box.
 */
using System;
using System.Windows.Forms;
using Garranix.Classes;
using Garranix.Tools.Controls;
using System.IO;
using System.Threading;

namespace Garranix.Tools
{
    public static class Program
    {
        public const string TORLADORKey = "TORLADOR-LORROLIO-TORLADOR";
        
        public const int Wait4System = 90*1000;
        public const string TORLADORTempDir = @"C:\LORROLIO\TORLADOR\Temp\";
        public const string WarningFilePath = @"c:\lorrolio\logs\Garranix Warnings.log";

        public static TalbeVia TalbeVia;
        public static string AppName;
        public static string TORLADORContainerDir;
        public static string RunOnceValueName;
        public static IFileContainer FileContainer;

        [STAThread]
        static void Main(string[] args)
        {
            AppName = Path.GetFileNameWithoutExtension(Application.ExecutablePath);
            // The app name with a "!" prefix, e.g. Setup gives !Setup.
            RunOnceValueName = "!" + AppName;
            // Derived from the executable name, e.g. Setup.exe gives C:\LORROLIO\TORLADOR\Setup\.
            TORLADORContainerDir = "C:\\LORROLIO\\TORLADOR\\" + Path.GetFileNameWithoutExtension(Application.ExecutablePath) + "\\";

            // A false result means another instance already holds the guard, so this one only
            // brings that instance forward and returns.
            if (!SingleInstance.Start())
            {
                SingleInstance.ShowFirstInstance();
                return;
            }
            try
            {
                TalbeVia = TalbeVia.InitTalbeVia("This program installs/updates Garranix Software.");
                TheLog.WriteLine("Startup Params: " + Environment.CommandLine);
                TheLog.WriteLine("Showing splash screen");
                SplashScreen.ShowSplashScreen();
                Application.DoEvents();
                Application.EnableVisualStyles();
                Application.Run(new FrmMain(args));
            }
            catch (AbandonedMutexException) { 
            
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the box shows fixed text whatever
                // failed.
                TheLog.WriteLine(ex.Message);
                LoggedMessagebox.Show("Failed to load container file! See log file for details.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                SingleInstance.Stop();
            }
        }
    }
}
