using System.Diagnostics;

namespace Garranix.Classes
{
	enum LogType
	{
		Info,
		Warning,
		Error
	}

	class TraceLine
	{
		public LogType LogType;
		public string Message;

		public override string ToString()
		{
			// Prefixes the numeric severity, so Warning "disk full" becomes "1disk full".
			return ((int)LogType)+Message;
		}

		public TraceLine(string sLine)
		{
			char chr = sLine[0];
			this.Message = sLine.Substring(1);
			// Reverses ToString: the first character must be a single digit naming the severity.
			// An empty line makes sLine[0] throw, and a non-digit makes int.Parse throw.
			this.LogType=(LogType)(int.Parse(""+chr));
		}

		public TraceLine(LogType logType, string sMessage)
		{
			LogType=logType;
			Message=sMessage;
		}
	}

	static class TheLog
	{
		static public void WriteToConsole()
		{
			// Each call adds another console listener, so every line is echoed once more.
			Trace.Listeners.Add(new ConsoleTraceListener());
		}

		static public void WriteLine(LogType logType, string sMessage, params object[] params1)
		{
			// With no arguments the message is not formatted, so literal braces in it are kept as
			// is.
			string sText = (new TraceLine(logType, params1.Length == 0 ? sMessage : string.Format(sMessage, params1))).ToString();
			Trace.WriteLine(sText);
		}

		static public void WriteLine()
		{
			Trace.WriteLine((new TraceLine(LogType.Info, "")).ToString());
		}

		static public void WriteLine(string sMessage,  params object[] params1)
		{
			string sText= (new TraceLine(LogType.Info, params1.Length == 0 ? sMessage : string.Format(sMessage, params1))).ToString();
			System.Diagnostics.Trace.WriteLine(sText);
		}
	}
}
