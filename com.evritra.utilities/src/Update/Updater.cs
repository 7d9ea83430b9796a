using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Xml;
using com.evritra.utilities.Resources.Strings;

namespace com.evritra.utilities.Update
{
    /// <summary>
    /// One kind of update (the application or its language packs): what the last check found, the
    /// download of its packages with their SHA-256 checksums, and their installation.
    /// </summary>
    public abstract class Updater
    {
        private long _received;
        private long _length;

        public UpdateState State { get; internal set; }
        public bool IsApprovedToRun { get; set; }
        public int PercentageDownloaded { get; private set; }

        internal ReturnType Result;

        internal abstract UpdateType Type { get; }

        /// <summary>Reads what the signed update description offers for this kind of update.</summary>
        internal abstract ReturnType Check(XmlDocument description);

        internal abstract ReturnType Download();

        internal abstract ReturnType Run();

        public abstract string GetProgressMessage();

        /// <summary>Downloads land here until they are installed; Cleanup deletes the folder.</summary>
        protected string Folder
        {
            get { return Path.Combine(UpdateManager.DownloadFolder, Type.ToString()); }
        }

        public void Cleanup()
        {
            State = UpdateState.NotStarted;
            IsApprovedToRun = false;
            Result = ReturnType.SUCCESS;
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (Exception)
            {
            }
        }

        protected string GetProgressMessage(string name)
        {
            return string.Format(Resource.Update_ProgressMessage, name, _received / 1024, _length / 1024);
        }

        /// <summary>
        /// Reads a package element of the description: Version, Url (relative to the description's
        /// address) and Checksum (SHA-256, hex). False when one of them is missing or malformed.
        /// </summary>
        protected static bool Read(XmlElement element, out Version version, out Uri url, out string checksum)
        {
            version = null;
            url = null;
            checksum = element != null ? element.GetAttribute("Checksum") : "";
            Uri location;
            return element != null && Version.TryParse(element.GetAttribute("Version"), out version)
                && element.GetAttribute("Url") != ""
                && Uri.TryCreate(UpdateManager.UpdateDescriptionURL, UriKind.Absolute, out location)
                && Uri.TryCreate(location, element.GetAttribute("Url"), out url)
                && checksum != "";
        }

        /// <summary>
        /// Downloads a package to the path, reporting progress, and compares its SHA-256 with the
        /// checksum. A failed, cancelled or mismatching download leaves no file behind.
        /// </summary>
        protected ReturnType Fetch(Uri url, string checksum, string path)
        {
            ReturnType result = ReturnType.ERROR_UPDATE_DOWNLOAD_FAILED;
            _received = _length = 0;
            PercentageDownloaded = 0;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (WebResponse response = WebRequest.Create(url).GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = File.Create(path))
                using (SHA256 sha = SHA256.Create())
                {
                    _length = response.ContentLength;
                    byte[] buffer = new byte[65536];
                    int count;
                    while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (UpdateManager.Instance.CancelledDownload)
                        {
                            throw new OperationCanceledException();
                        }
                        output.Write(buffer, 0, count);
                        sha.TransformBlock(buffer, 0, count, null, 0);
                        _received += count;
                        int percentage = _length > 0 ? (int)(_received * 100 / _length) : 0;
                        if (percentage != PercentageDownloaded)
                        {
                            PercentageDownloaded = percentage;
                            UpdateManager.Instance.ReportProgress(this);
                        }
                    }
                    sha.TransformFinalBlock(buffer, 0, 0);
                    result = string.Equals(BitConverter.ToString(sha.Hash).Replace("-", ""), checksum, StringComparison.OrdinalIgnoreCase)
                        ? ReturnType.UPDATE_DOWNLOAD_COMPLETED : ReturnType.ERROR_APPLICATION_UPDATE_CHECKSUM_FAILED;
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Updater.Fetch : Failed to download " + url, ex);
            }
            if (result != ReturnType.UPDATE_DOWNLOAD_COMPLETED && File.Exists(path))
            {
                File.Delete(path);
            }
            return result;
        }
    }
}
