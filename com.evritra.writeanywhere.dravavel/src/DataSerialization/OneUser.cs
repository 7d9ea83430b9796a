/*
 * Holds one user record parsed from a oneuser element of the user-info answer. The list properties
 * take repeated addresses, tels and emails elements placed directly under oneuser, one element per
 * item, with no wrapping element. token and email have no XmlElement attribute, so they map to
 * elements of the same names.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using System.Xml;

namespace com.evritra.writeanywhere.dravavel.DataSerialization
{
    public class OneUser
    {
        [XmlElement(ElementName = "uid")]
        public long uid { get; set; }
        [XmlElement(ElementName = "lastname")]
        public string lastname { get; set; }
        [XmlElement(ElementName = "firstname")]
        public string firstname { get; set; }
        [XmlElement(ElementName = "middlename")]
        public string middlename { get; set; }
        [XmlElement(ElementName = "gender")]
        public string gender { get; set; }
        [XmlElement(ElementName = "agegroup")]
        public int agegroup { get; set; }
        [XmlElement(ElementName = "addresses")]
        public List<Address> addresses { get; set; }
        [XmlElement(ElementName = "tels")]
        public List<Telephone> tels { get; set; }
        [XmlElement(ElementName = "emails")]
        public List<Email> emails { get; set; }
        [XmlElement(ElementName = "birthyear")]
        public int birthyear { get; set; }
        [XmlElement(ElementName = "birthmonth")]
        public int birthmonth { get; set; }
        [XmlElement(ElementName = "birthday")]
        public int birthday { get; set; }
        [XmlElement(ElementName = "bloodtype")]
        public int bloodtype { get; set; }
        [XmlElement(ElementName = "version")]
        public int version { get; set; }

        //extra variable saved
        public string token { get; set; }
        //for post-login.
        public string email { get; set; }

        /// <summary>
        /// Starts each list empty so a user without addresses, tels or emails still has non-null
        /// lists.
        /// </summary>
        public OneUser()
        {
            this.addresses = new List<Address>();
            this.tels = new List<Telephone>();
            this.emails = new List<Email>();
        }
    }
}
