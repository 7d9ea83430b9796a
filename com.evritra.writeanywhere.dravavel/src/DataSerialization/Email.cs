/*
 * Maps one e-mail entry of the user-info answer. As an item of OneUser.emails it is read from each
 * emails element, not from oneemail.
 */
using System.Xml.Serialization;

using System.Xml;

namespace com.evritra.writeanywhere.dravavel.DataSerialization
{
    [XmlRoot(ElementName="oneemail")]
    public class Email
    {
        [XmlElement(ElementName = "email")]
        public string email { get; set; }
        [XmlElement(ElementName = "isdefault")]
        public byte isdefault { get; set; }
        [XmlElement(ElementName = "emailid")]
        public int emailid { get; set; }
    } 
}
