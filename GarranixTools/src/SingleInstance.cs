using System;
using System.IO;
using System.Threading;


namespace Garranix.Tools
{
    /// <summary>
    /// Keeps one copy of the program running, whatever the name of its executable: the first copy
    /// holds a named mutex until Stop, and a later copy asks it to come forward and exits.
    /// </summary>
    public static class SingleInstance
    {
        /// <summary>
        /// The message a later copy broadcasts. Its id is the same in every process that registers
        /// the same name, so the first copy recognises it in its WndProc.
        /// </summary>
        public static readonly int WM_SHOWFIRSTINSTANCE =
            WinApi.RegisterWindowMessage("WM_SHOWFIRSTINSTANCE|" + Program.TORLADORKey);

        private static Mutex _mutex;

        /// <summary>
        /// Mono shares a named mutex only within one process, so on Linux a lock on a file of the
        /// user in the temp folder keeps out the other copies, as the mutex does in a session. The
        /// system drops the lock when the process ends.
        /// </summary>
        private static FileStream _lockFile;

        /// <summary>
        /// True when this copy now holds the lock, false when another copy already holds it.
        /// </summary>
        public static bool Start()
        {
            _mutex = new Mutex(false, Program.TORLADORKey);
            try
            {
                if (!_mutex.WaitOne(0, false))
                {
                    _mutex.Close();
                    _mutex = null;
                    return false;
                }
            }
            catch (AbandonedMutexException)
            {
                // The copy that held the lock ended without releasing it. The wait still hands
                // the lock to this copy.
            }

            if (Environment.OSVersion.Platform == PlatformID.Unix && !LockFile())
            {
                Stop();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Asks the copy that holds the lock to bring its main window to the front.
        /// </summary>
        public static void ShowFirstInstance()
        {
            WinApi.PostMessage(
                (IntPtr)WinApi.HWND_BROADCAST,
                WM_SHOWFIRSTINSTANCE,
                IntPtr.Zero,
                IntPtr.Zero);
        }

        /// <summary>
        /// Releases the lock. Does nothing when this copy does not hold it.
        /// </summary>
        public static void Stop()
        {
            if (_lockFile != null)
            {
                _lockFile.Close();
                _lockFile = null;
            }

            if (_mutex != null)
            {
                _mutex.ReleaseMutex();
                _mutex.Close();
                _mutex = null;
            }
        }

        private static bool LockFile()
        {
            string path = Path.Combine(Path.GetTempPath(), Program.TORLADORKey + "." + Environment.UserName + ".lock");
            _lockFile = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            try
            {
                _lockFile.Lock(0, 1);
                return true;
            }
            catch (IOException)
            {
                _lockFile.Close();
                _lockFile = null;
                return false;
            }
        }
    }
}
