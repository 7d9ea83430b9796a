/*
 * Runs the main window's tray icon, usage metrics and the start and end of the onion-skin
 * annotation overlay. Tray handlers toggle the startup shortcut and the enabled state, show
 * download percentages through ToastMaster, and open a link or folder stored in the icon's Tag
 * when a tip is clicked. OnionSkin_Start calls OnionSkin_Init to create the overlay on first use
 * and wire its events, restores opacity from user settings, then either shows the overlay
 * minimized or switches the main window into drawing mode. OnionSkin_End reverses this in two
 * stages: a first call only minimizes a visible overlay, and a later call tears drawing mode down.
 * The handlers share state such as mOnionSkinWindow, m_inkCanvas, m_isDrawing, showingBalloonTip
 * and the saved ink list.
 */
using System;
using System.Windows;

using System.Diagnostics;
using System.Windows.Interop;
using System.Security.Principal;

using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Input;
using System.ComponentModel;

using System.Windows.Media.Animation;

// Forms
using System.Windows.Forms;
using System.Drawing;



using com.evritra.rallazo.pil.nodes;

using com.evritra.rallazo.pil.model;

// Tools
using com.evritra.rallazo.pil;
using com.evritra.rallazo.pil.controller_engine;


using com.evritra.writeanywhere.view;

using com.evritra.utilities;
using com.evritra.utilities.Update;


using System.Windows.Controls.Primitives;


using Shapes = System.Windows.Shapes;


using System.Windows.Media;

using com.evritra.writeanywhere.Core;
using WindowsDesktopUtilities = com.evritra.utilities.Utility;

using OCRPreview = com.evritra.OCRPreviewControl;
using com.evritra.utilities.registry.access;
using ConstantsAndEnumerations = com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations;

using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Reflection;

