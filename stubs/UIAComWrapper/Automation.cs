// Stand-in for UIAComWrapper, the managed UI Automation client (namespace System.Windows.Automation)
// over the Windows UI Automation COM API, which takes the place of UIAutomationClient and
// UIAutomationTypes and adds LegacyIAccessible, ARIA properties, FromIAccessible and the timeouts.
// The host it reaches here has no windows to automate: the tree is the desktop root alone, and
// elements made from MSAA objects (FromIAccessible) read those objects. Searches, conditions,
// cache requests, focus, comparison and the handler lists work on that tree.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Accessibility;

namespace System.Windows.Automation
{
    public class AutomationIdentifier
    {
        internal AutomationIdentifier(int id, string programmaticName)
        {
            Id = id;
            ProgrammaticName = programmaticName;
        }

        public int Id { get; private set; }
        public string ProgrammaticName { get; private set; }
    }

    public class AutomationProperty : AutomationIdentifier
    {
        internal AutomationProperty(int id, string programmaticName, object defaultValue) : base(id, programmaticName)
        {
            DefaultValue = defaultValue;
        }

        internal object DefaultValue { get; private set; }
    }

    public class AutomationPattern : AutomationIdentifier
    {
        internal AutomationPattern(int id, string programmaticName) : base(id, programmaticName)
        {
        }
    }

    public class ControlType : AutomationIdentifier
    {
        private ControlType(int id, string name) : base(id, "ControlType." + name)
        {
        }

        public static readonly ControlType Button = new ControlType(50000, "Button");
        public static readonly ControlType ComboBox = new ControlType(50003, "ComboBox");
        public static readonly ControlType Edit = new ControlType(50004, "Edit");
        public static readonly ControlType Document = new ControlType(50030, "Document");
        public static readonly ControlType Pane = new ControlType(50033, "Pane");
    }

    /// <summary>
    /// Parent and Ancestors are not defined in this stub; the real enum has them as well.
    /// </summary>
    [Flags]
    public enum TreeScope
    {
        Element = 1,
        Children = 2,
        Descendants = 4,
        Subtree = Element | Children | Descendants
    }

    [Flags]
    public enum PropertyConditionFlags
    {
        None = 0,
        IgnoreCase = 1
    }

    public abstract class Condition
    {
        internal abstract bool Matches(AutomationElement element);
    }

    public class PropertyCondition : Condition
    {
        private readonly AutomationProperty _property;
        private readonly object _value;
        private readonly PropertyConditionFlags _flags;

        public PropertyCondition(AutomationProperty property, object value, PropertyConditionFlags flags)
        {
            _property = property;
            _value = value;
            _flags = flags;
        }

        internal override bool Matches(AutomationElement element)
        {
            object current = element.GetCurrentPropertyValue(_property);
            if ((_flags & PropertyConditionFlags.IgnoreCase) != 0 && current is string && _value is string)
            {
                return string.Equals((string)current, (string)_value, StringComparison.OrdinalIgnoreCase);
            }
            return Equals(current, _value);
        }
    }

    public class AndCondition : Condition
    {
        private readonly Condition[] _conditions;

        public AndCondition(params Condition[] conditions)
        {
            _conditions = conditions;
        }

        internal override bool Matches(AutomationElement element)
        {
            return _conditions.All(c => c.Matches(element));
        }
    }

    public class OrCondition : Condition
    {
        private readonly Condition[] _conditions;

        public OrCondition(params Condition[] conditions)
        {
            _conditions = conditions;
        }

        internal override bool Matches(AutomationElement element)
        {
            return _conditions.Any(c => c.Matches(element));
        }
    }

    /// <summary>The properties and patterns that elements found while it is active come back with.</summary>
    public sealed class CacheRequest
    {
        [ThreadStatic]
        private static Stack<CacheRequest> _active;
        private readonly List<AutomationIdentifier> _items = new List<AutomationIdentifier>();

        /// <summary>
        /// TreeScope starts at 0 here, not at TreeScope.Element as in the real class, and Fetch
        /// never reads it, so a request caches only the element's own values whatever scope is set.
        /// </summary>
        public TreeScope TreeScope { get; set; }

        internal static CacheRequest Current
        {
            get { return _active != null && _active.Count > 0 ? _active.Peek() : null; }
        }

        public void Add(AutomationProperty property)
        {
            _items.Add(property);
        }

        public void Add(AutomationPattern pattern)
        {
            _items.Add(pattern);
        }

