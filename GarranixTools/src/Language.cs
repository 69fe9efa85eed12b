/*
 * Pairs a numeric language id with display text, both stored as XML attributes. ToString returns
 * the text, so anything that displays the object shows that text.
 */
using System.Xml.Serialization;
using Garranix.Classes;


namespace Garranix.Tools
{
    [XmlRoot]
    public class Language
    {
        [XmlAttribute]
        public int Id { get; set; }

        [XmlAttribute]
        public string Text { get; set; }

        public Language()
        {
        }

        public Language(int nId, string sText)
        {
            Id = nId;
            Text = sText;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
