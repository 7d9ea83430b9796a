/*
 * Holds one ticket from the ticket answer. GetDravaVelToken takes Value from the entry whose Name
 * is lpsust in any letter case.
 */
using System.Xml.Serialization;

namespace com.evritra.writeanywhere.dravavel.DataSerialization
{
    public class TicketInfo
    {
        [XmlElement(ElementName = "Realm")]
        public string Realm { get; set; }
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }
        [XmlElement(ElementName = "Value")]
        public string Value { get; set; }
        [XmlElement(ElementName = "TTL")]
        public string TTL { get; set; }
        /// <summary>
        /// The element read is verfied, spelled as here; the property name plays no part in
        /// matching.
        /// </summary>
        [XmlElement(ElementName = "verfied")]
        public byte verified { get; set; }
    }
}
