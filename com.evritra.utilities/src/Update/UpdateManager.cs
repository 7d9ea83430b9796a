using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml;
using Evritra.CertificateValidation;

namespace com.evritra.utilities.Update
{
    /// <summary>
    /// Checks the signed update description for a newer application and, with the MyScript engine,
    /// for newer language packs; downloads and installs what was approved. Events carry the source
    /// that started the check, so each subscriber can tell its own.
    /// States: NotStarted, CheckingForUpdate, then CheckUpdateComplete (an update was found) or
    /// CheckUpdateFailed, Downloading, Completed or Failed, Running (the application's installer started).
    /// ResetState and Cleanup return to NotStarted.
    /// </summary>
    public class UpdateManager
    {
        /// <summary>Address of the update description, from the "UpdateDescriptionURL" app setting.</summary>
        public static string UpdateDescriptionURL = ConfigurationManager.AppSettings["UpdateDescriptionURL"] ?? "https://update.example/WRITEit/Update/Update.xml";

        internal static string DownloadFolder = Path.Combine(Path.GetTempPath(), "Evritra", "WRITEit", "Update");

        private object _source;
        private bool _withLanguages;
        private bool _checking;

        private static UpdateManager _instance = new UpdateManager();

        public static UpdateManager Instance
        {
            get { return _instance; }
        }

        public event OnCheckCompleted CheckCompleted;
        public event OnDownloadProgressChanged DownloadProgressChanged;
        public event OnDownloadCompleted DownloadCompleted;

        public UpdateState State { get; private set; }
        public bool IsTriggeredByUser { get; private set; }
        public bool IsAsync { get; private set; }
        public bool OnFirstRun { get; set; }
        public bool CancelledDownload { get; private set; }

        private Updater[] Updaters
        {
            get { return new Updater[] { AutoUpdateManager.Instance, LanguageUpdateManager.Instance }; }
        }

        private CombinedReturnType Results
        {
            get { return new CombinedReturnType() { AutoUpdateResult = AutoUpdateManager.Instance.Result, LanguageUpdateResult = LanguageUpdateManager.Instance.Result }; }
        }

        public object GetSource()
        {
            return _source;
        }

        /// <summary>Language packs are checked only for the MyScript engine.</summary>
        public void Init(string recoEngine)
        {
            _withLanguages = recoEngine == "MyScript";
        }

        /// <summary>Checks on this thread; CheckCompleted is raised before this returns.</summary>
        public void Start(object source, bool isTriggeredByUser)
        {
            if (Begin(source, isTriggeredByUser, false))
            {
                Check();
            }
        }

