/*
 * Wraps the TicketInfo elements of the ticket answer; DataSerializer supplies the TicketInfos root
 * name.
 */
#pragma warning disable 1591

namespace com.evritra.writeanywhere.dravavel.DataSerialization{
	using System.Xml.Serialization;
	using System.Collections.Generic;
	
	
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	public class TicketInfos {
		
        /// <summary>
        /// Each TicketInfo child sits directly under the root, with no list wrapper.
        /// </summary>
        [XmlElement("TicketInfo")]
        public List<TicketInfo> Infos { get; set; }

        public TicketInfos()
        {
            Infos = new List<TicketInfo>();
        }
	}
}
