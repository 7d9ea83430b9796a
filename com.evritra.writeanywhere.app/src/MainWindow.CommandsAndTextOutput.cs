/*
 * Turns recognized pen gestures and handwriting results into input for the window the user is
 * writing into. HandleCommand takes a gesture packet, reports its strokes as removed to the ink
 * canvas, and then does one of two things: when the page has no ink, or for return or tab over
 * ink, it carries out the gesture itself with simulated mouse and key actions; otherwise it hands
 * the packet to the page controller. Recognized text reaches the target through
 * PushOCRWordToTypeset, outputResult and sendText, and the convert timer pushes words
 * automatically when stroke conversion is on. Fields such as mSendText, textStr, mCurrentGesture
 * and _targetWindow carry state between these steps, and mSendText decides whether recognized text
 * is typed at all.
 */
using com.evritra.OCRPreviewControl;
using com.evritra.rallazo.pil.controller_engine;
using com.evritra.rallazo.pil.gesture;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using com.evritra.utilities;
using com.evritra.utilities.writeit.metrics;
using com.evritra.writeanywhere.Core;
using com.evritra.writeanywhere.view;
using DevComponents.WPF.Controls;
using Evritra.CertificateValidation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Text;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Shell;
using System.Windows.Threading;
using UIA;
using ConstantsAndEnumerations = com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations;
using Point = System.Windows.Point;

