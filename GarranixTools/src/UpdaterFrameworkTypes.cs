/*
 * Defines the XML-serializable settings for an install/update run. Configuration holds reboot,
 * help-file and cleanup options. Lang holds one language's user-facing texts. Prerequisites holds
 * on/off flags for runtime components, and PasswordCheck pairs a password with conditions built
 * from MSI, file-path and registry lookups. Each class is shaped for XmlSerializer: property names
 * become element or attribute names, and each class keeps a public parameterless constructor. A
 * DefaultValue attribute makes the serializer omit a member equal to its default, and Lang also
 * copies those defaults into itself when constructed.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Garranix.Tools
{
    /// <summary>
    /// With no name given, the root element is &lt;Configuration&gt;. The properties are plain
    /// holders with no validation, and any bool whose element is absent from the file stays false.
    /// </summary>
    [XmlRoot]
    public class Configuration
    {
        [XmlElement]
        public Int32 Version { get; set; }
        [XmlElement]
        public bool RebootAfterInstall { get; set; }
        [XmlElement]
        public bool AllowRequisitesReboot { get; set; }
        [XmlElement]
        public bool RebootBeforeInstall { get; set; }
        [XmlElement]
        public bool AllowImmediateReboots { get; set; }
        [XmlElement]
        public String HelpFile { get; set; }
        [XmlElement]
        public String Documents { get; set; }
        /// <summary>
        /// When DefaultLanguage equals -1, XmlSerializer leaves this element out. Nothing in this
        /// class assigns -1, so a new instance starts at 0 and writes
        /// &lt;DefaultLanguage&gt;0&lt;/DefaultLanguage&gt;.
        /// </summary>
        [XmlElement]
        [DefaultValue(-1)]
        public int DefaultLanguage { get; set; }
        [XmlElement]
        public bool AllowAutoReboot { get; set; }
        [XmlElement]
        public bool CleanUpAfterInstall { get; set; }
        
    }

    /// <summary>
    /// Every string has a DefaultValue fallback text, so a language file only needs the entries it
    /// changes.
    /// </summary>
    [XmlRoot]
    public class Lang
    {
        /// <summary>
        /// Id and Name are attributes of &lt;Lang&gt; and the remaining texts are child elements.
        /// When a value matches its default (Id 1033, Name "English"), it is not written out.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(1033)]
        public int Id { get; set; }
        [XmlAttribute]
        [DefaultValue("English")]
        public String Name { get; set; }
        [XmlElement]
        [DefaultValue("Title not set.")]
        public String Title { get; set; }
        [XmlElement]
        [DefaultValue("Definition not defined.")]
        public String Explanation { get; set; }
        [XmlElement]
        [DefaultValue("Language")]
        public String Language { get; set; }
        [XmlElement]
        [DefaultValue("Programs")]
        public string Packages { get; set; }
        [XmlElement]
        [DefaultValue("Help")]
        public String Help { get; set; }
        [XmlElement]
        [DefaultValue("Documents")]
        public String Docs { get; set; }
        [XmlElement]
        [DefaultValue("Start")]
        public String Start { get; set; }
        [XmlElement]
        [DefaultValue("Close")]
        public String Close { get; set; }
        [XmlElement]
        [DefaultValue("Cancel")]
        public String Cancel { get; set; }
        [XmlElement]
        [DefaultValue("Ok")]
        public String Ok { get; set; }
        [XmlElement]
        [DefaultValue("Error")]
        public String Error { get; set; }
        [XmlElement]
        [DefaultValue("Warning")]
        public String Warning { get; set; }
        [XmlElement]
        [DefaultValue("Login")]
        public string Login { get; set; }
        [XmlElement]
        [DefaultValue("Username")]
        public string UserName { get; set; }
        [XmlElement]
        [DefaultValue("Password")]
        public string Password { get; set; }
        [XmlElement]
        [DefaultValue("Logon credentials")]
        public string EnterPasswordDialog { get; set; }
        [XmlElement]
        [DefaultValue("Waiting for system to finish booting. Please wait...")]
        public string Wait4System { get; set; }
        [XmlElement]
        [DefaultValue("Some files are still in use. Reboot the system first please!")]
        public string Lockedfiles { get; set; }
        [XmlElement]
        [DefaultValue("Are you sure you want to start installing/updating?")]
        public string Confirmstart { get; set; }
        [XmlElement]
        [DefaultValue("Finished installing/updating programs.")]
        public string Finished { get; set; }
        [XmlElement]
        [DefaultValue("Finished installing/updating programs. This system will reboot!")]
        public string Finishedreboot { get; set; }
        [XmlElement]
        [DefaultValue("Installation failed!")]
        public string FinishedWithErrors { get; set; }
        [XmlElement]
        [DefaultValue("The system is rebooting in 15 seconds!")]
        public string RebootCooldown { get; set; }
        [XmlElement]
        [DefaultValue("An intermediate reboot is required. The process will resume when you login again.")]
        public string Finishedpackagereboot { get; set; }
        [XmlElement]
        [DefaultValue("The update process generated warnings. Please contact Support and let them look into this!")]
        public string Warnings { get; set; }
        [XmlElement]
        [DefaultValue("Installing Visual C++ Redistributable 2005 SP1 (32bit)")]
        public string VC2005X86InstallMessage { get; set; }
        [XmlElement]
        [DefaultValue("Installing Visual C++ Redistributable 2008 SP1 (32bit)")]
        public string VC2008X86InstallMessage { get; set; }
        [XmlElement]
        [DefaultValue("Installing Visual C++ Redistributable 2010 (32bit)")]
        public string VC2010X86InstallMessage { get; set; }
        [XmlElement]
        [DefaultValue("Installing Visual C++ Redistributable SP1 2005 (64bit)")]
        public string VC2005X64InstallMessage { get; set; }
        [XmlElement]
        [DefaultValue("Installing Visual C++ Redistributable 2008 SP1 (64bit)")]
        public string VC2008X64InstallMessage { get; set; }
        [XmlElement]
        [DefaultValue("Installing Visual C++ Redistributable 2010 (64bit)")]
        public string VC2010X64InstallMessage { get; set; }
        [XmlElement]
        [DefaultValue("Installing the .Net Framework 3.5 SP1")]
        public string DotNet35Sp1InstallMessage { get; set; }
        [XmlElement]
        [DefaultValue("Installing the .Net Framework 4.0")]
        public string DotNet40InstallMessage { get; set; }
        [XmlElement]
        [DefaultValue("Installing/Updating Windows Installer 4.5")]
        public string WindowsInstallerInstallMessage { get; set; }
        [XmlElement]
        [DefaultValue("Settings folder and registry security...")]
        public string ACAFRSInstallMessage { get; set; }
        [XmlElement]
        [DefaultValue("Not enough disk space available...")]
        public string NotEnoughDiskSpaceMessage { get; set; }
        [XmlElement]
        [DefaultValue("Do you want to enable automatic logon during the installation?")]
        public string AllowAutoReboot { get; set; }
        [XmlElement]
        [DefaultValue("Verifying login failed. Please verify user name and password and try again.")]
        public string RetryAuthentication { get; set; }
        [XmlElement]
        [DefaultValue("Copying installation...")]
        public string CopyingFiles { get; set; }

        /// <summary>
        /// XmlSerializer runs this constructor before assigning the members it finds in the XML. As
        /// a result, any element missing from the file keeps its default text. Example:
        /// &lt;Lang&gt;&lt;Title&gt;Setup&lt;/Title&gt;&lt;/Lang&gt; yields Title "Setup", Start
        /// "Start" and Id 1033.
        /// </summary>
        public Lang()
        {
            this.LoadDefaults();
        }
        /// <summary>
        /// Walks the public properties by reflection and assigns each one the value of its
        /// DefaultValue attribute. Calling it on a populated instance therefore overwrites every
        /// such property, including Id and Name.
        /// </summary>
        public void LoadDefaults()
        {
            DefaultValueAttribute defaultValueAttr;
            foreach (var pi in this.GetType().GetProperties())
            {
                foreach (var attr in pi.GetCustomAttributes(true))
                {
                    if (attr is DefaultValueAttribute)
                    {
                        defaultValueAttr = (DefaultValueAttribute)attr;
                        // Any exception from an assignment is swallowed, so that property simply
                        // keeps its previous value and the loop carries on.
                        try
                        {
                            // No Lang property is an array, so for this class only the else branch
                            // runs.
                            if ( pi.PropertyType.IsArray )
                            {
                                pi.SetValue(this, null, (Object[])defaultValueAttr.Value);
                            }
                            else
                            {
                                pi.SetValue(this, defaultValueAttr.Value, null);
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }
        }

        /// <summary>
        /// This overload does not call LoadDefaults. Every text other than Name stays null, and Id
        /// is the given value rather than 1033.
        /// </summary>
        public Lang(int nId, String sName)
        {
            this.Id = nId;
            this.Name = sName;
        }
        /// <summary>
        /// Anything that formats a Lang through ToString shows its Name. The result is null when
        /// Name is null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// All flags default to false. No constructor here sets any of them, so an element absent from
    /// the file means the component is not selected.
    /// </summary>
    [XmlRoot]
    public class Prerequisites
    {
        [XmlElement]
        public Boolean SupportAccount { get; set; }
        [XmlElement]
        public Boolean VCRedist2005_X86 { get; set; }
        [XmlElement]
        public Boolean VCRedist2008_X86 { get; set; }
        [XmlElement]
        public Boolean VCRedist2010_X86 { get; set; }
        [XmlElement]
        public Boolean VCRedist2005_X64 { get; set; }
        [XmlElement]
        public Boolean VCRedist2008_X64 { get; set; }
        [XmlElement]
        public Boolean VCRedist2010_X64 { get; set; }
        [XmlElement]
        public Boolean WindowsInstaller45 { get; set; }
        [XmlElement]
        public Boolean ForceVCRedistReinstall { get; set; }
        [XmlElement]
        public bool DotNet35SP1 { get; set; }
        /// <summary>
        /// A false value matches the default, so this element is written only when the flag is
        /// true.
        /// </summary>
        [XmlElement]
        [DefaultValue(false)]
        public Boolean SetFolderRegistrySecurity { get; set; }
    }
    
    [XmlRoot]
    public class PasswordCheck
    {
        [XmlElement]
        public string Password { get; set; }

        /// <summary>
        /// Because the list is marked XmlElement, each item is written as a repeated
        /// &lt;Condition&gt; element directly under &lt;PasswordCheck&gt;, with no wrapping
        /// element.
        /// </summary>
        [TypeConverter(typeof(PasswordCheckCondition))]
        [XmlElement]
        public List<PasswordCheckCondition> Condition { get; set; }

        /// <summary>
        /// Creating the list here keeps Condition non-null, both on a new instance and after
        /// deserializing a file with no &lt;Condition&gt; elements.
        /// </summary>
        public PasswordCheck()
        {
            this.Condition = new List<PasswordCheckCondition>();
        }
    }

    [XmlRoot]
    public class PasswordCheckCondition
    {
        /// <summary>
        /// The list is written as &lt;Actions&gt; with one &lt;Action&gt; child per entry. The
        /// constructor does not create this list, so it is null on a new instance.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("Action")]
        public List<PackageAction> Actions { get; set; }
        /// <summary>
        /// The empty-string defaults on this and the search properties mean an empty value produces
        /// no element.
        /// </summary>
        [XmlElement]
        [DefaultValue("")]
        public string MsiProdName { get; set; }
        /// <summary>
        /// GUIDs are nested as &lt;MsiGUID&gt;&lt;GUID&gt;…&lt;/GUID&gt;&lt;/MsiGUID&gt;. Whether
        /// the block is written at all is decided by ShouldSerializeMsiGUID.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("GUID")]
        [DefaultValue((string)null)]
        public List<String> MsiGUID { get; set; }
        [XmlElement]
        [DefaultValue("")]
        public string SearchPath { get; set; }
        [XmlElement]
        [DefaultValue(false)]
        public bool Wow64 { get; set; }
        /// <summary>
        /// The element is left out when the value is SearchRegRoot.None.
        /// </summary>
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

        /// <summary>
        /// XmlSerializer finds this method by its ShouldSerialize-plus-property-name pattern and
        /// skips MsiGUID when it returns false. A null or empty list gives false, so no empty
        /// &lt;MsiGUID/&gt; is written; a list holding one GUID gives true.
        /// </summary>
        public bool ShouldSerializeMsiGUID() {
            return this.MsiGUID != null &&  this.MsiGUID.Count>0;
        }
        /// <summary>
        /// The GUID list starts empty rather than null, so callers can add to it directly and
        /// ShouldSerializeMsiGUID returns false until they do.
        /// </summary>
        public PasswordCheckCondition()
        {
            this.MsiGUID = new List<string>();
        }
    }
}
