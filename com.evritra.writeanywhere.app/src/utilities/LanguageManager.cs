/*
 * Works out which culture the application runs in. It draws on four sources: the UI language saved
 * in global settings, the operating system's current culture, the best match an engine helper
 * picks for that culture, and a fixed en-US default. A single lazily created instance does all of
 * this in its constructor. It reads the recognition engine setting, and for the MyScript engine it
 * finishes any pending language pack update and passes the configured, OS and best-fit names to
 * LanguageUpdateManager in underscore form. Callers can then make one stored culture the default
 * thread culture, read the preferred culture's name, or turn a numeric language ID into a culture
 * name through a fixed table.
 */
namespace com.evritra.utilities
{
    using com.evritra.rallazo.pil.model;
    using com.evritra.utilities.Update;
    using com.evritra.writeanywhere.app;
    using com.evritra.writeanywhere.Settings;
    using com.evritra.writeanywhere.Settings.Enumerations;
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// Settings and the update manager use underscore names such as "en_US", while CultureInfo uses
    /// hyphens. The class converts between the two forms wherever a name crosses that boundary.
    /// </summary>
    public class LanguageManager
    {
        /// <summary>
        /// A const is a compile-time value, so it can be used here even though it is declared
        /// below. "en_US" becomes "en-US" before the CultureInfo is built.
        /// </summary>
        public CultureInfo DefaultCultureInfo = new CultureInfo(DEFAULTLANGUAGESTR.Replace('_', '-'));
        private const string DEFAULTLANGUAGESTR = "en_US";
        /// <summary>
        /// Set to true by Initialze only when the saved UI language is non-empty and passes
        /// InitWASettings.IsSupportedLanguage.
        /// </summary>
        private bool isLanguageLoadedFromConfiguration;
        /// <summary>
        /// Set by Initialze to whether the engine helper returned a best-fit culture for the OS
        /// culture.
        /// </summary>
        private bool isLanguageSupported;
        /// <summary>
        /// Stays null when the setting is missing, empty or unsupported. SetConfiguredCulture and
        /// CurrentLanguage must allow for that.
        /// </summary>
        public CultureInfo ConfiguredCultureInfo;
        public CultureInfo SystemCultureInfo;
        /// <summary>
        /// After construction this is never null, because Initialze falls back to
        /// DefaultCultureInfo when no best fit is found.
        /// </summary>
        public CultureInfo BestFitCultureInfo;
        private static LanguageManager _instance;
        public RecoEngine CurrentRecoEngine
        {
            get
            {
                return this.currentRecoEngine;
            }
            set
            {
                this.currentRecoEngine = value;
            }
        }
        private RecoEngine currentRecoEngine;
        /// <summary>
        /// Maps numeric language IDs to culture-name strings. It is filled once by
        /// LoadLanguageIdDictionary and read by GetCultureInfoLanguageNameFromLanguageID.
        /// </summary>
        public Dictionary<ushort, string> languageIdDictionary;

        /// <summary>
        /// The engine is read first because both the pending-update step and Initialze branch on
        /// it. Any pending language pack update completes before the settings and OS culture are
        /// examined.
        /// </summary>
        private LanguageManager()
        {
            currentRecoEngine = ConvertToLocalRecoEngine(com.evritra.writeanywhere.app.InitWASettings.SetOCREngine());
            if(currentRecoEngine == RecoEngine.MyScript)
            {
                CompletePendingLanguagePackUpdate();
            }
            Initialze();
        }

        /// <summary>
        /// Casts between the two enums by underlying integer value, so it relies on their members
        /// having matching numbers.
        /// </summary>
        private RecoEngine ConvertToLocalRecoEngine(com.evritra.rallazo.pil.model.RecoEngine recoEngine)
        {

            return (RecoEngine)recoEngine;
        }

        /// <summary>
        /// Builds the instance on first access, so all culture detection runs at that moment and
        /// never again.
        /// </summary>
        public static LanguageManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LanguageManager();
                }