namespace com.evritra.writeanywhere.app
{
    public partial class MainWindow : Window, PageUpdateObserver
    {
        #region Command Handling
        /// <summary>
        /// Returns early on a null packet, a packet with no strokes, or a NONE gesture. Otherwise
        /// the strokes are always reported to the ink canvas before the gesture is acted on.
        /// </summary>
        private void HandleCommand(InkGesturePacket packet)
        {
            if (packet == null) return;

            List<StrokeNode> nodes = packet.StrokeCollection;
            if (nodes == null || nodes.Count <= 0) return;

            if (packet.GestureType == GestureType.NONE) return;

            // The strokes are copied into a List<Node> because a List<StrokeNode> cannot be passed
            // where a List<Node> is expected; C# generic lists are invariant.
            List<Node> nodeList = new List<Node>();
            foreach (StrokeNode n in nodes)
            {
                nodeList.Add(n);
            }

            if (m_inkCanvas != null)
            {
                m_inkCanvas.NodeRemoved(nodeList);
            }

            // Kept in a field so later steps can read the active gesture; the BIG_X case clears it
            // to NONE.
            mCurrentGesture = packet.GestureType;
            
            // Return and tab over ink come here even when the page holds ink. Their cases check
            // IsPageEmpty again to choose between converting the ink and sending a plain key.
            // Every other gesture on a non-empty page goes to the page controller instead.
            if (m_pageController.IsPageEmpty() || packet.GestureType == GestureType.RETURN_OVER_INK || packet.GestureType == GestureType.TAB_OVER_INK)
            {
                // This return sits before the try, so with onion skin enabled neither the switch
                // nor the finally cleanup runs.
                if (isOnionSkinEnabled()) return;

                // when page is empty, still deal with each command
                try
                {
                    DesktopLogger.WriteLine("new command recognized");
                    // Cleared so that no recognized text is typed by default. Only return or tab
                    // over ink sets it back to true here, and ConvertText sets it to true again
                    // when it finishes.
                    mSendText = false;
                    switch (mCurrentGesture)
                    {
                        case GestureType.STRIKETHROUGH_LEFT:
                        case GestureType.STRIKETHROUGH_RIGHT:
                            // A strike-through only acts on a single stroke. Its horizontal extent
                            // and the Y of its centre of gravity define the line along which
                            // Backspace is sent.
                            if (nodes.Count == 1)
                            {
                                BoundingRegion bdsHKDelete = nodes[0].GetBoundingRegion();
                                double avgyHKDelete = nodes[0].GetStroke().getCOG().Y;

                                if (GestureType.STRIKETHROUGH_RIGHT == mCurrentGesture)
                                {
                                    DesktopLogger.WriteLine("strikethrough to RIGHT found: bounds = " + bdsHKDelete + ", avgy = " + avgyHKDelete);
                                }
                                else
                                {
                                    DesktopLogger.WriteLine("strikethrough to LEFT found: bounds = " + bdsHKDelete + ", avgy = " + avgyHKDelete);
                                }

                                // A centre-of-gravity Y of exactly 0 is taken to mean no usable
                                // position, so nothing is sent and no metric is logged.
                                if (avgyHKDelete != 0)
                                {
                                    // The wait flag is set for browsers, Metro apps, universal
                                    // apps other than the Windows 10 mail app, WordPad, and the
                                    // ReachIt app. With no target window it stays false.
                                    bool isMouseTouchWaitTime = false;
                                    if (_targetWindow != null)
                                    {
                                        isMouseTouchWaitTime = _targetWindow.IsBrowser ||
                                            _targetWindow.IsMetroApp || (_targetWindow.IsUniversalApp && !_targetWindow.IsWin10MailApp) ||
                                            _targetWindow.IsWordpad || _targetWindow.IsReachItApp;
                                    }
                                    // Sends Backspace across the span from the stroke's left edge
                                    // to its right edge, at the stroke's average height.
                                    MouseTouchHelper.sendTextToMouseRect(bdsHKDelete.getLeft(), bdsHKDelete.getRight(), avgyHKDelete, Keys.Back,
                                        isMouseTouchWaitTime);
                                    LogMetrics_InsertGesture(ConstantsAndEnumerations.Metrics.GestureType.Hk_Delete);
                                }
                            }
                            break;

                        case GestureType.LASSO:
                            // A lasso acts only outside drawing mode, with exactly one stroke, and
                            // only while no edit bubble is visible.
                            if (!m_isDrawing && (nodes.Count == 1 && !_isEditBubbleVisible))
                            {
                                DesktopLogger.WriteLine("lasso found");
                                BoundingRegion BdsHKCopy = nodes[0].GetBoundingRegion();
                                double leftx = BdsHKCopy.getLeft();
                                double rightx = BdsHKCopy.getRight();
                                // Vertical midpoint of the lasso box. For example, top 100 and
                                // bottom 140 give 100 + (140 - 100) / 2 = 120.
                                double avgyHKCopy = BdsHKCopy.getTop() + (BdsHKCopy.getBottom() - BdsHKCopy.getTop()) / 2;

                                // The bubble is set up before the selection is made. Setting
                                // isNeedToBuildEditBubble stops the finally block from resetting
                                // the OCR and edit bubbles.
                                SetupEditBubble(BdsHKCopy, mCurrentGesture);
                                isNeedToBuildEditBubble = true;

                                bool isMouseTouchWaitTime = false;
                                if (_targetWindow != null)
                                {
                                    isMouseTouchWaitTime = _targetWindow.IsBrowser ||
                                        _targetWindow.IsMetroApp || (_targetWindow.IsUniversalApp && !_targetWindow.IsWin10MailApp) ||
                                        _targetWindow.IsWordpad || _targetWindow.IsReachItApp;

                                }
                                MouseTouchHelper.Select(leftx, rightx, avgyHKCopy, isMouseTouchWaitTime);
                                LogMetrics_InsertGesture(ConstantsAndEnumerations.Metrics.GestureType.Hk_Copy);
                            }
                            break;

                        // Big X deletes everything in the target. The character passed to
                        // DeleteAll depends on the language and, for some languages, on whether
                        // the active app is Notepad or WordPad.
                        case GestureType.BIG_X:
                            DesktopLogger.WriteLine("big X found");
                            // The switch has already chosen this case, so clearing the field only
                            // affects code that reads mCurrentGesture later.
                            mCurrentGesture = GestureType.NONE;
                            // check if we need to handle the delete all differently
                            if (InitWASettings.IsCurrentLanguageSpanish())
                            {
                                // special handling, since spanish uses an 'e' in the acronym instead of English 'a'
                                if (IsActiveAppNotepadOrWordpad())
                                {
                                    ActionControl.DeleteAll('e');
                                }
                                else
                                {
                                    ActionControl.DeleteAll('a');
                                }
                            }
                            else if (InitWASettings.IsCurrentLanguagePortuguese_Portugal())
                            {
                                // special handling, since portuguese/Portugal uses an 't' in the acronym instead of English 'a'
                                if (IsActiveAppNotepadOrWordpad())
                                {
                                    ActionControl.DeleteAll('t');
                                }
                                else
                                {
                                    ActionControl.DeleteAll('a');
                                }
                            }
                            else if (InitWASettings.IsCurrentLanguagePortuguese_Brazil())
                            {
                                // special handling, since brazilian/portugal uses an 't' in the acronym instead of English 'a'
                                if (IsActiveAppWordpad())
                                {
                                    // Unlike the two branches above, Brazilian Portuguese checks
                                    // only WordPad, so Notepad falls through to 'a'.
                                    ActionControl.DeleteAll('t');
                                }
                                else
                                {
                                    ActionControl.DeleteAll('a');
                                }
                            }
                            else
                            {
                                // Other languages pass a flag instead of a character. It is true
                                // only when the language uses the special copy-paste handling and
                                // the target is an Office text box or WordPad.
                                ActionControl.DeleteAll(InitWASettings.DoesLanguageUseSpecialCopyPaste() && (_targetWindow != null && (_targetWindow.IsOfficeTextbox || _targetWindow.IsWordpad)));
                            }

                            LogMetrics_InsertGesture(ConstantsAndEnumerations.Metrics.GestureType.BigX);
                            break;

                        case GestureType.RETURN_OVER_INK:
                            if (!m_pageController.IsPageEmpty())
                            {
                                DesktopLogger.WriteLine("return found over ink");
                                mSendText = true;
                                _textCommandIsGesture = true;

                                // In drawing mode the ink is inserted as an image and Enter
                                // follows at once. Otherwise the recognized text is sent with
                                // EnterOverInk, and sendText then appends Enter after the text.
                                if (m_isDrawing)
                                {
                                    ocrBubble_ImageCommand(ConstantsAndEnumerations.Metrics.InsertTextType.TryAlignTextToInkExactWithWhitespace);
                                    ActionControl.SendEnter();
                                }
                                else
                                {
                                    ocrBubble_TextCommand(ConstantsAndEnumerations.Metrics.InsertTextType.EnterOverInk);
                                }
                            }
                            else
                            {
                                // With an empty page a return gesture is just an Enter key press.
                                DesktopLogger.WriteLine("return found");
                                ActionControl.SendEnter();
                                LogMetrics_InsertGesture(ConstantsAndEnumerations.Metrics.GestureType.Return);
                            }
                            break;

                        case GestureType.STROKE_INSERT:
                            if (!m_isDrawing && (nodes.Count == 1 && !_isEditBubbleVisible))
                            {
                                DesktopLogger.WriteLine("Chevron down found");
                                BoundingRegion insertPoints = nodes[0].GetBoundingRegion();
                                // Bottom centre of the chevron's box. For example, left 200, right
                                // 260 and bottom 310 give a click at (230, 310).
                                double avgxInsertPtBtmCenter = insertPoints.getLeft() + (insertPoints.getRight() - insertPoints.getLeft()) / 2;
                                double avgyInsertPtBtmCenter = insertPoints.getBottom();

                                // A zero coordinate on either axis is treated as unset, so no
                                // bubble, click or metric follows.
                                if (avgxInsertPtBtmCenter != 0 && avgyInsertPtBtmCenter != 0)
                                {
                                    SetupEditBubble(insertPoints, mCurrentGesture);
                                    isNeedToBuildEditBubble = true;
                                    // Clicks at the chevron's point with the coordinates converted
                                    // to integers. The bubble was set up just before.
                                    MouseTouchHelper.simulateMouseLeftClick(Util.intConvert(avgxInsertPtBtmCenter), Util.intConvert(avgyInsertPtBtmCenter));
                                    LogMetrics_InsertGesture(ConstantsAndEnumerations.Metrics.GestureType.Hk_Insert);
                                }
                            }
                            break;

                        case GestureType.STROKE_INSERT_MODIFIER:
                            if (!m_isDrawing && (nodes.Count == 1 && !_isEditBubbleVisible))
                            {
                                DesktopLogger.WriteLine("Chevron up found");
                                BoundingRegion insertPoints = nodes[0].GetBoundingRegion();
                                double avgxInsertPtTopCenter = insertPoints.getLeft() + (insertPoints.getRight() - insertPoints.getLeft()) / 2;
                                // The upward chevron uses the top centre of its box instead of the
                                // bottom centre; the rest matches STROKE_INSERT.
                                double avgyInsertPtTopCenter = insertPoints.getTop();

                                if (avgxInsertPtTopCenter != 0 && avgyInsertPtTopCenter != 0)
                                {
                                    SetupEditBubble(insertPoints, mCurrentGesture);
                                    isNeedToBuildEditBubble = true;

                                    MouseTouchHelper.simulateMouseLeftClick(Util.intConvert(avgxInsertPtTopCenter), Util.intConvert(avgyInsertPtTopCenter));
                                    LogMetrics_InsertGesture(ConstantsAndEnumerations.Metrics.GestureType.Hk_Insert);
                                }
                            }
                            break;

                        // Mirrors RETURN_OVER_INK. Over ink the text is sent with TabOverInk,
                        // which makes sendText press Tab after it; on an empty page only Tab is
                        // sent.
                        case GestureType.TAB_OVER_INK:
                            if (!m_pageController.IsPageEmpty())
                            {
                                DesktopLogger.WriteLine("Tab found over ink");
                                mSendText = true;
                                _textCommandIsGesture = true;

                                if (m_isDrawing)
                                {
                                    ocrBubble_ImageCommand(ConstantsAndEnumerations.Metrics.InsertTextType.TryAlignTextToInkExactWithWhitespace);
                                    ActionControl.SendTab();
                                }
                                else
                                {
                                    ocrBubble_TextCommand(ConstantsAndEnumerations.Metrics.InsertTextType.TabOverInk);
                                }
                            }
                            else
                            {
                                DesktopLogger.WriteLine("Tab found");
                                LogMetrics_InsertGesture(ConstantsAndEnumerations.Metrics.GestureType.Tab);
                                ActionControl.SendTab();
                            }
                            break;

                        case GestureType.VERTICAL_LINE:
                            // Unlike the lasso and chevron cases, this does not check for a
                            // visible edit bubble. The position comes from the stroke's insertion
                            // point, not from its bounding box.
                            if (!m_isDrawing && nodes.Count == 1)
                            {
                                DesktopLogger.WriteLine("vertical line found");
                                BoundingRegion bdsHKSpaceBar = nodes[0].GetBoundingRegion();
                                double avgxHKSpaceBar = nodes[0].GetStroke().getInsertionPoint().X;
                                double avgyHKSpaceBar = nodes[0].GetStroke().getInsertionPoint().Y;

                                if (avgxHKSpaceBar != 0 && avgyHKSpaceBar != 0)
                                {
                                    // Sends a Space at the insertion point. A zero X or Y skips
                                    // it, as with the other positional gestures.
                                    MouseTouchHelper.sendTextToMousePosition(Util.intConvert(avgxHKSpaceBar), Util.intConvert(avgyHKSpaceBar), Keys.Space);
                                    LogMetrics_InsertGesture(ConstantsAndEnumerations.Metrics.GestureType.SpaceBar);
                                }
                            }
                            break;

                        case GestureType.BACKSPACE:
                            // Backspace needs no position; it is sent to wherever input currently
                            // goes.
                            if (!m_isDrawing)
                            {
                                DesktopLogger.WriteLine("Backspace found");
                                ActionControl.SendBackspace();
                                LogMetrics_InsertGesture(ConstantsAndEnumerations.Metrics.GestureType.Backspace);
                            }
                            break;
                    }

                    DesktopLogger.WriteLine("Calling resetAll() from onNewCommandRecognized");
                    // After any handled gesture the ink canvas is hidden, unless an edit bubble is
                    // currently showing.
                    if (m_inkCanvas != null)
                    {
                        if (_editBubble == null || _editBubble.Visibility != Visibility.Visible)
                        {
                            m_inkCanvas.Visibility = Visibility.Hidden;
                        }
                    }

                }
                catch (Exception ex1)
                {
                    DesktopLogger.WriteLine("_OnNewCommandRecognized exception handler", ex1);
                }
                finally
                {
                    // Records whether a visible edit bubble existed before resetAll runs. The flag
                    // is set even when the switch threw.
                    if (_editBubble != null && _editBubble.Visibility == Visibility.Visible)
                        _editBubbleJustDestroyed = true;

                    // Runs on both success and exception, so every locally handled gesture ends
                    // with a reset.
                    resetAll();

                    // The bubbles are reset only if no edit bubble was requested and the page is
                    // still empty. Lasso and both chevrons set isNeedToBuildEditBubble, which
                    // keeps their new bubble.
                    if (!isNeedToBuildEditBubble && m_pageController.IsPageEmpty())
                    {
                        ResetOCRBubbleAndEditBubble("HandleCommand, finally");
                    }
                }
            }
            else // page is not empty
            {
                // Any gesture other than return or tab over ink on a page with ink is processed by
                // the page controller, not here.
                m_pageController.ProcessGesture(packet);
            }
        }
        #endregion

