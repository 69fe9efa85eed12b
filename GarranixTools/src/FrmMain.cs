/*
 * Drives a package installer window that can survive reboots. On load it checks admin rights and
 * opens the file container and settings XML. It then either detects software for a first run or
 * restores package states saved before a restart, and shows the packages with a language selector.
 * Starting the update runs prerequisites, copies packages locally and runs them; whenever a reboot
 * is needed, SetRunAtStartup saves progress in TORLADORSettings and registers a deployed copy to
 * run at logon, optionally with autologon. On the next start the saved LastPackage chooses between
 * a timed wait that resumes StartUpdate from that package and the finished path for
 * InstallationFinished.
 */
namespace Garranix.Tools
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;

    using Garranix.Classes;
    using Garranix.Tools.Controls;
    using Garranix.Tools.Properties;

    public class FrmMain : Form
    {
        /// <summary>
        /// Value SetRunAtStartup stores as TORLADORSettings.LastPackage when all packages are
        /// processed and a reboot follows. On the next start, ReturnFromRebootChecks treats it as
        /// the finished state; any other stored value, such as 0 after the prerequisite stage,
        /// leads to the wait-and-resume path, and -1 means nothing to resume.
        /// </summary>
        private const int InstallationFinished = 99;

        /// <summary>
        /// Parsed from the process arguments in the constructor and handed to Utils.LoadContainer
        /// to open Program.FileContainer.
        /// </summary>
        private readonly CmdParams _arguments;

        /// <summary>
        /// True when TORLADORSettings says this start came from the startup entry. It stays true
        /// for the rest of the run, so a resumed StartUpdate skips both the autologon question and
        /// the start confirmation.
        /// </summary>
        private bool _bReturnFromReboot;

        private string _domain;

        /// <summary>
        /// Deadline for the post-reboot wait. TmrWaitAfterRebootTick compares it with the current
        /// time, and pnlWaitMessage_Click can pull it forward to now.
        /// </summary>
        private DateTime _dtWait4System;

        /// <summary>
        /// Set by ShowAuthenticationDialog after the credentials validate, or by RemoveRunAtStartup
        /// when it takes back the autologon credentials. SetRunAtStartup then enables autologon
        /// with _domain, _username and _password.
        /// </summary>
        private bool _enableAutoLogon;

        /// <summary>
        /// Package index to resume from. -1 means a fresh run, so StartUpdate first handles
        /// prerequisites and then sets it to 0; a restored value skips that stage and goes straight
        /// to RunPackages from that index.
        /// </summary>
        private int _nLastRunPackage;

        /// <summary>
        /// Together with _username and _domain, held in memory between ShowAuthenticationDialog or
        /// RemoveRunAtStartup and the EnableAutoLogon call in SetRunAtStartup.
        /// </summary>
        private string _password;

        /// <summary>
        /// Path of the settings XML inside the container as returned by Utils.FindSettingsXml. It
        /// is passed to TORLADORSettings.RemovePackageOverride when a run completes.
        /// </summary>
        private string _settingsFile;

        private TorladorPackages _thePackages;

        /// <summary>
        /// Selects how TimerWaitMessageTick moves progressBarWait. ShowLoading writes it before
        /// starting the timer.
        /// </summary>
        private TimerStyle _timerStyle;

        private string _username;

        private IContainer components;

        private Button btnUpdate;

        private Button btnClose;

        private Button btnHelp;

        private Button btnDoc;

        private PictureBox pbLogo;

        private ComboBox cbxLanguage;

        private Label lblExplanation;

        private Label lblLanguage;

        public GroupBox grpbxPackages;

        public ToolTip toolTipMain;

        private ProgressBarEx progressBarWait;

        private Label lblMessage;

        private Label lblWaitMsg;

        /// <summary>
        /// Overlay holding progressBarWait and lblMessage. ShowLoading makes it visible and
        /// HideLoading hides it.
        /// </summary>
        private Panel pnlLoading;

        /// <summary>
        /// Covers the packages area while TmrWaitAfterRebootTick counts down after a reboot.
        /// </summary>
        private Panel pnlWaitMessage;

        private PictureBox pictureBox1;

        /// <summary>
        /// One-second step timer for progressBarWait. Its Enabled flag is what ShowShutdownTimer
        /// polls to know when the countdown ended.
        /// </summary>
        private System.Windows.Forms.Timer timerWaitMessage;

        /// <summary>
        /// Timer for the post-reboot wait. Wait4System2ComeUp attaches its handler and sets a 300
        /// ms interval.
        /// </summary>
        private System.Windows.Forms.Timer tmrWaitAfterReboot;

        /// <summary>
        /// Builds the controls before parsing the arguments. No settings, container or package data
        /// are touched until FrmMainLoad.
        /// </summary>
        public FrmMain(string[] args)
        {
            this.InitializeComponent();
            this._arguments = new CmdParams(args);
        }

        /// <summary>
        /// Language whose strings drive the dialogs and form texts. It is assigned from the
        /// combobox selection in CbxLanguageSelectedValueChanged and read as the initial selection
        /// by FillLanguageCombobox.
        /// </summary>
        public Lang CurrentLanguage { get; set; }

        /// <summary>
        /// Startup sequence run from the Load event. Environment.Exit ends the process outright on
        /// the non-elevated, start-from-temp-directory and cancelled-password paths, so nothing
        /// after it runs. An exception while loading settings or packages leaves the form open with
        /// Start, Help, Docs and language disabled. Every path that does not exit closes the splash
        /// screen.
        /// </summary>
        private void FrmMainLoad(object sender, EventArgs e)
        {
            if (!Utils.IsElevated())
            {
                TheLog.WriteLine("Started without elevated rights. Showing user and exiting...");
                LoggedMessagebox.Show(
                    "The Software Updater started without Administrative rights.\r\n Installation has been aborted.", 
                    "Error", 
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Hand);
                // Exit code -3 is shared with the cancelled password prompt further down.
                Environment.Exit(-3);
            }

            // The container has to be loaded before the settings file is opened from it below.
            Program.FileContainer = Utils.LoadContainer(this._arguments);

            // The stored LastPackage index is only honored when the return-from-startup flag is
            // set; otherwise the run counts as fresh.
            this._bReturnFromReboot = TORLADORSettings.ReturnFromStartup;
            if (this._bReturnFromReboot)
            {
                this._nLastRunPackage = TORLADORSettings.LastPackage;
            }
            else
            {
                this._nLastRunPackage = -1;
            }

            // The trailing backslash and lower-casing let this match Program.TORLADORContainerDir
            // regardless of case. It only matches if that path also ends in a backslash.
            string appDir = (Application.StartupPath + "\\").ToLower();
            // A fresh start from the container directory is refused. All resume flags and startup
            // entries are cleared first so the next normal start begins clean, and then the
            // process exits with -157.
            if (!this._bReturnFromReboot && appDir == Program.TORLADORContainerDir.ToLower())
            {
                TheLog.WriteLine("Warning: Started from tempDir without returnForReboot flag enabled, resetting flags");
                TheLog.WriteLine("\tLocation: {0}", appDir);
                TheLog.WriteLine("\tExpected: {0}", Program.TORLADORContainerDir);
                this.RemoveRunAtStartup();
                this._bReturnFromReboot = false;
                this._nLastRunPackage = -1;
                TORLADORSettings.LastPackage = -1;
                TORLADORSettings.ReturnFromStartup = false;
                LoggedMessagebox.Show(
                    "You are not allowed to manually start this application from the temporary directory!", 
                    "Error", 
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Hand);
                Environment.Exit(-157);
            }

            // A resume flag seen outside the container directory is treated as stale. The flags
            // and startup entries are reset, and loading continues as a first run instead of
            // exiting.
            if (this._bReturnFromReboot && appDir != Program.TORLADORContainerDir.ToLower())
            {
                TheLog.WriteLine("Warning: Started for the wrong location with returnForReboot flag enabled, resetting flags");
                TheLog.WriteLine("\tLocation: {0}", appDir);
                TheLog.WriteLine("\tExpected: {0}", Program.TORLADORContainerDir);
                this.RemoveRunAtStartup();
                this._bReturnFromReboot = false;
                this._nLastRunPackage = -1;
                TORLADORSettings.LastPackage = -1;
                TORLADORSettings.ReturnFromStartup = false;
            }

            try
            {
                this._settingsFile = Utils.FindSettingsXml();

                TheLog.WriteLine("Opening settings file {0}", this._settingsFile);

                // The stream is disposed in the finally block even if TorladorPackages.Load
                // throws; the exception then reaches the outer catch.
                Stream fileStream = Program.FileContainer.OpenFile(this._settingsFile, FileAccess.Read);

                try
                {
                    this._thePackages = TorladorPackages.Load(fileStream, this, TORLADORSettings.CurrentLanguage);
                }
                finally
                {
                    if (fileStream != null)
                    {
                        fileStream.Dispose();
                    }
                }

                this._thePackages.LogSystem();

                // A first run probes installed software and checks the packages. A resumed run
                // reloads the states and warnings that SetRunAtStartup saved before the reboot.
                if (!this._bReturnFromReboot)
                {
                    TheLog.WriteLine("First run");

                    this._thePackages.DetectAllSoftware();
                    this._thePackages.CheckPackages();
                }
                else
                {
                    TheLog.WriteLine("Restoring package status");

                    this._thePackages.RestorePackageStates();                    
                    this._thePackages.RestorePackageWarnings();
                }

                this._thePackages.LogPackageStates();

                // Help and Docs are shown only when the configured path is non-empty and exists in
                // the container.
                this.btnDoc.Visible = !string.IsNullOrEmpty(this._thePackages.Configuration.Documents)
                                      &&
                                      Program.FileContainer.DirectoryExists(this._thePackages.Configuration.Documents);

                this.btnHelp.Visible = !string.IsNullOrEmpty(this._thePackages.Configuration.HelpFile)
                                       && Program.FileContainer.FileExists(this._thePackages.Configuration.HelpFile);

                // Must run before the password check below, which reads CurrentLanguage.Id.
                this.FillLanguageCombobox(this._thePackages.Text);

                this._thePackages.ShowPackages();

                // The password prompt appears only on a first run whose packages ask for it, so a
                // resumed run skips it. Cancelling the prompt exits the process.
                if (!this._bReturnFromReboot && this._thePackages.CheckPassword()
                    && !this.ShowPasswordDialog(this.CurrentLanguage.Id))
                {
                    TheLog.WriteLine("Password dialog canceled, closing down...");
                    Environment.Exit(-3);
                }

                // Acts only on a resumed start: it either starts the wait timer or completes the
                // finished state.
                this.ReturnFromRebootChecks();
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(LogType.Error, "Failed to start the softwareUpdater: " + ex.Message);
                this.btnUpdate.Enabled = false;
                this.btnHelp.Enabled = false;
                this.btnDoc.Enabled = false;
                this.cbxLanguage.Enabled = false;

                // Walks the whole InnerException chain so nested load errors reach the log, not
                // just the outer message.
                if (ex.InnerException != null)
                {
                    Exception inner = ex.InnerException;
                    while (inner != null)
                    {
                        TheLog.WriteLine(inner.Message);
                        inner = inner.InnerException;
                    }
                }

                TheLog.WriteLine(ex.StackTrace);

                LoggedMessagebox.Show(
                    this, 
                    "Failed to start the TORLADOR Software Updater! See log file for details.", 
                    Application.ProductName, 
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Hand);
            }

            TheLog.WriteLine("Hiding splash screen");
            SplashScreen.CloseForm();

            TheLog.WriteLine("................................................................................");
            TheLog.WriteLine("... Showing the main dialog and waiting for user action                      ...");
            TheLog.WriteLine("................................................................................");
            TheLog.WriteLine(string.Empty);

            this.Activate();
        }

        /// <summary>
        /// Runs or resumes the install, and the order of steps matters. Prerequisites and the local
        /// copy happen only on a fresh run. Any reboot reason found there registers the startup
        /// entry with index 0, and RunPackages is skipped when a reboot is already due. Example: a
        /// fresh run with locked files and RebootBeforeInstall calls SetRunAtStartup(0), sets
        /// _nLastRunPackage to 0, skips RunPackages and takes the reboot branch. After the restart,
        /// _nLastRunPackage is restored as 0 and RunPackages starts from package 0.
        /// </summary>
        private void StartUpdate()
        {
            // Cleared when the user accepts the autologon offer and authenticates, so only one of
            // the two prompts is shown.
            bool bAskConfirmation = true;

            // Try to increase the Application event log's maximum size.
            Utils.IncreaseEventLogMemory();

            // Check if the system has Autologon enabled
            bool isAutoLogonActive = AutoLogon.Enabled;
            TheLog.WriteLine("Autologon is {0} on this system.", isAutoLogonActive ? "enabled" : "disabled");

            // The autologon offer appears only on a fresh run, when the configuration allows
            // automatic reboots and autologon is not already on. Answering No keeps
            // _enableAutoLogon false and falls through to the normal confirmation. A cancelled
            // authentication returns before any control is disabled.
            if (!this._bReturnFromReboot)
            {
                if (this._thePackages.Configuration.AllowAutoReboot && !isAutoLogonActive)
                {
                    this._enableAutoLogon = false;
                    DialogResult result = LoggedMessagebox.Show(
                        this, 
                        this.CurrentLanguage.AllowAutoReboot, 
                        Application.ProductName, 
                        MessageBoxButtons.YesNo, 
                        MessageBoxIcon.Question, 
                        MessageBoxDefaultButton.Button1);

                    if (result == DialogResult.Yes)
                    {
                        bAskConfirmation = false;
                        if (!this.ShowAuthenticationDialog())
                        {
                            return;
                        }
                    }
                }
            }

            TheLog.WriteLine("Update process starting...");

            if (!this._bReturnFromReboot)
            {
                if (bAskConfirmation)
                {
                    DialogResult dr = LoggedMessagebox.Show(
                        this, 
                        this.CurrentLanguage.Confirmstart, 
                        Application.ProductName, 
                        MessageBoxButtons.YesNo, 
                        MessageBoxIcon.Question, 
                        MessageBoxDefaultButton.Button1);
                    if (dr == DialogResult.No)
                    {
                        TheLog.WriteLine("Start not confirmed, aborting...");
                        return;
                    }
                }
            }

            // From here on the form is locked. Only btnClose is enabled again, after the packages
            // have run.
            this.btnDoc.Enabled = false;
            this.btnHelp.Enabled = false;
            this.btnClose.Enabled = false;
            this.btnUpdate.Enabled = false;
            this.cbxLanguage.Enabled = false;

            bool isTsInstallMode = false;
            // On a terminal server, install mode is switched on before any package work. It is
            // switched back after RunPackages and again in FrmMainFormClosing.
            if (Utils.IsTerminalServer())
            {
                TheLog.WriteLine(string.Empty);
                TheLog.WriteLine("Terminal Server in Application mode detected. Changing environment to Install mode...");

                isTsInstallMode = Utils.TerminalServerEnableInstallMode();

                TheLog.WriteLine(isTsInstallMode ? "   ...running in Install mode" : "  ...failed to change to Install mode");
            }

            // Lets the disabled buttons repaint before the synchronous package calls below run on
            // the UI thread.
            Application.DoEvents();

            bool bRebootRequired = false;
            if (this._nLastRunPackage == -1)
            {
                this._thePackages.CheckPrerequisites();

                bool requisitesRebootRequired;
                this._thePackages.InstallPrerequisites(out requisitesRebootRequired);

                this._thePackages.CopyPackagesLocally();

                // A prerequisite that needs a reboot causes one only when the configuration
                // permits it; otherwise the run continues into the packages.
                if (this._thePackages.Configuration.AllowRequisitesReboot)
                {
                    if (requisitesRebootRequired)
                    {
                        bRebootRequired = true;
                        this.SetRunAtStartup(0);
                    }
                }

                // Each later reboot reason checks bRebootRequired first, so SetRunAtStartup(0) is
                // called at most once in this block.
                if (Utils.CheckLockedFiles(this._thePackages.LockedFiles))
                {
                    TheLog.WriteLine("Locked files found, requesting reboot.");

                    if (!bRebootRequired)
                    {
                        this.SetRunAtStartup(0);
                    }

                    bRebootRequired = true;
                }

                if (this._thePackages.Configuration.RebootBeforeInstall)
                {
                    TheLog.WriteLine("Reboot before installation requested.");

                    if (!bRebootRequired)
                    {
                        this.SetRunAtStartup(0);
                    }

                    bRebootRequired = true;
                }

                // Marks the prerequisite stage as done, so RunPackages starts at the first
                // package, either now or after a reboot.
                this._nLastRunPackage = 0;
            }

            if (!bRebootRequired)
            {
                // RunPackages can report a reboot itself, which sends the run into the reboot
                // branch below.
                this._thePackages.RunPackages(this._nLastRunPackage, out bRebootRequired);
            }

            Application.DoEvents();

            if (Utils.IsTerminalServer())
            {
                TheLog.WriteLine("Terminal Server in Application mode detected. Changing environment to Execute mode...");

                bool isTsExecuteMode = Utils.TerminalServerDisableInstallMode();

                TheLog.WriteLine(isTsExecuteMode ? "   ...running back in Execute mode" : "   ...failed to change to Execute mode");
            }

            this.btnClose.Enabled = true;

            // RebootAfterInstall forces a reboot even when nothing else required one.
            if (bRebootRequired || this._thePackages.Configuration.RebootAfterInstall)
            {
                TheLog.WriteLine("Finished with packages - system needs a reboot!");

                // When every package is processed, the startup entry is rewritten with
                // InstallationFinished so the next start takes the finished path. Otherwise no new
                // entry is written here, and the next start resumes from whatever SetRunAtStartup
                // last stored.
                if (this._thePackages.ProcessedAllPackages)
                {
                    TheLog.WriteLine("Finished with packages - system reboots, Closing " + Program.AppName + ", bye!");
                    this.SetRunAtStartup(InstallationFinished);
                    this.ShowRebootMessage(this.CurrentLanguage.Finishedreboot, AutoLogon.Enabled);

                    TORLADORSettings.RemovePackageOverride(this._settingsFile);
                }
                else
                {
                    this.ShowRebootMessage(this.CurrentLanguage.Finishedpackagereboot, AutoLogon.Enabled);
                }

                // Reached once the message box or countdown returns, whether or not the countdown
                // was cancelled.
                Utils.RebootThisSystem();
            }
            else
            {
                TheLog.WriteLine("Finished with packages - system does not need a reboot.");

                // In the no-reboot case the summary is written here; after a reboot, the finished
                // path in ReturnFromRebootChecks writes it.
                Utils.CreateSummaryFile(this._thePackages);

                this.ShowFinishedMessage();

                TORLADORSettings.RemovePackageOverride(this._settingsFile);
            }
        }

        /// <summary>
        /// Another instance signals through WM_SHOWFIRSTINSTANCE to bring this window forward. The
        /// message is still passed to the base handler so normal processing continues.
        /// </summary>
        protected override void WndProc(ref Message message)
        {
            if (message.Msg == SingleInstance.WM_SHOWFIRSTINSTANCE)
            {
                WinApi.ShowToFront(this.Handle);
            }

            base.WndProc(ref message);
        }

        /// <summary>
        /// Decrypts the expected password for the given language id and reopens the dialog after
        /// each wrong entry. OK with the matching entry returns true, and any non-OK close returns
        /// false.
        /// </summary>
        private bool ShowPasswordDialog(int langId)
        {
            string expectedPassword = Utils.DecryptString(this._thePackages.PasswordCheck.Password, "DECRYPTION-KEY-PLACEHOLDER", langId);

            var passwordDialog = new EnterPasswordDialog(expectedPassword);
            while (passwordDialog.ShowDialog() == DialogResult.OK)
            {
                if (passwordDialog.Password == expectedPassword)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Loops the credential dialog until Utils.ValidateWindowsPassword accepts the combination
        /// or the user cancels. The first dialog is prefilled with the current Windows user and
        /// domain and the stored autologon password, and each retry with the last entries. On
        /// success, the credentials and _enableAutoLogon are kept for SetRunAtStartup.
        /// </summary>
        private bool ShowAuthenticationDialog()
        {
            TheLog.WriteLine("Showing password dialog");
            string defaultDomain = Environment.UserDomainName;
            string defaultUsername = Environment.UserName;
            string defaultPassword = AutoLogon.Password;

            bool validatedUserPasswordCombo;
            do
            {
                // using var disposes each dialog at the end of its loop pass, so a new one is
                // built for every retry.
                using var enterUserPasswordForm = new EnterUserPasswordDialog(defaultUsername, defaultPassword, defaultDomain);
                enterUserPasswordForm.SetTranslations(CurrentLanguage.EnterPasswordDialog, CurrentLanguage.Login, 
                                                    CurrentLanguage.UserName, CurrentLanguage.Password, 
                                                    CurrentLanguage.Ok, CurrentLanguage.Cancel);

                // Only Cancel aborts; any other dialog result goes on to validation.
                if (enterUserPasswordForm.ShowDialog() == DialogResult.Cancel)
                {
                    TheLog.WriteLine(LogType.Warning, "Password dialog cancelled, aborting...");
                    TheLog.WriteLine();
                    return false;
                }
                else
                {
                    defaultUsername = enterUserPasswordForm.UserName;
                    defaultPassword = enterUserPasswordForm.Password;
                    defaultDomain = enterUserPasswordForm.Domain;

                    validatedUserPasswordCombo = Utils.ValidateWindowsPassword(defaultDomain, defaultUsername, defaultPassword);
                    if (!validatedUserPasswordCombo)
                    {
                        LoggedMessagebox.Show(
                            CurrentLanguage.RetryAuthentication, 
                            CurrentLanguage.Warning, 
                            MessageBoxButtons.OK, 
                            MessageBoxIcon.Warning);
                        
                        TheLog.WriteLine(LogType.Warning, "Authentication failed, asking for better username.");
                    }
                }

            } while (!validatedUserPasswordCombo);

            TheLog.WriteLine("Username & Password verified, saving data for autologon.");
            this._username = defaultUsername;
            this._password = defaultPassword;
            this._domain = defaultDomain;

            this._enableAutoLogon = true;

            TheLog.WriteLine();

            return true;
        }

        /// <summary>
        /// Runs the reboot countdown by pumping messages until timerWaitMessage stops. The timer
        /// stops by itself at zero, or through BtnCloseClick, which sees the Cancel caption and
        /// calls HideLoading. The result is true only when the bar reached 0. With nTime 15 and the
        /// one-second tick, an uncancelled run takes about 15 seconds, while a cancel at value 6
        /// returns false.
        /// </summary>
        private bool ShowShutdownTimer(int nTime)
        {
            this.SetLoadingMessage(this.CurrentLanguage.RebootCooldown ?? "The system is rebooting in 15 seconds!");
            this.btnClose.Text = this.CurrentLanguage.Cancel;

            this.progressBarWait.Maximum = nTime;
            this.progressBarWait.StartColor = Color.Red;
            this.progressBarWait.EndColor = Color.Red;

            this.ShowLoading(nTime, nTime, TimerStyle.Cooldown);
            // DoEvents keeps the Close button clickable during the wait, and the short sleep keeps
            // the loop from spinning without pause.
            while (this.timerWaitMessage.Enabled)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }

            this.btnClose.Text = this.CurrentLanguage.Close;
            this.SetLoadingMessage("The system is shutting down!");

            return this.progressBarWait.Value == 0;
        }

        /// <summary>
        /// The countdown runs only when autologon is on and auto reboot is allowed. The message box
        /// appears when the countdown is cancelled or not used, so in those cases the reboot waits
        /// for the user's OK.
        /// </summary>
        private void ShowRebootMessage(string sMessage, bool autoLogon)
        {
            if (autoLogon && this._thePackages.Configuration.AllowAutoReboot)
            {
                if (!this.ShowShutdownTimer(15))
                {
                    LoggedMessagebox.Show(this, sMessage, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            else
            {
                LoggedMessagebox.Show(this, sMessage, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Shows the loading panel and starts the step timer with the given style. An
        /// ArgumentException while setting Maximum or Value is swallowed. The finally block still
        /// shows the panel and starts the timer with whatever range was applied.
        /// </summary>
        public void ShowLoading(int nValue, int nMaximum, TimerStyle timerStyle)
        {
            try
            {
                this._timerStyle = timerStyle;
                this.progressBarWait.Maximum = nMaximum;
                this.progressBarWait.Value = nValue;
            }
            catch (ArgumentException)
            {
            }
            finally
            {
                this.pnlLoading.Visible = true;
                this.timerWaitMessage.Start();
            }
        }

        /// <summary>
        /// Stopping the timer here is what ends the wait loop in ShowShutdownTimer.
        /// </summary>
        public void HideLoading()
        {
            this.pnlLoading.Visible = false;
            this.timerWaitMessage.Stop();
        }

        /// <summary>
        /// Sets each package checkbox's tooltip to its text for the given language id. Packages
        /// without a matching text or without a checkbox keep their current tooltip. Any error is
        /// logged and shown, not rethrown.
        /// </summary>
        private void SetTooltips(Lang language)
        {
            try
            {
                foreach (TorladorPackage package in this._thePackages.Packages)
                {
                    Language tooltip = package.TooltipText.FirstOrDefault(tooltipText => tooltipText.Id == language.Id);
                    if (tooltip != null)
                    {
                        if (package.TheCheckBox != null)
                        {
                            this.toolTipMain.SetToolTip(package.TheCheckBox, tooltip.Text);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(ex.ToString());
                LoggedMessagebox.Show(ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Steps progressBarWait once per tick. Cooldown counts down and stops at 0, and Countdown
        /// counts up and stops at Maximum. Continuous wraps: with Maximum 10 the value runs from 0
        /// to 9, and the tick that reaches 10 resets it to 0.
        /// </summary>
        private void TimerWaitMessageTick(object sender, EventArgs e)
        {
            switch (this._timerStyle)
            {
                case TimerStyle.Cooldown:
                    this.progressBarWait.Value--;
                    if (this.progressBarWait.Value == 0)
                    {
                        this.timerWaitMessage.Stop();
                    }

                    break;
                case TimerStyle.Countdown:
                    this.progressBarWait.Value++;
                    if (this.progressBarWait.Value == this.progressBarWait.Maximum)
                    {
                        this.timerWaitMessage.Stop();
                    }

                    break;
                case TimerStyle.Continuous:
                    this.progressBarWait.Value++;
                    if (this.progressBarWait.Value > this.progressBarWait.Maximum - 1)
                    {
                        this.progressBarWait.Value = 0;
                    }

                    this.progressBarWait.Update();

                    break;
            }
        }

        /// <summary>
        /// Shows the error text if any package's status carries the Failed flag, and the normal
        /// finished text otherwise.
        /// </summary>
        private void ShowFinishedMessage()
        {
            bool bErrors = false;
            foreach (TorladorPackage package in this._thePackages.Packages)
            {
                if (package.PackageStatus.HasFlag(PackageStatus.Failed))
                {
                    bErrors = true;
                }
            }

            if (bErrors)
            {
                LoggedMessagebox.Show(
                    this, 
                    this.CurrentLanguage.FinishedWithErrors, 
                    Application.ProductName, 
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Error);
            }
            else
            {
                LoggedMessagebox.Show(
                    this, 
                    this.CurrentLanguage.Finished, 
                    Application.ProductName, 
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Sets the deadline to now plus Program.Wait4System milliseconds and starts the 300 ms
        /// timer that counts it down. It also sets the bar back to the green that
        /// InitializeComponent uses, replacing the red that ShowShutdownTimer applies.
        /// </summary>
        private void Wait4System2ComeUp()
        {
            TheLog.WriteLine("Initiating wait period for system to come up...");
            this._dtWait4System = DateTime.Now;
            // Program.Wait4System gives a 90-second wait after a reboot before the user can continue.
            this._dtWait4System = this._dtWait4System.AddMilliseconds(Program.Wait4System);

            this.tmrWaitAfterReboot.Enabled = true;
            this.tmrWaitAfterReboot.Tick += this.TmrWaitAfterRebootTick;
            this.tmrWaitAfterReboot.Interval = 300;
            this.progressBarWait.StartColor = Color.FromArgb(0, 211, 40);
            this.progressBarWait.EndColor = Color.FromArgb(0, 211, 40);
        }

        /// <summary>
        /// Clicking the wait panel with Ctrl, Alt and Shift all held moves the deadline to now, so
        /// the next tick ends the wait and continues the update.
        /// </summary>
        private void pnlWaitMessage_Click(object sender, EventArgs e)
        {
            if (Control.ModifierKeys.HasFlag(Keys.Control) && Control.ModifierKeys.HasFlag(Keys.Alt) && Control.ModifierKeys.HasFlag(Keys.Shift))
            {
                this._dtWait4System = DateTime.Now;
            }
        }

        /// <summary>
        /// While time remains, the button shows the rounded seconds left; for example, 12.6 s
        /// remaining reads "13 sec.". Once the deadline passes, the timer stops and the saved
        /// resume data, settings flags and startup entry are cleared. StartUpdate then runs from
        /// the restored _nLastRunPackage, and because _bReturnFromReboot stays true, it asks no
        /// questions.
        /// </summary>
        private void TmrWaitAfterRebootTick(object sender, EventArgs e)
        {
            TimeSpan t = this._dtWait4System.Subtract(DateTime.Now);

            if (t.TotalSeconds > 0)
            {
                this.pnlWaitMessage.Visible = true;
                this.lblWaitMsg.Text = this.CurrentLanguage.Wait4System;
                this.btnUpdate.Enabled = false;
                this.btnUpdate.Text = Convert.ToInt32(t.TotalSeconds) + @" sec.";
            }
            else
            {
                this.btnUpdate.Text = this.CurrentLanguage.Start;
                this.tmrWaitAfterReboot.Enabled = false;
                this.btnUpdate.Enabled = true;
                this.pnlWaitMessage.Visible = false;
                this._thePackages.RemoveStartStates();
                this._thePackages.RemovePackageWarnings();
                TORLADORSettings.LastPackage = -1;
                TORLADORSettings.ReturnFromStartup = false;
                // RemoveRunAtStartup may load the current autologon credentials into the fields
                // and turn autologon off. A later SetRunAtStartup inside StartUpdate can then
                // enable it again with the same account.
                this.RemoveRunAtStartup();
                Application.DoEvents();
                TheLog.WriteLine(string.Empty);
                TheLog.WriteLine("................................................................................");
                TheLog.WriteLine("... Continuing update process                                              ...");
                TheLog.WriteLine("................................................................................");
                TheLog.WriteLine(string.Empty);

                this.StartUpdate();

                Application.DoEvents();
            }
        }

        /// <summary>
        /// Undoes SetRunAtStartup. It removes the scheduled task when the OS major version is 6 or
        /// higher, or the RunOnce value on older systems, and then resets LogonState to -1.
        /// LogonState 0 means autologon was off before SetRunAtStartup enabled it. In that case, if
        /// autologon is still on, the credentials are read back into the fields and autologon is
        /// disabled; any other stored value leaves autologon untouched.
        /// </summary>
        private void RemoveRunAtStartup()
        {          
            TheLog.WriteLine("Removing run at startup settings.");
            if (Environment.OSVersion.Version.Major >= 6)
            {
                TaskScheduler.DeleteTask("WelveNex");
            }
            else
            {
                Utils.RemoveRunOnceKey(Program.RunOnceValueName);
            }

            bool bIsAutoLogonEnabled = AutoLogon.Enabled;
            int logonstate = TORLADORSettings.LogonState;

            // LogonState was read into logonstate just above, so resetting it here does not affect
            // the decision below.
            TORLADORSettings.LogonState = -1;
            if (logonstate == 0)
            {
                if (bIsAutoLogonEnabled)
                {
                    // restore the state from before installing.
                    TheLog.WriteLine("Installation enabled autologon, restoring it to it's original state.");
                    this._username = AutoLogon.Username;
                    this._password = AutoLogon.Password;
                    this._domain = AutoLogon.Domain;
                    this._enableAutoLogon = true;
                    Utils.DisableAutoLogon();
                }
            }
        }

        /// <summary>
        /// Prepares the next start to resume. Package states, warnings and LastPackage are saved
        /// first. When _enableAutoLogon is set, LogonState records whether autologon was already on
        /// (1) or not (0), and autologon is enabled. A copy of the updater is then deployed and
        /// registered as a logon task or RunOnce value. ReturnFromStartup is written last, so it
        /// stays unset if an earlier step throws.
        /// </summary>
        public void SetRunAtStartup(int nLastPackage)
        {
            TheLog.WriteLine("Configuring Run at startup...");

            // Create a status file with package statussen and warnings
            this._thePackages.SavePackageStates();
            this._thePackages.SavePackageWarnings();
            TORLADORSettings.LastPackage = nLastPackage;

            if (this._enableAutoLogon)
            {
                TheLog.WriteLine("Setting autologon");
                bool isAutoLogonSet = AutoLogon.Enabled;
                if (isAutoLogonSet)
                {
                    TheLog.WriteLine("Autologon already set.");
                }

                TORLADORSettings.LogonState = isAutoLogonSet ? 1 : 0;
                Utils.EnableAutoLogon(this._domain, this._username, this._password);
            }

            // The startup entry points at this deployed copy. That is why a resumed start is
            // expected to run from Program.TORLADORContainerDir.
            string deployedExecutable = Utils.DeploySoftwareUpdaterToTORLADORContainerDir();
            TheLog.WriteLine("Deploying to '{0}'", deployedExecutable);

            if (Environment.OSVersion.Version.Major >= 6)
            {
                TheLog.WriteLine("Create startup task for taskscheduler...");
                TaskScheduler.CreateAdminLogonTask("WelveNex", deployedExecutable);
            }
            else
            {
                TheLog.WriteLine("Create runonce key in registry...");
                Utils.AddRunOnceKey(Program.RunOnceValueName, deployedExecutable);
            }

            TORLADORSettings.ReturnFromStartup = true;

            TheLog.WriteLine(string.Empty);
        }

        /// <summary>
        /// The component container owns both timers and the tooltip, so disposing it releases them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs only on a resumed start. Any stored index other than InstallationFinished starts
        /// the wait before the user continues. InstallationFinished restores the buttons, clears
        /// resume data and startup entries, optionally cleans the container directory, writes the
        /// summary and queues the finished message.
        /// </summary>
        private void ReturnFromRebootChecks()
        {
            // check if you're already running on a restarted system.
            if (!this._bReturnFromReboot)
            {
                return;
            }

            // check the running mode: either in the middle of the program, or finished: set the buttons to a good state.
            if (this._nLastRunPackage != InstallationFinished)
            {
                // wait for system to come up, and let the USER decide to continue!
                this.Wait4System2ComeUp();
            }
            else
            {
                // Installation finished: reset the buttons and show finished message.
                TheLog.WriteLine("Installation finished.");

                this.btnDoc.Enabled = true;
                this.btnHelp.Enabled = true;
                this.btnClose.Enabled = true;
                // Start stays disabled because the run is complete.
                this.btnUpdate.Enabled = false;
                this.cbxLanguage.Enabled = true;
                this._thePackages.RemoveStartStates();
                this._thePackages.RemovePackageWarnings();
                TORLADORSettings.LastPackage = -1;
                TORLADORSettings.ReturnFromStartup = false;
                this.RemoveRunAtStartup();

                if (this._thePackages.Configuration.CleanUpAfterInstall)
                {
                    this.CleanUpTemporaryDirectory();
                }

                Utils.CreateSummaryFile(this._thePackages);

                // invoke to make sure that the messagebox appears in front of our top window.
                this.BeginInvoke(new ThreadStart(this.ShowFinishedMessage));
            }
        }

        /// <summary>
        /// Deletes every subdirectory of the container directory recursively; files directly inside
        /// it are kept. A failed deletion is logged and the loop moves on to the next folder.
        /// </summary>
        private void CleanUpTemporaryDirectory()
        {
            string containerDirectory = Program.TORLADORContainerDir;
            
            TheLog.WriteLine("Cleaning up " + containerDirectory);

            var directoryInfo = new DirectoryInfo(containerDirectory);

            foreach (DirectoryInfo subDirectoryInfo in directoryInfo.GetDirectories())
            {
                try
                {
                    Directory.Delete(subDirectoryInfo.FullName, true);
                    TheLog.WriteLine("Removed " + subDirectoryInfo.FullName);
                }
                catch (Exception subDirectoryDeleteException)
                {
                    TheLog.WriteLine("Failed to removed <" + subDirectoryInfo.FullName + ">: " + subDirectoryDeleteException.Message);
                }
            }
        }

        /// <summary>
        /// btnClose also serves as the cancel button of the shutdown countdown. When its caption
        /// equals the language's Cancel text, the click only restores the caption and stops the
        /// countdown; otherwise it closes the form.
        /// </summary>
        private void BtnCloseClick(object sender, EventArgs e)
        {
            if (this.CurrentLanguage != null && this.btnClose.Text == this.CurrentLanguage.Cancel)
            {
                TheLog.WriteLine("Canceling automatic shutdown...");
                this.btnClose.Text = this.CurrentLanguage.Close;

                this.HideLoading();
            }
            else
            {
                TheLog.WriteLine("Canceling...");
                // Closing raises FrmMainFormClosing, which switches a terminal server back to
                // execute mode.
                this.Close();
            }
        }

        private void BtnUpdateClick(object sender, EventArgs e)
        {
            TheLog.WriteLine(string.Empty);
            TheLog.WriteLine("................................................................................");
            TheLog.WriteLine("... User started update process                                              ...");
            TheLog.WriteLine("................................................................................");
            TheLog.WriteLine(string.Empty);

            this.StartUpdate();
        }

        /// <summary>
        /// Failures while showing the log are written to the log and otherwise ignored.
        /// </summary>
        private void PbLogoClick(object sender, EventArgs e)
        {
            try
            {
                Program.TalbeVia.ShowLog();
            }
            catch (Exception ex)
            {
                TheLog.WriteLine("Could not show the log, error <" + ex.Message + ">");
            }
        }

        private void LblExplanationClick(object sender, EventArgs e)
        {
            try
            {
                TORLADORInstallInfo.ShowMsiInstalledProducts();
            }
            catch (Exception ex)
            {
                TheLog.WriteLine("Could not show Installed Products, error <" + ex.Message + ">");
            }
        }

        /// <summary>
        /// Copies the help file out of the container into c:\LORROLIO\Documents\ and opens it with
        /// the shell. Any existing copy is deleted first, so WriteStreamToFile writes a new file.
        /// Errors are only logged.
        /// </summary>
        private void BtnHelpClick(object sender, EventArgs e)
        {
            if (this._thePackages.Configuration.HelpFile == string.Empty)
            {
                return;
            }

            if (Program.FileContainer.FileExists(this._thePackages.Configuration.HelpFile))
            {
                try
                {
                    if (!Directory.Exists("c:\\LORROLIO\\Documents\\"))
                    {
                        Directory.CreateDirectory("c:\\LORROLIO\\Documents\\");
                    }

                    string fileContainerFilename = Path.GetFileName(this._thePackages.Configuration.HelpFile);
                    // Path.GetFileName returns null only for a null path, so this check guards the
                    // Combine call.
                    if (fileContainerFilename != null)
                    {
                        string destinationFilename = Path.Combine("c:\\LORROLIO\\Documents\\", fileContainerFilename);

                        Utils.FileDelete(destinationFilename);

                        using (Stream fileContainerStream = Program.FileContainer.OpenFile(this._thePackages.Configuration.HelpFile, FileAccess.Read))
                        {
                            Utils.WriteStreamToFile(fileContainerStream, destinationFilename);
                            System.Diagnostics.Process.Start(destinationFilename);
                        }
                    }
                }
                catch (Exception ex)
                {
                    TheLog.WriteLine("Error trying to open the helpfile: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Extracts the configured documents folder to c:\LORROLIO\Documents\ behind the loading
        /// panel with a wrapping bar, and then opens that folder in the shell. Unlike BtnHelpClick,
        /// errors here are not caught.
        /// </summary>
        private void BtnDocClick(object sender, EventArgs e)
        {
            if (this._thePackages.Configuration.Documents == string.Empty)
            {
                return;
            }

            if (Program.FileContainer.DirectoryExists(this._thePackages.Configuration.Documents))
            {
                this.SetLoadingMessage("Retreiving Documentation...");
                this.ShowLoading(0, 10, TimerStyle.Continuous);
                // Paints the loading panel before the extraction call runs on the UI thread.
                Application.DoEvents();

                Utils.ExtractFromContainer(this._thePackages.Configuration.Documents, "c:\\LORROLIO\\Documents\\");

                this.HideLoading();
                Application.DoEvents();
                System.Diagnostics.Process.Start("c:\\LORROLIO\\Documents\\");
            }
        }

        private void CbxLanguageSelectedValueChanged(object sender, EventArgs e)
        {
            // Also raised when FillLanguageCombobox sets SelectedItem. That is how the form texts
            // and TORLADORSettings.CurrentLanguage are first applied.
            this.CurrentLanguage = (Lang)this.cbxLanguage.SelectedItem;

            TheLog.WriteLine("User changed language, rereading strings...");
            this.SetFormText(this.CurrentLanguage);
            this.SetTooltips(this.CurrentLanguage);

            this.btnUpdate.Text = this.CurrentLanguage.Start;
            // The saved id is what FrmMainLoad passes to TorladorPackages.Load on the next start,
            // so the choice carries over a reboot.
            TORLADORSettings.CurrentLanguage = this.CurrentLanguage.Id;
        }

        /// <summary>
        /// Logs the title whenever Text changes, for example on each language switch through
        /// SetFormText. The designer title is set before this handler is attached, so it is not
        /// logged.
        /// </summary>
        private void FrmMainTextChanged(object sender, EventArgs e)
        {
            TheLog.WriteLine(string.Empty);
            TheLog.WriteLine("--------------------------------------------------------------------");
            TheLog.WriteLine("Updater title: <" + this.Text + ">");
            TheLog.WriteLine("--------------------------------------------------------------------");
            TheLog.WriteLine(string.Empty);
        }

        /// <summary>
        /// Switches a terminal server back to execute mode on every close, regardless of what
        /// StartUpdate already did.
        /// </summary>
        private void FrmMainFormClosing(object sender, FormClosingEventArgs e)
        {
            if (Utils.IsTerminalServer())
            {
                TheLog.WriteLine("Terminal Server in Application mode detected. Changing environment to Execute mode...");

                bool deactivated = Utils.TerminalServerDisableInstallMode();

                TheLog.WriteLine(deactivated ? "   ...running back in Execute mode" : "   ...failed to change to Execute mode");
            }

            TheLog.WriteLine("Closing " + Program.AppName + ", Bye!");
        }

        /// <summary>
        /// Copies the language's strings to the form; a null language leaves every text unchanged.
        /// The explanation's literal two-character sequence backslash-n becomes a real line break.
        /// Errors are logged and shown.
        /// </summary>
        private void SetFormText(Lang currentLang)
        {
            TheLog.WriteLine("Applying form translations...");

            try
            {
                if (currentLang != null)
                {
                    this.Text = currentLang.Title;
                    this.lblExplanation.Text = currentLang.Explanation.Replace("\\n", "\n");
                    this.lblLanguage.Text = currentLang.Language;
                    this.grpbxPackages.Text = currentLang.Packages;
                    this.btnHelp.Text = currentLang.Help;
                    this.btnDoc.Text = currentLang.Docs;
                    this.btnClose.Text = currentLang.Close;
                }
            }
            catch (Exception ex)
            {
                string sMessage = ex.ToString();
                TheLog.WriteLine(sMessage);
                LoggedMessagebox.Show(this, sMessage, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Replaces the items with the given languages, then selects whatever CurrentLanguage holds
        /// at that moment.
        /// </summary>
        private void FillLanguageCombobox(IEnumerable<Lang> languages)
        {
            this.cbxLanguage.Items.Clear();
            foreach (Lang lang in languages)
            {
                this.cbxLanguage.Items.Add(lang);
            }

            this.cbxLanguage.SelectedItem = this.CurrentLanguage;
        }

        public void SetLoadingMessage(string sMessage)
        {
            this.lblMessage.Text = sMessage;
        }

        /// <summary>
        /// Designer layout. pnlLoading is added first, so it sits on top and covers the top 118
        /// pixels with the logo, language row and explanation. pnlWaitMessage covers the packages
        /// group. ControlBox is off, so btnClose is the only way to close the form, and it is also
        /// the AcceptButton for Enter. timerWaitMessage ticks every 1000 ms, so the step counts
        /// passed to ShowLoading are seconds.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            var resources = new ComponentResourceManager(typeof(FrmMain));
            this.btnUpdate = new Button();
            this.btnClose = new Button();
            this.pbLogo = new PictureBox();
            this.lblExplanation = new Label();
            this.grpbxPackages = new GroupBox();
            this.btnHelp = new Button();
            this.btnDoc = new Button();
            this.cbxLanguage = new ComboBox();
            this.lblLanguage = new Label();
            this.tmrWaitAfterReboot = new System.Windows.Forms.Timer(this.components);
            this.pnlWaitMessage = new Panel();
            this.lblWaitMsg = new Label();
            this.toolTipMain = new ToolTip(this.components);
            this.pnlLoading = new Panel();
            this.pictureBox1 = new PictureBox();
            this.progressBarWait = new ProgressBarEx();
            this.lblMessage = new Label();
            this.timerWaitMessage = new System.Windows.Forms.Timer(this.components);
            ((ISupportInitialize)this.pbLogo).BeginInit();
            this.pnlWaitMessage.SuspendLayout();
            this.pnlLoading.SuspendLayout();
            ((ISupportInitialize)this.pictureBox1).BeginInit();
            this.SuspendLayout();

            // btnUpdate
            this.btnUpdate.BackColor = Color.DarkGray;
            this.btnUpdate.DialogResult = DialogResult.OK;
            this.btnUpdate.Location = new Point(408, 392);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new Size(75, 23);
            this.btnUpdate.TabIndex = 8;
            this.btnUpdate.Text = "&Start";
            this.btnUpdate.UseVisualStyleBackColor = false;
            this.btnUpdate.Click += this.BtnUpdateClick;

            // btnClose
            this.btnClose.BackColor = Color.DarkGray;
            this.btnClose.DialogResult = DialogResult.Cancel;
            this.btnClose.Location = new Point(504, 392);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(75, 23);
            this.btnClose.TabIndex = 9;
            this.btnClose.Text = "&Afsluiten";
            this.btnClose.UseVisualStyleBackColor = false;
            this.btnClose.Click += this.BtnCloseClick;

            // pbLogo
            this.pbLogo.BackColor = Color.Transparent;
            this.pbLogo.Image = (Image)resources.GetObject("pbLogo.Image");
            this.pbLogo.Location = new Point(8, 8);
            this.pbLogo.Name = "pbLogo";
            this.pbLogo.Size = new Size(208, 40);
            this.pbLogo.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pbLogo.TabIndex = 3;
            this.pbLogo.TabStop = false;
            this.pbLogo.Click += this.PbLogoClick;

            // lblExplanation
            this.lblExplanation.Location = new Point(8, 80);
            this.lblExplanation.Name = "lblExplanation";
            this.lblExplanation.Size = new Size(580, 40);
            this.lblExplanation.TabIndex = 3;
            this.lblExplanation.Text = resources.GetString("lblExplanation.Text");
            this.lblExplanation.Click += this.LblExplanationClick;

            // grpbxPackages
            this.grpbxPackages.Location = new Point(8, 120);
            this.grpbxPackages.Name = "grpbxPackages";
            this.grpbxPackages.Size = new Size(580, 264);
            this.grpbxPackages.TabIndex = 4;
            this.grpbxPackages.TabStop = false;
            this.grpbxPackages.Text = "Pakketten";

            // btnHelp
            this.btnHelp.BackColor = Color.DarkGray;
            this.btnHelp.DialogResult = DialogResult.OK;
            this.btnHelp.Location = new Point(200, 392);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new Size(75, 23);
            this.btnHelp.TabIndex = 6;
            this.btnHelp.Text = "&Help";
            this.btnHelp.UseVisualStyleBackColor = false;
            this.btnHelp.Click += this.BtnHelpClick;

            // btnDoc
            this.btnDoc.BackColor = Color.DarkGray;
            this.btnDoc.DialogResult = DialogResult.OK;
            this.btnDoc.Location = new Point(288, 392);
            this.btnDoc.Name = "btnDoc";
            this.btnDoc.Size = new Size(85, 23);
            this.btnDoc.TabIndex = 7;
            this.btnDoc.Text = "&Documentatie";
            this.btnDoc.UseVisualStyleBackColor = false;
            this.btnDoc.Click += this.BtnDocClick;

            // cbxLanguage
            this.cbxLanguage.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbxLanguage.Location = new Point(96, 56);
            this.cbxLanguage.Name = "cbxLanguage";
            this.cbxLanguage.Size = new Size(121, 21);
            this.cbxLanguage.TabIndex = 2;
            this.cbxLanguage.SelectedValueChanged += this.CbxLanguageSelectedValueChanged;

            // lblLanguage
            this.lblLanguage.Location = new Point(8, 56);
            this.lblLanguage.Name = "lblLanguage";
            this.lblLanguage.Size = new Size(80, 23);
            this.lblLanguage.TabIndex = 1;
            this.lblLanguage.Text = "Taal";
            this.lblLanguage.TextAlign = ContentAlignment.MiddleLeft;

            // pnlWaitMessage
            this.pnlWaitMessage.Controls.Add(this.lblWaitMsg);
            this.pnlWaitMessage.Location = new Point(0, 120);
            this.pnlWaitMessage.Name = "pnlWaitMessage";
            this.pnlWaitMessage.Size = new Size(592, 264);
            this.pnlWaitMessage.TabIndex = 10;
            this.pnlWaitMessage.Visible = false;
            this.pnlWaitMessage.Click += this.pnlWaitMessage_Click;

            // lblWaitMsg
            this.lblWaitMsg.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.lblWaitMsg.Location = new Point(24, 100);
            this.lblWaitMsg.Name = "lblWaitMsg";
            this.lblWaitMsg.Size = new Size(544, 64);
            this.lblWaitMsg.TabIndex = 1;
            this.lblWaitMsg.Text = "Waiting for System to start...";
            this.lblWaitMsg.TextAlign = ContentAlignment.MiddleCenter;

            // pnlLoading
            this.pnlLoading.Controls.Add(this.pictureBox1);
            this.pnlLoading.Controls.Add(this.progressBarWait);
            this.pnlLoading.Controls.Add(this.lblMessage);
            this.pnlLoading.Location = new Point(0, 1);
            this.pnlLoading.Name = "pnlLoading";
            this.pnlLoading.Size = new Size(592, 118);
            this.pnlLoading.TabIndex = 11;
            this.pnlLoading.Visible = false;

            // pictureBox1
            this.pictureBox1.BackColor = Color.Transparent;
            this.pictureBox1.Image = (Image)resources.GetObject("pictureBox1.Image");
            this.pictureBox1.Location = new Point(8, 8);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(208, 40);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 4;
            this.pictureBox1.TabStop = false;

            // progressBarWait
            this.progressBarWait.BackColor = Color.Transparent;
            this.progressBarWait.Location = new Point(139, 82);
            this.progressBarWait.Maximum = 10;
            this.progressBarWait.Name = "progressBarWait";
            this.progressBarWait.Size = new Size(344, 23);
            this.progressBarWait.StartColor = Color.FromArgb(0, 211, 40);
            this.progressBarWait.TabIndex = 3;

            // lblMessage
            this.lblMessage.AutoSize = true;
            this.lblMessage.Location = new Point(136, 58);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new Size(91, 13);
            this.lblMessage.TabIndex = 2;
            this.lblMessage.Text = "This is a message";

            // timerWaitMessage
            this.timerWaitMessage.Interval = 1000;
            this.timerWaitMessage.Tick += this.TimerWaitMessageTick;

            // FrmMain
            this.AcceptButton = this.btnClose;
            this.AutoScaleBaseSize = new Size(5, 13);
            this.BackColor = Color.White;
            this.ClientSize = new Size(594, 424);
            this.ControlBox = false;
            this.Icon = Resources.favicon;
            this.Controls.Add(this.pnlLoading);
            this.Controls.Add(this.pnlWaitMessage);
            this.Controls.Add(this.lblLanguage);
            this.Controls.Add(this.cbxLanguage);
            this.Controls.Add(this.btnDoc);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.lblExplanation);
            this.Controls.Add(this.pbLogo);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnUpdate);
            this.Controls.Add(this.grpbxPackages);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Name = "FrmMain";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "WelveNex";
            this.FormClosing += this.FrmMainFormClosing;
            this.Load += this.FrmMainLoad;
            this.TextChanged += this.FrmMainTextChanged;
            ((ISupportInitialize)this.pbLogo).EndInit();
            this.pnlWaitMessage.ResumeLayout(false);
            this.pnlLoading.ResumeLayout(false);
            this.pnlLoading.PerformLayout();
            ((ISupportInitialize)this.pictureBox1).EndInit();
            this.ResumeLayout(false);
        }
    }
}
