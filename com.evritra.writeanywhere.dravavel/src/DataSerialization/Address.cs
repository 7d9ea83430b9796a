/*
 * Maps one address entry of the user-info answer for XmlSerializer. It is filled only as an item
 * of OneUser.addresses, where each repeated addresses element becomes one Address.
 */
using System.Xml.Serialization;

using System.Xml;

namespace com.evritra.writeanywhere.dravavel.DataSerialization
{
    /// <summary>
    /// The oneaddr name applies only when an Address is deserialized as the root. As a list item,
    /// its element name comes from the attribute on OneUser.addresses.
    /// </summary>
    [XmlRoot(ElementName="oneaddr")]
    public class Address
    {
        [XmlElement(ElementName = "isdefault")]
        public byte isdefault { get; set; }
        [XmlElement(ElementName = "countryid")]
        public string countryid { get; set; }
        [XmlElement(ElementName = "countryname")]
        public string countryname { get; set; }
        [XmlElement(ElementName = "provinceid")]
        public string provinceid { get; set; }
        [XmlElement(ElementName = "provincename")]
        public string provincename { get; set; }
        [XmlElement(ElementName = "cityname")]
        public string cityname { get; set; }
        [XmlElement(ElementName = "street")]
        public string street { get; set; }
        [XmlElement(ElementName = "postcode")]
        public string postcode { get; set; }
        [XmlElement(ElementName = "addrid")]
        public string addrid { get; set; }

    } 
}
