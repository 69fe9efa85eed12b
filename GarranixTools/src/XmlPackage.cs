using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Garranix.Tools
{
    /// <summary>
    /// A package that will be installed. A OneFile package can return more than one Package.
    /// </summary>
    [XmlRoot]
    public class XmlPackage
    {
        /// <summary>
        /// Name of the package.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }
        /// <summary>
        /// The group of this package.
        /// </summary>
        [XmlAttribute,DefaultValue("")]
        public string Group { get; set; }
        /// <summary>
        /// Process action that should be executed (Install or Uninstall).
        /// </summary>
        [XmlAttribute(), DefaultValue(ProcessAction.Install)]
        public ProcessAction ProcessAction { get; set; }
        /// <summary>
        /// Full path to the executable to start. Can be a .exe or a .msi. Leave empty, if nothing should be started.
        /// </summary>
        [XmlElement, DefaultValue("")]
        public string StartupExeName { get; set; }
        /// <summary>
        /// Parameters given to the start up program.
        /// </summary>
        [XmlElement, DefaultValue("")]
        public string StartupExeParams { get; set; }
        /// <summary>
        /// Full path to the settings/registry file.
        /// </summary>
        [XmlElement("Path")]
        public string ConfigSourcePath { get; set; }
        /// <summary>
        /// Version of the package.
        /// </summary>
        [XmlElement,DefaultValue("")]
        public string PackageVersion { get; set; }
        /// <summary>
        /// Target of the copy operation.
        /// </summary>
        [XmlElement,DefaultValue("")]
        public string CopyTarget { get; set; }
        /// <summary>
        /// Actions that should be executed for the Package.
        /// </summary>
        [XmlArray, XmlArrayItem("Action")]
        public List<PackageAction> PackageActions { get; set; }
        /// <summary>
        /// MB required on the harddisk that the software can be installed.
        /// </summary>
        [XmlElement, DefaultValue(0)]
        public double DiskSpaceRequired { get; set; }
        /// <summary>
        /// Tooltip-Text.
        /// </summary>
        [XmlArray, XmlArrayItem("Language")]
        public List<Language> TooltipText { get; set; }
        /// <summary>
        /// Info-Text.
        /// </summary>
        [XmlArray, XmlArrayItem("Language")]
        public List<Language> InstallText { get; set; }

        [XmlArray, XmlArrayItem("ExitCode")]
        public  List<ExitCode> ExitCodes {get;set;}
        /// <summary>
        /// Package that should be installed before this one.
        /// </summary>
        [XmlArray, XmlArrayItem("Package")]
        public List<String> DependendPackages { get; set; }

        /// <summary>
        /// Starts the text, dependency and exit code lists empty, so a package read from XML
        /// without those elements has empty lists instead of null. PackageActions is not set here
        /// and stays null unless the XML has it.
        /// </summary>
        public XmlPackage()
        {
            TooltipText = new List<Language>();
            InstallText = new List<Language>();
            DependendPackages = new List<String>();
            ExitCodes = new List<ExitCode>(); 
        }

        /// <summary>
        /// XmlSerializer finds this method by the name ShouldSerialize plus the property name;
        /// renaming the property needs this renamed too. False leaves the element out, so an empty
        /// list writes nothing.
        /// </summary>
        public bool ShouldSerializeDependendPackages()
        {
            return DependendPackages != null && DependendPackages.Count > 0;
        }

        public bool ShouldSerializeExitCodes()
        {
            return ExitCodes != null && ExitCodes.Count > 0;
        }

        /// <summary>
        /// Lists and displays show the package by Name, which is null when the XML has no Name
        /// attribute.
        /// </summary>
        public override String ToString()
        {
            return Name;
        }

        /// <summary>
        /// The root element must be named XmlPackage, since XmlRoot gives no other name. Malformed
        /// XML throws InvalidOperationException. The caller keeps the stream and must close it.
        /// </summary>
        public static XmlPackage Load(System.IO.Stream stream)
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(XmlPackage));

            return ((XmlPackage)serializer.Deserialize(stream));
        }
        /// <summary>
        /// FileMode.Open throws if the file does not exist. The file is opened read-only and closed
        /// even when deserializing fails.
        /// </summary>
        public static XmlPackage Load(string sFileName)
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(XmlPackage));

            using (System.IO.Stream stream = new System.IO.FileStream(sFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                return ((XmlPackage)serializer.Deserialize(stream));
            }
        }

    }
}
