/*
 * Pairs a parsed version number with a DLL path, and turns a version string that won't parse into
 * a record whose fields are both null instead of throwing.
 */
using System;

namespace Garranix.Classes
{
    /// <summary>
    /// Contains info about the Asp.Net version installed
    /// </summary>
    public class AspNetVersion
    {
        public Version Version;
        public string DllFullPath;

        public AspNetVersion(Version version, string dllFullPath)
        {
            this.Version = version;
            this.DllFullPath = dllFullPath;
        }

        /// <summary>
        /// Any parse failure sets both fields to null, so callers test Version for null. For
        /// example, "4.0.30319" parses, while "abc" gives nulls.
        /// </summary>
        public AspNetVersion(string version, string dllFullPath)
        {
            try
            {
                this.Version = new Version(version);
                this.DllFullPath = dllFullPath;
            }
            catch (Exception)
            {
                this.Version = null;
                this.DllFullPath = null;
            }
        }
    }
}