        public IDisposable Activate()
        {
            (_active = _active ?? new Stack<CacheRequest>()).Push(this);
            return new Deactivation();
        }

        internal Dictionary<AutomationIdentifier, object> Fetch(AutomationElement element)
        {
            Dictionary<AutomationIdentifier, object> cache = new Dictionary<AutomationIdentifier, object>();
            foreach (AutomationIdentifier item in _items)
            {
                object pattern;
                cache[item] = item is AutomationPattern
                    ? (element.TryGetCurrentPattern((AutomationPattern)item, out pattern) ? pattern : null)
                    : element.GetCurrentPropertyValue((AutomationProperty)item);
            }
            return cache;
        }

        private sealed class Deactivation : IDisposable
        {
            public void Dispose()
            {
                _active.Pop();
            }
        }
    }

    public class AutomationElementCollection : ReadOnlyCollection<AutomationElement>
    {
        internal AutomationElementCollection(IList<AutomationElement> elements) : base(elements)
        {
        }
    }

    public sealed class AutomationElement
    {
        public static readonly object NotSupported = new object();

        public static readonly AutomationProperty BoundingRectangleProperty = new AutomationProperty(30001, "AutomationElementIdentifiers.BoundingRectangleProperty", new UIA.Rect());
        public static readonly AutomationProperty ProcessIdProperty = new AutomationProperty(30002, "AutomationElementIdentifiers.ProcessIdProperty", 0);
        public static readonly AutomationProperty ControlTypeProperty = new AutomationProperty(30003, "AutomationElementIdentifiers.ControlTypeProperty", null);
        public static readonly AutomationProperty NameProperty = new AutomationProperty(30005, "AutomationElementIdentifiers.NameProperty", "");
        public static readonly AutomationProperty HasKeyboardFocusProperty = new AutomationProperty(30008, "AutomationElementIdentifiers.HasKeyboardFocusProperty", false);
        public static readonly AutomationProperty IsKeyboardFocusableProperty = new AutomationProperty(30009, "AutomationElementIdentifiers.IsKeyboardFocusableProperty", false);
        public static readonly AutomationProperty IsEnabledProperty = new AutomationProperty(30010, "AutomationElementIdentifiers.IsEnabledProperty", false);
        public static readonly AutomationProperty AutomationIdProperty = new AutomationProperty(30011, "AutomationElementIdentifiers.AutomationIdProperty", "");
        public static readonly AutomationProperty ClassNameProperty = new AutomationProperty(30012, "AutomationElementIdentifiers.ClassNameProperty", "");
        public static readonly AutomationProperty IsPasswordProperty = new AutomationProperty(30019, "AutomationElementIdentifiers.IsPasswordProperty", false);
        public static readonly AutomationProperty NativeWindowHandleProperty = new AutomationProperty(30020, "AutomationElementIdentifiers.NativeWindowHandleProperty", 0);
        public static readonly AutomationProperty AriaPropertiesProperty = new AutomationProperty(30102, "AutomationElementIdentifiers.AriaPropertiesProperty", "");

        private static int _lastRuntimeId;
        private static AutomationElement _focused;

        // What the element is: its property values and patterns, shared by every copy of it that a
        // cache request makes; the copy's cache holds what the request fetched.
        private readonly Dictionary<AutomationIdentifier, object> _values;
        private readonly int _runtimeId;
        private readonly Dictionary<AutomationIdentifier, object> _cache;

        private AutomationElement(Dictionary<AutomationIdentifier, object> values)
        {
            _values = values;
            _runtimeId = ++_lastRuntimeId;
        }

        private AutomationElement(AutomationElement element, CacheRequest request)
        {
            _values = element._values;
            _runtimeId = element._runtimeId;
            _cache = request == null ? null : request.Fetch(element);
        }

        public static readonly AutomationElement RootElement = new AutomationElement(new Dictionary<AutomationIdentifier, object>
        {
            { NameProperty, "Desktop" },
            { ClassNameProperty, "#32769" },
            { ControlTypeProperty, ControlType.Pane },
            { IsEnabledProperty, true },
            { IsKeyboardFocusableProperty, true }
        });

        public static AutomationElement FocusedElement
        {
            get { return new AutomationElement(_focused ?? RootElement, CacheRequest.Current); }
        }

        public AutomationElementInformation Current
        {
            get { return new AutomationElementInformation(this); }
        }

        /// <summary>The element of a window: none here, as the desktop has no windows.</summary>
        public static AutomationElement FromHandle(IntPtr hwnd)
        {
            throw new ArgumentException("No UI Automation element has this window handle.", "hwnd");
        }

