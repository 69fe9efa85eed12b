using System;
using System.Diagnostics;
using System.IO;
using Garranix.Classes;

namespace Garranix.Tools
{
    /// <summary>
    /// Runs one installer for a package or a prerequisite. Start returns as soon as the process is
    /// running; the callers poll TheProcess for HasExited and ExitCode while they pump the message
    /// loop, so the form stays responsive.
    /// </summary>
    public class TorladorProcess
    {
        private readonly string _sExecutable;
        private readonly string _sParameters;
        private readonly bool _bShowMessage;
        private readonly string _sMessage;
        private readonly FrmMain _frmParent;

        /// <summary>
        /// The process behind the installer. It exists from the constructor on, but has no running
        /// process behind it until Start succeeded, so HasExited and ExitCode throw before that.
        /// </summary>
        public Process TheProcess { get; private set; }

        /// <summary>
        /// Prepares the installer to run.
        /// </summary>
        /// <param name="sExecutable">Full path of the installer. A .msi file runs through msiexec /i.</param>
        /// <param name="sParameters">Command line given to the installer.</param>
        /// <param name="bShowMessage">True shows sMessage on the loading panel of the form until the process exits.</param>
        /// <param name="sMessage">Message shown while the installer runs.</param>
        /// <param name="frmParent">The form that shows the message.</param>
        public TorladorProcess(string sExecutable, string sParameters, bool bShowMessage, string sMessage, FrmMain frmParent)
        {
            _sExecutable = sExecutable;
            _sParameters = sParameters ?? string.Empty;
            _bShowMessage = bShowMessage;
            _sMessage = sMessage;
            _frmParent = frmParent;

            TheProcess = new Process();
            // Without the shell the process is started directly, so ExitCode is always the
            // installer's own. A Windows Installer package is no executable and is handed to
            // msiexec instead.
            TheProcess.StartInfo.UseShellExecute = false;
            if (string.Equals(Path.GetExtension(_sExecutable), ".msi", StringComparison.OrdinalIgnoreCase))
            {
                TheProcess.StartInfo.FileName = "msiexec.exe";
                TheProcess.StartInfo.Arguments = "/i \"" + _sExecutable + "\" " + _sParameters;
            }
            else
            {
                TheProcess.StartInfo.FileName = _sExecutable;
                TheProcess.StartInfo.Arguments = _sParameters;
            }
        }

        /// <summary>
        /// Starts the installer in the current directory, which Utils.SetWorkingFolder has set to
        /// the package folder, and returns without waiting for it. Exceptions of Process.Start
        /// (InvalidOperationException, Win32Exception) reach the caller.
        /// </summary>
        public void Start()
        {
            TheProcess.StartInfo.WorkingDirectory = Environment.CurrentDirectory;

            TheLog.WriteLine("\tStarting <{0}> with <{1}> in <{2}>", TheProcess.StartInfo.FileName,
                             TheProcess.StartInfo.Arguments, TheProcess.StartInfo.WorkingDirectory);

            bool bShowing = _bShowMessage && _frmParent != null;
            if (bShowing)
            {
                _frmParent.SetLoadingMessage(_sMessage);
                _frmParent.ShowLoading(0, 10, TimerStyle.Continuous);

                // The form marshals the Exited event to its own thread, where the panel can be
                // hidden again.
                TheProcess.EnableRaisingEvents = true;
                TheProcess.SynchronizingObject = _frmParent;
                TheProcess.Exited += TheProcessExited;
            }

            try
            {
                TheProcess.Start();
            }
            catch (Exception)
            {
                if (bShowing)
                    _frmParent.HideLoading();
                throw;
            }
        }

        private void TheProcessExited(object sender, EventArgs e)
        {
            TheLog.WriteLine("\tProcess <{0}> has exited", _sExecutable);
            _frmParent.HideLoading();
        }
    }
}
