/*
 * Reads an XML configuration file into objects: Load deserializes the root "configuration"
 * element, turning each "add" child of appSettings into a key/value item and each "add" child of
 * connectionStrings into a name/connection-string pair.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Garranix.Classes
{
    [XmlRoot("configuration")]
    public class Configuration
    {
        [XmlArray("appSettings"), XmlArrayItem("add")]
        public List<AppSettingsItem> AppSettings { get; set; }
        [XmlArray("connectionStrings"), XmlArrayItem("add")]
        public List<ConnectionStringItem> ConnectionStrings { get; set; }

        public static Configuration Load(string sFile)
        {
            // The share flags let the file be read while other processes hold it open for writing
            // or deletion.
            using (FileStream fs = File.Open(sFile, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete | FileShare.Write))
            {
                var serializer = new XmlSerializer(typeof(Configuration));
                return (Configuration)serializer.Deserialize(fs);
            }
        }
    }

    public class AppSettingsItem
    {
        [XmlAttribute("key")]
        public string Key { get; set; }
        [XmlAttribute("value")]
        public string Value { get; set; }
    }

    public class ConnectionStringItem
    {
        [XmlAttribute("name")]
        public string Name { get; set; }
        [XmlAttribute("connectionString")]
        public string ConnectionString { get; set; }
    }
} 
