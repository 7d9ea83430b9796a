/*
 * Wraps a UI Automation element so that reading its properties and patterns, or searching its
 * tree, returns a fallback (empty string, false, -1, null or a wrapper holding no element) instead
 * of throwing. The constructor builds a CacheRequest for a fixed set of properties and patterns.
 * FindAll and FindFirst activate that request, so the elements they find carry the cache, and the
 * cached readers refresh it before each read and fall back to live queries when the cached read
 * throws. String helpers turn names such as "ControlTypeProperty" or "Scroll.VerticallyScrollable"
 * into automation properties or pattern properties by reflection and compare them with text
 * values. The two ResolveDependency overloads use these helpers to test a dependency's source
 * condition and apply its target effect, while BoundingRectangle trims a fixed margin from
 * scrollable elements and two helpers send window messages to native handles.
 */
using System;
using System.Collections.Generic;
using Accessibility;
using System.Windows.Automation;
using System.Reflection;
using System.Linq;
using System.Windows.Threading;


namespace com.evritra.writeanywhere.Core
{
    /// <summary>
    /// The wrapped element may be null. Most members check for it or catch the resulting exception
    /// and return a fallback, but SetFocus throws instead.
    /// </summary>
    public class AutomationElementWrapper
    {
        /// <summary>
        /// Margin taken off the width or height of a scrollable element by BoundingRectangle. It is
        /// applied only when that side is larger than 30, so a trimmed side stays positive.
        /// </summary>
        private const double TEXTFIELDSCROLLDIMENSION = 30;
        private AutomationElement _element;
        /// <summary>
        /// Overwritten on every BoundingRectangle read, and no other member reads it.
        /// </summary>
        private UIA.Rect _boundingRectangle;  //To avoid recalling current
        /// <summary>
        /// Built once per wrapper by InitCaching. It is activated around FindAll and FindFirst and
        /// passed to GetUpdatedCache by UpdateCachedElement.
        /// </summary>
        private CacheRequest _cacheRequest;
        private IDisposable _cacheActivation;

        public AutomationElement Element
        {
            get
            {
                return _element;
            }
        }

        /// <summary>
        /// Like the other simple readers below, it queries the live value through Current rather
        /// than the cache. A null element and any failure both give an empty string, so callers
        /// cannot tell a missing element from an element with no id.
        /// </summary>
        public String AutomationId
        {
            get
            {
                String _automationid;
                try
                {
                    if (null != _element)
                        _automationid = _element.Current.AutomationId;
                    else
                        throw new Exception("_element is null");
                }
                catch
                {
                    _automationid = "";
                }
                return _automationid;
            }
        }

        /// <summary>
        /// Each read queries the live rectangle again and then trims the scroll margin. For a 200
        /// by 100 element that scrolls only vertically, Width becomes 170 and Height stays 100, and
        /// a side of 30 or less is never trimmed. IsScrollable and the two direction checks each go
        /// through TryGetCachedPattern, so one read may refresh the cache up to three times.
        /// </summary>
        public UIA.Rect BoundingRectangle
        {
            get
            {
                try
                {
                    _boundingRectangle = Current.BoundingRectangle;
                    if (IsScrollable() == true)
                    {
                        if (_boundingRectangle.Width > TEXTFIELDSCROLLDIMENSION)
                        {
                            // Vertical scrollability reduces the width and horizontal
                            // scrollability reduces the height, each independently of the other.
                            if (IsVerticallyScrollable() == true)
                            {
                                _boundingRectangle.Width = _boundingRectangle.Width - TEXTFIELDSCROLLDIMENSION;
                            }
                        }

                        if (_boundingRectangle.Height > TEXTFIELDSCROLLDIMENSION)
                        {
                            if (IsHorizontallyScrollable() == true)
                            {
                                _boundingRectangle.Height = _boundingRectangle.Height - TEXTFIELDSCROLLDIMENSION;
                            }
                        }
                    }
                }
                catch
                {
                    // Any exception, whether from reading the rectangle or from the scroll checks,
                    // leaves a rectangle with all four values zero as the result.
                    _boundingRectangle = new UIA.Rect(0,0,0,0);
                }
                return _boundingRectangle;
            }
        }

        public String ClassName
        {
            get
            {
                String strClassName = "";
                try
                {
                    if (null != _element)
                        strClassName = _element.Current.ClassName;
                    else
                        throw new Exception("_element is null");
                }
                catch
                {
                    strClassName = "";
                }
                return strClassName;
            }
        }

