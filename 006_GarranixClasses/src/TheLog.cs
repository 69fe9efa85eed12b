using System.Diagnostics;

namespace Garranix.Classes
{
    /// <summary>
    /// Writes through System.Diagnostics.Trace, so output goes to whichever listeners are
    /// registered.
    /// </summary>
    static class TheLog
    {
        public static void WriteToConsole()
        {
            // Each call adds another console listener, so lines print once per call.
            Trace.Listeners.Add(new ConsoleTraceListener());
        }

        public static void WriteLine(LogType logType, string sMessage, params object[] params1)
        {
            // The message is formatted only when arguments are given, so literal braces in a plain
            // message do not throw.
            var trace = new TraceLine(logType, params1.Length > 0 ? string.Format(sMessage, params1) : sMessage).ToString();
            Trace.WriteLine(trace);
        }

        public static void WriteLine()
        {
            var trace = new TraceLine(LogType.Info, "").ToString();
            Trace.WriteLine(trace);
        }

        public static void WriteLine(string sMessage, params object[] params1)
        {
            var trace = new TraceLine(LogType.Info, params1.Length > 0 ? string.Format(sMessage, params1) : sMessage).ToString();
            Trace.WriteLine(trace);
        }
    }
}
