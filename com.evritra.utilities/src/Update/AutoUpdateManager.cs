using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;
using com.evritra.utilities.Resources.Strings;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;

namespace com.evritra.utilities.Update
{
    /// <summary>
    /// The application update: the &lt;Application Version Url Checksum Arguments&gt; element of the
    /// update description names an installer, which is offered when its version is above the running one.
    /// </summary>
    public class AutoUpdateManager : Updater
    {
        /// <summary>Version of the running program.</summary>
        public static Version CurrentVersion = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;

        private Version _version;
        private Uri _url;
        private string _checksum;
        private string _arguments;
        private string _package;

        private static AutoUpdateManager _instance = new AutoUpdateManager();

        public static AutoUpdateManager Instance
        {
            get { return _instance; }
        }

        /// <summary>Start of the last check: in an earlier run as the program stored it (AutoUpdate_LastChecked), DateTime.MinValue before the first.</summary>
        public DateTime AutoUpdateLastCheck { get; internal set; }

        private AutoUpdateManager()
        {
            DateTime time;
            DateTime.TryParse(SettingsManager.Instance.Get<string>(SettingsKey.AutoUpdate_LastChecked, SettingsLocation.User), out time);
            AutoUpdateLastCheck = time;
        }

        /// <summary>Hours between scheduled checks, from the "AutoUpdateIntervalHours" app setting.</summary>
        public readonly int AutoUpdateIntervalHours = int.Parse(ConfigurationManager.AppSettings["AutoUpdateIntervalHours"] ?? "24");

        /// <summary>The running version and, once a check found one, the offered one: "1.0.0.0 to 1.1.0.0".</summary>
        public string VersionInfo
        {
            get { return CurrentVersion + (_version != null ? " to " + _version : ""); }
        }

        internal override UpdateType Type
        {
            get { return UpdateType.Application; }
        }

        internal override ReturnType Check(XmlDocument description)
        {
            XmlElement application = description.SelectSingleNode("/Update/Application") as XmlElement;
            if (!Read(application, out _version, out _url, out _checksum))
            {
                return ReturnType.ERROR_UPDATE_VALUES_NOT_FOUND;
            }
            _arguments = application.GetAttribute("Arguments");
            return _version > CurrentVersion ? ReturnType.UPDATE_AVAILABLE : ReturnType.NO_UPDATE_REQUIRED;
        }

        internal override ReturnType Download()
        {
            _package = Path.Combine(Folder, Path.GetFileName(_url.LocalPath));
            return Fetch(_url, _checksum, _package);
        }

        /// <summary>
        /// Starts the installer and notes the version it replaces (IsApplicationUpdated,
        /// AppUpdated_Version) for the next start; on failure the result stays "downloaded".
        /// </summary>
        internal override ReturnType Run()
        {
            try
            {
                Process.Start(new ProcessStartInfo(_package, _arguments) { UseShellExecute = true });
                SettingsManager.Instance.Set(SettingsKey.IsApplicationUpdated, true, SettingsLocation.User);
                SettingsManager.Instance.Set(SettingsKey.AppUpdated_Version, CurrentVersion.ToString(), SettingsLocation.User);
                return ReturnType.UPDATE_INSTALL_STARTED;
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("AutoUpdateManager.Run : The installer did not start.", ex);
                return ReturnType.UPDATE_DOWNLOAD_COMPLETED;
            }
        }

        public override string GetProgressMessage()
        {
            return GetProgressMessage(Resource.AutoUpdate_Header + " " + _version);
        }

        /// <summary>Cancels a running download of the application update.</summary>
        public void Stop()
        {
            if (State == UpdateState.Downloading)
            {
                UpdateManager.Instance.CancelDownload();
            }
        }
    }
}
