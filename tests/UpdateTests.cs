/*
 * Drives the update managers end to end against a FileServer that serves a per-test folder. Each
 * test writes an installer and an Update.xml description, signed with the trusted publisher key,
 * another key or none, then runs a check or a download and asserts the returned ReturnType and
 * UpdateState. The constructor points UpdateManager and LanguageUpdateManager at that server and
 * folder and calls Cleanup and then Init. Dispose stops the server and cleans up again, so the
 * shared singleton state starts over for each test. The xUnit collection keeps these tests from
 * running in parallel with others in it.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Xml;
using com.evritra.utilities;
using com.evritra.utilities.Update;
using Evritra.CertificateValidation;
using UpdateServer;
using Xunit;

namespace WRITEit.Tests
{
    /// <summary>The update managers and the news download against the stand-in update server (stubs/UpdateServer).</summary>
    [Collection("UpdateServer")]
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// One 2048-bit key serves the whole run; only its public half is made trusted, so
        /// descriptions signed by any other key are refused.
        /// </summary>
        static readonly RSA Publisher = new RSACryptoServiceProvider(2048);
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own server and folder.
        /// </summary>
        readonly FileServer server = new FileServer();
        readonly string folder = MonoProcess.NewFolder();

        public UpdateTests()
        {
            server.Start(0, folder);
            XMLFileValidator.TrustedPublisherKey = Publisher.ToXmlString(false);
            UpdateManager.UpdateDescriptionURL = server.Address + "WRITEit/Update/Update.xml";
            LanguageUpdateManager.LanguageFolder = Path.Combine(folder, "Languages");
            // Cleanup clears what an earlier test left in the singleton before Init readies it
            // again.
            UpdateManager.Instance.Cleanup();
            UpdateManager.Instance.Init("Microsoft_Win_8");
        }

        public void Dispose()
        {
            server.Stop();
            UpdateManager.Instance.Cleanup();
        }

        /// <summary>
        /// The installer's text contains the version, so each version gets a different file; a
        /// given checksum overrides the Checksum attribute on the description's first child
        /// element.
        /// </summary>
        XmlDocument Describe(Version version, string checksum = null)
        {
            File.WriteAllText(Path.Combine(folder, "WRITEit-Setup.exe"), "installer " + version);
            XmlDocument description = FileServer.Describe(folder, version.ToString(), "WRITEit-Setup.exe");
            if (checksum != null)
            {
                ((XmlElement)description.DocumentElement.FirstChild).SetAttribute("Checksum", checksum);
            }
            return description;
        }

        void Publish(XmlDocument description, RSA key)
        {
            // A null key publishes the description unsigned.
            if (key != null)
            {
                FileServer.Sign(description, key);
            }
            File.WriteAllText(Path.Combine(folder, "Update.xml"), description.OuterXml);
        }

        CombinedReturnType Check()
        {
            CombinedReturnType result = null;
            // Only results raised for this test object are kept; result stays null if no event for
            // it fires during Start.
            OnCheckCompleted handler = (source, r) => { if (source == this) result = r; };
            UpdateManager.Instance.CheckCompleted += handler;
            // Start with true runs the check before returning, so the handler can be removed right
            // after.
            UpdateManager.Instance.Start(this, true);
            UpdateManager.Instance.CheckCompleted -= handler;
            return result;
        }

        CombinedReturnType Download(out int progressEvents)
        {
            CombinedReturnType result = null;
            int events = 0;
            ManualResetEvent done = new ManualResetEvent(false);
            OnDownloadProgressChanged progress = (source, type, r) => events++;
            OnDownloadCompleted completed = (source, type, r) => { result = r; done.Set(); };
            UpdateManager.Instance.DownloadProgressChanged += progress;
            UpdateManager.Instance.DownloadCompleted += completed;
            // DownLoadUpdate only starts the download; its end arrives through DownloadCompleted,
            // which is awaited for up to 20 seconds.
            Assert.Equal(ReturnType.UPDATE_DOWNLOAD_STARTED, UpdateManager.Instance.DownLoadUpdate(this));
            Assert.True(done.WaitOne(20000));
            UpdateManager.Instance.DownloadProgressChanged -= progress;
            UpdateManager.Instance.DownloadCompleted -= completed;
            progressEvents = events;
            return result;
        }

        [Fact]
        public void SameVersionNeedsNoUpdate()
        {
            Publish(Describe(AutoUpdateManager.CurrentVersion), Publisher);
            CombinedReturnType result = Check();
            Assert.Equal(ReturnType.NO_UPDATE_REQUIRED, result.AutoUpdateResult);
            Assert.Equal(ReturnType.SUCCESS, result.LanguageUpdateResult);
            // With no newer version, the state returns to NotStarted after the check.
            Assert.Equal(UpdateState.NotStarted, UpdateManager.Instance.State);
        }

        [Fact]
        public void BackgroundCheckLeavesTheStateIdle()
        {
            // MainWindow closes at launch on any state but None, so a check in the background must not show.
            Publish(Describe(AutoUpdateManager.CurrentVersion), Publisher);
            ManualResetEvent done = new ManualResetEvent(false);
            OnCheckCompleted handler = (source, r) => done.Set();
            UpdateManager.Instance.CheckCompleted += handler;
            UpdateManager.Instance.StartAsync(this, false);
            // The state is read right after StartAsync with false, before the check's completion
            // is awaited.
            Assert.Equal(UpdateState.None, UpdateManager.Instance.State);
            Assert.True(done.WaitOne(20000));
            UpdateManager.Instance.CheckCompleted -= handler;
        }

        [Fact]
        public void CheckIsNotStartedAgainWhileOneRuns()
        {
            // The timer or a tray click while a background check offers its update: no second check, no second prompt.
            Publish(Describe(new Version(99, 1)), Publisher);
            int checks = 0;
            ManualResetEvent done = new ManualResetEvent(false);
            OnCheckCompleted handler = (source, r) =>
            {
                // The first completion starts a second check from inside the handler; the final
                // count of 1 shows that the second Start raised no further completion.
                if (checks++ == 0)
                {
                    UpdateManager.Instance.Start(this, true);
                }
                done.Set();
            };
            UpdateManager.Instance.CheckCompleted += handler;
            UpdateManager.Instance.StartAsync(this, false);
            Assert.True(done.WaitOne(20000));
            UpdateManager.Instance.CheckCompleted -= handler;
            Assert.Equal(1, checks);
        }

        [Fact]
        public void NewerVersionIsFoundDownloadedAndVerified()
        {
            Publish(Describe(new Version(99, 1)), Publisher);
            Assert.Equal(ReturnType.UPDATE_AVAILABLE, Check().AutoUpdateResult);
            Assert.Equal(UpdateState.CheckUpdateComplete, UpdateManager.Instance.State);
            // VersionInfo reads as the current version, then " to ", then the offered one.
            Assert.Equal(AutoUpdateManager.CurrentVersion + " to 99.1", AutoUpdateManager.Instance.VersionInfo);
            // Before the update is approved to run, a download request is refused.
            Assert.Equal(ReturnType.ERROR_UPDATE_DOWNLOAD_FAILED, UpdateManager.Instance.DownLoadUpdate(this));

            AutoUpdateManager.Instance.IsApprovedToRun = true;
            int progressEvents;
            Assert.Equal(ReturnType.UPDATE_DOWNLOAD_COMPLETED, Download(out progressEvents).AutoUpdateResult);
            Assert.Equal(UpdateState.Completed, AutoUpdateManager.Instance.State);
            Assert.Equal(100, AutoUpdateManager.Instance.PercentageDownloaded);
            // At least two progress events must arrive before completion.
            Assert.True(progressEvents >= 2);
        }

        [Fact]
        public void PackageWithWrongChecksumIsRefused()
        {
            // A 64-digit hex checksum, the length of a SHA-256 string, that does not match the
            // installer's.
            Publish(Describe(new Version(99, 1), new string('0', 64)), Publisher);
            Assert.Equal(ReturnType.UPDATE_AVAILABLE, Check().AutoUpdateResult);
            AutoUpdateManager.Instance.IsApprovedToRun = true;
            int progressEvents;
            Assert.Equal(ReturnType.ERROR_APPLICATION_UPDATE_CHECKSUM_FAILED, Download(out progressEvents).AutoUpdateResult);
            // The failed download leaves the shared state at Failed.
            Assert.Equal(UpdateState.Failed, UpdateManager.Instance.State);
        }

        [Fact]
        public void UnsignedForeignAlteredOrIncompleteDescriptionsAreRefused()
        {
            Publish(Describe(new Version(99, 1)), null);
            // Without a signature the publisher is not found, and the check state becomes
            // CheckUpdateFailed.
            Assert.Equal(ReturnType.ERROR_APPLICATION_UPDATE_PUBLISHER_NOT_FOUND, Check().AutoUpdateResult);
            Assert.Equal(UpdateState.CheckUpdateFailed, UpdateManager.Instance.State);

            // Signed with a key that is not the trusted one.
            Publish(Describe(new Version(99, 1)), new RSACryptoServiceProvider(1024));
            Assert.Equal(ReturnType.ERROR_APPLICATION_UPDATE_SIGNATURE_FAILED, Check().AutoUpdateResult);

            XmlDocument altered = Describe(new Version(99, 1));
            FileServer.Sign(altered, Publisher);
            ((XmlElement)altered.DocumentElement.FirstChild).SetAttribute("Url", "http://elsewhere.test/Setup.exe");
            // The description was signed before its Url was changed and is published as is, so the
            // signature no longer matches the content.
            Publish(altered, null);
            Assert.Equal(ReturnType.ERROR_XML_SIGNATURE_FAILED, Check().AutoUpdateResult);

            // Its Url is removed before signing: the signature holds, but a needed value is
            // missing.
            XmlDocument incomplete = Describe(new Version(99, 1));
            ((XmlElement)incomplete.DocumentElement.FirstChild).RemoveAttribute("Url");
            Publish(incomplete, Publisher);
            Assert.Equal(ReturnType.ERROR_UPDATE_VALUES_NOT_FOUND, Check().AutoUpdateResult);

            // Not well-formed XML, so loading fails.
            File.WriteAllText(Path.Combine(folder, "Update.xml"), "<Update>");
            Assert.Equal(ReturnType.ERROR_UPDATE_XML_LOAD_FAILED, Check().AutoUpdateResult);
        }

        [Fact]
        public void UnreachableServerIsReportedAsNoNetwork()
        {
            Uri news = new Uri(server.Address + "Notification.xml");
            File.WriteAllText(Path.Combine(folder, "Notification.xml"), "<Notification/>");
            // Any answer of the server, even "not found" for the missing Update.xml, shows a network.
            Assert.True(ConnectionUtility.CheckNetworkConnectivity());
            Assert.True(ConnectionUtility.CheckURLConnectivity(news, 2000));

            // With the server gone, both probes fail and a check reports
            // ERROR_UPDATE_CHECK_FAILED.
            server.Stop();
            Assert.False(ConnectionUtility.CheckNetworkConnectivity());
            Assert.False(ConnectionUtility.CheckURLConnectivity(news, 2000));
            Assert.Equal(ReturnType.ERROR_UPDATE_CHECK_FAILED, Check().AutoUpdateResult);
        }

        [Fact]
        public void LanguagePackIsOfferedDownloadedAndInstalledAtNextStart()
        {
            // Initialised again with a different argument from the constructor's, with de_DE as
            // the configured language.
            UpdateManager.Instance.Init("MyScript");
            LanguageUpdateManager.Instance.ConfiguredLanguage = "de_DE";
            File.WriteAllText(Path.Combine(folder, "de_DE.res"), "German");
            XmlDocument description = Describe(AutoUpdateManager.CurrentVersion);
            XmlElement language = (XmlElement)description.DocumentElement.AppendChild(description.CreateElement("Language"));
            language.SetAttribute("Name", "de_DE");
            language.SetAttribute("Version", "1.2");
            language.SetAttribute("Url", "de_DE.res");
            // Uppercase hex of the served file's SHA-256 with the dashes removed, so this
            // package's checksum matches.
            language.SetAttribute("Checksum", BitConverter.ToString(SHA256.Create().ComputeHash(File.ReadAllBytes(Path.Combine(folder, "de_DE.res")))).Replace("-", ""));
            Publish(description, Publisher);

            CombinedReturnType result = Check();
            Assert.Equal(ReturnType.NO_UPDATE_REQUIRED, result.AutoUpdateResult);
            Assert.Equal(ReturnType.UPDATE_AVAILABLE, result.LanguageUpdateResult);
            // de_DE is listed in the description and fr_FR is not.
            Assert.True(LanguageUpdateManager.Instance.IsSupportedLanguage("de_DE"));
            Assert.False(LanguageUpdateManager.Instance.IsSupportedLanguage("fr_FR"));

            LanguageUpdateManager.Instance.IsApprovedToRun = true;
            int progressEvents;
            Assert.Equal(ReturnType.UPDATE_DOWNLOAD_COMPLETED, Download(out progressEvents).LanguageUpdateResult);
            // Running the update starts the language install without copying the file, and the
            // state returns to NotStarted.
            Assert.Equal(ReturnType.UPDATE_INSTALL_STARTED, UpdateManager.Instance.RunUpdate(this).LanguageUpdateResult);
            Assert.Equal(UpdateState.NotStarted, UpdateManager.Instance.State);
            string installed = Path.Combine(LanguageUpdateManager.LanguageFolder, "de_DE.res");
            Assert.False(File.Exists(installed));

            // Installs the pending pack into the language folder, as happens at the next start.
            LanguageUpdateManager.Instance.UpdatePendingLanguagePack();
            Assert.Equal("German", File.ReadAllText(installed));
            // After Cleanup, a new check sees the installed pack and needs no language update.
            UpdateManager.Instance.Cleanup();
            Assert.Equal(ReturnType.NO_UPDATE_REQUIRED, Check().LanguageUpdateResult);
        }
    }
}
