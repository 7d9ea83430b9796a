/*
 * Handles the ink page's node-added, node-removed and page-cleared events, plus the system tray
 * menu. NodeAdded and NodeRemoved first run DetermineIfTheLastWordIsAQuote, which uses
 * TextEndsWithQuote to set the shared _textEndsWithQuote flag and the PIL DoesNotHaveLeadingQuote
 * setting. While that flag is set, conversion and removal handling stop early. For text ink,
 * NodeAdded calls UpdateItemsAndDetermineIfThisIsADismissal, which may call DeleteAndConvert to
 * move ink off the page into converted text, and then either replays a lone small dot as a click
 * or refreshes the OCR bubble. NodeRemoved refreshes a shared 200 ms NodeRemoveTimer that
 * NodeAdded stops, so empty-page cleanup runs from the timer tick rather than inline. Tray
 * handlers toggle the feature through EnableWRITEit, which keeps the tray icon, canvas, on-screen
 * keyboard, menu check and stored setting in step, and they also open the settings, about and
 * feedback windows and exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using com.evritra.rallazo.pil.gesture;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using com.evritra.utilities;
using com.evritra.writeanywhere.app.Properties;
using com.evritra.writeanywhere.Core;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;
using PILSettings = com.evritra.rallazo.pil.model.Settings;
using Metrics = com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations.Metrics;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Receives each batch of nodes the page controller adds. The order of steps matters: the
        /// pending removal timer is cancelled, the quote state is updated, and only then does the
        /// drawing-recognition guard return early. Text lines are then classified as drawing or
        /// text, and only text reaches the dismissal and OCR bubble handling.
        /// </summary>
        public async void NodeAdded(List<Node> nodelist)
        {


            List<TextLine> textlineList = new List<TextLine>();
            List<InkWord> allWords = new List<InkWord>();

            int nodeCount = 0;
            // Cancels a NodeRemoveTimer tick armed by NodeRemoved. Without this, the empty-page
            // cleanup (clearing the bubble, resetting drawing mode) could still fire right after
            // new ink arrives.
            TimerManager.StopTimer(NodeRemoveTimer);
            try
            {
                if (mPenMenuWindow != null)
                {
                    mPenMenuWindow.EnableEraser(false);
                    // In onion skin mode, any new ink discards the erased-ink list and the
                    // recorded page creation time.
                    if (isOnionSkinEnabled())
                    {
                        mErasedInkList = null;
                        mPageCreateTime = null;
                    }
                }

                // Runs before the early return below, so the quote flag reflects this batch even
                // while drawing recognition is in progress.
                DetermineIfTheLastWordIsAQuote(nodelist);

                if (m_isDrawing_recognitionInProgress)
                {
                    return;
                }

                // Only TextLine nodes are collected. In drawing mode with a bubble present, the
                // first text line switches the bubble to its drawing state, the whole batch is
                // kept in _drawingNodeList, and the loop stops. After that break, textlineList
                // holds only the lines up to that one.
                foreach (Node node in nodelist)
                {
                    if (node is TextLine)
                    {
                        try
                        {
                            TextLine textLine = node as TextLine;
                            textlineList.Add(textLine);
                            if (m_isDrawing)
                            {
                                if (ocrBubble != null)
                                {
                                    // Change OCR bubble to Predraw State
                                    ocrBubble.IndicateDrawingInProgress(textLine);
                                    this._drawingNodeList = nodelist;
                                    break;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                nodeCount = textlineList.Count;
                if (nodeCount > 0)
                {
                    if (!m_isDrawing)
                    {
                        // Drawing is detected only when the recognition engine is Google and
                        // PILUtil.IsDrawing reports the lines as a drawing; with any other engine
                        // this stays false and the ink is treated as text.
                        m_isDrawing = (PILSettings.GetInstance().RecoEngine == com.evritra.rallazo.pil.model.RecoEngine.Google) && PILUtil.IsDrawing(textlineList);

                        try
                        {
                            PILSettings.GetInstance().RecognitionEnalbed = !m_isDrawing;
                        }
                        catch
                        {
                            //Settings.GetInstance().RecognitionEnalbed is not changed to True or False here
                            //we retry in the OCR thread RecoManager:ProcessPage() And  GetNativeResult()
                        }
                    }
                    else if ((ocrBubble != null) && ocrBubble.IsDrawingInProgress)
                    {
                        // The bubble is already showing a drawing, so the batch is not handled as
                        // text. In onion skin mode, recognition is switched off if still on, and
                        // the method returns before any dismissal or bubble update.
                        try
                        {
                            if (isOnionSkinEnabled() && PILSettings.GetInstance().RecognitionEnalbed)
                            {
                                PILSettings.GetInstance().RecognitionEnalbed = false;
                            }
                        }
                        catch
                        {
                            //Settings.GetInstance().RecognitionEnalbed is not changed to True or False here
                            //we retry in the OCR thread RecoManager:ProcessPage() And  GetNativeResult()
                        }
                        return;
                    }

                    // m_isDrawing may have just been set on the line above, so this second check
                    // keeps a batch newly classified as drawing out of the text path.
                    if (!m_isDrawing)
                    {
                        UpdateItemsAndDetermineIfThisIsADismissal(textlineList);

                    }

                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Caught Unhandled exception from NodeAdded: ", ex);
            }
            finally
            {
                // The finally block also runs after the early returns above, so in onion skin mode
                // New Note is re-enabled and the action center hidden for every batch.
                if (isOnionSkinEnabled())
                {
                    mOnionSkinWindow.OnionSkinNewNote.IsEnabled = true;
                    OnionSkin_HideActionCenter();
                }
            }
        }

        /// <summary>
        /// A null result from TextEndsWithQuote (no words in the batch) leaves both
        /// _textEndsWithQuote and the setting as they were. An active strike-through is checked
        /// last, so it always forces DoesNotHaveLeadingQuote to false whatever the quote result
        /// was.
        /// </summary>
        private void DetermineIfTheLastWordIsAQuote(List<Node> nodelist)
        {
            bool? endsWithQuote = TextEndsWithQuote(nodelist);

            bool isStrikingThrough = m_pageController.IsStrikingThrough;

            if (endsWithQuote.HasValue)
            {
                _textEndsWithQuote = endsWithQuote.Value;
                PILSettings.GetInstance().DoesNotHaveLeadingQuote = !_textEndsWithQuote;
            }

            if (isStrikingThrough)
            {
                PILSettings.GetInstance().DoesNotHaveLeadingQuote = false;
            }
        }

        /// <summary>
        /// Does nothing in onion skin mode. The caller passes this only a non-empty list, which the
        /// indexing below relies on. Exceptions are logged and swallowed, so a failure here never
        /// reaches NodeAdded.
        /// </summary>
        private void UpdateItemsAndDetermineIfThisIsADismissal(List<TextLine> textlineList)
        {
            try
            {
                if (isOnionSkinEnabled())
                {
                    return;
                }
                double tapPointX = 0, tapPointY = 0;
                bool isClickOff = false;

                int count = textlineList.Count;
                int index = count - 1;
                // The last line in list order is used for the dismissal check; the bubble update
                // below instead picks the line with the newest timestamp.
                TextLine lastItem = textlineList[index];

                isClickOff = IsThisADismissalTap(lastItem, out tapPointX, out tapPointY);

                // Conversion runs before the dismissal or bubble step unless ink batch mode is on.
                // With noSingleLineConvert set to true, only the two-line path in DeleteAndConvert
                // can convert ink here.
                if (!m_inkBatchMode)
                {
                    DeleteAndConvert(true);
                }

                // A dismissal tap is ignored while the text ends with a quote, so a dot typed as
                // part of a quoted phrase stays ink.
                if (isClickOff && !_textEndsWithQuote)
                {
                    ClickOffSettingsMenu(tapPointX, tapPointY);
                }
                else if (ocrBubble != null)
                {
                    // The ink is converted once the pen has rested for the timeout.
                    RefreshTextConvertTimeout(_lastActiveWriteableIndicator);
                    try
                    {
                        //replace old assigment to last assignment to last updated textline,
                        //instead of lastItem
                        TextLine updateLine = null;

                        //figuring out the last updated textline.
                        if (textlineList.Count > 1)
                        {
                            // Keeps the line with the greatest timestamp, and on a tie the earlier
                            // one in the list. For example, timestamps 5, 9, 7 select the second
                            // line. Because the search starts from 0, the fallback below is
                            // reached only when every timestamp is zero or negative.
                            long timeStamp = 0;
                            foreach (TextLine textline in textlineList)
                            {
                                //always get into updateLine and timeStamp on first iteration of foreach.
                                if (textline.GetTimeStamp() > timeStamp)
                                {
                                    timeStamp = textline.GetTimeStamp();
                                    updateLine = textline;
                                }
                            }

                            //added fallback, if all if conditions fail, 
                            //but highly unlikely and practically not possible.
                            if (updateLine == null)
                            {
                                updateLine = textlineList[textlineList.Count - 1];
                            }
                        }
                        else
                        {
                            updateLine = textlineList[0];
                        }
                        // The bubble gets the preview setting and the quote flag along with the
                        // chosen line.
                        ocrBubble.UpdateItemsUsingLine(updateLine, enableOCRPreview, _textEndsWithQuote);
                    }
                    catch (InvalidOperationException ioe)
                    {
                        // This race condition occurs if the OCR bubble is getting updated while a deletion is happening simultaneously
                        // It's fine to ignore this exception and not update the OCR bubble in this case because the OCR bubble will get updated in the next tick
                        DesktopLogger.WriteLine("Caught InvalidOperationException from UpdateItemsAndDetermineIfThisIsADismissal: ", ioe);
                    }

                }

            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Caught Unhandled exception from UpdateItemsAndDetermineIfThisIsADismissal: ", ex);
            }
        }

        /// <summary>
        /// returns null if it affirmatively has no information to base a decision from 
        /// Postcondition: this._doubleSinglesList does not have doubles quotes at the begining of the list. Double Quotes are 
        /// indices of messages that end with a single quote but need to be considered as a closing double quote, like 
        /// a person's name. 
        /// </summary>
        /// <param name="nodelist"></param>
        /// <returns>returns null if it affirmatively has no information to base a decision </returns>
        private bool? TextEndsWithQuote(List<Node> nodelist)
        {
            // Returns true only when a quote count stays open at the final word and that final
            // word is a quote, false when it is not or on any exception, and null when the nodes
            // carry no words. Quote words are a lone ' or ", a doubled '' or a word ending in ' or
            // ". Each records whether it closes a quote, and ordinary words reset the run.
            bool ret = default(bool);

            InkWord word = null;

            int timesDoubleQuoteSeen = 0;

            List<InkWord> nodeWords = new List<InkWord>();

            string words = "";

            int nodeCounter = 0;

            bool fContinueInkWait = false;

            bool wasLastInkSeparateQuote = false;

            bool wasPreviousWordQuote = false;

            bool shouldDecideNow = false;

            string currentWord = "";

            bool isCurrentWordedQuote = false;
            bool isCurrentWordDoubledQuote = false;
            bool isCurrentWordQuotedWord = false;

             

            try
            {
                // Get all the ink node words
                foreach (Node node in nodelist)
                {

                    // Only NodeLayout nodes contribute words. If none do, the word count is zero
                    // and the method returns null.
                    if (node is NodeLayout)
                        nodeWords.AddRange(((NodeLayout)node).GetWords());
                }




                int wordCount = nodeWords.Count;

                if (wordCount > 0)
                {
                    // loop through all the words to check if they are using quote marks
                    for (int i = 0; i < nodeWords.Count; i++)
                     {
                        nodeCounter++;
                        word = nodeWords[i];
                        currentWord = word.GetText();



                        // build the message to display
                        words = words + " " + word.GetText();

                        isCurrentWordedQuote = string.Equals(currentWord, "'") || string.Equals(currentWord, "\"");
                        isCurrentWordDoubledQuote = string.Equals(currentWord, "''");
                        isCurrentWordQuotedWord = !isCurrentWordedQuote && !isCurrentWordDoubledQuote && (currentWord.EndsWith("'") || currentWord.EndsWith("\""));

                        if (isCurrentWordedQuote || isCurrentWordDoubledQuote || isCurrentWordQuotedWord)
                        {
                            if (isCurrentWordDoubledQuote)
                            {
                                // Stores the position of each '' word within this batch's word
                                // list, once per position. DeleteAndConvert replaces the list
                                // after converting, since the positions no longer match.
                                if (_doubleSinglesList.FindIndex(x => x == i) < 0)
                                {
                                    _doubleSinglesList.Add(i);
                                }
                            }

                            timesDoubleQuoteSeen += 1;

                            // A standalone quote right after another quote word counts as a
                            // separate mark, which forces fContinueInkWait to false below. A
                            // quoted word such as hi' never does.
                            wasLastInkSeparateQuote = isCurrentWordQuotedWord ? false/*delay decision, hence false*/ : wasPreviousWordQuote;

                            // Otherwise each quote word flips the flag. Example: "said", "'" gives
                            // true. "hi'", "'" gives false, because the second quote follows a
                            // quote word. "a'", "b'" gives false, since the two flips cancel.
                            fContinueInkWait = !wasLastInkSeparateQuote && !fContinueInkWait;

                            wasPreviousWordQuote = true;
                            shouldDecideNow = true;
                        }
                        else
                        {
                            shouldDecideNow = false;
                            wasLastInkSeparateQuote = false;
                            wasPreviousWordQuote = false;
                        }
                        
                    } // end for

                    // shouldDecideNow is true only if the last word examined was a quote word, so
                    // text ending in an ordinary word returns false.
                    if (fContinueInkWait)
                    {
                        if (shouldDecideNow)
                        { 
                            ret = true;
                        }
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("This exception was caught safely in TextEndsWithAQuote; False was returned: ", e);
            }

            return ret;
        }
        #region Gesture methods
        /// <summary>
        /// After an undo gesture the drawing mode, OCR bubble and edit bubble are reset one by one;
        /// any other clear uses the combined reset. Onion skin mode skips both. Eraser mode is
        /// always switched off with the cursor restored, and New Note is disabled in onion skin
        /// mode because the page is now empty.
        /// </summary>
        public void PageCleared()
        {
            if (mPenMenuWindow != null)
            {
                mPenMenuWindow.DisableEraser(false);
            }

            bool onionSkinEnabled = isOnionSkinEnabled();

            if (GestureType.GESTURE_UNDO == mCurrentGesture)
            {
                mCurrentGesture = GestureType.NONE;
                if (!onionSkinEnabled)
                {
                    ResetDrawingMode();
                    if (ocrBubble != null)
                    {
                        ocrBubble.Clear();
                    }
                    ResetEditBubble();
                }
            }
            else
            {
                if (!onionSkinEnabled)
                {
                    ResetOCRBubbleAndEditBubble();
                }
            }

            if (m_inkCanvas.EraserMode)
            {
                m_inkCanvas.EraserMode = false;
                MouseTouchHelper.ChangeSystemCursor(m_inkCanvas.EraserMode);
            }
            if (onionSkinEnabled)
            {
                mOnionSkinWindow.OnionSkinNewNote.IsEnabled = false;
            }
        }
        #endregion

        public void SetPageComplete()
        {
        }

        public void PageLocked()
        {
        }

        public void PageUnLocked()
        {
        }

        /// <summary>
        /// Counts as a dismissal only when the line holds exactly one word made of exactly one
        /// stroke whose bounding area, from the first two dimensions, is below 25. For example, 4
        /// by 5 gives 20 and counts, while 5 by 5 gives 25 and does not. The out values are the box
        /// center when the single-stroke check passes and 0 otherwise.
        /// </summary>
        private bool IsThisADismissalTap(TextLine dismissLine, out double tapPointX, out double tapPointY)
        {
            tapPointX = 0;
            tapPointY = 0;
            bool isDismissalTap = false;

            var wordCount = dismissLine.getWords().Count;

            //only 1 word in this newest line is a candidate for "Settings dismissal"
            if (wordCount == 1)
            {
                var word = dismissLine.getWords().ToArray()[0];
                if (word != null)
                {
                    List<StrokeNode> sNodeList = word.GetStrokeNodeList();
                    //this 1 word has only 1 stroke in it, ie, the word consists of only a single dot
                    //for example, marking an 'i' or 'j' in the previous word.
                    if (sNodeList != null && sNodeList.Count == 1)
                    {
                        BoundingRegion dotBounds = word.GetBoundingRegion();
                        //Take dot midpoint for the dismissal tap
                        tapPointX = dotBounds.getCenterX();
                        tapPointY = dotBounds.getCenterY();

                        // Check if this dot is a dot in a j, or if it's not part of a word at all
                        double[] dims = dotBounds.getDimensions();

                        if (dims != null && dims.Length > 1)
                        {
                            double area = dims[0] * dims[1];
                            if (area < 25)
                            {
                                isDismissalTap = true;
                            }
                        }
                    }
                }
            }
            return isDismissalTap;
        }



        private void ClickOffSettingsMenu(double tapPointX, double tapPointY)
        {
            // Nothing happens while the edit bubble is visible. Otherwise everything is hidden
            // first, and then the tap is replayed as a simulated left click at the dot's center,
            // rounded to integers.
            bool isEditBubbleVisible = (_editBubble != null && _isEditBubbleVisible);

            if (!isEditBubbleVisible)
            {
                // Close the SettingsMenu & EditBubble
                ResetAndHideAll("ClickOffSettingsMenu", false);

                MouseTouchHelper.simulateMouseLeftClick(Util.intConvert(tapPointX), Util.intConvert(tapPointY));
            }
        }

        /// <summary>
        /// Returns at once while the text ends with a quote, leaving the ink in place. Otherwise a
        /// NodeLayout with more than one child switches to two-line mode, where the earlier line of
        /// each such layout is deleted from the page and converted. In single-line mode, when
        /// allowed, only the words beyond the preview limit are converted.
        /// </summary>
        private async void DeleteAndConvert(bool noSingleLineConvert)
        {
            if (this._textEndsWithQuote)
            {
                return;
            }

            DesktopLogger.WriteLine("DeleteAndConvert() entry");

            List<Node> nodes = m_pageController.GetCurrentPage().GetNodeList();
            List<StrokeNode> allStrokeNodes = new List<StrokeNode>();
            List<InkWord> allInkWord = new List<InkWord>();
            List<InkWord> deletedInkWord = new List<InkWord>();

            bool oneLinePredictionMode = true;

            foreach (Node node in nodes)
            {
                if (node is NodeLayout)
                {
                    allInkWord.AddRange(((NodeLayout)node).GetWords());

                    // If writing on second line, use single stroke prediction
                    if (node.GetChildren().Count > 1)
                    {
                        oneLinePredictionMode = false;
                    }
                }
            }

            DesktopLogger.WriteLine("Determined singleline to be " + oneLinePredictionMode);

            DesktopLogger.WriteLine("originalwordlist has " + allInkWord.Count + " items");
            if (oneLinePredictionMode)
            {
                if (!noSingleLineConvert)
                {
                    //auto convert text when words > max words
                    int convertCount = allInkWord.Count - this.maxWordsViewedInPreview;

                    DesktopLogger.WriteLine("convertCount = " + convertCount);

                    if (convertCount > 0)
                    {
                        var boundingBox = new RectF();
                        for (int i = 0; i < convertCount; i++)
                        {
                            InkWord word = allInkWord[i];
                            boundingBox.union(word.GetBoundingRegion());
                            deletedInkWord.Add(word);
                        }
                        // Deleting by region removes every stroke in the combined box, in the same
                        // argument order the two-line branch uses.
                        this.m_pageController.Delete(boundingBox.getLeft(), boundingBox.getBottom(), boundingBox.getTop(), boundingBox.getRight());
                        DesktopLogger.WriteLine("Converting " + deletedInkWord.Count + " items because they fell out of the buffer");

                        this.ConvertText(deletedInkWord);
                        this.LogMetrics_InsertInkStrokes(Metrics.InsertType.SingleLine_Clip, deletedInkWord.Count, BubbleStatus);
                    }
                }
            }
            else //write on two lines, use the first line prediction
            {
                foreach (Node node in nodes)
                {
                    if (node is NodeLayout)
                    {
                        allInkWord.AddRange(((NodeLayout)node).GetWords());

                        if (node.GetChildren().Count > 1)
                        {
                            TextLine firstLine;
                            TextLine tl0 = ((NodeLayout)node).GetLines()[0];
                            TextLine tl1 = ((NodeLayout)node).GetLines()[1];
                            // On equal timestamps the second line is treated as the first, because
                            // the comparison is strict.
                            if (tl0.GetTimeStamp() < tl1.GetTimeStamp())
                                firstLine = tl0;
                            else
                                firstLine = tl1;

                            RectF boundingBox = firstLine.GetBoundingRegion();

                            this.m_pageController.Delete(boundingBox.getLeft(), boundingBox.getBottom(),
                                                 boundingBox.getTop(), boundingBox.getRight());
                            deletedInkWord = firstLine.getWords();
                            DesktopLogger.WriteLine("Converting " + deletedInkWord.Count + " items because they were on the first line");

                            this.ConvertText(deletedInkWord);
                            this.LogMetrics_InsertInkStrokes(Metrics.InsertType.TwoLine_FirstLine, deletedInkWord.Count, BubbleStatus);
                        }
                    }
                }
            }

            // Indices recorded by TextEndsWithQuote refer to word positions before this
            // conversion, so the list starts over.
            this._doubleSinglesList = new List<int>();
        }

        /// <summary>
        /// Returning early while the text ends with a quote still runs the finally block, so the
        /// removal timer is refreshed on every call. Deleted words are passed to the bubble. For
        /// removed lines the bubble is cleared if the page is now empty, and then it is updated
        /// with each line's region.
        /// </summary>
        public async void NodeRemoved(List<Node> nodelist)
        {

               
            try
            {
                DetermineIfTheLastWordIsAQuote(nodelist);
                if (_textEndsWithQuote)
                {
                    return;
                }

                List<TextLine> textlineList = new List<TextLine>();
                List<InkWord> wordlist = new List<InkWord>();
                foreach (Node node in nodelist)
                {
                    if (node is InkWord)
                    {
                        wordlist.Add(node as InkWord);
                    }
                    else if (node is TextLine)
                    {
                        TextLine textLine = node as TextLine;
                        textlineList.Add(textLine);

                    }
                }
                if (ocrBubble != null)
                {
                    if (wordlist.Count > 0)
                    {
                        ocrBubble.UpdateDeletedWord(wordlist);
                    }

                    if (textlineList.Count > 0)
                    {
                        if (m_pageController.IsPageEmpty())
                        {
                            if (ocrBubble != null)
                            {
                                ocrBubble.Clear();
                            }
                        }
                        // The bubble updates run in parallel over the lines, and each
                        // InvalidOperationException is logged and skipped so one failed line does
                        // not stop the rest.
                        ParallelLoopResult loopResult = Parallel.ForEach(textlineList, line =>
                        {
                            try
                            {
                                ocrBubble.UpdateProperties(line.GetBoundingRegion());
                            }
                            catch (InvalidOperationException ioe)
                            {
                                //this race condition happens all the time in OnNodeRemoved.
                                //Safe to ignore it, because right below is a firing of a timer.
                                //And when that timer is fired, the OCRBubble will be updated
                                DesktopLogger.WriteLine("Caught InvalidOperationException from NodeRemoved: ", ioe);
                            }
                        });
                    }

                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Caught Unhandled exception from NodeRemoved: ", ex);

            }
            finally
            {

                // The timer is created once and reused. Its tick stops the timer first, so each
                // refresh yields at most one tick.
                if (NodeRemoveTimer == null)
                {
                    NodeRemoveTimer = new DispatcherTimer();

                    //Do not set the Tag, We use Timer.Tag elsewhere to enable/disable the timer
                    NodeRemoveTimer.Tag = null;
                    NodeRemoveTimer.Interval = TimeSpan.FromMilliseconds(200);
                    NodeRemoveTimer.Tick += delegate
                    {
                        TimerManager.StopTimer(NodeRemoveTimer);
                        try
                        {
                            // Cleanup runs only if the page is still empty when the tick fires:
                            // eraser mode off, cursor restored, eraser button disabled, drawing
                            // mode reset and bubble cleared.
                            if (m_pageController.IsPageEmpty())
                            {
                                if (m_inkCanvas.EraserMode)
                                {
                                    m_inkCanvas.EraserMode = false;
                                    MouseTouchHelper.ChangeSystemCursor(m_inkCanvas.EraserMode);
                                }
                                if (mPenMenuWindow != null)
                                {
                                    mPenMenuWindow.DisableEraser(false);
                                }
                                ResetDrawingMode();
                                if (ocrBubble != null)
                                {
                                    ocrBubble.Clear();
                                }
                            }

                            if (isOnionSkinEnabled())
                            {
                                // New Note is available in onion skin mode only while the page
                                // holds ink.
                                mOnionSkinWindow.OnionSkinNewNote.IsEnabled = !m_pageController.IsPageEmpty();
                                OnionSkin_HideActionCenter();
                            }

                        }
                        catch
                        {
                            ;//do nothing here
                        }
                    };
                }

                TimerManager.RefreshTimer(NodeRemoveTimer);
            }
        }

        private void Menu_Item_Enabled_Click(Object sender, EventArgs e)
        {
            // The check mark is flipped before being applied, so the new state drives both the
            // feature and the settings window toggle.
            var menuItem = sender as ToolStripMenuItem;

            menuItem.Checked = !menuItem.Checked;

            EnableWRITEit(menuItem.Checked);
            mSettingsWindow.SwitchHandwritingToggle(menuItem.Checked);
        }

        /// <summary>
        /// Enabling shows the canvas, turns off the on-screen keyboard and, unless called from
        /// login, offers the tutorial. Disabling resets the UI, drops all writeable indicators and
        /// the last active one, and re-enables the keyboard. The canvas is hidden only when
        /// resetcanvas is set and onion skin mode is off.
        /// </summary>
        private void EnableWRITEit(bool enable, bool resetcanvas = true, bool calledFromLogin = false)
        {
            if (enable)
            {
                TrayIcon.Icon = Properties.Resources.WriteAnywhere;

                TimerManager.RefreshTimer(focuschangeTimer);
                DisabledInTray = false;
                ShowCanvas();

                OSKHandler.getInstance().DisableOSKIfRunning();

                LogMetrics_Object(Metrics.ObjectName.WindowToggleStrikeOn);

                if (!calledFromLogin)
                {
                    if (IsFirstTimeEnabled())
                    {
                        RaiseNewTutorialPrompt();
                    }
                    else if (DidNotOptOutOfTutorial())
                    {
                        StartShowTutorial(true);
                    }
                }
            }
            else
            {
                resetAll();
                TrayIcon.Icon = Properties.Resources.WriteAnywhere_Disabled;
                DisabledInTray = true;
                ResetOCRBubble(true);

                SIndicatorHidden();
                WriteableIndicator.DestroyAll(_writeableCanvasIndicators);
                _lastActiveWriteableIndicator = null;

                if (!isOnionSkinEnabled())
                {
                    if (resetcanvas && (m_inkCanvas != null))
                        m_inkCanvas.Visibility = Visibility.Hidden;
                    HidePenMenuWindow(false);
                }

                OSKHandler.getInstance().EnableOSKIfStopped();

                LogMetrics_Object(Metrics.ObjectName.WindowToggleStrikeOff);
            }

            // The menu check is written only when it differs, so a call from the click handler
            // leaves it as the click set it.
            if (Menu_Item_Enabled != null)
            {
                if (enable != Menu_Item_Enabled.Checked)
                {
                    Menu_Item_Enabled.Checked = enable;
                }
            }

            WASettings.getInstance().EnableWriteIt = enable;
        }

        private void RaiseNewTutorialPrompt()
        {
            CreateNewTutorialPromptWindow();
            RaiseTutorialPrompt();
        }

        /// <summary>
        /// The response starts as Cancel and stays so when there is no prompt. A Yes starts the
        /// tutorial. Yes or No closes the prompt and resets the response to None, while any other
        /// answer keeps the prompt instance.
        /// </summary>
        private void RaiseTutorialPrompt()
        {
            tutorialResponse = MessageBoxResult.Cancel;
            if (mTutorialPrompt != null)
            {
                tutorialResponse = mTutorialPrompt.ShowMessage(true);

                // start tutorial
                if (MessageBoxResult.Yes == tutorialResponse)
                {
                    StartShowTutorial(true);
                }

                if ((MessageBoxResult.Yes == tutorialResponse) ||
                    (MessageBoxResult.No == tutorialResponse))
                {
                    mTutorialPrompt.Close();
                    mTutorialPrompt = null;
                    tutorialResponse = System.Windows.MessageBoxResult.None;
                }
            }
        }

        private bool DidNotOptOutOfTutorial()
        {
            int? tutorialPromptSetting = null;
            // True only when the stored user value exists and is zero or more; a missing or
            // negative value counts as opted out.
            SettingsManager.Instance.TryGet<int?>(SettingsKey.WriteITIntance, out tutorialPromptSetting, SettingsLocation.User);

            // this means you have been prompted in the past, and not chosen to opt out.
            // continue showing tutorial
            if (tutorialPromptSetting != null && tutorialPromptSetting >= 0)
            {
                return true;
            }
            return false;
        }

        private void UndoEnableWriteItSetting()
        {
            // Writing false to the first-time flag makes the next IsFirstTimeEnabled call return
            // true again.
            SettingsManager.Instance.Set(SettingsKey.EnableWriteItIsFirstTimeEnabled, false, SettingsLocation.HKEY_LOCAL);
            SettingsManager.Instance.Set(SettingsKey.EnableWriteIt, false, SettingsLocation.HKEY_LOCAL);
        }

        private bool IsFirstTimeEnabled()
        {
            bool? isFirstTimeEnabled = null;
            // The check also records itself, so it returns true only once until the stored flag is
            // cleared.
            SettingsManager.Instance.TryGet<bool?>(SettingsKey.EnableWriteItIsFirstTimeEnabled, out isFirstTimeEnabled, SettingsLocation.HKEY_LOCAL);
            if (isFirstTimeEnabled != null && isFirstTimeEnabled.Value == true)
            {
                return false;
            }

            SettingsManager.Instance.Set(SettingsKey.EnableWriteItIsFirstTimeEnabled, true, SettingsLocation.HKEY_LOCAL);
            return true;
        }

        /// <summary>
        /// This is called just after resetting, so we should return to a nice clean slate
        /// </summary>
        /// <param name="sendMetric"></param>
        private void ShowSettingWindows(bool sendMetric = true)
        {
            // Places the settings window at the bottom of the work area and left-aligned within
            // it, clamped to 0, then pulls it left if its right edge passes the application
            // window. Example: a work area from 0 with height 1040 and a window height of 400 give
            // Top 640. A NaN size gives offset 0, so Top 0.
            if (mSettingsWindow != null)
            {
                ShowSettingsWindowMenu(false);
                var appWindowWorkspaceBottom = (SystemParameters.WorkArea.Top + SystemParameters.WorkArea.Height);
                var appWindowWorkspaceRight = (SystemParameters.WorkArea.Left + SystemParameters.WorkArea.Width);
                var screenBottomOffsetFromApplicationBounds = appWindowWorkspaceBottom - mSettingsWindow.Height;
                var screenRightOffsetFromApplicationBounds = appWindowWorkspaceRight - mSettingsWindow.Width;
                var xDelta = mSettingsWindow.Left - SystemParameters.WorkArea.Left;
                if (double.IsNaN(screenBottomOffsetFromApplicationBounds))
                {
                    screenBottomOffsetFromApplicationBounds = 0;
                }
                if (double.IsNaN(screenRightOffsetFromApplicationBounds))
                {
                    screenRightOffsetFromApplicationBounds = 0;
                }
                mSettingsWindow.Left = (System.Math.Max(0, xDelta));
                var windowRightEdge = mSettingsWindow.Left + mSettingsWindow.Width;
                var windowRightEdgeOffset = ApplicationWindowRectangle.Left + ApplicationWindowRectangle.Width - windowRightEdge;
                if (windowRightEdgeOffset < 0)
                {
                    mSettingsWindow.Left += windowRightEdgeOffset;
                }
                mSettingsWindow.Top = (System.Math.Max(0, screenBottomOffsetFromApplicationBounds));
                mSettingsWindow.Activate();
                SIndicatorHidden();
                // Stopping the final convert timer and freezing the indicator keep pending ink
                // from converting while the menu is open.
                TimerManager.StopTimer(finalTextConvertTimer);
                _freezeIndicatorOnSettingsMenu = true;

                if (sendMetric)
                {
                    LogMetrics_Object(Metrics.ObjectName.WindowSettings);
                }
            }
        }

        // mSettingsWindow - now open the new WPF per WRITEIT-1709
        private void Menu_Settings_Click(Object sender, EventArgs e)
        {
            ShowSettingWindows();
        }

        private void Menu_Feedback_Click(Object sender, EventArgs e)
        {
            string feedbackUrl = "http://feedback.example";
            // Wrapping the address in quotes passes it to explorer.exe as one argument.
            string quotedFeedbackUrl = "\"" + feedbackUrl + "\"";

            StartWithoutWindow("explorer.exe", quotedFeedbackUrl);

            LogMetrics_Object(Metrics.ObjectName.WindowFeedback);
        }

        private void Menu_About_Click(Object sender, EventArgs e)
        {
            ShowAboutWindow();
        }

        private void ShowAboutWindow()
        {
            SIndicatorHidden();

            // Created on first use and then reused. Showing, restoring from minimized and
            // activating bring it to the front whether it was hidden, minimized or behind other
            // windows.
            if (mAboutWindow == null)
            {
                mAboutWindow = new AboutWindow();
            }
            if (mAboutWindow != null)
            {
                if (!mAboutWindow.IsVisible)
                {
                    mAboutWindow.Show();
                }
                if (WindowState.Minimized == mAboutWindow.WindowState)
                {
                    mAboutWindow.WindowState = WindowState.Normal;
                }
                mAboutWindow.Activate();

                //WRITEIT-2232:If AboutWindow is not top most and if PenMenu is pinned, then PenMenu will be clickable even when AboutWindow is active. 
                mAboutWindow.Topmost = true;

                mAboutWindow.Focus();
            }
        }

        private void Menu_Item_AppUpdates_Click(Object sender, EventArgs e)
        {
            // Nothing happens if App has not subscribed to AppUpdateMenuClick.
            if (AppUpdateMenuClick != null)
            {
                SIndicatorHidden();
                AppUpdateMenuClick();
            }
            
        }

        private void Menu_PenMenu_Click(Object sender, EventArgs e)
        {
            ShowPenMenuWindowFromSysTrayMenu(true);
        }

        private void Menu_Exit_Click(Object sender, EventArgs e)
        {
            // Exit is blocked only when onion skin mode is on and SaveOnExitCheck returns false;
            // the assignment inside the condition stores that result. The brief Topmost toggle and
            // the sleeps around the save block the UI thread for about half a second.
            bool canClose = true;
            if (isOnionSkinEnabled())
            { 
                if (canClose = SaveOnExitCheck())
                {
                    if (saveOnionSkin == true)
                    {
                        this.Topmost = true;
                        this.Topmost = false;
                        System.Threading.Thread.Sleep(250);
                        Save_OnionSkin(false, false, false, false);
                        System.Threading.Thread.Sleep(250);
                    }
                }
            }
            // The dialog reference is cleared whether or not the window actually closes.
            saveConfirmationDialog = null;
            if (canClose == true)
            {
                LogMetrics_Object(Metrics.ObjectName.ExitApp);
                this.Close();
            }
        }
    }
}