                return _instance;
            }
        }

        public bool IsLanguageLoadedFromConfiguration
        {
            get
            {
                return isLanguageLoadedFromConfiguration;
            }
            set
            {
                isLanguageLoadedFromConfiguration = value;
            }
        }

        public bool IsLanguageSupported
        {
            get
            {
                return isLanguageSupported;
            }
            set
            {
                isLanguageSupported = value;
            }
        }

        private void CompletePendingLanguagePackUpdate()
        {
            LanguageUpdateManager.Instance.UpdatePendingLanguagePack();
        }

        private void Initialze()
        {
            // Used only as the out target of GetLanguageDetailsFromUpdates below; its value is not
            // read afterwards.
            LanguageUpdateDetail languageDetail = null;
            string ConfiguredLanguage = "";
            // If the key cannot be read, ConfiguredCultureInfo and the loaded flag keep their
            // defaults of null and false.
            if (SettingsManager.Instance.TryGet<string>(SettingsKey.SelectedUILanguage, out ConfiguredLanguage, SettingsLocation.Global))
            {
                if (
                    !string.IsNullOrEmpty(ConfiguredLanguage) &&
                    (InitWASettings.IsSupportedLanguage(ConfiguredLanguage))
                )
                {
                    isLanguageLoadedFromConfiguration = true;
                    // For example, a saved value of "de_DE" becomes the culture "de-DE".
                    ConfiguredCultureInfo = new CultureInfo(ConfiguredLanguage.Replace('_', '-'));

                    if(currentRecoEngine == RecoEngine.MyScript)
                    {
                        // The update manager receives the raw underscore form as stored in
                        // settings.
                        LanguageUpdateManager.Instance.ConfiguredLanguage = ConfiguredLanguage;
                    }
                }
                else
                {
                    isLanguageLoadedFromConfiguration = false;
                    ConfiguredCultureInfo = null;
                }
            }

            // Captures the culture of the thread running this constructor, which is whichever
            // thread first touches Instance.
            SystemCultureInfo = CultureInfo.CurrentCulture;

            if(currentRecoEngine == RecoEngine.MyScript && SystemCultureInfo != null)
            {
                // For example, "fr-CA" becomes "fr_CA". The update manager records it as the OS
                // language only when it has update details for that name.
                string systemCultureName = SystemCultureInfo.Name.Replace('-', '_');
                if (LanguageUpdateManager.Instance.GetLanguageDetailsFromUpdates(systemCultureName, out languageDetail))
                {
                    LanguageUpdateManager.Instance.CurrentOSLanguage = systemCultureName;
                }
            }

            // Any exception from the engine helper is logged inside this call and leaves
            // BestFitCultureInfo null, which sends control to the fallback branch.
            GetBestFitSupportedLanguage(SystemCultureInfo, out BestFitCultureInfo);
            if (BestFitCultureInfo != null)
            {
                isLanguageSupported = true;

                if(currentRecoEngine == RecoEngine.MyScript)
                {
                    string bestFitCultureName = BestFitCultureInfo.Name.Replace("-","_");
                    LanguageUpdateManager.Instance.BestFitLanguage = bestFitCultureName;
                }
            }
            else
            {
                isLanguageSupported = false;
                // Falls back to en-US so that later SetBestFitCulture calls always have a culture
                // to apply.
                BestFitCultureInfo = DefaultCultureInfo;
            }
            LoadLanguageIdDictionary();
        }
        
       private void LoadLanguageIdDictionary()
        {
            // The null check keeps the table from being rebuilt. A second pass of Add with the
            // same keys would throw on duplicates.
            if(languageIdDictionary == null)
	        {
                languageIdDictionary = new Dictionary<ushort, string>();
                // Entries are added exactly as written. Every value contains a hyphen, including
                // the three-part forms such as "Cy-az-AZ", so each one passes the hyphen check in
                // the lookup method.
                languageIdDictionary.Add(0x0436, "af-ZA");
                languageIdDictionary.Add(0x041c, "sq-AL");
                languageIdDictionary.Add(0x1401, "ar-DZ");
                languageIdDictionary.Add(0x3c01, "ar-BH");
                languageIdDictionary.Add(0x0c01, "ar-EG");
                languageIdDictionary.Add(0x0801, "ar-IQ");
                languageIdDictionary.Add(0x2c01, "ar-JO");
                languageIdDictionary.Add(0x3401, "ar-KW");
                languageIdDictionary.Add(0x3001, "ar-LB");
                languageIdDictionary.Add(0x1001, "ar-LY");
                languageIdDictionary.Add(0x1801, "ar-MA");
                languageIdDictionary.Add(0x2001, "ar-OM");
                languageIdDictionary.Add(0x4001, "ar-QA");
                languageIdDictionary.Add(0x0401, "ar-SA");
                languageIdDictionary.Add(0x2801, "ar-SY");
                languageIdDictionary.Add(0x1c01, "ar-TN");
                languageIdDictionary.Add(0x3801, "ar-AE");
                languageIdDictionary.Add(0x2401, "ar-YE");
                languageIdDictionary.Add(0x042b, "hy-AM");
                languageIdDictionary.Add(0x082c, "Cy-az-AZ");
                languageIdDictionary.Add(0x042c, "Lt-az-AZ");
                languageIdDictionary.Add(0x042d, "eu-ES");
                languageIdDictionary.Add(0x0423, "be-BY");
                languageIdDictionary.Add(0x0402, "bg-BG");
                languageIdDictionary.Add(0x0403, "ca-ES");
                languageIdDictionary.Add(0x0804, "zh-CN");
                languageIdDictionary.Add(0x0c04, "zh-HK");
                languageIdDictionary.Add(0x1404, "zh-MO");
                languageIdDictionary.Add(0x1004, "zh-SG");
                languageIdDictionary.Add(0x0404, "zh-TW");
                languageIdDictionary.Add(0x0004, "zh-CHS");
                languageIdDictionary.Add(0x7c04, "zh-CHT");
                languageIdDictionary.Add(0x041a, "hr-HR");
                languageIdDictionary.Add(0x0405, "cs-CZ");
                languageIdDictionary.Add(0x0406, "da-DK");
                languageIdDictionary.Add(0x0465, "div-MV");
                languageIdDictionary.Add(0x0813, "nl-BE");
                languageIdDictionary.Add(0x0413, "nl-NL");
                languageIdDictionary.Add(0x0c09, "en-AU");
                languageIdDictionary.Add(0x2809, "en-BZ");
                languageIdDictionary.Add(0x1009, "en-CA");
                languageIdDictionary.Add(0x2409, "en-CB");
                languageIdDictionary.Add(0x1809, "en-IE");
                languageIdDictionary.Add(0x2009, "en-JM");
                languageIdDictionary.Add(0x1409, "en-NZ");
                languageIdDictionary.Add(0x3409, "en-PH");
                languageIdDictionary.Add(0x1C09, "en-ZA");
                languageIdDictionary.Add(0x2C09, "en-TT");
                languageIdDictionary.Add(0x0809, "en-GB");
                languageIdDictionary.Add(0x0409, "en-US");
                languageIdDictionary.Add(0x3009, "en-ZW");
                languageIdDictionary.Add(0x0425, "et-EE");
                languageIdDictionary.Add(0x0438, "fo-FO");
                languageIdDictionary.Add(0x0429, "fa-IR");
                languageIdDictionary.Add(0x040b, "fi-FI");
                languageIdDictionary.Add(0x080C, "fr-BE");
                languageIdDictionary.Add(0x0c0c, "fr-CA");
                languageIdDictionary.Add(0x040c, "fr-FR");
                languageIdDictionary.Add(0x140C, "fr-LU");
                languageIdDictionary.Add(0x180C, "fr-MC");
                languageIdDictionary.Add(0x100c, "fr-CH");
                languageIdDictionary.Add(0x0456, "gl-ES");
                languageIdDictionary.Add(0x0437, "ka-GE");
                languageIdDictionary.Add(0x0c07, "de-AT");
                languageIdDictionary.Add(0x0407, "de-DE");
                languageIdDictionary.Add(0x1407, "de-LI");
                languageIdDictionary.Add(0x1007, "de-LU");
                languageIdDictionary.Add(0x0807, "de-CH");
                languageIdDictionary.Add(0x0408, "el-GR");
                languageIdDictionary.Add(0x0447, "gu-IN");
                languageIdDictionary.Add(0x040d, "he-IL");
                languageIdDictionary.Add(0x0439, "hi-IN");
                languageIdDictionary.Add(0x040e, "hu-HU");
                languageIdDictionary.Add(0x040f, "is-IS");
                languageIdDictionary.Add(0x0421, "id-ID");
                languageIdDictionary.Add(0x0410, "it-IT");
                languageIdDictionary.Add(0x0810, "it-CH");
                languageIdDictionary.Add(0x0411, "ja-JP");
                languageIdDictionary.Add(0x044b, "kn-IN");
                languageIdDictionary.Add(0x043f, "kk-KZ");
                languageIdDictionary.Add(0x0457, "kok-IN");
                languageIdDictionary.Add(0x0412, "ko-KR");
                languageIdDictionary.Add(0x0440, "ky-KZ");
                languageIdDictionary.Add(0x0426, "lv-LV");
                languageIdDictionary.Add(0x0427, "lt-LT");
                languageIdDictionary.Add(0x042F, "mk-MK");
                languageIdDictionary.Add(0x083e, "ms-BN");
                languageIdDictionary.Add(0x043e, "ms-MY");
                languageIdDictionary.Add(0x044e, "mr-IN");
                languageIdDictionary.Add(0x0450, "mn-MN");
                languageIdDictionary.Add(0x0414, "nb-NO");
                languageIdDictionary.Add(0x0814, "nn-NO");
                languageIdDictionary.Add(0x0415, "pl-PL");
                languageIdDictionary.Add(0x0416, "pt-BR");
                languageIdDictionary.Add(0x0816, "pt-PT");
                languageIdDictionary.Add(0x0446, "pa-IN");
                languageIdDictionary.Add(0x0418, "ro-RO");
                languageIdDictionary.Add(0x0419, "ru-RU");
                languageIdDictionary.Add(0x044f, "sa-IN");
                languageIdDictionary.Add(0x0c1a, "Cy-sr-SP");
                languageIdDictionary.Add(0x081a, "Lt-sr-SP");
                languageIdDictionary.Add(0x041b, "sk-SK");
                languageIdDictionary.Add(0x0424, "sl-SI");
                languageIdDictionary.Add(0x2c0a, "es-AR");
                languageIdDictionary.Add(0x400A, "es-BO");
                languageIdDictionary.Add(0x340a, "es-CL");
                languageIdDictionary.Add(0x240A, "es-CO");
                languageIdDictionary.Add(0x140a, "es-CR");
                languageIdDictionary.Add(0x1c0a, "es-DO");
                languageIdDictionary.Add(0x300a, "es-EC");
                languageIdDictionary.Add(0x440a, "es-SV");
                languageIdDictionary.Add(0x100a, "es-GT");
                languageIdDictionary.Add(0x480a, "es-HN");
                languageIdDictionary.Add(0x080a, "es-MX");
                languageIdDictionary.Add(0x4c0a, "es-NI");
                languageIdDictionary.Add(0x180a, "es-PA");
                languageIdDictionary.Add(0x3c0a, "es-PY");
                languageIdDictionary.Add(0x280a, "es-PE");
                languageIdDictionary.Add(0x500a, "es-PR");
                languageIdDictionary.Add(0x0c0a, "es-ES");
                languageIdDictionary.Add(0x380a, "es-UY");
                languageIdDictionary.Add(0x200a, "es-VE");
                languageIdDictionary.Add(0x0441, "sw-KE");
                languageIdDictionary.Add(0x081d, "sv-FI");
                languageIdDictionary.Add(0x041d, "sv-SE");
                languageIdDictionary.Add(0x045a, "syr-SY");
                languageIdDictionary.Add(0x0449, "ta-IN");
                languageIdDictionary.Add(0x0444, "tt-RU");
                languageIdDictionary.Add(0x044a, "te-IN");
                languageIdDictionary.Add(0x041e, "th-TH");
                languageIdDictionary.Add(0x041f, "tr-TR");
                languageIdDictionary.Add(0x0422, "uk-UA");
                languageIdDictionary.Add(0x0420, "ur-PK");
                languageIdDictionary.Add(0x0843, "Cy-uz-UZ");
                languageIdDictionary.Add(0x0443, "Lt-uz-UZ");
                languageIdDictionary.Add(0x042a, "vi-VN");
            }
        }
       
        /// <summary>
        /// Sets both the formatting culture and the UI resource culture as the application-wide
        /// defaults. These defaults apply to threads that have no culture set explicitly.
        /// </summary>
        private void SetCulture(CultureInfo cultureInfo)
        {
            CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
            CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
        }

        public void SetSystemCulture()
        {
            SetCulture(SystemCultureInfo);

        }

        public void SetDefaultCulture()
        {
            SetCulture(DefaultCultureInfo);
        }

        public void SetBestFitCulture()
        {
            SetCulture(BestFitCultureInfo);
        }

        /// <summary>
        /// Passes null through when no valid configured language was found.
        /// </summary>
        public void SetConfiguredCulture()
        {
            SetCulture(ConfiguredCultureInfo);
        }
       
        /// <summary>
        /// Prefers the configured culture, then the best fit, then the OS culture, then en-US.
        /// Because BestFitCultureInfo is filled at construction, the last two branches are reached
        /// only if the public fields are reassigned to null.
        /// </summary>
        private CultureInfo CurrentLanguage
        {
            get
            {
                if (ConfiguredCultureInfo != null)
                {
                    return ConfiguredCultureInfo;
                }
                else if (BestFitCultureInfo != null)
                {
                    return BestFitCultureInfo;
                }
                else if (SystemCultureInfo != null)
                {
                    return SystemCultureInfo;
                }

                return DefaultCultureInfo;
            }
        }

        /// <summary>
        /// Returns the hyphenated culture name, for example "en-US", not the underscore form used
        /// in settings.
        /// </summary>
        public string GetCurrentLanguage
        {
            get
            {
                return CurrentLanguage.Name;
            }
        }

        /// <summary>
        /// Returns through an out parameter and never throws. Failures are logged and reported as a
        /// null result.
        /// </summary>
        private void GetBestFitSupportedLanguage(CultureInfo sysCultureInfo, out CultureInfo bestCultureInfo)
        {
            bestCultureInfo = null;

            try
            {
                bestCultureInfo = InitWASettings.GetBestLanguageForEngine(sysCultureInfo);
            }
            catch (Exception exception)
            {
                DesktopLogger.WriteLine("App.GetAvailableLanguages : Failed to get Best fit language for the application.", exception);
            }
        }

        /// <summary>
        /// Unknown IDs leave retVal null after TryGetValue, so the method returns the underscore
        /// constant "en_US". Known IDs return the table's hyphenated string, for example 0x0409
        /// gives "en-US".
        /// </summary>
        public string GetCultureInfoLanguageNameFromLanguageID(ushort languageID)
        {
            string result = DEFAULTLANGUAGESTR;
            string retVal = "";
            if (languageIdDictionary != null)
            {
                languageIdDictionary.TryGetValue(languageID, out retVal);
            }
            // A value must be non-blank and contain a hyphen to replace the default. Every table
            // entry meets this, so the check only matters if the table is changed.
            if (!string.IsNullOrWhiteSpace(retVal) && retVal.Length > 0 && retVal.Contains("-"))
            {
                result = retVal;
            }
            return result;
        }

    }
}
