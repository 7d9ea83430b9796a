/*
 * Checks a web location on a schedule for a signed news XML file and passes its text to whatever
 * handler is subscribed to OnShowNotification. Run compares the stored last-check time with the
 * interval and may fetch at once. It then starts a DispatcherTimer that fetches again every
 * interval. Each fetch runs CheckAndDownloadNotification, ResolveXml and ShowNotificationInternal
 * in that order, all sharing the one current XmlDocument. The last-modified time, last-check time,
 * reminder flag and remaining reminder count are kept in common settings. The handler's answer
 * decides whether the notice is dropped, cached on disk for a later reminder, or held in memory
 * for Reshow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;

using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;

using Microsoft.Win32;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Threading;
using com.evritra.utilities;
using Evritra.CertificateValidation;
using TrustStatus = Evritra.CertificateValidation.TrustStatus;
using System.Net;
using System.Xml;
using com.evritra.writeanywhere.view;
using com.evritra.penmenu;


namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// A single instance reached through Instance; its private constructor reads the app-settings
    /// overrides before any other member runs.
    /// </summary>
    public class NewsUpdateNotification
    {
        #region Members and Events

        /// <summary>
        /// The notice in hand, replaced only after a signature check passes in DownloadNotification
        /// or LoadCachedNotification. ResolveXml reads it, CacheNotification writes it to disk, and
        /// Close sets it to null.
        /// </summary>
        private XmlDocument _notificationXmlDocument = new XmlDocument();

        /// <summary>
        /// Joined to the file name with Uri.TryCreate. With a base ending in a slash the name is
        /// appended; without one it replaces the last path segment. Either value may come from app
        /// settings.
        /// </summary>
        private string _notificationBaseUrl = "https://notifications.example/WRITEit/Notification/";
        private string _notificationFileName = "Notification.xml";
        // The one form, read with the invariant culture, in which the kept news times are written and read.
        private const string TimeFormat = "MM/dd/yyyy HH:mm:ss.fff";
        //hours
        private int _defaultSceduleIntervalHours = 168;
        /// <summary>
        /// Reminders allowed after a notice is put off, and the fallback when the stored count
        /// can't be read. With 2, putting a notice off stores 1, so it comes back once more through
        /// the reminder path.
        /// </summary>
        private int _defaultReminderAttempts = 2;

        /// <summary>
        /// The handler reports the user's answer. ShowNotificationInternal maps Yes to drop, No or
        /// Cancel to remind, and None to hold for Reshow.
        /// </summary>
        public delegate MessageBoxResult ShowNotification(string header, List<CustomMessageBase> customMessages);
        /// <summary>
        /// With several handlers attached, only the last one's return value is seen, as with any
        /// multicast delegate that returns a value.
        /// </summary>
        public event ShowNotification OnShowNotification;

        /// <summary>
        /// Rebuilt on every InitTimer call. Created with the parameterless constructor, it ticks on
        /// the dispatcher of the thread that called Run.
        /// </summary>
        private DispatcherTimer _notificationTimer;

        //the resolved messages
        private List<CustomMessageBase> _resolvedMessages;
        /// <summary>
        /// Together with _resolvedMessages, the notice kept for Reshow after the handler answered
        /// None.
        /// </summary>
        private string _resolvedHeader;
        /// <summary>
        /// True only between a None answer and the next show. While it is true, the last-check time
        /// is not moved.
        /// </summary>
        private bool _enableReshow = false;

        /// <summary>
        /// Reached only through Instance.
        /// </summary>
        private NewsUpdateNotification()
        {
            // Runs before any member reads the URL, interval or attempt fields, so app-settings
            // values replace the defaults for the life of the instance.
            LoadConfigurationDetails();
        }

        #endregion

        /// <summary>
        /// Any failure reading the stored count falls back to the configured default, so an
        /// unreadable value counts as the full number of attempts.
        /// </summary>
        public int GetRemainingReminderAttempts()
        {
            int remainingAttempts = 0;
            try
            {
                remainingAttempts = SettingsManager.Instance.Get<int>(SettingsKey.NotificationReminderAttempts, SettingsLocation.Common);
            }
            catch
            {
                remainingAttempts = _defaultReminderAttempts;
            }
            return remainingAttempts;
        }

        /// <summary>
        /// Created lazily on first access, with no locking.
        /// </summary>
        public static NewsUpdateNotification Instance
        {
            get 
            {
                if (_instance == null)
                {
                    _instance = new NewsUpdateNotification();
                }

                return _instance; 
            
            }
        }

        /// <summary>
        /// Does nothing unless the last answer was None. The flag is cleared before showing, so
        /// each None answer allows one reshow; another None answer sets it again.
        /// </summary>
        public void Reshow()
        {
            if (_enableReshow && _resolvedMessages != null)
            {
                _enableReshow = false;
                ShowNotificationInternal(_resolvedHeader, _resolvedMessages);
            }
        }

        /// <summary>
        /// With no stored check time the value is MinValue, so the span is huge and a fetch is due.
        /// Example: with 168 hours, a check stored 100 hours ago gives false, and one stored 170
        /// hours ago gives true.
        /// </summary>
        private bool IsTimeToRunNotification()
        {
            TimeSpan span = DateTime.Now.Subtract(GetLastCheckTime());

            return span.TotalHours >= _defaultSceduleIntervalHours;
        }

        private void InitTimer()
        {
            // Stops and drops any earlier timer before making a new one, so calling Run twice does
            // not leave two timers ticking.
            if (_notificationTimer != null)
            {
                _notificationTimer.Stop();
                _notificationTimer = null;
            }

            if (_notificationTimer == null)
            {
                _notificationTimer = new DispatcherTimer();
                _notificationTimer.Tick += new EventHandler(NotificationTimer_Tick);

                // The same hour count sets both the due test and the timer period. For example,
                // 168 ticks every seven days, counted from this call, not from the stored last
                // check.
                _notificationTimer.Interval = new TimeSpan(_defaultSceduleIntervalHours, 0, 0);
            }

            _notificationTimer.Start();
        }

        /// <summary>
        /// Fetches at once only when the interval since the stored check has passed. The timer
        /// starts either way, so later fetches follow the interval from now.
        /// </summary>
        public void Run()
        {
            if (IsTimeToRunNotification())   
            {
                RunInternal();
            }
            
            InitTimer();
        }

        /// <summary>
        /// Ticks skip the IsTimeToRunNotification test and fetch every period.
        /// </summary>
        private void NotificationTimer_Tick(Object sender, EventArgs e)
        {
            RunInternal();
        }

        /// <summary>
        /// Nothing is shown unless a document was downloaded or loaded from cache and a Message was
        /// found for the current or English language.
        /// </summary>
        private void RunInternal()
        {
            if (CheckAndDownloadNotification())
            {
                List<CustomMessageBase> resolvedMessages = null;
                string resolvedHeader = string.Empty;

                //Extract the messages from the downloaded xml file
                if (ResolveXml(out resolvedHeader, out resolvedMessages))
                {
                    ShowNotificationInternal(resolvedHeader, resolvedMessages);
                }
            }
        }

        /// <summary>
        /// With no handler subscribed, nothing is recorded and the last-check time stays as it was.
        /// </summary>
        private void ShowNotificationInternal(string header, List<CustomMessageBase> messages)
        {
            if (OnShowNotification != null)
            {
                MessageBoxResult result = OnShowNotification(header, messages);
                // A notice that was left with None earlier no longer waits once this one is answered.
                _enableReshow = false;

                // Cancel is weighed against the count read before any decrement. At 1, Cancel is
                // handled like Yes and clears both the reminder and the cache; at any other count
                // it falls to the No branch.
                if (result == MessageBoxResult.Yes
                    || (result == MessageBoxResult.Cancel && GetRemainingReminderAttempts() == 1))
                {
                    SetReminder(false);
                    DeleteCachedNotification();
                }
                else if (result == MessageBoxResult.No
                    || result == MessageBoxResult.Cancel)
                {
                    // Turns the reminder on and spends one attempt. It then writes the current
                    // document to disk, so a later run can show it even when the web location
                    // can't be reached.
                    SetReminder(true);
                    CacheNotification();
                }
                else if (result == MessageBoxResult.None)
                {
                    _resolvedHeader = header;
                    _resolvedMessages = messages;
                    _enableReshow = true;
                }

                // Every answer but None stamps the check time, OK included, which no branch above
                // handles. A None answer leaves the earlier time in place.
                if (!_enableReshow)
                {
                    SetNotificationCheckTime(DateTime.Now);
                }
            }
        }

        /// <summary>
        /// Saves the current document, the one just shown, to a fixed file under the user's roaming
        /// application data folder, creating the folder first.
        /// </summary>
        private void CacheNotification()
        {
            if (_notificationXmlDocument != null)
            {
                string cacheNotificationPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "Evritra\\WRITEit\\ToastNotification\\", "Notification_Cached.xml");

                string notificationFolderPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "Evritra\\WRITEit\\ToastNotification\\");

                if (!Directory.Exists(notificationFolderPath))
                {
                    Directory.CreateDirectory(notificationFolderPath);
                }

                // Overwrites any earlier cached copy. The file's signature is checked again when
                // it is loaded.
                _notificationXmlDocument.Save(cacheNotificationPath);
            }
        }

        /// <summary>
        /// Returns true only when the location answers and its last-modified time is later than the
        /// stored one. When the connection check fails, the result is false.
        /// </summary>
        private bool CheckForNotificationUpdate(Uri uri, out DateTime lastModifiedTimeOnWeb)
        {
            bool isToBeDownloaded = false;

            if (ConnectionUtility.CheckURLConnectivity2(uri, out lastModifiedTimeOnWeb, 2000))
            {
                // An unset or unreadable stored time is MinValue, whose OA date is 0, so any
                // reachable file counts as new.
                DateTime lastModifiedTime = GetLastModifiedTime();

                // OA comparison good enough to have precision of 1 second.
                isToBeDownloaded = lastModifiedTimeOnWeb.ToOADate() > lastModifiedTime.ToOADate();
            }

            return isToBeDownloaded;
        }

        /// <summary>
        /// Each key replaces its default only when it is present and non-empty. The interval and
        /// attempt keys must also parse above zero, or the default stays. A non-numeric value makes
        /// Convert.ToInt32 throw out of the constructor, and so out of the first Instance access.
        /// </summary>
        private void LoadConfigurationDetails()
        {
            string NotificationFileURL = System.Configuration.ConfigurationSettings.AppSettings.Get("NotificationFileURL");
            if (!string.IsNullOrEmpty(NotificationFileURL))
            {
                _notificationBaseUrl = NotificationFileURL;
            }

            string NotificationFileName = System.Configuration.ConfigurationSettings.AppSettings.Get("NotificationFileName");
            if (!string.IsNullOrEmpty(NotificationFileName))
            {
                _notificationFileName = NotificationFileName;
            }

            string NotificationIntervalHours = System.Configuration.ConfigurationSettings.AppSettings.Get("NotificationIntervalHours");
            if (!string.IsNullOrEmpty(NotificationIntervalHours))
            {
                // Example: "24" makes both the due test and the timer period one day, while "0" or
                // "-5" leaves 168.
                int intervalHours = Convert.ToInt32(NotificationIntervalHours);
                _defaultSceduleIntervalHours = intervalHours > 0 ? intervalHours
                                                                    : _defaultSceduleIntervalHours;
            }

            string NotificationReminderAttempts = System.Configuration.ConfigurationSettings.AppSettings.Get("NotificationReminderAttempts");
            if (!string.IsNullOrEmpty(NotificationReminderAttempts))
            {
                int reminderAttempts = Convert.ToInt32(NotificationReminderAttempts);
                _defaultReminderAttempts = reminderAttempts > 0 ? reminderAttempts
                                                                    : _defaultReminderAttempts;
            }

        }

        /// <summary>
        /// Resolve the Xml file to extract the messages
        /// </summary>
        /// <param name="header"></param>
        /// <param name="messages"></param>
        /// <returns></returns>
        private bool ResolveXml(out string header, out List<CustomMessageBase> messages)
        {
            bool resolved = false;

            messages = null;
            header = string.Empty;

            try
            {
                if (_notificationXmlDocument != null)
                {
                    // Only the language part of the culture name is used, so "de-AT" gives "de".
                    // If no default thread culture was set, the property is null; the resulting
                    // exception is caught below and false is returned.
                    string currentLanguage = CultureInfo.DefaultThreadCurrentCulture.Name.Split(new char[] { '-' })[0];

                    // The code is placed into the XPath as it is, so it must equal the Language
                    // attribute string in the file exactly.
                    XmlNode messageNode = _notificationXmlDocument.SelectSingleNode("/Notification/Message[@Language='" + currentLanguage + "']");

                    if (messageNode == null)
                    {
                        // If the current language is not found, fallback to the English language.
                        messageNode = _notificationXmlDocument.SelectSingleNode("/Notification/Message[@Language='en']");
                    }

                    if (messageNode != null)
                    {
                        // A Message without a Header child throws here and is logged by the catch
                        // as a failed read.
                        header = messageNode.SelectSingleNode("Header").InnerText;

                        //resolve the message node
                        messages = ResolveMessageNode(messageNode);

                        resolved = true;
                    }
                }
            }
            catch (Exception exception)
            {
                DesktopLogger.WriteLine("Failed to read the Notification Xml file.", exception);
            }

            return resolved;
        }

        /// <summary>
        /// Resolve the Message node to extract the message and the link
        /// </summary>
        /// <param name="messageNode"></param>
        /// <returns></returns>
        private List<CustomMessageBase> ResolveMessageNode(XmlNode messageNode)
        {
            // Children are read in document order. Text and Link become entries; any other
            // element, such as Header, is skipped.
            List<CustomMessageBase> messages = new List<CustomMessageBase>();

            if (messageNode.ChildNodes != null)
            {
                foreach (XmlNode node in messageNode.ChildNodes)
                {
                    if (node.Name == "Text")
                    {
                        // A Text with an inner Link becomes one MultiCustomMessage whose parts
                        // keep the child order. Plain text runs between links arrive as #text
                        // nodes and become CustomMessage parts.
                        if (!ContainsLinkNode(node))
                        {
                            messages.Add(new CustomMessage() { Text = node.InnerText });
                        }
                        else
                        {
                            MultiCustomMessage multiMessage = new MultiCustomMessage();

                            if (node.ChildNodes != null)
                            {
                                foreach (XmlNode childnode in node.ChildNodes)
                                {
                                    if (childnode.Name == "Link")
                                    {
                                        multiMessage.Parts.Add(new CustomLink() { Text = childnode.InnerText });
                                    }
                                    else
                                    {
                                        multiMessage.Parts.Add(new CustomMessage() { Text = childnode.InnerText });
                                    }
                                }

                                messages.Add(multiMessage);
                            }
                        }
                    }
                    else if (node.Name == "Link")
                    {
                        messages.Add(new CustomLink() { Text = node.InnerText });
                    }
                }
            }

            return messages;
        }
        
        /// <summary>
        /// A plain substring test on the inner markup. A Link written with attributes or
        /// self-closed does not contain "&lt;Link&gt;", so its Text is shown as plain text.
        /// </summary>
        private bool ContainsLinkNode(XmlNode node)
        {
            return node.InnerXml.Contains("<Link>");
        }

        /// <summary>
        /// The document becomes current only when its trust status is EverythingIsFine. Any other
        /// status throws, is logged below, and leaves the earlier document in place with a false
        /// result.
        /// </summary>
        private bool DownloadNotification(Uri webNotificationUri)
        {
            bool isDownloaded = false;

            try
            {
                XmlDocument xdoc = new XmlDocument();

                if (ConnectionUtility.ConnectAndLoad(webNotificationUri, out xdoc))
                {
                    if (XMLFileValidator.GetTrustStatus(xdoc) == TrustStatus.EverythingIsFine)
                    {
                        _notificationXmlDocument = xdoc;
                        isDownloaded = true;
                    }
                    else
                    {
                        throw new Exception("Notification file is not signed. Validation of signature failed.");
                    }
                }
            }
            catch(WebException webexception)
            {
                DesktopLogger.WriteLine("Failed to download the Notification Xml file.", webexception);
            }
            catch (Exception exception)
            {
                DesktopLogger.WriteLine("Failed to download the Notification Xml file.", exception);
            }

            return isDownloaded;
        }

        /// <summary>
        /// There are two paths. A newer file on the web is downloaded and its modification time
        /// stored. Otherwise, while a reminder is pending with attempts left, the same notice is
        /// fetched again from the web, or from the disk cache when the web is unreachable.
        /// </summary>
        private bool CheckAndDownloadNotification()
        {
            bool isDownloaded = false;

            try
            {
                if (!string.IsNullOrEmpty(_notificationBaseUrl)
                    && !string.IsNullOrEmpty(_notificationFileName))
                {
                    Uri baseUri = new Uri(_notificationBaseUrl);
                    string relativeUri = _notificationFileName;

                    Uri webNotificationUri;

                    //Create the Uri
                    if (Uri.TryCreate(baseUri, relativeUri, out webNotificationUri))
                    {
                        DateTime lastModifiedTime;

                        //check for updation
                        if (CheckForNotificationUpdate(webNotificationUri, out lastModifiedTime))
                        {
                            //new file available
                            //download the file
                            //if success , save last modified date time

                            if (isDownloaded = DownloadNotification(webNotificationUri))
                            {
                                // Stored only after a successful download, so a failed load or
                                // signature keeps the old time and the next run tries again.
                                SetModificationDate(lastModifiedTime);
                            }
                        }
                        else
                        {
                            //if the capability is enabled
                            if (IsReminderNeeded())
                            {
                                //if url is available load else load cache notification
                                if (ConnectionUtility.CheckURLConnectivity2(webNotificationUri, 2000))
                                {
                                    // The reminder path stores no modification time, so this
                                    // refetch does not change what counts as new.
                                    isDownloaded = DownloadNotification(webNotificationUri);
                                }
                                else
                                {
                                    // A cached file that fails its signature check throws,
                                    // reaching the catch below with a false result.
                                    isDownloaded = LoadCachedNotification();
                                }
                            }
                        }
                    }
                }
            }
            catch (WebException webexception)
            {
                DesktopLogger.WriteLine("Failed to check and download the Notification Xml file.", webexception);
            }
            catch (Exception exception)
            {
                DesktopLogger.WriteLine("Failed to check and download the Notification Xml file.", exception);
            }

            return isDownloaded;
        }

        /// <summary>
        /// Removes the disk copy once a notice is accepted or its reminders end, so
        /// LoadCachedNotification finds nothing afterwards.
        /// </summary>
        private void DeleteCachedNotification()
        {
            string cachedNotificationPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Evritra\\WRITEit\\ToastNotification\\", "Notification_Cached.xml");

            if (File.Exists(cachedNotificationPath))
            {
                File.Delete(cachedNotificationPath);
            }
        }

        private bool LoadCachedNotification()
        {
            bool isLoaded = false;

            string cachedNotificationPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Evritra\\WRITEit\\ToastNotification\\", "Notification_Cached.xml");

            if (File.Exists(cachedNotificationPath))
            {
                XmlDocument cachedXmlNotification = new XmlDocument();
                // External resources named in the file are not resolved while it loads.
                cachedXmlNotification.XmlResolver = null;
                // Whitespace is kept as it was signed.
                cachedXmlNotification.PreserveWhitespace = true;
                cachedXmlNotification.Load(cachedNotificationPath);

                if (XMLFileValidator.GetTrustStatus(cachedXmlNotification) == TrustStatus.EverythingIsFine)
                {
                    _notificationXmlDocument = cachedXmlNotification;
                    isLoaded = true;
                }
                else
                {
                    throw new Exception("Notification file is not signed. Validation of signature failed.");
                }
            }

            return isLoaded;
        }

        /// <summary>
        /// Needs both the stored flag and a stored count above zero.
        /// </summary>
        private bool IsReminderNeeded()
        {
            bool reminderNeeded = false;

            SettingsManager.Instance.TryGet<bool>(SettingsKey.IsReminderNeeded, out reminderNeeded, SettingsLocation.Common);

            if (reminderNeeded && GetRemainingReminderAttempts() > 0)
            {
                return true;
            }

            return false;
        }  

        #region Settings Accessors

        /// <summary>
        /// An absent or empty value, or a failed settings read, gives MinValue.
        /// </summary>
        private DateTime GetLastModifiedTime()
        {
            DateTime lastModifiedTime = DateTime.MinValue;

            try
            {
                string lastModifiedTimeString = "";
                if (SettingsManager.Instance.TryGet<string>(SettingsKey.NotificationLastModifiedTime, out lastModifiedTimeString, SettingsLocation.Common)
                    && !string.IsNullOrEmpty(lastModifiedTimeString))
                {
                    try
                    {
                        // Parsed in the invariant form SetModificationDate writes. If that fails the
                        // value is MinValue and the file is downloaded again.
                        lastModifiedTime = DateTime.ParseExact(lastModifiedTimeString, TimeFormat, CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        lastModifiedTime = DateTime.MinValue;
                    }
                }
            }
            catch
            {
            }

            return lastModifiedTime;
        }

        /// <summary>
        /// Any failure gives MinValue, which makes IsTimeToRunNotification return true.
        /// </summary>
        private DateTime GetLastCheckTime()
        {
            DateTime lastCheckedTime = DateTime.MinValue;

            try
            {
                string lastCheckedTimeString = "";
                if (SettingsManager.Instance.TryGet<string>(SettingsKey.NotificationLastCheckedTime, out lastCheckedTimeString, SettingsLocation.Common)
                    && !string.IsNullOrEmpty(lastCheckedTimeString))
                {
                    try
                    {
                        // A time stored before it was written in the invariant form was written in
                        // the current culture's format, and is read in that one.
                        if (!DateTime.TryParseExact(lastCheckedTimeString, TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out lastCheckedTime))
                        {
                            lastCheckedTime = Convert.ToDateTime(lastCheckedTimeString);
                        }
                    }
                    catch
                    {
                        lastCheckedTime = DateTime.MinValue;
                    }
                }
            }
            catch
            {
            }

            return lastCheckedTime;
        }
        

        private void SetRemainingReminderAttempts(int remainingAttempts)
        {
            SettingsManager.Instance.Set<int>(SettingsKey.NotificationReminderAttempts, remainingAttempts, SettingsLocation.Common);
        }

        /// <summary>
        /// Written to the millisecond in the invariant form that GetLastModifiedTime parses.
        /// </summary>
        private void SetModificationDate(DateTime modifiedTime)
        {
            SettingsManager.Instance.Set<string>(SettingsKey.NotificationLastModifiedTime, modifiedTime.ToString(TimeFormat, CultureInfo.InvariantCulture), SettingsLocation.Common);
        }

        private void SetNotificationCheckTime(DateTime notificationCheckTime)
        {
            // Written in the same invariant form as the modification time, so any culture reads it.
            SettingsManager.Instance.Set<string>(SettingsKey.NotificationLastCheckedTime, notificationCheckTime.ToString(TimeFormat, CultureInfo.InvariantCulture), SettingsLocation.Common);
        }

        /// <summary>
        /// Turning the reminder on spends an attempt. A positive count drops by one, while zero or
        /// less restarts at the default minus one, so 2 gives 1. Turning it off sets the count to
        /// 0. Any settings failure is swallowed, leaving whatever was stored.
        /// </summary>
        private void SetReminder(bool reminderValue)
        {
            try
            {
                SettingsManager.Instance.Set<bool>(SettingsKey.IsReminderNeeded, reminderValue, SettingsLocation.Common);

                if (reminderValue)
                {
                    int remainingAttempts = GetRemainingReminderAttempts();
                    if (remainingAttempts > 0)
                    {
                        //reduce this , since the capability is been used once
                        SetRemainingReminderAttempts(remainingAttempts - 1);
                    }
                    else
                    {
                        SetRemainingReminderAttempts(_defaultReminderAttempts - 1);
                    }
                }
                else
                {
                    SetRemainingReminderAttempts(0);
                }
            }
            catch
            {
            }
        }
        #endregion

        /// <summary>
        /// Drops the current document and stops the timer, but messages held for Reshow stay. A
        /// later Run starts a new timer, and a later download sets a new document.
        /// </summary>
        public void Close()
        {
            // Nullify the node.
            _notificationXmlDocument = null;

            if (_notificationTimer != null)
            {
                _notificationTimer.Stop();
                _notificationTimer = null;
            }
        }

        #region Singleton
       /// <summary>
       /// Set by the first Instance access and never cleared, not even by Close.
       /// </summary>
       private static NewsUpdateNotification _instance;

        #endregion
    }
}
