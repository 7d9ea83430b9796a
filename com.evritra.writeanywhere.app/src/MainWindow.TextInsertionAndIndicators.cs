/*
 * Turns the handwriting on the page into output for the foreground application and manages the
 * on-screen writeable-area indicators. InsertRecognizedText splits the page nodes into strokes and
 * text lines, builds the recognized string in textStr and, when sending is on, passes it to
 * outputResult. For ink inserts it first puts a bitmap of the strokes on the clipboard. It always
 * finishes with resetAll. The indicator methods share _writeableCanvasIndicators, _currentState
 * and _indicatorsVisible, redraw only indicators whose state changes, and may close the on-screen
 * keyboard depending on the RebuildAction they receive. DestroyTheCanvasAndInkIfWindowChanges
 * compares the foreground window with the stored handle and rectangle and tears down the
 * indicators and page when they differ.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Forms;
using Point = System.Windows.Point;
using com.evritra.rallazo.pil.controller_engine;
using com.evritra.rallazo.pil.gesture;
using com.evritra.rallazo.pil.nodes;
using com.evritra.utilities;
using com.evritra.utilities.writeit.metrics;
using ConstantsAndEnumerations = com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations;
using com.evritra.writeanywhere.Core;
using com.evritra.writeanywhere.view;
using Utility = com.evritra.utilities.Utility;

namespace com.evritra.writeanywhere.app
{
    public partial class MainWindow : Window, PageUpdateObserver
    {

        private static IntPtr _mouseHookID = IntPtr.Zero;

        /// <summary>
        /// Static and created when the type is initialised, so every MainWindow instance shares one
        /// tray icon.
        /// </summary>
        static NotifyIcon TrayIcon = new NotifyIcon();

        static DispatcherTimer wpfStylusRestartTimer = null;

        static Guid GUID_MONITOR_POWER_ON = new Guid(0x02731015, 0x4510, 0x4526, 0x99, 0xe6, 0xe5, 0xa1, 0x7e, 0xbd, 0x1a, 0xea);

        /// <summary>
        /// RelativeOrAbsolute lets these relative resource paths be built without a base URI.
        /// </summary>
        public static Uri uriFingerModeStyle = new Uri("Resources/Styles/FingerModeStyle.xaml", UriKind.RelativeOrAbsolute);
        public static Uri uriPenModeStyle = new Uri("Resources/Styles/PenModeStyle.xaml", UriKind.RelativeOrAbsolute);

        /// <summary>
        /// Nested and private, so only MainWindow code can throw or catch this type by name.
        /// </summary>
        private class RerouteLogicException : Exception
        {
            public RerouteLogicException()
            {
            }

            public RerouteLogicException(string message) : base(message)
            {
            }

            public RerouteLogicException(string message, Exception inner) : base(message, inner)
            {
            }
        }

        /// <summary>
        /// Builds the settings window and routes its events to MainWindow handlers. Pointer enter
        /// and leave reuse the OCR bubble's handlers.
        /// </summary>
        private async void InitSettingsAsync()
        {
            mSettingsWindow = new SettingsWindowMenu();

            //Settings only, do not apply styles on this window
            // Settings changes, the WRITEit toggle and onboarding reach MainWindow through the
            // SettingsContainer's callbacks (CreateNewSettingsWindow), so their events stay unwired here.
            this.mSettingsWindow.PointerEnter += ocrBubble_PointerEnter;
            this.mSettingsWindow.PointerLeave += ocrBubble_PointerLeave;

            this.mSettingsWindow.OnCloseButtonClick += this.OnSettingsCloseButtonClick;
            this.mSettingsWindow.OnSettingsDeactivated += this.SettingsDeactivated;
            this.mSettingsWindow.TutorialLanuch += this.SettingsTutorialLanuch;
            this.mSettingsWindow.OnSettingsLostFocus += this.SettingsWindowLostFocus;
            this.mSettingsWindow.SaveLocationClicked += this.SaveLocation_OnionSkin_Click;
            this.mSettingsWindow.RestoredDefaultSettings += this.SettingsRestored;
            this.mSettingsWindow.OnOptionCompleted += this.OnSettingsOptionCompleted;
            // Setting Owner ties the settings window to this window's lifetime and keeps it above
            // it in WPF.
            this.mSettingsWindow.Owner = Window.GetWindow(this);
            // Seeded from stored settings so the settings UI opens showing the current save
            // location.
            this.mSettingsWindow.CurrentSaveLocation = OnionSkinWindow.GetSaveLocationFromSettings();

            if (mSettingsWindow.IsVisible)
            {
                mSettingsWindow.HideSettings(false);
            }
        }

        /// <summary>
        /// Exceptions are logged and swallowed. The finally block runs resetAll on every path,
        /// including the early return when the page has no strokes and the path where sending is
        /// off.
        /// </summary>
        private async Task InsertRecognizedText(int numWords, ConstantsAndEnumerations.Metrics.InsertType insertReason, ConstantsAndEnumerations.Metrics.InsertTextType finalChar)
        {
            DesktopLogger.WriteLine("\tmSendText flag is " + mSendText + " and reason is " + insertReason);

            if (m_inkCanvas != null)
            {
                // The canvas stays visible only when the edit bubble was just destroyed. Otherwise
                // it is hidden while text is inserted.
                if (_editBubbleJustDestroyed)
                {
                    m_inkCanvas.Visibility = Visibility.Visible;
                }
                else
                {
                    m_inkCanvas.Visibility = Visibility.Hidden;
                }
            }

            try
            {
                // Stopping the auto-conversion timer first keeps it from firing while this
                // insertion is in progress.
                if (enableStrokeAutoConversion)
                {
                    TimerManager.StopTimer(finalTextConvertTimer);
                }

                List<Node> allNodes = m_pageController.GetAllNodes();
                List<StrokeNode> strokeNodes = new List<StrokeNode>();
                List<TextLine> textLines = new List<TextLine>();

                // Only StrokeNode and TextLine nodes are collected. Any other node type is ignored
                // in both lists.
                foreach (Node node in allNodes)
                {
                    if (node is StrokeNode)
                    {
                        strokeNodes.Add((StrokeNode)node);
                    }
                    else if (node is TextLine)
                    {
                        textLines.Add((TextLine)node);
                    }
                }

                DesktopLogger.WriteLine("strokeNodescollection has " + strokeNodes.Count + " items.");

                // With no strokes, nothing is recognized or sent. The return still passes through
                // finally, so the page is reset.
                if (strokeNodes.Count == 0)
                {
                    DesktopLogger.WriteLine("Calling resetAll() from PushOCRWordToTypeset");
                    if (_editBubbleJustDestroyed)
                    {
                        SIndicatorSingleVisible(RebuildAction.Unknown);
                    }
                    return;
                }

                // Line results are joined with no separator and null or empty ones are skipped.
                // For example, lines giving "hello" and "world" produce "helloworld".
                if (textLines.Count > 1)
                {
                    StringBuilder builder = new StringBuilder();
                    foreach (TextLine line in textLines)
                    {
                        string lineText = GetRecognitionResult(line.GetChildren());
                        if (!string.IsNullOrEmpty(lineText))
                        {
                            builder.Append(lineText);
                        }
                    }
                    textStr = builder.ToString();
                }
                else
                {
                    // With zero or one text line, the whole node list, including strokes, is
                    // recognized in one call.
                    textStr = GetRecognitionResult(m_pageController.GetAllNodes());
                }

                DesktopLogger.WriteLine("new TEXT recognized: " + textStr);

                // When mSendText is false, the text is only recognized and logged. No output,
                // metrics or indicator change happens before the reset.
                if (mSendText)
                {
                    if (insertReason == ConstantsAndEnumerations.Metrics.InsertType.Ink)
                    {
                        Size inkSize = ClipboardFormatter.GetInkStrokeBoundingRegion(strokeNodes);
                        IntPtr tutorialWindow = Native.FindWindow(null, "TutorialWindow");
                        IntPtr wParam = IntPtr.Zero;
                        // The ink width is cast to int, which truncates: 120.7 is sent as 120.
                        IntPtr lParam = new IntPtr((int)inkSize.Width);
                        if (tutorialWindow != IntPtr.Zero)
                        {
                            Native.SendMessage(tutorialWindow, 1098, wParam, lParam);
                        }

                        if (inkSize.Width > 0 && inkSize.Height > 0)
                        {
                            // Pixel size comes from Convert.ToInt32, which rounds half to even, so
                            // 120.5 gives 120. The DPI is the system DPI divided by the scale
                            // factor: 144 / 1.5 gives 96.
                            RenderTargetBitmap bitmap = new RenderTargetBitmap(
                                Convert.ToInt32(inkSize.Width),
                                Convert.ToInt32(inkSize.Height),
                                ScalingHelper.getInstance().SystemXDPI / ScalingHelper.getInstance().SystemWideDPIScaleFactor,
                                ScalingHelper.getInstance().SystemYDPI / ScalingHelper.getInstance().SystemWideDPIScaleFactor,
                                PixelFormats.Pbgra32);

                            // Only children whose exact type is WAVisualHost are drawn, not
                            // subclasses. Each is laid out to inkSize and painted through a
                            // VisualBrush at the origin, so all of them stack on the same bitmap.
                            foreach (UIElement child in m_inkCanvas.Children)
                            {
                                if (child.GetType() == typeof(WAVisualHost))
                                {
                                    child.Measure(inkSize);
                                    child.Arrange(new Rect(inkSize));
                                    DrawingVisual visual = new DrawingVisual();
                                    using (DrawingContext context = visual.RenderOpen())
                                    {
                                        VisualBrush brush = new VisualBrush(child);
                                        context.DrawRectangle(brush, null, new Rect(new Point(), inkSize));
                                    }
                                    bitmap.Render(visual);
                                }
                            }

                            // The user's clipboard is kept and put back after the paste, as for pasted text.
                            saveClipboardData();
                            ClipboardFormatter.CopyImageToClipboard(bitmap);
                        }
                        else
                        {
                            // A zero or negative size skips outputResult. The catch logs the
                            // exception and the page is still reset.
                            throw new Exception("size must be non-null and > 0.0 to render ink strokes!");
                        }
                    }

                    DesktopLogger.WriteLine("calling output result.");
                    // For ink inserts, the image is already on the clipboard when outputResult
                    // runs. The saved clipboard is put back only for Ink, matching
                    // saveClipboardData above.
                    outputResult(insertReason, finalChar);
                    if (insertReason == ConstantsAndEnumerations.Metrics.InsertType.Ink)
                        resetClipboardData();
                    LogMetrics_InsertInkStrokes(insertReason, numWords, BubbleStatus);
                    // Indicators are rebuilt only after a successful send. On an exception, only
                    // resetAll runs.
                    SIndicatorSingleVisible(RebuildAction.Unknown);
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Exception from within PushOCRWordToTypeset: ", ex);
            }
            finally
            {
                DesktopLogger.WriteLine("Calling resetAll() from PushOCRWordToTypeset after sending converted text");
                resetAll();
            }
        }

        /// <summary>
        /// Marks indicators for removal in a first pass, then replaces each marked slot in place
        /// with an empty indicator. The list length and positions never change.
        /// </summary>
        private async Task ReplaceOverlappingIndicators(List<WriteableIndicator> writeableCanvasIndicators)
        {
            int replaceIndex = -1;
            int count = writeableCanvasIndicators.Count;
            List<int> indicesToReplace = new List<int>();
            int index = 0;

            foreach (WriteableIndicator indicator in writeableCanvasIndicators)
            {
                Rect rect = indicator.Rectangle;
                // Indicators with a negative left or top, or with no area, are never compared. For
                // example, a rect at (10, -5) sized 100x40 is skipped.
                if (rect.Left < 0 || rect.Top < 0 || rect.Height <= 0 || rect.Width <= 0)
                {
                    index++;
                }
                else if (indicesToReplace.Contains(index))
                {
                    index++;
                }
                else
                {
                    replaceIndex = WriteableIndicator.IndexOfIndicatorToBeReplaced(indicator, writeableCanvasIndicators, ref indicesToReplace);
                    // A return of -99 marks the current indicator itself for replacement.
                    if (replaceIndex == -99)
                    {
                        indicesToReplace.Add(index);
                        replaceIndex = -1;
                    }
                    else if (replaceIndex >= 0 && replaceIndex < count && replaceIndex != index)
                    {
                        indicesToReplace.Add(replaceIndex);
                        replaceIndex = -1;
                    }
                    index++;
                }
            }

            foreach (int indexToReplace in indicesToReplace)
            {
                if (indexToReplace >= 0 && indexToReplace < count)
                {
                    // The old indicator is destroyed before its slot is overwritten. The zero-size
                    // replacement fails the area check above, so a later call skips it.
                    WriteableIndicator emptyIndicator = new WriteableIndicator(this.CanvasHolder, new Rect(0, 0, 0, 0), "");
                    writeableCanvasIndicators[indexToReplace].Destroy();
                    writeableCanvasIndicators[indexToReplace] = emptyIndicator;
                }
            }
        }

        /// <summary>
        /// Acts only when the utility reports the foreground rectangle differs from the stored one.
        /// A different window that passes that check unchanged triggers nothing.
        /// </summary>
        private async void DestroyTheCanvasAndInkIfWindowChanges()
        {
            try
            {
                Rect foregroundRect = Native.GetForegroundWindowRect();
                IntPtr foregroundWindow = Native.GetForegroundWindow();
                bool sizedDifferently = Utility.RectangleUtility.TheseRectanglesAreSizedDifferently(foregroundRect, lastForegroundWindowRect);
                if (sizedDifferently)
                {
                    HideAndDestroyCurrentIndicator("DestroyTheCanvasAndInkIfWindowChanges");
                    DestroyAllIndicators();
                    // The page is fully reset only when a different window is now in front, not
                    // when the same window was merely resized. The writing is released first, so
                    // that its words are typed (unless an insertion turned auto-push off).
                    if (foregroundWindow != foregroundWindowPtr)
                    {
                        if (m_pageController != null && !isOnionSkinEnabled())
                            m_pageController.releaseCurrentPageState();
                        ResetAndHideAll("DestroyTheCanvasAndInkIfWindowChanges", false);
                    }
                    // The handle is read again here rather than reusing foregroundWindow from
                    // before the teardown.
                    foregroundWindowPtr = Native.GetForegroundWindow();
                    this.UpdateLayout();
                    // Storing the rectangle last makes it the baseline for the next comparison. If
                    // an earlier step throws, the old handle and rectangle are kept.
                    lastForegroundWindowRect = foregroundRect;
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Focus Change Timer Tick: ", ex);
            }
        }

        /// <summary>
        /// Sets the shared state to Aware and redraws only indicators not already in it.
        /// _indicatorsVisible becomes false even when the list is null or empty.
        /// </summary>
        private async void SetIndicatorsAware()
        {
            if (_writeableCanvasIndicators != null && _writeableCanvasIndicators.Count > 0)
            {
                _currentState = WriteableIndicator.IndicatorState.Aware;
                foreach (WriteableIndicator indicator in _writeableCanvasIndicators)
                {
                    if (indicator.State != _currentState)
                    {
                        indicator.State = _currentState;
                        indicator.DrawIndicatorRectangle();
                    }
                }
            }
            _indicatorsVisible = false;
        }

        private async void SetIndicatorsInactiveVisible(RebuildAction rebuildAction)
        {
            bool stateChanged = false;
            // Nothing changes while the edit bubble or the About window is shown. _currentState is
            // updated only if some indicator actually changes.
            if (!_isEditBubbleVisible && !IsAboutWindowShown() && _writeableCanvasIndicators != null && _writeableCanvasIndicators.Count > 0)
            {
                foreach (WriteableIndicator indicator in _writeableCanvasIndicators)
                {
                    if (indicator.State != WriteableIndicator.IndicatorState.InactiveVisible)
                    {
                        stateChanged = true;
                        indicator.State = WriteableIndicator.IndicatorState.InactiveVisible;
                        _currentState = WriteableIndicator.IndicatorState.InactiveVisible;
                        indicator.DrawIndicatorRectangle();
                        _indicatorsVisible = true;
                    }
                }
            }

            // The keyboard is closed when the state changed or focus moved, unless the action is
            // one of the four listed or IsThisAKillOskState rejects it. For example, FocusChange
            // with no state change still closes it if that check passes.
            if (stateChanged || RebuildAction.FocusChange == rebuildAction)
            {
                if (RebuildAction.LocationMove != rebuildAction && RebuildAction.OSKisShowing != rebuildAction && RebuildAction.OSKJumpiness != rebuildAction && RebuildAction.TouchDown != rebuildAction && IsThisAKillOskState(rebuildAction))
                {
                    StopAndCloseOSKInAnyCase(Utility.RectangleUtility.IsAValidRect(_oskRect));
                }
            }
        }

        private async void SetIndicatorsActiveVisible(RebuildAction rebuildAction)
        {
            bool stateChanged = false;
            // Unlike the inactive case, this also runs when the edit bubble is still flagged
            // visible but was just destroyed.
            if (!_isEditBubbleVisible || _editBubbleJustDestroyed)
            {
                if (!IsAboutWindowShown())
                {
                    if (_writeableCanvasIndicators != null && _writeableCanvasIndicators.Count > 0)
                    {
                        foreach (WriteableIndicator indicator in _writeableCanvasIndicators)
                        {
                            // stateChanged is set for every indicator, even those already active,
                            // so any non-empty list makes the keyboard check below run.
                            stateChanged = true;
                            if (indicator.State != WriteableIndicator.IndicatorState.ActiveVisible)
                            {
                                indicator.State = WriteableIndicator.IndicatorState.ActiveVisible;
                                _currentState = WriteableIndicator.IndicatorState.ActiveVisible;
                                indicator.DrawIndicatorRectangle();
                                _indicatorsVisible = true;
                            }
                        }
                    }

                    // The last active indicator is handled separately because it need not be in
                    // _writeableCanvasIndicators.
                    if (_lastActiveWriteableIndicator != null)
                    {
                        if (_lastActiveWriteableIndicator.State != WriteableIndicator.IndicatorState.ActiveVisible)
                        {
                            stateChanged = true;
                            _lastActiveWriteableIndicator.State = WriteableIndicator.IndicatorState.ActiveVisible;
                            _currentState = WriteableIndicator.IndicatorState.ActiveVisible;
                            _lastActiveWriteableIndicator.DrawIndicatorRectangle();
                            _indicatorsVisible = true;
                        }
                        // The OCR bubble refreshes whenever a last active indicator exists and the
                        // page has content, whether or not its state changed.
                        if (!m_pageController.IsPageEmpty())
                        {
                            UpdateOCRBubble();
                        }
                    }
                }
            }

            if (stateChanged || RebuildAction.FocusChange == rebuildAction)
            {
                if (RebuildAction.LocationMove != rebuildAction && RebuildAction.OSKisShowing != rebuildAction && RebuildAction.OSKJumpiness != rebuildAction && RebuildAction.TouchDown != rebuildAction && IsThisAKillOskState(rebuildAction))
                {
                    StopAndCloseOSKInAnyCase(Utility.RectangleUtility.IsAValidRect(_oskRect));
                }
            }
        }

        /// <summary>
        /// Sends a Space command through the OCR bubble handler before clearing the recognition
        /// flag and resetting the drawing mode.
        /// </summary>
        private void CleanupRebuildUserMessage()
        {
            this.ocrBubble_TextCommand(ConstantsAndEnumerations.Metrics.InsertTextType.Space);
            this.m_isDrawing_recognitionInProgress = false;
            this.ResetDrawingMode();
        }

        /// <summary>
        /// After rotation, the pen menu is always shown again. The settings window is re-shown only
        /// if it was already visible, so a hidden one stays hidden.
        /// </summary>
        private void RefreshMenusOnRotateScreen()
        {
            this.ShowPenMenuOnRotateScreen();
            if(this.mSettingsWindow != null && this.mSettingsWindow.IsVisible)
            {
                this.ShowSettingWindows(false);
            }
        }
    }
}
