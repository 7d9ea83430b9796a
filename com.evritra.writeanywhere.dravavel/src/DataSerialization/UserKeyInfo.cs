/*
 * Wraps the oneuser elements of the user-info answer, each read directly under the userkeyinfo
 * root that DataSerializer supplies. The list starts empty.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;

namespace com.evritra.writeanywhere.dravavel.DataSerialization
{
    [XmlTypeAttribute(AnonymousType = true)]
    public class UserKeyInfo
    {
        [XmlElement("oneuser")]
        public List<OneUser> OneUsers { get; set; }

        public UserKeyInfo()
        {
            OneUsers = new List<OneUser>();
        }
    }
}
