using System;

namespace com.evritra.utilities.Update
{
    /// <summary>
    /// Results of the update steps. Callers class a result as an error by the "ERROR" prefix of its name.
    /// </summary>
    public enum ReturnType
    {
        SUCCESS,
        NO_UPDATE_REQUIRED,
        UPDATE_AVAILABLE,
        UPDATE_DOWNLOAD_STARTED,
        UPDATE_DOWNLOAD_COMPLETED,
        UPDATE_INSTALL_STARTED,
        // The update description could not be read as XML.
        ERROR_UPDATE_XML_LOAD_FAILED,
        // No valid address of the update description is configured.
        ERROR_APPLICATION_UPDATE_URI_NULL,
        // The update description is not signed.
        ERROR_APPLICATION_UPDATE_PUBLISHER_NOT_FOUND,
        // The description lacks the version, address or checksum of a package.
        ERROR_UPDATE_VALUES_NOT_FOUND,
        // The downloaded package does not match the checksum of the description.
        ERROR_APPLICATION_UPDATE_CHECKSUM_FAILED,
        // The update description is signed, but not by the trusted publisher.
        ERROR_APPLICATION_UPDATE_SIGNATURE_FAILED,
        // The signature of the description does not match its content.
        ERROR_XML_SIGNATURE_FAILED,
        // The update server could not be reached.
        ERROR_UPDATE_CHECK_FAILED,
        // The package could not be downloaded, or the download was cancelled.
        ERROR_UPDATE_DOWNLOAD_FAILED
    }

    public enum UpdateState
    {
        NotStarted,
        CheckingForUpdate,
        CheckUpdateComplete,
        CheckUpdateFailed,
        UpdatesAvailable,
        Downloading,
        Completed,
        Running,
        Failed,
        // No update work going on: the idle state.
        None = NotStarted
    }

    public enum UpdateType
    {
        Application,
        Language
    }

    public enum Status
    {
        NoUpdate,
        InProgress,
        UpdateAvailable,
        ErrorOccured
    }

    public class CombinedReturnType
    {
        public ReturnType AutoUpdateResult { get; set; }
        public ReturnType LanguageUpdateResult { get; set; }

        public override string ToString()
        {
            return "Application: " + AutoUpdateResult + ", Language: " + LanguageUpdateResult;
        }
    }

    public class UdpateStatusDetails
    {
        public string Message { get; set; }
        public Status Status { get; set; }
    }

    public class ApplicationUpdateStatus
    {
        public UdpateStatusDetails AutoUpdateDetails { get; set; }
        public UdpateStatusDetails LanguageUpdateDetails { get; set; }
    }

    /// <summary>A language pack as the update description lists it (names use underscores, e.g. "de_DE").</summary>
    public class LanguageUpdateDetail
    {
        public string Name;
        public Version Version;
        public Uri Url;
        public string Checksum;
    }

    public delegate void OnCheckCompleted(object source, CombinedReturnType checkResult);
    public delegate void OnDownloadProgressChanged(object source, UpdateType updateType, CombinedReturnType results);
    public delegate void OnDownloadCompleted(object source, UpdateType updateType, CombinedReturnType results);
}
