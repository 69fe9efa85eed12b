namespace Garranix.Classes {
	using System;
	using System.Management;

	public static class Functions {
		public static string GetString(this ManagementObject queryObj, string key) {
			try {
				object buffer = queryObj[key];
				return (string)buffer;
			} catch (Exception) {
				return "NOTDEFINED";
			}
		}

		public static int GetInt(this ManagementObject queryObj, string key) {
			try {
				object buffer = queryObj[key];
				// The boxed value must be exactly uint; null, another type or a missing property
				// throws, giving -1.
				return (int)(uint)buffer;
			} catch (Exception) {
				return -1;
			}
		}
		public static AdvBool GetBool(this ManagementObject queryObj, string key) {
			try {
				object buffer = queryObj[key];
				return (AdvBool)(int)(uint)buffer;
			} catch (Exception) {
				return AdvBool.Not_Supported;
			}
		}
	}
}
