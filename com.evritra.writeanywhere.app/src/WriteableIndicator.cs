using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.Generic;
using com.evritra.utilities;
using com.evritra.utilities.Utility;
using com.evritra.writeanywhere.Core;
using UIA;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;
using AutomationElementWrapper = com.evritra.writeanywhere.Core.AutomationElementWrapper;
using Rect = System.Windows.Rect;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// This class is instantiated each time calling program wants to show a visual fields
    /// boundaries around an field a user might write to with the pen
    /// The only method that should be publicly called is DrawIndicatorRectangle
    /// </summary>
    public class WriteableIndicator
    {
        /// <summary>
        /// These static values are used by every instance
        /// New instances are created for each field that has written input
        /// All instances draw their indicators in the same Grid
        /// </summary>

        //each instance has a particular state, which determines how to shade and draw the field borders
        //we want to be able to show a border but make the fill 100% opaque
        private WriteableIndicator.IndicatorState _State;
        private Rectangle mFieldBorderGraphic;
        private Canvas mParentCanvas;
        private Rect mFieldBounds;
        private string mAutomationID;
        private Brush mFieldFillBrush;
        private Brush mFieldBorderBrush;

        private static Brush sFieldFillBrush;
        private static Brush sFieldBorderBrush;


        private static Double sFieldFillOpacityActive = 0.01;
        private static Double sFieldFillOpacityInactive = 0.01;
        private static Double sFieldFillOpacityAware = 0.01;
        private static Double sFieldFillOpacityHidden = 0;

        private static Double sFieldBorderOpacityActive = 1.00;
        private static Double sFieldBorderOpacityInactive = 1.00;
        private static Double sFieldBorderOpacityAware = 0.01;
        private static Double sFieldBorderOpacityHidden = 0;

        private static Double sFieldBorderThicknessActive;
        private static Double sFieldBorderThicknessInactive;
        private static Double sFieldBorderThicknessAware = .00;
        private static Double sFieldBorderThicknessHidden = .00;

        private static DoubleCollection sFieldBorderStrokeDashArrayActive = null;
        private static DoubleCollection sFieldBorderStrokeDashArrayInactive = null;
        private static DoubleCollection sFieldBorderStrokeDashArrayAware = null;
        private static DoubleCollection sFieldBorderStrokeDashArrayHidden = null;

        private static double sMinimumRectWidth = 120.0;
        private static double sMinimumRectHeight = 30.0;

        /// <summary>
        /// The value of these should be derived using a specific set of actions; Any other action will result in a bug
        /// </summary>
        /// <param name="rectangle"></param>
        public Rect Rectangle
        {
            get { return mFieldBounds; }
            set
            {
                mFieldBounds = value;
            }
        }


        public string AutomationID
        {
            get { return mAutomationID; }
            set
            {
                mAutomationID = value;
            }
        }


        public IndicatorState State
        {
            get
            {
                return _State;
            }
            set
            {
                // The first assignment always gets through, because a new instance starts at
                // Uninitialized (the enum's first value and the field's default). After that,
                // setting the same state again returns early and does not re-apply the brush
                // values.
                if (_State == value && _State != WriteableIndicator.IndicatorState.Uninitialized)
                    return;

                // Uninitialized can never be assigned from outside. Trying to do so is silently
                // ignored, and the current state stays.
                if (value == IndicatorState.Uninitialized)
                    return;

                // The state is stored before the graphic check, so State reports the new value
                // even when nothing was restyled.
                _State = value;

                if (mFieldBorderGraphic == null)
                    return;

                switch (_State)
                {
                    // TransparentVisible shows the border exactly as ActiveVisible does but with a
                    // zero-opacity fill, so only the frame is seen.
                    case WriteableIndicator.IndicatorState.TransparentVisible:
                        mFieldBorderGraphic.Fill.Opacity = sFieldFillOpacityHidden;
                        mFieldBorderGraphic.Stroke.Opacity = sFieldBorderOpacityActive;
                        mFieldBorderGraphic.StrokeThickness = sFieldBorderThicknessActive;
                        mFieldBorderGraphic.StrokeDashArray = sFieldBorderStrokeDashArrayActive;
                        break;
                    case WriteableIndicator.IndicatorState.ActiveVisible:
                        mFieldBorderGraphic.Fill.Opacity = sFieldFillOpacityActive;
                        mFieldBorderGraphic.Stroke.Opacity = sFieldBorderOpacityActive;
                        mFieldBorderGraphic.StrokeThickness = sFieldBorderThicknessActive;
                        mFieldBorderGraphic.StrokeDashArray = sFieldBorderStrokeDashArrayActive;
                        break;
                    case WriteableIndicator.IndicatorState.InactiveVisible:
                        mFieldBorderGraphic.Fill.Opacity = sFieldFillOpacityInactive;
                        mFieldBorderGraphic.Stroke.Opacity = sFieldBorderOpacityInactive;
                        mFieldBorderGraphic.StrokeThickness = sFieldBorderThicknessInactive;
                        mFieldBorderGraphic.StrokeDashArray = sFieldBorderStrokeDashArrayInactive;
                        break;
                    case WriteableIndicator.IndicatorState.Aware:
                        mFieldBorderGraphic.Fill.Opacity = sFieldFillOpacityAware;
                        mFieldBorderGraphic.Stroke.Opacity = sFieldBorderOpacityAware;
                        mFieldBorderGraphic.StrokeThickness = sFieldBorderThicknessAware;
                        mFieldBorderGraphic.StrokeDashArray = sFieldBorderStrokeDashArrayAware;
                        break;
                    case WriteableIndicator.IndicatorState.Hidden:
                    default:
                        mFieldBorderGraphic.Fill.Opacity = sFieldFillOpacityHidden;
                        mFieldBorderGraphic.Stroke.Opacity = sFieldBorderOpacityHidden;
                        mFieldBorderGraphic.StrokeThickness = sFieldBorderThicknessHidden;
                        mFieldBorderGraphic.StrokeDashArray = sFieldBorderStrokeDashArrayHidden;
                        break;
                }
            }
        }


        /// <summary>
        /// This needs to run once, it should only be accessed by AutomationElementScanner
        /// Sets defaults, and reads from the Settngs.ini
        /// </summary>
        static WriteableIndicator()
        {
            ReadSettings();
        }


        /// <summary>
        /// This constructor simply hides the border and background fill, it does not Draw the graphics
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="rectangle"></param>
        public WriteableIndicator(Canvas canvas, Rect rectangle, string automationID)
        {
            mParentCanvas = canvas;
            mAutomationID = automationID;

            mFieldBorderGraphic = new Rectangle();
            // The indicator lies above the ink canvas: the pen and finger go through it to the canvas.
            mFieldBorderGraphic.IsHitTestVisible = false;
            // Each indicator gets its own copies of the shared brushes. Setting Fill.Opacity or
            // Stroke.Opacity in State then changes only this indicator, not the static brushes or
            // the other indicators drawn on the same canvas.
            mFieldFillBrush = sFieldFillBrush.Clone();
            mFieldBorderBrush = sFieldBorderBrush.Clone();

            mFieldBorderGraphic.Fill = mFieldFillBrush;
            mFieldBorderGraphic.Stroke = mFieldBorderBrush;

            // A field smaller than the minimum grows around its own centre, and only in the
            // dimension that is short. For example, an 80x20 field at (100,50) gets deltaWidth 40
            // and deltaHeight 10, which gives bounds (80,45,120,30).
            if (rectangle.Width < sMinimumRectWidth || rectangle.Height < sMinimumRectHeight)
            {
                double deltaHeight = Math.Max(sMinimumRectHeight - rectangle.Height, 0);
                double margin2Y = deltaHeight / 2;
                double deltaWidth = Math.Max(sMinimumRectWidth - rectangle.Width, 0);
                double margin2X = deltaWidth / 2;
                mFieldBounds = new Rect(rectangle.TopLeft.X - margin2X, rectangle.TopLeft.Y - margin2Y, rectangle.Width + deltaWidth, rectangle.Height + deltaHeight);
            }
            else
            {
                mFieldBounds = rectangle;
            }

            // Forces the Hidden styling onto the new graphic. The state moves from Uninitialized,
            // so the setter never takes its early return here.
            State = WriteableIndicator.IndicatorState.Hidden;

        }


        /// <summary>
        /// Redraws the rectangle with the passed in rectangle cordinates
        /// </summary>
        /// <param name="newDrawingRectangle"></param>
        public void Redraw(Rect newDrawingRectangle)
        {
            // Destroy takes the graphic off the canvas and sets Hidden, so after a redraw the
            // indicator is placed but invisible until a caller sets a visible State.
            Destroy();
            
            //This code helps when user is writing on a field with width or height smaller than the minimum
            //Write To Feature
            if (newDrawingRectangle.Width < sMinimumRectWidth || newDrawingRectangle.Height < sMinimumRectHeight)
            {
                double deltaHeight = Math.Max(sMinimumRectHeight - newDrawingRectangle.Height, 0);
                double margin2Y = deltaHeight / 2;
                double deltaWidth = Math.Max(sMinimumRectWidth - newDrawingRectangle.Width, 0);
                double margin2X = deltaWidth / 2;
                mFieldBounds = new Rect(newDrawingRectangle.TopLeft.X - margin2X, newDrawingRectangle.TopLeft.Y - margin2Y, newDrawingRectangle.Width + deltaWidth, newDrawingRectangle.Height + deltaHeight);
            }
            else
            {
                mFieldBounds = newDrawingRectangle;
            }

            DrawIndicatorRectangle();
        }
        
        
        /// <summary>
        /// This draws the indicator This can be run multiple times without issue
        /// </summary>
        public void DrawIndicatorRectangle()
        {
            mFieldBorderGraphic.Height = mFieldBounds.Height;
            mFieldBorderGraphic.Width = mFieldBounds.Width;
            // Position is given through Margin from the canvas origin, so bounds must already be
            // in canvas units, meaning DPI-converted.
            mFieldBorderGraphic.Margin = new Thickness(mFieldBounds.Left, mFieldBounds.Top, 0, 0);
            mFieldBorderGraphic.SnapsToDevicePixels = true;

            // The graphic is added only once, so calling this again just resizes and moves it. The
            // z-index is set only when it is added.
            if (!mParentCanvas.Children.Contains(mFieldBorderGraphic))
            {
                Canvas.SetZIndex(mFieldBorderGraphic, 1);
                mParentCanvas.Children.Add(mFieldBorderGraphic);
                mParentCanvas.UpdateLayout();
            }
        }


        /// <summary>
        /// This only hides the graphic elements, it does not destroy them
        /// </summary>
        public void Destroy()
        {
            // The Rectangle object and its brushes are kept, so DrawIndicatorRectangle can put the
            // same graphic back on the canvas later.
            State = WriteableIndicator.IndicatorState.Hidden;

            if (mParentCanvas.Children.Contains(mFieldBorderGraphic))
            {               
                mParentCanvas.Children.Remove(mFieldBorderGraphic);
                mParentCanvas.UpdateLayout();
            }
        }


        /// <summary>
        /// Called by AutomationElementScanner (aes) instance when getting ready to begin an AE Scan
        /// </summary>
        /// <param name="canvas">The only instance of the canvas</param>
        /// <param name="automationElementCollection">Collection of AEWs returned by a scan</param>
        /// <param name="rootElementRect">This is the topmost AutomationElemmet; its the rectangle of the foreground window; 
        /// the aes prevents this level from being scanned (see ControlView) but it is used as a measure of how much must overlap
        /// a set of rectangles in order to verify it really should be highlighted</param>
        /// <param name="isOskVisible">Boolean telling if Wiseview is currently showing the screen cursor</param>
        /// <param name="oskRect">Dimensions of Wiseview in case IsOskVisible is TRUE</param>
        /// <param name="settingsWindowRect">Dimesnions of WW File Settings Win if open</param>
        /// <param name="isABrowser">AES has identified the root level AutomationElement as a Browser window (IE, Firefox, etc...)
        /// We may set this and run required logic from here still</param>
        /// <param name="isMetro">Windows Shell determined WW is running in Metro, and that is also the root elemnt Browser?</param>
        /// <returns></returns>
        public static List<WriteableIndicator> GetAllWriteableIndicators(Canvas canvas, List<AutomationElementWrapper> automationElementCollection, UIA.Rect rootElementRect, 
            bool isOskVisible, Rect oskRect, Rect settingsWindowRect, bool isABrowser, bool isMetro, bool isChrome, AutomationElementWrapper facebookFirefoxSiblingEdit)
        {
            //we will return all the WriteableIndicators created, so the caller is responsible for doing something with them
            List<WriteableIndicator> createdWriteableCanvasIndicators = new List<WriteableIndicator>();
            // The Chrome flag counts only when the root is also known to be a browser.
            bool isAChromeBrowser = isABrowser ? isChrome : false;
            try
            {
                if (automationElementCollection != null)
                {
                    UIA.Rect elementRect;
                    bool isASearchElement;                  
                    bool foundIndicatorOnDifferentScreen;
                    Rect visibleRect;
                    //we know there is something in the collection, lets create an indicator for each AutomationElementWrapper
                    foreach (AutomationElementWrapper element in automationElementCollection)
                    {
                        elementRect = element.BoundingRectangle;
                        isASearchElement = IsASearchElement(element);
                        // Elements whose own right or bottom edge, or the foreground window's, is
                        // at or before zero are skipped, so no indicator is created for them.
                        foundIndicatorOnDifferentScreen = TheseRectsIndicateADifferentScreen(elementRect, rootElementRect);

                        if (!foundIndicatorOnDifferentScreen)
                        {
                            // This can come back as an empty (0,0,0,0) rect when the field is
                            // covered or off the foreground. An indicator is still created for it,
                            // and the hit tests never match it.
                            visibleRect = GetVisibleRectangle(elementRect, rootElementRect, isOskVisible, oskRect, settingsWindowRect, isABrowser, 
                                isASearchElement, isMetro, isAChromeBrowser, facebookFirefoxSiblingEdit);
                            string automationId = element.AutomationId;
                            WriteableIndicator indicatorObj = new WriteableIndicator(canvas, visibleRect, automationId);
                            createdWriteableCanvasIndicators.Add(indicatorObj);
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // On any exception the indicators built so far are returned. Those after the
                // failing element are lost.
                DesktopLogger.WriteLine("How to handle this? - Trying to color Green Indicator, but AE won't take: ", e);
            }

            return createdWriteableCanvasIndicators;
        }


        /// <summary>
        /// Treats a rect as lying on another screen when its right edge (Left+Width) or bottom edge
        /// is at or below zero. For example, Left -1920 with Width 1920 gives 0, which counts as a
        /// different screen.
        /// </summary>
        private static bool TheseRectsIndicateADifferentScreen(UIA.Rect elementRect, UIA.Rect rootElementRect)
        {
            bool isDifferentScreen = false;

            if (rootElementRect.Left + rootElementRect.Width <= 0 || rootElementRect.Top + rootElementRect.Height <= 0
                || elementRect.Left + elementRect.Width <= 0 || elementRect.Top + elementRect.Height <= 0)
            {
                isDifferentScreen = true;
            }

            return isDifferentScreen;
        }
        
        
        /// <summary>
        /// Passes back the index that represents an indicator that matches the one passed in
        /// otherwise passes back -1
        /// </summary>
        /// <param name="indicatorPassedIn"></param>
        /// <param name="writeableCanvasIndicators"></param>
        /// <param name="removalIndexes"></param>
        /// <returns></returns>
        public static int IndexOfIndicatorToBeReplaced(WriteableIndicator indicatorPassedIn, List<WriteableIndicator> writeableCanvasIndicators, ref List<int> removalIndexes)
        {
            // Returns -1 when no existing indicator overlaps, an index i when the passed indicator
            // should replace the one at i, and -99 when the existing one is kept and the new one
            // should not be drawn.
            int indexFound = -1;

            Rect PassedInRect = indicatorPassedIn.Rectangle;
            double xStart1 = PassedInRect.Left;
            double yStart1 = PassedInRect.Top;
            double width1 = PassedInRect.Width;
            double height1 = PassedInRect.Height;
            double xEnd1 = width1 + xStart1;
            double yEnd1 = height1 + yStart1;
            double squareInches1 = width1 * height1;

            double xStart2;
            double yStart2;
            double width2;
            double height2;
            double xEnd2;
            double yEnd2;
            double squareInches2;
            for (int i = 0; i < writeableCanvasIndicators.Count; i++)
            {
                // Indexes already marked for removal are only read here, never added to.
                if(removalIndexes.Contains(i))
                    //Found to already be null, no need to check further
                    continue;
                
                WriteableIndicator existingIndicator = writeableCanvasIndicators[i];
                Rect existingRect = existingIndicator.Rectangle;
                xStart2 = existingRect.Left;
                yStart2 = existingRect.Top;
                width2 = existingRect.Width;
                height2 = existingIndicator.Rectangle.Height;
                xEnd2 = width2 + xStart2;
                yEnd2 = height2 + yStart2;
                squareInches2 = width2 * height2;
                
                //check to see is this is the same existing rect is exactly the same
                if (xStart1 == xStart2 && yStart1 == yStart2 && width1 == width2 && height1 == height2)
                    continue;
                
                //check to see if some part of these two rects overlap at all
                //lets take the smaller rectangle, and if its topmost Y value falls
                //inside the existing rectangle, allow to pass
                //we also check to see if the same thing applies if the existing is the larger rectangle
                if (!(yStart1 <= yStart2 && yEnd1 > yStart2)
                    && !(yStart2 <= yStart1 && yEnd2 > yStart1))
                    continue;

                //This loop ensures we want an exact overlap of the left or right side
                if (!(xStart1 <= xStart2 && xEnd1 > xStart2)
                    && !(xStart2 <= xStart1 && xEnd2 > xStart1))
                    continue;

                //Another rule to ensure ONLY one Watcher, because they tweet button doubles as a unique TWETR like compose button
                if (indicatorPassedIn.AutomationID == "tweet-box-global")
                {
                    indexFound = i;
                    break;
                }
                else if (existingIndicator.AutomationID == "tweet-box-global")
                {
                    indexFound = -99;
                    break;
                }

                //If we make it this far then assume it is a match and use it as replacement for the new rect indicator
                if (squareInches2 >= squareInches1)
                {
                    // Only the first overlapping indicator in list order decides the result; any
                    // later ones are never looked at.
                    indexFound = -99; //not taking current indicator, this basically "does nothing", it doesn't draw the new indicator, but it won't remove the old one either
                    break;
                }

                indexFound = i; //signifying that we want to Replace, by removing the one represented at indexesToRemove[i];
                break;

            }


            return indexFound;
        }


        /// <summary>
        /// Determines if this is a AutomationElement (WPF Window) is a SearchField element
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        private static bool IsASearchElement(AutomationElementWrapper element)
        {
            bool isASearchElement = false;

            try
            {
                // The match is case-insensitive, because all three strings are lowered, and the
                // substring may appear in the class name, the name or the control type's
                // programmatic name. Null or empty values become "" and do not match.
                string KNOWN_SEARCH_SITENAME = "search query";
                string _elementClassName = string.IsNullOrEmpty(element.ClassName) ? "" : element.ClassName.ToLower();
                string _elementName = string.IsNullOrEmpty(element.Name) ? "" : element.Name.ToLower();
                string _elementControl = string.IsNullOrEmpty(element.ControlTypeProgrammaticName) ? "" : element.ControlTypeProgrammaticName.ToLower();
                isASearchElement = _elementClassName.Contains(KNOWN_SEARCH_SITENAME) || _elementName.Contains(KNOWN_SEARCH_SITENAME) || _elementControl.Contains(KNOWN_SEARCH_SITENAME);
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("Exception while checking if current field is Searchable.", e);
            }

            return isASearchElement;
        }


        /// <summary>
        /// This method represents the heart of the Software Indicator logic
        /// I want this to passback the rect of the area to be highlighted
        /// if the foreground window (the thing behing the oskRect because foreground gets changed
        /// continuously) intersects with the element I am highlighting, I want to ditch anything that
        /// is overlapping the oskRect, make it a rect of size 0 if needed, but that will then signify to the calling method
        /// that it shouldn't even waste time drawing the rect, because its not even really on the screen
        /// </summary>
        /// <param name="elementRect"></param>
        /// <param name="oskRect"></param>
        /// <returns></returns>
        private static Rect GetVisibleRectangle(UIA.Rect elementRect, UIA.Rect rootElementRect, bool isOskVisible, Rect oskRect, 
            Rect settingsWindowRect, bool isABrowser, bool isASearchElement, bool isMetro, bool isAChromeBrowser, AutomationElementWrapper facebookFirefoxSiblingEdit)
        {
            Rect finalRect = new Rect(0, 0, 0, 0);
            try
            {
                // The scale factor is read here only for the Chrome threshold below. The
                // conversions elsewhere call ScalingHelper on their own.
                double dpi = ScalingHelper.getInstance().SystemWideDPIScaleFactor;

                double[] overLaps = new double[4]; //We want to know all of these values in the small chance they are conflicting
                bool rectDidOverlap = false;
                double elementWidth;
                double elementHeight;
                double elementLeft;
                double elementTop;
                double foregroundWidth;
                double foregroundHeight;
                double foregroundLeft;
                double foregroundTop;
                double offsetLeft=0;
                double offsetTop=0;
                double offsetRight=0;
                double offsetBottom=0;
                double searchElementOffset = 0;
                double foregroundOffsetLeft = 0;
                double foregroundOffsetTop = 0;
                double OSKLeft = 0;
                double OSKTop = 0;
                double OSKWidth = 0;
                double OSKHeight = 0;
                double OSKRight = 0;
                double OSKBottom = 0;
                double idealWidth;
                double idealHeight;
                double idealRight;
                double idealBottom;
                double finalWidth;
                double finalHeight;
                double finalLeft;
                double finalTop;
                double finalRight;
                double finalBottom;

                // In a browser the usable foreground area loses 29 from its right and bottom
                // edges.
                if (isABrowser)
                {
                    offsetRight = 29;
                    offsetBottom = 29;
                }

                // A search field loses 29 from its width once the width is computed.
                if (isASearchElement)
                {
                    searchElementOffset = 29;
                }

                // A negative element origin is shifted to 0 for clamping, while idealWidth and
                // idealHeight keep the true right and bottom edges. For example, Left -50 with
                // Width 200 gives elementLeft 0 and idealWidth 150.
                if (elementRect.Left < 0 && elementRect.Width > 0)
                {
                    foregroundOffsetLeft = Math.Abs(elementRect.Left);
                }

                if (elementRect.Top < 0 && elementRect.Height > 0)
                {
                    foregroundOffsetTop = Math.Abs(elementRect.Top);
                }

                // The foreground origin is shifted the same way. For example, a root at Left -8
                // with Width 1936 gives foregroundLeft 0 and idealRight 1928, or 1899 in a
                // browser.
                if (rootElementRect.Left < 0 && rootElementRect.Width > 0)
                {
                    offsetLeft = Math.Abs(rootElementRect.Left);
                }

                if (rootElementRect.Top < 0 && rootElementRect.Height > 0)
                {
                    offsetTop = Math.Abs(rootElementRect.Top);
                }

                foregroundLeft = rootElementRect.Left + offsetLeft;
                foregroundTop = rootElementRect.Top + offsetTop;
                foregroundWidth = rootElementRect.Width;
                foregroundHeight = rootElementRect.Height;

                //both of these rights and bottoms may incorporate subtractions that have to do with vechile specific characteristics
                idealRight = foregroundWidth + foregroundLeft - offsetLeft - offsetRight;
                idealBottom = foregroundHeight + foregroundTop - offsetTop - offsetBottom;

                elementLeft = elementRect.Left + foregroundOffsetLeft;
                elementTop = elementRect.Top + foregroundOffsetTop;
                elementWidth = elementRect.Width;
                elementHeight = elementRect.Height;
                idealWidth = elementWidth + elementLeft - foregroundOffsetLeft;
                idealHeight = elementHeight + elementTop - foregroundOffsetTop;

                /////////////////////////////
                ///Testing the oskRect as having an overlap with the rect in question
                bool oskRectIsValid = isOskVisible && RectangleUtility.IsAValidRect(oskRect);
                bool settingsRectIsValid = RectangleUtility.IsAValidRect(settingsWindowRect);
                // Trimming against an obstructing window happens when the input panel is visible
                // with a valid rect, or when the settings window rect is valid on its own.
                bool useFudgeFactors = oskRectIsValid ? true : settingsRectIsValid;

                if (useFudgeFactors)
                {
                    if (oskRectIsValid && settingsRectIsValid != false)
                    {
                        // With both windows present, the smaller left and top and the larger width
                        // and height of the two are taken to form one obstruction rect.
                        OSKLeft = Math.Min(settingsWindowRect.Left, oskRect.Left);
                        OSKTop = Math.Min(settingsWindowRect.Top, oskRect.Top);
                        OSKWidth = Math.Max(settingsWindowRect.Width, oskRect.Width);
                        OSKHeight = Math.Max(settingsWindowRect.Height, oskRect.Height);
                    }
                    else if (settingsRectIsValid)
                    {
                        OSKLeft = settingsWindowRect.Left;
                        OSKTop = settingsWindowRect.Top;
                        OSKWidth = settingsWindowRect.Width;
                        OSKHeight = settingsWindowRect.Height;
                    }
                    else
                    {
                        OSKLeft = oskRect.Left;
                        OSKTop = oskRect.Top;
                        OSKWidth = oskRect.Width;
                        OSKHeight = oskRect.Height;
                    }

                    // The obstruction is clipped at 0. For example, Left -10 with Width 300
                    // becomes Left 0 with Width 290. The same applies to the top.
                    if (OSKLeft < 0)
                    {
                        OSKWidth += OSKLeft;
                        OSKLeft = 0;
                    }

                    if (OSKTop < 0)
                    {
                        OSKHeight += OSKTop;
                        OSKTop = 0;
                    }

                    OSKRight = OSKLeft + OSKWidth;
                    OSKBottom = OSKTop + OSKHeight;
                    // oskRect is replaced by this combined, clipped rect, and both the corner
                    // tests and the trimming below use it.
                    oskRect = new Rect(OSKLeft, OSKTop, OSKWidth, OSKHeight);
                }

                //WISEASHRE-5772
                //The scale factor for Aphrodite is 1.5 and for Bellatrix it is 1.25
                //Two considerations: Set a threshold for chrome devices with higher resolutions only based on the observed cases.
                // Chrome extension for Firefox in IE Tester is working fine; no offset needed for FF in IE.
                // If the browser is Chrome and facebookFirefoxsibling is NOT NULL, implies extension for FB in FF.
                if (isAChromeBrowser && dpi >= 1.5)
                {
                    double offsetWidth = -1;
                    double offsetHeight = -1;
                    double tempLeft = elementLeft;
                    double tempTop = elementTop;
                    double tempRight = idealWidth;

                    if (tempLeft >= 0 && tempRight >= 0)
                    {
                        offsetWidth = tempRight - tempLeft - searchElementOffset;
                    }

                    double tempBottom = idealHeight;

                    if (tempTop >= 0 && tempBottom >= 0)
                    {
                        offsetHeight = tempBottom - tempTop;
                    }

                    finalLeft = tempLeft;
                    finalTop = tempTop;
                    finalWidth = offsetWidth;
                    finalHeight = offsetHeight;
                }
                else
                {
                    double offsetWidth = -1;
                    double offsetHeight = -1;

                    // Each edge is clamped to the foreground area. -1 marks an element lying
                    // entirely past that edge, and the width or height then stays -1, which drops
                    // the rect at the end.
                    double tempLeft = elementLeft >= idealRight ? -1 : elementLeft > foregroundLeft ? elementLeft : foregroundLeft;
                    double tempTop = elementTop >= idealBottom ? -1 : elementTop > foregroundTop ? elementTop : foregroundTop;
                    double tempRight = idealWidth <= foregroundLeft ? -1 : idealWidth < idealRight ? idealWidth : idealRight;

                    if (tempLeft >= 0 && tempRight >= 0)
                    {
                        offsetWidth = tempRight - tempLeft - searchElementOffset;
                    }

                    double tempBottom = idealHeight <= foregroundTop ? -1 : idealHeight < idealBottom ? idealHeight : idealBottom;

                    if (tempTop >= 0 && tempBottom >= 0)
                    {
                        offsetHeight = tempBottom - tempTop;
                    }

                    // When this element is given, its height replaces the computed one, even if
                    // the element had been marked as outside the foreground.
                    if (facebookFirefoxSiblingEdit != null)
                    {
                        offsetHeight = facebookFirefoxSiblingEdit.BoundingRectangle.Height;
                    }

                    finalLeft = ScalingHelper.getInstance().DPIValueConvert(tempLeft);
                    finalTop = ScalingHelper.getInstance().DPIValueConvert(tempTop);
                    finalWidth = ScalingHelper.getInstance().DPIValueConvert(offsetWidth);
                    finalHeight = ScalingHelper.getInstance().DPIValueConvert(offsetHeight);
                }
                
                finalBottom = finalTop + finalHeight;
                finalRight = finalLeft + finalWidth;

                // The obstruction checks run only on a rect that still has a positive size.
                if (useFudgeFactors && finalWidth > 0 && finalHeight > 0)
                {
                    Rect nuRect = new Rect(finalLeft, finalTop, finalWidth, finalHeight);

                    //if all four corners are within the boundRect of the oskWindow, its
                    //just not worth writing this out
                    bool tlOskCornerInRect = false;
                    bool trOskCornerInRect = false;
                    bool blOskCornerInRect = false;
                    bool brOskCornerInRect = false;
                    bool tlCornerInOsk = false;
                    bool trCornerInOsk = false;
                    bool blCornerInOsk = false;
                    bool brCornerInOsk = false;

                    //check the corners of the osk against the nuRect
                    if (IsPointInRectangle(OSKLeft + 1, OSKTop + 1, nuRect))
                    {
                        tlOskCornerInRect = true;
                    }
                    if (IsPointInRectangle(OSKLeft + 1, OSKBottom - 1, nuRect))
                    {
                        blOskCornerInRect = true;
                    }
                    if (IsPointInRectangle(OSKRight - 1, OSKTop + 1, nuRect))
                    {
                        trOskCornerInRect = true;
                    }
                    if (IsPointInRectangle(OSKRight - 1, OSKBottom - 1, nuRect))
                    {
                        brOskCornerInRect = true;
                    }

                    //check the corners of the nuRect against the osk
                    if (IsPointInRectangle(finalLeft + 1, finalTop + 1, oskRect))
                    {
                        tlCornerInOsk = true;
                    }
                    if (IsPointInRectangle(finalLeft + 1, finalBottom - 1, oskRect))
                    {
                        blCornerInOsk = true;
                    }
                    if (IsPointInRectangle(finalRight - 1, finalTop + 1, oskRect))
                    {
                        trCornerInOsk = true;
                    }
                    if (IsPointInRectangle(finalRight - 1, finalBottom - 1, oskRect))
                    {
                        brCornerInOsk = true;
                    }

                    //we're toast if the oskRect contains the entire nuRect
                    if ((tlCornerInOsk && blCornerInOsk != false && trCornerInOsk != false && brCornerInOsk != false) ||
                        tlOskCornerInRect && trOskCornerInRect != false && blOskCornerInRect != false && brOskCornerInRect != false)
                    {
                        finalWidth = -1;
                        finalHeight = -1;
                    }
                    else if (!tlOskCornerInRect && !trOskCornerInRect && !blOskCornerInRect && !brOskCornerInRect)
                    {
                        //No corner of the osk lies inside, look for an osk edge crossing the rect
                        rectDidOverlap = true;

                        if (OSKLeft >= finalLeft && OSKLeft <= finalRight && OSKTop <= finalTop && OSKBottom >= finalBottom)
                        {
                            overLaps[0] = OSKLeft - finalLeft;
                        }
                        if (OSKTop >= finalTop && OSKTop <= finalBottom && OSKLeft <= finalLeft && OSKRight >= finalRight)
                        {
                            overLaps[1] = OSKTop - finalTop;
                        }
                        if (OSKRight <= finalRight && OSKRight >= finalLeft && OSKTop <= finalTop && OSKBottom >= finalBottom)
                        {
                            overLaps[2] = finalRight - OSKRight;
                        }
                        if (OSKBottom <= finalBottom && OSKBottom >= finalTop && OSKLeft <= finalLeft && OSKRight >= finalRight)
                        {
                            overLaps[3] = finalBottom - OSKBottom;
                        }
                    }
                    else
                    {
                        //get the rect away from the OSK Rect
                        rectDidOverlap = true;

                        // Each obstruction corner inside the field records the distances on its
                        // two sides. A later corner overwrites the value of an earlier one for the
                        // same side.
                        if (tlOskCornerInRect)
                        {
                            overLaps[0] = OSKLeft - finalLeft;
                            overLaps[1] = OSKTop - finalTop;
                        }
                        if (blOskCornerInRect)
                        {
                            overLaps[0] = OSKLeft - finalLeft;
                            overLaps[3] = finalBottom - OSKBottom;
                        }
                        if (trOskCornerInRect)
                        {
                            overLaps[1] = OSKTop - finalTop;
                            overLaps[2] = finalRight - OSKRight;
                        }
                        if (brOskCornerInRect)
                        {
                            overLaps[3] = finalBottom - OSKBottom;
                            overLaps[2] = finalRight - OSKRight;
                        }
                    }

                    // The side with the largest recorded distance is trimmed. Ties keep the first
                    // one in left, top, right, bottom order because the comparison is strict, and
                    // when every value is 0 nothing is trimmed.
                    if (rectDidOverlap)
                    {
                        //next we need to determine what is overlapping the most
                        int indexOfMax = -1;
                        double maxOverlap = 0;
                        for (int i = 0; i < overLaps.Length; i++)
                        {
                            if (overLaps[i] > maxOverlap)
                            {
                                maxOverlap = overLaps[i];
                                indexOfMax = i;
                            }
                        }

                        switch (indexOfMax)
                        {
                            case 0:
                                // Case 0 keeps the part left of the obstruction, and case 2 keeps
                                // the part right of it. Cases 1 and 3 do the same above and below.
                                finalRight = oskRect.Left;
                                finalWidth = finalRight - finalLeft;
                                break;
                            case 1:
                                finalBottom = oskRect.Top;
                                finalHeight = finalBottom - finalTop;
                                break;
                            case 2:
                                finalLeft = oskRect.Right;
                                finalWidth = finalRight - finalLeft;
                                break;
                            case 3:
                                finalTop = oskRect.Bottom;
                                finalHeight = finalBottom - finalTop;
                                break;
                        }
                    }
                }

                //Convert the DPI Value for display
                foregroundLeft = ScalingHelper.getInstance().DPIValueConvert(foregroundLeft);
                foregroundTop = ScalingHelper.getInstance().DPIValueConvert(foregroundTop);
                idealRight = ScalingHelper.getInstance().DPIValueConvert(idealRight);
                idealBottom = ScalingHelper.getInstance().DPIValueConvert(idealBottom);

                foregroundWidth = idealRight - foregroundLeft;
                foregroundHeight = idealBottom - foregroundTop;
                
                //Create the final rect to display
                if (finalLeft < 0 || finalTop < 0 || finalHeight <= 0 || finalWidth <= 0)
                {
                    finalRect = new Rect(0, 0, 0, 0);
                }
                else
                {
                    // On Windows 8 in Metro, a field ending within 20 of the foreground's right or
                    // bottom edge loses 20 in that direction.
                    if (isMetro && VersionUtility.Instance.IsMachineSomeVersionOfWindows8())
                    {
                        if (Math.Abs(idealRight - finalRight) <= 20)
                        {
                            finalWidth -= 20;
                        }

                        if (Math.Abs(idealBottom - finalBottom) <= 20)
                        {
                            finalHeight -= 20;
                        }
                    }
                    finalRect = new Rect(finalLeft, finalTop, finalWidth, finalHeight);
                }

            }
            catch (Exception e)
            {
                //this should not run
                DesktopLogger.WriteLine("Get Visible Rect Unhandled Exception: ", e);
            }

            return finalRect;
        }


        /// <summary>
        /// determines the topmost layer writeableCanvasIndicator; which represents the thing in focus
        /// </summary>
        /// <param name="focusedElementRect"></param>
        /// <param name="myCurrentWriteableIndicators"></param>
        /// <returns></returns>
        public static int GetActiveRectangleIndicator(LinearInterpolation.Point point, List<WriteableIndicator> writeableCanvasIndicators, out WriteableIndicator lastActiveWriteableIndicator)
        {
            // Returns the index of the first indicator whose bounds contain the point, edges
            // included, and hands back that indicator. A null or empty list, or a negative point,
            // is logged and gives -1 with a null indicator.
            int indexOfActiveIndicator = -1;
            lastActiveWriteableIndicator = null;
            try
            {
                if (writeableCanvasIndicators != null && writeableCanvasIndicators.Count > 0)
                {
                    double xValue = point.X;
                    double yValue = point.Y;

                    if (xValue < 0 || yValue < 0)
                    {
                        throw new Exception(
                            string.Format("Point passed in has bad data: [{0},{1}]", xValue, yValue));
                    }

                    for (int i = 0; i < writeableCanvasIndicators.Count; i++)
                    {
                        WriteableIndicator element = writeableCanvasIndicators[i];

                        if (element != null)
                        {
                            // This uses the stored bounds, which include the minimum-size growth,
                            // so the pen can be caught slightly outside a small field.
                            Rect rect = element.mFieldBounds;

                            double left = rect.Left;
                            double top = rect.Top;
                            double width = rect.Width;
                            double height = rect.Height;

                            if (!(left < 0) && !(top < 0) && !(width <= 0) && !(height <= 0)
                                && xValue >= left && xValue <= width + left && yValue >= top && yValue <= height + top)
                            {
                                lastActiveWriteableIndicator = element;
                                indexOfActiveIndicator = i;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    string buildMsg = "";
                    if (writeableCanvasIndicators == null)
                        buildMsg += "_writeableCanvasIndicators was sent in null; - ";
                    else if(writeableCanvasIndicators.Count == 0)
                        buildMsg += "_writeableCanvasIndicators has ZERO count; - ";
                    
                    throw new Exception(buildMsg);
                }

            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("Get Focused Indicator", e);  
                lastActiveWriteableIndicator = null;
                indexOfActiveIndicator = -1;
            }

            return indexOfActiveIndicator;            
        }


        /// <summary>
        /// Determines one of the indicators has NOT been destroyed, and has a FillRule Brush
        /// that is that same as what the osk tells us is the target
        /// the target was reached by the orginal attempt to do an indicator notification on screen
        /// </summary>
        /// <param name="focusedElement"></param>
        /// <param name="myCurrentWriteableIndicators"></param>
        /// <param name="lastActiveWriteableIndicator"></param>
        /// <returns></returns>
        public static int GetActiveRectangleIndicatorBasedOnFocusedAutomationElement(AutomationElementWrapper focusedElement, List<WriteableIndicator> writeableCanvasIndicators, 
            out WriteableIndicator lastActiveWriteableIndicator)
        {
            int indexOfActiveIndicator = -1;
            lastActiveWriteableIndicator = null;

            double xValue;
            double yValue;

            try
            {               

                if (writeableCanvasIndicators != null && writeableCanvasIndicators.Count > 0)
                {

                    // The test point sits 11 units inside the focused element's top-left corner.
                    // It is then converted to canvas units, because indicator bounds are stored
                    // converted.
                    xValue = focusedElement.BoundingRectangle.Left +11;
                    yValue = focusedElement.BoundingRectangle.Top +11;

                    //AWO-242 Issue on Windows 8 : active element rectangle not getting identified.
                    xValue = ScalingHelper.getInstance().DPIValueConvert(xValue);
                    yValue = ScalingHelper.getInstance().DPIValueConvert(yValue);

                    if (xValue < 0 || yValue < 0)
                    {
                        throw new Exception(
                            string.Format("Point passed in has bad data: [{0},{1}]", xValue, yValue));
                    }

                    for (int i = 0; i < writeableCanvasIndicators.Count; i++)
                    {
                        WriteableIndicator element = writeableCanvasIndicators[i];

                        if (element != null)
                        {
                            Rect rect = element.mFieldBounds;
                            
                            double left = rect.Left;
                            double top = rect.Top;
                            double width = rect.Width;
                            double height = rect.Height;

                            if (!(left < 0) && !(top < 0) && !(width <= 0) && !(height <= 0)
                                && xValue >= left && xValue <= width + left && yValue >= top && yValue <= height + top)
                            {
                                lastActiveWriteableIndicator = element;
                                indexOfActiveIndicator = i;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    string buildMsg = "";
                    if (writeableCanvasIndicators == null)
                        buildMsg += "_writeableCanvasIndicators was sent in null; - ";
                    else if (writeableCanvasIndicators.Count == 0)
                        buildMsg += "_writeableCanvasIndicators has ZERO count; - ";

                    throw new Exception(buildMsg);
                }

            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("Get Focused Indicator", e);
                lastActiveWriteableIndicator = null;
                indexOfActiveIndicator = -1;
            }

            return indexOfActiveIndicator;
        }
       

        /// <summary>
        /// This should get the rect of whatever is in the Element perameter
        /// </summary>
        /// <param name="hoveredAutomationElementRect"></param>
        /// <returns></returns>
        public static Rect GetRectangleOfActiveElement(UIA.Rect hoveredAutomationElementRect)
        {
            Rect rect = new Rect(0,0,0,0);

            //Convert DPI setting
            double x = ScalingHelper.getInstance().DPIValueConvert(hoveredAutomationElementRect.Left);
            double y = ScalingHelper.getInstance().DPIValueConvert(hoveredAutomationElementRect.Top);
            double width = ScalingHelper.getInstance().DPIValueConvert(hoveredAutomationElementRect.Width);
            double height = ScalingHelper.getInstance().DPIValueConvert(hoveredAutomationElementRect.Height);

            // The test is strict, so an element at x or y equal to 0 gives the empty rect.
            if (height > 0 && width > 0 && x > 0 && y > 0)
            {
                rect = new Rect(x, y, width, height);
            }

            return rect;
        }
        

        /// <summary>
        /// Destroys every graphic, and the clears the list, this should get run when the Btn Userguide is pressed
        /// before the Userguide is passed in its place
        /// </summary>
        /// <param name="writeableCanvasIndicators"></param>
        public static void DestroyAll(List<WriteableIndicator> writeableCanvasIndicators)
        {
            if (writeableCanvasIndicators != null && writeableCanvasIndicators.Count > 0)
            {
                foreach (WriteableIndicator indicator in writeableCanvasIndicators)
                {
                    indicator.Destroy();
                }

                // Every graphic is taken off the canvas before the list is emptied, so none stays
                // drawn without being listed.
                writeableCanvasIndicators.Clear();
            }
        }


        /// <summary>
        /// True when the first indicator covers less area than the second (overlapping fields keep the larger).
        /// </summary>
        public static bool isSmaller(WriteableIndicator indicator, WriteableIndicator other)
        {
            return indicator.Rectangle.Width * indicator.Rectangle.Height < other.Rectangle.Width * other.Rectangle.Height;
        }

        internal static void DestroyAllExceptActiveIndicator(List<WriteableIndicator> writeableCanvasIndicators, WriteableIndicator lastActiveWriteableIndicator)
        {
            if (writeableCanvasIndicators != null && writeableCanvasIndicators.Count > 0)
            {
                foreach (WriteableIndicator indicator in writeableCanvasIndicators)
                {
                    // Indicators are compared by reference. If lastActiveWriteableIndicator is
                    // null, all of them are removed and the list is left empty.
                    if (indicator != lastActiveWriteableIndicator)
                    {
                        indicator.Destroy();
                    }
                }

                writeableCanvasIndicators.Clear();
                if (lastActiveWriteableIndicator != null)
                    writeableCanvasIndicators.Add(lastActiveWriteableIndicator);
            }
        }

        internal static bool IsPointInRectangle(double x, double y, Rect rect)
        {
            bool theyIntersect = false;
            double left = rect.Left;
            double top = rect.Top;
            double width = rect.Width;
            double height = rect.Height;

            if ((left > 0) && (top > 0) && ((width > 0) || (height > 0)))
            {
                if (x >= left && x <= width + left && y >= top && y <= height + top)
                {
                    theyIntersect = true;
                }
            }

            return theyIntersect;
        }

        #region User Settings for Colors, and Active and Inactive Thickness
        /// <summary>
        /// This is a temporary method that uses Settings
        /// Need to determine if this is the place that it is supposed to get placed in
        /// </summary>
        private static void ReadSettings()
        {           
            string settingColor = SettingsManager.Instance.Get<string>(SettingsKey.WriteableIndicatorBrushColor, SettingsLocation.IniFile);
            Color myFieldColor;

            // An empty, missing or unparsable colour gives green, as a thickness that cannot be
            // read gives its default below.
            if (string.IsNullOrEmpty(settingColor))
                myFieldColor = Colors.Green;
            else
            {
                try
                {
                    myFieldColor = (Color)ColorConverter.ConvertFromString(settingColor);
                }
                catch (Exception)
                {
                    myFieldColor = Colors.Green;
                }
            }

            // One colour feeds both the border and the fill. Visibility comes only from the
            // opacities set in State.
            sFieldBorderBrush = new SolidColorBrush(myFieldColor);
            sFieldFillBrush = new SolidColorBrush(myFieldColor);
        
            try
            {
                // If reading a thickness throws, the value falls back to 2.0 for inactive and 0.4
                // for active.
                sFieldBorderThicknessInactive = SettingsManager.Instance.Get<double>(SettingsKey.WriteableIndicatorThicknessInactive, SettingsLocation.IniFile);
            }
            catch (Exception)
            {
                sFieldBorderThicknessInactive = 2.0;
            }

            try
            {
                sFieldBorderThicknessActive  = SettingsManager.Instance.Get<double>(SettingsKey.WriteableIndicatorThicknessActive, SettingsLocation.IniFile);
            }
            catch (Exception)
            {
                sFieldBorderThicknessActive = 0.4;
            }
        }
        #endregion

        #region Aware State
        /// <summary>
        /// Sets the indicator to Aware, and returns true, only when the edit bubble sticks out of
        /// the indicator both horizontally and vertically while still overlapping it. A bubble
        /// fully inside, or sticking out on one axis only, leaves the state unchanged.
        /// </summary>
        internal static bool AdjustWriteableIndicator(Rect editBubbleRect, WriteableIndicator currentWriteableIndicator)
        {
            bool shouldInform = false;
            
            if (currentWriteableIndicator != null 
                && IsAValidRect(editBubbleRect)
                && IsAValidRect(currentWriteableIndicator.Rectangle))
            {
                double indicatorLeft;
                double indicatorTop;
                double indicatorRight;
                double indicatorBottom;
                double bubbleLeft;
                double bubbleTop;
                double bubbleRight;
                double bubbleBottom;

                indicatorLeft = currentWriteableIndicator.Rectangle.Left;
                indicatorTop = currentWriteableIndicator.Rectangle.Top;
                indicatorRight = indicatorLeft + currentWriteableIndicator.Rectangle.Width;
                indicatorBottom = indicatorTop + currentWriteableIndicator.Rectangle.Height;
                bubbleLeft = editBubbleRect.Left;
                bubbleTop = editBubbleRect.Top;
                bubbleRight = bubbleLeft + editBubbleRect.Width;
                bubbleBottom = bubbleTop + editBubbleRect.Height;
                
                if (!(bubbleLeft >= indicatorLeft && bubbleRight <= indicatorRight && bubbleTop >= indicatorTop && bubbleBottom <= indicatorBottom))
                {
                    if (bubbleLeft < indicatorLeft || bubbleRight > indicatorRight)
                    {
                        // A bubble lying wholly beside or wholly above or below the indicator
                        // throws. There is no catch here, so the exception reaches the caller.
                        if (bubbleRight < indicatorLeft || bubbleLeft > indicatorRight)
                            throw new Exception("How can the Edit Bubble horiztonal sitch have this compared to WriteableIndicator");

                        if (bubbleTop < indicatorTop || bubbleBottom > indicatorBottom)
                        {
                            if (bubbleBottom < indicatorTop || bubbleTop > indicatorBottom)
                                throw new Exception("How can the Edit Bubble vertical sitch compared to WriteableIndicator");

                            shouldInform = true;
                        }
                    }
                }
            }

            if (shouldInform)
                currentWriteableIndicator.State = WriteableIndicator.IndicatorState.Aware;


            return shouldInform;
        }


        private static bool IsAValidRect(Rect rectToBeChecked)
        {
            return (rectToBeChecked.Left >= 0 && rectToBeChecked.Top >= 0 && rectToBeChecked.Width > 0 && rectToBeChecked.Height > 0);
        }


        private static bool IsAValidRect(UIA.Rect rectToBeChecked)
        {
            return (rectToBeChecked.Left >= 0 && rectToBeChecked.Top >= 0 && rectToBeChecked.Width > 0 && rectToBeChecked.Height > 0);
        }


        /// <summary>
        /// The new bounds come from the element's converted rect, without the minimum-size growth.
        /// Nothing is redrawn when that rect is invalid or unchanged.
        /// </summary>
        internal void UpdateOrientation(AutomationElementWrapper currentFocusedElement)
        {
            string failureReason = "";
            UIA.Rect elementRect = currentFocusedElement.BoundingRectangle;
            Rect elementRectTransformed = GetRectangleOfActiveElement(elementRect);
            if (!IsAValidRect(elementRectTransformed))
            {
                failureReason += "currElementRect did not have a valid Rect: " + elementRectTransformed.ToString();
            }
            else if (AreTheseRectEqual(elementRectTransformed, Rectangle))
            {
                failureReason += string.Format("currElementRect [{0}] has same dimensions as curr WI [{1}]", elementRectTransformed.ToString(), this.Rectangle.ToString());
            }
            else
            {
                Rectangle = elementRectTransformed;
                DrawIndicatorRectangle();
            }
        }


        /// <summary>
        /// Invalid rects never compare equal, even to themselves.
        /// </summary>
        private bool AreTheseRectEqual(Rect rect1, Rect rect2)
        {
            return IsAValidRect(rect1) && IsAValidRect(rect2)
                && rect1.Left == rect2.Left 
                && rect1.Top == rect2.Top
                && rect1.Width == rect2.Width
                && rect1.Height == rect2.Height;
        }
        #endregion       


        #region Types
        /// <summary>
        /// Uninitialized must stay first: it is the default value of a new instance's state, and
        /// that is what lets the first State assignment through.
        /// </summary>
        public enum IndicatorState
        {
            /// <summary>
            /// Instance has been created, but no state is yet represented
            /// </summary>
            Uninitialized,
            
            /// <summary>
            /// No user feedback given at this time, program is inactive
            /// </summary>
            Hidden,
            
            /// <summary>
            /// The first level of User experience, where an indicator draws, but is quite transparent
            /// </summary>
            Aware,

            /// <summary>
            /// A state where user has declared interest in using this indicator, but focus is not yet set to the indicator
            /// </summary>
            InactiveVisible,
            
            /// <summary>
            /// The indicator is ready to accept user input at the drop of a hat, can be more shaded than Inactive
            /// </summary>
            ActiveVisible,

            /// <summary>
            /// With Working so closely with Chrome Browser, then with Firefox, IE and realizine they all draw stuff a bit differently
            /// I'm creating a new state that ensures the indicator still works as intended, even if an user places his mouse over it
            /// </summary>
            TransparentVisible
        }

        #endregion

    }
}
