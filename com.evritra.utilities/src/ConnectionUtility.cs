using System;
using System.IO;
using System.Net;
using System.Xml;
using com.evritra.utilities.Update;

namespace com.evritra.utilities
{
    /// <summary>
    /// Reachability of the network and of web addresses, and loading of XML documents from the web.
    /// </summary>
    public static class ConnectionUtility
    {
        /// <summary>
        /// True when the update server answers at all (any HTTP status), which needs a working network.
        /// </summary>
        public static bool CheckNetworkConnectivity()
        {
            try
            {
                DateTime lastModified;
                return Request(new Uri(UpdateManager.UpdateDescriptionURL), "HEAD", 5000, out lastModified);
            }
            catch (WebException ex)
            {
                return ex.Response != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>True when a GET of the address succeeds within the timeout (milliseconds).</summary>
        public static bool CheckURLConnectivity(Uri uri, int timeout)
        {
            DateTime lastModified;
            return TryRequest(uri, "GET", timeout, out lastModified);
        }

        public static bool CheckURLConnectivity2(Uri uri, int timeout)
        {
            DateTime lastModified;
            return CheckURLConnectivity2(uri, out lastModified, timeout);
        }

        /// <summary>
        /// True when a HEAD request of the file succeeds within the timeout (milliseconds); gives the
        /// file's last-modified time on the server.
        /// </summary>
        public static bool CheckURLConnectivity2(Uri uri, out DateTime lastModifiedTime, int timeout)
        {
            return TryRequest(uri, "HEAD", timeout, out lastModifiedTime);
        }

        /// <summary>
        /// Loads the XML document at the address, whitespace kept so that its signature can be checked.
        /// Throws WebException when the address cannot be read and XmlException when it is not XML.
        /// </summary>
        public static bool ConnectAndLoad(Uri uri, out XmlDocument document)
        {
            document = new XmlDocument() { PreserveWhitespace = true, XmlResolver = null };
            WebRequest request = WebRequest.Create(uri);
            request.Timeout = 30000;
            using (WebResponse response = request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            {
                document.Load(stream);
            }
            return document.DocumentElement != null;
        }

        private static bool TryRequest(Uri uri, string method, int timeout, out DateTime lastModified)
        {
            lastModified = DateTime.MinValue;
            try
            {
                return Request(uri, method, timeout, out lastModified);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool Request(Uri uri, string method, int timeout, out DateTime lastModified)
        {
            WebRequest request = WebRequest.Create(uri);
            request.Method = method;
            request.Timeout = timeout;
            using (WebResponse response = request.GetResponse())
            {
                HttpWebResponse http = response as HttpWebResponse;
                lastModified = http != null ? http.LastModified : DateTime.MinValue;
            }
            return true;
        }
    }
}
