namespace Garranix.Classes
{
    /// <summary>
    /// Stored form is one digit for the log type followed by the message, e.g. Error with "x" gives
    /// "2x".
    /// </summary>
    class TraceLine
    {
        public LogType LogType;
        public string Message;

        public override string ToString()
        {
            return (int)LogType + Message;
        }

        public TraceLine(string sLine)
        {
            // Parsing expects that form; an empty line or a non-digit first character throws.
            char chType = sLine[0];
            Message = sLine.Substring(1);
            LogType = (LogType)int.Parse("" + chType);
        }

        public TraceLine(LogType logType, string sMessage)
        {
            LogType = logType;
            Message = sMessage;
        }
    }
}