        public void StartAsync(object source, bool isTriggeredByUser)
        {
            if (Begin(source, isTriggeredByUser, true))
            {
                new Thread(Check) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// False, and nothing changes, while a check runs: from its start until its CheckCompleted
        /// handlers have returned.
        /// </summary>
        private bool Begin(object source, bool isTriggeredByUser, bool isAsync)
        {
            if (_checking)
            {
                return false;
            }
            _checking = true;
            _source = source;
            IsTriggeredByUser = isTriggeredByUser;
            IsAsync = isAsync;
            CancelledDownload = false;
            // A check in the background leaves the state idle until it ends, so the window that
            // started it at launch carries on (MainWindow closes on any other state).
            if (!isAsync)
            {
                State = UpdateState.CheckingForUpdate;
            }
            AutoUpdateManager.Instance.AutoUpdateLastCheck = DateTime.Now;
            return true;
        }

        private void Check()
        {
            ReturnType error = ReturnType.SUCCESS;
            XmlDocument description = null;
            Uri uri;
            if (!Uri.TryCreate(UpdateDescriptionURL, UriKind.Absolute, out uri))
            {
                error = ReturnType.ERROR_APPLICATION_UPDATE_URI_NULL;
            }
            else
            {
                try
                {
                    ConnectionUtility.ConnectAndLoad(uri, out description);
                    TrustStatus trust = XMLFileValidator.GetTrustStatus(description);
                    error = trust == TrustStatus.NotSigned ? ReturnType.ERROR_APPLICATION_UPDATE_PUBLISHER_NOT_FOUND
                        : trust == TrustStatus.NotTrusted ? ReturnType.ERROR_APPLICATION_UPDATE_SIGNATURE_FAILED
                        : trust == TrustStatus.SignatureInvalid ? ReturnType.ERROR_XML_SIGNATURE_FAILED : error;
                }
                catch (WebException ex)
                {
                    DesktopLogger.WriteLine("UpdateManager.Check : The update description could not be read.", ex);
                    error = ReturnType.ERROR_UPDATE_CHECK_FAILED;
                }
                catch (Exception ex)
                {
                    DesktopLogger.WriteLine("UpdateManager.Check : The update description could not be loaded.", ex);
                    error = ReturnType.ERROR_UPDATE_XML_LOAD_FAILED;
                }
            }
            foreach (Updater updater in Updaters)
            {
                updater.Result = updater is LanguageUpdateManager && !_withLanguages ? ReturnType.SUCCESS
                    : error != ReturnType.SUCCESS ? error : updater.Check(description);
                updater.State = updater.Result == ReturnType.UPDATE_AVAILABLE ? UpdateState.CheckUpdateComplete
                    : updater.Result.ToString().StartsWith("ERROR") ? UpdateState.CheckUpdateFailed : UpdateState.NotStarted;
            }
            State = Updaters.Any(u => u.State == UpdateState.CheckUpdateComplete) ? UpdateState.CheckUpdateComplete
                : Updaters.Any(u => u.State == UpdateState.CheckUpdateFailed) ? UpdateState.CheckUpdateFailed : UpdateState.NotStarted;
            if (CheckCompleted != null)
            {
                CheckCompleted(_source, Results);
            }
            _checking = false;
        }

        /// <summary>
        /// Starts downloading, on a thread of its own, the updates found and approved (IsApprovedToRun).
        /// DownloadProgressChanged reports each step and DownloadCompleted the end.
        /// </summary>
        public ReturnType DownLoadUpdate(object source)
        {
            List<Updater> work = Updaters.Where(u => u.IsApprovedToRun && u.State == UpdateState.CheckUpdateComplete).ToList();
            if (source != _source || work.Count == 0)
            {
                return ReturnType.ERROR_UPDATE_DOWNLOAD_FAILED;
            }
            State = UpdateState.Downloading;
            work.ForEach(u => u.State = UpdateState.Downloading);
            new Thread(() =>
            {
                foreach (Updater updater in work)
                {
                    updater.Result = updater.Download();
                    updater.State = updater.Result == ReturnType.UPDATE_DOWNLOAD_COMPLETED ? UpdateState.Completed : UpdateState.Failed;
                    ReportProgress(updater);
                }
                State = work.All(u => u.State == UpdateState.Completed) ? UpdateState.Completed : UpdateState.Failed;
                if (DownloadCompleted != null)
                {
                    DownloadCompleted(_source, work[0].Type, Results);
                }
            }) { IsBackground = true }.Start();
            return ReturnType.UPDATE_DOWNLOAD_STARTED;
        }

        internal void ReportProgress(Updater updater)
        {
            if (DownloadProgressChanged != null)
            {
                DownloadProgressChanged(_source, updater.Type, Results);
            }
        }

        /// <summary>Installs the approved, completely downloaded updates.</summary>
        public CombinedReturnType RunUpdate(object source)
        {
            foreach (Updater updater in Updaters)
            {
                if (source == _source && updater.IsApprovedToRun && updater.State == UpdateState.Completed)
                {
                    State = updater.State = UpdateState.Running;
                    updater.Result = updater.Run();
                }
            }
            // A language pack is only set aside for the next start: unless the application's
            // installer runs, the updates are idle again.
            if (LanguageUpdateManager.Instance.State == UpdateState.Running)
            {
                LanguageUpdateManager.Instance.State = UpdateState.NotStarted;
                State = AutoUpdateManager.Instance.State == UpdateState.Running ? UpdateState.Running : UpdateState.NotStarted;
            }
            return Results;
        }

        public void CancelDownload()
        {
            if (State == UpdateState.Downloading)
            {
                CancelledDownload = true;
            }
        }

        public void ResetState()
        {
            State = UpdateState.NotStarted;
            foreach (Updater updater in Updaters)
            {
                updater.State = UpdateState.NotStarted;
            }
        }

        /// <summary>Forgets the last check, its approvals and its source, and deletes the downloads.</summary>
        public void Cleanup()
        {
            foreach (Updater updater in Updaters)
            {
                updater.Cleanup();
            }
            State = UpdateState.NotStarted;
            _source = null;
        }
    }
}
