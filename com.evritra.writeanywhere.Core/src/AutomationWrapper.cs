/*
 * Wraps System.Windows.Automation calls so that any exception is logged through DesktopLogger and
 * swallowed instead of reaching the caller. It also provides helpers that compare and convert
 * screen rectangles between the WPF Rect and UIA.Rect types. The wrappers share no state of their
 * own: each one passes its arguments straight to the static Automation class. The Compare wrappers
 * report false on failure, and the other wrappers give no sign of failure at all.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using com.evritra.utilities;
using com.evritra.utilities.Utility;
using Automation = System.Windows.Automation.Automation;

namespace com.evritra.writeanywhere.Core
{
    //
    // We wrap the Automation method calls with try-catch blocks to add 
    // some stability in case of unforeseen exceptions. You may see a chance 
    // for some code-bloat but hopefully it will be worth it.
    //
    public class AutomationWrapper
    {
        public static void Initialize()
        {
            //For the first step we need to ensure we won't fail to configure everything properly
            try
            {
                // Both timeouts share one try block, so if this assignment throws, the transaction
                // timeout below is never set.
                Automation.ConnectionTimeout = 120000; // default timout is 5sec. Here we set it to 120sec. system-wide
                Automation.TransactionTimeout = 120000; // default timout is 2sec, Here we set it to 120sec. system-wide
            }
            catch (Exception e)
            {
                //Silently capture, log and return.
                DesktopLogger.WriteLine("Unhandled Exception in AutomationWrapper.Initialize: ", e);
            }
        }

        public static void AddAutomationFocusChangedEventHandler(AutomationFocusChangedEventHandler automationFocusChangedEventHandler)
        {
            try
            {
                // A failed registration is only logged, so the caller cannot tell whether the
                // handler was actually added.
                Automation.AddAutomationFocusChangedEventHandler(automationFocusChangedEventHandler);
            }
            catch (Exception e)
            {
                //Silently capture, log and return.
                DesktopLogger.WriteLine("Unhandled Exception in AutomationWrapper.AddFocusChangedHandler: ", e);
            }
        }

        public static void RemoveAutomationFocusChangedEventHandler(AutomationFocusChangedEventHandler automationFocusChangedEventHandler)
        {
            try
            {
                // As with registration, a failed removal leaves the caller with no indication that
                // the handler may still be attached.
                Automation.RemoveAutomationFocusChangedEventHandler(automationFocusChangedEventHandler);
            }
            catch (Exception e)
            {
                //Silently capture, log and return.
                DesktopLogger.WriteLine("Unhandled Exception in AutomationWrapper.AddAutomationFocusChangedEventHandler: ", e);
            }
        }

        public static void RemoveAllEventHandlers()
        {
            try
            {
                // Failures are only logged, so handlers may remain registered after this call
                // returns.
                Automation.RemoveAllEventHandlers();
            }
            catch (Exception e)
            {
                //Silently capture, log and return.
                DesktopLogger.WriteLine("Unhandled Exception in AutomationWrapper.RemoveAllEventHandlers:", e);
            }
        }

        public static void AddAutomationPropertyChangedEventHandler(AutomationElement automationElement, TreeScope scope, AutomationPropertyChangedEventHandler eventHandler, params AutomationProperty[] properties)
        {
            try
            {
                // The params array is passed on unchanged, and any failure is logged rather than
                // reported.
                Automation.AddAutomationPropertyChangedEventHandler(automationElement, scope, eventHandler, properties);
            }
            catch (Exception e)
            {
                //Silently capture, log and return.
                DesktopLogger.WriteLine("Unhandled Exception in AutomationWrapper.AddAutomationPropertyChangedEventHandler: ", e);
            }
        }

        public static bool Compare(AutomationElement element1, AutomationElement element2)
        {
            // Starting at false means an exception from Automation.Compare is reported as "not
            // equal" instead of propagating.
            bool comparisonResult = false;

            try
            {
                comparisonResult = Automation.Compare(element1, element2);
            }
            catch (Exception exception)
            {
                //Silently capture, log and return.
                DesktopLogger.WriteLine("AutomationWrapper.Compare threw an Exception: ", exception);
            }

            return comparisonResult;
        }

        public static bool Compare(AutomationElementWrapper element1, AutomationElementWrapper element2)
        {
            bool comparisonResult = false;

            try
            {
                // Two null wrappers count as equal, and one null wrapper against a non-null one
                // counts as unequal. Only when both wrappers exist are their Element values
                // compared, and any exception thrown inside this block also yields false.
                if (element1 == null && element2 == null)
                {
                    comparisonResult = true;
                }
                else if (element1 == null || element2 == null)
                {
                    comparisonResult = false;
                }
                else
                {
                    comparisonResult = Automation.Compare(element1.Element, element2.Element);
                }
            }
            catch (Exception exception)
            {
                //Silently capture, log and return.
                DesktopLogger.WriteLine("AutomationWrapper.Compare threw an Exception: ", exception);
            }

            return comparisonResult;
        }

        public static bool IsAValidRect(UIA.Rect rectToBeChecked)
        {
            // Requires a non-negative origin and a strictly positive size. For example, (0,0,10,5)
            // passes, while (-1,0,10,5) fails and so does any rect with zero width.
            return (rectToBeChecked.Left >= 0) && (rectToBeChecked.Top >= 0) && (rectToBeChecked.Width > 0) && (rectToBeChecked.Height > 0);
        }

        public static bool TheseRectanglesAreSizedDifferently(UIA.Rect rect1, UIA.Rect rect2)
        {
            bool theseRectanglesAreSizedDifferently = false;

            // Uses exact != comparisons with no tolerance, unlike AreDoublesEqual. The else-if
            // chain stops at the first field that differs and returns true.
            if (rect1.Top != rect2.Top)
            {
                theseRectanglesAreSizedDifferently = true;
            }
            else if (rect1.Left != rect2.Left)
            {
                theseRectanglesAreSizedDifferently = true;
            }
            else if (rect1.Width != rect2.Width)
            {
                theseRectanglesAreSizedDifferently = true;
            }
            else if (rect1.Height != rect2.Height)
            {
                theseRectanglesAreSizedDifferently = true;
            }

            return theseRectanglesAreSizedDifferently;
        }

        public static bool TheseRectsIndicateADifferentScreen(UIA.Rect elementRect, UIA.Rect rootElementRect)
        {
            bool theseRectsIndicateADifferentScreen = false;

            // Returns true when either rectangle's right edge or bottom edge is at or below zero,
            // meaning it lies wholly left of or above the origin. For example, Left -1920 with
            // Width 1920 gives a right edge of 0, so the result is true.
            if ((rootElementRect.Left + rootElementRect.Width) <= 0 || (rootElementRect.Top + rootElementRect.Height) <= 0 ||
                (elementRect.Left + elementRect.Width) <= 0 || (elementRect.Top + elementRect.Height) <= 0)
            {
                theseRectsIndicateADifferentScreen = true;
            }

            return theseRectsIndicateADifferentScreen;
        }

        public static UIA.Rect GetUIARectFromRect(Rect rect)
        {
            // Validity here is judged by RectangleUtility. An invalid source maps to the all-zero
            // rect that IsAnEmptyRectangle recognises.
            if (RectangleUtility.IsAValidRect(rect))
            {
                return new UIA.Rect(rect.Left, rect.Top, rect.Width, rect.Height);
            }
            return new UIA.Rect(0, 0, 0, 0);
        }

        public static Rect GetRectFromUIARect(UIA.Rect rect)
        {
            // Uses this class's IsAValidRect, so a rect with a negative origin, such as one on a
            // monitor left of the primary, converts to (0,0,0,0).
            if (IsAValidRect(rect))
            {
                return new Rect(rect.Left, rect.Top, rect.Width, rect.Height);
            }
            return new Rect(0, 0, 0, 0);
        }

        public static bool IsAnEmptyRectangle(UIA.Rect rect)
        {
            // Detects the all-zero rect produced by the conversion methods. Any single non-zero
            // field makes the result false.
            return (rect.Left == 0 && rect.Top == 0 && rect.Width == 0 && rect.Height == 0);
        }

        public static bool TheseRectanglesAreSizedDifferently(UIA.Rect rect1, Rect rect2)
        {
            bool theseRectanglesAreSizedDifferently = false;

            // Mixed-type overload that keeps the same exact, first-difference logic as the
            // UIA.Rect version.
            if (rect1.Top != rect2.Top)
            {
                theseRectanglesAreSizedDifferently = true;
            }
            else if (rect1.Left != rect2.Left)
            {
                theseRectanglesAreSizedDifferently = true;
            }
            else if (rect1.Width != rect2.Width)
            {
                theseRectanglesAreSizedDifferently = true;
            }
            else if (rect1.Height != rect2.Height)
            {
                theseRectanglesAreSizedDifferently = true;
            }

            return theseRectanglesAreSizedDifferently;
        }

        public static bool TheseRectanglesAreEquivalentAndOnACommonPlane(UIA.Rect rect1, UIA.Rect rect2) 
        {
            // Height and width must both match within tolerance, but the position needs only one
            // shared edge. For example, (0,0,10,10) and (0,50,10,10) share Left, so the result is
            // true.
            bool rectanglesAreEquivalent = AreDoublesEqual(rect1.Height, rect2.Height) &&
                AreDoublesEqual(rect1.Width, rect2.Width);

            bool rectanglesAreOnCommonPlane = AreDoublesEqual(rect1.Left, rect2.Left) ||
                                              AreDoublesEqual(rect1.Top, rect2.Top);

            return rectanglesAreEquivalent && rectanglesAreOnCommonPlane;
        }

        public static bool AreDoublesEqual(double d1, double d2, double precision = 0.001d)
        {
            // Uses an absolute tolerance, 0.001 by default, and takes the absolute value of
            // precision so a negative value behaves like a positive one. For example, 1.0005
            // against 1.0 gives a difference of 0.0005, which is within 0.001, so the result is
            // true.
            return Math.Abs(d1 - d2) <= Math.Abs(precision);
        }

    }
}