        /// <summary>
        /// Unlike AutomationId and Name, a null element does not throw here; it just keeps the
        /// empty default. A successful read gives the programmatic name of the control type, such
        /// as "ControlType.Edit".
        /// </summary>
        public String ControlTypeProgrammaticName
        {
            get
            {
                string strControlTypeProgrammaticName = "";
                try
                {
                    if (null != _element)
                    {
                        strControlTypeProgrammaticName = _element.Current.ControlType.ProgrammaticName;
                    }
                }
                catch
                {
                    strControlTypeProgrammaticName = "";
                }
                return strControlTypeProgrammaticName;
            }
        }

        /// <summary>
        /// This reader and the boolean readers below return false both for a null element and for
        /// any read failure, which callers cannot tell apart from a real false.
        /// </summary>
        public Boolean HasKeyboardFocus
        {
            get
            {
                Boolean bHasKeyboardFocus = false;
                try
                {
                    if (null != _element)
                    {
                        bHasKeyboardFocus = _element.Current.HasKeyboardFocus;
                    }
                }
                catch
                {
                    bHasKeyboardFocus = false;
                }
                return bHasKeyboardFocus;
            }
        }

        public Boolean IsKeyboardFocusable
        {
            get
            {
                Boolean bIsKeyboardFocusable = false;
                try
                {
                    if (null != _element)
                    {
                        bIsKeyboardFocusable = _element.Current.IsKeyboardFocusable;
                    }
                }
                catch
                {
                    bIsKeyboardFocusable = false;
                }
                return bIsKeyboardFocusable;
            }
        }
        public Boolean IsPasswordElement
        {
            get
            {
                Boolean bIsPasswordElement = false;
                try
                {
                    if (null != _element)
                    {
                        bIsPasswordElement = _element.Current.IsPassword;
                    }
                }
                catch
                {
                    bIsPasswordElement = false;
                }
                return bIsPasswordElement;
            }
        }

        public String Name
        {
            get
            {
                string strElementName = "";
                try
                {
                    if (null != _element)
                        strElementName = _element.Current.Name;
                    else
                        throw new Exception("_element is null");
                }
                catch
                {
                    strElementName = "";
                }
                return strElementName;
            }
        }

        public String AriaProperties
        {
            get
            {
                string strAriaProperies = "";
                try
                {
                    if (null != _element)
                        strAriaProperies = _element.Current.AriaProperties;
                    else
                        throw new Exception("_element is null");
                }
                catch
                {
                    strAriaProperies = "";
                }
                return strAriaProperies;
            }
        }

        /// <summary>
        /// A null element raises NullReferenceException inside the try, and the empty catch
        /// swallows it, so -1 is returned both for a null element and for a failed read.
        /// </summary>
        public int NativeWindowHandle
        {
            get
            {
                int nAutomationNativeWindowHandle = -1;
                try
                {
                    nAutomationNativeWindowHandle = _element.Current.NativeWindowHandle;
                }
                catch
                {
                }
                return nAutomationNativeWindowHandle;
            }
        }

        /// <summary>
        /// Returns a default-constructed information value when the element is null or the live
        /// read fails. BoundingRectangle depends on its own catch when reading such a value.
        /// </summary>
        public AutomationElement.AutomationElementInformation Current
        {
            get
            {
                AutomationElement.AutomationElementInformation _automationElementInformation = new AutomationElement.AutomationElementInformation();
                try
                {
                    if (null != _element)
                        _automationElementInformation = _element.Current;
                }
                catch
                {
                    _automationElementInformation = new AutomationElement.AutomationElementInformation();
                }
                return _automationElementInformation;
            }
        }

