/*
 * Declares conditions as single-bit int flags, so several can be packed into one value with
 * bitwise OR; Undefined, zero, means no bit is set.
 */
using System;

namespace Garranix.Tools
{
	/// <summary>
	/// For example, Not | Checked gives 1 + 128 = 129.
	/// </summary>
	[Flags]
	public enum Condition :int
	{
		 Undefined = 0
		,Not = 1
		,VersionIsOlder = 2
		,VersionIsNewer = 4
		,VersionMatch = 8
		,IsTerminalServer = 16
		,IsOSTerminalClient = 32
		,IsSlxTerminalClient = 64
		,Checked = 128
		,Hidden = 256
		,Disabled = 512
		,FoundOnSystem = 1024
		,FoundOnSystemByGUID = 2048
		,FoundOnSystemByReg = 4096
		,FoundOnSystemByPath = 8192
		,FoundOnSystemByProdName = 16384
		,Is64BitOS = 32768
		,Is32BitOS = 65536
		,Always = 131072
		,SystemNeedsSQL2008 = 262144
		,IsLORROLIOCloud = 1048576
		,NavScanRequired = 2097152
		,MobileScanRequired = 4194304
	};
}
