#region Using Directives

using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

#endregion

namespace Garranix.Tools
{
    [XmlRoot]
    public class XmlPackages
    {
        #region Constructors
        /// <summary>
        /// XmlSerializer runs this constructor before it reads, so a manifest that lacks a section
        /// still loads with an empty list rather than null. Configuration and Prerequisites stay
        /// null when they are absent.
        /// </summary>
        public XmlPackages()
        {
            Text = new List<Lang>();
            LockedFiles = new List<string>();
            Packages = new List<XmlPackage>();
            this.PasswordCheck = new PasswordCheck();
            this.DetectSoftware = new List<DetectSoftware>();
        }
        #endregion

        [XmlElement]
        public Configuration Configuration { get; set; }

        [XmlArray("Text")]
        [XmlArrayItem("Language")]
        public List<Lang> Text { get; set; }

        [XmlArray]
        [XmlArrayItem("File")]
        [DefaultValue(new string[] { })]
        public List<string> LockedFiles { get; set; }

        [XmlElement]
        public Prerequisites Prerequisites { get; set; }

        [XmlElement]
        public PasswordCheck PasswordCheck { get; set; }

        [XmlArray]
        public List<XmlPackage> Packages { get; set; }

        [XmlArray("Software")]
        [XmlArrayItem("DetectSoftware")]
        public List<DetectSoftware> DetectSoftware { get; set; }

        /// <summary>
        /// XmlSerializer finds this method by name and calls it before writing PasswordCheck. The
        /// constructor always creates a PasswordCheck, so without this check an empty element would
        /// be saved. The element is written only when there is at least one condition.
        /// </summary>
        public bool ShouldSerializePasswordCheck()
        {
            return PasswordCheck != null &&
                   PasswordCheck.Condition != null &&
                   PasswordCheck.Condition.Count > 0;
        }

        /// <summary>
        /// This leaves out the LockedFiles element when the list is null or empty, so a manifest
        /// with no locked files has no empty &lt;LockedFiles/&gt;.
        /// </summary>
        public bool ShouldSerializeLockedFiles() { return LockedFiles != null && LockedFiles.Count > 0; }

        #region Static Methods

        /// <summary>
        /// Loads the specified packages from the XML file specified.
        /// </summary>
        /// <param name="sFileName">Full name of the packages file to be loaded.</param>
        /// <returns>The deserialized packages as a <see cref="XmlPackages"/> object.</returns>
        public static XmlPackages Load(string sFileName)
        {
            XmlSerializer xs = new XmlSerializer(typeof(XmlPackages));
            Stream fs = new FileStream(sFileName, FileMode.Open, FileAccess.Read);
            // The finally block releases the file even when Deserialize throws on malformed XML.
            try
            {
                return (XmlPackages)xs.Deserialize(fs);
            }
            finally
            {
                fs.Close();
                fs.Dispose();
            }
        }

        /// <summary>
        /// Loads the specified packages from the stream supplied.
        /// </summary>
        /// <param name="stream">The <see cref="Stream"/> to load the data from.</param>
        /// <returns>The deserialized packages as a <see cref="XmlPackages"/> object.</returns>
        public static XmlPackages Load(Stream stream)
        {
            XmlSerializer xs = new XmlSerializer(typeof(XmlPackages));
            // The caller owns the stream, which is left open.
            return (XmlPackages)xs.Deserialize(stream);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Saves the packages to the stream supplied.
        /// </summary>
        /// <param name="stream">The <see cref="Stream"/> to save the packages to.</param>
        public void Save(Stream stream)
        {
            XmlSerializer xs = new XmlSerializer(typeof(XmlPackages));
            xs.Serialize(stream, this);
        }

        /// <summary>
        /// Saves this instance of the packages to a string and returns it.
        /// </summary>
        /// <returns>A string representation of the packages file as XML.</returns>
        public string Save()
        {
            StringBuilder sb = new StringBuilder();

            // A StringWriter reports UTF-16, so the XML declaration in the returned string says
            // encoding="utf-16".
            using (StringWriter sw = new StringWriter(sb))
            {
                XmlSerializer xs = new XmlSerializer(typeof(XmlPackages));
                xs.Serialize(sw, this);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds the working set of packages from this manifest. The sections are shared with
        /// this object, and every XmlPackage gets a TorladorPackage with its fields copied and
        /// Base pointing back at it. Base of the result is this object, so saving the result writes
        /// the manifest as it was read, not the paths the packages change while they run.
        /// </summary>
        /// <returns>A <see cref="TorladorPackages"/> with one <see cref="TorladorPackage"/> per package.</returns>
        public TorladorPackages ToTorladorPackages()
        {
            TorladorPackages result = new TorladorPackages();

            result.Configuration = Configuration;
            result.Text = Text;
            result.LockedFiles = LockedFiles;
            result.Prerequisites = Prerequisites;
            result.PasswordCheck = PasswordCheck;
            result.DetectSoftware = DetectSoftware;
            result.Packages = new List<TorladorPackage>();

            if (Packages != null)
            {
                foreach (XmlPackage xmlPackage in Packages)
                {
                    TorladorPackage package = new TorladorPackage(result);

                    package.Name = xmlPackage.Name;
                    package.Group = xmlPackage.Group;
                    package.ProcessAction = xmlPackage.ProcessAction;
                    package.StartupExeName = xmlPackage.StartupExeName;
                    package.StartupExeParams = xmlPackage.StartupExeParams;
                    package.ConfigSourcePath = xmlPackage.ConfigSourcePath;
                    package.PackageVersion = xmlPackage.PackageVersion;
                    package.CopyTarget = xmlPackage.CopyTarget;
                    package.DiskSpaceRequired = xmlPackage.DiskSpaceRequired;

                    // The lists are copied, so the package never changes the lists of Base. A
                    // package without PackageActions in the XML gets an empty list, since the
                    // checks walk that list without a null test.
                    package.PackageActions = xmlPackage.PackageActions != null
                                                 ? new List<PackageAction>(xmlPackage.PackageActions)
                                                 : new List<PackageAction>();
                    if (xmlPackage.TooltipText != null)
                        package.TooltipText.AddRange(xmlPackage.TooltipText);
                    if (xmlPackage.InstallText != null)
                        package.InstallText.AddRange(xmlPackage.InstallText);
                    if (xmlPackage.ExitCodes != null)
                        package.ExitCodes.AddRange(xmlPackage.ExitCodes);
                    if (xmlPackage.DependendPackages != null)
                        package.DependendPackages.AddRange(xmlPackage.DependendPackages);

                    package.Base = xmlPackage;

                    result.Packages.Add(package);
                }
            }

            result.Base = this;
            return result;
        }

        #endregion
    }
}
