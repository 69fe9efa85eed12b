/*
 * Writes timestamped, typed messages to a Unicode text file and can show that file in a dialog.
 * The full constructor registers a trace listener that routes Trace output back into WriteLine.
 * InitializeLog then creates the folder, opens the file and writes a product header. Each
 * WriteLine opens the writer through OpenLog when needed and writes a fresh header once the date
 * has changed since the last header. It then closes the file again unless the instance was told to
 * keep it open. Errors are reported in a warning box, and a failed open turns logging off.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;


namespace Garranix.Classes
{
    public class TalbeVia : IDisposable
    {
        private LogTraceListener _logTraceListener;
        /// <summary>
        /// True while _logFileWriter holds a live writer. OpenLog sets it and CloseLog clears it.
        /// </summary>
        private bool _logOpened = false;

        private readonly string _logFile;

        /// <summary>
        /// Passed as clearLog by InitializeLog and PrintHeader, so when it is true the first open
        /// truncates the file instead of appending.
        /// </summary>
        private readonly bool _logOverwrite = false;

        private bool _logEnabled = false;
        public bool LogEnabled
        {
            get { return _logEnabled; }
            set { _logEnabled = value; }
        }
        /// <summary>The full path of the logfile.</summary>
        public string LogFullName
        {
            get { return _logFile; }
        }

        private readonly string _logProdName;

        private readonly string _logProdVersion;

        private StreamWriter _logFileWriter = null;

        /// <summary>
        /// When false, the writer is closed after the header and after every WriteLine, then
        /// reopened in append mode on the next write.
        /// </summary>
        private readonly bool _keepLogOpen = false;

        /// <summary>
        /// Time of the last header. WriteLine compares its date with today's so that a new header
        /// is written once the day rolls over.
        /// </summary>
        private DateTime _dateOpenened;


        /// <summary>
        /// Leaves logging disabled with no file and no listener, so every WriteLine returns false
        /// at once through OpenLog.
        /// </summary>
        public TalbeVia()
        {
            _logEnabled = false;
        }

        public TalbeVia(string sLogProdName, string sLogProdVersion, string sLogFile, bool bLogOverwrite, bool bKeepLogOpen, bool dummy)
        {
            _logTraceListener = new LogTraceListener(this);
            // The listener is added before the file is opened and stays registered until Dispose,
            // even if InitializeLog disables logging or the log is closed after each write.
            Trace.Listeners.Add(_logTraceListener);;
            // The fields are assigned before InitializeLog runs because it reads the file name,
            // the overwrite flag and the keep-open flag.
            _logProdName = sLogProdName;
            _keepLogOpen = bKeepLogOpen;
            _logEnabled = true;
            _logProdVersion = sLogProdVersion;
	        _logOverwrite = bLogOverwrite;
            _logFile = sLogFile;
            // Start logging instantly
            InitializeLog();
        }

        ~TalbeVia()
        {
            CloseLog();
        }

        #region IDisposable methods

        /// <summary>Implements the IDisposable interface. Closes the logfile.</summary>
        public void Dispose()
        {
            // The listener is removed before closing; otherwise a later Trace message would reach
            // WriteLine and reopen the file.
            Trace.Listeners.Remove(_logTraceListener);
            CloseLog();
        }


        #endregion

        /// <summary> Writes a LogType (= Info) message to the log
        /// </summary>
        /// <param name="line">The message to write</param>
        public bool WriteLine(string line, params object[] args)
        {
            return WriteLine(LogType.Info, line, args);
        }

        /// <summary>
        /// Builds a string of count spaces. A count of zero or less returns an empty string.
        /// </summary>
        public string Space(int count)
        {
            string result = "";
            for (int i = 0; i < count; i++)
            {
                result += " ";                
            }
            return result;
        }

        public string CreateLogLine(LogType logType, string line)
        {
            string left = DateTime.Now.ToString("HH:mm:ss");
            string right = logType.ToString();
            int padRight = 20;
            int length_Time = left.Length;
            int length_LogType = right.Length;
            // The type name is padded so the message always starts at column 20. For example,
            // "12:34:56" (8 characters) with "Info" (4 characters) gives 20 - 8 - 4 - 1 = 7
            // spaces, and "Warning" gives 4.
            int spaces = padRight - length_Time - length_LogType -1;
            return string.Format("{0} {1}{2}{3}", left, right, Space(spaces), line);
        }

        /// <summary> 
        /// Provides extended Write methods calling <code>string.Format(lines, args)</code> when arguments are given.
        /// The first line gets a time and <code>logType</code> header, the following lines are indented.
        /// </summary>
        /// <param name="lines">The object to write as a multiline string</param>
        public bool WriteLine( LogType logType, string lines, params object[] args)
        {
            bool retVal = false;
            try
            {
                // OpenLog returns false when logging is disabled or the file cannot be opened, so
                // nothing is written in those cases.
                if (!OpenLog(false)) return false;
                if ((_logFileWriter != null) && (_logOpened))
                {
                    // PrintHeader resets _dateOpenened, so the header appears once per new day and
                    // not on every write.
                    if (_dateOpenened.Date != DateTime.Now.Date)
                    {
                        PrintHeader();
                    }

                    // string.Format is called only when arguments are given, so a message with
                    // literal braces and no arguments is written unchanged. Messages arriving
                    // through the trace listener always take this path.
                    string buflines = args.Length > 0 ? string.Format(lines, args) : lines;

                    // Both CRLF and bare LF separate lines. Empty entries are kept, so "a\n\nb"
                    // becomes three lines and the middle one is written as indentation only.
                    string[] bufLinesArr = buflines.ToString().Split(new[] { "\r\n", "\n" },
                                            StringSplitOptions.None);
                    bool firstLine = true;
                    foreach (string line in bufLinesArr)
                    {
                                                // Only the first line gets the time and type header.
                                                // Later lines are indented by 20 spaces so they line
                                                // up under the message column.
                                                if (firstLine) 
                                                    _logFileWriter.WriteLine( CreateLogLine(logType, line) );
                                                else // write the rest of the lines with space for loglevel
                                                    _logFileWriter.WriteLine("{0}{1}", Space(20), line);
                        firstLine = false;
                    }
                    // Flushing makes each message reach the file even while the writer stays open,
                    // so ReadLogFile can see it through its shared read.
                    _logFileWriter.Flush();
                    retVal = true;
                }
                // With the log not kept open, the CloseLog call after each message also appends
                // CloseLog's blank line and dashed separator.
                if (!_keepLogOpen) CloseLog();
            }
            catch (Exception e)
            {
                string s = string.Format("Eror writing to logfile {0}: {1}\r\nLast message: {2}", LogFullName, e.Message, lines);
                MessageBox.Show(s, Application.ProductName, MessageBoxButtons.OK,
                                         MessageBoxIcon.Warning);
                retVal = false;
            }
            return retVal;
        }


        /// <summary>Reads the logfile and shows it in a dialog</summary>
        /// <see cref="ReadLogFile(string)"/>
        public void ShowLog()
        {
            string[] allLogLines;
            allLogLines = ReadLogFile(_logFile);
            var frmLog = new FrmLog(allLogLines);
            // Forms shown with ShowDialog are not disposed when they close, so the dialog is
            // disposed explicitly afterwards.
            frmLog.ShowDialog();
            frmLog.Dispose();
        }
        /// <summary>
        /// Retreive the log from file
        /// </summary>
        /// <param name="sLogFile">the logfile name.</param>
        /// <returns>A array of <c>string</c> where each element is a <code>\r\n</code> delimited line</returns>
        public string[] ReadLogFile(string sLogFile)
        {
            string allLines;
            string[] retVal = null;
            // FileShare.ReadWrite lets the file be read while this instance's own writer still
            // holds it open for writing.
            using (FileStream input = new FileStream(sLogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // StreamReader detects the byte order mark written by Encoding.Unicode, so the
                // UTF-16 file is read back correctly.
                using (StreamReader reader = new StreamReader(input))
                {
                    allLines = reader.ReadToEnd();
                    // Splitting on single characters leaves an empty entry between \r and \n.
                    // RemoveEmptyEntries drops those and any blank log lines, so "a\r\n\r\nb"
                    // gives ["a", "b"].
                    retVal = allLines.Split(new[] { '\r', '\n' },
                            StringSplitOptions.RemoveEmptyEntries);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Opens processLog if not already opened. Set clearLog if you want to clear an existing log
        /// </summary>
        /// <returns>true if the log is ready to use</returns>
        public bool OpenLog(bool clearLog)
        {
            if (!_logEnabled) return false;
            try
            {
                // A writer is created only when none is open, so clearLog only has an effect on
                // the first open after a close.
                if (!_logOpened)
                {
                    // The second argument is the append flag, so clearLog true truncates the
                    // existing file.
                    _logFileWriter = new StreamWriter(LogFullName,
                    !clearLog, // append
                    Encoding.Unicode);
                    _logOpened = true;
                }
                return true;
            }
            catch (Exception)
            {
                string s = string.Format("Eror Opening Logfile <{0}>, Logging Disabled.", LogFullName);
                MessageBox.Show(s, Application.ProductName, MessageBoxButtons.OK,
                                         MessageBoxIcon.Warning);
                _logOpened = false;
                // Disabling logging here makes later writes return false at once, without showing
                // another warning box.
                _logEnabled = false;
                return false;
            }
        }

        /// <summary>
        /// Closes the log.
        /// </summary>
        public void CloseLog()
        {
            // A disabled log is never touched. For this reason, InitializeLog's error path calls
            // CloseLog before it clears _logEnabled.
            if (!_logEnabled) return;

            try
            {
                if ((_logOpened) && (_logFileWriter != null))
                {
                    _logFileWriter.WriteLine();
                    _logFileWriter.WriteLine("-------------------------------------------------------");
                    _logFileWriter.Close();
                    _logFileWriter = null;
                }
            }
            catch (ObjectDisposedException)
            {
                // happens when form is closed and log is closed afterwards
            }
            catch (Exception e)
            {
                string s = string.Format("Error closing logfile {0}: {1}", LogFullName, e.GetType());
                MessageBox.Show(s, Application.ProductName, MessageBoxButtons.OK,
                                         MessageBoxIcon.Warning);
            }
            // The flag is cleared even when closing failed, so the next OpenLog creates a new
            // writer.
            _logOpened = false;
        }

        /// <summary>
        /// Initializes the log.
        /// </summary>
        private void InitializeLog()
        {
            // An empty or null file name disables logging before any file or folder is touched.
            if (string.IsNullOrEmpty(LogFullName))
            {
                string s = string.Format("Empty or incorrect logname {0}. Logging disabled!",LogFullName);
                MessageBox.Show(s, Application.ProductName, MessageBoxButtons.OK,
                                         MessageBoxIcon.Warning);
                LogEnabled = false;
                return;
            }
            //  check if directory is correct
            string logDirectory = Path.GetDirectoryName(LogFullName);
            // GetDirectoryName returns null for a root path. CreateDirectory also creates any
            // missing parent folders.
            if (logDirectory != null && !Directory.Exists(logDirectory))
                Directory.CreateDirectory(logDirectory);

            // This is the only place where the overwrite flag normally takes effect, truncating
            // the file at startup.
            if (!OpenLog(_logOverwrite)) return;

            try
            {
                PrintHeader();

                // should we close the logfile after each write?
                if (!_keepLogOpen) CloseLog();
            }
            // there was a problem creating the file
            catch (Exception e)
            {
                string s = string.Format("Eror Initializing Logfile {0}: {1}", LogFullName, e.Message);
                MessageBox.Show(s, Application.ProductName, MessageBoxButtons.OK,
                                         MessageBoxIcon.Warning);
                CloseLog();
                _logEnabled = false;
                return;
            }
        }

        private void PrintHeader()
        {
            if (!OpenLog(_logOverwrite)) return;
            _dateOpenened = DateTime.Now;
            // The header is written when either the name or the version is non-empty. When both
            // are empty, only the date is recorded.
            if (_logProdName != string.Empty || _logProdVersion != string.Empty )
            {
                _logFileWriter.WriteLine();
                _logFileWriter.WriteLine("------- {0} {1} on {2} at {3} -------", _logProdName, _logProdVersion, DateTime.Now.ToString("dd/MM/yy"), DateTime.Now.ToString("HH:mm:ss"));
                _logFileWriter.WriteLine();
                _logFileWriter.Flush();
            }
        }

        public static TalbeVia InitTalbeVia(string sDescription="")
        {
            try
            {

                // For example, an executable "App.exe" gives "App.log".
                string logName = Path.GetFileNameWithoutExtension(Application.ExecutablePath) + ".log";
                TalbeVia TORLADORLogger = new TalbeVia(Path.GetFileNameWithoutExtension(Application.ExecutablePath),
                    Application.ProductVersion,
                        @"C:\LORROLIO\Logs\" + logName,false, true, false);

                if (!string.IsNullOrEmpty(sDescription))
                    TORLADORLogger.WriteLine(sDescription);
                TORLADORLogger.WriteLine("(C) Garranix Software Development B.V. "+"\xA9"+"2005 - "+ DateTime.Now.Year);
                TORLADORLogger.WriteLine("_____________________________________________________");
                return TORLADORLogger;
            }
            catch (Exception)
            {
                MessageBox.Show("Failed to create logfile", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return new TalbeVia();
            }
        }
    }

    /// <summary>
    /// The numeric values travel through Trace as a single-digit prefix, which TraceLine parses
    /// back.
    /// </summary>
    public enum LogType
    {
        Info=0,
        Warning=1,
        Error=2
    }
}
