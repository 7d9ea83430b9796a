/*
 * Turns service answer text into the DataSerialization types, using one cached XmlSerializer per
 * expected root: TicketInfos, userkeyinfo and Error. Each method reads the whole string through an
 * XmlReader. A root that does not match the serializer makes Deserialize throw, and callers rely
 * on that throw to fall back from the expected answer to the error parser. A progress trail is
 * logged only when parsing completes without throwing.
 */
using System.Xml;
using System.Xml.Serialization;
using System.IO;

using com.evritra.utilities;

namespace com.evritra.writeanywhere.dravavel.DataSerialization
{
    public class DataSerializer
    {
        // One serializer for each answer's root, built once: each new serializer given a root
        // builds an assembly of its own that is never unloaded.
        private static readonly XmlSerializer TicketInfosSerializer = new XmlSerializer(typeof(TicketInfos), new XmlRootAttribute("TicketInfos"));
        private static readonly XmlSerializer UserKeyInfoSerializer = new XmlSerializer(typeof(UserKeyInfo), new XmlRootAttribute("userkeyinfo"));
        private static readonly XmlSerializer TicketInfoErrorSerializer = new XmlSerializer(typeof(TicketInfoError), new XmlRootAttribute("Error"));

        /// <summary>
        /// Returns the parsed tickets, or null when the answer holds no TicketInfo element. An
        /// Error answer or malformed XML throws instead of returning.
        /// </summary>
        public static TicketInfos GetTicketInfosFromHttpResponse(string httpResponse)
        {
            TicketInfos ticketInfos = new TicketInfos();
            // The progress markers only feed the log line at the end, which is skipped when
            // Deserialize throws.
            string progress = " BEGINNGINGGG ";
            // The root name is given with the serializer rather than on the class, so it must stay
            // "TicketInfos" to match the service answer.
            XmlSerializer serializer = TicketInfosSerializer;
            using (StringReader sr = new StringReader(httpResponse))
            {
                using (XmlReader xmlReader = System.Xml.XmlReader.Create(sr))
                {
                    // A root other than TicketInfos throws InvalidOperationException here, and the
                    // callers catch it.
                    ticketInfos = (TicketInfos)serializer.Deserialize(xmlReader);
                    if (ticketInfos != null && ticketInfos.Infos != null && ticketInfos.Infos.Count > 0)
                    {
                        progress += " infos cast, and existing ";
                        
                        foreach (TicketInfo info in ticketInfos.Infos)
                        {
                            progress += " , can iterate ";
                        }
                    }
                    else
                    {
                        ticketInfos = null;
                    }
                }
            }
            DesktopLogger.WriteLine("Progresssss::::: " + progress);
            return ticketInfos;
        }

        /// <summary>
        /// Returns the last oneuser element in the answer, so with two the second one wins. With
        /// none, the blank OneUser created first is returned instead of null.
        /// </summary>
        public static OneUser GetOneUserFromHttpResponse(string httpResponse)
        {
            OneUser oneUser = new OneUser();
            string progress = " BEGINNGINGGG ";
            XmlSerializer serializer = UserKeyInfoSerializer;
            using (StringReader sr = new StringReader(httpResponse))
            {
                using (XmlReader xmlReader = System.Xml.XmlReader.Create(sr))
                {
                    // A root other than userkeyinfo, such as an Error answer, throws here and
                    // reaches the caller's catch.
                    UserKeyInfo userKeyInfo = (UserKeyInfo)serializer.Deserialize(xmlReader);
                    if (userKeyInfo != null && userKeyInfo.OneUsers != null && userKeyInfo.OneUsers.Count > 0)
                    {
                        progress += " infos cast, and existing ";
                        
                        foreach (OneUser user in userKeyInfo.OneUsers)
                        {
                            oneUser = user;
                            progress += " , can iterate ";
                        }
                    }
                    else
                    {
                        userKeyInfo = null;
                    }
                }
            }
            DesktopLogger.WriteLine("Progresssss::::: " + progress);
            return oneUser;
        }

        /// <summary>
        /// Returns the error only when it has a non-blank Code, so an Error element with an empty
        /// Code yields null. A root other than Error throws.
        /// </summary>
        public static TicketInfoError GetTicketInfoErrorFromHttpResponse(string httpResponse)
        {
            TicketInfoError error = new TicketInfoError();
            string progress = " TicketInfoError BEGINNGINGGG ";
            XmlSerializer serializer = TicketInfoErrorSerializer;
            using (StringReader sr = new StringReader(httpResponse))
            {
                using (XmlReader xmlReader = System.Xml.XmlReader.Create(sr))
                {
                    error = (TicketInfoError)serializer.Deserialize(xmlReader);
                    if (error == null || string.IsNullOrWhiteSpace(error.Code))
                    {
                        error = null;
                    }
                }
            }
            DesktopLogger.WriteLine("Progresssss::::: " + progress);
            return error;
        } 
    }
}
