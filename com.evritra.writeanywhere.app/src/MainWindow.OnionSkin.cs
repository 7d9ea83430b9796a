/*
 * Runs the translucent capture canvas (the OnionSkin window) from the main window: opening,
 * minimizing, restoring and closing it, saving its screen to an image file or the clipboard, and
 * choosing the folder images go to. OnionSkin_Free detaches these handlers from the canvas
 * window's events. Ink moves between the page and three stash pairs: the minimize pair
 * (mSavingInkList/mSavingPageTime), the trash undo pair (mErasedInkList/mPageCreateTime) and a
 * temporary pair for HideCanvasInk/ShowCanvasInk. Closing runs SaveOnExitCheck first, which sets
 * saveOnionSkin. Closed_OnionSkin then reads that flag to decide whether to save before it frees
 * the window. Many handlers log a metrics canvas action and keep the pen menu window's position,
 * visibility and undo state in step with the canvas.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

using com.evritra.rallazo.pil.controller_engine;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using com.evritra.utilities;
using com.evritra.utilities.writeit.metrics;
using com.evritra.utilities.Resources.Strings;
using com.evritra.utilities.Utility;
using com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations;
using ConstantsAndEnumerations = com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations;
using com.evritra.writeanywhere.Core;
using com.evritra.writeanywhere.Settings.Enumerations;
using com.evritra.writeanywhere.view;
using com.evritra.writeanywhere.Settings;

namespace com.evritra.writeanywhere.app
{
    public partial class MainWindow : Window, PageUpdateObserver
    {
        #region OnionSkin functions

        #region SaveLocation_OnionSkin_Click

        /// <summary>
        /// Lets the user pick a new default save folder. A different folder is accepted only after
        /// a probe text file can be written in it, and the probe is deleted once the setting is
        /// stored. If the user picks the folder already in settings (compared ignoring case), no
        /// probe is written, but selectedPath stays set, so the same value is stored again.
        /// </summary>
        private void SaveLocation_OnionSkin_Click(object sender, RoutedEventArgs e)
        {
            // The loop repeats only when done is false. Only an UnauthorizedAccessException sets
            // it false, so a denied folder re-opens the dialog. Cancel, success and any other
            // exception all leave the loop.
            bool done = true;
            System.DateTime currentTime = DateTime.Now;
            string currentTimeString = currentTime.ToString("yyyy'-'MM'-'dd' 'HH'.'mm'.'ss'.png'", CultureInfo.InvariantCulture);

            // Used both to open the dialog at the current folder and to detect that the user
            // re-picked it.
            string saveLocationFromSettings = OnionSkinWindow.GetSaveLocationFromSettings();

            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = saveLocationFromSettings;

                string selectedPath = "";
                // Stays empty unless a probe is written; File.Exists returns false for an empty
                // path, so the delete further down is then skipped.
                string TAG_FILE = "";
                string[] dummyFileContents = new string[] { "First line", "Second line", "Third line" };


                do
                {
                    try
                    {

                        // Reset on every pass so that a denial on an earlier pass does not keep
                        // the loop running after a later success or cancel.
                        done = true;

                        // Cancel leaves selectedPath as it was: empty on the first pass, and also
                        // empty after a denial because the catch clears it.
                        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            selectedPath = dialog.SelectedPath;

                            if ((!string.IsNullOrWhiteSpace(selectedPath)) &&
                                !String.Equals(saveLocationFromSettings, selectedPath, StringComparison.OrdinalIgnoreCase))
                            {
                                // Writing this file is the access test: WriteAllLines throws
                                // UnauthorizedAccessException for a folder the user cannot write,
                                // and the catch below turns that into another pass of the dialog.
                                TAG_FILE = System.IO.Path.Combine(selectedPath, "toBeDeleted.txt");

                                // create the dummy file to be used for Excerpt tagging.
                                System.IO.File.WriteAllLines(TAG_FILE, dummyFileContents);
                            }
                        }
                    }
                    catch (UnauthorizedAccessException access)
                    {
                        // else notify the user and then loop back and ask for another directory/location to save
                        done = false;
                        // Cleared so that the denied folder is not stored if the user cancels on
                        // the next pass.
                        selectedPath = "";

                        string CAPTION = Resource.UnauthorizedAccessDirectoryCaption;
                        string MESSAGE1 = Resource.UnauthorizedAccessDirectoryMessage1;
                        string MESSAGE2 = Resource.UnauthorizedAccessDirectoryMessage2;

                        // The two resource lines are joined with a CRLF into one message box body.
                        System.Windows.MessageBox.Show(MESSAGE1 + "\r\n" + MESSAGE2, CAPTION, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                    }
                    catch (Exception ex)
                    {
                        // Other exceptions leave done true, so the loop ends here. selectedPath
                        // is cleared, as on denial, so the folder that failed the probe write is
                        // not saved.
                        selectedPath = "";
                        DesktopLogger.WriteLine(" UnhandledException trying to change the save location for OnionSkin ", ex);
                    }
                } while (!done);

                // Reached with a folder that passed the probe, the unchanged current folder, or an
                // empty string after cancel or failure; only the empty case skips storing.
                if (!string.IsNullOrWhiteSpace(selectedPath))
                {
                    // Stored in every settings location and pushed into an open settings window so
                    // it shows the new folder at once.
                    SettingsManager.Instance.Set(SettingsKey.DefaultSaveLocation, selectedPath, SettingsLocation.All);
                    if (mSettingsWindow != null) mSettingsWindow.CurrentSaveLocation = selectedPath;
                    // finally after creating this path, delete the dummy file used for Excerpt tagging
                    if (System.IO.File.Exists(TAG_FILE))
                    {
                        System.IO.File.Delete(TAG_FILE);
                    }
                }

                if (dialog != null)
                {
                    dialog.Dispose();
                }
            }
        }

        #endregion SaveLocation_OnionSkin_Click

        /// <summary>
        /// Activating the canvas closes any open pen menu flyouts so they do not stay over it.
        /// </summary>
        private void OnionSkinWindow_Activated(object sender, EventArgs e)
        {
            if (this.mPenMenuWindow != null)
            {
                this.mPenMenuWindow._penMenu.CloseAllFlyouts();
            }
        }

        /// <summary>
        /// Returns false only when the user presses Cancel in the save prompt, which
        /// Closing_OnionSkin turns into a cancelled close. With no page controller or an empty page
        /// it returns true at once and leaves saveOnionSkin untouched. Otherwise it sets
        /// saveOnionSkin from the prompt's answer or, when "do not show again" was ticked earlier,
        /// from the stored answer.
        /// </summary>
        private bool SaveOnExitCheck()
        {
            if ((m_pageController != null) && (!m_pageController.IsPageEmpty()))
            {
                // False means the prompt is shown; a missing or unreadable setting keeps that
                // default.
                bool SaveYourWorkDoNotShowAgain = false;

                //Try to read from Settings
                if (!SettingsManager.Instance.TryGet(SettingsKey.SaveYourWorkDoNotShowAgain, out SaveYourWorkDoNotShowAgain))
                {
                    //If we fail, set it to the default
                    SaveYourWorkDoNotShowAgain = false;
                }

                if (!SaveYourWorkDoNotShowAgain)
                {
                    List<CustomMessageBase> messageLines = new List<CustomMessageBase>();

                    messageLines.Add(new CustomMessage { Text = Resource.SaveYourWork_UnsavedMessage });
                    messageLines.Add(new CustomMessage { Text = Resource.SaveYourWork_SaveQuestion });

                    // Kept in a field so the dialog is reachable while shown; Closing_OnionSkin
                    // sets it back to null after every close attempt.
                    saveConfirmationDialog = new CustomMessageBox(this,
                                                                    Resource.SaveYourWork_Header,// Header
                                                                    messageLines,           // Message as list of CustomMessages.
                                                                    Resource.SaveYourWork_YesSave,       // Yes button text
                                                                    Resource.SaveYourWork_NoClose,       // No button text
                                                                    true,                   // display Do not show again
                                                                    true);                  // display cancel button

                    // Forced topmost so the prompt is not hidden behind the canvas window.
                    saveConfirmationDialog.Topmost = true;


                    // An answer other than Yes, No or Cancel matches no branch, so the method
                    // returns true with saveOnionSkin unchanged.
                    System.Windows.MessageBoxResult answer = saveConfirmationDialog.ShowMessage(true);

                    if (answer == MessageBoxResult.Yes)
                    {
                        //Yes
                        saveOnionSkin = true;

                        // Capture the DV setting from the dialog window.
                        SettingsManager.Instance.Set(SettingsKey.SaveYourWorkDoNotShowAgain, saveConfirmationDialog.DoNotShowChecked);
                        // Storing both the tick and the answer lets a later close with the tick
                        // set repeat this answer through SetFromSettings_saveOnionSkin without
                        // prompting.
                        SettingsManager.Instance.Set(SettingsKey.YesToSaveYourWork, saveOnionSkin);
                        SettingsManager.Instance.Reload();
                        // Topmost is restored on Yes and Cancel; on No it is left as is.
                        if (!this.Topmost) // if The closed event or OnionSkinExit had set the Topmost flag to false, then reset that.
                            this.Topmost = true;
                    }

                    else if (answer == MessageBoxResult.No)
                    {
                        //No
                        saveOnionSkin = false;
                        SettingsManager.Instance.Set(SettingsKey.SaveYourWorkDoNotShowAgain, saveConfirmationDialog.DoNotShowChecked);
                        SettingsManager.Instance.Set(SettingsKey.YesToSaveYourWork, saveOnionSkin);
                        SettingsManager.Instance.Reload();
                    }

                    else if (answer == MessageBoxResult.Cancel)
                    {
                        if (!this.Topmost) // if The closed event or OnionSkinExit had set the Topmost flag to false, then reset that.
                            this.Topmost = true;

                        // Only this path returns false.
                        return false;
                    }
                }
                else
                {
                    //Use the app setting "Save your work setting"
                    SetFromSettings_saveOnionSkin();
                }
            }

            return true;
        }

        /// <summary>
        /// Set saveOnionSkin from app settings, to a default value if not set.
        /// </summary>
        private void SetFromSettings_saveOnionSkin()
        {
            try
            {
                // The result of TryGet is not checked; HasValue alone decides. A missing or null
                // stored answer becomes true, so the default is to save. If reading throws, the
                // empty catch leaves saveOnionSkin as it was.
                bool? yesToSaveYourWork = null;

                SettingsManager.Instance.TryGet(SettingsKey.YesToSaveYourWork, out yesToSaveYourWork);

                if (!yesToSaveYourWork.HasValue)
                {
                    //If enumeration fails, assign it to the default
                    yesToSaveYourWork = true;
                }

                saveOnionSkin = yesToSaveYourWork.Value;
            }
            catch
            {
            }

        }

        /// <summary>
        /// On Cancel the close is stopped and nothing is hidden. Otherwise the pen menu is hidden,
        /// an open settings window is hidden, and the pen menu's location is saved before its
        /// flyouts close.
        /// </summary>
        private void Closing_OnionSkin(object sender, CancelEventArgs e)
        {
            if (!SaveOnExitCheck())
            {
                //if we don't get an Answer here we need to cancel the close event
                e.Cancel = true;
            }

            else
            {
                // Hiding all the windows after Onion Skin window is closed.
                HidePenMenuWindow(false);

                // check if the Settings Window is visible
                if (this.mSettingsWindow != null && this.mSettingsWindow.IsVisible)
                {
                    mSettingsWindow.HideSettings(true);
                }
                if (this.mPenMenuWindow != null)
                {
                    SavePenMenuLocation();
                    this.mPenMenuWindow._penMenu.CloseAllFlyouts();
                }
            }
            // Cleared on both paths, so the next close builds a fresh prompt.
            saveConfirmationDialog = null;
        }

        /// <summary>
        /// Drops the minimize stash and unhooks every canvas window event handler added for this
        /// window, then releases both window references. Ink stashed by MinimizeOnionSkin is
        /// discarded here, so a close after a minimize does not keep it.
        /// </summary>
        private void OnionSkin_Free()
        {
            if (mSavingInkList != null)
            {
                mSavingInkList = null;
                mSavingPageTime = null;
            }

            if (this.mOnionSkinWindow != null)
            {
                // Removing a newly built delegate works because delegates compare equal when their
                // target and method match.
                mOnionSkinWindow.OnionSkinShown -= new EventHandler<EventArgs>(ShowPenMenuOnShowOnionSkin);
                mOnionSkinWindow.OnionSkinClosed -= new EventHandler<EventArgs>(Closed_OnionSkin);
                mOnionSkinWindow.OnionSkinSaveClick -= new EventHandler<RoutedEventArgs>(Save_OnionSkin_Click);
                mOnionSkinWindow.OnionNewCanvasClick -= new EventHandler<RoutedEventArgs>(NewCanvas_OnionSkin_Click);
                mOnionSkinWindow.OnionSkinCopyInkClick -= new EventHandler<RoutedEventArgs>(CopyInk_OnionSkin_Click);
                mOnionSkinWindow.OnionSkinMinimizeClick -= new EventHandler<RoutedEventArgs>(Minimize_OnionSkin_Click);
                mOnionSkinWindow.OnionSkinExitClick -= new EventHandler<RoutedEventArgs>(Exit_OnionSkin_Click);
                mOnionSkinWindow.OnionSkinFeedbackClick -= new EventHandler<RoutedEventArgs>(Feedback_OnionSkin_Click);
                mOnionSkinWindow.OnionSkinClearClick -= new EventHandler<RoutedEventArgs>(Clear_OnionSkin_Click);
                mOnionSkinWindow.OnionSkinOpacityChanged -= new EventHandler<double>(Opacity_OnionSkin_Changed);
                mOnionSkinWindow.OnionSkinWindowStateChanged -= new EventHandler<WindowState>(WindowState_OnionSkin_Changed);
                mOnionSkinWindow.OnionSkinWindowLocationChanged -= new EventHandler<EventArgs>(WindowLocation_OnionSkin_Changed);

                mOnionSkinWindow.OnionSkinSettingsClick -= new EventHandler<RoutedEventArgs>(OnionSkin_Settings_Click);
                mOnionSkinWindow.OnionSkinFeaturesClick -= new EventHandler<RoutedEventArgs>(Features_OnionSkin_Click);
                mOnionSkinWindow.OnionSkinWhatsNewClick -= new EventHandler<RoutedEventArgs>(WhatsNew_OnionSkin_Click);
                mOnionSkinWindow.OnionSkinAboutClick -= new EventHandler<RoutedEventArgs>(About_OnionSkin_Click);
            }

            this.wih_OnionSkinWindow = null;
            this.mOnionSkinWindow = null;
        }

        /// <summary>
        /// Places the pen menu 40 units below the canvas window's height and 40 units right of the
        /// work area's left edge; for a height of 300 and a work area starting at 0, the menu goes
        /// to left 40, top 340.
        /// </summary>
        private void SetPenuMenuStartPositionPoint()
        {
            if (this.mPenMenuWindow != null)
            {
                double top = this.GetOnionSkinWindowHeight() + 40d;
                double left = System.Windows.SystemParameters.WorkArea.Left + 40d;
                this.mPenMenuWindow.Left = left;
                this.mPenMenuWindow.Top = top;
            }
        }

        /// <summary>
        /// Acts only when the pen menu exists but is hidden and the canvas exists and is not
        /// minimized, so showing an already visible menu or a minimized canvas does nothing.
        /// </summary>
        private void ShowPenMenuOnShowOnionSkin(object sender, EventArgs e)
        {
            if (this.mPenMenuWindow != null && !this.mPenMenuWindow.IsVisible && this.mOnionSkinWindow != null && (this.mOnionSkinWindow.WindowState != WindowState.Minimized))
            {
                // Restore the last saved location of Pen Menu.
                double left = SettingsManager.Instance.Get<double>(SettingsKey.PenMenuLocationX);
                double top = SettingsManager.Instance.Get<double>(SettingsKey.PenMenuLocationY);
                // If either stored coordinate is NaN, the menu keeps its current position before
                // the clamp below.
                if ((!double.IsNaN(left)) && (!double.IsNaN(top)))
                {
                    this.mPenMenuWindow.Left = left;
                    this.mPenMenuWindow.Top = top;
                }

                //Put pen menu window right below OnionSkin
                top = this.GetOnionSkinWindowHeight() + 40d;
                left = System.Windows.SystemParameters.WorkArea.Left + 40d;

                // Math.Max keeps the menu at least at the default spot below the canvas: with a
                // saved position of (10, 500) and a canvas height of 300, left becomes max(40, 10)
                // = 40 and top becomes max(340, 500) = 500.
                left = Math.Max(left, this.mPenMenuWindow.Left);
                top = Math.Max(top, this.mPenMenuWindow.Top);
                // The clamped position is written back, so the next show starts from it.
                SettingsManager.Instance.Set(SettingsKey.PenMenuLocationX, left);
                SettingsManager.Instance.Set(SettingsKey.PenMenuLocationY, top);

                ShowPenMenuWindow(left, top, false);
            }
        }

        // OnionSkin Window Closed
        private void Closed_OnionSkin(object sender, EventArgs e)
        {

            // Crop mode is turned off whenever the canvas closes, as on minimize.
            m_inkCanvas.CropMode = false;
            // Automatically save and hide window when exiting WRITEit
            if (saveOnionSkin && (System.IntPtr.Zero != _mouseHookID))
            {

                // Saves only when the user chose to save and the mouse hook is installed; the
                // arguments mean file rather than clipboard, foreground, not counted as a user
                // save, and skip a blank page. It has to run before OnionSkin_Free, which nulls
                // the mOnionSkinWindow that Save_OnionSkin captures from.
                Save_OnionSkin(false, false, false, false);
            }
            OnionSkin_Free();
            OnionSkin_End();

            if (m_pageController != null)
            {
                // The page is cleared only after the save so the captured image still has the ink.
                m_pageController.ClearPage();
            }

            // The still-running notice is shown only while the mouse hook is installed.
            if (System.IntPtr.Zero != _mouseHookID)
            {
                ShowTrayIconBalloonTip(0,    // displayDurationMilliseconds
                    Constants.Application.Name,  // title
                    "WriteitStillRunningMessage",
                    Resource.WriteitStillRunningMessage,    // message
                    ToolTipIcon.Info,
                    null);
            }
        }

        /// <summary>
        /// Shows the canvas and logs an Enter action. Ink left on the page is saved in the
        /// background (a blank page is skipped) before the page is cleared and the canvas starts.
        /// Undo is disabled and the erased-ink cache is dropped so a trash from an earlier session
        /// cannot be undone into the new one.
        /// </summary>
        private void Start_OnionSkin_Click(object sender, EventArgs e)
        {
            // Show on first time use
            if (this.mOnionSkinWindow != null)
                this.mOnionSkinWindow.Show();

            // log this event for usage metrics 
            String procName = Native.GetActiveProcessFileName();
            ConstantsAndEnumerations.Metrics.DeviceMode deviceMode = Metrics.GetCurrentDeviceMode();
            WRITEitMetricsManager.Instance.LogCanvasAction(ConstantsAndEnumerations.Metrics.ObjectName.Canvas,
                                                            deviceMode,
                                                            ConstantsAndEnumerations.Metrics.CanvasActionType.Enter,
                                                            procName);

            // Must come before the clear on the next line, or the leftover ink would be lost
            // without a save.
            Save_OnionSkin(false, true);
            Clear_OnionSkin_Click(sender, null);
            OnionSkin_Start(false, true);

            if (mPenMenuWindow != null)
            {
                this.mPenMenuWindow.UndoEnabled = false;
            }

            this.mErasedInkList = null;
            this.mPageCreateTime = null;
        }

        // OnionSkin window Minimize Event
        private void Minimize_OnionSkin_Click(object sender, RoutedEventArgs e)
        {
            // Records whether settings was open so MinimizeOnionSkin keeps its position.
            restoreSettingsWindow = (this.mSettingsWindow.IsVisible);
            MinimizeOnionSkin();
        }

        private void MinimizeOnAllNotes_Click(object sender, RoutedEventArgs e)
        {
            // log this event for usage metrics 
            String procName = Native.GetActiveProcessFileName();
            ConstantsAndEnumerations.Metrics.DeviceMode deviceMode = Metrics.GetCurrentDeviceMode();
            WRITEitMetricsManager.Instance.LogCanvasAction(ConstantsAndEnumerations.Metrics.ObjectName.CaptureCanvas,
                                                            deviceMode,
                                                            ConstantsAndEnumerations.Metrics.CanvasActionType.Minimize,
                                                            procName);

            MinimizeOnionSkin();
        }

        private void MinimizeOnionSkin()
        {
            // Any crop in progress is abandoned on minimize.
            m_inkCanvas.CropMode = false;
            // The settings window position is kept only when it was open at minimize time.
            if (this.mSettingsWindow != null && restoreSettingsWindow)
            {
                restoreSettingsLeft = this.mSettingsWindow.Left;
                restoreSettingsTop = this.mSettingsWindow.Top;
            }
            // While onboarding runs, the ink is left on the page and not stashed. The minimise button
            // comes here twice (its own click, then the window's state change): the second time the
            // page is already empty and the stash is kept.
            if ((m_pageController != null) && (!OnBoardingManager.IsRunning) && !m_pageController.IsPageEmpty())
            {
                // The create time and node list are stashed and the page cleared. With an empty
                // page the earlier stash stays in place, so a second pass through this method
                // cannot wipe it with nothing.
                mSavingPageTime = m_pageController.GetCurrentPage().PageCreateTime;
                mSavingInkList = m_pageController.GetCurrentPage().GetNodeList();
                m_pageController.ClearPage();
            }

            // The canvas is ended whether or not ink was stashed.
            OnionSkin_End();
        }

        private void HideCanvasInk()
        {
            if (m_pageController != null)
            {
                // Unlike the minimize path there is no empty-page check, so an empty page's nodes
                // and time are stored too, overwriting any earlier temporary stash.
                tempSavingPageTime = m_pageController.GetCurrentPage().PageCreateTime;
                tempInkListStorage = m_pageController.GetCurrentPage().GetNodeList();
                m_pageController.ClearPage();
            }
        }

        private void ShowCanvasInk()
        {
            // Rebuilds a page with the stored create time and a single-paragraph layout, loads the
            // stored nodes and sets it as current. Both temporary fields are then reset, so a
            // second call without a new HideCanvasInk does nothing.
            if ((tempInkListStorage != null) && (m_pageController != null))
            {
                com.evritra.rallazo.pil.model.Page pageToLoad = new com.evritra.rallazo.pil.model.Page(tempSavingPageTime, new WASingleParaLayout());
                pageToLoad.AddNodeList(tempInkListStorage);
                m_pageController.SetPage(pageToLoad);
                tempInkListStorage.Clear();
                tempInkListStorage = null;
                tempSavingPageTime = null;
            }
        }

        // OnionSkin Window exicution
        private void Exit_OnionSkin_Click(object sender, RoutedEventArgs e)
        {
            // A minimized canvas is not closed by this button.
            if ((mOnionSkinWindow != null) && (mOnionSkinWindow.WindowState != WindowState.Minimized))
            {
                this.restoreSettingsWindow = false; // if user clicking on the close button of the Window, then don't reopen settings when its reshown..
                mOnionSkinWindow.Close();
            }
        }

        // OnionSkin window Save event
        private void Save_OnionSkin_Click(object sender, RoutedEventArgs e)
        {
            // File save in the foreground, logged as a user save, and done even for a blank
            // canvas.
            Save_OnionSkin(false, true, true, true);
        }

        private void CopyInk_OnionSkin_Click(object sender, RoutedEventArgs e)
        {
            // log this event for usage metrics 
            String procName = Native.GetActiveProcessFileName();
            ConstantsAndEnumerations.Metrics.DeviceMode deviceMode = Metrics.GetCurrentDeviceMode();
            WRITEitMetricsManager.Instance.LogCanvasAction(ConstantsAndEnumerations.Metrics.ObjectName.CaptureCanvas,
                                                            deviceMode,
                                                            ConstantsAndEnumerations.Metrics.CanvasActionType.Copy,
                                                            procName);

            // Clipboard copy in the foreground, even for a blank canvas. The Copy action is logged
            // above, so no Save action is logged.
            Save_OnionSkin(true, true, false, true);
        }

        // OnionSkin window Save event
        /// <summary>
        /// Save OnionSkin as a image
        /// </summary>
        /// <param name="saveToClipboard">If you set it to true, it will save the image to System ClipBoard</param>
        /// <param name="saveInBackground"></param>
        /// <param name="userClickedSave">This parameter is able to distinguish locations of WA_CanvasAction metrics WA_Save</param>
        /// <param name="saveIfBlankCanvas">boolean parameter to trigger save for onion skin when the canvas has nothing on it</param>
        private void Save_OnionSkin(bool saveToClipboard, bool saveInBackground = true, bool userClickedSave = false, bool saveIfBlankCanvas = false)
        {
            // Stays false unless the save path runs, so the finally block reshows the pen menu
            // only if it was visible before being hidden here.
            bool isPenWindowVisible = false;
            try
            {
                if (m_pageController != null)
                {
                    // Proceeds when the page has ink or the caller forces a blank save; otherwise
                    // only the metric below may be logged.
                    if ((!m_pageController.IsPageEmpty()) || saveIfBlankCanvas)
                    {
                        // A user-clicked save is counted in both branches, so the Save action is
                        // logged even when an empty page produces no image.
                        if (userClickedSave)
                        {
                            // log this event for usage metrics 
                            String procName = Native.GetActiveProcessFileName();
                            ConstantsAndEnumerations.Metrics.DeviceMode deviceMode = Metrics.GetCurrentDeviceMode();
                            WRITEitMetricsManager.Instance.LogCanvasAction(ConstantsAndEnumerations.Metrics.ObjectName.CaptureCanvas,
                                                               deviceMode,
                                                               ConstantsAndEnumerations.Metrics.CanvasActionType.Save,
                                                               procName);
                        }

                        //hide the pen menu window before saving the image..
                        isPenWindowVisible = (this.mPenMenuWindow != null) ? this.mPenMenuWindow.IsVisible : false;
                        HidePenMenuWindow(false);

                        //save it; null means the capture or the save failed, and then no notice says it was done
                        string savedFileName = mOnionSkinWindow.SaveScreen(
                            saveToClipboard ? String.Empty : null,
                            saveToClipboard,
                            saveInBackground);

                        // Notify user when new image is added to save folder.
                        string newFileFullName = OnionSkinWindow.GetSaveLocationFromSettings();

                        // The file notice needs a file save, a successful capture and a non-blank
                        // configured folder. It shows the folder, not the file name, for 2000 ms.
                        if ((!saveToClipboard) && (savedFileName != null) && (!string.IsNullOrWhiteSpace(newFileFullName)))
                        {
                            string message = Resource.SaveNotificationSavedTo + newFileFullName;
                            string title = Resource.WRITEit;
                            ToastMaster.Instance.Show(2000, title, "SaveNotificationSavedTo", message, newFileFullName);
                        }
                        else if (saveToClipboard && (savedFileName != null))
                        {
                            string message = Resource.OnionSkinCopiedToClipBoardMessage;
                            string title = Resource.WRITEit;

                            // The clipboard notice does not need a folder, only a successful
                            // capture.
                            ToastMaster.Instance.Show(2000, title, "OnionSkinCopiedToClipBoardMessage", message, null);
                        }
                    }
                    else if (m_pageController.IsPageEmpty())
                    {
                        // Reached only when the page is empty and a blank save was not asked for.
                        if (userClickedSave)
                        {
                            // log this event for usage metrics 
                            String procName = Native.GetActiveProcessFileName();
                            ConstantsAndEnumerations.Metrics.DeviceMode deviceMode = Metrics.GetCurrentDeviceMode();
                            WRITEitMetricsManager.Instance.LogCanvasAction(ConstantsAndEnumerations.Metrics.ObjectName.CaptureCanvas,
                                                                           deviceMode,
                                                                           ConstantsAndEnumerations.Metrics.CanvasActionType.Save,
                                                                           procName);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed; the finally block still restores the pen
                // menu.
                DesktopLogger.WriteLine("Save_OnionSkin Exception", ex);
            }
            finally
            {
                //show the pen menu window again and update its position
                if (isPenWindowVisible)
                {
                    ShowPenMenuWindow(false);
                }
            }
        }

        // Extracts Excerpt from full file path.
        private string GetFileExcerpt(string imagefilename)
        {
            // Returns "..." followed by the path tail that GetExcerpt takes from the back, or an
            // empty string when that tail is empty or anything throws.
            string outExcerpt = "";
            string tempExcerpt = "";
            try
            {
                // Explorer\My Pictures\WRITEit\2018-07-03 16.38.25.png
                //  read from back and take up second slash location, strip off the leading '\'
                DesktopLogger.WriteLine(imagefilename);

                // Split on a non-null string returns at least one element, so the count check
                // below always passes. A null path throws here and the method returns an empty
                // string.
                string[] words = imagefilename.Split('\\');

                int noWords = words.Length;

                if (noWords >= 1)
                {
                    tempExcerpt = GetExcerpt(imagefilename, false, noWords);
                }
                if (!string.IsNullOrWhiteSpace(tempExcerpt))
                {
                    outExcerpt = outExcerpt + "..." + tempExcerpt;  // Use elipsis dots
                }
            }

            catch (Exception ex)
            {
                DesktopLogger.WriteLine(" Get File Excerpt Exception: ", ex);
            }
            return outExcerpt;
        }

        // Extract Front or Back Excerpt from full file path.
        private string GetExcerpt(string imagefilename, bool isFront, int whackCount)
        {
            // Walks up to three backslashes from one end of the path. From the back, the search
            // moves left through a shrinking prefix. For C:\a\Pics\App\x.png (backslashes at 2, 4,
            // 9, 13) the search goes 13, then 9 in "C:\a\Pics\Ap", then 4 in "C:\a\Pic", giving
            // "\Pics\App\x.png". From the front, it searches the full path past each hit: 2, 4, 9,
            // giving "C:\a\Pics\".
            string outExcerpt = "";
            string tmpExcerpt = "";
            int startlen = -1;
            int startFilePathWhackLocation = -1;
            if (isFront)    // countina for substring excerpt eg C:\Users\
                startlen = imagefilename.IndexOf("\\");
            else    // countina for substring excerpt eg \WRITEit\2018-07-03 16.38.25.png from back.
                startlen = imagefilename.LastIndexOf("\\");
            // With no backslash at all, the result is an empty string.
            if (startlen != -1)
            {

                if (isFront)
                    tmpExcerpt = imagefilename.Substring(startlen + 1);
                else
                    tmpExcerpt = imagefilename.Substring(0, startlen - 1);

                startFilePathWhackLocation = -1;
                if (isFront)    // counting for substring excerpt 2nd '\' location
                    startFilePathWhackLocation = imagefilename.IndexOf("\\", startlen + 1);    // explorer\ ... take two '\'
                else    // countina for substring excerpt eg \WRITEit\2018-07-03 16.38.25.png from back.
                    startFilePathWhackLocation = tmpExcerpt.LastIndexOf("\\");    // explorer\ ... take two '\'

                // When no earlier backslash exists, startlen stays on the last one found; for
                // App\x.png the back result is "\x.png".
                if (startFilePathWhackLocation > -1)
                {
                    startlen = startFilePathWhackLocation;
                    tmpExcerpt = imagefilename.Substring(0, startlen - 1);

                }

                startFilePathWhackLocation = -1;
                if (isFront)    // counting for substring excerpt 2nd '\' location
                    startFilePathWhackLocation = imagefilename.IndexOf("\\", startlen + 1);    // explorer\ ... take two '\'
                else    //countina for substring excerpt eg \WRITEit\2018-07-03 16.38.25.png from back.
                    startFilePathWhackLocation = tmpExcerpt.LastIndexOf("\\");

                // Same rule for the third backslash: if none is found, the cut is made at the
                // second.
                if (startFilePathWhackLocation > -1)
                {
                    startlen = startFilePathWhackLocation;
                }

                if (isFront)
                    outExcerpt = imagefilename.Substring(0, startlen + 1);
                else
                    outExcerpt = imagefilename.Substring(startlen);
            }

            return outExcerpt;
        }

        // OnionSkin window Clear event
        private void Clear_OnionSkin_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing on an empty page. Otherwise it clears the page, disables the new-note
            // button and updates the pen menu eraser. Unlike the trash button, nothing is cached
            // for undo. Exceptions are swallowed.
            try
            {
                if ((m_pageController != null) && (!m_pageController.IsPageEmpty()))
                {
                    m_pageController.ClearPage();
                    if (mOnionSkinWindow != null)
                    {
                        this.mOnionSkinWindow.OnionSkinNewNote.IsEnabled = false;
                    }
                    this.mPenMenuWindow.DisableEraser(false);
                }
            }
            catch { }
        }

        /// <summary>
        /// Trash button click event handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TrashOnPenMenu_Clicked(object sender, RoutedEventArgs e)
        {
            // Clears the page like Clear_OnionSkin_Click, but when the canvas is enabled it first
            // caches the page time and nodes so undo can bring them back. It also hides the canvas
            // outside annotation mode and lets the pen menu enable settings.
            try
            {
                if ((m_pageController != null) && (!m_pageController.IsPageEmpty()))
                {
                    // T9889 - Cache the erased ink only if OnionSkin enabled.
                    if (isOnionSkinEnabled())
                    {
                        // This cached pair is what WindowState_OnionSkin_Changed checks to
                        // re-enable undo after a restore, and what Start_OnionSkin_Click drops.
                        this.mPageCreateTime = m_pageController.GetCurrentPage().PageCreateTime;
                        this.mErasedInkList = m_pageController.GetCurrentPage().GetNodeList();
                    }
                    m_pageController.ClearPage();

                    if (mOnionSkinWindow != null)
                    {
                        this.mOnionSkinWindow.OnionSkinNewNote.IsEnabled = false;
                    }

                    if (this.mPenMenuWindow != null)
                    {
                        // Need to hide canvas ink first when not in Annotation mode.
                        if ((this.m_inkCanvas != null) && (!isAnnotationEnabled))
                        {
                            this.m_inkCanvas.Visibility = Visibility.Hidden;
                        }

                        // T9889
                        if (isOnionSkinEnabled())
                        {
                            this.mPenMenuWindow.UndoEnabled = true;
                        }

                        this.mPenMenuWindow.EnableSettingsIfCanvasIsHidden(true);
                    }
                }
            }
            catch { }
        }

        // OnionSkin window Opacity Changing event
        private void Opacity_OnionSkin_Changed(object sender, Double e)
        {
            // Applied only while the canvas is visible and has a background, so a change made
            // while it is hidden is neither applied nor stored.
            if ((this.m_inkCanvas != null) && (this.m_inkCanvas.Background != null) && (this.m_inkCanvas.Visibility == Visibility.Visible))
            {
                this.m_inkCanvas.Background.Opacity = e;
                // OnionSkin_Start reads it back when the canvas opens again.
                SettingsManager.Instance.Set(SettingsKey.Transparency_Percentage, e, SettingsLocation.User);
            }
        }

        // OnionSkin window Settings click event
        private void OnionSkin_Settings_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the settings window; the Settings click metric is logged only when opening
            // it.
            if (this.mSettingsWindow.IsVisible)
            {
                this.mSettingsWindow.HideSettings(true);
            }
            else
            {
                // log this event for usage metrics 
                ConstantsAndEnumerations.Metrics.DeviceMode deviceMode = Metrics.GetCurrentDeviceMode();
                WRITEitMetricsManager.Instance.LogObjectClick(ConstantsAndEnumerations.Metrics.ObjectName.Settings.ToString(),
                                                            deviceMode);

                ShowSettingWindows(true);
            }
        }

        // OnionSkin Window State Changes Event
        private void WindowState_OnionSkin_Changed(object sender, WindowState state)
        {
            // Minimizing stashes the ink and defers the canvas bar. Any other state closes the OCR
            // preview bubble, restarts the canvas and refreshes display scaling factors.
            if (WindowState.Minimized == state)
            {
                MinimizeOnionSkin();
                if (this.mOnionSkinWindow != null)
                {
                    this.mOnionSkinWindow.DeferOnionSkinBar();
                }
            }
            else
            {
                DesktopLogger.WriteLine("Call to invoke onion skin window in normal mode.");
                enableOCRPreview = false;
                ocrBubble.Clear();
                ocrBubble.Hide();
                OnionSkin_Start(false, false);
                DesktopLogger.WriteLine("Restore OnionSkin canvas - Refresh scaling factors");
                DisplaySettings_Refresh();
            }

            // T9889
            if (this.isOnionSkinEnabled())
            {
                // Runs after either branch. After a minimize the page has just been cleared, so
                // the new-note button ends up disabled.
                this.mOnionSkinWindow.OnionSkinNewNote.IsEnabled = !(this.m_pageController.IsPageEmpty());
                // Undo is re-enabled only when both parts of the erased-ink cache are present.
                if ((this.mPageCreateTime != null) && (this.mErasedInkList != null) && (this.mPenMenuWindow != null))
                {
                    this.mPenMenuWindow.UndoEnabled = true;
                }
            }
            else
            {
                if (this.mPenMenuWindow != null)
                {
                    // With the canvas disabled, undo is always turned off.
                    this.mPenMenuWindow.UndoEnabled = false;
                }
            }
        }

        private void OnionSkin_HideActionCenter()
        {
            // ShowWindow's standard minimize command, used on the top-level window whose title is
            // exactly "Action center"; if none is found, nothing happens.
            const int SW_MINIMIZE = 6;
            IntPtr hWnd = Native.FindWindow(null, "Action center");
            if (IntPtr.Zero != hWnd)
                Native.ShowWindow(hWnd, SW_MINIMIZE);
        }

        /// <summary>
        /// Sets this window's Topmost from the foreground window's class and title, and only while
        /// the canvas is enabled. Shell, Start menu, Action Center and jump list windows drop
        /// Topmost so they can appear above it.
        /// </summary>
        private void OnionSkin_CheckForegroundFocus()
        {
            if (isOnionSkinEnabled())
            {
                int capacity = 512;
                int readCount;
                StringBuilder stringBuffer = new StringBuilder(capacity);
                string windowText = null;
                IntPtr hWnd = Native.GetForegroundWindow();
                string windowClass = Native.GetWindowClassName(hWnd);

                try
                {
                    // A zero or negative count leaves windowText null; the checks below then see
                    // only the class name.
                    readCount = Native.GetWindowText(hWnd, stringBuffer, capacity);
                    if (readCount <= 0)
                    {
                        stringBuffer.Clear();
                    }
                    else
                    {
                        windowText = stringBuffer.ToString();
                    }
                }
                catch (Exception e)
                {
                    DesktopLogger.WriteLine("OnionSkin_CheckForegroundFocus exception: ", e);
                    windowText = stringBuffer.ToString();
                }

                if (TargetWindow.IsWindowShellWindowClass(windowClass) ||
                    TargetWindow.IsWindowStartMenu(windowClass, windowText) ||
                    TargetWindow.IsWindowActionCenter(windowClass, windowText) ||
                    TargetWindow.IsWindowJumpList(windowText, StringComparison.InvariantCultureIgnoreCase))   // Fixes three instances of bug WRITEIT-77
                {
                    if (this.Topmost)
                        this.Topmost = false;
                }
                else
                {
                    // For other foreground windows Topmost is first set true, then cleared again
                    // unless the machine runs a Windows 8 family version and the active process is
                    // a Metro app. Only that case ends with Topmost true.
                    if (!this.Topmost)
                        this.Topmost = true;

                    if ((!VersionUtility.Instance.IsMachineSomeVersionOfWindows8()) || (!Native.IsActiveProcessMetro()))
                        this.Topmost = false;
                }
            }
        }

        private void MainWindow_LocationChanged(object sender, EventArgs e)
        {
        }

        // OnionSkin window Location Changes Event
        private void WindowLocation_OnionSkin_Changed(object sender, EventArgs e)
        {
            // Moving the canvas recomputes canvas dimensions from the primary screen size, with
            // true as the last argument.
            SwitchCanvasDimensionsBasedOnLandscape(System.Windows.SystemParameters.PrimaryScreenWidth, System.Windows.SystemParameters.PrimaryScreenHeight, true);
        }

        private void Crop_OnionSkin_Click(object sender, RoutedEventArgs e)
        {
            // log this event for usage metrics 
            String procName = Native.GetActiveProcessFileName();
            ConstantsAndEnumerations.Metrics.DeviceMode deviceMode = Metrics.GetCurrentDeviceMode();
            WRITEitMetricsManager.Instance.LogCanvasAction(ConstantsAndEnumerations.Metrics.ObjectName.CaptureCanvas,
                                                            deviceMode,
                                                            ConstantsAndEnumerations.Metrics.CanvasActionType.Crop,
                                                            procName);

            // Each click flips crop mode; closing or minimizing the canvas turns it off.
            this.m_inkCanvas.CropMode = !this.m_inkCanvas.CropMode;
        }
        #endregion OnionSkin functions
    }
}
