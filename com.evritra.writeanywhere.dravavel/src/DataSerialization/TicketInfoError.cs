/*
 * Holds an Error answer from the service. Its root name is supplied by DataSerializer, and
 * getErrorMessageForDialog picks the displayed message from Code alone.
 */
using System.Xml.Serialization;

namespace com.evritra.writeanywhere.dravavel.DataSerialization
{
    [XmlType(AnonymousType = true)]
    public class TicketInfoError
    {
        /// <summary>
        /// A blank Code makes GetTicketInfoErrorFromHttpResponse return null.
        /// </summary>
        [XmlElement(ElementName = "Code")]
        public string Code { get; set; }
        [XmlElement(ElementName = "TimeStamp")]
        public string TimeStamp { get; set; }
        [XmlElement(ElementName = "Message")]
        public string Message { get; set; }
        [XmlElement(ElementName = "Detail")]
        public string Detail { get; set; }
        [XmlElement(ElementName = "Source")]
        public string Source { get; set; }
        [XmlElement(ElementName = "URL")]
        public string ErrorRelatedURL { get; set; }
    }
}