        /// <summary>The element at a screen point: the desktop, which covers every point.</summary>
        public static AutomationElement FromPoint(Point pt)
        {
            return new AutomationElement(RootElement, CacheRequest.Current);
        }

        /// <summary>An element for an MSAA object or one of its children, read through its LegacyIAccessible pattern.</summary>
        public static AutomationElement FromIAccessible(IAccessible accessible, int childId)
        {
            // Only the name is read from the MSAA object, once, when the element is made; other
            // properties give their defaults (ControlType null, IsKeyboardFocusable false, so
            // SetFocus throws). The real client reads each property from the object at each call
            // and derives ControlType and the other properties from it.
            return new AutomationElement(new Dictionary<AutomationIdentifier, object>
            {
                { NameProperty, accessible.get_accName(childId) ?? "" },
                { LegacyIAccessiblePattern.Pattern, new LegacyIAccessiblePattern(accessible, childId) }
            });
        }

        public AutomationElementCollection FindAll(TreeScope scope, Condition condition)
        {
            // The tree has no children, so only the element itself can be in scope.
            List<AutomationElement> found = new List<AutomationElement>();
            if ((scope & TreeScope.Element) != 0 && condition.Matches(this))
            {
                found.Add(new AutomationElement(this, CacheRequest.Current));
            }
            return new AutomationElementCollection(found);
        }

        public AutomationElement FindFirst(TreeScope scope, Condition condition)
        {
            return FindAll(scope, condition).FirstOrDefault();
        }

        public AutomationElement GetUpdatedCache(CacheRequest request)
        {
            return new AutomationElement(this, request);
        }

        public object GetCurrentPropertyValue(AutomationProperty property)
        {
            return GetCurrentPropertyValue(property, false);
        }

        public object GetCurrentPropertyValue(AutomationProperty property, bool ignoreDefaultValue)
        {
            object value;
            if (property == HasKeyboardFocusProperty)
            {
                return Equals(_focused ?? RootElement);
            }
            if (_values.TryGetValue(property, out value))
            {
                return value;
            }
            return ignoreDefaultValue ? NotSupported : property.DefaultValue;
        }

        public object GetCachedPropertyValue(AutomationProperty property)
        {
            return GetCachedPropertyValue(property, false);
        }

        public object GetCachedPropertyValue(AutomationProperty property, bool ignoreDefaultValue)
        {
            object value;
            if (_cache == null || !_cache.TryGetValue(property, out value))
            {
                throw new InvalidOperationException("The property was not requested in the cache.");
            }
            return ignoreDefaultValue && !_values.ContainsKey(property) ? NotSupported : value;
        }

        public object GetCurrentPattern(AutomationPattern pattern)
        {
            object patternObject;
            if (!TryGetCurrentPattern(pattern, out patternObject))
            {
                throw new InvalidOperationException("The element does not support " + pattern.ProgrammaticName + ".");
            }
            return patternObject;
        }

        public bool TryGetCurrentPattern(AutomationPattern pattern, out object patternObject)
        {
            return _values.TryGetValue(pattern, out patternObject);
        }

        public bool TryGetCachedPattern(AutomationPattern pattern, out object patternObject)
        {
            if (_cache == null || !_cache.TryGetValue(pattern, out patternObject))
            {
                throw new InvalidOperationException("The pattern was not requested in the cache.");
            }
            return patternObject != null;
        }

        /// <summary>
        /// Throws InvalidOperationException here, where the real client throws
        /// NoClickablePointException, which a catch of InvalidOperationException does not take.
        /// </summary>
        public Point GetClickablePoint()
        {
            Point pt;
            if (!TryGetClickablePoint(out pt))
            {
                throw new InvalidOperationException("The element has no clickable point.");
            }
            return pt;
        }

        public bool TryGetClickablePoint(out Point pt)
        {
            UIA.Rect bounds = Current.BoundingRectangle;
            bool visible = bounds.Width > 0 && bounds.Height > 0;
            pt = visible ? new Point(bounds.Left + bounds.Width / 2, bounds.Top + bounds.Height / 2) : new Point();
            return visible;
        }

        public int[] GetRuntimeId()
        {
            return new[] { 42, _runtimeId };
        }

        public AutomationPattern[] GetSupportedPatterns()
        {
            return _values.Keys.OfType<AutomationPattern>().ToArray();
        }

        public AutomationProperty[] GetSupportedProperties()
        {
            return _values.Keys.OfType<AutomationProperty>().ToArray();
        }