namespace com.evritra.writeanywhere.app
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window,
        PageUpdateObserver
	{
        /// <summary>
        /// Action listener for auto startup of app
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Menu_AutoRun_Click(object sender, EventArgs e)
        {
            // The shortcut is named after the entry assembly's file name without extension; for
            // example, an entry assembly "App.exe" gives "App.lnk" in the user's Startup folder.
            string currentPath = Assembly.GetEntryAssembly().Location;
            string currentFileName = System.IO.Path.GetFileNameWithoutExtension(currentPath);

            string shortcutLnkFile = null;
            string startupDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Startup);

            // An empty or whitespace Startup path leaves shortcutLnkFile null, so the handler
            // returns before it touches the menu item or the setting.
            if (!string.IsNullOrWhiteSpace(startupDirectory))
            {
                shortcutLnkFile = System.IO.Path.Combine(startupDirectory, currentFileName + ".lnk");
            }

            if (shortcutLnkFile == null)
            {
                return;
            }

            System.Windows.Forms.ToolStripMenuItem item = sender as System.Windows.Forms.ToolStripMenuItem;
            bool opsucceeded = false;
            // The current check mark selects the action: a checked item deletes the startup
            // shortcut and an unchecked one creates it. DeleteStartupShortcut is called without
            // the computed path.
            if (item.Checked)
            {
                if (Util.DeleteStartupShortcut())
                {
                    opsucceeded = true;
                }
            }
            else
            {
                // The created shortcut targets the entry assembly and passes "/autorun" as its
                // argument.
                if (Util.CreateStartupShortcut(shortcutLnkFile, currentPath, "/autorun"))
                {
                    opsucceeded = true;
                }
            }

            
            // The check mark and the AutoStartApp user setting change only after the shortcut
            // operation reports success, so a failed create or delete leaves both as they were.
            if(opsucceeded)
            {
                item.Checked = !item.Checked;
                com.evritra.writeanywhere.Settings.SettingsManager.Instance.Set<bool>(
                    com.evritra.writeanywhere.Settings.Enumerations.SettingsKey.AutoStartApp, item.Checked,
                    com.evritra.writeanywhere.Settings.Enumerations.SettingsLocation.User);
            }
            
        }
        
        /// <summary>
        /// Event handler for the left click on the Notify Icon
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TrayIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // A left click toggles the enabled state; any other button opens the context menu
            // strip.
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // DisabledInTray is passed to the enable routine, and the menu item below is
                // synced to its value afterwards.
                EnableWRITEit(DisabledInTray, true);

                // This assumes the first context menu entry is the enable toggle; its check mark
                // is set to the opposite of DisabledInTray.
                System.Windows.Forms.ToolStripMenuItem enabledItem = (System.Windows.Forms.ToolStripMenuItem)TrayIcon.ContextMenuStrip.Items[0];
                enabledItem.Checked = !DisabledInTray;

                // An open settings window is told the new state so its handwriting toggle matches
                // the tray menu.
                if (mSettingsWindow != null)
                {
                    mSettingsWindow.SwitchHandwritingToggle(enabledItem.Checked);
                }
            }
            else
            {
                TrayIcon.ContextMenuStrip.Show();
                TrayIcon.ContextMenuStrip.BringToFront();
            }
        }

        /// <summary>
        ///  Event handler for the right click on the Notify Icon
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TrayIcon_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Right-button release opens the menu through NotifyIcon's non-public ShowContextMenu
            // method. The MouseClick handler also calls Show on the strip for non-left buttons.
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // Use reflection to force open the context menu (per online references)
                MethodInfo method = typeof(NotifyIcon).GetMethod("ShowContextMenu", BindingFlags.Instance | BindingFlags.NonPublic);
                method.Invoke(TrayIcon, null);
            }
        }

        /// <summary>
        /// Event handler for the mouse-move on the tray icon
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TrayIcon_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only one progress tip is shown per hover; TrayIcon_BalloonTipClosed clears this flag
            // when the tip closes, so the next mouse move can show an updated percentage.
            if (!showingBalloonTip)
            {
                // A tip is built only while the overall UpdateManager reports Downloading; the two
                // managers below then decide which percentages appear.
                if ( (UpdateManager.Instance.State == UpdateState.Downloading) )
                {
                    string updateString = "";
                    // With both downloads running the text has three lines: the progress message,
                    // the app update percentage and the language update percentage. For example,
                    // 40 and 10 give "header … : 40" then "language header … : 10". With one
                    // download only, its single percentage line follows the message.
                    if ((AutoUpdateManager.Instance.State == UpdateState.Downloading) && (LanguageUpdateManager.Instance.State == UpdateState.Downloading))
                    {
                        updateString = com.evritra.utilities.Resources.Strings.Resource.AutoUpdate_DownloadProgressMessage + "\n" +
                                        com.evritra.utilities.Resources.Strings.Resource.AutoUpdate_Header + " " + com.evritra.utilities.Resources.Strings.Resource.AutoUpdate_PercentDownloadMessage + " : " + AutoUpdateManager.Instance.PercentageDownloaded + "\n" + 
                                        com.evritra.utilities.Resources.Strings.Resource.LangUpdate_Header + " " + com.evritra.utilities.Resources.Strings.Resource.AutoUpdate_PercentDownloadMessage + " : " + LanguageUpdateManager.Instance.PercentageDownloaded; 
                    }
                    else if (AutoUpdateManager.Instance.State == UpdateState.Downloading)
                    {
                        updateString = com.evritra.utilities.Resources.Strings.Resource.AutoUpdate_DownloadProgressMessage + "\n" +
                                        com.evritra.utilities.Resources.Strings.Resource.AutoUpdate_Header + " " + com.evritra.utilities.Resources.Strings.Resource.AutoUpdate_PercentDownloadMessage + " : " + AutoUpdateManager.Instance.PercentageDownloaded;
                    }
                    else if (LanguageUpdateManager.Instance.State == UpdateState.Downloading)
                    {
                        updateString = com.evritra.utilities.Resources.Strings.Resource.AutoUpdate_DownloadProgressMessage + "\n" +
                                        com.evritra.utilities.Resources.Strings.Resource.LangUpdate_Header + " " + com.evritra.utilities.Resources.Strings.Resource.AutoUpdate_PercentDownloadMessage + " : " + LanguageUpdateManager.Instance.PercentageDownloaded;
                    }

                    // An empty string means neither the app nor the language manager is
                    // downloading, so no tip is shown and the flag stays clear.
                    if (!string.IsNullOrEmpty(updateString))
                    {
                        // The tip uses ts_touch_DEFAULT_delay_ms as its timeout and the
                        // application name as its title.
                        ShowTrayIconBalloonTip(ts_touch_DEFAULT_delay_ms, Constants.Application.Name, "AutoUpdate_DownloadProgressMessage", updateString, ToolTipIcon.Info);
                        // Set once the tip shows: showing it closes the notice before it, and that
                        // closing clears the flag.
                        showingBalloonTip = true;
                    }
                }
            }
        }

        /// <summary>
        /// Shows a toast notification with the given title and text.
        /// </summary>
        /// <param name="timeout"></param>
        /// <param name="tipTitle"></param>
        /// <param name="key"></param>
        /// <param name="tipText"></param>
        /// <param name="tipIcon"></param>
        /// <param name="param"></param>
        public void ShowTrayIconBalloonTip(int timeout, string tipTitle, string key, string tipText, ToolTipIcon tipIcon, Object param = null)
        {
            // Toast
            if (param != null)
            {
                // Despite the method's name, the notice goes through ToastMaster rather than the
                // NotifyIcon balloon. A non-null param is passed on as its ToString() text as an
                // extra argument; otherwise the four-argument overload is used.
                com.evritra.utilities.ToastMaster.Instance.Show(timeout, tipTitle, key, tipText, param.ToString());
            }
            else
            {
                com.evritra.utilities.ToastMaster.Instance.Show(timeout, tipTitle, key, tipText);
            }
  
        }

        /// <summary>
        /// Action handler for the BalloonTipClosed event, and for the closing of a notice shown
        /// through ToastMaster.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TrayIcon_BalloonTipClosed(object sender, EventArgs e)
        {
            // Clearing the flag lets the next mouse move over the tray icon show a fresh progress
            // tip.
            showingBalloonTip = false;
        }

        /// <summary>
        /// Action handler for the BalloonTipClicked event.
        /// Opens the link or folder stored in the tag of the icon.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TrayIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            // The Tag holds either a Uri or a folder path string. The two as-casts leave at most
            // one of link and folderPath non-null.
            NotifyIcon icon = sender as NotifyIcon;
            if (icon != null && icon.Tag != null)
            {
                string folderPath = icon.Tag as string;
                Uri link = icon.Tag as Uri;
                // A link is opened only if the connectivity check, given 2000 as its limit,
                // succeeds. An unreachable link falls through to the folder test, which
                // Directory.Exists answers false for a null path, so nothing opens.
                if (link != null && ConnectionUtility.CheckURLConnectivity(link, 2000))
                {
                    Process.Start(link.ToString());
                }
                else if (System.IO.Directory.Exists(folderPath))
                {
                    Process.Start(folderPath);
                }
                // The Tag is cleared after any click, whether or not something opened, so a later
                // tip click does not reopen the same target.
                icon.Tag = null;
            }
        }

        /// <summary>
        /// Emits the Box2 metrics to enable/disable WRITEit.
        /// </summary>
        /// <param name="appStatusState">The state of WRITEit app.</param>
        private void LogMetrics_AppStatus(ConstantsAndEnumerations.Metrics.AppStatusState appStatusState)
        {
            // Device mode and app source are read on every call, while the pen type is looked up
            // once and then cached in _metricsPenType.
            ConstantsAndEnumerations.Metrics.DeviceMode deviceMode = ConstantsAndEnumerations.Metrics.GetCurrentDeviceMode();
            ConstantsAndEnumerations.Metrics.AppSource appSource = GetAppSourceFromRegistry();

            // A null or whitespace cache triggers the hardware lookup. Because
            // GetPenTypeForThisSystem never returns null or whitespace, the lookup runs once.
            if (string.IsNullOrWhiteSpace(_metricsPenType))
            {
                _metricsPenType = GetPenTypeForThisSystem();
            }

            com.evritra.utilities.writeit.metrics.WRITEitMetricsManager.Instance.LogAppStatusChange(appStatusState.ToString(),
                                                                                                    appSource.ToString(),
                                                                                                    _metricsPenType, deviceMode);
        }

        /// <summary>
        /// Returns Preload if registry entry Preload exists, otherwise OTA.
        /// </summary>
        /// <returns></returns>
        private ConstantsAndEnumerations.Metrics.AppSource GetAppSourceFromRegistry()
        {
            // OTA is the default: a missing, unreadable or non-"true" Preload value leaves it
            // unchanged.
            ConstantsAndEnumerations.Metrics.AppSource appSource = ConstantsAndEnumerations.Metrics.AppSource.OTA;

            bool appSourceIsPreload = IsRegistyEntryForPreloadExisting();
            if (appSourceIsPreload)
            {
                appSource = ConstantsAndEnumerations.Metrics.AppSource.Preload;
            }

            return appSource;
        }
        
        /// <summary>
        /// Returns true if registry entry Preload exists, otherwise false.
        /// </summary>
        /// <returns></returns>
        private bool IsRegistyEntryForPreloadExisting()
        {
            bool isEntryExisting = false;
            // The "Preload" string value is read from the app's key under SOFTWARE; a missing
            // value arrives as null.
            string strAppSource = RegistrySettingsAccess.ReadStringValueFromRegistry("Preload",
                "SOFTWARE\\Evritra\\WRITEit");

            // The null check comes first so ToLower is never called on null. The comparison
            // ignores case, so "true", "True" and "TRUE" all count as preload.
            if (null != strAppSource && string.Equals(strAppSource.ToLower(), "true", 
                    StringComparison.OrdinalIgnoreCase))
            {
                isEntryExisting = true;
            }

            return isEntryExisting;
        }
        private string GetPenTypeForThisSystem()
        {
            // The Unknown enum name is the fallback when the hardware query returns null, empty or
            // whitespace; otherwise the raw hardware string is used unchanged.
            string penTypeStr = ConstantsAndEnumerations.Metrics.PenType.Unknown.ToString();
            string hwPenTypeVal = InitWASettings.GetPenHWInfo();
            if (!string.IsNullOrWhiteSpace(hwPenTypeVal))
            {
                penTypeStr = hwPenTypeVal;
            }
            return penTypeStr;
        }

        private void LogMetrics_Object(ConstantsAndEnumerations.Metrics.ObjectName objectName)
		{
			// Device mode is sampled at the moment of the click rather than cached.
			ConstantsAndEnumerations.Metrics.DeviceMode deviceMode = ConstantsAndEnumerations.Metrics.GetCurrentDeviceMode();
			com.evritra.utilities.writeit.metrics.WRITEitMetricsManager.Instance.LogObjectClick(objectName.ToString(), deviceMode);
		}

		private void LogMetrics_InsertGesture(ConstantsAndEnumerations.Metrics.GestureType gestureType)
		{
            // The foreground process file name is read at call time, so the metric records
            // whichever application was active when the gesture was logged.
            string activeProcFileName = Native.GetActiveProcessFileName();
			ConstantsAndEnumerations.Metrics.DeviceMode deviceMode = ConstantsAndEnumerations.Metrics.GetCurrentDeviceMode();
			com.evritra.utilities.writeit.metrics.WRITEitMetricsManager.Instance.LogInsertGesture(activeProcFileName,
				gestureType.ToString(), deviceMode);
		}

		private void LogMetrics_InsertInkStrokes(ConstantsAndEnumerations.Metrics.InsertType insertType,
			int numWords, ConstantsAndEnumerations.Metrics.BubbleStatus bubbleStatus)
		{
            // Insert metrics record the active process file name, the insert type name, the word
            // count and the bubble status together with the current device mode.
            string activeProcFileName = Native.GetActiveProcessFileName();
			ConstantsAndEnumerations.Metrics.DeviceMode deviceMode = ConstantsAndEnumerations.Metrics.GetCurrentDeviceMode();
			com.evritra.utilities.writeit.metrics.WRITEitMetricsManager.Instance.LogInsertText(activeProcFileName, insertType.ToString(),
				deviceMode, numWords, bubbleStatus);
		}

        private void NotifyTutorialWindow(int msg, IntPtr wParam, IntPtr lParam)
        {
            // The tutorial window is located by its title "TutorialWindow". If it isn't open, the
            // message is dropped with no error.
            IntPtr hwnd = Native.FindWindow(null, "TutorialWindow");
            if (hwnd != IntPtr.Zero)
            {
                // PostMessage queues the message and returns without waiting for the tutorial
                // window to handle it.
                Native.PostMessage(hwnd, msg, wParam, lParam);
            }
        }

        public bool IsAnnotationEnabled
        {
            get
            {
                // Each read recomputes the value from the overlay's visibility and stores it in
                // the field, so a value written by the setter lasts only until the next read.
                isAnnotationEnabled = isOnionSkinEnabled();
                return isAnnotationEnabled;
            }
            set
            {
                // The setter forwards the value to the page controller when one exists; without a
                // controller only the field changes.
                isAnnotationEnabled = value;
                if (m_pageController != null)
                {
                    m_pageController.IsAnnotationEnabled = isAnnotationEnabled;
                }
            }
        }

        private bool isOnionSkinEnabled()
        {
            // True only when the overlay exists, is Visible and is not minimized; a hidden or
            // minimized overlay counts as off.
            return (mOnionSkinWindow != null && mOnionSkinWindow.Visibility == Visibility.Visible &&
                   mOnionSkinWindow.WindowState != WindowState.Minimized);
        }

        public System.Windows.Window GetActiveForeGroundWindow()
        {
            // The same visibility test picks the overlay as the foreground window; in every other
            // case, including a missing overlay, the main window is returned.
            if (mOnionSkinWindow != null && mOnionSkinWindow.Visibility == Visibility.Visible &&
                   mOnionSkinWindow.WindowState != WindowState.Minimized)
            {
                return mOnionSkinWindow;
            }
            return this;
        }

        private async void OnionSkin_Start(bool startMinimzed = false, bool metricHandled = false)
        {
            try
            {
                if (!metricHandled)
                {
                    // For the default penMenu case, log start of annotation here
                    // For the tray icon based start, log it at the stay responsible where it's being launched
                    // For the OCREdit path, the call to OnionSkin_Start() is going to come with a explicit switch 'metricHandled'
                    // set to true, since Metric logging would be handled by 'EditBubbleButton_Click()' itself

                    // Log The metric (Entry to annotate)
                    string activeProcName = Native.GetActiveProcessFileName();
                    ConstantsAndEnumerations.Metrics.DeviceMode deviceMode =
                        ConstantsAndEnumerations.Metrics.GetCurrentDeviceMode();

                    com.evritra.utilities.writeit.metrics.WRITEitMetricsManager.Instance.LogCanvasAction(
                        ConstantsAndEnumerations.Metrics.ObjectName.LaunchOnion,
                        deviceMode,
                        ConstantsAndEnumerations.Metrics.CanvasActionType.EnterAnnotation,
                        activeProcName);
                }
                // Init runs before anything reads mOnionSkinWindow, so the overlay exists from
                // this point unless its construction threw.
                OnionSkin_Init();



                double lastOpacity = 0.0;
                double fixedOpacity = 0.0;
                if (mOnionSkinWindow != null)
                {
                    // The saved transparency comes from user settings; a value of zero or below,
                    // such as an unset entry, falls back to 0.75.
                    lastOpacity = com.evritra.writeanywhere.Settings.SettingsManager.Instance.Get<double>(com.evritra.writeanywhere.Settings.Enumerations.SettingsKey.Transparency_Percentage, com.evritra.writeanywhere.Settings.Enumerations.SettingsLocation.User);
                    if (lastOpacity <= 0.0)
                        lastOpacity = 0.75;

                    // The overlay and the pen menu slider receive the same value. The overlay's
                    // InkCanvasOpacity is then read back and becomes fixedOpacity, which the
                    // drawing branch applies to the canvas background.
                    mOnionSkinWindow.SetInkCanvasAndSliderOpacity(lastOpacity);
                    if (mPenMenuWindow != null)
                    {
                        mPenMenuWindow.SetOpacitySlider(lastOpacity);
                    }

                    lastOpacity = mOnionSkinWindow.InkCanvasOpacity;
                    fixedOpacity = lastOpacity;
                    if (m_inkCanvas != null && m_inkCanvas.Background != null)
                        mOnionSkinWindow.InkCanvasOpacity = fixedOpacity;

                    // The overlay copies the bubble's OCR preview flag before the drawing branch
                    // turns preview off on the bubble. OnionSkin_End later restores the bubble
                    // from this copy.
                    if (ocrBubble != null)
                    {
                        mOnionSkinWindow.OCRPreviewEnabled = ocrBubble.IsOCRPreviewEnabled;
                    }

                    // An overlay already started returns here, so a repeated start only refreshes
                    // opacity and the preview flag. The return runs inside the try, and the empty
                    // finally has nothing to do.
                    if (mOnionSkinWindow.IsStarted)
                        return;
                }

                // The minimized start shows the overlay minimized and puts the pen menu in text
                // input mode. It leaves IsStarted false and drawing state untouched, so a later
                // normal start still gets past the IsStarted check.
                if (startMinimzed)
                {
                    if (mOnionSkinWindow != null)
                    {
                        mOnionSkinWindow.WindowState = System.Windows.WindowState.Minimized;
                        mOnionSkinWindow.Show();
                    }
                    ChangePenMenuToTextInputMode();
                }
                else
                {
                    
                    // Setting the property pushes annotation mode to the page controller. Layout
                    // building is then paused and the drawing flag set, and the bubble gets the
                    // same flag.
                    IsAnnotationEnabled = true;
                    isReadyToBuildLayout = false;
                    m_isDrawing = true;
                    if (ocrBubble != null)
                    {
                        ocrBubble.IsDrawingInProgress = m_isDrawing;
                        ocrBubble.IsOCRPreviewEnabled = false;
                    }
                    // Indicators are destroyed before drawing begins.
                    DestroyAllIndicators(); SIndicatorHidden("");

                    // The ink canvas gets the restored opacity on its background. A canvas that
                    // isn't yet visible is shown and lifted to Z-index 1.
                    if (m_inkCanvas != null)
                    {
                        if (m_inkCanvas.Background != null)
                            m_inkCanvas.Background.Opacity = fixedOpacity;

                        if (m_inkCanvas.Visibility != Visibility.Visible)
                        {
                            m_inkCanvas.Visibility = Visibility.Visible;
                            Canvas.SetZIndex(m_inkCanvas, 1);
                        }
                    }



                    if (WindowsDesktopUtilities.VersionUtility.Instance.IsMachineSomeVersionOfWindows8())
                    {
                        // The main window is taken out of the topmost band through its hidden
                        // owner. Setting Topmost true and then false raises it once and leaves it
                        // non-topmost; OnionSkin_End puts it back with HWND_TOPMOST.
                        Native.SetOwningWindowTopmost(this.m_hWnd, Native.HWND_NOTOPMOST, this.hWndHiddenOwner, 0, 0, 0, 0);
                        this.Topmost = true;
                        this.Topmost = false;
                    }
                    else
                    {
                        Native.SetOwningWindowTopmost(this.m_hWnd, Native.HWND_NOTOPMOST, this.hWndHiddenOwner, 0, 0, 0, 0);
                        this.Topmost = true;
                        this.Topmost = false;
                    }

                    if (mOnionSkinWindow != null)
                    {
                        // IsStarted is set before the overlay is shown, so a nested or repeated
                        // start returns early. OnionSkin_End clears it on teardown.
                        mOnionSkinWindow.IsStarted = true;
                        mOnionSkinWindow.WindowState = System.Windows.WindowState.Normal;
                        mOnionSkinWindow.Show();
                        ChangePenMenuToAnnotationMode();
                        RestoreSettingsWindowIfNeedBe();
                        mOnionSkinWindow.ShowOnionSkinBar();
                    }

                    // Ink held in mSavingInkList is rebuilt into a new page and loaded into the
                    // controller, then the list and time are cleared so it is restored only once.
                    // OnionSkin_Init drops this list whenever it creates a new overlay, so this
                    // runs only for an overlay that already existed. It is skipped while
                    // onboarding runs.
                    if (mSavingInkList != null && !OnBoardingManager.IsRunning)
                    {
                        com.evritra.rallazo.pil.model.Page page = new com.evritra.rallazo.pil.model.Page(mSavingPageTime, new WASingleParaLayout());
                        page.AddNodeList(mSavingInkList);
                        m_pageController.SetPage(page);
                        mSavingInkList.Clear(); mSavingInkList = null;
                        mSavingPageTime = null;
                    }
                    // Automatic stroke conversion is switched off while annotating. The canvas is
                    // sized to the primary screen with the flag true, and OnionSkin_End calls the
                    // same method with false.
                    enableStrokeAutoConversion = false;
                    SwitchCanvasDimensionsBasedOnLandscape(System.Windows.SystemParameters.PrimaryScreenWidth, System.Windows.SystemParameters.PrimaryScreenHeight, true);
                    NewsUpdateNotification.Instance.Reshow();
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed, so a failed start keeps whatever state
                // was set before the failure.
                DesktopLogger.WriteLine("Onion Skin Start Exception: ", ex);
            }
            finally
            {
               
            }
        }

       

        private bool ShowSettingsWindowMenu(bool forceOpen = false)
        {
            bool isVisible = false;

            // Only an existing, hidden settings window is shown. In every other case, including a
            // window already visible, the method returns false.
            if ((mSettingsWindow != null) && (!mSettingsWindow.IsVisible))
            {
                try
                {
                    mSettingsWindow.Owner = GetWindow(this);
                    mSettingsWindow.Topmost = true;
                    // The return value is whatever ShowSettings reports; forceOpen is passed
                    // straight through.
                    isVisible = mSettingsWindow.ShowSettings(forceOpen); 
                }
                catch (InvalidOperationException e) // To Handle the Microsoft's bug with WPF
                {
                    // On InvalidOperationException the settings window is recreated and the show
                    // is retried once with the same owner and topmost setup. An exception from the
                    // retry propagates to the caller.
                    DesktopLogger.WriteLine("Settings Window could not be opened; re-instantiating ", e);
                    CreateNewSettingsWindow();
                    mSettingsWindow.Owner = GetWindow(this);
                    mSettingsWindow.Topmost = true;
                    isVisible = mSettingsWindow.ShowSettings(forceOpen);
                }
            }
            return isVisible;
        }

        private void RestoreSettingsWindowIfNeedBe()
        {
            // The settings window reopens only when restoreSettingsWindow is set, at the saved
            // left and top position, and with forceOpen true.
            if (mSettingsWindow != null && restoreSettingsWindow)
            {
                mSettingsWindow.Left = restoreSettingsLeft;
                mSettingsWindow.Top = restoreSettingsTop;
                ShowSettingsWindowMenu(true);
            }
        }
        private string GetPenStrokeColorFromSettings()
        {
            // An empty or whitespace stored color is replaced by black's string form, "#FF000000",
            // and written back so later reads find it.
            string stroke_string = com.evritra.writeanywhere.Settings.SettingsManager.Instance.Get<string>(com.evritra.writeanywhere.Settings.Enumerations.SettingsKey.Ink_Tool_Color, com.evritra.writeanywhere.Settings.Enumerations.SettingsLocation.User);
            if (string.IsNullOrWhiteSpace(stroke_string))
            {
                stroke_string = System.Windows.Media.Colors.Black.ToString();
                com.evritra.writeanywhere.Settings.SettingsManager.Instance.Set<string>(com.evritra.writeanywhere.Settings.Enumerations.SettingsKey.Ink_Tool_Color, stroke_string, com.evritra.writeanywhere.Settings.Enumerations.SettingsLocation.User);
            }
            return stroke_string;
        }
        private string  GetHighlightColorFromSettings()
        {
            string highlight_color = com.evritra.writeanywhere.Settings.SettingsManager.Instance.Get<string>(com.evritra.writeanywhere.Settings.Enumerations.SettingsKey.Highlighter_Tool_Color, com.evritra.writeanywhere.Settings.Enumerations.SettingsLocation.User);
            if (string.IsNullOrWhiteSpace(highlight_color))
            {
                // The default highlight is yellow with alpha 0x55, about a third opaque, and it is
                // saved to user settings like the pen color.
                highlight_color = "#55FFFF00";
                com.evritra.writeanywhere.Settings.SettingsManager.Instance.Set<string>(com.evritra.writeanywhere.Settings.Enumerations.SettingsKey.Highlighter_Tool_Color, highlight_color, com.evritra.writeanywhere.Settings.Enumerations.SettingsLocation.User);
            }
            return highlight_color;
        }

        private void OnionSkin_End()
        {
            // Cleanup that runs on every call comes first: the progress indicator stops, the pen
            // menu returns to text input mode and is hidden, and a visible settings window is
            // hidden.
            ProgressIndicator.Stop();

            if (mPenMenuWindow != null)
            {
                ChangePenMenuToTextInputMode(); // as per the exp. doc
                HidePenMenuWindow();
            }

            if (mSettingsWindow != null && mSettingsWindow.IsVisible)
            {
                mSettingsWindow.HideSettings(true);
            } 

            // Ending happens in two stages: a call with a non-minimized overlay only minimizes it,
            // and only a call with the overlay already minimized, or missing, tears drawing mode
            // down.
            if (mOnionSkinWindow != null && mOnionSkinWindow.WindowState != System.Windows.WindowState.Minimized)
            {
                mOnionSkinWindow.WindowState = System.Windows.WindowState.Minimized;
            }
            else
            {
                double fixedOpacity = 0.1;

                bool ocrPreviewSetting = true;

                if (mOnionSkinWindow != null)
                {
                    // An overlay that never started, for example one shown only by the minimized
                    // start, returns here. Otherwise IsStarted is cleared and its OCR preview flag
                    // is kept for the bubble.
                    if (!mOnionSkinWindow.IsStarted)
                        return;
                    mOnionSkinWindow.IsStarted = false;
                    ocrPreviewSetting = mOnionSkinWindow.OCRPreviewEnabled;
                }
                if (m_inkCanvas != null)
                {
                    if (m_inkCanvas.Background != null)
                    {
                        if (mOnionSkinWindow != null)
                        {
                            // The canvas background's current opacity is stored on the overlay
                            // before the background is dimmed to 0.1 and the canvas hidden. Any
                            // exception from setting the opacity is ignored so teardown continues.
                            mOnionSkinWindow.InkCanvasOpacity = m_inkCanvas.Background.Opacity;
                        }
                        try
                        {
                            m_inkCanvas.Background.Opacity = fixedOpacity;
                        }
                        catch { }
                    }
                    m_inkCanvas.Visibility = Visibility.Hidden;
                }

                SwitchCanvasDimensionsBasedOnLandscape(System.Windows.SystemParameters.PrimaryScreenWidth, System.Windows.SystemParameters.PrimaryScreenHeight, false);

                // Topmost status taken away in OnionSkin_Start is restored here with HWND_TOPMOST.
                if (WindowsDesktopUtilities.VersionUtility.Instance.IsMachineSomeVersionOfWindows8())
                {
                    this.Topmost = true;
                }

                Native.SetOwningWindowTopmost(this.m_hWnd, Native.HWND_TOPMOST, this.hWndHiddenOwner, 0, 0, 0, 0);
                m_isDrawing = false;
                try
                {
                    // Because m_isDrawing was just set false, this turns recognition back on. Any
                    // exception from the settings object is ignored.
                    com.evritra.rallazo.pil.model.Settings.GetInstance().RecognitionEnalbed = !m_isDrawing;
                }
                catch { }
                // The bubble leaves drawing mode and gets back the OCR preview flag saved from the
                // overlay, or true when no overlay existed.
                if (ocrBubble != null)
                {
                    ocrBubble.IsDrawingInProgress = m_isDrawing;
                    ocrBubble.IsOCRPreviewEnabled = ocrPreviewSetting;
                }

                // Annotation mode is cleared on the page controller, then the bubble is reset and
                // settings are reloaded before layout building is allowed again.
                IsAnnotationEnabled = false;

                ResetOCRBubble(true);

                OnReloadSettings();

                isReadyToBuildLayout = true;
                // The last foreground rectangle is reset to an empty Rect. The focus-change timer
                // is tagged EditBubbleJustDestroyed and started only if it isn't already running.
                lastForegroundWindowRect = new Rect();
                focuschangeTimer.Tag = RebuildAction.EditBubbleJustDestroyed;
                TimerManager.StartTimerIfNotEnabled(focuschangeTimer);
            }
        }

        private void OnionSkin_Init()
        {
            // The overlay is created once, so its events are subscribed only once; later calls do
            // nothing.
            if (mOnionSkinWindow == null)
            {
                // Ink held for a previous overlay is discarded whenever a new overlay window is
                // created.
                if (mSavingInkList != null)
                {
                    mSavingInkList = null;
                    mSavingPageTime = null;
                }
                mOnionSkinWindow = new OnionSkinWindow(this, true);

                mOnionSkinWindow.OnionSkinShown += new EventHandler<EventArgs>(ShowPenMenuOnShowOnionSkin);
                mOnionSkinWindow.OnionSkinClosing += new EventHandler<CancelEventArgs>(Closing_OnionSkin);
                mOnionSkinWindow.OnionSkinClosed += new EventHandler<EventArgs>(Closed_OnionSkin);
                mOnionSkinWindow.OnionSkinSaveClick += new EventHandler<System.Windows.RoutedEventArgs>(Save_OnionSkin_Click);
                mOnionSkinWindow.OnionNewCanvasClick += new EventHandler<System.Windows.RoutedEventArgs>(NewCanvas_OnionSkin_Click); 
                mOnionSkinWindow.OnionSkinSaveLocationClick += new EventHandler<System.Windows.RoutedEventArgs>(SaveLocation_OnionSkin_Click);
                mOnionSkinWindow.OnionSkinCopyInkClick += new EventHandler<System.Windows.RoutedEventArgs>(CopyInk_OnionSkin_Click);
                mOnionSkinWindow.OnionSkinMinimizeClick += new EventHandler<System.Windows.RoutedEventArgs>(Minimize_OnionSkin_Click);
                mOnionSkinWindow.OnionSkinMinimizeOnAllNotesClick += new EventHandler<System.Windows.RoutedEventArgs>(MinimizeOnAllNotes_Click);
                mOnionSkinWindow.OnionSkinExitClick += new EventHandler<System.Windows.RoutedEventArgs>(Exit_OnionSkin_Click);
                mOnionSkinWindow.OnionSkinFeedbackClick += new EventHandler<System.Windows.RoutedEventArgs>(Feedback_OnionSkin_Click);
                mOnionSkinWindow.OnionSkinClearClick += new EventHandler<System.Windows.RoutedEventArgs>(Clear_OnionSkin_Click);
                mOnionSkinWindow.OnionSkinOpacityChanged += new EventHandler<double>(Opacity_OnionSkin_Changed);
                mOnionSkinWindow.OnionSkinWindowStateChanged += new EventHandler<WindowState>(WindowState_OnionSkin_Changed);
                mOnionSkinWindow.OnionSkinWindowLocationChanged += new EventHandler<EventArgs>(WindowLocation_OnionSkin_Changed);
                mOnionSkinWindow.OnionSkinSettingsClick += new EventHandler<System.Windows.RoutedEventArgs>(OnionSkin_Settings_Click);
                mOnionSkinWindow.OnionSkinWindowActivated += new EventHandler<EventArgs>(OnionSkinWindow_Activated);
                mOnionSkinWindow.OnionSkinCropClick += new EventHandler<System.Windows.RoutedEventArgs>(Crop_OnionSkin_Click);
                mOnionSkinWindow.OnionFullscreenClick += new EventHandler<System.Windows.RoutedEventArgs>(FullscreenMode_OnionSkin_Click);
                mOnionSkinWindow.OnionNormalStateClick += new EventHandler<System.Windows.RoutedEventArgs>(NormalState_OnionSkin_Click);
                mOnionSkinWindow.OnionSkinFeaturesClick += new EventHandler<RoutedEventArgs>(Features_OnionSkin_Click);                
                mOnionSkinWindow.OnionSkinWhatsNewClick += new EventHandler<RoutedEventArgs>(WhatsNew_OnionSkin_Click);
                mOnionSkinWindow.OnionSkinAboutClick += new EventHandler<RoutedEventArgs>(About_OnionSkin_Click);

                // The overlay's native owner is set to the main window's handle through
                // WindowInteropHelper.
                wih_OnionSkinWindow = new WindowInteropHelper(mOnionSkinWindow);
                wih_OnionSkinWindow.Owner = this.m_hWnd;
            }
        }

        private void About_OnionSkin_Click(object sender, RoutedEventArgs e)
        {
            ShowAboutWindow();
        }

        private void WhatsNew_OnionSkin_Click(object sender, RoutedEventArgs e)
        {
            LaunchUpdateDetails();
        }

        private void Features_OnionSkin_Click(object sender, RoutedEventArgs e)
        {
            LaunchOnBoarding(true);
        }

        private void NormalState_OnionSkin_Click(object sender, RoutedEventArgs e)
        {
            // Returning from fullscreen shows the pen menu only if it is currently hidden.
            if(mPenMenuWindow != null && mPenMenuWindow.Visibility != Visibility.Visible)
            {
                mPenMenuWindow.Show(false);
            }
        }

        private void FullscreenMode_OnionSkin_Click(object sender, RoutedEventArgs e)
        {
            // Entering fullscreen hides the pen menu only while it is visible.
            if (mPenMenuWindow != null && mPenMenuWindow.Visibility == Visibility.Visible)
            {
                mPenMenuWindow.Hide(false);
            }
        }

        private void Feedback_OnionSkin_Click(object sender, RoutedEventArgs e)
        {
            // Feedback minimizes the overlay only while annotation is enabled, meaning the overlay
            // is visible and not minimized.
            if(IsAnnotationEnabled)
                MinimizeOnionSkin();
        }

        private void NewCanvas_OnionSkin_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Log metric
            string this_foreground_proc_name = Native.GetActiveProcessFileName();
            // The metric is logged with the EnterAnnotation action type and the active process
            // name.
            ConstantsAndEnumerations.Metrics.DeviceMode deviceMode = ConstantsAndEnumerations.Metrics.GetCurrentDeviceMode();

            com.evritra.utilities.writeit.metrics.WRITEitMetricsManager.Instance.LogCanvasAction(ConstantsAndEnumerations.Metrics.ObjectName.NewCanvas,
                    deviceMode,
                    ConstantsAndEnumerations.Metrics.CanvasActionType.EnterAnnotation,
                    this_foreground_proc_name);

            // Save runs before the clear handler, so the current ink is passed to Save_OnionSkin
            // before the canvas is reset.
            Save_OnionSkin(false, true);
            Clear_OnionSkin_Click(sender, e);
        }
    }
}
