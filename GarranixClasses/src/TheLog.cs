/*
 * Carries a log type through System.Diagnostics.Trace as a one-digit prefix on the message text.
 * TheLog's WriteLine methods build a TraceLine and trace its ToString form, for example "2Disk
 * full" for an Error. Each registered listener parses the line back into a type and a message. The
 * console listener then prints "Error Disk full".
 */
using System;
using System.Diagnostics;
namespace Garranix.Classes
{
    class TraceLine
    {
        public LogType LogType;
        public string Message;

        public override string ToString()
        {
            // The enum's integer value is placed directly before the message with no separator,
            // which is the form the string-parsing constructor expects.
            return ((int)LogType) + (Message);
        }

        public TraceLine(string sLine)
        {
            // Only the first character is parsed, so LogType values must stay within 0-9. A line
            // that does not start with a digit, such as one traced by other code, is Info as it is.
            bool bTyped = !string.IsNullOrEmpty(sLine) && char.IsDigit(sLine[0]);
            Message = bTyped ? sLine.Substring(1) : sLine;
            LogType = bTyped ? (LogType)Int32.Parse("" + sLine[0]) : LogType.Info;
        }

        public TraceLine(LogType logType, string sMessage)
        {
            LogType = logType;
            Message = sMessage;
        }
    }
    public class ConsoleTraceListener2 : TraceListener
    {
        public ConsoleTraceListener2()
        {
        }

        public override void Write(string sLine)
        {
            TraceLine line = new TraceLine(sLine);
            Console.WriteLine(line.LogType.ToString() + " " + line.Message);
        }

        public override void WriteLine(string sLine)
        {
            TraceLine line = new TraceLine(sLine);
            Console.WriteLine(line.LogType.ToString() + " " + line.Message);
        }
    }

    public static class TheLog
    {

        public static void WriteToConsole()
        {
             // Each call adds another listener, so calling it twice prints every message twice.
             Trace.Listeners.Add(new ConsoleTraceListener2());
        }

        public static void WriteLine(LogType logType, string sMessage, params object[] params1)
        {
            // The message is formatted only when arguments are given, so text with literal braces
            // and no arguments is passed through unchanged.
            Trace.WriteLine(new TraceLine(logType, (params1.Length==0)?sMessage:String.Format( sMessage, params1 )).ToString());
        }
        public static void WriteLine()
        {
            Trace.WriteLine(new TraceLine(LogType.Info, "").ToString());
        }
        public static void WriteLine(string sMessage, params object[] params1)
        {
            Trace.WriteLine(new TraceLine(LogType.Info, (params1.Length == 0) ? sMessage : String.Format(sMessage, params1)).ToString());
        }
    }
}
