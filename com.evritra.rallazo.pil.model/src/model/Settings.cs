/*
 * Keeps one shared set of pen, recognition and gesture-timing settings for the ink model.
 * GetInstance creates the instance lazily. The instance owns every Pen it hands out and keeps them
 * as pairs, one for stylus input and one for finger input, in a list that GetPen, AddPen and
 * SetCurrentPenSet search before they add anything. Pen lookups and changes lock on the instance,
 * but the plain property accessors do not. Several setters raise OnSettingChanged with a fixed
 * name string, and only when the new value differs from the stored one.
 */
namespace com.evritra.rallazo.pil.model
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Windows.Devices.Input;
    using Windows.Foundation;
    using Windows.UI;
    using System.Linq;
    /// <summary>
    /// Handlers receive the literal name string chosen by the raising setter. That string is not
    /// always the property name: WritingAdaptationEnabled raises "WritingAdaptation".
    /// </summary>
    public delegate void OnSettingChangedDelegate(String param);

    /// <summary>
    /// All Pen must be created and owned by settings
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Two pens with the same color, width and property value, one per input source. Every pair
        /// in the pen list is built this way, so finding one member means its sibling has the same
        /// attributes.
        /// </summary>
        public class Pens
        {
            public Pen pen { get; set; }
            public Pen finger { get; set; }
        }

        /// <summary>
        /// Created on the first GetInstance call and then kept for the life of the process.
        /// </summary>
        private static Settings singleInstance = null;
        /// <summary>
        /// Starts with an empty handler, so the setters can raise the event without a null check
        /// even when nothing is subscribed.
        /// </summary>
        public event OnSettingChangedDelegate OnSettingChanged = delegate(String param) {};
        /// <summary>
        /// The pair that GetCurrentPen reads from. The constructor sets it, and SetCurrentPenSet
        /// replaces it with a non-null pair.
        /// </summary>
        private Settings.Pens m_currentPen;
        /// <summary>
        /// Same text as the default customizedproperty parameter of the pen methods, so default
        /// pens and pens requested with defaults carry equal property strings.
        /// </summary>
        private const String DEFAULT_PROPERTY = "Default";
        private static readonly Color DEFAULT_CURRENTPEN_COLOR = Colors.Black;
        private Pen m_commandPen;
        private static readonly Color DEFAULT_COMMANDPEN_COLOR = Colors.Red;
        private static readonly Double DEFAULT_WIDTH = 1.0;
        private static readonly Double DEFAULT_ERASER_WIDTH = 100.0;
        /// <summary>
        /// Every width goes through this multiplier. At 1.0 a requested width of 3 stays 3, so
        /// stored widths equal requested widths.
        /// </summary>
        private static readonly Double DEFAULT_DENSITY = 1.0;
        private Double m_currentPenWidth = DEFAULT_WIDTH * DEFAULT_DENSITY;
        private Pen m_eraserPen;
        private Pen m_selectPen;
        /// <summary>
        /// Every stylus/finger pair known to the settings. Pens are only appended, never removed.
        /// </summary>
        private List<Settings.Pens> m_availablePens;
        private InputMode m_mode;
        private RecoLanguage m_language;
        private RecoEngine m_engine;
        /// <summary>
        /// Read and written only through DoesNotHaveLeadingQuote.
        /// </summary>
        private bool m_LeadingQuoteCancelNodeRemoved;
        private Boolean m_deleteAutoReflow;
        private Boolean m_insertAutoReflow;
        private Boolean m_recoEnabled;
        private Boolean m_writingAdaptionEnabled;
        private Boolean m_isStrokeReflow;
        private Windows.Foundation.Point m_pageLeftMargin;
        private Windows.Foundation.Point m_pageRightMargin;
        private Double m_insertSpaceWidth;
        private String m_writingAdaptationFilePath;
        private bool m_StrokeApplyFilterFlag;
        private bool _BackspaceGestureEnabled;

        /// <summary>
        /// Private, so GetInstance is the only way to get an instance.
        /// </summary>
        private Settings()
        {
            m_recoEnabled = true;
            m_writingAdaptionEnabled = true;
            m_pageLeftMargin = new Windows.Foundation.Point(0, 0);
            // The right margin starts at four fifths of the primary screen width and at the full
            // screen height. For a 1920 by 1080 screen this gives (1536, 1080).
            m_pageRightMargin = new Windows.Foundation.Point(System.Windows.SystemParameters.PrimaryScreenWidth * 4 / 5, System.Windows.SystemParameters.PrimaryScreenHeight);
            m_insertSpaceWidth = 50.0;

            // This default pair is not added to m_availablePens. A later
            // SetCurrentPenSet(Colors.Black, 1.0) on a fresh instance therefore builds a new pair
            // instead of reusing this one.
            m_currentPen = new Settings.Pens()
            {
                pen = new Pen(Settings.DEFAULT_CURRENTPEN_COLOR, Settings.DEFAULT_WIDTH * Settings.DEFAULT_DENSITY, DEFAULT_PROPERTY, MotionEvent.SourceType.Pen),
                finger = new Pen(Settings.DEFAULT_CURRENTPEN_COLOR, Settings.DEFAULT_WIDTH * Settings.DEFAULT_DENSITY, DEFAULT_PROPERTY, MotionEvent.SourceType.Finger)
            };

            // The eraser is white and uses the large default eraser width, 100 × 1.0 = 100.
            m_eraserPen = new Pen(Colors.White, Settings.DEFAULT_ERASER_WIDTH * Settings.DEFAULT_DENSITY, DEFAULT_PROPERTY, MotionEvent.SourceType.Pen);

            m_commandPen = new Pen(Settings.DEFAULT_COMMANDPEN_COLOR, Settings.DEFAULT_WIDTH * Settings.DEFAULT_DENSITY, DEFAULT_PROPERTY, MotionEvent.SourceType.Pen);

            m_selectPen = new Pen(Colors.White, Settings.DEFAULT_WIDTH * Settings.DEFAULT_DENSITY, DEFAULT_PROPERTY, MotionEvent.SourceType.Pen);
            // Starts empty. The null checks in the pen methods create a list only if this field is
            // ever null.
            m_availablePens = new List<Settings.Pens>();

        }

        /// <summary>
        /// Holds no lock and is not otherwise synchronized, so the first call is the one that
        /// creates the instance.
        /// </summary>
        public static Settings GetInstance()
        {
            if (singleInstance == null) {
                singleInstance = new Settings();
            }
            return singleInstance;
        }

        /// <summary>
        /// Makes the pair whose stylus pen matches the arguments the current pair, and creates and
        /// registers a new pair if none matches. Unlike GetPen, the width is not multiplied by
        /// DEFAULT_DENSITY and the color is compared as a Color, not as an int.
        /// </summary>
        public void SetCurrentPenSet(Windows.UI.Color color, double width, string customizedproperty = "Default")
        {
            lock (this)
            {
                if (m_availablePens == null)
                {
                    m_availablePens = new List<Settings.Pens>();
                }
                Boolean Found = false;
                if (0 < m_availablePens.Count)
                {
                    foreach (Settings.Pens pairs in m_availablePens)
                    {
                        // Only the stylus member of each pair is compared. This is enough because
                        // both members of a pair are built with the same attributes. Widths must
                        // be exactly equal as doubles.
                        if ((pairs.pen.RGBcolor == color) && (pairs.pen.LineWidth == width) && (pairs.pen.CustomizedProperty == customizedproperty))
                        {
                            m_currentPen = pairs;
                            Found = true;
                            break;
                        }
                    }
                }
                // A new pair also goes into the shared list, so getAvailablePens and later lookups
                // see it.
                if (!Found)
                {
                    m_currentPen = new Settings.Pens()
                    {
                        pen = new Pen(color, width, customizedproperty, MotionEvent.SourceType.Pen),
                        finger = new Pen(color, width, customizedproperty,MotionEvent.SourceType.Finger)
                    };
                    m_availablePens.Add(m_currentPen);
                }
            }
        }

        /// <summary>
        /// Any source other than Finger gets the stylus pen. Callers get the shared Pen object
        /// itself, not a copy.
        /// </summary>
        public Pen GetCurrentPen(MotionEvent.SourceType inputSource = MotionEvent.SourceType.Pen)
        {
            Pen ret = null;
            lock (this)
            {
                if (m_currentPen != null)
                {
                    ret = (MotionEvent.SourceType.Finger == inputSource)?(m_currentPen.finger):(m_currentPen.pen);
                }
            }
            return ret;
        }

        /// <summary>
        /// No lock and no OnSettingChanged. The assigned pen is not added to the pen list.
        /// </summary>
        public Pen EraserPen
        {
            set
            {
                m_eraserPen = value;
            }
            get
            {
                return m_eraserPen;
            }
        }

        public Pen CommandPen
        {
            set
            {
                m_commandPen = value;
            }
            get
            {
                return m_commandPen;
            }
        }
        public Pen SelectPen
        {
            set
            {
                m_selectPen = value;
            }
            get
            {
                return m_selectPen;
            }
        }

        /// <summary>
        /// Returns the registered pen for this color, width, source and property, creating one on a
        /// miss. On a miss it builds the requested pen plus a sibling for the other source, stores
        /// both as a pair, and returns the requested one. Repeated calls with the same arguments
        /// therefore return the same object.
        /// </summary>
        public Pen GetPen(int color, double width, MotionEvent.SourceType source, string customizedproperty = "Default")
        {
            Pen ret = null;
            lock (this)
            {
                // The width is scaled before matching, so stored widths and lookup widths use the
                // same scale.
                width *= Settings.DEFAULT_DENSITY;
                // matchPen does not lock on its own. It depends on the lock taken here.
                ret = matchPen(color, width, source, customizedproperty);
                if (ret == null) {
                    if (m_availablePens == null) {
                        m_availablePens = new List<Settings.Pens>();
                    }
                    ret = new Pen(color, width, customizedproperty, source);
                    // Whichever pen the caller asked for goes into its own slot of the pair, so
                    // the object returned is the one stored.
                    if (MotionEvent.SourceType.Finger == source)
                    {
                        m_availablePens.Add(new Settings.Pens()
                        {
                            pen = new Pen(color, width, customizedproperty, MotionEvent.SourceType.Pen),
                            finger = ret
                        });
                    }
                    else
                    {
                        m_availablePens.Add(new Settings.Pens()
                        {
                            pen = ret,
                            finger = new Pen(color, width, customizedproperty, MotionEvent.SourceType.Finger)
                        });
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Registers a caller-built pen by reference under the given source, pairing it with a new
        /// sibling for the other source. A null pen is ignored. If a pen with equal color, width
        /// and property already sits in that source's slot, nothing is added and the caller's pen
        /// is not stored. The current pen is not changed.
        /// </summary>
        public void AddPen(Pen pen, MotionEvent.SourceType source)
        {
            lock (this)
            {
                if (pen != null) {
                    if (m_availablePens == null) {
                        m_availablePens = new List<Settings.Pens>();
                    }
                    Boolean Found = false;
                    if (0 < m_availablePens.Count)
                    {
                        // Only the slot that matches the given source is compared. A pen added as
                        // Finger is checked against finger members only.
                        if (MotionEvent.SourceType.Finger == source)
                        {
                            foreach (Settings.Pens pairs in m_availablePens)
                            {
                                if ((pairs.finger.RGBcolor == pen.RGBcolor) && (pairs.finger.LineWidth == pen.LineWidth) && (pairs.finger.CustomizedProperty == pen.CustomizedProperty))
                                {
                                    Found = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            foreach (Settings.Pens pairs in m_availablePens)
                            {
                                if ((pairs.pen.RGBcolor == pen.RGBcolor) && (pairs.pen.LineWidth == pen.LineWidth) && (pairs.pen.CustomizedProperty == pen.CustomizedProperty))
                                {
                                    Found = true;
                                    break;
                                }
                            }
                        }
                    }
                    // Nothing is replaced when a match exists. The earlier registered object stays
                    // the one that lookups return.
                    if (!Found)
                    {
                        if (MotionEvent.SourceType.Finger == source)
                        {
                            m_availablePens.Add(new Settings.Pens()
                            {
                                pen = new Pen(pen.RGBcolor, pen.LineWidth, pen.CustomizedProperty, MotionEvent.SourceType.Pen),
                                finger = pen
                            });
                        }
                        else
                        {
                            m_availablePens.Add(new Settings.Pens()
                            {
                                pen = pen,
                                finger = new Pen(pen.RGBcolor, pen.LineWidth, pen.CustomizedProperty, MotionEvent.SourceType.Finger)
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Make sure only using it to get the pen list to initiate the Pen Tool Bar after the Use deselect a ink
        /// </summary>
        /// <returns></returns>
        public List<Pen> getAvailablePens()
        {
            // Returns a new list holding all stylus pens in list order, followed by all finger
            // pens. With 3 pairs it has 6 entries, and entries i and i + 3 are siblings. The Pen
            // objects are shared, so changes to them affect the stored pens.
            List<Pen> ret = null;
            lock (this)
            {
                if (m_availablePens != null)
                {
                    ret = m_availablePens.ConvertAll(x => x.pen);
                    ret = ret.Concat(m_availablePens.ConvertAll(x => x.finger)).ToList();
                }
            }
            return ret;
        }
        /// <summary>
        /// Set the input mode
        /// </summary>
        public InputMode InputPenMode
        {
            // Plain storage, with no event and no lock.
            set
            {
                m_mode = value;
            }
            get
            {
                return m_mode;
            }
        }

        /// <summary>
        /// Set the RecoLanguage
        /// </summary>
        public RecoLanguage RecoLanguage
        {
            // Raises "RecoLanguage" only on an actual change. Setting the same value again
            // notifies no one.
            set
            {
                if (value != this.m_language)
                {
                    m_language = value;
                    this.OnSettingChanged("RecoLanguage");
                }
            }
            get
            {
                return m_language;
            }
        }

        /// <summary>
        /// Set the recognition engine
        /// </summary>
        public RecoEngine RecoEngine
        {
            // Raises "RecoEngine" only when the value differs from the stored engine.
            set
            {
                if (value != this.m_engine)
                {
                    m_engine = value;
                    this.OnSettingChanged("RecoEngine");
                }
            }
            get
            {
                return m_engine;
            }
        }

        /// <summary>
        /// Unlike the recognition language and engine, changing this raises no OnSettingChanged
        /// event.
        /// </summary>
        public bool RecognitionEnalbed {
            get
            {
                return m_recoEnabled;
            }
            set {
                m_recoEnabled = value;
            }
        }

        /// <summary>
        /// Set writing adaption
        /// </summary>
        public bool WritingAdaptationEnabled
        {
            // Raises "WritingAdaptation", not the property name, so handlers must test for that
            // string.
            set
            {
                if (value != m_writingAdaptionEnabled)
                {
                    m_writingAdaptionEnabled = value;
                    this.OnSettingChanged("WritingAdaptation");
                }
            }
            get
            {
                return m_writingAdaptionEnabled;
            }
        }

        /// <summary>
        /// The setter compares before storing but raises no event. Null is stored as given, and the
        /// constructor leaves the path null.
        /// </summary>
        public string WritingAdaptationProfilePath
        {
            set
            {
                if (value != m_writingAdaptationFilePath)
                {
                    m_writingAdaptationFilePath = value;
                }
            }
            get{
                return m_writingAdaptationFilePath;
            }
        }

        /// <summary>
        /// This project specific setting
        /// </summary>
        public bool DoesNotHaveLeadingQuote
        {
            // Plain flag backed by m_LeadingQuoteCancelNodeRemoved, with no event.
            set
            {
                m_LeadingQuoteCancelNodeRemoved = value;
            }
            get
            {
                return m_LeadingQuoteCancelNodeRemoved;
            }
        }

        /// <summary>
        /// Starts false, because the backing field is never initialized elsewhere. It raises
        /// "BackspaceGestureEnabled" on change.
        /// </summary>
        public bool BackspaceGestureEnabled
        {
            set
            {
                if (value != _BackspaceGestureEnabled)
                {
                    _BackspaceGestureEnabled = value;
                    this.OnSettingChanged("BackspaceGestureEnabled");
                }
            }
            get
            {
                return _BackspaceGestureEnabled;
            }
        }

        /// <summary>
        /// The tap threshold defaults to 200, between this maximum of 300 and the minimum of 100
        /// below. The setter does not apply these bounds.
        /// </summary>
        public readonly Double TapTimerThresholdMillisecondsMax = 300;
        public readonly Double TapTimerThresholdMillsecondsMin = 100;
        private Double _TapTimerThresholdMillseconds = 200;

        /// <summary>
        /// Tap timer interval, in unit of milliseconds; also used as threshold for detecting a single tap
        /// </summary>
        public Double TapTimerThresholdMilliseconds
        {
            // Stores any value that differs from the current one and raises the event. Range
            // limits are left to callers.
            set
            {
                if (value != this._TapTimerThresholdMillseconds)
                {
                    this._TapTimerThresholdMillseconds = value;
                    this.OnSettingChanged("TapTimerThresholdMilliseconds");
                }
            }
            get
            {
                return this._TapTimerThresholdMillseconds;
            }
        }

        /// <summary>
        /// The multi-tap delay defaults to 500 ms, inside the 200 to 1000 range that these fields
        /// publish.
        /// </summary>
        public readonly Double MultiTapTimerThresholdMillisecondsMax = 1000;
        public readonly Double MultiTapTimerThresholdMillsecondsMin = 200;
        private Double _MultiTapTimerThresholdMillseconds = 500;

        /// <summary>
        /// Multi-tap delay threshold, in unit of milliseconds
        /// </summary>
        public Double MultiTapTimerThresholdMilliseconds
        {
            set
            {
                if (value != this._MultiTapTimerThresholdMillseconds)
                {
                    this._MultiTapTimerThresholdMillseconds = value;
                    this.OnSettingChanged("MultiTapTimerThresholdMilliseconds");
                }
            }
            get
            {
                return this._MultiTapTimerThresholdMillseconds;
            }
        }

        /// <summary>
        /// The movement threshold defaults to 100, inside the 20 to 500 range that these fields
        /// publish. The setter below does not check them.
        /// </summary>
        public readonly Double MultiTapMovementThresholdMin = 20;
        public readonly Double MultiTapMovementThresholdMax = 500;
        private Double _MultiTapMovementThreshold = 100;

        /// <summary>
        /// Radius of circle around second tap within which the second tap needs to be in order to be considered a multi-tap
        /// </summary>
        public Double MultiTapMovementThreshold
        {
            set
            {
                if (value != this._MultiTapMovementThreshold)
                {
                    this._MultiTapMovementThreshold = value;
                    this.OnSettingChanged("MultiTapMovementThreshold");
                }
            }
            get
            {
                return this._MultiTapMovementThreshold;
            }
        }

        /// <summary>
        /// The hold threshold, 800 ms by default, has no published minimum or maximum.
        /// </summary>
        private Double _HoldTimerThresholdMilliseconds = 800;

        /// <summary>
        /// Threshold used for detecting long hold on a single point, in unit of milliseconds
        /// </summary>
        public Double HoldTimerThresholdMilliseconds
        {
            set
            {
                if (value != this._HoldTimerThresholdMilliseconds)
                {
                    this._HoldTimerThresholdMilliseconds = value;
                    this.OnSettingChanged("HoldTimerThresholdMilliseconds");
                }
            }
            get
            {
                return this._HoldTimerThresholdMilliseconds;
            }
        }

        /// <summary>
        /// Backs StrokeHoldTimerThresholdMilliseconds, whose event name matches the property name
        /// rather than this field's name.
        /// </summary>
        private Double _StrokeHoldTimerInterval = 200;

        /// <summary>
        /// Timer interval for detecting non-motion during a stroke, in unit of milliseconds
        /// </summary>
        public Double StrokeHoldTimerThresholdMilliseconds
        {
            set
            {
                if (value != this._StrokeHoldTimerInterval)
                {
                    this._StrokeHoldTimerInterval = value;
                    this.OnSettingChanged("StrokeHoldTimerThresholdMilliseconds");
                }
            }
            get
            {
                return this._StrokeHoldTimerInterval;
            }
        }

        /// <summary>
        /// The name says squared distance. The default of 1 is the same whether it is read as a
        /// distance or its square.
        /// </summary>
        private Double _StrokeHoldDistanceSquaredThreshold = 1;
        /// <summary>
        /// Radius of the imaginary circle around a point on a stroke, controling the size of region within which 
        /// we consider a point in the stroke as stationary (being "held"). If no move happend beyond this threhold
        /// during a number of times each specified in milliseconds by StrokeHoldTimerThresholdMilliseconds, we beleive
        /// the stroke is "held".
        /// </summary>
        public Double StrokeHoldDistanceSquaredThreshold
        {
            set
            {
                if (value != this._StrokeHoldDistanceSquaredThreshold)
                {
                    this._StrokeHoldDistanceSquaredThreshold = value;
                    this.OnSettingChanged("StrokeHoldDistanceSquaredThreshold");
                }
            }
            get
            {
                return this._StrokeHoldDistanceSquaredThreshold;
            }
        }

        /// <summary>
        /// The default of 10 equals the published minimum, so the default is at the low end of the
        /// 10 to 100 range.
        /// </summary>
        public readonly Double StrokeHoldStrokeLengthSquaredMinimumMax = 100;
        public readonly Double StrokeHoldStrokeLengthSquaredMinimumMin = 10;
        private Double _StrokeHoldStrokeLengthSquaredMinimum = 10;

        /// <summary>
        /// Minimum length of a stroke considered in gesture detection. Any shorter stroke will be removed from 
        /// the stroke array in raw data input.
        /// </summary>
        public Double StrokeHoldStrokeLengthSquaredMinimum
        {
            set
            {
                if (value != this._StrokeHoldStrokeLengthSquaredMinimum)
                {
                    this._StrokeHoldStrokeLengthSquaredMinimum = value;
                    this.OnSettingChanged("StrokeHoldStrokeLengthSquaredMinimum");
                }
            }
            get
            {
                return this._StrokeHoldStrokeLengthSquaredMinimum;
            }
        }

        /// <summary>
        /// Plain flag, false until set, with no event.
        /// </summary>
        public Boolean DeleteAutoReflow
        {
            set
            {
                m_deleteAutoReflow = value;
            }
            get
            {
                return m_deleteAutoReflow;
            }
        }

        public Boolean InsertAutoReflow
        {
            set
            {
                m_insertAutoReflow = value;
            }
            get
            {
                return m_insertAutoReflow;
            }
        }

        /// <summary>
        /// Point is a value type, so the getter returns a copy. Changing X on the returned value
        /// does not change the stored margin, and only assigning the property does.
        /// </summary>
        public Windows.Foundation.Point PageLeftMargin { 
            get
            {
                return m_pageLeftMargin;
            }

            set
            {
                // Copying X and Y into the field leaves the same result as assigning the whole
                // point.
                m_pageLeftMargin.X = value.X;
                m_pageLeftMargin.Y = value.Y;
            }
        }

        /// <summary>
        /// Defaults to the screen-based point set in the constructor. It behaves like
        /// PageLeftMargin.
        /// </summary>
        public Windows.Foundation.Point PageRightMargin { 
            get
            {
                return m_pageRightMargin;
            }

            set
            {
                m_pageRightMargin.X = value.X;
                m_pageRightMargin.Y = value.Y;
            }
        }

        /// <summary>
        /// Defaults to 50 from the constructor and is stored without checks or events.
        /// </summary>
        public Double InsertSpaceWidth 
        { 
            get
            {
                return m_insertSpaceWidth;
            }

            set
            {
                m_insertSpaceWidth = value;
            }
        }

        /// <summary>
        /// Plain flag, false until set.
        /// </summary>
        public Boolean IsStrokeReflow { 
            get
            {
                return m_isStrokeReflow;
            }

            set
            {
                m_isStrokeReflow = value;
            }
        }

        /// <summary>
        /// Plain flag, false until set, with no event.
        /// </summary>
        public bool StrokeApplyFilterFlag
        {
            get
            {
                return m_StrokeApplyFilterFlag;
            }

            set
            {
                m_StrokeApplyFilterFlag = value;
            }
        }

        /// <summary>
        /// Linear search for the first pair whose slot for the given source matches the int color,
        /// width and property exactly. Returns null on a miss or an empty list. Callers must
        /// already hold the lock on this instance.
        /// </summary>
        private Pen matchPen(int color, double width, MotionEvent.SourceType source, string customizedproperty )
        {
            Pen ret = null;
            if (m_availablePens != null && 0 != m_availablePens.Count)
            {
                if (MotionEvent.SourceType.Finger == source)
                {
                    foreach (Settings.Pens pairs in m_availablePens)
                    {
                        // Color is compared through IntColor here. The Color-based methods use
                        // RGBcolor, so both forms must stay consistent for a pen to be found
                        // either way.
                        if ((pairs.finger.IntColor == color)
                            && (pairs.finger.LineWidth == width)
                            && (pairs.finger.CustomizedProperty == customizedproperty))
                        {
                            ret = pairs.finger;
                            break;
                        }
                    }
                }
                else
                {
                    foreach (Settings.Pens pairs in m_availablePens)
                    {
                        if ((pairs.pen.IntColor == color)
                            && (pairs.pen.LineWidth == width)
                            && (pairs.pen.CustomizedProperty == customizedproperty))
                        {
                            ret = pairs.pen;
                            break;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Turns a color into an int by reading the hex digits of its string form.
        /// </summary>
        private int colorToInt(Color c)
        {
            // The '#' prefix becomes "0x", which Convert.ToInt32 with base 16 accepts. Eight hex
            // digits with a high first digit parse to a negative number in two's complement.
            String IntString = c.ToString().Replace("#", "0x");
            return Convert.ToInt32(IntString, 16);
        }
    }
}