        /// <summary>Takes the keyboard focus and tells the focus handlers.</summary>
        public void SetFocus()
        {
            if (!(bool)GetCurrentPropertyValue(IsKeyboardFocusableProperty))
            {
                throw new InvalidOperationException("The element cannot take the keyboard focus.");
            }
            _focused = this;
            Automation.RaiseFocusChanged(this);
        }

        public override bool Equals(object obj)
        {
            AutomationElement other = obj as AutomationElement;
            return other != null && other._values == _values;
        }

        public override int GetHashCode()
        {
            return _runtimeId;
        }

        public struct AutomationElementInformation
        {
            private readonly AutomationElement _element;

            internal AutomationElementInformation(AutomationElement element)
            {
                _element = element;
            }

            public string AutomationId { get { return (string)Get(AutomationIdProperty); } }
            public UIA.Rect BoundingRectangle { get { return (UIA.Rect)Get(BoundingRectangleProperty); } }
            public string ClassName { get { return (string)Get(ClassNameProperty); } }
            public ControlType ControlType { get { return (ControlType)Get(ControlTypeProperty); } }
            public bool HasKeyboardFocus { get { return (bool)Get(HasKeyboardFocusProperty); } }
            public bool IsKeyboardFocusable { get { return (bool)Get(IsKeyboardFocusableProperty); } }
            public bool IsPassword { get { return (bool)Get(IsPasswordProperty); } }
            public string Name { get { return (string)Get(NameProperty); } }
            public string AriaProperties { get { return (string)Get(AriaPropertiesProperty); } }
            public int NativeWindowHandle { get { return (int)Get(NativeWindowHandleProperty); } }

            private object Get(AutomationProperty property)
            {
                return _element == null ? property.DefaultValue : _element.GetCurrentPropertyValue(property);
            }
        }
    }

    public delegate void AutomationFocusChangedEventHandler(object sender, AutomationFocusChangedEventArgs e);

    public delegate void AutomationPropertyChangedEventHandler(object sender, AutomationPropertyChangedEventArgs e);

    /// <summary>
    /// Carries no data in this stub, unlike the real class, which gives the event's ObjectId and
    /// ChildId.
    /// </summary>
    public class AutomationFocusChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Carries no data in this stub, unlike the real class, which gives Property, OldValue and
    /// NewValue.
    /// </summary>
    public class AutomationPropertyChangedEventArgs : EventArgs
    {
    }

    public class StructureChangedEventArgs : EventArgs
    {
    }

    /// <summary>The process-wide settings and event handlers of the client.</summary>
    public static class Automation
    {
        private static readonly List<AutomationFocusChangedEventHandler> FocusHandlers = new List<AutomationFocusChangedEventHandler>();
        private static readonly List<AutomationPropertyChangedEventHandler> PropertyHandlers = new List<AutomationPropertyChangedEventHandler>();

        /// <summary>Milliseconds a connection to a provider may take.</summary>
        public static int ConnectionTimeout { get; set; }

        /// <summary>Milliseconds one call to a provider may take.</summary>
        public static int TransactionTimeout { get; set; }

        public static void AddAutomationFocusChangedEventHandler(AutomationFocusChangedEventHandler eventHandler)
        {
            lock (FocusHandlers)
            {
                FocusHandlers.Add(eventHandler);
            }
        }

        public static void RemoveAutomationFocusChangedEventHandler(AutomationFocusChangedEventHandler eventHandler)
        {
            lock (FocusHandlers)
            {
                FocusHandlers.Remove(eventHandler);
            }
        }

        /// <summary>Property values of this tree never change, so the handlers are kept but not called.</summary>
        public static void AddAutomationPropertyChangedEventHandler(AutomationElement element, TreeScope scope, AutomationPropertyChangedEventHandler eventHandler, params AutomationProperty[] properties)
        {
            // The element, scope and properties are ignored in this stub; the real client
            // registers the handler for just those properties on elements within that scope.
            lock (PropertyHandlers)
            {
                PropertyHandlers.Add(eventHandler);
            }
        }

        public static void RemoveAllEventHandlers()
        {
            lock (FocusHandlers)
            {
                FocusHandlers.Clear();
            }
            lock (PropertyHandlers)
            {
                PropertyHandlers.Clear();
            }
        }

        public static bool Compare(AutomationElement el1, AutomationElement el2)
        {
            return Equals(el1, el2);
        }

