/*
 * Defines one XML-serialized step for a package: an action, the condition under which it runs, and
 * a parameter string. These default to no action, always, and empty.
 */
using System.Xml.Serialization;

namespace Garranix.Tools
{
    [XmlRoot]
    public class PackageAction
    {
        [XmlAttribute]
        public Action Action { get; set; }

        [XmlAttribute]
        public Condition Condition { get; set; }

        [XmlAttribute]
        public string Param { get; set; }

        public PackageAction()
        {
            Action = Action.None;
            Condition = Condition.Always;
            Param = "";
        }
    }
}
