/*
 * Decides at startup whether the app can run and how handwriting recognition is set up.
 * InitializeSystemMetrics caches touch and digitizer readings in static fields.
 * SystemContainsPointer falls back to those caches after querying pointer devices, so
 * InitializeSystemMetrics should run first; until then the caches are zero and only a pen found by
 * the device query counts. CheckDefaultPointerWriting builds on SystemContainsPointer to allow
 * startup, switch to passive finger mode, or show a warning. A shared CurrentOCRLanguage string,
 * underscore-separated like en_US, feeds SetOCREngine, SetOCRLanguage and the language checks, and
 * the chosen engine and language are written into the Settings singleton.
 */
namespace com.evritra.writeanywhere.app
{
    using Core;
    using com.evritra.rallazo.pil.controller_engine;
    using com.evritra.rallazo.pil.model;
    using RecoEngine = com.evritra.rallazo.pil.model.RecoEngine;
    using Settings;
    using Settings.Enumerations;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Threading;
    using System.Windows;
    using System.Windows.Forms;
    using utilities;
    using utilities.writeit.metrics;
    using utilities.Update;

    public static class InitWASettings
    {
        #region private static int TouchPresent = 0;
        /// <summary>
        /// Cached TouchCapabilities.TouchPresent value. It stays zero until InitializeSystemMetrics
        /// or IsTouchPresent succeeds, and SystemContainsPointer reads it.
        /// </summary>
        private static int TouchPresent = 0;

        #endregion

        #region private static int GetSystemMetricsMaximumTouches = 0;
        /// <summary>
        /// Cached result of GetSystemMetrics(95). SystemContainsPointer only accepts TouchPresent
        /// as a touch match when this value is also nonzero.
        /// </summary>
        private static int GetSystemMetricsMaximumTouches = 0;

        #endregion

        #region private static int GetSystemMetricsDigitizer = 0;
        /// <summary>
        /// Cached result of GetSystemMetrics(94), used as a bit mask in the last fallback of
        /// SystemContainsPointer.
        /// </summary>
        private static int GetSystemMetricsDigitizer = 0;

        #endregion

        #region public static void InitializeSystemMetrics();
        /// <summary>
        /// Fills the three caches in sequence. If an earlier step throws, the later fields keep
        /// their previous values (zero on the first call), and the exception is only logged.
        /// </summary>
        public static void InitializeSystemMetrics()
        {
            Windows.Devices.Input.TouchCapabilities tc = null;
            try
            {
                tc = new Windows.Devices.Input.TouchCapabilities();
                TouchPresent = tc.TouchPresent;
                DesktopLogger.WriteLine("InitWASettings - TouchPresent - " + TouchPresent.ToString());

                GetSystemMetricsMaximumTouches = Native.GetSystemMetrics(95);
                DesktopLogger.WriteLine("InitWASettings - GetSystemMetrics 95 = " + GetSystemMetricsMaximumTouches.ToString());

                GetSystemMetricsDigitizer = Native.GetSystemMetrics(94);
                // Logs the digitizer value both in hex and as a binary string padded to at least
                // eight digits; for example, 0x85 is logged as 10000101.
                DesktopLogger.WriteLine("InitWASettings - GetSystemMetrics 94 = 0x" + GetSystemMetricsDigitizer.ToString("X") + " = " + Convert.ToString(GetSystemMetricsDigitizer, 2).PadLeft(8, '0'));
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("InitWASettings - TouchPresent Exception", e);
            }
            finally
            {
                tc = null;
            }
        }

        #endregion

        #region public static int IsTouchPresent();
        /// <summary>
        /// Re-reads TouchPresent on each call and updates the shared cache. On failure it returns
        /// the last cached value instead of throwing.
        /// </summary>
        public static int IsTouchPresent()
        {
            Windows.Devices.Input.TouchCapabilities tc = null;
            try
            {
                tc = new Windows.Devices.Input.TouchCapabilities();
                TouchPresent = tc.TouchPresent;
                DesktopLogger.WriteLine("InitWASettings - TouchPresent - " + TouchPresent.ToString());
            }
            catch
            {
                tc = null;
            }
            return TouchPresent;
        }

