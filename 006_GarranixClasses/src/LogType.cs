namespace Garranix.Classes
{
    /// <summary>
    /// Values stay single digits so they fit the one-character prefix of TraceLine.
    /// </summary>
    enum LogType
    {
        Info = 0,
        Warning = 1,
        Error = 2
    }
}
