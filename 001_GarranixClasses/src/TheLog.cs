using System.Diagnostics;

namespace Garranix.Classes
{
    class TraceLine
    {
        public LogType LogType;
        public string Message;

        public override string ToString()
        {
            // Serialises as a single digit for the type followed by the message, for example 2 and
            // "Failed" give "2Failed". The constructor below reads it back.
            return ((int) LogType).ToString() + Message;
        }

        public TraceLine(string sLine)
        {
            // Expects a non-empty line whose first character is a digit; anything else throws.
            char chr = sLine[0];
            Message = sLine.Substring(1);
            LogType = (LogType) int.Parse(chr.ToString());
        }

        public TraceLine(LogType logType, string sMessage)
        {
            LogType = logType;
            Message = sMessage;
        }
    }

    internal static class TheLog
    {
        public static void WriteToConsole()
        {
            Trace.Listeners.Add(new ConsoleTraceListener());
        }

        public static void WriteLine(LogType logType, string sMessage, params object[] params1)
        {
            TraceLine logLine;
            // Formats only when arguments are given, so messages that contain literal braces still
            // log without them.
            int len = params1.Length;
            if (len == 0)
                logLine = new TraceLine(logType, sMessage);
            else
                logLine = new TraceLine(logType, string.Format(sMessage, params1));

            string str = logLine.ToString();
            Trace.WriteLine(str);
        }

        public static void WriteLine()
        {
            TraceLine line = new TraceLine(LogType.Info, "");
            Trace.WriteLine(line.ToString());
        }

        public static void WriteLine(string sMessage, params object[] params1)
        {
            TraceLine logLine;
            int len = params1.Length;
            if (len == 0)
                logLine = new TraceLine(LogType.Info, sMessage);
            else
                logLine = new TraceLine(LogType.Info, string.Format(sMessage, params1));

            string str = logLine.ToString();
            Trace.WriteLine(str);
        }
    }
}
