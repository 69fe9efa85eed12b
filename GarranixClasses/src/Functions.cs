/*
 * Extension helpers read one WMI property as a string, int or AdvBool, returning a sentinel
 * ("NOTDEFINED", -1, Not_Supported) whenever the lookup or the cast throws; a null string property
 * comes back as null.
 */
namespace Garranix.Classes {
	using System;
	using System.Management;

	public static class Functions {
		public static string GetString(this ManagementObject queryObj, string key) {
			try {
				return (string)queryObj[key];
			} catch (Exception) {
				return "NOTDEFINED";
			}
		}

		public static int GetInt(this ManagementObject queryObj, string key) {
			try {
				// The value is unboxed as uint first, and values above int.MaxValue wrap negative
				// in the default unchecked context.
				return (int)(uint)queryObj[key];
			} catch (Exception) {
				return -1;
			}
		}
		public static AdvBool GetBool(this ManagementObject queryObj, string key) {
			try {
				return (AdvBool)(int)(uint)queryObj[key];
			} catch (Exception) {
				return AdvBool.Not_Supported;
			}
		}
	}
}
