/*
 * Runs the desktop application's process lifecycle and its update workflow. OnStartup initializes
 * logging, lets one-shot command-line switches run and end the process, and enforces a single
 * instance through a named mutex. It then sets the UI culture before creating the main window.
 * OnExit releases the mutex, stops update work and can relaunch the program. Update checks start
 * from CheckUpdates, the repeating timer or the main window's menu, which all subscribe the three
 * UpdateManager handlers; those handlers react only to events whose source is this App and share
 * the download viewer, the automatic-upgrade flag and the subscription flag.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using WinCore = com.evritra.writeanywhere.Core;
using com.evritra.utilities;
using com.evritra.utilities.Resources.Strings;
using com.evritra.writeanywhere.view;
using com.evritra.writeanywhere.Core;
using System.IO;
using Path = System.IO.Path;
using com.evritra.writeanywhere;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;
using System.Security;
using System.Reflection;
using System.Windows.Forms;
using com.evritra.utilities.Update;
using System.Security.Cryptography;
using com.evritra.utilities.writeit.metrics;
using ConstantsAndEnumerations = com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Keys into Application.Properties. Close writes FLAG_QUIT, and ProcessAnyCommandLine
        /// writes FLAG_RESTART, FLAG_AUTORUN and FLAG_TEXTINPUT_EANBLE as true when the matching
        /// slash switch appears, where other readers of Properties find them.
        /// </summary>
        public const string FLAG_QUIT = "quit";
        public const string FLAG_RESTART = "start";
        public const string FLAG_AUTORUN = "autorun";
        public const string FLAG_TEXTINPUT_EANBLE = "textinput";
        public const string FLAG_PPI = "ppi";
        public const string FLAG_INSTALLED = "installed";

        /// <summary>
        /// Exit code that OnExit treats as a relaunch request. After starting the new process,
        /// OnExit resets the code to 0 before finishing.
        /// </summary>
        public const int EXITCODE_RESTART = 253;

        /// <summary>
        /// Sent as wParam with message 1124 when a second launch finds an instance already holding
        /// the mutex; the receiving main window decides what it means.
        /// </summary>
        public const int FLAG_MAINWINDOW = 0x1;

        /// <summary>
        /// Named system mutex. Because the name is shared across processes, a second process
        /// opening it gets createdNew false in CheckForSingleInstance and does not create its own
        /// window.
        /// </summary>
        private const string MUTEX_NAME = "WRITEit_{27FCE51D-29A4-4A83-89AA-6E05368C0A2D}";
        /// <summary>
        /// Exact, case-sensitive title that EnumWindowsProc compares against when it searches for
        /// the running main window.
        /// </summary>
        private const string MAINWINDOW_NAME = "WRITEit";
        private const string MAINWINDOW_URL = "MainWindow.xaml";
        /// <summary>
        /// Arguments handed to the relaunched program in OnExit; an empty value is passed as null.
        /// </summary>
        private string _restartArguments = string.Empty;

        /// <summary>
        /// Created once by InitializeMainWindow. It stays null if the window constructor throws,
        /// which is why update code checks it before using it as an owner or for tray balloons.
        /// </summary>
        private MainWindow _mainWindow;

        private const int TIMEINTERVALDELAYFORFIRSTTIMEINSEC = 10;
        /// <summary>
        /// Pause between checks in DelayUserNotification; 0x2710 is 10 000 milliseconds.
        /// </summary>
        private const int TIMEDELAYUSERNOTIFICATION = 0x2710; //10 sec
        private const string LANGUAGEUPDATECONFIGURE = "languageUpdate";
        /// <summary>
        /// True when the stored upgrade setting asks for unattended updates. It is recomputed from
        /// settings for each check and download event not triggered by the user, and is false
        /// otherwise. When true, it skips the check-stage prompt and the failure messages.
        /// </summary>
        private bool _isAutomaticUpgradeSelected;
        /// <summary>
        /// Progress window for a running download. It is created on the UI thread when a download
        /// starts, updated by the progress handler and reopened from the menu. DownloadCompleted's
        /// finally block closes it and sets it to null, so the next download gets a new one.
        /// </summary>
        private MultiUpgradeViewer _updateDownloadViewer;
        /// <summary>
        /// Repeating check timer. InitUpdateTimer creates it once; it is stopped on exit and on
        /// unhandled exceptions.
        /// </summary>
        private DispatcherTimer _updateTimer = null;
        /// <summary>
        /// Guards RegisterUpdateEvents so that each handler is subscribed only once. Without it,
        /// every new check would add another subscription, and each event would run its handler
        /// several times.
        /// </summary>
        private bool appEventsRegistered = false;
        /// <summary>
        /// Set to InvokeMainWindowInitialization for checks started by CheckUpdates and cleared for
        /// timer and menu checks.
        /// </summary>
        private PostUpdateProcess methodToProcessPostUpdate;

        /// <summary>
        /// Output slot for the EnumWindowsProc callback. GetMainWindowHandle resets it to Zero
        /// before each enumeration, so a handle from an earlier search is never returned.
        /// </summary>
        System.IntPtr mMainWndHandle = System.IntPtr.Zero;

        /// <summary>
        /// Held for the life of the process once created; OnExit releases and closes it.
        /// </summary>
        private System.Threading.Mutex mInstanceMutex = null;

        private LanguageManager languageManager = null;

        /// <summary>
        /// Both handlers are attached before any other startup work, so exceptions raised later on
        /// the UI thread reach handleException. The dispatcher handler marks UI-thread exceptions
        /// handled, so the process keeps running. The AppDomain event only reports exceptions from
        /// other threads and cannot stop the runtime from terminating.
        /// </summary>
        public App()
        {
            try
            {
                DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            }
            catch (Exception ex)
            {
                handleException(ex);
            }
        }

        /// <summary>
        /// Logging comes first, then the command-line switches. Only a run with no one-shot switch
        /// that also wins the mutex goes on to language and window setup; every other path calls
        /// Close, which shuts the application down.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            bool bProceed = false;

            try
            {
                DesktopLogger.Initialize(SettingsManager.Instance);

                // ProcessAnyCommandLine returns true when /kill, /postmsg, /ppi or /installed ran.
                // Such a process does its job and exits without creating the mutex. /start,
                // /autorun and /textinput only set properties, so startup continues.
                if (ProcessAnyCommandLine(e) == false)
                {
                    // A false result means another process already owns the mutex. This process
                    // then only posts to that instance's main window and closes; if no matching
                    // window exists, no message is sent.
                    if (CheckForSingleInstance())
                    {
                        bProceed = true;
                    }
                    else
                    {
                        // Bring up the previously installed instance
                        PostMessage(1124, new System.IntPtr(FLAG_MAINWINDOW), new System.IntPtr(0));
                    }
                }

                if (bProceed == false)
                {
                    Close();
                }
                else
                {
                    // InitLanguage runs before the main window is created, so the culture choice
                    // and the settings it writes are in place when the window is constructed.
                    InitLanguage();
                    InvokeMainWindowInitialization();
                }
            }
            catch (Exception ex)
            {
                // A startup failure is only logged; Shutdown isn't called on this path.
                DesktopLogger.WriteLine("App.OnStartup : Failed to start up the WRITEit instance.", ex);
            }

        }

        protected override void OnExit(ExitEventArgs e)
        {
            // ReleaseMutex throws when the calling thread doesn't own the mutex, as happens when
            // another process created it first and this one got createdNew false. The empty catch
            // swallows that, so Close still runs in finally. When a one-shot switch ran, the field
            // is null and both steps are skipped.
            try
            {
                try
                {
                    if (mInstanceMutex != null) mInstanceMutex.ReleaseMutex();
                }
                catch
                {
                }
            }
            finally
            {
                try
                {
                    if (mInstanceMutex != null)
                    {
                        mInstanceMutex.Close();
                        mInstanceMutex = null;
                    }
                }
                catch
                {
                }
            }

            // Update work and notification windows are shut down on every exit, before the restart
            // check below.
            AutoUpdateManager.Instance.Stop();

            if (_updateTimer != null && _updateTimer.IsEnabled)
            {
                _updateTimer.Stop();
            }

            ToastMaster.Instance.Close();

            NewsUpdateNotification.Instance.Close();

            // Any exit code other than EXITCODE_RESTART ends here with the normal base handling.
            if (EXITCODE_RESTART != e.ApplicationExitCode)
            {
                base.OnExit(e);
                return;
            }

            try
            {
                // Relaunch prefers a command file named after the assembly path plus ".cmd"; for
                // an assembly at C:\App\app.exe, that file is C:\App\app.exe.cmd. Without that
                // file, the assembly itself is started again with _restartArguments.
                string cmdFile = Assembly.GetExecutingAssembly().Location + ".cmd";
                string args = !String.IsNullOrEmpty(_restartArguments) ? _restartArguments : null;
                if (File.Exists(cmdFile) == true)
                {
                    WinCore.Util.RunProgramNoWindow(cmdFile, args);
                }
                else
                {
                    WinCore.Util.RunProgramNoWindow(Assembly.GetExecutingAssembly().Location, args);
                }
                // After the new process is started and a one-second pause has passed, the exit
                // code is reset to 0, so the restart code isn't reported as this process's result.
                Thread.Sleep(1000);
                e.ApplicationExitCode = 0;
                base.OnExit(e);
            }
            catch (Exception x)
            {
                // If starting the new process throws, the exception text is written to WRITEit.log
                // in the temp folder; a failure to write that file is ignored.
                try
                {
                    File.WriteAllText(Path.Combine(Path.GetTempPath(), "WRITEit.log"), "RunProgram Exception: " + x.ToString());
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread. Update work is stopped before the modal error box from
        /// handleException appears. Handled = true then keeps WPF from terminating the process, and
        /// the main window is asked to close through handleException instead.
        /// </summary>
        void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            AutoUpdateManager.Instance.Stop();
            if (_updateTimer != null && _updateTimer.IsEnabled)
            {
                _updateTimer.Stop();
            }
            handleException(e.Exception);
            e.Handled = true;
        }

        /// <summary>
        /// Unlike the dispatcher handler, this one reports first and stops update work afterwards.
        /// A thrown object that isn't an Exception makes the cast throw, and that
        /// InvalidCastException is what gets reported by the catch.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                handleException((Exception)e.ExceptionObject);
                AutoUpdateManager.Instance.Stop();
                if (_updateTimer != null && _updateTimer.IsEnabled)
                {
                    _updateTimer.Stop();
                }
            }
            catch (Exception ex)
            {
                handleException(ex);
            }
        }


        /// <summary>
        /// Picks one of three cultures. With no configured language, an unsupported system language
        /// falls back to the system culture plus a warning, while the settings get the default
        /// culture. A supported system language uses the best-fit culture. With a configured
        /// language, that culture is applied. Each branch passes a culture to
        /// InitWASettings.SetCurrentLanguage.
        /// </summary>
        private void InitLanguage()
        {

            languageManager = LanguageManager.Instance;

            if (!languageManager.IsLanguageLoadedFromConfiguration)
            {
                //If language never loaded from configuration.              
                if (!languageManager.IsLanguageSupported)
                {
                    //If current language not supported than use system culture                    
                    languageManager.SetSystemCulture();

                    //Warn user
                    WarnUserAboutOSLanguage(languageManager.BestFitCultureInfo, languageManager.SystemCultureInfo);

                    //Set setting object with default culture info, so that settings loader will use right language.
                    com.evritra.writeanywhere.app.InitWASettings.SetCurrentLanguage(languageManager.DefaultCultureInfo);
                }
                else
                {
                    languageManager.SetBestFitCulture();

                    com.evritra.writeanywhere.app.InitWASettings.SetCurrentLanguage(languageManager.BestFitCultureInfo);

                    // Clearing the last-warning date and language makes DateTime.Parse fail in
                    // WarnUserAboutOSLanguage, which leaves the warning enabled. A later switch to
                    // an unsupported language therefore warns at once instead of waiting out the
                    // day interval.
                    SettingsManager.Instance.Set(SettingsKey.MainWindow_SystemCultureNotSupported, "", SettingsLocation.User);
                    SettingsManager.Instance.Set(SettingsKey.MainWindow_DefaultLanguage, "", SettingsLocation.User);
                }
            }
            else
            {
                languageManager.SetConfiguredCulture();

                com.evritra.writeanywhere.app.InitWASettings.SetCurrentLanguage(languageManager.ConfiguredCultureInfo);
            }

        }

        /// <summary>
        /// Subscribing to AppUpdateMenuClick routes the menu's update command to
        /// mainWindow_AppUpdateMenuClick. If the constructor throws, _mainWindow keeps its null
        /// value and the failure is only logged.
        /// </summary>
        private void InitializeMainWindow()
        {
            try
            {
                _mainWindow = new MainWindow();
                _mainWindow.AppUpdateMenuClick += new MainWindow.OnApplicationUpdateMenuClick(mainWindow_AppUpdateMenuClick);
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Exception while loading the Main page of the application.", ex);
            }
        }

        /// <summary>
        /// FLAG_QUIT is recorded in Properties before Shutdown, which in turn raises OnExit.
        /// </summary>
        private void Close()
        {
            Properties[FLAG_QUIT] = true;

            Shutdown();
        }

        /// <summary>
        /// The mutex is stored even when createdNew is false, so OnExit still closes the handle.
        /// </summary>
        private bool CheckForSingleInstance()
        {
            bool createdNew;
            // Requests initial ownership. createdNew is true only when this call created the named mutex,
            // which means no other instance holds it.
            mInstanceMutex = new System.Threading.Mutex(true, MUTEX_NAME, out createdNew);
            return createdNew;
        }

        /// <summary>
        /// Callback for EnumWindows: returning true continues the enumeration, and returning false
        /// stops it. A window qualifies only if its title, read with a size of 256, equals
        /// MAINWINDOW_NAME exactly and GetWindowLong at index -21 returns 1. The first such
        /// window's handle is stored in mMainWndHandle.
        /// </summary>
        private bool EnumWindowsProc(System.IntPtr hWnd, System.IntPtr lParam)
        {
            System.Int32 size = 256;
            System.Text.StringBuilder winText = new System.Text.StringBuilder(size);
            try
            {
                // Get the window text of the window whose handle is passed in
                if (com.evritra.writeanywhere.Core.Native.GetWindowText(hWnd, winText, size) <= 0)
                {
                    // continue with enumeration, if skipped
                    return true;
                }
            }
            catch (Exception ex)
            {
                // A failed read is logged and the enumeration goes on. The empty buffer then fails
                // the title check, and the callback returns true.
                DesktopLogger.WriteLine("EnumWindowsProc exception: ", ex);
            }
            if (winText.ToString() != MAINWINDOW_NAME)
            {
                // continue with enumeration, if skipped
                return (true);
            }

            int wl = com.evritra.writeanywhere.Core.Native.GetWindowLong(hWnd, -21);
            if (wl == 1)
            {
                mMainWndHandle = hWnd;
                // stop enum
                return (false);
            }

            return (true);
        }

        // Get a handle to an the WRITEit Main Window, returns IntPtr.Zero if unsuccessful
        private System.IntPtr GetMainWindowHandle()
        {
            // EnumWindows runs the callback for each top-level window before it returns, so
            // mMainWndHandle holds the result by the time it is read below. The delegate stays
            // referenced by the local ewp for that whole call.
            mMainWndHandle = System.IntPtr.Zero;

            // Get handle of the Main window. There may be an IPF and a Copytext window visible
            com.evritra.writeanywhere.Core.Native.EnumWindowsProc ewp = new com.evritra.writeanywhere.Core.Native.EnumWindowsProc(EnumWindowsProc);
            com.evritra.writeanywhere.Core.Native.EnumWindows(ewp, new System.IntPtr(0));

            return mMainWndHandle;
        }

        /// <summary>
        /// Does nothing when GetMainWindowHandle finds no matching window.
        /// </summary>
        private void PostMessage(int msg, System.IntPtr wParam, System.IntPtr lParam)
        {
            System.IntPtr ptr = GetMainWindowHandle();

            if (ptr != System.IntPtr.Zero)
            {
                com.evritra.writeanywhere.Core.Native.PostMessage(ptr, msg, wParam, lParam);
            }
        }

        /// <summary>
        /// Scans every argument in lowercase. Returns true once any one-shot switch has run, which
        /// tells the caller to exit. An exception stops the scan but keeps the value reached so
        /// far: for "/postmsg abc", retValue is already true when Convert.ToInt32 throws, so the
        /// method returns true and startup closes.
        /// </summary>
        private bool ProcessAnyCommandLine(StartupEventArgs e)
        {
            bool retValue = false;

            try
            {
                // Cleared first, so the property is true only when /start is among this launch's
                // arguments.
                Properties[FLAG_RESTART] = null;

                for (int i = 0; i < e.Args.Length; i++)
                {
                    string arg = e.Args[i].ToLower();

                    // Shuts down the running instance in three steps. It unpins this executable
                    // from the taskbar, runs the deskband helper that matches the OS bitness with
                    // /hide if that file exists, then sends WM_CLOSE to the found main window.
                    // Each external step is followed by a one-second pause.
                    if (arg == "/kill")
                    {
                        retValue = true;

                        WinCore.TaskbarIcon.UnpinFromTaskbar(Assembly.GetExecutingAssembly().Location);

                        string sProgram;
                        if (System.Environment.Is64BitOperatingSystem)
                            sProgram = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "DeskbandMgr64.exe");
                        else
                            sProgram = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "DeskbandMgr32.exe");

                        if (File.Exists(sProgram))
                        {
                            WinCore.Util.RunProgramNoWindow(sProgram, "/hide", true);
                            Thread.Sleep(1000);
                        }

                        IntPtr ptr = GetMainWindowHandle();

                        if (ptr != System.IntPtr.Zero)
                        {
                            WinCore.Native.SendMessage(ptr, WinCore.Native.WM_CLOSE,
                                System.IntPtr.Zero, System.IntPtr.Zero);
                            Thread.Sleep(1000);
                        }
                    }
                    else if (arg == "/postmsg")
                    {
                        retValue = true;

                        // Continue if more arguments are listed
                        int[] nums = new int[3];
                        // Step past "/postmsg" and read at most the next three arguments as
                        // message, wParam and lParam. With args "/postmsg 1124 1 0", i becomes 1,
                        // count is 4, which is not past the length of 4, so all three values are read
                        // from indexes 1 to 3. With "/postmsg 1124", count would be 4 against a
                        // length of 2, so only the one remaining value is read.
                        int count = ++i + 3;
                        if (count > e.Args.Length)
                        {
                            count = e.Args.Length - i;
                        }
                        else
                        {
                            count = 3;
                        }

                        // Values are converted with Convert.ToInt32, so a non-numeric value throws
                        // and ends the scan. Slots of nums that aren't read stay 0.
                        for (int x = 0; x < count; x++)
                        {
                            nums[x] = System.Convert.ToInt32(e.Args[i + x]);
                        }

                        // Moves i to the last consumed value, so the loop's own i++ lands on the
                        // next unread argument. For "/postmsg 1124 1 0", i goes from 1 to 3 and
                        // the loop ends at 4. For "/postmsg" alone, count is 0, i drops back to 0,
                        // and the next step ends the loop.
                        i += count - 1;

                        // A zero message number is never posted. With "/postmsg" and no values,
                        // nums[0] stays 0, so only retValue changes.
                        if (nums[0] != 0)
                        {
                            PostMessage(nums[0], new System.IntPtr(nums[1]), new System.IntPtr(nums[2]));
                        }
                    }
                    else if (String.Compare("/start", arg, true, CultureInfo.InvariantCulture) == 0)
                    {
                        Properties[FLAG_RESTART] = true;
                    }
                    else if (String.Compare("/autorun", arg, true, CultureInfo.InvariantCulture) == 0)
                    {
                        Properties[FLAG_AUTORUN] = true;
                    }
                    else if (String.Compare("/textinput", arg, true, CultureInfo.InvariantCulture) == 0)
                    {
                        Properties[FLAG_TEXTINPUT_EANBLE] = true;
                    }
                    else if (String.Compare("/ppi", arg, true, CultureInfo.InvariantCulture) == 0)
                    {
                        // /ppi and /installed both log an installation metric, marked Updated here
                        // and New below. When the opt-in setting has no value, the metric is
                        // logged without checking IsEnabled; with any stored value, it is logged
                        // only when metrics are enabled. Each logged metric is followed by a
                        // two-second pause, and retValue makes the process exit afterwards.
                        retValue = true;

                        ConstantsAndEnumerations.Metrics.DeviceMode mode = ConstantsAndEnumerations.Metrics.GetCurrentDeviceMode();
                        bool? metricsOptionValue = SettingsManager.Instance.Get<bool?>(SettingsKey.UserMetricsOptn_IsUserOptin, SettingsLocation.User);
                        if (metricsOptionValue != null)
                        {
                            if (WRITEitMetricsManager.Instance.IsEnabled)
                            {
                                WRITEitMetricsManager.Instance.LogAppInstalled(ConstantsAndEnumerations.Metrics.AppStatusState.Updated.ToString(), mode);
                                System.Threading.Thread.Sleep(2000);
                            }
                        }
                        else
                        {
                            WRITEitMetricsManager.Instance.LogAppInstalled(ConstantsAndEnumerations.Metrics.AppStatusState.Updated.ToString(), mode);
                            System.Threading.Thread.Sleep(2000);
                        }
                    }
                    else if (String.Compare("/installed", arg, true, CultureInfo.InvariantCulture) == 0)
                    {
                        // Same flow as /ppi, but the status sent is New.
                        retValue = true;

                        ConstantsAndEnumerations.Metrics.DeviceMode mode = ConstantsAndEnumerations.Metrics.GetCurrentDeviceMode();
                        bool? metricsOptionValue = SettingsManager.Instance.Get<bool?>(SettingsKey.UserMetricsOptn_IsUserOptin, SettingsLocation.User);
                        if (metricsOptionValue != null)
                        {
                            if (WRITEitMetricsManager.Instance.IsEnabled)
                            {
                                WRITEitMetricsManager.Instance.LogAppInstalled(ConstantsAndEnumerations.Metrics.AppStatusState.New.ToString(), mode);
                                System.Threading.Thread.Sleep(2000);
                            }
                        }
                        else
                        {
                            WRITEitMetricsManager.Instance.LogAppInstalled(ConstantsAndEnumerations.Metrics.AppStatusState.New.ToString(), mode);
                            System.Threading.Thread.Sleep(2000);
                        }
                    }

                    // else we ignore the command we don't recognize
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Exception while killing the instance through command line argument.", ex);
            }

            return retValue;
        }

        /// <summary>
        /// Logs the exception and shows a modal error box that blocks until dismissed. It then
        /// posts WM_CLOSE to the window GetMainWindowHandle finds, so the close is handled after
        /// the current handler returns. If no window matches, nothing is closed.
        /// </summary>
        private void handleException(Exception e)
        {
            DesktopLogger.WriteLine("This is an unhandled exception", e);

            // display a message
            System.Windows.MessageBox.Show(Resource.ExceptionMsg, Resource.AppName, MessageBoxButton.OK, MessageBoxImage.Error);

            // send message to close the window
            System.IntPtr ptr = GetMainWindowHandle();

            if (ptr != System.IntPtr.Zero)
            {
                com.evritra.writeanywhere.Core.Native.PostMessage(ptr, com.evritra.writeanywhere.Core.Native.WM_CLOSE,
                        System.IntPtr.Zero, System.IntPtr.Zero);
            }

        }


        #region updates sections
        #region AppEx_Updates

        #region Event Handlers

        /// <summary>
        /// Method receives the check completed notification event to process further actions.
        /// </summary>
        /// <param name="source">source sends the notification</param>
        /// <param name="checkResult">Returns the combined update results</param>
        private void UpdateManager_CheckCompleted(object source, CombinedReturnType checkResult)
        {
            // UpdateManager is a shared instance, so events raised for another source object are
            // ignored here. The handler works out whether the check is automatic and maps the
            // result to a ControlType. It then either asks the user or, in automatic mode,
            // downloads an application-only update without asking. A started download gets a
            // progress viewer; every other outcome ends in Cleanup.
            if (source == this)
            {
                bool triggerDownload = false;

                try
                {
                    DesktopLogger.WriteLine("App.UpdateManager_CheckCompleted : Application and/or Language Upgrade check completed in AppEx_Updates.cs");
                    // Reset first so a user-triggered check never inherits the automatic setting
                    // from an earlier event.
                    _isAutomaticUpgradeSelected = false;

                    if (!UpdateManager.Instance.IsTriggeredByUser)
                    {
                        _isAutomaticUpgradeSelected = IsAutomaticUpgradeSelected();
                    }
                    ControlType controlType = ControlType.Both;
                    // A false result means both results are SUCCESS or NO_UPDATE_REQUIRED, which
                    // leads to the else branch below.
                    if (GetControlTypeByResult(checkResult, ref controlType))
                    {
                        if (!_isAutomaticUpgradeSelected)
                        {
                            // For a background check whose results hold no UPDATE_AVAILABLE,
                            // ShowStatus returns None without showing anything, so nothing is
                            // downloaded.
                            var presetYourChoiceResult = ShowStatus(ControlMode.CheckUpdate, Resource.Update_UpdateAvailability, controlType, checkResult);
                            if (presetYourChoiceResult == System.Windows.MessageBoxResult.OK)
                            {
                                // GetUserApprovals reads the per-kind IsApprovedToRun flags as
                                // they stand after the viewer returns. When both kinds are
                                // available, approving either one is enough.
                                if (GetUserApprovals(checkResult))
                                {
                                    triggerDownload = true;
                                }
                            }
                        }
                        else
                        {
                            // In automatic mode, only an application-only result of
                            // UPDATE_AVAILABLE proceeds, and it is marked approved here so later
                            // steps see an approval. A language update, alone or together with an
                            // application update, isn't downloaded automatically and falls to
                            // Cleanup.
                            if (controlType == ControlType.ApplicationUpdate && checkResult.AutoUpdateResult == ReturnType.UPDATE_AVAILABLE)
                            {
                                AutoUpdateManager.Instance.IsApprovedToRun = true;
                                triggerDownload = true;
                            }
                        }

                        if (triggerDownload)
                        {
                            ReturnType exitDownloadCode = ReturnType.SUCCESS;
                            exitDownloadCode = UpdateManager.Instance.DownLoadUpdate(this);
                            // Only UPDATE_DOWNLOAD_STARTED counts as success. Any other code,
                            // SUCCESS included, resets state and cleans up; an error message
                            // appears only for a user-triggered, non-automatic check.
                            if (exitDownloadCode != ReturnType.UPDATE_DOWNLOAD_STARTED)
                            {
                                UpdateManager.Instance.ResetState();
                                if (!_isAutomaticUpgradeSelected && UpdateManager.Instance.IsTriggeredByUser)
                                {
                                    ShowMessage(ControlMode.InformationWithConfirmation, Resource.AutoUpdate_UpdateDownloadError, ControlType.ApplicationUpdate);
                                }
                                DesktopLogger.WriteLine("App.UpdateManager_CheckCompleted : Application and/or Language Update check failed with exit code : " + exitDownloadCode.ToString());
                                UpdateManager.Instance.Cleanup();
                            }
                            else
                            {
                                ControlType hideControlType = ControlType.ApplicationUpdate;
                                // GetControlTypeByAprroval picks which panels the viewer shows.
                                // With no approval at all, no viewer is created.
                                if (GetControlTypeByAprroval(ref hideControlType))
                                {
                                    // Invoke waits for the UI thread to run this block. The viewer
                                    // is created even in automatic mode, where it isn't shown, so
                                    // the progress handler still finds it. In synchronous mode,
                                    // ShowDialog blocks until the viewer closes, and this handler
                                    // waits with it.
                                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        if (_updateDownloadViewer == null)
                                        {
                                            _updateDownloadViewer = new MultiUpgradeViewer(ControlMode.DownLoadUpdate, hideControlType, _mainWindow != null ? System.Windows.Window.GetWindow(_mainWindow) : null);
                                            _updateDownloadViewer.Tag = this;
                                        }
                                        if (!_isAutomaticUpgradeSelected)
                                        {
                                            if (UpdateManager.Instance.IsAsync)
                                            {
                                                _updateDownloadViewer.Show();
                                            }
                                            else
                                            {
                                                _updateDownloadViewer.ShowDialog();
                                            }
                                        }
                                    }, System.Windows.Threading.DispatcherPriority.Normal);
                                }
                                DesktopLogger.WriteLine("App.UpdateManager_CheckCompleted : Application and/or Language Update download is in progress...");
                            }
                        }
                        else
                        {
                            UpdateManager.Instance.Cleanup();
                        }
                    }
                    else
                    {
                        DesktopLogger.WriteLine("App.UpdateManager_CheckCompleted : Application and/or Language Update check failed with exit code : " + checkResult.ToString());
                        // The no-update or error message appears only for a user-triggered check
                        // that isn't the launch check. For NO_UPDATE_REQUIRED, DisplayMessage
                        // picks Update_NoUpdate and shows it as an information balloon.
                        if (UpdateManager.Instance.IsTriggeredByUser && !UpdateManager.Instance.OnFirstRun)
                        {
                            DisplayMessage(checkResult);
                        }
                        UpdateManager.Instance.Cleanup();
                    }
                }
                catch (Exception ex)
                {
                    DesktopLogger.WriteLine("App.UpdateManager_CheckCompleted : Application and/or Language Update check failed.", ex);
                    UpdateManager.Instance.Cleanup();
                    // A null result is replaced by a check-failed result, so CheckResultIsError in
                    // finally counts it as an error; for null, that check would otherwise treat it
                    // as SUCCESS.
                    if (checkResult == null)
                    {
                        checkResult = new CombinedReturnType() { AutoUpdateResult = ReturnType.ERROR_UPDATE_CHECK_FAILED };
                    }
                }
                finally
                {
                    // A failure metric is logged only for user-triggered checks that aren't the
                    // launch check.
                    if (CheckResultIsError(checkResult) && UpdateManager.Instance.IsTriggeredByUser && !UpdateManager.Instance.OnFirstRun)
                    {
                        if (WRITEitMetricsManager.Instance.IsEnabled)
                        {
                            WRITEitMetricsManager.Instance.LogSelfUpdate(AutoUpdateManager.Instance.VersionInfo, "FAILURE");
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Method receives the download progress notification event to update the UI with various progress of update operation.
        /// </summary>
        /// <param name="source">source sends the notification</param>
        /// <param name="updateType">sepecifis the update type</param>
        /// <param name="results">Returns the detailed update details</param>
        private void UpdateManager_DownloadProgressChanged(object source, UpdateType updateType, CombinedReturnType results)
        {
            // Takes one of two paths. While the given kind is Downloading, its message and
            // percentage are posted with InvokeAsync at Background priority, which returns at
            // once. In any other state, a status for that kind alone is built and sent with
            // Invoke, which waits; the other kind's details aren't assigned.
            if (source == this)
            {
                try
                {
                    DesktopLogger.WriteLine("App.UpdateManager_CheckCompleted : Application and/or Language Upgrade download progress changed in AppEx_Updates.cs");
                    string message = string.Empty;
                    ApplicationUpdateStatus appUpdateStatus = new ApplicationUpdateStatus();
                    int percentageDownload = 0;
                    UpdateState currentState;
                    if (updateType == UpdateType.Application)
                    {
                        currentState = AutoUpdateManager.Instance.State;
                        if (currentState == UpdateState.Downloading)
                        {
                            message = AutoUpdateManager.Instance.GetProgressMessage();
                            percentageDownload = AutoUpdateManager.Instance.PercentageDownloaded;
                        }
                        else
                        {
                            appUpdateStatus.AutoUpdateDetails = new UdpateStatusDetails()
                            {
                                Message = GetMessageForReturnType(results.AutoUpdateResult),
                                Status = GetStatus(AutoUpdateManager.Instance.State)
                            };
                        }
                    }
                    else
                    {
                        currentState = LanguageUpdateManager.Instance.State;
                        if (currentState == UpdateState.Downloading)
                        {
                            message = LanguageUpdateManager.Instance.GetProgressMessage();
                            percentageDownload = LanguageUpdateManager.Instance.PercentageDownloaded;
                        }
                        else
                        {
                            appUpdateStatus.LanguageUpdateDetails = new UdpateStatusDetails()
                            {
                                Message = GetMessageForReturnType(results.LanguageUpdateResult),
                                Status = GetStatus(LanguageUpdateManager.Instance.State)
                            };
                        }
                    }

                    if (currentState == UpdateState.Downloading)
                    {
                        System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            if (_updateDownloadViewer != null)
                            {
                                _updateDownloadViewer.UpdateProgress(updateType, message, percentageDownload);
                            }
                        }, System.Windows.Threading.DispatcherPriority.Background);
                    }
                    else
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            if (_updateDownloadViewer != null)
                            {
                                _updateDownloadViewer.ShowStatus(appUpdateStatus, "", false);
                            }
                        }, System.Windows.Threading.DispatcherPriority.Normal);
                    }
                }
                catch (Exception ex)
                {
                    // A download failure metric is logged only for user-triggered downloads that
                    // the user did not cancel.
                    DesktopLogger.WriteLine("App.UpdateManager_DownloadProgressChanged : Application and/or Language Update downloading failed.", ex);
                    if (UpdateManager.Instance.IsTriggeredByUser && !UpdateManager.Instance.CancelledDownload)
                    {
                        if (WRITEitMetricsManager.Instance.IsEnabled)
                        {
                            WRITEitMetricsManager.Instance.LogSelfUpdate(AutoUpdateManager.Instance.VersionInfo, "FAILURE");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Method receives the download completed notification event to process further actions.
        /// </summary>
        /// <param name="source">source sends the notification</param>
        /// <param name="updateType">sepecifis the update type</param>
        /// <param name="results">Returns the detailed update details</param>
        private void UpdateManager_DownloadCompleted(object source, UpdateType updateType, CombinedReturnType resultDownload)
        {
            // Recomputes the automatic flag the same way the check handler does. Install happens
            // only when ShowStatus returns OK. Unlike the check stage, the automatic setting
            // doesn't skip this prompt, and for a background event ShowStatus shows it only if a
            // result is UPDATE_DOWNLOAD_COMPLETED.
            if (source == this)
            {
                bool triggerInstall = false;
                _isAutomaticUpgradeSelected = false;

                try
                {
                    DesktopLogger.WriteLine("App.UpdateManager_DownloadCompleted : Application and/or Language Upgrade download completed in AppEx_Updates.cs");
                    // Installing needs both the earlier approval and a Completed download, of the
                    // application or of the language packs. Anything else falls through to cleanup
                    // and, for a user who did not cancel, an error message.
                    if ((AutoUpdateManager.Instance.IsApprovedToRun && AutoUpdateManager.Instance.State == UpdateState.Completed)
                        || (LanguageUpdateManager.Instance.IsApprovedToRun && LanguageUpdateManager.Instance.State == UpdateState.Completed))
                    {

                        if (!UpdateManager.Instance.IsTriggeredByUser)
                        {
                            _isAutomaticUpgradeSelected = IsAutomaticUpgradeSelected();
                        }
                        ControlType controlType = ControlType.Both;
                        if (GetControlTypeByAprroval(ref controlType))
                        {
                            string headerMessage = String.Empty;
                            if (AutoUpdateManager.Instance.State == UpdateState.Completed || LanguageUpdateManager.Instance.State == UpdateState.Completed)
                            {
                                headerMessage = Resource.AutoUpdate_DownloadSuccessMessage;
                            }
                            var presetYourChoiceResult = ShowStatus(ControlMode.RunUpdate, headerMessage, controlType, resultDownload);
                            if (presetYourChoiceResult == MessageBoxResult.OK)
                            {
                                triggerInstall = true;
                            }
                        }
                        if (triggerInstall)
                        {
                            CombinedReturnType exitInstallCode = UpdateManager.Instance.RunUpdate(this);
                            // A failure is reported only when the application install is in the
                            // Running state and did not report UPDATE_INSTALL_STARTED. Any other
                            // combination, such as an application state other than Running, is
                            // only logged.
                            if (AutoUpdateManager.Instance.State == UpdateState.Running
                                && exitInstallCode.AutoUpdateResult != ReturnType.UPDATE_INSTALL_STARTED)
                            {
                                if (!_isAutomaticUpgradeSelected && UpdateManager.Instance.IsTriggeredByUser)
                                {
                                    ShowMessage(ControlMode.InformationWithConfirmation, Resource.AutoUpdate_UpdateFailureMessage, ControlType.ApplicationUpdate);
                                }
                                DesktopLogger.WriteLine("App.UpdateManager_DownloadCompleted : Application Update download failed with exit code : " + exitInstallCode.AutoUpdateResult.ToString());
                                UpdateManager.Instance.Cleanup();
                            }
                            else
                            {
                                DesktopLogger.WriteLine("UpdateManager_DownloadCompleted : Application Update is processed but check with installer logs for status.");
                            }
                        }
                        else
                        {
                            // When the prompt was declined or not shown, the downloaded update is
                            // cleaned up.
                            UpdateManager.Instance.Cleanup();
                            DesktopLogger.WriteLine("App.UpdateManager_DownloadCompleted : Application and/or Language Update download failed with exit code : " + resultDownload.ToString());
                        }
                    }
                    else
                    {
                        UpdateManager.Instance.Cleanup();
                        // The error message is skipped when the user cancelled the download.
                        if (UpdateManager.Instance.IsTriggeredByUser && !UpdateManager.Instance.CancelledDownload)
                        {
                            DisplayMessage(resultDownload);
                        }
                        DesktopLogger.WriteLine("App.UpdateManager_DownloadCompleted : Application Update download failed" + (resultDownload != null ? " with exit code : " + resultDownload.ToString() : ""));
                    }
                }
                catch (Exception ex)
                {
                    UpdateManager.Instance.Cleanup();
                    DesktopLogger.WriteLine("App.UpdateManager_DownloadCompleted : Application and/or Language Update download failed.", ex);
                    // As in the check handler, null becomes a failed result so the error metric in
                    // finally fires.
                    if (resultDownload == null)
                    {
                        resultDownload = new CombinedReturnType() { AutoUpdateResult = ReturnType.ERROR_UPDATE_DOWNLOAD_FAILED };
                    }
                }
                finally
                {
                    // The download viewer is closed and cleared once the install was offered, so a
                    // later check creates a fresh one. At launch its dialog holds WRITEit open until
                    // then: MainWindow closes for the installer only after this.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (_updateDownloadViewer != null)
                        {
                            _updateDownloadViewer.CloseControl();
                            _updateDownloadViewer = null;
                        }
                    }, System.Windows.Threading.DispatcherPriority.Normal);
                    // Unsubscribing here clears appEventsRegistered, so the next check's
                    // RegisterUpdateEvents subscribes afresh.
                    UnRegisterUpdateEvents();
                    if (CheckResultIsError(resultDownload) && UpdateManager.Instance.IsTriggeredByUser && !UpdateManager.Instance.CancelledDownload)
                    {
                        if (WRITEitMetricsManager.Instance.IsEnabled)
                        {
                            WRITEitMetricsManager.Instance.LogSelfUpdate(AutoUpdateManager.Instance.VersionInfo, "FAILURE");
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs on the UI thread and restores the default culture only when no language was loaded
        /// from configuration; a configured culture is left alone.
        /// </summary>
        private void ResetLanguage()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                if (!languageManager.IsLanguageLoadedFromConfiguration)
                {
                    languageManager.SetDefaultCulture();
                }
            }, System.Windows.Threading.DispatcherPriority.Normal);

        }

        /// <summary>
        /// Acts according to the UpdateManager state. During a download started by this App, the
        /// existing viewer is restored from minimized and shown again. When the manager is idle or
        /// a check has finished, and it has no source or this one, a user-triggered check starts if
        /// the network is reachable. Other states, such as checking or running, do nothing.
        /// </summary>
        private void mainWindow_AppUpdateMenuClick()
        {
            try
            {
                if (UpdateManager.Instance.State == UpdateState.Downloading)
                {
                    if (this == UpdateManager.Instance.GetSource())
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            if (_updateDownloadViewer != null)
                            {
                                if (_updateDownloadViewer.WindowState == System.Windows.WindowState.Minimized)
                                {
                                    _updateDownloadViewer.WindowState = System.Windows.WindowState.Normal;
                                }
                                if (UpdateManager.Instance.IsAsync)
                                {
                                    _updateDownloadViewer.Show();
                                }
                                else
                                {
                                    _updateDownloadViewer.ShowDialog();
                                }
                            }
                        }, System.Windows.Threading.DispatcherPriority.Normal);
                    }
                }
                else if (UpdateManager.Instance.State == UpdateState.NotStarted || UpdateManager.Instance.State == UpdateState.CheckUpdateComplete)
                {
                    object source = UpdateManager.Instance.GetSource();
                    if (this == source || source == null)
                    {
                        if (!ConnectionUtility.CheckNetworkConnectivity())
                        {
                            ShowMessage(ControlMode.Exception, Resource.Update_NetworkConnectionError, ControlType.ApplicationUpdate);
                        }
                        else
                        {
                            RegisterUpdateEvents();
                            methodToProcessPostUpdate = null;
                            // Setting OnFirstRun to false lets the check handler show messages and
                            // log failure metrics, which it skips for the launch check.
                            UpdateManager.Instance.OnFirstRun = false;
                            UpdateManager.Instance.Init(LanguageManager.Instance.CurrentRecoEngine.ToString());
                            // The second argument is true here and false for timer and launch
                            // checks.
                            UpdateManager.Instance.StartAsync(this, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // When this fails, only the language manager is cleaned up.
                LanguageUpdateManager.Instance.Cleanup();
                DesktopLogger.WriteLine("App.mainWindow_AppUpdateMenuClick : User click to check application update status failed.", ex);
            }
        }

        /// <summary>
        /// Acts only when no update activity is under way. The check time is stored before the
        /// network test, so an offline attempt is recorded as a check too. When offline, a warning
        /// balloon with a 1000 timeout appears instead.
        /// </summary>
        private void UpdateTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (UpdateManager.Instance.State == UpdateState.NotStarted)
                {
                    // Store the Time
                    SettingsManager.Instance.Set(SettingsKey.AutoUpdate_LastChecked, System.DateTime.Now.ToString(), SettingsLocation.User);
                    if (!ConnectionUtility.CheckNetworkConnectivity())
                    {
                        if (_mainWindow != null)
                        {
                            string title = Resource.AutoUpdateTitle_Evritra + " " + Resource.Update_ApplicationUpdate;
                            _mainWindow.ShowTrayIconBalloonTip(1000, title, "Update_NetworkConnectionError", Resource.Update_NetworkConnectionError, ToolTipIcon.Warning, null);
                        }
                    }
                    else
                    {
                        RegisterUpdateEvents();
                        methodToProcessPostUpdate = null;
                        UpdateManager.Instance.OnFirstRun = false;
                        UpdateManager.Instance.Init(LanguageManager.Instance.CurrentRecoEngine.ToString());
                        UpdateManager.Instance.StartAsync(this, false);
                    }
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("App.UpdateTimer_Tick : Failed to process scheduled Application Update check.", ex);
            }
        }

        /// <summary>
        /// Creates the main window only if none exists, so repeated calls keep the first instance.
        /// </summary>
        private void InvokeMainWindowInitialization()
        {
            // Initialize the main window, WROD or IPF
            if (_mainWindow == null)
            {
                // create and initialize MainWindow (will show after application startup)
                InitializeMainWindow();
            }
        }

        /// <summary>
        /// A null value counts as not major.
        /// </summary>
        private bool CheckIfMajorUpdate(bool? isMajorUpdate)
        {
            if (isMajorUpdate == null)
            {
                return false;
            }
            return isMajorUpdate.Value;
        }

        /// <summary>
        /// Check if there is correct user opt in.
        /// if user have not opted in before, return false
        /// or opt in is empty, return false
        /// else return true.
        /// </summary>
        /// <returns></returns>
        private bool CheckUserOptin()
        {
            // Returns true when OptIn_Date can't be read or is blank, and false when a non-blank
            // date is stored.
            bool isOptedin = false;

            string userOptin = "";
            if (SettingsManager.Instance.TryGet<string>(SettingsKey.OptIn_Date, out userOptin, SettingsLocation.User))
            {
                if (string.IsNullOrWhiteSpace(userOptin))
                {
                    isOptedin = true;
                }
            }
            else
            {
                isOptedin = true;
            }

            return isOptedin;
        }

        /// <summary>
        /// Called by IPF GUI handler.
        /// </summary>
        public bool IsApplicationUpdated(ref bool isMajorUpdate, ref bool isStartupIconRefreshNeeded)
        {
            bool? updated = null;
            try
            {
                SettingsManager.Instance.TryGet<bool?>(SettingsKey.IsApplicationUpdated, out updated, SettingsLocation.User);
                if (updated != null)
                {
                    //If Self update was triggered then there should be update flag and update version reported
                    if (updated.Value)
                    {
                        string sUpdateVersion = string.Empty;

                        if (SettingsManager.Instance.TryGet<string>(SettingsKey.AppUpdated_Version, out sUpdateVersion, SettingsLocation.User)
                            && !string.IsNullOrEmpty(sUpdateVersion))
                        {
                            // new Version throws for a malformed stored string; the catch then
                            // returns false.
                            Version updateVersion = new Version(sUpdateVersion);
                            Version currentVersion = SettingsUtil.GetExecutingApplicationVersion();


                            if (currentVersion.CompareTo(updateVersion) > 0)
                            {
                                isMajorUpdate = currentVersion.Major > updateVersion.Major ? true : false;
                                updated = true;
                                //WRITITMETRIC - SUCCESS - SELF UPDATE
                                if (WRITEitMetricsManager.Instance.IsEnabled)
                                {
                                    string currentAppVersion = SettingsUtil.GetExecutingApplicationVersion().ToString();
                                    string version = sUpdateVersion + " to " + currentAppVersion;
                                    WRITEitMetricsManager.Instance.LogSelfUpdate(version, "SUCCESS");
                                }
                            }
                        }
                    }

                }
                else if (!string.IsNullOrWhiteSpace(OptInWindow.GetOptInDate()))
                {
                    isMajorUpdate = true;
                    updated = true;
                    isStartupIconRefreshNeeded = true;
                    //WRITITMETRIC - SUCCESS - SELF UPDATE
                    if (WRITEitMetricsManager.Instance.IsEnabled)
                    {
                        string version = SettingsUtil.GetExecutingApplicationVersion().ToString();
                        // The metric reads " to " plus the current version, because no earlier
                        // version is known on this path.
                        version = " to " + version;
                        WRITEitMetricsManager.Instance.LogSelfUpdate(version, "SUCCESS");
                    }
                }
                else
                {
                    // if the setting cannot be deciphered, we reset the info
                    ResetUpdateInfo();
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("IsApplicationUpdated : Failed to check is there was update triggered in last run.", ex);
                updated = false;
            }
            return updated == null ? false : updated.Value;
        }

        /// <summary>
        /// Call this method to reset the update state in the settings
        /// </summary>
        private void ResetUpdateInfo()
        {
            // Writes false and an empty version, so the next IsApplicationUpdated call finds the
            // flag and returns false.
            SettingsManager.Instance.Set<bool>(SettingsKey.IsApplicationUpdated, false, SettingsLocation.User);
            SettingsManager.Instance.Set<String>(SettingsKey.AppUpdated_Version, "", SettingsLocation.User);
        }

        /// <summary>
        /// Call to clean and recreate WRITEit.lnk
        /// </summary>
        public void RefreshStartupShortcut()
        {
            // Recreates the shortcut only after a successful delete. The link is named after the
            // entry executable, so C:\App\app.exe gives app.lnk in the user's Startup folder. It
            // launches with /autorun, which sets FLAG_AUTORUN at startup.
            try
            {
                if (WinCore.Util.DeleteStartupShortcut())
                {
                    String sExeFile = System.Reflection.Assembly.GetEntryAssembly().Location;
                    String sProdName = Path.GetFileNameWithoutExtension(sExeFile);

                    String sStartupLnkFile = null;
                    String sSpecialPath = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
                    if (!String.IsNullOrWhiteSpace(sSpecialPath))
                    {
                        sStartupLnkFile = Path.Combine(sSpecialPath, sProdName + ".lnk");

                        WinCore.Util.CreateStartupShortcut(sStartupLnkFile, sExeFile, "/autorun", null);
                    }
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("App.RefreshStartupShortcut : Failed to refresh the startup shortcut after major upgrade.", ex);
            }

        }

        /// <summary>
        /// Method intializes and executes the channel tasks.
        /// </summary>
        public async void InvokeUpdatesActivities()
        {
            // With no await inside, both calls run to completion before this method returns:
            // leftover update state is cleaned up first, then the scheduled check runs.
            CompletePendingApplicationUpdate();

            CheckUpdates();

        }

        /// <summary>
        /// Paired with UnRegisterUpdateEvents. The flag keeps repeated calls from CheckUpdates, the
        /// timer and the menu from adding subscriptions.
        /// </summary>
        private void RegisterUpdateEvents()
        {
            try
            {
                if (!appEventsRegistered)
                {
                    UpdateManager.Instance.CheckCompleted += new OnCheckCompleted(UpdateManager_CheckCompleted);
                    UpdateManager.Instance.DownloadProgressChanged += new OnDownloadProgressChanged(UpdateManager_DownloadProgressChanged);
                    UpdateManager.Instance.DownloadCompleted += new OnDownloadCompleted(UpdateManager_DownloadCompleted);
                    appEventsRegistered = true;
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("App.RegisterUpdateEvents : Failed to Register Application Upgrade events.", ex);
            }
        }

        /// <summary>
        /// Removing with new delegate instances works because delegates compare equal by target and
        /// method.
        /// </summary>
        private void UnRegisterUpdateEvents()
        {
            try
            {
                if (appEventsRegistered)
                {
                    UpdateManager.Instance.CheckCompleted -= new OnCheckCompleted(UpdateManager_CheckCompleted);
                    UpdateManager.Instance.DownloadProgressChanged -= new OnDownloadProgressChanged(UpdateManager_DownloadProgressChanged);
                    UpdateManager.Instance.DownloadCompleted -= new OnDownloadCompleted(UpdateManager_DownloadCompleted);
                    appEventsRegistered = false;
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("App.RegisterUpdateEvents : Failed to Register Application Upgrade events.", ex);
            }
        }

        /// <summary>
        /// Method the check with XML drive maps to the schedule scenario.
        /// </summary>
        private void CheckUpdates()
        {
            // Subscribes first, then checks only when the hours since the last check reach
            // AutoUpdateIntervalHours; with an interval of 24 and a last check 30 hours ago, 30 >=
            // 24 and a check runs. Automatic mode starts an asynchronous background check.
            // Otherwise Start is used with OnFirstRun true, which keeps failure messages and
            // metrics quiet. The repeating timer is started only in this branch.
            RegisterUpdateEvents();
            TimeSpan diff;
            DateTime time = DateTime.Now;
            diff = time.Subtract(AutoUpdateManager.Instance.AutoUpdateLastCheck);
            if (diff.TotalHours >= AutoUpdateManager.Instance.AutoUpdateIntervalHours)
            {
                // Store the Time
                SettingsManager.Instance.Set(SettingsKey.AutoUpdate_LastChecked, System.DateTime.Now.ToString(), SettingsLocation.User);
                if (ConnectionUtility.CheckNetworkConnectivity())
                {
                    _isAutomaticUpgradeSelected = IsAutomaticUpgradeSelected();
                    if (_isAutomaticUpgradeSelected)
                    {
                        methodToProcessPostUpdate = InvokeMainWindowInitialization;
                        UpdateManager.Instance.OnFirstRun = false;
                        UpdateManager.Instance.Init(LanguageManager.Instance.CurrentRecoEngine.ToString());
                        UpdateManager.Instance.StartAsync(this, false);
                    }
                    else
                    {
                        methodToProcessPostUpdate = InvokeMainWindowInitialization;
                        UpdateManager.Instance.OnFirstRun = true;
                        UpdateManager.Instance.Init(LanguageManager.Instance.CurrentRecoEngine.ToString());
                        UpdateManager.Instance.Start(this, false);
                    }
                }
                InitUpdateTimer();
            }

        }

        /// <summary>
        /// The interval is fixed in whole hours when the timer is first created, so 24 gives one
        /// day. Later calls only restart the existing timer.
        /// </summary>
        private void InitUpdateTimer()
        {
            if (_updateTimer == null)
            {
                _updateTimer = new DispatcherTimer();
                _updateTimer.Tick += new EventHandler(UpdateTimer_Tick);

                _updateTimer.Interval = new TimeSpan(AutoUpdateManager.Instance.AutoUpdateIntervalHours, 0, 0);
            }
            _updateTimer.Start();
        }

        /// <summary>
        /// Warns unless both of two conditions hold: the last warning is newer than the day
        /// interval, and the system culture name equals the last one warned about. With a warning
        /// two days ago, an interval of 7 and the same culture, nothing is shown. Any failure
        /// reading or parsing the stored values leaves the warning on. The date and culture are
        /// stored only when sysCultureInfo isn't null.
        /// </summary>
        private void WarnUserAboutOSLanguage(CultureInfo bestCultureInfo, CultureInfo sysCultureInfo)
        {
            bool isWarningMsgReq = true;

            try
            {
                string sLastWarningDate = SettingsManager.Instance.Get<string>(SettingsKey.MainWindow_SystemCultureNotSupported, SettingsLocation.User);

                DateTime lastWarningDate = DateTime.Parse(sLastWarningDate);

                //Check the interval threshold (How many days between two successive warning messages).
                int timeInterval = SettingsManager.Instance.Get<int>(SettingsKey.MainWindow_SupportedCultureWarnDayInterval, SettingsLocation.Registry);

                string sLastSysLangWarned = SettingsManager.Instance.Get<string>(SettingsKey.MainWindow_DefaultLanguage, SettingsLocation.Registry);

                if (!(DateTime.Now.CompareTo(lastWarningDate.AddDays(timeInterval)) >= 0 ||
                         (sysCultureInfo != null && !sysCultureInfo.Name.Equals(sLastSysLangWarned))))
                {
                    isWarningMsgReq = false;
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("App.WarnUserAboutOSLanguage : Failed while warning user about Unsupported OS language.", ex);
            }

            if (isWarningMsgReq)
            {
                //Show warning message.
                System.Windows.MessageBox.Show(Resource.Handwriting_Not_Supported, Resource.AppName, MessageBoxButton.OK, MessageBoxImage.Information);

                if (sysCultureInfo != null)
                {
                    //Overwrite last warning message shown date.
                    SettingsManager.Instance.Set(SettingsKey.MainWindow_SystemCultureNotSupported, DateTime.Now.ToString(), SettingsLocation.User);

                    //Overwrite last warning message shown supported langauge.
                    SettingsManager.Instance.Set(SettingsKey.MainWindow_DefaultLanguage, sysCultureInfo.Name, SettingsLocation.User);
                }
            }
        }

        /// <summary>
        /// Any application or language result other than SUCCESS or NO_UPDATE_REQUIRED, errors
        /// included, is reported as an update of that kind and returns true. controlType is left
        /// unchanged when false is returned.
        /// </summary>
        private bool GetControlTypeByResult(CombinedReturnType checkResult, ref ControlType controlType)
        {
            // For AutoUpdateResult UPDATE_AVAILABLE and LanguageUpdateResult NO_UPDATE_REQUIRED,
            // only hasAppUpdate is set, so controlType becomes ApplicationUpdate and true is
            // returned.
            bool hasUpdates = false;
            bool hasAppUpdate = false;
            bool hasLanguageUpdate = false;
            if (checkResult.AutoUpdateResult != ReturnType.SUCCESS && checkResult.AutoUpdateResult != ReturnType.NO_UPDATE_REQUIRED)
            {
                hasAppUpdate = true;
            }
            if (checkResult.LanguageUpdateResult != ReturnType.SUCCESS && checkResult.LanguageUpdateResult != ReturnType.NO_UPDATE_REQUIRED)
            {
                hasLanguageUpdate = true;
            }
            if (hasAppUpdate && hasLanguageUpdate != false)
            {
                controlType = ControlType.Both;
                hasUpdates = true;
            }
            else if (hasAppUpdate)
            {
                controlType = ControlType.ApplicationUpdate;
                hasUpdates = true;
            }
            else if (hasLanguageUpdate)
            {
                controlType = ControlType.LanguageUpdate;
                hasUpdates = true;
            }
            return hasUpdates;
        }

        /// <summary>
        /// Unlike GetControlTypeByResult, this method always resets controlType to Both first, so
        /// with no approval the caller still sees Both alongside false.
        /// </summary>
        private bool GetControlTypeByAprroval(ref ControlType controlType)
        {
            bool hasApproval = false;
            controlType = ControlType.Both;
            if (AutoUpdateManager.Instance.IsApprovedToRun && LanguageUpdateManager.Instance.IsApprovedToRun)
            {
                controlType = ControlType.Both;
                hasApproval = true;
            }
            else if (AutoUpdateManager.Instance.IsApprovedToRun)
            {
                controlType = ControlType.ApplicationUpdate;
                hasApproval = true;
            }
            else if (LanguageUpdateManager.Instance.IsApprovedToRun)
            {
                controlType = ControlType.LanguageUpdate;
                hasApproval = true;
            }
            return hasApproval;
        }

        /// <summary>
        /// When both kinds are available, approving either one counts. When only one kind is
        /// available, only its approval counts. When neither result is UPDATE_AVAILABLE, the method
        /// returns false.
        /// </summary>
        private bool GetUserApprovals(CombinedReturnType checkResult)
        {
            bool approved = false;
            if (checkResult.AutoUpdateResult == ReturnType.UPDATE_AVAILABLE && checkResult.LanguageUpdateResult == ReturnType.UPDATE_AVAILABLE)
            {
                approved = AutoUpdateManager.Instance.IsApprovedToRun || LanguageUpdateManager.Instance.IsApprovedToRun;
            }
            else if (checkResult.AutoUpdateResult == ReturnType.UPDATE_AVAILABLE)
            {
                approved = AutoUpdateManager.Instance.IsApprovedToRun;
            }
            else if (checkResult.LanguageUpdateResult == ReturnType.UPDATE_AVAILABLE)
            {
                approved = LanguageUpdateManager.Instance.IsApprovedToRun;
            }
            return approved;
        }

        /// <summary>
        /// Runs a long running task which delays user notification.
        /// </summary>
        private void DelayUserNotification()
        {
            // Blocks the calling thread and re-checks every 10 000 milliseconds until the main
            // window's indicators are hidden and no application window is active. The loop has no
            // other way out, so it belongs on a background thread.
            while (true == CheckIfUserInteracting() || IsWindowOpen())
            {
                Thread.Sleep(TIMEDELAYUSERNOTIFICATION);
            }
        }

        /// <summary>
        /// Method invokes the logic to check any pending application update available in the repository
        /// </summary>
        public async void CompletePendingApplicationUpdate()
        {
            // Only cleans up the update manager; with no await, it runs synchronously.
            UpdateManager.Instance.Cleanup();
        }

        /// <summary>
        /// A missing setting and a stored null both give false.
        /// </summary>
        private bool IsAutomaticUpgradeSelected()
        {
            bool? isMajorUpgradeSelected = null;
            if (!SettingsManager.Instance.TryGet<bool?>(SettingsKey.WRITEit_MajorUpgrade, out isMajorUpgradeSelected, SettingsLocation.User))
            {
                isMajorUpgradeSelected = false;
            }
            return isMajorUpgradeSelected == null ? false : isMajorUpgradeSelected.Value;
        }


        /// <summary>
        /// The Windows collection is read on the UI thread through Invoke. The result is true as
        /// soon as any application window is active.
        /// </summary>
        private bool IsWindowOpen(string name = "")
        {
            bool result = false;
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                foreach (Window window in System.Windows.Application.Current.Windows)
                {
                    if (window != null)
                    {
                        //IsActive returns true if any window of our application is active.
                        if (window.IsActive)
                        {
                            result = true;
                            break;
                        }
                    }
                }
            });
            return result;
        }

        /// <summary>
        /// Returns true only when the main window exists and its indicators are visible.
        /// </summary>
        private bool CheckIfUserInteracting()
        {
            bool UserInteract = false;

            if (_mainWindow != null)
            {
                //Check if mainwindow is visible
                if (_mainWindow.IndicatorsVisible == true)
                {
                    UserInteract = true;
                }
                else
                {
                    // Do not update
                    UserInteract = false;
                }
            }


            return UserInteract;
        }

        /// <summary>
        /// Returns null for codes that aren't listed, such as UPDATE_AVAILABLE or SUCCESS, and
        /// callers treat an empty message as nothing to show. controlType changes the text only for
        /// NO_UPDATE_REQUIRED, the signature failure, the check failure and the download failure.
        /// </summary>
        private string GetMessageForReturnType(ReturnType checkResult, ControlType controlType = ControlType.ApplicationUpdate)
        {
            string message = string.Empty;
            switch (checkResult)
            {
                case ReturnType.NO_UPDATE_REQUIRED:
                    if (controlType == ControlType.LanguageUpdate)
                    {
                        message = Resource.LangUpdate_NoUpdate;
                    }
                    else
                    {
                        message = Resource.Update_NoUpdate;
                    }
                    break;
                // These may need changes to proper messages, Hence writing 3 seperate cases for future use.
                case ReturnType.ERROR_UPDATE_XML_LOAD_FAILED:
                    message = Resource.AutoUpdate_UpdateXmlError;
                    break;
                case ReturnType.ERROR_APPLICATION_UPDATE_URI_NULL:
                    message = Resource.AutoUpdate_UpdateXmlUriError;
                    break;
                case ReturnType.ERROR_APPLICATION_UPDATE_PUBLISHER_NOT_FOUND:
                    message = Resource.AutoUpdate_UpdateXmlSignedError;
                    break;
                case ReturnType.ERROR_UPDATE_VALUES_NOT_FOUND:
                    message = Resource.AutoUpdate_UpdateXmlValuesError;
                    break;
                case ReturnType.ERROR_APPLICATION_UPDATE_CHECKSUM_FAILED:
                    message = Resource.AutoUpdate_UpdateChecksumError;
                    break;
                case ReturnType.ERROR_APPLICATION_UPDATE_SIGNATURE_FAILED:
                    if (controlType == ControlType.LanguageUpdate)
                    {
                        message = Resource.LangUpdate_UpdateSignedError;
                    }
                    else
                    {
                        message = Resource.AutoUpdate_UpdateSignedError;
                    }
                    break;
                case ReturnType.ERROR_XML_SIGNATURE_FAILED:
                    message = Resource.AutoUpdate_UpdateURLError;
                    break;
                case ReturnType.ERROR_UPDATE_CHECK_FAILED:
                    if (controlType == ControlType.LanguageUpdate)
                    {
                        message = Resource.LangUpdate_CheckFailureMessage;
                    }
                    else
                    {
                        message = Resource.AutoUpdate_CheckFailureMessage;
                    }
                    break;
                case ReturnType.ERROR_UPDATE_DOWNLOAD_FAILED:
                    if (controlType == ControlType.LanguageUpdate)
                    {
                        message = Resource.LangUpdate_UpdateDownloadError;
                    }
                    else
                    {
                        message = Resource.AutoUpdate_UpdateDownloadError;
                    }
                    break;
                default:
                    message = null;
                    break;
            }

            return message;
        }

        /// <summary>
        /// Only AutoUpdateResult is read, and a null result leaves an empty message, so nothing is
        /// shown. Codes whose enum name starts with ERROR open the exception dialog, and others
        /// show an information balloon. For ERROR_UPDATE_DOWNLOAD_FAILED, the result is a dialog
        /// with AutoUpdate_UpdateDownloadError.
        /// </summary>
        private void DisplayMessage(CombinedReturnType checkResult, ControlType controlType = ControlType.ApplicationUpdate)
        {
            string message = "";
            ReturnType resultCode = ReturnType.SUCCESS;
            if (checkResult != null)
            {
                message = GetMessageForReturnType(checkResult.AutoUpdateResult);
                resultCode = checkResult.AutoUpdateResult;
            }
            if (!string.IsNullOrEmpty(message))
            {
                if (resultCode.ToString().StartsWith("ERROR"))
                {
                    ShowMessage(ControlMode.Exception, message, controlType);
                }
                else
                {
                    ShowMessage(ControlMode.Information, message, controlType);
                }
            }
        }

        /// <summary>
        /// Judged by the enum name, so any code named ERROR_... counts. A null result is treated as
        /// SUCCESS and returns false.
        /// </summary>
        private bool CheckResultIsError(CombinedReturnType checkResult)
        {
            ReturnType resultCode = ReturnType.SUCCESS;
            if (checkResult != null)
            {
                resultCode = checkResult.AutoUpdateResult;
            }
            return resultCode.ToString().StartsWith("ERROR");
        }

        /// <summary>
        /// Maps update states to the viewer's status; any state not listed keeps NoUpdate.
        /// </summary>
        private Status GetStatus(UpdateState state)
        {
            Status status = Status.NoUpdate;
            switch (state)
            {
                case UpdateState.NotStarted:
                case UpdateState.UpdatesAvailable:
                    status = Status.NoUpdate;
                    break;
                case UpdateState.CheckingForUpdate:
                case UpdateState.Downloading:
                case UpdateState.Running:
                    status = Status.InProgress;
                    break;
                case UpdateState.CheckUpdateComplete:
                case UpdateState.Completed:
                    status = Status.UpdateAvailable;
                    break;
                case UpdateState.CheckUpdateFailed:
                case UpdateState.Failed:
                    status = Status.ErrorOccured;
                    break;
                default:
                    break;
            }
            return status;
        }

        /// <summary>
        /// Builds both kinds' details from the results and the current states. A user-triggered run
        /// always shows the viewer. Otherwise the viewer appears only for CheckUpdate with an
        /// UPDATE_AVAILABLE result, or for RunUpdate with UPDATE_DOWNLOAD_COMPLETED. Each call
        /// creates a new viewer, owned by the main window when there is one, and returns None when
        /// nothing is shown.
        /// </summary>
        private MessageBoxResult ShowStatus(ControlMode mode, string headerMessage, ControlType controlType, CombinedReturnType results)
        {
            MessageBoxResult msgResult = MessageBoxResult.None;
            ApplicationUpdateStatus appUpdateStatus = new ApplicationUpdateStatus()
            {
                AutoUpdateDetails = new UdpateStatusDetails()
                {
                    Message = GetMessageForReturnType(results.AutoUpdateResult),
                    Status = GetStatus(AutoUpdateManager.Instance.State)
                },
                LanguageUpdateDetails = new UdpateStatusDetails()
                {
                    Message = GetMessageForReturnType(results.LanguageUpdateResult),
                    Status = GetStatus(LanguageUpdateManager.Instance.State)
                }
            };
            bool resultStatus = true;
            if (!UpdateManager.Instance.IsTriggeredByUser)
            {
                if (mode == ControlMode.CheckUpdate)
                {
                    if (results.AutoUpdateResult == ReturnType.UPDATE_AVAILABLE ||
                        results.LanguageUpdateResult == ReturnType.UPDATE_AVAILABLE)
                    {
                        resultStatus = true;
                    }
                    else
                    {
                        resultStatus = false;
                    }
                }
                else if (mode == ControlMode.RunUpdate)
                {
                    if (results.AutoUpdateResult == ReturnType.UPDATE_DOWNLOAD_COMPLETED ||
                        results.LanguageUpdateResult == ReturnType.UPDATE_DOWNLOAD_COMPLETED)
                    {
                        resultStatus = true;
                    }
                    else
                    {
                        resultStatus = false;
                    }
                }
                else
                {
                    resultStatus = false;
                }
            }

            if (resultStatus)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    MultiUpgradeViewer upgradeViewer = new MultiUpgradeViewer(mode, controlType, _mainWindow != null ? System.Windows.Window.GetWindow(_mainWindow) : null);
                    upgradeViewer.Tag = this;
                    msgResult = upgradeViewer.ShowStatus(appUpdateStatus, headerMessage, true);
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
            return msgResult;
        }

        private MessageBoxResult ShowMessageWithResult(ControlMode mode, string message, ControlType controlType = ControlType.Both)
        {
            // Creates the message viewer on the UI thread with the main window as owner and
            // returns the viewer's result, or None if the block never assigns one.
            MessageBoxResult msgResult = MessageBoxResult.None;
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                var upgradeViewer = new AutoUpgradeViewer(mode, controlType);
                upgradeViewer.Owner = _mainWindow;
                msgResult = upgradeViewer.ShowMessage(message);

            }, System.Windows.Threading.DispatcherPriority.Normal);
            return msgResult;
        }

        private void ShowMessage(ControlMode mode, string message, ControlType controlType = ControlType.ApplicationUpdate)
        {
            // Exception mode opens a viewer owned by the main window. Every other mode becomes a
            // tray balloon whose title is the update title plus a space and either
            // LangUpdate_Header for language updates or AutoUpdate_Header otherwise. Without a
            // main window, non-exception messages aren't shown.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                if (mode == ControlMode.Exception)
                {
                    var upgradeViewer = new AutoUpgradeViewer(mode, controlType);
                    upgradeViewer.Owner = _mainWindow;
                    upgradeViewer.ShowMessage(message);
                }
                else
                {
                    ToolTipIcon tooltipIcon = ToolTipIcon.Info;
                    string title = Resource.AutoUpdateTitle_Evritra;
                    if (ControlType.LanguageUpdate == controlType)
                    {
                        title += " " + Resource.LangUpdate_Header;
                    }
                    else
                    {
                        title += " " + Resource.AutoUpdate_Header;
                    }
                    if (_mainWindow != null)
                    {
                        _mainWindow.ShowTrayIconBalloonTip(1000, title, message, message, tooltipIcon, null);
                    }
                }
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }
        #endregion AUtoUpdate
        #endregion

        #region Nested type: PostUpdateProcess

        /// <summary>
        /// Has a parameterless void signature, which InvokeMainWindowInitialization matches when it
        /// is assigned to methodToProcessPostUpdate.
        /// </summary>
        public delegate void PostUpdateProcess();

        #endregion
    }
}
