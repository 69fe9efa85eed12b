/*
 * Holds a version with a service pack number and an edition; ToString gives e.g. "4.0 SP0 " with a
 * trailing space when Edition is empty.
 */
namespace Garranix.Classes {
	using System;

	public class NetVersion {
		public Version Version;
		public int SP;
		public string Edition;
		public NetVersion(Version version, int nSp = 0, string sEdition = "") {
			Version = version;
			SP = nSp;
			Edition = sEdition;
		}
		override public string ToString() {
			return Version + " SP" + SP + " " + Edition;
		}
	}


}
