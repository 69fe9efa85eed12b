/*
 * Describes, through XML-serialized settings, how to find one installed software package, and
 * records what a scan found. Refresh runs the checks in order. It looks for an MSI product by GUID
 * list, then by display name if no GUID matched, then checks a file path and a registry value, and
 * finally works out a version. The results live in the XmlIgnore properties and are cached, so
 * later Refresh calls return at once without scanning again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using Garranix.Classes;
using Microsoft.Win32;


namespace Garranix.Tools
{
    public class DetectSoftware
    {
        /// <summary>
        /// Set at the end of the first Refresh and never cleared in this class, so a scan happens
        /// at most once per instance.
        /// </summary>
        bool _scanCompleted;

        /// <summary>
        /// XmlIgnore properties hold scan results and are never written to or read from XML.
        /// </summary>
        [XmlIgnore]
        public bool FoundByMsiGuid { get; set; }

        [XmlIgnore]
        public bool FoundByMsiProdName { get; set; }

        [XmlIgnore]
        public bool FoundByReg { get; set; }

        [XmlIgnore]
        public bool FoundByPath { get; set; }

        [XmlIgnore]
        public TORLADORInstallInfo MsiPackage { get; set; }

        [XmlIgnore]
        public Version InstalledPackageVersion { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlElement]
        [DefaultValue("")]
        public string MsiProdName { get; set; }

        [XmlArray]
        [XmlArrayItem("GUID")]
        [DefaultValue("")]
        public List<string> MsiGUID { get; set; }

        [XmlElement]
        [DefaultValue("")]
        public string SearchPath { get; set; }

        [XmlElement]
        [DefaultValue(SearchRegRoot.None)]
        public SearchRegRoot SearchRegRoot { get; set; }

        [XmlElement]
        [DefaultValue("")]
        public string SearchRegKey { get; set; }

        [XmlElement]
        [DefaultValue("")]
        public string SearchRegName { get; set; }

        [XmlElement]
        [DefaultValue("")]
        public string SearchRegValue { get; set; }

        [XmlElement]
        [DefaultValue(false)]
        public bool Wow64 { get; set; }

        public DetectSoftware()
        {
            _scanCompleted = false;
            MsiGUID = new List<string>();
        }

        /// <summary>
        /// XmlSerializer calls this through its ShouldSerialize naming pattern. A null or empty
        /// GUID list is left out of the output.
        /// </summary>
        public bool ShouldSerializeMsiGUID()
        {
            return MsiGUID != null && MsiGUID.Count > 0;
        }

        public void Refresh()
        {
            if (_scanCompleted)
            {
                TheLog.WriteLine("\tAlready scanned, returning cached results");
                return;
            }

            // Variables such as %ProgramFiles% are expanded in place, so the property holds the
            // expanded path after the first scan.
            if (SearchPath != null)
                SearchPath = Environment.ExpandEnvironmentVariables(SearchPath);

            MsiPackage = Utils.FindPackageByMsiGUID(MsiGUID);
            FoundByMsiGuid = (MsiPackage != null);

            if (!FoundByMsiGuid)
                MsiPackage = Utils.FindPackageByMsiDisplayName(MsiProdName);

            // This is set from the same MsiPackage, so it is also true when the GUID lookup
            // already matched.
            FoundByMsiProdName = (MsiPackage != null);

            FoundByPath = Utils.CheckPackageByPath(SearchPath);
            FoundByReg = Utils.CheckPackageByReg(SearchRegRoot, SearchRegKey, SearchRegName, SearchRegValue, Wow64);

            InstalledPackageVersion = GetPackageVersion();

            // Any one detection method is enough to report the package as present.
            bool bFound = FoundByMsiProdName || FoundByMsiGuid || FoundByPath || FoundByReg;

            if (!bFound)
            {
                TheLog.WriteLine("\tNot Found on system");
            }
            else
            {
                TheLog.WriteLine("\tInstalled Version\t= {0}", InstalledPackageVersion);
                TheLog.WriteLine("\tFound on system");
            }

            _scanCompleted = true;

            TheLog.WriteLine();
        }

        /// <summary>
        /// Prefers the MSI record's version. Otherwise it reads the file version of SearchPath, but
        /// only when the path check passed and the path names a file rather than a folder.
        /// </summary>
        private Version GetPackageVersion()
        {
            try
            {
                if (MsiPackage != null)
                {
                    return MsiPackage.Version;
                }
                
                if (FoundByPath && File.Exists(SearchPath))
                {
                    FileVersionInfo info = FileVersionInfo.GetVersionInfo(SearchPath);

                    if (info.FileVersion != null)
                    {
                        // The Version constructor throws on text it cannot parse, and that lands
                        // in the catch below.
                        return new Version(info.FileVersion);
                    }
                }
            }
            catch (Exception e)
            {
                TheLog.WriteLine("GetPackageVersion failed: {0}", e.Message);
            }

            return new Version(0, 0, 0, 0);
        }
    }
}