        #endregion

        #region GetOCREngine()
        /// <summary>
        /// Returns whatever engine Settings currently holds, without reading the stored user
        /// setting; SetOCREngine must run first for that setting to take effect.
        /// </summary>
        public static RecoEngine GetOCREngine()
        {
            return Settings.GetInstance().RecoEngine;
        }

        #endregion

        #region SetOCREngine()
        /// <summary>
        /// Sets the OCR engine based on the Settings
        /// </summary>
        /// <returns>Reco Engine</returns>
        public static RecoEngine SetOCREngine()
        {
            // Reads the stored engine name for the current user and maps it onto
            // Settings.RecoEngine. An empty or unrecognised value leaves the engine already in
            // Settings unchanged, and the method returns whatever Settings holds at the end.
            try
            {
                string engine = SettingsManager.Instance.Get<string>(SettingsKey.RecoEngine, SettingsLocation.CurrentUser);
                if (string.IsNullOrWhiteSpace(engine))
                {
                    DesktopLogger.WriteLine("Use default OCR engine");
                }
                else
                {
                    // Upper-casing with the invariant culture makes the match case-insensitive;
                    // for example, "MyScript" becomes "MYSCRIPT".
                    switch (engine.ToUpper(CultureInfo.InvariantCulture))
                    {
                        // OCR Engine is Settings is Win8 --> Use the Win8 Engine
                        case "MICROSOFT_WIN_8":
                            Settings.GetInstance().RecoEngine = RecoEngine.Microsoft_Win_8;
                            DesktopLogger.WriteLine("Use Microsoft_Win_8 OCR engine");
                            break;

                        // OCR Engine is Settings is myScript --> Use the myScript Engine
                        case "MYSCRIPT":
                            // The profile folder is Evritra\<application name>\Myscript under the
                            // roaming application data folder. It is stored in Settings before the
                            // engine is switched.
                            string writingAdaptationProfilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Evritra\\" + Constants.Application.Name + "\\Myscript";
                            if (!System.IO.Directory.Exists(writingAdaptationProfilePath)) // will create only if missing
                            {
                                System.IO.Directory.CreateDirectory(writingAdaptationProfilePath);
                            }
                            Settings.GetInstance().WritingAdaptationProfilePath = writingAdaptationProfilePath;
                            
                            Settings.GetInstance().RecoEngine = RecoEngine.MyScript;
                            DesktopLogger.WriteLine("Use MyScript OCR engine");
                            break;

                        // OCR Engine is settings is Hanvon Engine --> Use the Hanvon Engine
                        case "HANVON":
                            Settings.GetInstance().RecoEngine = RecoEngine.Hanvon;
                            DesktopLogger.WriteLine("Use Hanvon OCR engine");
                            break;

                        // OCR Engine is settings is XP Engine --> Use the XP Engine
                        case "MICROSOFT_XP_TABLET":
                            Settings.GetInstance().RecoEngine = RecoEngine.Microsoft_XP_Tablet;
                            DesktopLogger.WriteLine("Use Microsoft_XP_Tablet OCR engine");
                            break;

                        // OCR Engine is settings is Auto
                        case "MICROSOFT_AUTO":
                            // When using a Windows 6.x OS up to Win8.0 --> Use the XP Engine
                            if ((Environment.OSVersion.Version.Major == 6) && (Environment.OSVersion.Version.Minor <= 2))
                            {
                                // Example: versions 6.1 and 6.2 land here, while 6.3 and 10.0 fall
                                // through to the language-based choice.
                                Settings.GetInstance().RecoEngine = RecoEngine.Microsoft_XP_Tablet;
                                DesktopLogger.WriteLine("Use Microsoft_XP_Tablet OCR engine (from Microsoft_Auto - Windows 8.0)");
                            }
                            else
                            {
                                // Otherwise, use based on language
                                string currentLanguage = GetCurrentLanguage();
                                // GetCurrentLanguage falls back to the UI culture name, so this is
                                // empty only when that name is empty, as with the invariant
                                // culture.
                                if (!string.IsNullOrWhiteSpace(currentLanguage))
                                {
                                    // A language name that does not parse to a RecoLanguage
                                    // becomes RecoLanguage.Default, and the IsLatin result for
                                    // that value then decides the engine.
                                    if (PILUtil.IsLatin(GetRecoLanguage(currentLanguage)))
                                    {
                                        Settings.GetInstance().RecoEngine = RecoEngine.Microsoft_Win_8;
                                        DesktopLogger.WriteLine("Use Microsoft_Win_8 OCR engine (from Microsoft_Auto)");
                                    }
                                    else
                                    {
                                        Settings.GetInstance().RecoEngine = RecoEngine.Microsoft_XP_Tablet;
                                        DesktopLogger.WriteLine("Use Microsoft_XP_Tablet OCR engine (from Microsoft_Auto)");
                                    }
                                }
                                else
                                {
                                    Settings.GetInstance().RecoEngine = RecoEngine.Microsoft_Win_8; // default
                                    DesktopLogger.WriteLine("Use default Microsoft_Win_8 OCR engine (from Microsoft_Auto - unknown language)");
                                }
                            }
                            break;

                        default:
                            DesktopLogger.WriteLine("Use default OCR engine (Unknown value in Settings)");
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from the settings read or the directory creation,
                // falls back to the Win8 engine. A failure while setting that fallback is logged
                // too, and the return still reads Settings.
                DesktopLogger.WriteLine("Use Microsoft_Win_8 OCR engine - Exception loading OCR engine", e);

                try
                {
                    Settings.GetInstance().RecoEngine = RecoEngine.Microsoft_Win_8; // default to win8
                }
                catch (Exception e2)
                {
                    DesktopLogger.WriteLine("Use default OCR engine - Exception loading Microsoft_Win_8 OCR engine", e2);
                }
            }

            return Settings.GetInstance().RecoEngine;
        }
        #endregion

        #region Windows/UILanguage-based DoesLanguageUseSpecialCopyPaste()
        /// <summary>
        /// Current working OCR language (does not have to be the Windows UI language only)
        /// </summary>
        private static string CurrentOCRLanguage;

        /// <summary>
        /// Sets the current language
        /// </summary>
        /// <param name="language">defaults to the current (Windows) UI language and region</param>
        public static void SetCurrentLanguage(CultureInfo language)
        {
            if (null != language)
            {
                // Culture names are stored with underscores to match RecoLanguage enum names; for
                // example, pt-BR becomes pt_BR.
                CurrentOCRLanguage = language.Name.Replace('-', '_');
            }
            else
            {
                // A null argument resets the language to the calling thread's UI culture.
                CurrentOCRLanguage = Thread.CurrentThread.CurrentUICulture.Name.Replace('-', '_');
            }
        }

        /// <summary>
        /// Gets the current language - and sets it to the default if it is empty/null
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentLanguage()
        {
            // Initialises the shared language lazily from the calling thread's UI culture, so the
            // first caller's thread decides the value until SetCurrentLanguage changes it.
            if (string.IsNullOrEmpty(CurrentOCRLanguage))
            {
                CurrentOCRLanguage = Thread.CurrentThread.CurrentUICulture.Name.Replace('-', '_'); // always default to the UI language
            }
            return CurrentOCRLanguage;
        }

        /// <summary>
        /// Checks if the current language is the one specified independent of culture
        /// </summary>
        /// <param name="language">Language to check such as es (for spanish), pt_pt, pt-pt, pt_br, pt-br (for portuguese brazil)</param>
        /// <returns>true if language matches the prefix - false otherwise</returns>
        private static bool IsCurrentLanguage(string language)
        {
            string currentLang = GetCurrentLanguage();

            if (string.IsNullOrWhiteSpace(language) || string.IsNullOrWhiteSpace(currentLang))
            {
                return false;
            }

            // eg return true if language is "es" and currentLang is "es-ES"
            return string.Equals(language, currentLang.Substring(0, Math.Min(currentLang.Length, language.Length)), StringComparison.InvariantCultureIgnoreCase);
        }
        
        /// <summary>
        /// IsCurrentLanguageSpanish
        /// </summary>
        /// <returns>true if the current language is es-us or es-es</returns>
        public static bool IsCurrentLanguageSpanish()
        {
            return IsCurrentLanguage("es");
        }

        /// <summary>
        /// IsCurrentLanguagePortuguese
        /// </summary>
        /// <returns>true if the current language is pt-pt or pt-br</returns>
        public static bool IsCurrentLanguagePortuguese()
        {
            return IsCurrentLanguage("pt");
        }

        /// <summary>
        /// IsCurrentLanguagePortuguese_Portugal
        /// </summary>
        /// <returns>true if the current language is pt_pt</returns>
        public static bool IsCurrentLanguagePortuguese_Portugal()
        {
            return IsCurrentLanguage("pt_pt") || IsCurrentLanguage("pt-pt");
        }

        /// <summary>
        /// IsCurrentLanguagePortuguese_Brazil
        /// </summary>
        /// <returns>true if the current language is pt-br</returns>
        public static bool IsCurrentLanguagePortuguese_Brazil()
        {
            return IsCurrentLanguage("pt_br") || IsCurrentLanguage("pt-br");
        }

        /// <summary>
        /// IsCurrentLanguageRussian
        /// </summary>
        /// <returns>true if the current language is ru</returns>
        public static bool IsCurrentLanguageRussian()
        {
            return IsCurrentLanguage("ru");
        }

        /// <summary>
        /// IsCurrentLanguageGreek
        /// </summary>
        /// <returns>true if the current language is el</returns>
        public static bool IsCurrentLanguageGreek()
        {
            return IsCurrentLanguage("el");
        }

        /// <summary>
        /// Checks the language to see if special copy/paste optimizations are required
        /// </summary>
        /// <returns>boolean, true if the language uses special copy/paste otherwise false</returns>
        public static bool DoesLanguageUseSpecialCopyPaste()
        {
            // A current language starting with ru or el turns on the special copy/paste handling.
            return IsCurrentLanguageRussian() || IsCurrentLanguageGreek();            
        }
        #endregion

        #region SetOCRLanguage
        /// <summary>
        /// Sets the OCR language for Reco
        /// </summary>
        public static void SetOCRLanguage()
        {
            // Unlike SetOCREngine, this writes nothing when the language is empty. A language that
            // cannot be parsed is still written, as RecoLanguage.Default.
            try
            {
                string currentLanguage = GetCurrentLanguage();
                if (string.IsNullOrWhiteSpace(currentLanguage))
                {
                    DesktopLogger.WriteLine("Use default OCR language");
                }
                else
                {
                    DesktopLogger.WriteLine("Setting OCR language: " + currentLanguage);
                    Settings.GetInstance().RecoLanguage = GetRecoLanguage(currentLanguage);
                }
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("Use default OCR language - Exception loading OCR engine", e);
            }
        }
        #endregion

        #region GetRecoLanguage(language)
        //get reco language
        public static RecoLanguage GetRecoLanguage(string languageString)
        {
            try
            {
                // Case is ignored, so en_us and EN_US both parse. Null, unknown or hyphenated
                // names throw and, after logging, come back as RecoLanguage.Default. A numeric
                // string parses as an underlying enum value.
                return (RecoLanguage)Enum.Parse(typeof(RecoLanguage), languageString, true);
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("GetRecoLanguage - Exception", e);
            }
            return RecoLanguage.Default;
        }
        #endregion

        #region CheckPointerConditions (The system does not have a pen or touch device)
        /// <summary>
        /// Returns false, after showing a warning, when startup should stop. A pen allows startup.
        /// Without a pen, a touch pointer allows startup only when the ShowFingerModeInSettings
        /// setting is "true", and passive finger mode is then switched on. RetryIfFail adds one 250
        /// ms retry to each of the two checks, which can delay startup by about half a second.
        /// </summary>
        public static bool CheckDefaultPointerWriting(Window owner = null, bool RetryIfFail = false)
        {
            bool shouldWeContinue = true;

            // look for a penDevice first
            bool hasPen = SystemContainsPointer(true);

            if (RetryIfFail && !hasPen)
            {
                DesktopLogger.WriteLine("No pen detected - RETRY");
                System.Threading.Thread.Sleep(250);
                hasPen = SystemContainsPointer(true);
            }

            if (!hasPen)
            {
                // look for touch (penDevice OR touchDevice) - in case they do not have a pen
                bool hasPointer = SystemContainsPointer(false);

                if (RetryIfFail && !hasPointer)
                {
                    DesktopLogger.WriteLine("No pen or touch detected - RETRY");
                    System.Threading.Thread.Sleep(250);
                    hasPointer = SystemContainsPointer(false);
                }
                if (!hasPointer)
                {
                    DesktopLogger.WriteLine("System does NOT have a pen OR touch pointer device - exit app");
                    // The resource text is formatted with Environment.NewLine as its first format
                    // argument.
                    ShowStartupErrorMessageBox(string.Format(utilities.Resources.Strings.Resource.NoPenTouchWarning, Environment.NewLine), utilities.Resources.Strings.Resource.NoPenTouchWarning_Header, owner); // OR touch
                    shouldWeContinue = false;
                }
                else
                {
                    string showPassiveFingerSettings = null;
                    try
                    {
                        // A failed read is treated the same as a missing value, which ends in the
                        // no-pen warning.
                        showPassiveFingerSettings = SettingsManager.Instance.Get<string>(SettingsKey.ShowFingerModeInSettings, SettingsLocation.CurrentUser);
                    }
                    catch
                    {
                        showPassiveFingerSettings = null;
                    }

                    // setting values: "true", "false"
                    if (false == string.IsNullOrWhiteSpace(showPassiveFingerSettings))
                    {
                        // Any value other than "true" (ignoring case) is cleared, so values such
                        // as "yes" or "false" count as absent.
                        if (0 != string.Compare("true", showPassiveFingerSettings, true, CultureInfo.InvariantCulture))
                        {
                            showPassiveFingerSettings = null;
                        }
                    }

                    bool showPassiveFinger = !string.IsNullOrWhiteSpace(showPassiveFingerSettings); // Passive Finger only available if (hasPointer && ! hasPen)
                    if (false == showPassiveFinger)
                    {
                        DesktopLogger.WriteLine("System does NOT have a pen pointer device - passive finger is NOT available - exit app");
                        ShowStartupErrorMessageBox(string.Format(utilities.Resources.Strings.Resource.NoPenWarning, Environment.NewLine), utilities.Resources.Strings.Resource.NoPenWarning_Header, owner);
                        shouldWeContinue = false;
                    }
                    else
                    {
                        DesktopLogger.WriteLine("System does NOT have a pen pointer device - ShowFingerModeInSettings IS available - use passive finger");
                        // Touch mode and the window style change only if the volatile input-method
                        // setting was written; startup continues either way.
                        if (SettingsManager.Instance.Set<string>(SettingsKey.CurrentInputMethodString, "Finger", SettingsLocation.Volatile))
                        {
                            WASettings.getInstance().TouchMode = TouchMode.Passive;
                            MainWindow.ChangeStyleForInputMode(TouchMode.Passive);
                        }
                    }
                }
            }
            else
            {
                DesktopLogger.WriteLine("System DOES have a pen pointer device");
            }

            return shouldWeContinue;
        }

        /// <summary>
        /// Runs three checks in order, each only if the previous ones found nothing. First comes
        /// the live pointer device list, where only Pen devices count. Next come the cached touch
        /// values, skipped when CheckForPenOnly is true. Last comes the cached digitizer mask.
        /// </summary>
        public static bool SystemContainsPointer(bool CheckForPenOnly = false)
        {
            bool isMatch = false;
            bool isException = false;

            #region try to use Windows.Devices.Input.PointerDevice.GetPointerDevices();
            IReadOnlyList<Windows.Devices.Input.PointerDevice> devices = null;
            try
            {
                devices = Windows.Devices.Input.PointerDevice.GetPointerDevices();
            }
            catch
            {
                isException = true;
            }

            // One retry after a short pause when the device query threw or returned null. If it
            // fails again, devices stays null and detection falls through to the cached values below.
            if (isException || null == devices)
            {
                try
                {
                    System.Threading.Thread.Sleep(50);
                    devices = Windows.Devices.Input.PointerDevice.GetPointerDevices();
                }
                catch (Exception e)
                {
                    DesktopLogger.WriteLine("SystemContainsPointer, GetPointerDevices Exception", e);
                }
            }

            if (null != devices)
            {
                foreach (Windows.Devices.Input.PointerDevice p in devices)
                {
                    switch (p.PointerDeviceType)
                    {
                        case Windows.Devices.Input.PointerDeviceType.Pen:
                            isMatch = true; // hasPointer
                            break;
                    }
                    // Stops scanning at the first pen.
                    if (isMatch)
                    {
                        break;
                    }
                }
            }
            #endregion

            #region try to force Windows.Devices.Input.TouchCapabilities.TouchPresent
            if (false == CheckForPenOnly && false == isMatch)
            {
                // The assignment sits inside the condition, and TouchPresent alone is not enough.
                // For example, TouchPresent 1 with a cached maximum of 0 gives false, so the
                // digitizer check runs next.
                if (isMatch = (0 != TouchPresent))
                {
                    isMatch = (0 != GetSystemMetricsMaximumTouches);
                }
            }
            #endregion

            #region try to use Native.GetSystemMetrics(Native.SM.DIGITIZER)
            if (false == isMatch)
            {
                // Requires bit 0x80 together with bit 0x04, or with bit 0x01 when touch is
                // allowed. For example, 0x85 matches in both modes, 0x81 matches only when
                // CheckForPenOnly is false, and 0x05 never matches because 0x80 is clear.
                isMatch = (0 != (GetSystemMetricsDigitizer & 0x80)) && ((0 != (GetSystemMetricsDigitizer & 0x04)) || ((false == CheckForPenOnly) && (0 != (GetSystemMetricsDigitizer & 0x01))));
                DesktopLogger.WriteLine("SystemContainsPointer (fallback to GetSystemMetricsDigitizer) = " + isMatch.ToString());
            }
            #endregion

            return isMatch;
        }
        /// <summary>
        /// Unlike SystemContainsPointer, this also counts Touch devices (unless CheckForPenOnly is
        /// true), and a device matches only if its screen rectangle lies within the primary screen.
        /// There is no cached fallback, so a failed device query returns false.
        /// </summary>
        public static bool PrimaryScreenContainsPointer(bool CheckForPenOnly = false)
        {
            bool isMatch = false;
            try
            {
                IReadOnlyList<Windows.Devices.Input.PointerDevice> devices = null;
                try
                {
                    devices = Windows.Devices.Input.PointerDevice.GetPointerDevices();
                }
                catch (Exception e)
                {
                    DesktopLogger.WriteLine("PrimaryScreenContainsPointer, GetPointerDevices Exception", e);
                }

                if (null != devices)
                {
                    System.Drawing.Rectangle screenBounds = Screen.PrimaryScreen.Bounds;
                    DesktopLogger.WriteLine("PrimaryScreenContainsPointer, Screen=" + Screen.PrimaryScreen.DeviceName + " (Primary=" + Screen.PrimaryScreen.Primary + ") " + screenBounds.ToString());

                    foreach (Windows.Devices.Input.PointerDevice p in devices)
                    {
                        bool isKeyMatch = false; // hasPointer = true;
                        switch (p.PointerDeviceType)
                        {
                            case Windows.Devices.Input.PointerDeviceType.Touch:
                                if (CheckForPenOnly)
                                {
                                    isKeyMatch = false;
                                }
                                else
                                {
                                    isKeyMatch = true;
                                }
                                break;
                            case Windows.Devices.Input.PointerDeviceType.Pen:
                                isKeyMatch = true;
                                break;
                        }

                        if (isKeyMatch)
                        {
                            // Each edge of ScreenRect goes through DPIValueConvertReverse and is
                            // truncated to int before it is compared with the primary screen
                            // bounds.
                            System.Drawing.Rectangle deviceBounds = System.Drawing.Rectangle.FromLTRB(
                                (int)ScalingHelper.getInstance().DPIValueConvertReverse(p.ScreenRect.Left),
                                (int)ScalingHelper.getInstance().DPIValueConvertReverse(p.ScreenRect.Top),
                                (int)ScalingHelper.getInstance().DPIValueConvertReverse(p.ScreenRect.Right),
                                (int)ScalingHelper.getInstance().DPIValueConvertReverse(p.ScreenRect.Bottom));
                            // Contains already covers the equal case. For example, a device
                            // reporting (0,0,1920,1080) on a 1920x1080 primary screen matches,
                            // while one whose rectangle starts at x 1920 does not.
                            if (screenBounds.Equals(deviceBounds) || screenBounds.Contains(deviceBounds))
                            {
                                DesktopLogger.WriteLine("FOUND   pointer device " + p.PointerDeviceType + " screenrect=" + p.ScreenRect + "-" + deviceBounds); // PenDevice
                                isMatch = true;
                                break;
                            }
                            else
                            {
                                DesktopLogger.WriteLine("Outside pointer device " + p.PointerDeviceType + " screenrect=" + p.ScreenRect + "-" + deviceBounds); // PenDevice
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("PrimaryScreenContainsPointer Exception", e);
            }
            return isMatch;
        }
        #endregion

        #region GetPenHWInfo
        /// <summary>
        /// Returns the vendor and product IDs as four-digit hex; for example, VID 0x1A and PID
        /// 0x2B3 give "0x001A 0x02B3". Returns null when either the pen check or the hardware
        /// lookup fails.
        /// </summary>
        public static string GetPenHWInfo()
        {
            if (SystemContainsPointer(true))
            {
                uint VID, PID;
                if (Native.DetectInstalledPen(out VID, out PID))
                {
                    return "0x" + VID.ToString("X4") + " 0x" + PID.ToString("X4");
                }
            }

            return null;
        }
        #endregion

        #region ShowStartupErrorMessageBox

        /// <summary>
        /// Startup warning messagebox - calls MessageBox.Show() with Owner when one is given.
        /// </summary>
        private static MessageBoxResult ShowStartupErrorMessageBox(string text, string caption, Window owner = null)
        {
            if (null == owner)
            {
                return System.Windows.MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                return System.Windows.MessageBox.Show(owner, text, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        #endregion

        #region CheckEvritraSystem
        /// <summary>
        /// Returns false, after a warning, when SystemInfo reports a non-Evritra system. A
        /// SystemInfo passed in by the caller is used instead of a freshly built one.
        /// </summary>
        public static bool CheckEvritraSystem(Window owner = null, SystemInfo sysinfo = null)
        {
            SystemInfo sys = sysinfo;
            if (null == sys)
            {
                sys = new SystemInfo();
            }

            if (null != sys && false == sys.IsEvritraSystem())
            {
                ShowStartupErrorMessageBox(string.Format(utilities.Resources.Strings.Resource.NotEvritraSystem, Environment.NewLine), utilities.Resources.Strings.Resource.NotEvritraSystem_Header, owner);
                return false;
            }

            return true;
        }
        #endregion

        #region public static List<CultureInfo> GetSupportedLanguages()
        public static List<CultureInfo> GetSupportedLanguages()
        {
            return PageController.GetSupportedLanguages();
        }
        #endregion

        #region public static bool IsSupportedLanguage(RecoLanguage recoLang)
        /// <summary>
        /// Which list is checked depends on the engine currently in Settings: MyScript asks
        /// LanguageUpdateManager using the underscore name, and other engines ask PageController.
        /// Call this after SetOCREngine so the right list is consulted.
        /// </summary>
        public static bool IsSupportedLanguage(RecoLanguage recoLang)
        {
            bool retVal = false;
            
            if (Settings.GetInstance().RecoEngine == RecoEngine.MyScript)
            {
                string recoLangString = recoLang.ToString().Replace('-', '_');

                retVal = LanguageUpdateManager.Instance.IsSupportedLanguage(recoLangString);
            }
            else
            {
                retVal = PageController.iSupportedLanguage(recoLang);
            }

            return retVal;
        }

        /// <summary>
        /// Overload for strings. The name first goes through GetRecoLanguage, so an unknown name is
        /// checked as RecoLanguage.Default.
        /// </summary>
        public static bool IsSupportedLanguage(string recoLangString)
        {
            bool retVal = false;
            
            RecoLanguage recoLang = InitWASettings.GetRecoLanguage(recoLangString);

            if (Settings.GetInstance().RecoEngine == RecoEngine.MyScript)
            {
                string recoLangValid = recoLang.ToString().Replace('-', '_');

                retVal = LanguageUpdateManager.Instance.IsSupportedLanguage(recoLangValid);
            }
            else
            {
                retVal = PageController.iSupportedLanguage(recoLang);
            }

            return retVal;
        }
        #endregion

        #region GetBestLanguageForEngine
        /// <summary>
        /// Returns the given culture (en-US when null) if its recognition language is supported.
        /// Otherwise it returns the first supported enum language, in enum order, that shares the
        /// culture's parent, or null if none does. A culture that does not map to a RecoLanguage is
        /// returned unchanged, with no support check.
        /// </summary>
        public static CultureInfo GetBestLanguageForEngine(CultureInfo defaultCultureInfo)
        {
            if (null == defaultCultureInfo)
            {
                defaultCultureInfo = new CultureInfo("en-US");
            }

            CultureInfo retVal = null;

            string lang = defaultCultureInfo.Name;
            lang = lang.Replace('-', '_');

            RecoLanguage recoLang = InitWASettings.GetRecoLanguage(lang); // should be supported, eg fr_FR
            if (recoLang != RecoLanguage.Default)
            {
                if (true == InitWASettings.IsSupportedLanguage(recoLang))
                {
                    retVal = defaultCultureInfo;
                }
                else
                {
                    string s = null;
                    CultureInfo ci = null;

                    // find a match, eg fr_CA
                    foreach (var x in Enum.GetValues(typeof(RecoLanguage)))
                    {
                        s = x.ToString();
                        // Default names no culture, so it is never a match.
                        if (s != lang && (RecoLanguage)x != RecoLanguage.Default)
                        {
                            // Enum names use underscores, but CultureInfo needs hyphens.
                            s = s.Replace('_', '-'); // for culture info
                            ci = new CultureInfo(s);
                            // Example: if fr_CA is in the enum but unsupported and fr_FR is
                            // supported, fr_FR becomes fr-FR, whose parent fr equals fr-CA's
                            // parent, so fr-FR is returned.
                            if ((null != defaultCultureInfo)
                                && (ci.Parent.Equals(defaultCultureInfo.Parent))
                                && true == InitWASettings.IsSupportedLanguage((RecoLanguage)x))
                            {
                                retVal = ci;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                retVal = defaultCultureInfo; // got nothing, just use the default
            }

            return retVal;
        }
        #endregion
    }
}