        /// <summary>
        /// Here the handlers run at once on the thread that called SetFocus, and only SetFocus
        /// raises the event. The real client calls them on a thread of its own, for focus changes
        /// in any application.
        /// </summary>
        internal static void RaiseFocusChanged(AutomationElement element)
        {
            AutomationFocusChangedEventHandler[] handlers;
            lock (FocusHandlers)
            {
                handlers = FocusHandlers.ToArray();
            }
            foreach (AutomationFocusChangedEventHandler handler in handlers)
            {
                handler(element, new AutomationFocusChangedEventArgs());
            }
        }
    }

    public class ValuePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern(10002, "ValuePatternIdentifiers.Pattern");

        private ValuePattern()
        {
        }

        public ValuePatternInformation Current { get; private set; }

        public struct ValuePatternInformation
        {
            public string Value { get; private set; }
            public bool IsReadOnly { get; private set; }
        }
    }

    public class ScrollPattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern(10004, "ScrollPatternIdentifiers.Pattern");

        private ScrollPattern()
        {
        }

        public ScrollPatternInformation Current { get; private set; }

        public struct ScrollPatternInformation
        {
            public bool HorizontallyScrollable { get; private set; }
            public bool VerticallyScrollable { get; private set; }
        }
    }

    public class SelectionItemPattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern(10010, "SelectionItemPatternIdentifiers.Pattern");
        public static readonly AutomationProperty SelectionContainerProperty = new AutomationProperty(30138, "SelectionItemPatternIdentifiers.SelectionContainerProperty", null);
    }

    public class ScrollItemPattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern(10017, "ScrollItemPatternIdentifiers.Pattern");
    }

    /// <summary>The MSAA (IAccessible) view of an element, read from its object at each call.</summary>
    public class LegacyIAccessiblePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern(10018, "LegacyIAccessiblePatternIdentifiers.Pattern");

        private readonly IAccessible _accessible;
        private readonly int _childId;

        internal LegacyIAccessiblePattern(IAccessible accessible, int childId)
        {
            _accessible = accessible;
            _childId = childId;
        }

        public LegacyIAccessiblePatternInformation Current
        {
            get { return new LegacyIAccessiblePatternInformation(_accessible, _childId); }
        }

        public struct LegacyIAccessiblePatternInformation
        {
            private readonly IAccessible _accessible;
            private readonly int _childId;

            internal LegacyIAccessiblePatternInformation(IAccessible accessible, int childId)
            {
                _accessible = accessible;
                _childId = childId;
            }

            public int ChildId { get { return _childId; } }
            public string Name { get { return _accessible.get_accName(_childId); } }
            public string Value { get { return _accessible.get_accValue(_childId); } }
            public string Description { get { return _accessible.get_accDescription(_childId); } }
            public string Help { get { return _accessible.get_accHelp(_childId); } }
            public string KeyboardShortcut { get { return _accessible.get_accKeyboardShortcut(_childId); } }
            public string DefaultAction { get { return _accessible.get_accDefaultAction(_childId); } }
            public uint Role { get { return Convert.ToUInt32(_accessible.get_accRole(_childId)); } }
            public uint State { get { return Convert.ToUInt32(_accessible.get_accState(_childId)); } }
        }
    }

    /// <summary>The text of an element. No element of this desktop has text, so none offers a TextPattern.</summary>
    public class TextPattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern(10014, "TextPatternIdentifiers.Pattern");

        private TextPattern()
        {
        }

        public Text.TextPatternRange[] GetSelection()
        {
            return new Text.TextPatternRange[0];
        }
    }
}

namespace System.Windows.Automation.Text
{
    /// <summary>
    /// Only Start is defined in this stub; the real enum also has End.
    /// </summary>
    public enum TextPatternRangeEndpoint
    {
        Start = 0
    }

    /// <summary>
    /// Only Character is defined in this stub; the real enum also has Format, Word, Line,
    /// Paragraph, Page and Document.
    /// </summary>
    public enum TextUnit
    {
        Character = 0
    }

    public class TextPatternRange
    {
        private TextPatternRange()
        {
        }

        public UIA.Rect[] GetBoundingRectangles()
        {
            return new UIA.Rect[0];
        }

        /// <summary>
        /// Ignores its arguments and always returns 0 in this stub; the real method moves the
        /// endpoint and returns how many units it moved.
        /// </summary>
        public int MoveEndpointByUnit(TextPatternRangeEndpoint endpoint, TextUnit unit, int count)
        {
            return 0;
        }
    }
}