        #region Send Text (output recognition results)
        /// <summary>
        /// While an edit bubble is shown the tick does nothing. Otherwise it pushes every word in
        /// the OCR bubble as a stroke-triggered insertion when auto-conversion is on, updates hover
        /// statistics, and restarts the indicator hide timer if the indicator is idle after
        /// inactivity.
        /// </summary>
        private void textConvertTimer_Tick(object sender, EventArgs e)
        {
            // Read before the visibility check, so the count is taken at the time of the tick even
            // if it ends up unused.
            int wordcnt = ocrBubble.BubbleWordCount;
            bool editsIsVisible = _editBubble != null && _isEditBubbleVisible;
            if (!editsIsVisible)
            {

                if (enableStrokeAutoConversion)
                {
                    PushOCRWordToTypeset(wordcnt, ConstantsAndEnumerations.Metrics.InsertType.Stroke);
                }
                HoverLeaveStatsChange();

                if (mWriteableIndicatorCondition == WriteableIndicatorCondition.IdlePostInactivity)
                {
                    TimerManager.RefreshTimer(mIndicatorHideTimer);
                }
            }

        }

        /// <summary>
        /// Chooses the insertion path from the insert reason. Copy-paste goes through the local
        /// clipboard save, paste and restore. Stroke revives the onion skin if needed, marks the
        /// edit bubble hidden, disables auto-push and awaits the shared inserter. Any other reason
        /// calls the inserter without awaiting it.
        /// </summary>
        async void PushOCRWordToTypeset(int numWords, ConstantsAndEnumerations.Metrics.InsertType insertReason, ConstantsAndEnumerations.Metrics.InsertTextType finalChar = ConstantsAndEnumerations.Metrics.InsertTextType.TryAlignTextToInkExactWithWhitespace)
        {

            // If hased/handled by the shared TextInserter, note that we should NOT use
            // ClipboardFormatter.SaveClipboardData() here anymore, because the clipboard may have
            // formats besides the former: (<i>Unicode Text</i>, RichText and Html) which need restoring.
            if (insertReason == ConstantsAndEnumerations.Metrics.InsertType.CopyPaste)
            {
                // The order matters: the clipboard is saved before outputResult pastes and
                // restored afterwards, so the user's own clipboard content returns after the
                // paste.
                saveClipboardData();
                outputResult(insertReason, finalChar);
                resetClipboardData();
            }
            else if (insertReason == ConstantsAndEnumerations.Metrics.InsertType.Stroke)
            {
                if (this.isOnionSkinEnabled())
                {
                    this.Ressurect();
                }
                _isEditBubbleVisible = false;
                // Auto-push is turned off before the awaited insertion, so it stays off while the
                // words are inserted.
                this.m_pageController.disableAutoPush();
                await TextInsertionController.Instance.PushOCRWordToTypeset(ocrBubble, numWords, insertReason, finalChar);
            }
            else
            {
                // This call is not awaited, so the method returns without waiting for this
                // insertion to finish.
                TextInsertionController.Instance.PushOCRWordToTypeset(ocrBubble, numWords, insertReason, finalChar);
            }
        }

