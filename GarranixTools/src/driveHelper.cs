/*
 * Numeric enums for resource scope, type and display type sit outside any namespace, while logon
 * type and provider values sit inside Garranix.Tools.
 */
using System.IO;

public enum ResourceScope
{
	/// <summary>
	/// Since Connected is 1, the implicit values run GlobalNetwork 2, Remembered 3, Recent 4 and
	/// Context 5.
	/// </summary>
	Connected = 1,
	GlobalNetwork,
	Remembered,
	Recent,
	Context
};

public enum ResourceType
{
	Any = 0,
	Disk = 1,
	Print = 2,
	Reserved = 8,
}

public enum ResourceDisplayType
{
	Generic = 0x0,
	Domain = 0x01,
	Server = 0x02,
	Share = 0x03,
	File = 0x04,
	Group = 0x05,
	Network = 0x06,
	Root = 0x07,
	Shareadmin = 0x08,
	Directory = 0x09,
	Tree = 0x0a,
	Ndscontainer = 0x0b
}

namespace Garranix.Tools
{
	public enum LogonType : int
	{
		Interactive = 2,
		Network = 3
	}

	public enum LogonProvider : int
	{
		Default = 0,
		WinNt35 = 1,
		WinNt40 = 2,
		WinNt50 = 3
	}
}
