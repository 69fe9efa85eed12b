using System.Diagnostics;

namespace Garranix.Classes
{
    /// <summary>
    /// Serialized form is the numeric severity digit followed directly by the text, e.g. Warning
    /// "low stock" becomes "1low stock".
    /// </summary>
    internal class TraceLine
    {
        public LogType LogType;
        public string Message;

        public override string ToString()
        {
            return (int)LogType + Message;
        }

        /// <summary>
        /// Parses that form back; an empty line throws, and only the first character is read as the
        /// severity, so this relies on LogType values staying single digits.
        /// </summary>
        public TraceLine(string sLine)
        {
            var logType = sLine[0];
            Message = sLine.Substring(1);
            LogType = (LogType)int.Parse("" + logType);
        }

        public TraceLine(LogType logType, string sMessage)
        {
            LogType = logType;
            Message = sMessage;
        }
    }

    enum LogType
    {
        Info,
        Warning,
        Error
    }

    internal static class TheLog
    {
        public static void WriteToConsole()
        {
            Trace.Listeners.Add(new ConsoleTraceListener());
        }

        public static void WriteLine(LogType logType, string sMessage, params object[] params1)
        {
            // Formatting is skipped with no arguments, so braces in plain messages pass through
            // literally.
            var line = new TraceLine(logType, params1.Length == 0 ? sMessage : string.Format(sMessage, params1));

            Trace.WriteLine(line.ToString());
        }

        public static void WriteLine()
        {
            Trace.WriteLine(new TraceLine(LogType.Info, "").ToString());
        }

        public static void WriteLine(string sMessage, params object[] params1)
        {
            var line = new TraceLine(LogType.Info, params1.Length == 0 ? sMessage : string.Format(sMessage, params1));
            Trace.WriteLine(line.ToString());
        }
    }
}
