using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml;
using com.evritra.utilities.Resources.Strings;

namespace com.evritra.utilities.Update
{
    /// <summary>
    /// The MyScript language packs: the &lt;Language Name Version Url Checksum&gt; elements of the
    /// update description. A pack is offered for the configured, OS and best-fit languages when it is
    /// missing or older than offered. An installed pack is "Name.res" in LanguageFolder with its version
    /// in "Name.version"; a downloaded pack waits in its Pending folder until the next start, when the
    /// engine has not loaded it yet.
    /// </summary>
    public class LanguageUpdateManager : Updater
    {
        /// <summary>Folder of the language packs, from the "LanguagePackFolder" app setting.</summary>
        public static string LanguageFolder = ConfigurationManager.AppSettings["LanguagePackFolder"]
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Evritra", "WRITEit", "Myscript", "Languages");

        private XmlDocument _updates;
        private List<LanguageUpdateDetail> _packs = new List<LanguageUpdateDetail>();
        private LanguageUpdateDetail _current;

        private static LanguageUpdateManager _instance = new LanguageUpdateManager();

        public static LanguageUpdateManager Instance
        {
            get { return _instance; }
        }

        public string ConfiguredLanguage { get; set; }
        public string CurrentOSLanguage { get; set; }
        public string BestFitLanguage { get; set; }

        internal override UpdateType Type
        {
            get { return UpdateType.Language; }
        }

        private static string Installed(string name, string extension = ".res")
        {
            return Path.Combine(LanguageFolder, name + extension);
        }

        private static string Pending(string name, string extension = ".res")
        {
            return Path.Combine(LanguageFolder, "Pending", name + extension);
        }

        /// <summary>
        /// Finds the language in the last update description (kept as Updates.xml in LanguageFolder,
        /// so it is known from the start of a run on).
        /// </summary>
        public bool GetLanguageDetailsFromUpdates(string name, out LanguageUpdateDetail detail)
        {
            detail = null;
            try
            {
                if (_updates == null && File.Exists(Installed("Updates", ".xml")))
                {
                    _updates = new XmlDocument() { XmlResolver = null };
                    _updates.Load(Installed("Updates", ".xml"));
                }
                XmlElement element = _updates == null ? null
                    : _updates.SelectNodes("/Update/Language").Cast<XmlElement>().FirstOrDefault(e => e.GetAttribute("Name") == name);
                if (element != null)
                {
                    detail = new LanguageUpdateDetail() { Name = name };
                    return Read(element, out detail.Version, out detail.Url, out detail.Checksum);
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("LanguageUpdateManager : The kept update description could not be read.", ex);
            }
            return false;
        }

        /// <summary>A language is supported when its pack is installed or the updates offer it.</summary>
        public bool IsSupportedLanguage(string name)
        {
            LanguageUpdateDetail detail;
            return File.Exists(Installed(name)) || GetLanguageDetailsFromUpdates(name, out detail);
        }

        internal override ReturnType Check(XmlDocument description)
        {
            _updates = description;
            try
            {
                Directory.CreateDirectory(LanguageFolder);
                description.Save(Installed("Updates", ".xml"));
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("LanguageUpdateManager.Check : The update description could not be kept.", ex);
            }
            _packs.Clear();
            foreach (string name in new[] { ConfiguredLanguage, CurrentOSLanguage, BestFitLanguage }.Where(n => !string.IsNullOrEmpty(n)).Distinct())
            {
                LanguageUpdateDetail detail;
                if (GetLanguageDetailsFromUpdates(name, out detail))
                {
                    Version installed;
                    if (!File.Exists(Installed(name)) || !File.Exists(Installed(name, ".version"))
                        || !Version.TryParse(File.ReadAllText(Installed(name, ".version")), out installed) || detail.Version > installed)
                    {
                        _packs.Add(detail);
                    }
                }
                else if (detail != null)
                {
                    return ReturnType.ERROR_UPDATE_VALUES_NOT_FOUND;
                }
            }
            return _packs.Count > 0 ? ReturnType.UPDATE_AVAILABLE : ReturnType.NO_UPDATE_REQUIRED;
        }

        internal override ReturnType Download()
        {
            ReturnType result = ReturnType.UPDATE_DOWNLOAD_COMPLETED;
            foreach (LanguageUpdateDetail pack in _packs)
            {
                _current = pack;
                result = Fetch(pack.Url, pack.Checksum, Path.Combine(Folder, pack.Name + ".res"));
                if (result != ReturnType.UPDATE_DOWNLOAD_COMPLETED)
                {
                    break;
                }
            }
            return result;
        }

        /// <summary>Moves the downloaded packs to the Pending folder; UpdatePendingLanguagePack installs them.</summary>
        internal override ReturnType Run()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Pending("")));
                foreach (LanguageUpdateDetail pack in _packs)
                {
                    File.Copy(Path.Combine(Folder, pack.Name + ".res"), Pending(pack.Name), true);
                    File.WriteAllText(Pending(pack.Name, ".version"), pack.Version.ToString());
                }
                return ReturnType.UPDATE_INSTALL_STARTED;
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("LanguageUpdateManager.Run : The language packs could not be set aside.", ex);
                return ReturnType.UPDATE_DOWNLOAD_COMPLETED;
            }
        }

        /// <summary>Installs the packs that a previous run downloaded, before the engine loads them.</summary>
        public void UpdatePendingLanguagePack()
        {
            try
            {
                if (Directory.Exists(Path.GetDirectoryName(Pending(""))))
                {
                    foreach (string pack in Directory.GetFiles(Path.GetDirectoryName(Pending("")), "*.res"))
                    {
                        string name = Path.GetFileNameWithoutExtension(pack);
                        File.Copy(Pending(name, ".version"), Installed(name, ".version"), true);
                        File.Copy(pack, Installed(name), true);
                        File.Delete(pack);
                        File.Delete(Pending(name, ".version"));
                    }
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("LanguageUpdateManager.UpdatePendingLanguagePack : A language pack could not be installed.", ex);
            }
        }

        public override string GetProgressMessage()
        {
            return GetProgressMessage(Resource.LangUpdate_Header + " " + (_current != null ? _current.Name : ""));
        }
    }
}
