/*
 * Tests the sign-in client's static retriever methods against a local sign-in server that each
 * test starts and stops. SignIn posts form credentials and returns the answer body, even for an
 * error status, so that body can be fed to GetDravaVelToken. UserInfo calls GetUserKeyInfo with a
 * fixed realm, language, product and address.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using com.evritra.writeanywhere.dravavel;
using com.evritra.writeanywhere.dravavel.DataSerialization;
using DravaVelService;
using Xunit;

namespace WRITEit.Tests
{
    /// <summary>The DravaVel client against the stand-in sign-in service (stubs/DravaVelService).</summary>
    public class DravaVelTests : IDisposable
    {
        readonly SignInServer server = new SignInServer();

        public DravaVelTests()
        {
            // The server is started with 0, and its Address is then the base of every URI used
            // below.
            server.Start(0);
            // These URIs are static, so the constructor sets them again for every test. One test
            // points UserKeyInfoURI elsewhere, and this reset keeps that change from reaching the
            // next test.
            DravaVelWebServicesDataRetriever.UserKeyInfoURI = server.Address + "ukiinter/1.0/get";
            DravaVelWebServicesDataRetriever.LogoutURI = server.Address + "interserver/authen/1.2/clientlogout";
        }

        public void Dispose()
        {
            server.Stop();
        }

        string SignIn(string user, string password)
        {
            try
            {
                return new WebClient().UploadString(server.Address + "signin", "username=" + user + "&password=" + password + "&realm=writeit");
            }
            catch (WebException ex)
            {
                // On an error status WebClient throws a WebException. The body of that answer is
                // read from the exception's response, so error tickets still come back as text.
                return new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
            }
        }

        string UserInfo(string token, out bool error, out OneUser user)
        {
            return DravaVelWebServicesDataRetriever.GetUserKeyInfo(token, "writeit", "en", "WRITEit", "127.0.0.1", out error, out user);
        }

        [Fact]
        public void SignedInUserGetsWelcomedByNameAndProfile()
        {
            bool error;
            OneUser user;
            string token = DravaVelWebServicesDataRetriever.GetDravaVelToken(SignIn("ada", "lovelace"), out error);
            Assert.False(error);
            // A token is 32 lower-case hexadecimal digits.
            Assert.Matches("^[0-9a-f]{32}$", token);

            Assert.Equal("Ada Lovelace, welcome to DravaVel!", UserInfo(token, out error, out user));
            Assert.False(error);
            Assert.Equal(1001, user.uid);
            Assert.Equal(token, user.token);
            Assert.Equal("ada@dravavel.test", user.emails[0].email);

            // A second sign-in reads its answers without building another serializer assembly.
            Func<int> built = () => AppDomain.CurrentDomain.GetAssemblies().Count(a => a.GetName().Name == "Microsoft.GeneratedCode");
            // XmlSerializer emits assemblies named Microsoft.GeneratedCode. An equal count after
            // the second sign-in and user lookup shows no new serializer assembly was built.
            int before = built();
            UserInfo(DravaVelWebServicesDataRetriever.GetDravaVelToken(SignIn("ada", "lovelace"), out error), out error, out user);
            Assert.Equal(before, built());
        }

        [Fact]
        public void TokenFromErrorOrUnreadableAnswersGivesErrorText()
        {
            bool error;
            // A wrong password returns the service's message with error set. Text that is not XML
            // comes back prefixed with "Error: ". Well-formed XML without the expected ticket
            // gives an empty token and no error.
            Assert.Equal("The password is incorrect.", DravaVelWebServicesDataRetriever.GetDravaVelToken(SignIn("ada", "babbage"), out error));
            Assert.True(error);
            Assert.Equal("Error: Bad Gateway", DravaVelWebServicesDataRetriever.GetDravaVelToken("Bad Gateway", out error));
            Assert.True(error);
            Assert.Equal("", DravaVelWebServicesDataRetriever.GetDravaVelToken("<TicketInfos><TicketInfo><Name>other</Name><Value>x</Value></TicketInfo></TicketInfos>", out error));
            Assert.False(error);
        }

        [Fact]
        public void UserInfoWithUnknownTokenOrUnreadableAnswerGivesErrorText()
        {
            bool error;
            OneUser user;
            // An unknown token returns the service's message, sets error, and leaves the user
            // null.
            Assert.Equal("The sign-in token is invalid. Please sign in again.", UserInfo("nosuchtoken", out error, out user));
            Assert.True(error);
            Assert.Null(user);

            // A path the server does not serve gives an empty body, which the retriever reports as
            // an error text.
            DravaVelWebServicesDataRetriever.UserKeyInfoURI = server.Address + "nothing";
            Assert.Equal("Error: The service sent an empty answer.", UserInfo("nosuchtoken", out error, out user));
            Assert.True(error);
        }

        [Fact]
        public void LogoutEndsTheTokenAndBlankArgumentsSendNothing()
        {
            bool error;
            OneUser user;
            string token = DravaVelWebServicesDataRetriever.GetDravaVelToken(SignIn("grace", "hopper"), out error);

            // A whitespace address makes logout return an empty string, and the token keeps
            // working afterwards. With a real address the server answers OK, and the token stops
            // working.
            Assert.Equal("", DravaVelWebServicesDataRetriever.LogoutDravaVel(token, "WRITEit", "en", " ", "writeit"));
            UserInfo(token, out error, out user);
            Assert.False(error);

            Assert.Equal("OK", DravaVelWebServicesDataRetriever.LogoutDravaVel(token, "WRITEit", "en", "127.0.0.1", "writeit"));
            UserInfo(token, out error, out user);
            Assert.True(error);
        }

        [Fact]
        public void ABlankErrorCodeReadsAsAnUnknownError()
        {
            // A whitespace code matches no known message, so the fallback text is returned with
            // nothing written after "Error code: ".
            Assert.Equal("An unknown error occurred. Error code: ",
                DravaVelWebServicesDataRetriever.getErrorMessageForDialog(new TicketInfoError { Code = " " }));
        }
    }
}