        /// <summary>
        /// Returns null when the focused-element lookup throws. RootElement, FromPoint and
        /// FindFirst instead return a wrapper around a null element, so callers must check for both
        /// forms.
        /// </summary>
        public static AutomationElementWrapper FocusedElement
        {
            get
            {
                try
                {
                    return new AutomationElementWrapper(AutomationElement.FocusedElement);
                }
                catch
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Always returns a wrapper, which holds null when the desktop root cannot be obtained.
        /// </summary>
        public static AutomationElementWrapper RootElement
        {
            get
            {
                AutomationElement _root = null;
                try
                {
                    _root = AutomationElement.RootElement;
                }
                catch
                {
                    _root = null;
                }
                return new AutomationElementWrapper(_root);
            }
        }

        /// <summary>
        /// Any element, including null, is accepted. The cache request is prepared at once so that
        /// searches and cached reads can use it immediately.
        /// </summary>
        public AutomationElementWrapper(AutomationElement element)
        {
            _element = element;
            _cacheRequest = new CacheRequest();
            InitCaching();
        }

        /// <summary>
        /// Lists the properties and patterns fetched in one round trip whenever the request is
        /// active or refreshed. TreeScope.Element caches them for each element itself only, not for
        /// its children or descendants.
        /// </summary>
        private void InitCaching()
        {
            _cacheRequest.Add(AutomationElement.NameProperty);
            _cacheRequest.Add(AutomationElement.ClassNameProperty);
            _cacheRequest.Add(AutomationElement.AutomationIdProperty);
            _cacheRequest.Add(AutomationElement.ProcessIdProperty);
            _cacheRequest.Add(AutomationElement.BoundingRectangleProperty);
            _cacheRequest.Add(AutomationElement.ControlTypeProperty);
            _cacheRequest.Add(AutomationElement.NativeWindowHandleProperty);
            _cacheRequest.Add(AutomationElement.IsEnabledProperty);
            _cacheRequest.Add(SelectionItemPattern.Pattern);
            _cacheRequest.Add(SelectionItemPattern.SelectionContainerProperty);
            _cacheRequest.Add(ValuePattern.Pattern);
            _cacheRequest.Add(LegacyIAccessiblePattern.Pattern);
            _cacheRequest.Add(ScrollPattern.Pattern);
            _cacheRequest.Add(ScrollItemPattern.Pattern);
            _cacheRequest.TreeScope = TreeScope.Element;
        }

        /// <summary>
        /// Called by the cached readers before every read, so each cached read costs a round trip.
        /// The values it returns are current as of that call, not as of the wrapper's creation.
        /// </summary>
        private void UpdateCachedElement()
        {
            // Replaces _element with the refreshed copy. If the refresh fails, GetUpdatedCache
            // returns null and _element is kept, so later calls on this wrapper still reach it.
            if (null != _element)
                _element = GetUpdatedCache(_cacheRequest) ?? _element; // We are using GetUpdatedCache because GetCachedPropertyValue always retrieves Value of the default property from the Cache
        }

        /// <summary>
        /// The cache request is active only inside the using block and only on the calling thread,
        /// so each element found here arrives with the listed properties already cached. Returns
        /// null for a null element or on failure.
        /// </summary>
        public AutomationElementCollection FindAll(TreeScope scope, Condition condition)
        {
            AutomationElementCollection _automationElementCollection = null;
            
            try
            {
                using (_cacheRequest.Activate())
                {
                    if (null != _element)
                        _automationElementCollection = _element.FindAll(scope, condition);
                }
            }
            catch
            {
                _automationElementCollection = null;
            }
            return _automationElementCollection;
        }

        /// <summary>
        /// Always returns a new wrapper. When nothing matches, the element is null or the search
        /// throws, that wrapper holds a null element, so callers should test its Element rather
        /// than the returned reference.
        /// </summary>
        public AutomationElementWrapper FindFirst(TreeScope scope, Condition condition)
        {
            
            AutomationElement _automationElement = null;
            try
            {
                using (_cacheRequest.Activate())
                {
                    if (null != _element)
                        _automationElement = _element.FindFirst(scope, condition);
                }
            }
            catch
            {
                _automationElement = null;
            }
            return new AutomationElementWrapper(_automationElement);
        }

        /// <summary>
        /// Unlike FromPoint, a failing lookup here yields null rather than a wrapper.
        /// </summary>
        public static AutomationElementWrapper FromHandle(IntPtr hwnd)
        {
            try
            {
                return new AutomationElementWrapper(AutomationElement.FromHandle(hwnd));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the raw element, not a wrapper, or null when the conversion throws.
        /// </summary>
        public static AutomationElement FromIAccessible(IAccessible acc, int childId)
        {
            try
            {
                return AutomationElement.FromIAccessible(acc, childId);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A failed hit test still yields a wrapper, holding a null element.
        /// </summary>
        public static AutomationElementWrapper FromPoint(System.Windows.Point pt)
        {
            AutomationElement _automaitionElement;
            try
            {
                _automaitionElement = AutomationElement.FromPoint(pt);
            }
            catch
            {
                _automaitionElement = null;
            }
            return new AutomationElementWrapper(_automaitionElement);
        }
        
        /// <summary>
        /// Refreshes the cache and then reads the value from it. If the cached read throws, for
        /// instance on a null element or a property outside the cache request, the catch retries
        /// with a live read and returns null only if that fails too.
        /// </summary>
        public Object GetCachedPropertyValue(AutomationProperty property)
        {
            try
            {
                UpdateCachedElement();
                if (null != _element)
                    return _element.GetCachedPropertyValue(property);
                else
                    throw new Exception("_element is null");
            }
            catch
            {
                try
                {
                    return GetCurrentPropertyValue(property);
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Follows the same refresh-then-fallback path as the single-argument overload, passing
        /// ignoreDefaultValue to both the cached and the live read.
        /// </summary>
        public Object GetCachedPropertyValue(AutomationProperty property, Boolean ignoreDefaultValue)
        {
            try
            {
                UpdateCachedElement();
                if (null != _element)
                    return _element.GetCachedPropertyValue(property, ignoreDefaultValue);
                else
                    throw new Exception("_element is null");
            }
            catch
            {
                try
                {
                    return GetCurrentPropertyValue(property, ignoreDefaultValue);
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the point (0,0) for a null element or when no clickable point exists, so a real
        /// target at the origin looks the same. TryGetClickablePoint reports the difference.
        /// </summary>
        public System.Windows.Point GetClickablePoint()
        {
            System.Windows.Point _automaitionElementClickablePoint;
            try
            {
                if (null != _element)
                    _automaitionElementClickablePoint = _element.GetClickablePoint();
                else
                    throw new Exception("_element is null");
            }
            catch
            {
                _automaitionElementClickablePoint = new System.Windows.Point();
            }
            return _automaitionElementClickablePoint;
        }

        /// <summary>
        /// Live lookup with no cache. GetCurrentPattern throws for a pattern the element does not
        /// support, so that case gives null here, the same as a null element.
        /// </summary>
        public Object GetCurrentPattern(AutomationPattern pattern)
        {
            try
            {
                if (null != _element)
                    return _element.GetCurrentPattern(pattern);
                else
                    throw new Exception("_element is null");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Live read without the cache; returns null for a null element and on any failure.
        /// </summary>
        public Object GetCurrentPropertyValue(AutomationProperty property)
        {
            try
            {
                if (null != _element)
                    return _element.GetCurrentPropertyValue(property);
                else
                    throw new Exception("_element is null");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// When ignoreDefaultValue is true, UI Automation returns AutomationElement.NotSupported
        /// for an unsupported property instead of the property's default value.
        /// </summary>
        public Object GetCurrentPropertyValue(AutomationProperty property, Boolean ignoreDefaultValue)
        {
            try
            {
                if (null != _element)
                    return _element.GetCurrentPropertyValue(property, ignoreDefaultValue);
                else
                    throw new Exception("_element is null");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Declared with new, so it hides object.GetHashCode only when called through this type.
        /// Dictionaries and sets call the virtual object.GetHashCode and so do not use it. Returns
        /// the wrapped element's hash, or -1 for a null element.
        /// </summary>
        public new Int32 GetHashCode()
        {
            try
            {
                if (null != _element)
                    return _element.GetHashCode();
                else
                    throw new Exception("_element is null in GetHashCode");
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns the runtime id array UI Automation assigns to the element, or null for a null
        /// element or on failure.
        /// </summary>
        public Int32[] GetRuntimeId()
        {
            try
            {
                if (null != _element)
                    return _element.GetRuntimeId();
                else
                    throw new Exception("_element is null, in GetRuntimeId");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null, not an empty array, for a null element or on failure;
        /// GetSupportedProperties below behaves the same way.
        /// </summary>
        public AutomationPattern[] GetSupportedPatterns()
        {
            try
            {
                if (null != _element)
                    return _element.GetSupportedPatterns();
                else
                    throw new Exception("_element is null in GetSupported Patterns");
            }
            catch
            {
                return null;
            }
        }

        public AutomationProperty[] GetSupportedProperties()
        {
            try
            {
                if (null != _element)
                    return _element.GetSupportedProperties();
                else
                    throw new Exception("_element is null in GetSuppoerted Properties");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Uses whatever request is passed in, not necessarily this wrapper's own. It returns null
        /// on failure, which UpdateCachedElement treats as a reason to keep the current element.
        /// </summary>
        public AutomationElement GetUpdatedCache(CacheRequest request)
        {
            try
            {
                if (null != _element)
                    return _element.GetUpdatedCache(request);
                else
                    throw new Exception("_element is null in GetUpdatedCache");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike the other members, failure propagates here. A null element or a provider error is
        /// rethrown as a new exception whose inner exception holds the cause.
        /// </summary>
        public void SetFocus()
        {
            try
            {
                if (null != _element)
                    _element.SetFocus();
                else
                    throw new System.Exception("Automation Element is null (_element member in AEW)");
            }
            catch(System.Exception e)
            {
                throw new System.Exception("Automation Element SetFocus: Focus Set Unsuccessfully", e);
            }
        }

        /// <summary>
        /// The out value starts as a plain object so that it is never unassigned. Only an exception
        /// leads to the live TryGetCurrentPattern fallback; a pattern that is simply absent from
        /// the refreshed cache makes the underlying call return false without any live lookup. The
        /// finally block then makes the result true exactly when patternObject is non-null.
        /// </summary>
        public Boolean TryGetCachedPattern(AutomationPattern pattern, out object patternObject)
        {
            Boolean bFoundStatus = false;
            patternObject = new Object(); // Setting to blank object to avoid out null parameter error
            try
            {
                UpdateCachedElement();
                if (null != _element)
                    bFoundStatus = _element.TryGetCachedPattern(pattern, out patternObject);
                else
                    throw new Exception("_element is null");
            }
            catch
            {
                bFoundStatus = TryGetCurrentPattern(pattern, out patternObject);
            }
            finally
            {
                bFoundStatus = (null != patternObject) ? true : false;
            }
            return bFoundStatus;
        }

        /// <summary>
        /// For a null element or on failure, pt is reset to (0,0) and false is returned. Otherwise
        /// both the result and the point come straight from UI Automation.
        /// </summary>
        public Boolean TryGetClickablePoint(out System.Windows.Point pt)
        {
            Boolean ret = false;
            pt = new System.Windows.Point();
            try
            {
                if (null != _element)
                    ret = _element.TryGetClickablePoint(out pt);
                else
                    throw new Exception("_element is null");
            }
            catch
            {
                pt = new System.Windows.Point();
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Works like TryGetCachedPattern but without the cache. The catch sets patternObject to
        /// null, and the finally block ties the return value to whether it is non-null, so failures
        /// report false.
        /// </summary>
        public Boolean TryGetCurrentPattern(AutomationPattern pattern, out Object patternObject)
        {
            Boolean bFoundStatus = false;
            patternObject = new Object();
            try
            {
                if (null != _element)
                    bFoundStatus = _element.TryGetCurrentPattern(pattern, out patternObject);
                else
                    throw new Exception("_element is null");
            }
            catch
            {
                patternObject = null;
            }
            finally
            {
                bFoundStatus = (null != patternObject) ? true : false;
            }
            return bFoundStatus;
        }

        /// <summary>
        /// name has the form "Pattern.Property", for example "Scroll.VerticallyScrollable". Only
        /// the text between the first and second dot is used as the property name, and a name
        /// without a dot, or a null name, yields false. The pattern is chosen by substring, testing
        /// Value first, so "LegacyIAccessible.Value" is looked up on ValuePattern.
        /// </summary>
        public Boolean HasPatternPropertyWithValue(String name, String value)
        {
            Boolean bResult = false;
            try
            {
                if (name.Contains('.'))
                {
                    var subName = name.Split(new char[] { '.' })[1];

                    if (name.Contains("Value"))
                    {
                        bResult = GetResultFromPattern(ValuePattern.Pattern, typeof(ValuePattern), subName, value);
                    }
                    else if (name.Contains("LegacyIAccessible"))
                    {
                        bResult = GetResultFromPattern(LegacyIAccessiblePattern.Pattern, typeof(LegacyIAccessiblePattern), subName, value);
                    }
                    else if (name.Contains("Scroll"))
                    {
                        bResult = GetResultFromPattern(ScrollPattern.Pattern, typeof(ScrollPattern), subName, value);
                    }
                }
            }
            catch
            {
            }
            return bResult;
        }

        /// <summary>
        /// Fetches the pattern through the cache path, reads its Current information and hands that
        /// to Check. The cast follows the type argument, so basePattern and type must name the same
        /// pattern. A pattern the element lacks, or a type other than the three listed, gives
        /// false.
        /// </summary>
        private Boolean GetResultFromPattern(AutomationPattern basePattern, Type type, String patternpropName, String value)
        {
            Boolean bResult = false;
            Object result = null;
            try
            {
                TryGetCachedPattern(basePattern, out result);
                if (result != null)
                {
                    if (type == typeof(ValuePattern))
                    {
                        ValuePattern.ValuePatternInformation vpatInformation = ((ValuePattern)result).Current;
                        bResult = Check(vpatInformation, patternpropName, value);
                    }
                    else if (type == typeof(LegacyIAccessiblePattern))
                    {
                        LegacyIAccessiblePattern.LegacyIAccessiblePatternInformation LIAPatInformation = ((LegacyIAccessiblePattern)result).Current;
                        bResult = Check(LIAPatInformation, patternpropName, value);
                    }
                    else if (type == typeof(ScrollPattern))
                    {
                        ScrollPattern.ScrollPatternInformation scrollPatInformation = ((ScrollPattern)result).Current;
                        bResult = Check(scrollPatInformation, patternpropName, value);
                    }
                }
            }
            catch
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Uses the same case-sensitive substring dispatch as HasPatternPropertyWithValue, again
        /// testing Value first, but only reports whether the pattern is available. No dot is
        /// needed, so "Scroll" works, which is exactly what IsScrollable passes.
        /// </summary>
        public Boolean HasPatternProperty(String name)
        {
            Boolean bResult = false;
            try
            {
                if (String.IsNullOrEmpty(name))
                {
                    return bResult;
                }
                else
                {
                    Object result=null;
                    if (name.Contains("Value"))
                    {
                        TryGetCachedPattern(ValuePattern.Pattern, out result);
                        if (result != null)
                            bResult = true;
                    }
                    else if (name.Contains("LegacyIAccessible"))
                    {
                        TryGetCachedPattern(LegacyIAccessiblePattern.Pattern, out result);
                        if (result != null)
                            bResult = true;
                    }
                    else if (name.Contains("Scroll"))
                    {
                        TryGetCachedPattern(ScrollPattern.Pattern, out result);
                        if (result != null)
                            bResult = true;
                    }
                }
            }
            catch
            {
            }
            return bResult;
        }
        /// <summary>
        /// name is the field name of an AutomationElement property, such as "ControlTypeProperty"
        /// or "IsEnabledProperty", and value is its text. Both sides are compared as strings:
        /// control types by programmatic name, everything else by ToString. For example,
        /// "IsEnabledProperty" with "true" becomes the boolean true, whose text "True" matches a
        /// live True. The live value is read directly rather than from the cache, and an unknown
        /// name, a null or empty value on either side, or any exception gives false.
        /// </summary>
        public Boolean HasPropertyWithValue(String name, String value)
        {
            Boolean bResult = false;
            try
            {
                Object convertedValue = ConvertPropertyValueFormat(name, value);
                AutomationProperty automationproperty = GetAutomationProperty(name);
                if (automationproperty != null)
                {
                    Object currvalue = GetCurrentPropertyValue(automationproperty);
                    if (convertedValue != null & currvalue != null)
                    {
                        String strcurrvalue = "";
                        String strconvertedvalue = "";
                        if (currvalue is ControlType)
                        {
                            strcurrvalue = ((ControlType)currvalue).ProgrammaticName;
                            strconvertedvalue = ((ControlType)convertedValue).ProgrammaticName;
                        }
                        else
                        {
                            strcurrvalue = currvalue.ToString();
                            strconvertedvalue = convertedValue.ToString();
                        }
                            bResult = (!String.IsNullOrEmpty(strconvertedvalue) && !String.IsNullOrEmpty(strcurrvalue)) ? (strconvertedvalue == strcurrvalue) : false;

                        }
                }
            }
            catch
            {
            }
            return bResult;
        }

        /// <summary>
        /// Called on a candidate source element. When its name contains the dependency's source
        /// name and the source condition holds, as either a pattern property or a plain property, a
        /// "disable" effect in any case removes targets from allFields. A target name of "all" in
        /// any case empties the list; any other name removes every wrapper whose Name contains it,
        /// and other effects leave the list unchanged. The list is locked only while it changes, so
        /// other threads using it must lock the same list object.
        /// </summary>
        public void ResolveDependency(Dependency dependency, ref List<AutomationElementWrapper> allFields)
        {
            try
            {
                // Element.Current throws for a null element, and the catch then leaves the list
                // unchanged.
                if (Element.Current.Name.Contains(dependency.Source.Name))
                {

                    if (HasPatternPropertyWithValue(dependency.Source.ConditionLHS, dependency.Source.ConditionRHS) || HasPropertyWithValue(dependency.Source.ConditionLHS, dependency.Source.ConditionRHS))
                    {
                        Target target = dependency.Target;
                        if (target.Effect.ToLower() == "disable")
                        {
                            lock (allFields)
                            {
                                if (target.Name.ToLower() == "all")
                                {
                                    allFields.Clear();

                                }
                                else
                                    allFields.RemoveAll(e => e.Name.Contains(target.Name));
                            }
                        }
                    }
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Called on a candidate target element. It searches rootWrapper's whole subtree for the
        /// first Document, Pane, Edit or ComboBox named like the source, ignoring case, and tests
        /// only that source's pattern-property condition. The result is true only when the effect
        /// is "enable" and the condition holds. "disable", any other effect, a failed condition, a
        /// name mismatch or any exception all give false.
        /// </summary>
        public Boolean ResolveDependency(Dependency dependency, AutomationElementWrapper rootWrapper)
        {
            Boolean bEnableTarget = false;
            try
            {
                if (Element.Current.Name.Contains(dependency.Target.Name))
                {

                    //Find the source of current dependency
                    List<Condition> conditions = new List<Condition>();
                    // Each control type is converted from its name by ConvertPropertyValueFormat.
                    // IgnoreCase affects only string comparisons, so it matters for the name
                    // condition added below.
                    conditions.Add(new PropertyCondition(GetAutomationProperty("ControlTypeProperty"), ConvertPropertyValueFormat("ControlTypeProperty", "Document"), PropertyConditionFlags.IgnoreCase));
                    conditions.Add(new PropertyCondition(GetAutomationProperty("ControlTypeProperty"), ConvertPropertyValueFormat("ControlTypeProperty", "Pane"), PropertyConditionFlags.IgnoreCase));
                    conditions.Add(new PropertyCondition(GetAutomationProperty("ControlTypeProperty"), ConvertPropertyValueFormat("ControlTypeProperty", "Edit"), PropertyConditionFlags.IgnoreCase));
                    conditions.Add(new PropertyCondition(GetAutomationProperty("ControlTypeProperty"), ConvertPropertyValueFormat("ControlTypeProperty", "ComboBox"), PropertyConditionFlags.IgnoreCase));
                    OrCondition orControlTypeProp = new OrCondition(conditions.ToArray());
                    conditions.Clear();
                    conditions.Add(new PropertyCondition(GetAutomationProperty("NameProperty"), ConvertPropertyValueFormat("NameProperty", dependency.Source.Name), PropertyConditionFlags.IgnoreCase));
                    conditions.Add(orControlTypeProp);
                    AndCondition andSourceCondition = new AndCondition(conditions.ToArray());

                    // FindFirst never returns null. When no source matches, the wrapper holds a
                    // null element, HasPatternPropertyWithValue returns false for it, and the
                    // result stays false.
                    AutomationElementWrapper source = rootWrapper.FindFirst(TreeScope.Subtree, andSourceCondition);
                    if (source != null)
                    {
                        if (source.HasPatternPropertyWithValue(dependency.Source.ConditionLHS, dependency.Source.ConditionRHS))
                        {
                            Target target = dependency.Target;
                            if (target.Effect.ToLower() == "disable")
                            {
                                bEnableTarget = false;
                            }
                            else if (target.Effect.ToLower() == "enable")
                            {
                                bEnableTarget = true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return bEnableTarget;
        }

        /// <summary>
        /// Looks up a public static field of AutomationElement by exact, case-sensitive name.
        /// "NameProperty" gives AutomationElement.NameProperty, while "Name" or "nameproperty"
        /// gives null.
        /// </summary>
        public static AutomationProperty GetAutomationProperty(string propertyname)
        {
            AutomationProperty prop = null;
            try
            {

                Type propType = typeof(AutomationElement);
                FieldInfo sourcepropertyInfo = propType.GetField(propertyname, BindingFlags.Public | BindingFlags.Static);
                if (sourcepropertyInfo != null)
                {
                    prop = sourcepropertyInfo.GetValue(null) as AutomationProperty;

                }
            }
            catch
            {
            }
            return prop;
        }

        /// <summary>
        /// Turns text into the type that a property condition or comparison needs. For names
        /// containing "ControlType", a ControlType field is looked up by exact name, so "Edit"
        /// gives ControlType.Edit and "edit" gives null. For names starting with Is or Has, a value
        /// of true or false in any case gives a Boolean; every other value comes back as the same
        /// string. A null value or a null name gives null.
        /// </summary>
        public static Object ConvertPropertyValueFormat(String attribName, String attribValue)
        {
            Object convertedValue=null;
            try
            {

                if (attribValue == null)
                {
                    throw new Exception("attribValue is null");
                }



                if (attribName.Contains("ControlType"))
                {
                    Type type = typeof(ControlType);
                    FieldInfo info = type.GetField(attribValue, BindingFlags.Public | BindingFlags.Static);
                    if (info != null)
                    {
                        convertedValue = info.GetValue(null) as ControlType;
                    }
                }
                else
                {
                    if ((attribName.StartsWith("Is") || attribName.StartsWith("Has")) && (attribValue.ToLower() == "true" || attribValue.ToLower() == "false"))
                        convertedValue = Convert.ToBoolean(attribValue);
                    else
                    {
                        convertedValue = attribValue;
                    }
                }
            }
            catch
            {
            }
            return convertedValue;
        }

        /// <summary>
        /// Reports whether ScrollPattern is available, through the cache path.
        /// </summary>
        private Boolean IsScrollable()
        {
            Boolean bResult = false;
            try
            {
                bResult = HasPatternProperty("Scroll");
            }
            catch
            {
            }
            return bResult;
        }

        /// <summary>
        /// Compares ScrollPatternInformation.HorizontallyScrollable with true through Check;
        /// IsVerticallyScrollable below does the same for VerticallyScrollable.
        /// </summary>
        private Boolean IsHorizontallyScrollable()
        {
            Boolean bResult = false;
            try
            {
                bResult = HasPatternPropertyWithValue("Scroll.HorizontallyScrollable", "true");
            }
            catch
            {
            }
            return bResult;
        }

        private Boolean IsVerticallyScrollable()
        {
            Boolean bResult = false;
            try
            {
                bResult = HasPatternPropertyWithValue("Scroll.VerticallyScrollable", "true");
            }
            catch
            {
            }
            return bResult;
        }

        /// <summary>
        /// Reads the named property of a boxed pattern information struct by reflection. Only
        /// Boolean and String properties are compared, so a double property such as a scroll
        /// percentage always gives false. For a Boolean, value is converted first, so text other
        /// than true or false throws and gives false; strings are compared exactly, with case.
        /// </summary>
        private Boolean Check(Object patternInformation, String patternpropName, String value)
        {
            Boolean bResult = false;
            Object tempResult = null;
           
            try
            {
                if (patternInformation != null)
                {
                    System.Reflection.PropertyInfo patternpropresult = patternInformation.GetType().GetProperty(patternpropName);
                    if (null != patternpropresult)
                    {
                        tempResult = patternpropresult.GetValue(patternInformation);
                        if (patternpropresult.PropertyType == typeof(Boolean))
                            bResult = Convert.ToBoolean(tempResult) == Convert.ToBoolean(value);
                        else if (patternpropresult.PropertyType == typeof(String))
                            bResult = Convert.ToString(tempResult) == value;
                    }
                }
            }
            catch
            {
            }
            return bResult;
        }

        /// <summary>
        /// Sends message 0xD7 with the point, passed by reference, to the handle returned by
        /// Native.GetFocussedWindow rather than to this wrapper's element. It reports true for a
        /// positive result; zero, a negative result or any exception gives false.
        /// </summary>
        public Boolean HasTextContentBelow(Native.POINT point) 
        {
            Boolean bHasTextContentBelow = false;
            try
            {
                IntPtr hwndFocusedElement = Native.GetFocussedWindow();
                int result = (int)Native.SendMessage(hwndFocusedElement, 0xD7, 0, ref point);
                bHasTextContentBelow = (result > 0) ? true : false;
            }
            catch { }
            return bHasTextContentBelow;
        }

        /// <summary>
        /// For Edit and Document controls, sends message 0xB6 to the caller's currentField handle,
        /// not to one taken from the element, and reports true for a positive result. Pane controls
        /// always count as multiline, while any other control type, or a failure reading the
        /// control type, gives false.
        /// </summary>
        public Boolean IsMultiline(IntPtr currentField) 
        {
            Boolean bIsMultiline = false;
            try
            {
                ControlType controlType = Element.Current.ControlType;
                if (controlType == ControlType.Edit || controlType == ControlType.Document)
                {
                IntPtr lineScrollResult = Native.SendMessage(currentField, 0x000000B6, IntPtr.Zero, IntPtr.Zero);
                    bIsMultiline = bIsMultiline || (lineScrollResult.ToInt32() > 0);
                }
                else if (controlType == ControlType.Pane)
                {
                    bIsMultiline = true;
                }
            }
            catch
            {
            }
            return bIsMultiline;
        }
        /// <summary>
        /// Returns true for every element without inspecting it.
        /// </summary>
        public Boolean CanPasteImage()
        {
            return true;
        }

        /// <summary>
        /// Returns true when this element's Name contains the target name of any dependency,
        /// stopping at the first match; an empty list gives false. Nothing here catches exceptions,
        /// so a null list throws to the caller.
        /// </summary>
        internal bool CheckDependency(List<Dependency> dependencyList)
        {
            Boolean bHasDependency = false;
            for (int i = 0; i < dependencyList.Count; i++)
            {
                if (Name.Contains(dependencyList[i].Target.Name))
                {
                    bHasDependency = true;
                    break;
                }
            }
            return bHasDependency;
        }
    }
}
