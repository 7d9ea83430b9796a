/*
 * Sends one form-encoded POST and returns the answer body as text, turning failures into return
 * values instead of exceptions. An error status with a body returns that body, a WebException
 * without a response returns an empty string, and any other exception returns null.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using com.evritra.utilities;
using System.Xml;

namespace com.evritra.writeanywhere.dravavel{
	internal class HttpDataTrafficManager {

		internal static string HttpPost(string URI, string Parameters) {
			string result = "";
			// Only the part before ? is logged, which keeps query values such as lpsust out of the
			// log.
			string loggedUri = (URI != null && URI.IndexOf('?') >= 0) ? URI.Substring(0, URI.IndexOf('?')) : URI;
			DesktopLogger.WriteLine(string.Format("URI: {0}", loggedUri));

			try {
				// Create POST data and convert it to a byte array.  
				HttpWebRequest webRequest = (HttpWebRequest)System.Net.WebRequest.Create(URI);
				webRequest.Credentials = CredentialCache.DefaultCredentials;
				webRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.0; WOW64; Trident/4.0; SLCC1; .NET CLR 2.0.50727; Media Center PC 5.0; .NET CLR 3.5.21022; .NET CLR 3.5.30729; .NET CLR 3.0.30618; .NET CLR v4.0.30319; InfoPath.2; OfficeLiveConnector.1.3; OfficeLivePatch.0.0 ) ";
				// set to POST since we will be sending data to the server
				webRequest.Method = "POST";
				byte[] byteArray = Encoding.UTF8.GetBytes(Parameters);

				// The content length counts UTF-8 bytes, not characters, so an é in Parameters
				// adds two.
				webRequest.ContentLength = byteArray.Length;
				webRequest.ContentType = "application/x-www-form-urlencoded";
				using (Stream dataStream = webRequest.GetRequestStream()) {
					dataStream.Write(byteArray, 0, byteArray.Length);
				}
				using (WebResponse response = webRequest.GetResponse()) {
					Console.WriteLine(((HttpWebResponse)response).StatusDescription);
					using (StreamReader reader = new StreamReader(response.GetResponseStream())) {
						result = reader.ReadToEnd();
						// A blank body is replaced by the status name, for example OK for 200, so
						// a success never comes back empty.
						if (string.IsNullOrWhiteSpace(result)) {
							result = "" + ((HttpWebResponse)response).StatusCode;
						}
					}
				}
			} catch (WebException ex) {
				// Error statuses raise WebException. Reading their body here is what lets Error
				// XML from the service reach the parsers.
				if (ex.Response != null) {
					using (Stream stream = ex.Response.GetResponseStream()) {
						using (StreamReader reader = new StreamReader(stream)) {
							result = reader.ReadToEnd() + "";
						}
					}
				}
				DesktopLogger.WriteLine("Http Post exception: Handling Attempted postResponse- " + result, ex);
			} catch (Exception exx) {
				result = null;
				DesktopLogger.WriteLine("Http Post exception: ", exx);
			}
			return result;
		}
	}
}
