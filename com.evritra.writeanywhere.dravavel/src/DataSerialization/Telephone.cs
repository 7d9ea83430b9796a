/*
 * Maps one phone entry of the user-info answer. As an item of OneUser.tels it is read from each
 * tels element; onetel applies only when it is the root.
 */
using System.Xml.Serialization;

using System.Xml;

namespace com.evritra.writeanywhere.dravavel.DataSerialization
{
    [XmlRoot(ElementName="onetel")]
    public class Telephone
    {
        [XmlElement(ElementName = "istel")]
        public int istel { get; set; }
        [XmlElement(ElementName = "isdefault")]
        public byte isdefault { get; set; }
        [XmlElement(ElementName = "telnum")]
        public string telnum { get; set; }
        [XmlElement(ElementName = "telid")]
        public int telid { get; set; }
    } 
}
