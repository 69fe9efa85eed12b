/*
 * Maps a numeric process exit code to a message and a package status, read and written as XML
 * attributes. ToString returns only the number.
 */
using System.Xml.Serialization;
using Garranix.Classes;


namespace Garranix.Tools
{
    [XmlRoot]
    public class ExitCode
    {
        [XmlAttribute] public int Id;
        [XmlAttribute] public string Message;
        [XmlAttribute] public PackageStatus Status;

        public ExitCode()
        {
        }

        public ExitCode(int nId, string sMessage, PackageStatus status)
        {
            Id = nId;
            Message = sMessage;
            Status = status;
        }

        public override string ToString()
        {
            return "" + Id;
        }
    }
}
