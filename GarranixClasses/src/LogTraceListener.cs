using System;
using System.Diagnostics;
namespace Garranix.Classes
{
    /// <summary>
    /// Decodes the digit-plus-message trace format and forwards it to TalbeVia. Write and WriteLine
    /// behave the same, so nothing is buffered.
    /// </summary>
    public class LogTraceListener : TraceListener
    {
        private TalbeVia _log;

        public LogTraceListener()
        {
            // Throws so that every listener always has a log to write to.
            throw new NotSupportedException();
        }
        public LogTraceListener(TalbeVia theLog)
        {
            _log = theLog;
        }

        public override void Write(string sLine)
        {
            TraceLine line = new TraceLine(sLine);
            // Passed without arguments, so braces in the traced message are not treated as a
            // format.
            _log.WriteLine(line.LogType, line.Message);
        }

        public override void WriteLine(string sLine)
        {
            TraceLine line = new TraceLine(sLine);
            _log.WriteLine(line.LogType, line.Message);
        }
    }
}
