/*
 * Runs a topmost ink canvas with two companion windows: an OnionSkinWindow toolbar, most of whose
 * buttons are disabled and collapsed, and a PenMenuWindow for colour, thickness, eraser, trash and
 * undo. Window_Loaded creates and wires both companions, then subscribes to the canvas events, and
 * OnClosing and Closed_OnionSkin undo those subscriptions. Stroke events keep a dirty flag, and
 * pointer-up events keep the eraser and new-note buttons in step with whether any ink exists.
 * Saves count down from the limit given to the constructor and need a save location on a fixed
 * drive. Closing the toolbar saves unsaved ink and closes this window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using com.evritra.utilities;
using com.evritra.writeanywhere.app;
using com.evritra.writeanywhere.Core;
using System.Windows.Ink;

namespace com.evritra.writeanywhere.lockscreen
{
    public partial class MainCanvas : Window
    {
        /// <summary>
        /// When true, Canvas_PreviewMouseDown marks mouse presses as handled. The constructor
        /// clears it when no tablet devices are reported or the query throws, so the mouse can
        /// still draw on a machine without a digitizer.
        /// </summary>
        private bool ignoreMouseInput = true;
        /// <summary>
        /// Holds the saves still allowed. Each successful save lowers it by one, and at zero or
        /// below the save button is disabled and saving is skipped. The caller reads it back
        /// through MaxNumberOfSaves.
        /// </summary>
        private int maxNumberOfSaves = 99;
        /// <summary>
        /// Set in Window_Loaded from IsRootPathFixed. While false, Save_OnionSkin_Click never
        /// saves.
        /// </summary>
        private bool saveLocationIsLocal = true;
        private bool _eraserMode = true;
        /// <summary>
        /// Holds the stroke width after the StrokeThickness setter has divided it by √2.
        /// </summary>
        private double _thickness = 4.0;
        /// <summary>
        /// Set in OnClosing so that Closed_OnionSkin does not call Close again on a window that is
        /// already closing.
        /// </summary>
        private bool windowIsClosing = false;
        /// <summary>
        /// Dirty flag. TakeActionOnCanvasStrokes sets it to true whenever strokes remain, and a
        /// successful save sets it to false.
        /// </summary>
        private bool needToSaveCanvas = false;

        private OnionSkinWindow mOnionSkinWindow;
        private PenMenuWindow mPenMenuWindow;
        /// <summary>
        /// Holds the strokes removed by the trash action, which penmenu_UndoItemClick puts back.
        /// </summary>
        private StrokeCollection strokeCollection;

        /// <summary>
        /// numberOfSaves becomes the save limit. A value of 0 or below makes Window_Loaded disable
        /// the save button from the start.
        /// </summary>
        public MainCanvas(int numberOfSaves = 99)
        {
            InitializeComponent();

            try
            {
                maxNumberOfSaves = numberOfSaves;
                if (System.Windows.Input.Tablet.TabletDevices == null ||
                    0 >= System.Windows.Input.Tablet.TabletDevices.Count)
                {
                    ignoreMouseInput = false;
                }
            }
            catch
            {
                ignoreMouseInput = false;
            }
        }

        public int MaxNumberOfSaves
        {
            get
            {
                return maxNumberOfSaves;
            }
            set
            {
                maxNumberOfSaves = value;
            }
        }
        public bool EraserMode
        {
            get
            {
                return _eraserMode;
            }
            set
            {
                _eraserMode = value;
            }
        }

        public double StrokeThickness
        {
            get
            {
                return _thickness;
            }
            set
            {
                // The stored value is divided by √2, so reading the property does not return what
                // was set. For example, a pen-menu thickness of 4 reads back as about 2.83, and
                // penmenu_InkChange applies that as both the height and the width of the brush.
                _thickness = value / Math.Sqrt(2);
            }
        }

        #region Window Events

        /// <summary>
        /// Removes the seven canvas handlers added at the end of Window_Loaded. It sets
        /// windowIsClosing before the base call so that a later Closed_OnionSkin does not call
        /// Close again.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (this.Canvas != null)
            {
                this.Canvas.StylusUp -= Canvas_StylusUp;
                this.Canvas.TouchUp -= Canvas_TouchUp;
                this.Canvas.MouseUp -= Canvas_MouseUp;
                this.Canvas.PreviewMouseDown -= Canvas_PreviewMouseDown;
                this.Canvas.StrokeErased -= Canvas_StrokeErased;
                this.Canvas.StrokesReplaced -= Canvas_StrokesReplaced;
                this.Canvas.StrokeCollected -= Canvas_StrokeCollected;
            }

            windowIsClosing = true;
            base.OnClosing(e);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Canvas != null)
            {
                Canvas.UseCustomCursor = true;
                Canvas.Cursor = Cursors.Pen;
                Canvas.DefaultDrawingAttributes.Color = Colors.Black;
            }

            // Scaling factors are refreshed for this window's bounds before either companion
            // window is created.
            com.evritra.writeanywhere.Core.ScalingHelper.getInstance().RefreshFactors(new Rect(this.Left,                          
                            this.Top, this.Width, this.Height));
            
            IntPtr winHandle = com.evritra.writeanywhere.Core.Native.SetWindow_NoActivate(this);
            com.evritra.writeanywhere.Core.Native.SetOwningWindowTopmost(winHandle, com.evritra.writeanywhere.Core.Native.HWND_TOPMOST,
                com.evritra.writeanywhere.Core.Native.GetWindow(winHandle, com.evritra.writeanywhere.Core.Native.GetWindowCmd.GW_OWNER));

            // New-note starts disabled and only becomes enabled in TakeActionOnStrokes, once the
            // canvas holds ink.
            mOnionSkinWindow = new OnionSkinWindow(this, false);
            mOnionSkinWindow.OnionSkinExitClick += Exit_OnionSkin_Click;
            mOnionSkinWindow.OnionSkinClosed += Closed_OnionSkin;
            mOnionSkinWindow.OnionNewCanvasClick += NewCanvas_OnionSkin_Click;
            mOnionSkinWindow.OnionSkinSaveClick += Save_OnionSkin_Click;
            mOnionSkinWindow.OnionFullscreenClick += GoToFullscreenMode;
            mOnionSkinWindow.OnionNormalStateClick += RestoreFromFullscreenMode;
            mOnionSkinWindow.OnionSkinNewNote.IsEnabled = false;

            // Toolbar features with no handler here are disabled, and below their button canvases,
            // the clear button, the save-location canvas and the slider are collapsed.
            mOnionSkinWindow.OnionSkinCopyInk.IsEnabled = mOnionSkinWindow.Help.IsEnabled
                = mOnionSkinWindow.OnionSkinSaveCrop.IsEnabled = mOnionSkinWindow.OnionSkinAllNotes.IsEnabled
                = mOnionSkinWindow.OnionSkinOpenSettings.IsEnabled = mOnionSkinWindow.Fullscreen.IsEnabled
                = mOnionSkinWindow.Feedback.IsEnabled = mOnionSkinWindow.Minimize.IsEnabled = false;

            System.Windows.Controls.Canvas copyCanvas = mOnionSkinWindow.CopyCanvas
                , cropCanvas = mOnionSkinWindow.CropCanvas
                , allNotesCanvas = mOnionSkinWindow.AllNotesCanvas
                , settingsCanvas = mOnionSkinWindow.SettingsCanvas
                , helpCanvas = mOnionSkinWindow.HelpCanvas
                , fullScreenCanvas = mOnionSkinWindow.FullscreenCanvas
                , feedbackCanvas = mOnionSkinWindow.FeedbackCanvas
                , minimizeCanvas = mOnionSkinWindow.MinimizeCanvas;
            Visibility disabledVisibility = Visibility.Collapsed;

            minimizeCanvas.Visibility = disabledVisibility;
            copyCanvas.Visibility = cropCanvas.Visibility = allNotesCanvas.Visibility 
                = settingsCanvas.Visibility = helpCanvas.Visibility
                = fullScreenCanvas.Visibility = feedbackCanvas.Visibility = disabledVisibility;
            mOnionSkinWindow.ClearCanvas.Visibility = mOnionSkinWindow.SaveLocationCanvas.Visibility
                = mOnionSkinWindow.OnionSkinSlider.Visibility = disabledVisibility;

            // Saving is allowed only when the configured save path is rooted on a fixed drive. An
            // empty, relative, removable or network path turns it off.
            saveLocationIsLocal = IsRootPathFixed(OnionSkinWindow.GetSaveLocationFromSettings());
            if (mOnionSkinWindow != null)
            {
                // The save button is enabled only if saves remain and the location is local.
                // Otherwise it starts disabled.
                if (0 < maxNumberOfSaves && saveLocationIsLocal)
                {
                    mOnionSkinWindow.EnableSaveButton();
                }
                else
                {
                    mOnionSkinWindow.DisableSaveButton();
                }

                mOnionSkinWindow.Show();
            }

            // The pen menu is created hidden and then shown just below the toolbar. Because
            // Canvas_StrokeCollected and the other canvas handlers are attached after that, no
            // canvas event arrives before both companions exist.
            CreateNewPenMenuWindow();
            ShowPenMenuOnShowOnionSkin();

            if (this.Canvas != null)
            {
                this.Canvas.StrokeCollected += Canvas_StrokeCollected;
                this.Canvas.StrokesReplaced += Canvas_StrokesReplaced;
                this.Canvas.StrokeErased += Canvas_StrokeErased;
                this.Canvas.PreviewMouseDown += Canvas_PreviewMouseDown;
                this.Canvas.MouseUp += Canvas_MouseUp;
                this.Canvas.TouchUp += Canvas_TouchUp;
                this.Canvas.StylusUp += Canvas_StylusUp;
            }
        }

        /// <summary>
        /// Returns true only when the path has a root and DriveInfo reports that root as
        /// DriveType.Fixed. A null or whitespace path, a path with no root, any other drive type,
        /// or any exception gives false. For example, a path on a USB stick reports Removable and
        /// gives false.
        /// </summary>
        private bool IsRootPathFixed(string path)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(path))
                {
                    string rootPath = System.IO.Path.GetPathRoot(path);
                    if (!string.IsNullOrWhiteSpace(rootPath))
                    {
                        System.IO.DriveInfo selectedDrive = new System.IO.DriveInfo(rootPath);

                        return selectedDrive == null ? false : 
                            System.IO.DriveType.Fixed == selectedDrive.DriveType;
                    }
                }
            }
            catch { }

            return false;
        }

        void Canvas_StylusUp(object sender, StylusEventArgs e)
        {
            this.TakeActionOnStrokes();
        }

        void Canvas_TouchUp(object sender, TouchEventArgs e)
        {
            this.TakeActionOnStrokes();
        }

        void Canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.TakeActionOnStrokes();
        }

        /// <summary>
        /// Runs on every stylus, touch or mouse release. With no strokes, the eraser and new-note
        /// are disabled and the canvas returns to Ink mode, so erase mode does not stay on over an
        /// empty canvas. Once strokes exist, both buttons are enabled.
        /// </summary>
        private void TakeActionOnStrokes()
        {
            int inkCnt = this.Canvas.Strokes.Count;
            if (inkCnt <= 0)
            {
                if (mPenMenuWindow != null)
                {
                    mPenMenuWindow.DisableEraser(true);
                }

                if (mOnionSkinWindow != null)
                {
                    mOnionSkinWindow.OnionSkinNewNote.IsEnabled = false;
                }

                this.Canvas.EditingMode = InkCanvasEditingMode.Ink;
            }
            else if (0 < inkCnt)
            {
                if (mPenMenuWindow != null)
                {
                    mPenMenuWindow.EnableEraser(true);
                }

                if (mOnionSkinWindow != null && !mOnionSkinWindow.OnionSkinNewNote.IsEnabled)
                {
                    mOnionSkinWindow.OnionSkinNewNote.IsEnabled = true;
                }
            }
        }

        void Canvas_StrokeCollected(object sender, InkCanvasStrokeCollectedEventArgs e)
        {
            TakeActionOnCanvasStrokes();
        }

        void Canvas_StrokesReplaced(object sender, InkCanvasStrokesReplacedEventArgs e)
        {
            TakeActionOnCanvasStrokes();
        }

        void Canvas_StrokeErased(object sender, RoutedEventArgs e)
        {
            this.TakeActionOnCanvasStrokes();
        }

        /// <summary>
        /// The flag follows only whether any strokes remain. Erasing every stroke clears it without
        /// a save.
        /// </summary>
        private void TakeActionOnCanvasStrokes()
        {
            needToSaveCanvas = (Canvas != null && Canvas.Strokes != null && 0 < Canvas.Strokes.Count);
        }

        private void RestoreFromFullscreenMode(object sender, RoutedEventArgs e)
        {
            ShowPenMenuOnShowOnionSkin();
        }

        private void GoToFullscreenMode(object sender, RoutedEventArgs e)
        {
            HidePenMenuWindow();
        } 

        private void Exit_OnionSkin_Click(object sender, RoutedEventArgs e)
        {
            if(mOnionSkinWindow != null)
            {
                mOnionSkinWindow.Close();       // Should throw the closed function
            }
            else            // Maybe it's already closed. Then do something instead
            {
                Closed_OnionSkin(this, e);
            }
        }

        /// <summary>
        /// Detaches the toolbar handlers, saves unsaved ink, and only then nulls mOnionSkinWindow.
        /// Save_OnionSkin_Click needs that reference to be non-null, so the order matters.
        /// </summary>
        void Closed_OnionSkin(object sender, EventArgs e)
        {
            if (mOnionSkinWindow != null)
            {
                mOnionSkinWindow.OnionNormalStateClick -= RestoreFromFullscreenMode;
                mOnionSkinWindow.OnionFullscreenClick -= GoToFullscreenMode;
                mOnionSkinWindow.OnionSkinSaveClick -= Save_OnionSkin_Click;
                mOnionSkinWindow.OnionNewCanvasClick -= NewCanvas_OnionSkin_Click;
                mOnionSkinWindow.OnionSkinClosed -= Closed_OnionSkin;
                mOnionSkinWindow.OnionSkinExitClick -= Exit_OnionSkin_Click;

                try
                {
                    // Exceptions from the final save are swallowed so that teardown of the pen
                    // menu and this window still runs.
                    if (needToSaveCanvas && Canvas != null && Canvas.Strokes != null && 0 < Canvas.Strokes.Count)
                    {
                        Save_OnionSkin_Click(this, new RoutedEventArgs());
                    }
                }
                catch { }

                mOnionSkinWindow = null;
            }

            // Pen menu handlers are detached and the reference dropped, so no later menu event
            // reaches this window.
            if (mPenMenuWindow != null)
            {
                mPenMenuWindow.EraserItemClick -= penmenu_EraserItemClick;
                mPenMenuWindow.InkingToolClick -= penmenu_InkingToolClick;
                mPenMenuWindow.HighlighterToolClick -= penmenu_HighlighterToolClick;
                mPenMenuWindow.InkChange -= penmenu_InkChange;
                mPenMenuWindow.Trash_OnPenu_Clicked -= TrashOnPenMenu_Clicked;
                mPenMenuWindow.PenMenuNonFlyoutClick -= CloseFlyoutsOnNonFlyoutClick;
                mPenMenuWindow.PenMenuClosing -= PenMenuClosing;
                mPenMenuWindow.PenMenuHideOnClosedClick -= PenMenuHideOnCloseClick;

                mPenMenuWindow = null;
            }

            try
            {
                // Guards against closing twice when this handler runs during OnClosing.
                if(!windowIsClosing)
                {
                    this.Close();       // Some how we are in here and NOT closed
                }
            }
            catch { }
        }

        private void Save_OnionSkin_Click(object sender, RoutedEventArgs e)
        {
            // The pen menu is hidden during capture so it is not in the saved full-screen image,
            // then restored, also when the save fails.
            bool restorePenMenu = false;
            try
            {
                if (mOnionSkinWindow != null)
                {
                    if (saveLocationIsLocal && 0 < maxNumberOfSaves)
                    {
                        if(mPenMenuWindow != null && mPenMenuWindow.IsVisible)
                        {
                            restorePenMenu = true;
                            HidePenMenuWindow();
                        }

                        // SaveFullScreen gives null when the capture or the save failed; that, like an
                        // exception, skips both the decrement and the dirty-flag reset.
                        if (mOnionSkinWindow.SaveFullScreen(null, false, false) != null)
                        {
                            needToSaveCanvas = false;
                            maxNumberOfSaves--;
                        }
                    }

                    // Runs even when saving was skipped. For example, with a limit of 1, one
                    // successful save leaves 0 and the save button is disabled.
                    if(0 >= maxNumberOfSaves)
                    {
                        mOnionSkinWindow.DisableSaveButton();
                    }
                }
            }
            catch (Exception exp)
            {
                DesktopLogger.WriteLine("Fullscreen Save exception? : ", exp);
            }
            finally
            {
                if (restorePenMenu)
                {
                    ShowPenMenuOnShowOnionSkin();
                }
            }
        }

        private void NewCanvas_OnionSkin_Click(object sender, RoutedEventArgs e)
        {
            // Saves first, if allowed, so the ink is kept before the strokes are cleared. A save
            // that was allowed but failed leaves the canvas dirty, and its strokes are kept.
            Save_OnionSkin_Click(sender, e);    // Auto-save before clearing canvas

            // Clears unless a save was allowed and did not succeed. A successful save clears
            // needToSaveCanvas and the strokes are cleared. When saving is not allowed (non-local
            // location or no saves left), the strokes are cleared without being saved. When a save
            // was allowed but failed, the strokes stay.
            if (Canvas != null && !(needToSaveCanvas && saveLocationIsLocal && 0 < maxNumberOfSaves))
            {
                Canvas.Strokes.Clear();

                if (mOnionSkinWindow != null)
                {
                    mOnionSkinWindow.OnionSkinNewNote.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Marking the press as handled in the preview phase keeps the canvas from seeing mouse
        /// presses while ignoreMouseInput is true.
        /// </summary>
        private void Canvas_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = ignoreMouseInput;
        }

        /// <summary>
        /// The settings and editor panels are collapsed. The menu is owned by the window hosting
        /// WRITEitLockCanvas and starts hidden, with the eraser disabled and opacity at 1. It then
        /// applies the inking tool, which penmenu_InkingToolClick allows with null arguments
        /// because it ignores them.
        /// </summary>
        private void CreateNewPenMenuWindow()
        {
            mPenMenuWindow = new PenMenuWindow();
            mPenMenuWindow.SettingsPanel.Visibility = Visibility.Collapsed;
            mPenMenuWindow.EditorPanel.Visibility = Visibility.Collapsed;

            mPenMenuWindow.EraserItemClick += penmenu_EraserItemClick;
            mPenMenuWindow.InkingToolClick += penmenu_InkingToolClick;
            mPenMenuWindow.HighlighterToolClick += penmenu_HighlighterToolClick;
            mPenMenuWindow.InkChange += penmenu_InkChange;
            mPenMenuWindow.Owner = Window.GetWindow(this.WRITEitLockCanvas);
            mPenMenuWindow.Trash_OnPenu_Clicked += TrashOnPenMenu_Clicked;
            mPenMenuWindow.UndoItemClick += penmenu_UndoItemClick;
            mPenMenuWindow.PenMenuNonFlyoutClick += CloseFlyoutsOnNonFlyoutClick;
            mPenMenuWindow.PenMenuClosing += PenMenuClosing;
            mPenMenuWindow.PenMenuHideOnClosedClick += PenMenuHideOnCloseClick;

            mPenMenuWindow.GreyOutOpacityObjects();
            mPenMenuWindow.DisableEraser(true);
            mPenMenuWindow.SetOpacitySlider(1);

            mPenMenuWindow.Hide(false);

            penmenu_InkingToolClick(null, null);
        }

        private void PenMenuClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (mPenMenuWindow != null)
            {
                mPenMenuWindow.CloseAllFlyouts();
            }
        }

        private void CloseFlyoutsOnNonFlyoutClick(object sender, RoutedEventArgs e)
        {
            if (mPenMenuWindow != null)
            {
                mPenMenuWindow.CloseAllFlyouts();
            }
        }
        private void penmenu_EraserItemClick(object sender, RoutedEventArgs e)
        {
            this.Canvas.EditingMode = InkCanvasEditingMode.EraseByStroke;
        }
        private void penmenu_InkingToolClick(object sender, RoutedEventArgs e)
        {
            SetStyle(false);
        }
        private void penmenu_HighlighterToolClick(object sender, RoutedEventArgs e)
        {
            SetStyle(true);
        }
        /// <summary>
        /// Takes the thickness of the chosen tool from the pen menu and turns undo off. It then
        /// puts the canvas in Ink mode with an ellipse tip. The thickness is only stored here; the
        /// canvas brush size changes in penmenu_InkChange.
        /// </summary>
        private void SetStyle(bool highlighterMode)
        {
            if (mPenMenuWindow != null)
            {
                if (highlighterMode)
                {
                    this.StrokeThickness = mPenMenuWindow.HighlighterThickness;
                }
                else
                {
                    this.StrokeThickness = mPenMenuWindow.InkThickness;
                }

                mPenMenuWindow.UndoEnabled = false;
            }

            if (this.Canvas != null)
            {
                this.Canvas.EditingMode = InkCanvasEditingMode.Ink;
                this.Canvas.DefaultDrawingAttributes.StylusTip = StylusTip.Ellipse;
            }

            EraserMode = false;
        }

        /// <summary>
        /// The StrokeCollection constructor copies the stroke references into a new collection, so
        /// clearing Canvas.Strokes afterwards leaves the snapshot intact for undo. The snapshot is
        /// taken only when the pen menu exists, but the strokes are cleared either way.
        /// </summary>
        private void TrashOnPenMenu_Clicked(object sender, RoutedEventArgs e)
        {
            if (mPenMenuWindow != null)
            {
                mPenMenuWindow.DisableEraser(true);
                mPenMenuWindow.UndoEnabled = true;

                strokeCollection = new StrokeCollection(Canvas.Strokes);
            }

            Canvas.Strokes.Clear();

            this.Canvas.EditingMode = InkCanvasEditingMode.Ink;

            if (mOnionSkinWindow != null)
            {
                mOnionSkinWindow.OnionSkinNewNote.IsEnabled = false;
            }
        }

        /// <summary>
        /// Adds each snapshot stroke back to the canvas, then disables undo and re-enables the
        /// eraser.
        /// </summary>
        private void penmenu_UndoItemClick(object sender, RoutedEventArgs e)
        {
            if (strokeCollection != null && strokeCollection.Count > 0)
            {
                foreach (Stroke stroke in strokeCollection)
                {
                    Canvas.Strokes.Add(stroke);
                }
            }

            if (mPenMenuWindow != null)
            {
                mPenMenuWindow.UndoEnabled = false;
                mPenMenuWindow.EnableEraser(false);
            }
        }
        /// <summary>
        /// Hides the menu with the user-closed flag set, then logs a pen-menu click for the current
        /// device mode.
        /// </summary>
        private void PenMenuHideOnCloseClick(object sender, RoutedEventArgs e)
        {
            if (mPenMenuWindow != null)
            {
                mPenMenuWindow.CloseAllFlyouts();
                HidePenMenuWindow(true);

                com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations.Metrics.DeviceMode currDeviceMode =
                    com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations.Metrics.GetCurrentDeviceMode();

                com.evritra.utilities.writeit.metrics.WRITEitMetricsManager.Instance.LogObjectClick(
                            com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations.Metrics.ObjectName.PenMenu.ToString(), currDeviceMode);
            }
        }

        /// <summary>
        /// Copies the ink colour and the thickness of the active pen mode from the menu. It then
        /// applies StrokeThickness as both brush height and width, so with an ink thickness of 4
        /// the brush becomes about 2.83 by 2.83.
        /// </summary>
        private void penmenu_InkChange(object sender, RoutedEventArgs e)
        {
            if (mPenMenuWindow != null)
            {
                this.Canvas.DefaultDrawingAttributes.Color = mPenMenuWindow.InkColor;

                if (com.evritra.penmenu.PenMenu.PEN_MODE.HIGHLIGHT == mPenMenuWindow.PenMode)
                {
                    this.StrokeThickness = mPenMenuWindow.HighlighterThickness;
                }
                else
                {
                    this.StrokeThickness = mPenMenuWindow.InkThickness;
                }
            }
            this.Canvas.DefaultDrawingAttributes.Height = this.StrokeThickness;
            this.Canvas.DefaultDrawingAttributes.Width = this.StrokeThickness;
        }

        /// <summary>
        /// Targets y = 50 + 40 = 90 and x = work-area left + 40, each raised to the menu's current
        /// position. For example, with the work area starting at 0 and the menu at (300, 60), it
        /// moves to (300, 90).
        /// </summary>
        private void ShowPenMenuOnShowOnionSkin()
        {
            double yMargin = GetOnionSkinWindowHeight() + 40;
            double startingYCoord = yMargin, startingXCoord = SystemParameters.WorkArea.Left + 40;
            startingXCoord = Math.Max(startingXCoord, mPenMenuWindow.Left);
            startingYCoord = Math.Max(startingYCoord, mPenMenuWindow.Top);
            ShowPenMenuWindow(startingXCoord, startingYCoord);
        }

        private double GetOnionSkinWindowHeight()
        {
            double heightOfBar = 50;

            return heightOfBar; 
        }

        private void ShowPenMenuWindow(bool userOpenedPenMenu = false)
        {
            if (mPenMenuWindow != null)
            {
                mPenMenuWindow.Show(userOpenedPenMenu);
            }
        }
        /// <summary>
        /// Does nothing while the toolbar is fullscreen. Otherwise it places and shows the menu,
        /// then pulls it back on screen if needed.
        /// </summary>
        private void ShowPenMenuWindow(double xCoordinate, double yCoordinate, bool userOpenedPenMenu = false)
        {
            if (mPenMenuWindow != null)
            {
                if (mOnionSkinWindow != null && mOnionSkinWindow.IsFullscreen == true)
                {
                    return;
                }

                mPenMenuWindow.Left = xCoordinate;
                mPenMenuWindow.Top = yCoordinate;

                mPenMenuWindow.Show(userOpenedPenMenu);

                MovePenMenuWindowIfOffscreen(xCoordinate, yCoordinate);
            }
        }

        /// <summary>
        /// Writes new coordinates only if either adjustment changed them, then calls UpdateLayout
        /// on the menu.
        /// </summary>
        private void MovePenMenuWindowIfOffscreen(double xCoordinate, double yCoordinate)
        {
            if (mPenMenuWindow != null)
            {
                double newXCoordinate = AdjustPenMenuLeftForApplicationWindow(xCoordinate);
                double newYCoordinate = AdjustPenMenuTopForApplicationWindow(yCoordinate);

                if (newXCoordinate != xCoordinate || newYCoordinate != yCoordinate)
                {
                    mPenMenuWindow.Left = newXCoordinate;
                    mPenMenuWindow.Top = newYCoordinate;
                }

                mPenMenuWindow.UpdateLayout();
            }
        }
        private void HidePenMenuWindow(bool userClosedPenMenu = false)
        {
            if (mPenMenuWindow != null && mPenMenuWindow.IsVisible)
            {
                mPenMenuWindow.Hide(userClosedPenMenu);
            }
        }

        /// <summary>
        /// Pulls the menu up if its bottom passes the primary screen height measured from the
        /// work-area top. If that puts it above the top, it moves below the onion skin (at least
        /// 40).
        /// </summary>
        private double AdjustPenMenuTopForApplicationWindow(double yCoordinate)
        {
            double newYCoordinate = yCoordinate;

            double topOfDisplay = SystemParameters.WorkArea.Top;
            double penMenuHeight = mPenMenuWindow.Height;
            double bottomOfDisplay = topOfDisplay + SystemParameters.PrimaryScreenHeight;
            // For example, with the work-area top at 0, a primary screen height of 1080, y = 1000
            // and a menu height of 200, the overflow is 120 and y becomes 880.
            double diff = newYCoordinate + penMenuHeight - bottomOfDisplay;

            if (diff > 0)
            {
                newYCoordinate = newYCoordinate - diff;
            }

            double onionSkinWindowsHeight = 0;
            if (mOnionSkinWindow != null)
            {
                onionSkinWindowsHeight = mOnionSkinWindow.ActualHeight;
            }

            // The fallback position keeps the menu at least 40 below the work-area top, even when
            // the toolbar is missing or shorter.
            onionSkinWindowsHeight = Math.Max(40, onionSkinWindowsHeight);

            if (newYCoordinate < topOfDisplay)
            {
                newYCoordinate = topOfDisplay + onionSkinWindowsHeight;
            }

            return newYCoordinate;
        }
        /// <summary>
        /// A left edge past the work-area left is clamped first, and only otherwise is a right
        /// overflow pulled back. For example, with the left at 0, a width of 1920, x = 1800 and a
        /// menu width of 300, the overflow is 180 and x becomes 1620.
        /// </summary>
        private double AdjustPenMenuLeftForApplicationWindow(double xCoordinate)
        {
            double leftOfDisplay = SystemParameters.WorkArea.Left;
            double rightOfDisplay = leftOfDisplay + SystemParameters.PrimaryScreenWidth;
            double penMenuWidth = mPenMenuWindow.Width;
            double diff = xCoordinate + penMenuWidth - rightOfDisplay;

            if (xCoordinate < leftOfDisplay)
            {
                xCoordinate = leftOfDisplay;
            }
            else if (diff > 0)
            {
                xCoordinate = xCoordinate - diff;
            }

            return xCoordinate;
        }

        #endregion
    }
}