        /// <summary>
        /// Checks whether the clipboard holds Bitmap or Html data and passes both flags to
        /// ClipboardFormatter. ClipboardFormatter returns the saved data, which is stored in
        /// _clipboardFormatDictionary, and fills _clipboardFormats through the out parameter;
        /// resetClipboardData later reads both fields. Any exception is logged and not rethrown.
        /// </summary>
        private void saveClipboardData()
        {
            try
            {
                bool bitmapFormatPresent = System.Windows.Clipboard.GetDataObject().GetDataPresent(System.Windows.DataFormats.Bitmap);
                bool htmlFormatPresent = System.Windows.Clipboard.GetDataObject().GetDataPresent(System.Windows.DataFormats.Html);

                _clipboardFormatDictionary = ClipboardFormatter.GetClipboardData(out _clipboardFormats, bitmapFormatPresent , htmlFormatPresent);

                // When neither format is present the condition is only logged; the data captured
                // above is still kept.
                if (!htmlFormatPresent && !bitmapFormatPresent)
                {
                    DesktopLogger.WriteLine("Unhandled Clipboard Format: ", new Exception("This is an image, but does not contain Bitmap.  How to best handle?"));
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("saveClipboardData Failed: ", ex);
            }
        }

        // Note: Windows.Forms' Clipboard class removed, because it is not being accessed from the STA thread.
        // With Forms' Clipboard, an Exception like this is thrown from stack like this: UIAComWrapper.WinFormHooker.SetClipboardText() <-- Controller.ClearUI() <-- Controller.videoComplete() <-- Controller.reset() <-- Controller.Tick() <-- System.Windows.Threading.Dispatcher.Thread()
        // "Call was rejected by callee. (Exception from HRESULT: 0x80010001 (RPC_E_CALL_REJECTED))"
        private void resetClipboardData()
        {
            // Restores the saved clipboard only when both the data dictionary and the format list
            // are non-empty. The clipboard is cleared first so nothing from the paste is left
            // alongside the restored formats. The dictionary is passed by ref, so the callee may
            // replace the field.
            try
            {
                if (_clipboardFormatDictionary != null && _clipboardFormatDictionary.HasItems() &&
                    _clipboardFormats != null && _clipboardFormats.Count > 0)
                {
                    System.Windows.Clipboard.Clear();
                    ClipboardFormatter.SetClipboardData_ContainsImage(ref _clipboardFormatDictionary, _clipboardFormats);
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("resetClipboardData Failed: ", ex);
            }
        }

        // for hw engine enabled case
        private void ConvertText(List<InkWord> inkwordlist)
        {
            DesktopLogger.WriteLine("ConvertText() entry");
            DesktopLogger.WriteLine("\tinkwordlist has " + inkwordlist.Count + " items.");
            DesktopLogger.WriteLine("\tmSendText flag is " + mSendText);
            try
            {
                // Get the text.
                textStr = PILUtil.GetText(inkwordlist, _browserAddressBarHasFocus, _doubleSinglesList);

                DesktopLogger.WriteLine("new text recognized: '" + textStr + "'");

                if (textStr == null)
                {
                    DesktopLogger.WriteLine("textStr is null");
                }
                else if (mSendText)
                {
                    DesktopLogger.WriteLine("output result");
                    sendText(textStr, true, ConstantsAndEnumerations.Metrics.InsertTextType.TryAlignTextToInkExactWithWhitespace);
                }

                textStr = null;

                mSendText = true;
            }
            catch (Exception ex1)
            {
                DesktopLogger.WriteLine("From within NewText Recognized: ", ex1);
                resetAll();
            }
        }

        /// <summary>
        /// Keeps only the InkWord nodes and turns them into text with the same address-bar flag and
        /// double-singles list that ConvertText uses. Other node types are ignored, and the
        /// StringBuilder only ever holds that one result.
        /// </summary>
        private String GetRecognitionResult(List<Node> nodelist)
        {
            DesktopLogger.WriteLine("GetRecognitionResult() entry.");

            DesktopLogger.WriteLine("RecoLanguage is " + com.evritra.rallazo.pil.model.Settings.GetInstance().RecoLanguage);
            DesktopLogger.WriteLine("nodelist has " + nodelist.Count + " items");
            DesktopLogger.WriteLine("_browserAddressBarHasFocus is " + _browserAddressBarHasFocus);

            StringBuilder inkWordAsStringResult = new StringBuilder();

            List<InkWord> list = new List<InkWord>();
            foreach (Node node in nodelist)
            {
                if (node is InkWord)
                {
                    list.Add((InkWord)node);
                }
            }

            inkWordAsStringResult.Append(PILUtil.GetText(list, _browserAddressBarHasFocus, _doubleSinglesList));
            return inkWordAsStringResult.ToString();
        }

        /// <summary>
        /// Reads the active process's command line and looks for a fixed server-name argument.
        /// Contains is an ordinal, case-sensitive match, and a null or empty command line gives
        /// false.
        /// </summary>
        private bool IsMetroMailApp()
        {
            string commandLine = Native.GetCommandLineOfActiveProcess();

            if (string.IsNullOrEmpty(commandLine))
            {
                return false;
            }

            return commandLine.Contains(@"-ServerName:Microsoft.WindowsLive.Mail.wwa");
        }

        bool IsActiveAppNotepadOrWordpad()
        {
            return (IsActiveAppNotepad() || IsActiveAppWordpad());
        }

        /// <summary>
        /// Uses the target window's flag when one is known. Otherwise it takes the class name from
        /// the current automation element, or failing that from the foreground window handle. A
        /// lookup exception is logged and leaves the name null, which gives false. The match must
        /// be the whole class name, ignoring case, under the invariant culture.
        /// </summary>
        private bool IsActiveAppNotepad()
        {
            if (_targetWindow != null) return _targetWindow.IsNotepad;

            string className = null;
            try
            {
                if (com.evritra.writeanywhere.Core.WindowClassMgr.Instance.CurrentWindowAutomationElement != null &&
                    com.evritra.writeanywhere.Core.WindowClassMgr.Instance.CurrentWindowAutomationElement.ClassName != null)
                {
                    className = com.evritra.writeanywhere.Core.WindowClassMgr.Instance.CurrentWindowAutomationElement.ClassName;
                }
                else
                {
                    IntPtr hWnd = com.evritra.writeanywhere.Core.Native.GetForegroundWindow();

                    if (IntPtr.Zero != hWnd)
                    {
                        className = com.evritra.writeanywhere.Core.Native.GetWindowClassName(hWnd);
                    }
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("IsActiveAppNotepad Exception", ex);
            }

            if (className == null)
            {
                return false;
            }

            return (0 == String.Compare("Notepad", className, true, System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Same lookup as IsActiveAppNotepad, but the class name compared is "WordPadClass".
        /// </summary>
        private bool IsActiveAppWordpad()
        {
            if (_targetWindow != null) return _targetWindow.IsWordpad;
            
            string className = null;
            try
            {
                if (com.evritra.writeanywhere.Core.WindowClassMgr.Instance.CurrentWindowAutomationElement != null &&
                    com.evritra.writeanywhere.Core.WindowClassMgr.Instance.CurrentWindowAutomationElement.ClassName != null)
                {
                    className = com.evritra.writeanywhere.Core.WindowClassMgr.Instance.CurrentWindowAutomationElement.ClassName;
                }
                else
                {
                    IntPtr hWnd = com.evritra.writeanywhere.Core.Native.GetForegroundWindow();

                    if (IntPtr.Zero != hWnd)
                    {
                        className = com.evritra.writeanywhere.Core.Native.GetWindowClassName(hWnd);
                    }
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("IsActiveAppWordpad Exception", ex);
            }

            if (className == null)
            {
                return false;
            }

            return (0 == String.Compare("WordPadClass", className, true, System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Waits 10 ms before acting. Copy-paste and ink insertions paste whatever is on the
        /// clipboard. Any other insertion types textStr, but only when mSendText is set and textStr
        /// is not null; otherwise nothing is sent.
        /// </summary>
        private void outputResult(ConstantsAndEnumerations.Metrics.InsertType insertReason, ConstantsAndEnumerations.Metrics.InsertTextType finalChar)
        {
            Thread.Sleep(10);

            // Ink goes as the image InsertRecognizedText put on the clipboard.
            if (insertReason == ConstantsAndEnumerations.Metrics.InsertType.CopyPaste || insertReason == ConstantsAndEnumerations.Metrics.InsertType.Ink)
            {
                // The special-paste flag is built the same way as the one passed to DeleteAll for
                // Big X.
                ActionControl.SendPaste(InitWASettings.DoesLanguageUseSpecialCopyPaste() && (_targetWindow != null && (_targetWindow.IsOfficeTextbox || _targetWindow.IsWordpad)));
                // For the mail app the paste is sent a second time. After a 50 ms pause, Left,
                // Backspace and Right follow, which removes the character just before the caret.
                if (isActiveProcessMetro && IsMetroMailApp())
                {
                    //outlook.com mail app has weird selection behavior
                    ActionControl.SendPaste(InitWASettings.DoesLanguageUseSpecialCopyPaste() && (_targetWindow != null && (_targetWindow.IsOfficeTextbox || _targetWindow.IsWordpad)));
                    Thread.Sleep(50);
                    ActionControl.SendLeft();
                    ActionControl.SendBackspace();
                    ActionControl.SendRight();
                }
            }
            else if (mSendText && textStr != null)
            {
                DesktopLogger.WriteLine("outputResult() calling sendText(" + textStr + ")");
                sendText(textStr, true, finalChar);
            }
        }

        // Called from outputResult, or from ConvertText
        private void sendText(String str, bool checkSpace, ConstantsAndEnumerations.Metrics.InsertTextType finalChar)
        {
            bool addDelay = false;
            int additionalKeyInputDelay = 0;

            if (_targetWindow != null)
            {
                addDelay =
                    _targetWindow.IsMetroApp ||
                    _targetWindow.IsFacebookPage ||
                    com.evritra.utilities.Utility.VersionUtility.Instance.IsMachineWindows10() && _targetWindow.IsUniversalApp;

                if (addDelay && _targetWindow.IsWeatherApp)
                {
                    additionalKeyInputDelay = 50;
                }
            }

            DesktopLogger.WriteLine("sendText() calling SendString(" + str + "), delay=" + addDelay + ", time=" + (_sendKeyInputTimeDelay + additionalKeyInputDelay));

            // finalChar picks the key typed after the text. EnterOverImage and EnterOverInk add
            // Enter; TabOverInk and TryAlignTextToInkExactNoWhitespace add Tab; every other value
            // adds nothing. Typing runs on a thread-pool thread, so this method returns before the
            // keys are sent.
            switch (finalChar)
            {
                case ConstantsAndEnumerations.Metrics.InsertTextType.EnterOverImage:
                case ConstantsAndEnumerations.Metrics.InsertTextType.EnterOverInk:
                    // The string and the trailing key are sent from the same work item, so Enter
                    // always follows the text and cannot get ahead of it.
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        // _sendKeyInputTimeDelay is a field read inside the lambda, so its value
                        // is taken when the work item runs, not when it is queued.
                        SendKeyInput.SendString(Core.TextFormatter.Format(str), addDelay, _sendKeyInputTimeDelay + additionalKeyInputDelay);
                        ActionControl.SendEnter();
                    }
                    );
                    break;

                case ConstantsAndEnumerations.Metrics.InsertTextType.TabOverInk:
                case ConstantsAndEnumerations.Metrics.InsertTextType.TryAlignTextToInkExactNoWhitespace:
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        SendKeyInput.SendString(Core.TextFormatter.Format(str), addDelay, _sendKeyInputTimeDelay + additionalKeyInputDelay);
                        ActionControl.SendTab();
                    }
                    );
                    break;

                default:
                    ThreadPool.QueueUserWorkItem(_ => SendKeyInput.SendString(Core.TextFormatter.Format(str), addDelay, _sendKeyInputTimeDelay + additionalKeyInputDelay));
                    break;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns (-1, -1) whenever the caret cannot be found. It uses the text pattern of the
        /// focused element and needs exactly one selection range. Any exception also gives (-1,
        /// -1).
        /// </summary>
        private Point getCaretPosition()
        {
            Point location = new Point(-1, -1);
            try
            {
                com.evritra.writeanywhere.Core.AutomationElementWrapper focusedElement = com.evritra.writeanywhere.Core.AutomationElementWrapper.FocusedElement;
                if (focusedElement != null)
                {
                    object pattern;
                    if (!focusedElement.TryGetCurrentPattern(TextPattern.Pattern, out pattern))
                        return location;

                    TextPattern textPattern = pattern as TextPattern;

                    TextPatternRange[] ranges = textPattern.GetSelection();
                    if (ranges != null && ranges.Length == 1)
                    {

                        TextPatternRange range = ranges[0];
                        UIA.Rect[] rects = ranges[0].GetBoundingRectangles();
                        // A single rectangle narrower than 5 units is taken as a caret, and its
                        // top-left corner is returned. A wider rectangle counts as a real
                        // selection, so the result stays (-1, -1).
                        if (rects.Length == 1)
                        {
                            if (rects[0].Width < 5)
                            {
                                location.X = rects[0].X;
                                location.Y = rects[0].Y;
                            }
                        }
                        else if (rects.Length == 0)
                        {
                            // An empty rectangle list is handled by extending the range's start
                            // two characters back. If that text gives one rectangle, its right
                            // edge and top are used as the caret position, and the start is then
                            // moved forward again by two.
                            range.MoveEndpointByUnit(TextPatternRangeEndpoint.Start, TextUnit.Character, -2);
                            if (range.GetBoundingRectangles().Length == 1)
                            {
                                UIA.Rect rect = range.GetBoundingRectangles()[0];
                                location.X = rect.BottomRight.X;
                                location.Y = rect.Y;
                                range.MoveEndpointByUnit(TextPatternRangeEndpoint.Start, TextUnit.Character, 2);
                            }
                        }
                    }
                }
                return location;

            }
            catch (Exception) { return location; }
        }
        #endregion

    }
}
