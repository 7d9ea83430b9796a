/*
 * Tests the news check against a local file server that serves a signed notification file from a
 * fresh folder. The collection attribute keeps this class from running in parallel with others in
 * the same collection. Before each test, the file is signed with a key the validator is told to
 * trust, the singleton's private base URL is pointed at the server, and the stored last-modified
 * time and reminder flag are cleared. The private steps CheckAndDownloadNotification, ResolveXml
 * and CacheNotification are invoked by reflection, one at a time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml;
using com.evritra.writeanywhere.app;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;
using Evritra.CertificateValidation;
using UpdateServer;
using Xunit;

namespace WRITEit.Tests
{
    /// <summary>
    /// The news check of NewsUpdateNotification (NewsUpdateNotification.cs) against the stand-in update server. Its
    /// download and message steps are called one by one: the step that shows the message needs WPF.
    /// </summary>
    [Collection("UpdateServer")]
    public class NewsTests : IDisposable
    {
        /// <summary>
        /// One 2048-bit key signs every notification in this class; the validator gets only its
        /// public part.
        /// </summary>
        static readonly RSA Publisher = new RSACryptoServiceProvider(2048);
        readonly FileServer server = new FileServer();
        readonly string file;
        readonly NewsUpdateNotification news = NewsUpdateNotification.Instance;

        static NewsTests()
        {
            // Set once, before any test runs, so registry writes and the application data folder
            // land in temporary folders.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", MonoProcess.NewFolder());
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", MonoProcess.NewFolder());
        }

        public NewsTests()
        {
            string folder = MonoProcess.NewFolder();
            file = Path.Combine(folder, "Notification.xml");
            // Whitespace is preserved so the saved file holds the same text that was signed.
            XmlDocument notification = new XmlDocument { PreserveWhitespace = true };
            notification.LoadXml("<Notification>\n  <Message Language=\"en\">\n    <Header>News</Header>\n    <Text>See <Link>http://127.0.0.1/news</Link></Text>\n  </Message>\n  <Message Language=\"de\">\n    <Header>Neuigkeiten</Header>\n    <Text>Hallo</Text>\n  </Message>\n</Notification>");
            FileServer.Sign(notification, Publisher);
            notification.Save(file);
            server.Start(0, folder);
            XMLFileValidator.TrustedPublisherKey = Publisher.ToXmlString(false);
            // Overwrites the singleton's private base URL so downloads go to this server.
            typeof(NewsUpdateNotification).GetField("_notificationBaseUrl", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(news, server.Address + "WRITEit/Notification/");
            // The empty last-modified time lets the first check count the file as new; the
            // reminder starts off.
            SettingsManager.Instance.Set(SettingsKey.NotificationLastModifiedTime, "", SettingsLocation.Common);
            SettingsManager.Instance.Set(SettingsKey.IsReminderNeeded, false, SettingsLocation.Common);
        }

        public void Dispose()
        {
            server.Stop();
            // Clears the default culture that tests set, so later tests in the process are not
            // affected.
            CultureInfo.DefaultThreadCurrentCulture = null;
        }

        object Call(string step, params object[] args)
        {
            return typeof(NewsUpdateNotification).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(news, args);
        }

        /// <summary>
        /// ResolveXml hands back the header and messages through two out parameters. Invoke writes
        /// them into args, and they are read from there.
        /// </summary>
        string Header(string culture, out List<CustomMessageBase> messages)
        {
            // The default thread culture decides which language's message is picked.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo(culture);
            object[] args = { null, null };
            Assert.True((bool)Call("ResolveXml", args));
            messages = (List<CustomMessageBase>)args[1];
            return (string)args[0];
        }

        static void RemoveSignature(string path)
        {
            XmlDocument document = new XmlDocument { PreserveWhitespace = true };
            document.Load(path);
            // The signature element is found by its XML-DSig namespace and removed, leaving the
            // file unsigned.
            XmlNode signature = document.GetElementsByTagName("Signature", "http://www.w3.org/2000/09/xmldsig#")[0];
            signature.ParentNode.RemoveChild(signature);
            document.Save(path);
        }

        [Fact]
        public void ANewerNotificationIsDownloadedAndReadInTheUsersLanguageOrEnglish()
        {
            // A day-first culture reads the kept time of 1 May as it was written.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-GB");
            File.SetLastWriteTimeUtc(file, new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc));
            // The first check downloads the file, and the second finds the same modified time and
            // returns false.
            Assert.True((bool)Call("CheckAndDownloadNotification"));
            Assert.False((bool)Call("CheckAndDownloadNotification"));
            File.SetLastWriteTimeUtc(file, new DateTime(2024, 6, 1, 12, 0, 0, DateTimeKind.Utc));
            // A later modified time makes the check download again.
            Assert.True((bool)Call("CheckAndDownloadNotification"));

            List<CustomMessageBase> messages;
            // de-AT picks the de message. fr-FR has no message of its own and falls back to en.
            Assert.Equal("Neuigkeiten", Header("de-AT", out messages));
            Assert.Equal("Hallo", Assert.IsType<CustomMessage>(Assert.Single(messages)).Text);
            Assert.Equal("News", Header("fr-FR", out messages));
            MultiCustomMessage text = Assert.IsType<MultiCustomMessage>(Assert.Single(messages));
            // The English text is split into parts, with the link as the second part.
            Assert.Equal("http://127.0.0.1/news", Assert.IsType<CustomLink>(text.Parts[1]).Text);

            RemoveSignature(file);
            File.SetLastWriteTimeUtc(file, new DateTime(2024, 7, 1, 12, 0, 0, DateTimeKind.Utc));
            // A newer but unsigned file is refused, so the check returns false.
            Assert.False((bool)Call("CheckAndDownloadNotification"));
        }

        [Fact]
        public void ADueReminderReadsTheCachedSignedNotificationWhileTheServerIsAway()
        {
            Assert.True((bool)Call("CheckAndDownloadNotification"));
            Call("CacheNotification");
            // Mono loads the cached file by its path read as a URI, whose backslashes are folders.
            string cached = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Evritra\\WRITEit\\ToastNotification\\", "Notification_Cached.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(cached.Replace('\\', '/')));
            File.Copy(cached, cached.Replace('\\', '/'));
            // A due reminder with one attempt, while the server is stopped, makes the check read
            // the cached copy instead of downloading.
            SettingsManager.Instance.Set(SettingsKey.IsReminderNeeded, true, SettingsLocation.Common);
            SettingsManager.Instance.Set(SettingsKey.NotificationReminderAttempts, 1, SettingsLocation.Common);
            server.Stop();
            Assert.True((bool)Call("CheckAndDownloadNotification"));
            List<CustomMessageBase> messages;
            Assert.Equal("News", Header("en-US", out messages));

            // Once the cached copy loses its signature, the reminder path refuses it too.
            RemoveSignature(cached.Replace('\\', '/'));
            Assert.False((bool)Call("CheckAndDownloadNotification"));
        }
    }
}
