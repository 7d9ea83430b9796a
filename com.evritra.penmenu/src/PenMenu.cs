/*
 * Drives a WPF pen toolbar user control. It keeps the current mode (ink, highlighter, eraser,
 * trash, undo, text edit), the pen and highlighter color and thickness, and the look of every tool
 * button, and reports user actions outward through settable delegate properties rather than
 * events. Click handlers close competing flyouts, apply a Show...ModeSkin method, which sets the
 * mode fields, button images and the highlighted tool canvas, and then invoke the matching
 * delegate. Colors and sizes are read from SettingsManager, snapped to fixed sizes and default
 * colors, and written back only when changed; each write is logged through WRITEitMetricsManager
 * when it is enabled. _penModeBeforeErase remembers the last drawing tool, so erase, trash, undo
 * and edit can return to it. Template children are found by a recursive visual-tree search.
 */
using com.evritra.utilities;
using com.evritra.utilities.writeit.metrics;
using com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace com.evritra.penmenu {
    /// <summary>
    /// Interaction logic for PenMenu.xaml
    /// </summary>
    public partial class PenMenu : UserControl {
        /// <summary>
        /// Starting pen thickness before settings load. SaveSettings also uses it in place of a
        /// stored pen thickness of zero or less. It equals MEDIUM.
        /// </summary>
        private const double INITIAL_PEN_THICKNESS = 6.0;
        /// <summary>
        /// Starting highlighter thickness. SaveSettings uses it in place of a stored highlighter
        /// thickness of zero or less. It equals MEDIUM_HIGHLIGHTER.
        /// </summary>
        private const double INITIAL_HIGHLIGHTER_THICKNESS = 11.0;
        /// <summary>
        /// Signature for MoveCursorToNeutralCanvas: the tool button, the canvas behind it that the
        /// skin methods color, and which clear action, if any, led to the call.
        /// </summary>
        public delegate void Event(Button button, Canvas buttonCanvas, CLEAR_ACTION clearAction);
        /// <summary>
        /// Called by each Show...ModeSkin method, by CloseAllFlyouts and by the tool and trash
        /// click handlers. InkingToolClick and HighlighterToolClick call it without a null test, so
        /// it is expected to be set before those buttons can be clicked.
        /// </summary>
        public Event MoveCursorToNeutralCanvas { get; set; }
        /// <summary>
        /// Outward notifications are plain delegate properties. Each handler receives the sender
        /// and args of the click that caused it, and a null property means the action is reported
        /// to nobody.
        /// </summary>
        public delegate void ClickEvent(object sender, RoutedEventArgs e);
        public ClickEvent DelegateDrawerChangeMenu { get; set; }
        public ClickEvent DelegateHideOnCloseClick { get; set; }
        public ClickEvent DelegateInkingTool { get; set; }
        public ClickEvent DelegateHighlighterTool { get; set; }
        public ClickEvent DelegateEraser { get; set; }
        public ClickEvent DelegateSelector { get; set; }
        public ClickEvent DelegateCut { get; set; }
        public ClickEvent DelegateCopy { get; set; }
        public ClickEvent DelegatePaste { get; set; }
        public ClickEvent DelegateCreateNew { get; set; }
        public ClickEvent DelegateSettings { get; set; }
        /// <summary>
        /// Invoked by SetPenStyles whenever the color, the thickness or the active drawing tool
        /// changes, sometimes with a null sender and null args.
        /// </summary>
        public ClickEvent DelegateInkChange { get; set; }
        public ClickEvent DelegateTextEdit { get; set; }
        public ClickEvent DelegateTextEditLostFocus { get; set; }
        public ClickEvent DelegateTrashClicked { get; set; }
        /// <summary>
        /// Forwarded unchanged from TransparencySlider_ValueChanged.
        /// </summary>
        public delegate void SliderEvent(object sender, RoutedPropertyChangedEventArgs<double> e);
        public SliderEvent DelegateSliderChanged { get; set; }
        /// <summary>
        /// transformGroup holds only translation and becomes the Menu's RenderTransform, so
        /// changing translation moves the menu. PenMenu_ManipulationDelta also uses the group to
        /// compute the moved menu bounds.
        /// </summary>
        TransformGroup transformGroup;
        TranslateTransform translation;

        public ClickEvent DelegateActivateNonFlyoutClick { get; set; }
        public ClickEvent DelegateUndoClicked { get; set; }
        /// <summary>
        /// Maps 8-digit uppercase ARGB hex, without '#', to the name part of the 'pencil_WHITE_'
        /// resource keys. LoadColorMap fills it once.
        /// </summary>
        private Dictionary<string, string> colorMap = new Dictionary<string, string>();
        /// <summary>
        /// Passed to MoveCursorToNeutralCanvas to say what kind of clearing, if any, caused the
        /// skin change.
        /// </summary>
        public enum CLEAR_ACTION { ERASER, TRASH, UNDO, NONE }
        /// <summary>
        /// _penMenuMode holds any of these values, but _penModeBeforeErase only ever holds INK or
        /// HIGHLIGHT.
        /// </summary>
        public enum PEN_MODE { INK, HIGHLIGHT, ERASE, TRASH, UNDO, EDIT};
        /// <summary>
        /// Pen and highlighter state are stored separately, so switching tools keeps each tool's
        /// own color and thickness. The Current... getters choose between them by mode.
        /// </summary>
        private Color _color = Colors.Black;
        private Color _highlighterColor = Colors.Yellow;
        private double _thickness = INITIAL_PEN_THICKNESS;
        private double _highlighterThickness = INITIAL_HIGHLIGHTER_THICKNESS;
        /// <summary>
        /// Allowed highlighter sizes. Thickness checks compare exactly with ==, so only these
        /// values are kept and anything else becomes MEDIUM_HIGHLIGHTER. The fields are public and
        /// writable, so changing them changes which values pass.
        /// </summary>
        public double THICK_HIGHLIGHTER = 15.0;
        public double MEDIUM_HIGHLIGHTER = 11.0;
        public double THIN_HIGHLIGHTER = 6.0;
        /// <summary>
        /// Allowed pen sizes, checked the same exact way. GetSelectedPenStyle turns THICK into
        /// '_fat', THIN into '_thin' and every other value into '_normal'.
        /// </summary>
        public double THICK = 9.0;
        public double MEDIUM = 6.0;
        public double THIN = 3.0;
        /// <summary>
        /// The current mode. The color and thickness getters read it, and so does the save path
        /// when it picks pen or highlighter values.
        /// </summary>
        private PEN_MODE _penMenuMode;
        /// <summary>
        /// The last drawing tool, ink or highlighter. The eraser, editor, trash and undo skins
        /// leave it alone, so DisableEraser, EnableEraser, EndTextEditMode and Undo_Click can
        /// return to it.
        /// </summary>
        private PEN_MODE _penModeBeforeErase;

        /// <summary>
        /// The order of steps matters. InitializeComponent must run first so the named elements
        /// exist. LoadColorMap must come before InitializePenStyles, because ShowInkModeSkin looks
        /// up colorMap. The handler hookups search the expander's template, which FindChild builds
        /// with ApplyTemplate.
        /// </summary>
        public PenMenu() {
            InitializeComponent();
           
            // Touch manipulation starts off. The two manipulation handlers only take effect if
            // IsManipulationEnabled is set true later.
            this.IsManipulationEnabled = false;
            this.ManipulationStarting += PenMenu_ManipulationStarting;
            this.ManipulationDelta += PenMenu_ManipulationDelta;
            transformGroup = new TransformGroup();
            translation = new TranslateTransform(0.0, 0.0);
            transformGroup.Children.Add(translation);
            // The transform is attached only when Menu exists; without it, translation moves
            // nothing.
            if (Menu != null)
            {
                Menu.RenderTransform = transformGroup;
            }

            LoadColorMap();

            AddEventHandlerToCloseClick();
            AddEventHandlersToDrawerToggle();

            // Runs last because its skin calls depend on colorMap being filled.
            InitializePenStyles();
        }
 
        /// <summary>
        /// Loads all four tool values from settings and then shows the ink skin, so the menu starts
        /// in ink mode whatever tool was last used. SetHighlighterToolButtonStyle runs before the
        /// skin because it may replace an unknown highlighter color with '#55FFFF00' and store
        /// that. SetPenStyles(null, null) then notifies DelegateInkChange and closes all flyouts.
        /// </summary>
        private void InitializePenStyles() {
            _color = this.GetSettingColor();
            _thickness = this.GetSettingThickness();
            _highlighterColor = this.GetSettingHighlighterColor();
            _highlighterThickness = this.GetSettingHighlighterThickness();
            this.SetHighlighterToolButtonStyle();
            this.ShowInkModeSkin();
            this.SetPenStyles(null, null);
        }

        /// <summary>
        /// Keys have no '#'. They must match exactly, since Dictionary lookup is case-sensitive,
        /// the form GetSelectedPenStyle produces (the settings value minus its first character) or
        /// the button-name suffix from ColorInk_Click. Add throws on a repeated key, so this runs
        /// only once, from the constructor.
        /// </summary>
        private void LoadColorMap() {
            colorMap.Add("FF000000", "black");
            colorMap.Add("FF2E3192", "darkBlue");
            colorMap.Add("FF585858", "darkGray");
            colorMap.Add("FF969696", "lightGray");
            colorMap.Add("FFF7931E", "orange");
            colorMap.Add("FF9E005D", "violet");
            colorMap.Add("FFFF0000", "red");
            colorMap.Add("FF00B531", "green");
            colorMap.Add("FF008DFF", "lightBlue");
            colorMap.Add("FF662DBE", "purple");
            colorMap.Add("FFFFFFFF", "white");
            colorMap.Add("FFFCEE21", "yellow");

            // Second group: the alpha is 55 instead of FF, so the keys differ from the first group
            // even where the names repeat.
            colorMap.Add("55FFFF00", "yellow");
            colorMap.Add("55FF0000", "red");
            colorMap.Add("5500B531", "green");
            colorMap.Add("55008DFF", "lightBlue");
        }

        /// <summary>
        /// A null, empty or whitespace string means "not selected" and gives Transparent. Anything
        /// else is parsed by BrushConverter, which throws on a string it cannot read.
        /// </summary>
        private Brush getBrushFromColor(string colorCode = null) {
            BrushConverter converter = new BrushConverter();
            if (!string.IsNullOrWhiteSpace(colorCode)) {
                return (Brush)converter.ConvertFrom(colorCode);
            } else {
                return Brushes.Transparent;
            }
        }

        /// <summary>
        /// Builds the resource key for the ink button image from 'pencil_', a color part and a size
        /// suffix. With inkingMode true the color part is 'WHITE_' plus the colorMap name;
        /// otherwise it is the raw hex. Example: a stored '#FF000000' and thickness 6 give
        /// 'pencil_WHITE_black_normal' when active and 'pencil_FF000000_normal' when inactive. With
        /// inkingMode true the hex must be a colorMap key, because the indexer throws
        /// KeyNotFoundException for a missing key.
        /// </summary>
        private string GetSelectedPenStyle(bool inkingMode, string colorHex = null) {
            string sizes = "";
            string colors = "";

            //size
            if (this._thickness == this.THICK) {
                sizes = "_fat";
            } else if (this._thickness == this.THIN) {
                sizes = "_thin";
            } else {
                sizes = "_normal";
            }

            // color
            if (colorHex == null)
            {
                // Settings are read only when colorHex is null. A passed-in value is used as
                // given, already without '#'.
                colorHex = SettingsManager.Instance.Get<string>(SettingsKey.Ink_Tool_Color);

                // A stored value shorter than 9 characters ('#' plus 8 digits), or one that fails
                // thisIsAnInvalidColorHex, falls back to opaque black.
                if (string.IsNullOrWhiteSpace(colorHex) || colorHex.Length < 9 || thisIsAnInvalidColorHex(colorHex))
                {
                    colorHex = "#FF000000";
                }

                // After the check above the value has at least 9 characters, so this always strips
                // the leading '#'.
                if (colorHex.Length >= 7)
                {
                    colorHex = colorHex.Substring(1);
                }
            }

            colors = "pencil_";
            if (inkingMode) {
                colors = colors + "WHITE_" + colorMap[colorHex];
            } else {
                // The inactive state keys on the hex itself. If no 'pencil_<hex>_<size>' resource
                // exists, the button background ends up null (see SetInkingToolStyle).
                colors = "pencil_" + colorHex;
            }

            colors = colors + sizes;

            return colors;
        }

        /// <summary>
        /// Builds 'highlighter_' plus the color hex without '#'; the key has no size part. Example:
        /// a stored '#55FFFF00' gives 'highlighter_55FFFF00'.
        /// </summary>
        private string GetSelectedHighlighterStyle(bool highlighterMode, string colorHex = null) {
            string style = "";
            
            //color
            if (colorHex == null) {
                colorHex = SettingsManager.Instance.Get<string>(SettingsKey.Highlighter_Tool_Color);

                // Only an empty value or one shorter than 6 characters is replaced. A stored
                // 'FFFF00' is kept and, being under 7 characters, is not stripped, giving
                // 'highlighter_FFFF00'.
                if (string.IsNullOrWhiteSpace(colorHex) || colorHex.Length < 6) {
                    colorHex = "#55FFFF00";
                }

                if (colorHex.Length >= 7) {
                    colorHex = colorHex.Substring(1);
                }
            }
            style = "highlighter_" + colorHex;

            return style;
        }

        /// <summary>
        /// Looks the computed key up in this control's Resources. ResourceDictionary returns null
        /// for a missing key, and 'as Brush' gives null for a non-brush, so either case clears the
        /// button background instead of throwing.
        /// </summary>
        private void SetInkingToolStyle(bool inkingMode, string colorHex = null) {
            string style = this.GetSelectedPenStyle(inkingMode, colorHex);
            InkingTool.Background = this.Resources[style] as Brush;
        }

        /// <summary>
        /// Same as SetInkingToolStyle, except that a null HighlighterTool is skipped.
        /// </summary>
        private void SetHighlighterToolStyle(bool highlighterMode, string colorHex = null) {
            string style = this.GetSelectedHighlighterStyle(highlighterMode, colorHex);
            if (HighlighterTool != null) {
                HighlighterTool.Background = this.Resources[style] as Brush;
            }
        }

        /// <summary>
        /// Acts only when ignoreUndoCanvas is true or the undo button is not Visible (Hidden or
        /// Collapsed). It restores the last drawing tool's skin, passing clearAction on to
        /// MoveCursorToNeutralCanvas, then disables Eraser and Trash and sends an ink-change notice
        /// with a null sender.
        /// </summary>
        public void DisableEraser(bool ignoreUndoCanvas = false, CLEAR_ACTION clearAction = CLEAR_ACTION.NONE) {
            if (ignoreUndoCanvas || UndoCanvas.Visibility != Visibility.Visible) {
                switch (_penModeBeforeErase) {
                    case PEN_MODE.HIGHLIGHT: {
                        this.ShowHighlighterModeSkin(clearAction);
                        break;
                    }
                    case PEN_MODE.INK:
                    default: {
                        this.ShowInkModeSkin(clearAction);
                        break;
                    }
                }
                this.Eraser.IsEnabled = false;
                this.Trash.IsEnabled = false;
                this.SetPenStyles(null, null);
            }
        }

        /// <summary>
        /// Leaves edit mode by reapplying the last drawing tool's skin, which also moves
        /// _penMenuMode off EDIT. Unlike DisableEraser, it never changes whether Eraser and Trash
        /// are enabled.
        /// </summary>
        public void EndTextEditMode() {
            CLEAR_ACTION clearAction = CLEAR_ACTION.NONE;
            switch (_penModeBeforeErase) {
                case PEN_MODE.HIGHLIGHT: {
                    this.ShowHighlighterModeSkin(clearAction);
                    break;
                }
                case PEN_MODE.INK:
                default: {
                    this.ShowInkModeSkin(clearAction);
                    break;
                }
            }
            this.SetPenStyles(null, null);
        }

        /// <summary>
        /// Runs only while Eraser or Trash is disabled, so repeated calls do nothing. When the undo
        /// button is Visible, or ignoreUndoCanvas is set, the last tool's skin is reapplied with
        /// CLEAR_ACTION.UNDO. That check has to come before UndoEnabled is set false, which
        /// collapses the undo button and shows trash.
        /// </summary>
        public void EnableEraser(bool ignoreUndoCanvas = false) {
            if (!this.Eraser.IsEnabled || !this.Trash.IsEnabled) {
                if (ignoreUndoCanvas || UndoCanvas.Visibility == Visibility.Visible) {
                    switch (_penModeBeforeErase) {
                        case PEN_MODE.HIGHLIGHT: {
                            this.ShowHighlighterModeSkin(CLEAR_ACTION.UNDO);
                            break;
                        }
                        case PEN_MODE.INK:
                        default: {
                            this.ShowInkModeSkin(CLEAR_ACTION.UNDO);
                            break;
                        }
                    }
                }
                this.Eraser.IsEnabled = true;
                this.Trash.IsEnabled = true;
                this.UndoEnabled = false;
            }
        }

        /// <summary>
        /// Reads Eraser.IsEnabled and returns false if that access throws.
        /// </summary>
        public bool EraserIsEnabled() {
            bool eraserIsEnabled = false;
            try {
                eraserIsEnabled = this.Eraser.IsEnabled;
            } catch {
            }
            return eraserIsEnabled;
        }

        /// <summary>
        /// Makes ink both the current and the remembered tool. The highlighter button gets its
        /// inactive image and the ink button its active 'WHITE_' image. Only the ink canvas gets
        /// the #FF2775B0 background, while the other four tool canvases turn transparent. Each
        /// Show...ModeSkin method follows this pattern for its own tool.
        /// </summary>
        public void ShowInkModeSkin(CLEAR_ACTION clearAction = CLEAR_ACTION.NONE) {
            this.SetHighlighterToolStyle(false);
            this._penMenuMode = PEN_MODE.INK;
            this._penModeBeforeErase = PEN_MODE.INK;
            this.SetInkingToolStyle(true);
            this.Eraser.Background = this.Resources["eraser"] as Brush;
            this.InkingCanvas.Background = getBrushFromColor("#FF2775B0");
            this.EraserCanvas.Background = getBrushFromColor();
            this.EditorCanvas.Background = getBrushFromColor();
            this.TrashBaseCanvas.Background = getBrushFromColor();
            this.HighlighterCanvas.Background = getBrushFromColor();
            // clearAction is passed on unchanged, so callers such as Undo_Click can tell listeners
            // why the tool changed.
            if (MoveCursorToNeutralCanvas != null) {
                MoveCursorToNeutralCanvas(this.InkingTool, this.InkingCanvas, clearAction);
            }
        }

        /// <summary>
        /// Mirror of ShowInkModeSkin for the highlighter. It also reapplies the highlighter button
        /// Style, which may reset an unknown highlighter color to the default.
        /// </summary>
        public void ShowHighlighterModeSkin(CLEAR_ACTION clearAction = CLEAR_ACTION.NONE) {
            this.SetInkingToolStyle(false);
            this._penMenuMode = PEN_MODE.HIGHLIGHT;
            this._penModeBeforeErase = PEN_MODE.HIGHLIGHT;
            this.SetHighlighterToolStyle(true);
            this.SetHighlighterToolButtonStyle();
            this.Eraser.Background = this.Resources["eraser"] as Brush;
            this.EraserCanvas.Background = getBrushFromColor();
            this.InkingCanvas.Background = getBrushFromColor();
            this.EditorCanvas.Background = getBrushFromColor();
            this.TrashBaseCanvas.Background = getBrushFromColor();
            this.HighlighterCanvas.Background = getBrushFromColor("#FF2775B0");
            if (MoveCursorToNeutralCanvas != null) {
                MoveCursorToNeutralCanvas(this.HighlighterTool, this.HighlighterCanvas, clearAction);
            }
        }

        /// <summary>
        /// Sets ERASE but leaves _penModeBeforeErase untouched, so leaving the eraser can restore
        /// the last drawing tool. Both drawing buttons show their inactive images.
        /// </summary>
        public void ShowEraserModeSkin() {
            this.SetInkingToolStyle(false);
            this.SetHighlighterToolStyle(false);
            this._penMenuMode = PEN_MODE.ERASE;
            this.Eraser.Background = this.Resources["eraser"] as Brush;
            this.InkingCanvas.Background = getBrushFromColor();
            this.HighlighterCanvas.Background = getBrushFromColor();
            this.EditorCanvas.Background = getBrushFromColor();
            this.TrashBaseCanvas.Background = getBrushFromColor();
            this.EraserCanvas.Background = getBrushFromColor("#FF2775B0");
            if (MoveCursorToNeutralCanvas != null) {
                MoveCursorToNeutralCanvas(this.Eraser, this.EraserCanvas, CLEAR_ACTION.ERASER);
            }
        }

        /// <summary>
        /// Editor skin. Like the eraser skin, it keeps _penModeBeforeErase, which EndTextEditMode
        /// uses to go back.
        /// </summary>
        public void ShowEditorModeSkin() {
            this.SetInkingToolStyle(false);
            this.SetHighlighterToolStyle(false);
            this._penMenuMode = PEN_MODE.EDIT;
            this.Eraser.Background = this.Resources["eraser"] as Brush;
            this.InkingCanvas.Background = getBrushFromColor();
            this.HighlighterCanvas.Background = getBrushFromColor();
            this.EraserCanvas.Background = getBrushFromColor();
            this.TrashBaseCanvas.Background = getBrushFromColor();
            this.EditorCanvas.Background = getBrushFromColor("#FF2775B0");
            if (MoveCursorToNeutralCanvas != null)
            {
                MoveCursorToNeutralCanvas(this.TextEditor, this.EditorCanvas, CLEAR_ACTION.NONE);
            }
        }

        /// <summary>
        /// Shows the trash button in place of undo; undo is set Hidden, not Collapsed. It
        /// highlights TrashBaseCanvas, the same canvas the undo skin highlights.
        /// </summary>
        public void ShowTrashModeSkin() {
            this.SetInkingToolStyle(false);
            this.SetHighlighterToolStyle(false);
            this._penMenuMode = PEN_MODE.TRASH;
            this.TrashCanvas.Visibility = Visibility.Visible;
            this.UndoCanvas.Visibility = Visibility.Hidden;
            this.Trash.Background = this.Resources["clear"] as Brush;
            this.InkingCanvas.Background = getBrushFromColor();
            this.HighlighterCanvas.Background = getBrushFromColor();
            this.EditorCanvas.Background = getBrushFromColor();
            this.EraserCanvas.Background = getBrushFromColor();
            this.TrashBaseCanvas.Background = getBrushFromColor("#FF2775B0");
            if (MoveCursorToNeutralCanvas != null) {
                MoveCursorToNeutralCanvas(this.Trash, this.TrashBaseCanvas, CLEAR_ACTION.TRASH);
            }
        }

        /// <summary>
        /// Puts the undo button in place of trash with its 'clearUndo' image and highlights the
        /// same TrashBaseCanvas. The cursor callback receives CLEAR_ACTION.TRASH. Eraser is
        /// disabled, but Trash keeps its enabled state.
        /// </summary>
        public void ShowUndoModeSkin() {
            this.SetInkingToolStyle(false);
            this.SetHighlighterToolStyle(false);
            this._penMenuMode = PEN_MODE.UNDO;
            this.UndoCanvas.Visibility = Visibility.Visible;
            this.TrashCanvas.Visibility = Visibility.Hidden;
            this.Undo.Background = this.Resources["clearUndo"] as Brush;
            this.InkingCanvas.Background = getBrushFromColor();
            this.HighlighterCanvas.Background = getBrushFromColor();
            this.EditorCanvas.Background = getBrushFromColor();
            this.EraserCanvas.Background = getBrushFromColor();
            this.TrashBaseCanvas.Background = getBrushFromColor("#FF2775B0");
            if (MoveCursorToNeutralCanvas != null) {
                MoveCursorToNeutralCanvas(this.Undo, this.TrashBaseCanvas, CLEAR_ACTION.TRASH);
            }
            this.Eraser.IsEnabled = false;
        }

        /// <summary>
        /// Picks a per-color Style for the highlighter button, named
        /// '&lt;AARRGGBB&gt;_HighlighterToolButtonStyle'. WPF Color.ToString() gives '#AARRGGBB',
        /// so Substring(1, 8) drops the '#'; the default gives '55FFFF00'. When no style exists for
        /// the color, the '55FFFF00' style is used and both the color field and the stored setting
        /// are reset to '#55FFFF00'. If that style is missing too, only a log line is written.
        /// TryFindResource also searches parent elements and application resources.
        /// </summary>
        private void SetHighlighterToolButtonStyle() {
            if (this.HighlighterTool != null) {
                string color = this._highlighterColor.ToString();
                if (color.Length > 8) {
                    color = color.Substring(1, 8);
                }
                string resourceName = color + "_HighlighterToolButtonStyle";
                try {
                    object styleObj = this.TryFindResource(resourceName);
                    if (styleObj != null) {
                        this.HighlighterTool.Style = styleObj as Style;
                    } else {
                        styleObj = this.TryFindResource("55FFFF00_HighlighterToolButtonStyle");
                        if (styleObj != null) {
                            this.HighlighterTool.Style = styleObj as Style;
                            this._highlighterColor = this.GetColorFromHex("#55FFFF00", true);
                            SettingsManager.Instance.Set<string>(SettingsKey.Highlighter_Tool_Color, "#55FFFF00");
                        } else {
                            DesktopLogger.WriteLine("SetHighlighterToolButtonStyle - No default style found!", new Exception("Highlighter color not found"));
                        }
                    }
                } catch (Exception ex) {
                    DesktopLogger.WriteLine("SetHighlighterToolButtonStyle Exception", ex);
                }
            }
        }

        public PEN_MODE PenMode {
            get { return _penMenuMode; }
        }

        public PEN_MODE PenModeBeforeErase {
            get { return _penModeBeforeErase; }
        }

        /// <summary>
        /// Returns the highlighter color in HIGHLIGHT mode and the pen color in every other mode,
        /// eraser and trash included. The setter always writes the pen color, whatever the mode,
        /// and neither restyles the button nor saves settings.
        /// </summary>
        public Color CurrentInkColor {
            get {
                if (PEN_MODE.HIGHLIGHT == _penMenuMode) {
                    return _highlighterColor;
                } else {
                    return _color;
                }
            }
            set {
                this._color = value;
            }
        }

        /// <summary>
        /// Same mode rule as CurrentInkColor, but read-only.
        /// </summary>
        public double CurrentThickness {
            get {
                if (PEN_MODE.HIGHLIGHT == this._penMenuMode) {
                    return this._highlighterThickness;
                } else {
                    return this._thickness;
                }
            }
        }

        /// <summary>
        /// The getter matches CurrentThickness. The setter writes the pen thickness in every mode
        /// and, like the other setters, neither restyles the button nor saves settings.
        /// </summary>
        public double CurrentPenThickness {
            get {
                if (PEN_MODE.HIGHLIGHT == this._penMenuMode) {
                    return this._highlighterThickness;
                } else {
                    return this._thickness;
                }
            }
            set {
                this._thickness = value;
            }
        }

        /// <summary>
        /// Highlighter thickness in any mode. The setter stores the value without comparing it to
        /// the three allowed sizes.
        /// </summary>
        public double CurrentHighlighterThickness {
            get {
                return this._highlighterThickness;
            }
            set {
                this._highlighterThickness = value;
            }
        }

        /// <summary>
        /// Sets the template's expander toggle to the wanted state when it differs and does nothing
        /// when the toggle is not found. A change raises Checked or Unchecked, whose handlers store
        /// the state under Hide_Primary_Tool_bar and notify DelegateActivateNonFlyoutClick.
        /// </summary>
        public void ControlExpander(bool expand) {
            ToggleButton expanderButton = this.GetExpanderControl();
            if (expanderButton != null) {
                if (expanderButton.IsChecked != expand) {
                    expanderButton.IsChecked = expand;
                }
            }
        }

        /// <summary>
        /// Closes the three pen flyouts as one group and the three highlighter flyouts as another.
        /// MoveCursorToNeutralCanvas is called for a group's tool only when one of its flyouts was
        /// open, so with everything closed no callback is raised. The text editor flyout is closed
        /// every time, without a callback.
        /// </summary>
        public void CloseAllFlyouts() {
            if (this.ColorSubmenu.IsOpen || this.PenSubmenu.IsOpen || this.InkingSubmenu.IsOpen) {
                this.PenSubmenu.IsOpen = false;
                this.InkingSubmenu.IsOpen = false;
                this.ColorSubmenu.IsOpen = false;
                if (MoveCursorToNeutralCanvas != null) {
                    MoveCursorToNeutralCanvas(this.InkingTool, this.InkingCanvas, CLEAR_ACTION.NONE);
                }
            }
            this.TextEditorFlyout.IsOpen = false;
            if (this.HighlightingSubmenu.IsOpen || this.HighlightSizeSubmenu.IsOpen || this.HighlightColorSubmenu.IsOpen) {
                this.HighlightingSubmenu.IsOpen = false;
                this.HighlightSizeSubmenu.IsOpen = false;
                this.HighlightColorSubmenu.IsOpen = false;
                if (MoveCursorToNeutralCanvas != null) {
                    MoveCursorToNeutralCanvas(this.HighlighterTool, this.HighlighterCanvas, CLEAR_ACTION.NONE);
                }
            }
        }

        /// <summary>
        /// Makes this control the reference frame, so the deltas and the bounds test in
        /// PenMenu_ManipulationDelta are in its coordinates.
        /// </summary>
        private void PenMenu_ManipulationStarting(Object sender, ManipulationStartingEventArgs e) {
            e.ManipulationContainer = this;
        }

        /// <summary>
        /// Moves the menu by each delta. During inertia, once the menu's translated rectangle is no
        /// longer fully inside this control, Complete ends the inertia, but the delta of that same
        /// event is still applied. Example: a 200x100 menu at translation (450, 0) inside a 600x400
        /// control spans x 450..650, fails Contains and stops.
        /// </summary>
        private void PenMenu_ManipulationDelta(object sender, ManipulationDeltaEventArgs e) {
            Rect bounds = new Rect(((FrameworkElement)e.ManipulationContainer).RenderSize);
            Rect outlineBounds = transformGroup.TransformBounds(new Rect(Menu.RenderSize));
            if (e.IsInertial && !bounds.Contains(outlineBounds)) {
                e.Complete();
            }
            translation.X += e.DeltaManipulation.Translation.X;
            translation.Y += e.DeltaManipulation.Translation.Y;
        }

        /// <summary>
        /// Resets both mode fields to INK directly, without a skin update. It closes every submenu
        /// except the text editor flyout, then asks the owner to hide the menu.
        /// </summary>
        private void CloseMenuClick(object sender, RoutedEventArgs e) {
            this._penMenuMode = PEN_MODE.INK;
            this._penModeBeforeErase = PEN_MODE.INK;
            this.PenSubmenu.IsOpen = false;
            this.InkingSubmenu.IsOpen = false;
            this.ColorSubmenu.IsOpen = false;
            this.HighlightingSubmenu.IsOpen = false;
            this.HighlightSizeSubmenu.IsOpen = false;
            this.HighlightColorSubmenu.IsOpen = false;
            if (DelegateHideOnCloseClick != null) {
                DelegateHideOnCloseClick(sender, e);
            }
        }

        /// <summary>
        /// A click on the ink tool while it is already active only toggles its options flyout. A
        /// click from another mode applies the ink skin, notifies DelegateInkChange (which also
        /// closes all flyouts) and logs the click. DelegateInkingTool and the cursor callback run
        /// in both cases.
        /// </summary>
        private void InkingToolClick(object sender, RoutedEventArgs e) {
            this.ColorSubmenu.IsOpen = false;
            this.PenSubmenu.IsOpen = false;
            this.TextEditorFlyout.IsOpen = false;
            this.HighlightingSubmenu.IsOpen = false;
            this.HighlightSizeSubmenu.IsOpen = false;
            this.HighlightColorSubmenu.IsOpen = false;
            if (PEN_MODE.INK == _penMenuMode) {
                this.InkingSubmenu.IsOpen = !this.InkingSubmenu.IsOpen;
            } else {
                this.ShowInkModeSkin();

                this.SetPenStyles(sender, e);
                if (WRITEitMetricsManager.Instance.IsEnabled)
                {
                    Metrics.DeviceMode deviceMode = Metrics.GetCurrentDeviceMode();
                    WRITEitMetricsManager.Instance.LogObjectClick(Metrics.ObjectName.Ink_Tool_Button.ToString(), deviceMode);
                }
            }

            if (DelegateInkingTool != null) {
                DelegateInkingTool(sender, e);
            }
            MoveCursorToNeutralCanvas(this.InkingTool, this.InkingCanvas, CLEAR_ACTION.NONE);
        }

        /// <summary>
        /// Sets EDIT before the delegate runs, so the handler sees the editor mode. The flyout
        /// toggles, so a second click closes it, while the editor skin is reapplied either way.
        /// </summary>
        private void TextEditorClick(object sender, RoutedEventArgs e) {
            this._penMenuMode = PEN_MODE.EDIT;
            this.InkingSubmenu.IsOpen = false;
            this.PenSubmenu.IsOpen = false;
            this.ColorSubmenu.IsOpen = false;
            this.HighlightingSubmenu.IsOpen = false;
            this.HighlightSizeSubmenu.IsOpen = false;
            this.HighlightColorSubmenu.IsOpen = false;
            this.TextEditorFlyout.IsOpen = !this.TextEditorFlyout.IsOpen;
            if (DelegateTextEdit != null) {
                DelegateTextEdit(sender, e);
            }
            this.ShowEditorModeSkin();
        }

        /// <summary>
        /// The metric and DelegateEraser run only when entering erase mode from another mode, so
        /// repeated clicks are not reported again. The eraser skin is applied on every click.
        /// </summary>
        private void EraserClick(object sender, RoutedEventArgs e) {
            InkingSubmenu.IsOpen = false;
            ColorSubmenu.IsOpen = false;
            PenSubmenu.IsOpen = false;
            TextEditorFlyout.IsOpen = false;
            HighlightingSubmenu.IsOpen = false;
            HighlightSizeSubmenu.IsOpen = false;
            HighlightColorSubmenu.IsOpen = false;
            if (PEN_MODE.ERASE != this._penMenuMode) {
                    if (WRITEitMetricsManager.Instance.IsEnabled)
                {
                    Metrics.DeviceMode deviceMode = Metrics.GetCurrentDeviceMode();
                    WRITEitMetricsManager.Instance.LogObjectClick(Metrics.ObjectName.Eraser_Tool_Button.ToString(), deviceMode);
                }

                if (DelegateEraser != null) {
                    DelegateEraser(sender, e);
                }
            }
            this.ShowEraserModeSkin();
        }

        private void SelectorClick(object sender, RoutedEventArgs e) {
            if (DelegateSelector != null) {
                DelegateSelector(sender, e);
            }
        }

        /// <summary>
        /// The settings click is logged only when a handler is set, because both sit inside the
        /// same null check.
        /// </summary>
        private void SettingsClick(object sender, RoutedEventArgs e) {
            if (DelegateSettings != null)
            {
                if (WRITEitMetricsManager.Instance.IsEnabled)
                {
                    Metrics.DeviceMode deviceMode = Metrics.GetCurrentDeviceMode();
                    WRITEitMetricsManager.Instance.LogObjectClick(Metrics.ObjectName.Settings_Button.ToString(), deviceMode);
                }

                DelegateSettings(sender, e);
            }
        }

        /// <summary>
        /// Returns the stored pen color. It uses opaque black when the setting is empty or fails
        /// thisIsAnInvalidColorHex, and also when reading the setting throws. GetColorFromHex
        /// catches its own parse errors, so an unreadable hex gets black from there instead of
        /// reaching this catch.
        /// </summary>
        private Color GetSettingColor() {
            Color color;
            String colorHexString = "";
            try {
                colorHexString = SettingsManager.Instance.Get<string>(SettingsKey.Ink_Tool_Color);
                if (string.IsNullOrWhiteSpace(colorHexString) || thisIsAnInvalidColorHex(colorHexString)) {
                    colorHexString = "#FF000000";
                }
                color = this.GetColorFromHex(colorHexString);
            } catch (Exception ex) {
                color = Colors.Black;
                DesktopLogger.WriteLine(" To Color? . Color- " + colorHexString, ex);
            }
            return color;
        }

        /// <summary>
        /// Rejects a string that does not start with '#' or that equals one of five plain color
        /// names, ignoring case. Length and digits are not checked: '#12' passes and is left to
        /// GetColorFromHex. Callers test for null first, since StartsWith is called on the value.
        /// </summary>
        private bool thisIsAnInvalidColorHex(string color) {
            bool colorIsInvalid = false;
            colorIsInvalid = !color.StartsWith("#") ||
                              String.Equals(color, "blue", StringComparison.OrdinalIgnoreCase) ||
                              String.Equals(color, "red", StringComparison.OrdinalIgnoreCase) ||
                              String.Equals(color, "yellow", StringComparison.OrdinalIgnoreCase) ||
                              String.Equals(color, "green", StringComparison.OrdinalIgnoreCase) ||
                              String.Equals(color, "black", StringComparison.OrdinalIgnoreCase);
            return colorIsInvalid;
        }

        /// <summary>
        /// Highlighter counterpart of GetSettingColor. It falls back to '#55FFFF00' for a bad
        /// stored value and to Colors.Yellow on exceptions, and the true flag makes GetColorFromHex
        /// default to yellow as well.
        /// </summary>
        private Color GetSettingHighlighterColor() {
            Color color;
            String colorHexString = "";
            try {
                colorHexString = SettingsManager.Instance.Get<string>(SettingsKey.Highlighter_Tool_Color);
                if (string.IsNullOrWhiteSpace(colorHexString) || thisIsAnInvalidColorHex(colorHexString)) {
                    colorHexString = "#55FFFF00";
                }
                color = this.GetColorFromHex(colorHexString, true);
            } catch (Exception ex) {
                color = Colors.Yellow;
                DesktopLogger.WriteLine(" To Highlighter Color? . Color- " + colorHexString, ex);
            }
            return color;
        }

        /// <summary>
        /// A failed read, or any value other than exactly THICK, THIN or MEDIUM, becomes MEDIUM.
        /// For example, a stored 4.5 or 0 yields 6.0.
        /// </summary>
        private double GetSettingThickness() {
            double thickness = this.MEDIUM;
            try {
                thickness = SettingsManager.Instance.Get<double>(SettingsKey.Ink_Tool_Thickness);
            } catch {
                thickness = this.MEDIUM;
            }
            if (thickness != this.THICK && thickness != this.THIN && thickness != this.MEDIUM) {
                thickness = this.MEDIUM;
            }
            return thickness;
        }

        /// <summary>
        /// Same rule for the highlighter: any value other than exactly 15, 11 or 6 gives 11.
        /// </summary>
        private double GetSettingHighlighterThickness() {
            double thickness = this.MEDIUM_HIGHLIGHTER;
            try {
                thickness = SettingsManager.Instance.Get<double>(SettingsKey.Highlighter_Tool_Thickness);
            } catch {
                thickness = this.MEDIUM_HIGHLIGHTER;
            }
            if (thickness != this.THICK_HIGHLIGHTER && thickness != this.THIN_HIGHLIGHTER && thickness != this.MEDIUM_HIGHLIGHTER) {
                thickness = this.MEDIUM_HIGHLIGHTER;
            }
            return thickness;
        }

        /// <summary>
        /// Saves to the pen or the highlighter settings according to _penMenuMode and does nothing
        /// in other modes. A thickness that is not an allowed size is snapped to that mode's medium
        /// size. A stored old thickness of zero or less counts as the initial thickness, so a
        /// stored 0 with a new pen thickness of 6 compares as unchanged and writes nothing.
        /// </summary>
        private void SaveSettings(Color c, double thickness) {
            Metrics.DeviceMode deviceMode = Metrics.GetCurrentDeviceMode();
            if (PEN_MODE.INK == _penMenuMode) {
                if (thickness != this.THICK && thickness != this.THIN && thickness != this.MEDIUM) {
                    thickness = this.MEDIUM;
                }
                string savedColorHex = SettingsManager.Instance.Get<string>( SettingsKey.Ink_Tool_Color);
                double oldThickness = SettingsManager.Instance.Get<double>(SettingsKey.Ink_Tool_Thickness);
                if (oldThickness <= 0) {
                    oldThickness = INITIAL_PEN_THICKNESS;
                }
                this.SaveInkSettingsIfChanged(savedColorHex, oldThickness, c, thickness, deviceMode);
            } else if (PEN_MODE.HIGHLIGHT == _penMenuMode) {
                if (thickness != this.THICK_HIGHLIGHTER && thickness != this.THIN_HIGHLIGHTER && thickness != this.MEDIUM_HIGHLIGHTER) {
                    thickness = this.MEDIUM_HIGHLIGHTER;
                }
                string savedColorHex = SettingsManager.Instance.Get<string>(SettingsKey.Highlighter_Tool_Color);
                double oldThickness = SettingsManager.Instance.Get<double>(SettingsKey.Highlighter_Tool_Thickness);
                if (oldThickness <= 0) {
                    oldThickness = INITIAL_HIGHLIGHTER_THICKNESS;
                }
                this.SaveHighlighterSettingsIfChanged(savedColorHex, oldThickness, c, thickness, deviceMode);
            }
        }

        /// <summary>
        /// Writes each value only if it differs from the stored one, and logs each write when
        /// metrics are enabled. The color compares Color.ToString() ('#AARRGGBB') with the stored
        /// text ignoring case, so a stored '#55ffff00' matches '#55FFFF00'; a null stored color is
        /// always written. The logged size label starts as Thin and becomes Thick for 15 or Medium
        /// for 11.
        /// </summary>
        private void SaveHighlighterSettingsIfChanged(string savedColor, double savedThickness, Color c, double thickness, Metrics.DeviceMode deviceMode) {
            if (savedColor == null || !string.Equals(savedColor, c.ToString(), StringComparison.OrdinalIgnoreCase)) {
                SettingsManager.Instance.Set<string>(SettingsKey.Highlighter_Tool_Color, c.ToString());
                if (WRITEitMetricsManager.Instance.IsEnabled) {
                    WRITEitMetricsManager.Instance.LogPenMenuClick(Metrics.SettingControlName.Highlighter_Tool_Color.ToString(), c.ToString(), deviceMode);
                }
            }
            if (savedThickness != thickness) {
                SettingsManager.Instance.Set<double>(SettingsKey.Highlighter_Tool_Thickness, thickness);
                if (WRITEitMetricsManager.Instance.IsEnabled) {
                    Metrics.HighlighterThickness highlighterThickness = Metrics.HighlighterThickness.Thin;
                    if (thickness == THICK_HIGHLIGHTER) {
                        highlighterThickness = Metrics.HighlighterThickness.Thick;
                    }
                    if (thickness == MEDIUM_HIGHLIGHTER) {
                        highlighterThickness = Metrics.HighlighterThickness.Medium;
                    }
                    WRITEitMetricsManager.Instance.LogPenMenuClick(Metrics.SettingControlName.Highlighter_Tool_Thickness.ToString(), highlighterThickness.ToString(), deviceMode);
                }
            }
        }

        /// <summary>
        /// Pen counterpart of SaveHighlighterSettingsIfChanged. The color is handled the same way;
        /// the size label starts as Small, becomes Medium for 6 and Large for 9.
        /// </summary>
        private void SaveInkSettingsIfChanged(string savedColor, double savedThickness, Color c, double thickness, Metrics.DeviceMode deviceMode) {
            if (savedColor == null || !String.Equals(savedColor, c.ToString(), StringComparison.OrdinalIgnoreCase)) {
                SettingsManager.Instance.Set<string>(SettingsKey.Ink_Tool_Color, c.ToString());
                if (WRITEitMetricsManager.Instance.IsEnabled)
                {
                    WRITEitMetricsManager.Instance.LogPenMenuClick(Metrics.SettingControlName.Ink_Tool_Color.ToString(), c.ToString(), deviceMode);
                }
            }
            if (savedThickness != thickness) {
                SettingsManager.Instance.Set<double>(SettingsKey.Ink_Tool_Thickness, thickness);
                if (WRITEitMetricsManager.Instance.IsEnabled) {
                    Metrics.PenThickness penthickness = Metrics.PenThickness.Small;
                    if (thickness == this.MEDIUM) {
                        penthickness = Metrics.PenThickness.Medium;
                    }
                    if (thickness == this.THICK) {
                        penthickness = Metrics.PenThickness.Large;
                    }
                    WRITEitMetricsManager.Instance.LogPenMenuClick(Metrics.SettingControlName.Ink_Tool_Thickness.ToString(), penthickness.ToString(), deviceMode);
                }
            }
        }

        /// <summary>
        /// The Paste button's enabled state follows the argument; EnableSettings does the same for
        /// Settings.
        /// </summary>
        public void EnablePaste(bool clipboardContainsData) {
            this.Paste.IsEnabled = clipboardContainsData;
        }

        public void EnableSettings(bool canvasContainsNOData) {
            this.Settings.IsEnabled = canvasContainsNOData;
        }

        /// <summary>
        /// Cut, copy and paste each close the flyouts and leave text-edit mode before notifying, so
        /// the owner acts with the menu back on the last drawing tool.
        /// </summary>
        public void EditCutClick(object sender, RoutedEventArgs e) {
            this.CloseAllFlyouts();
            this.EndTextEditMode();
            if (DelegateCut != null) {
                DelegateCut(sender, e);
            }
        }

        public void EditCopyClick(object sender, RoutedEventArgs e) {
            this.CloseAllFlyouts();
            this.EndTextEditMode();
            if (DelegateCopy != null) {
                DelegateCopy(sender, e);
            }
        }

        public void EditPasteClick(object sender, RoutedEventArgs e) {
            this.CloseAllFlyouts();
            this.EndTextEditMode();
            if (DelegatePaste != null) {
                DelegatePaste(sender, e);
            }
        }

        /// <summary>
        /// Forwards the change as it is. The value is stored elsewhere, by
        /// OpacitySliderPopout_Closed and UpdateOpacityInSettings.
        /// </summary>
        private void TransparencySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            if (DelegateSliderChanged != null) {
                DelegateSliderChanged(sender, e);
            }
        }

        /// <summary>
        /// Toggles the highlighter size flyout and closes the highlighter color flyout and the pen
        /// flyouts. HighlightingSubmenu is left as it is.
        /// </summary>
        private void HighlighterSize_Click(object sender, RoutedEventArgs e) {
            this.ColorSubmenu.IsOpen = false;
            this.TextEditorFlyout.IsOpen = false;
            this.PenSubmenu.IsOpen = false;
            this.HighlightSizeSubmenu.IsOpen = !this.HighlightSizeSubmenu.IsOpen;
            this.HighlightColorSubmenu.IsOpen = false;
        }

        private void HighlightColorChooser_Click(object sender, RoutedEventArgs e) {
            this.ColorSubmenu.IsOpen = false;
            this.PenSubmenu.IsOpen = false;
            this.TextEditorFlyout.IsOpen = false;
            this.HighlightSizeSubmenu.IsOpen = false;
            this.HighlightColorSubmenu.IsOpen = !this.HighlightColorSubmenu.IsOpen;
        }

        /// <summary>
        /// Unlike the other chooser handlers, this always opens the pen size flyout instead of
        /// toggling it.
        /// </summary>
        private void PenSize_Click(object sender, RoutedEventArgs e) {
            this.ColorSubmenu.IsOpen = false;
            this.TextEditorFlyout.IsOpen = false;
            this.PenSubmenu.IsOpen = true;
            this.HighlightSizeSubmenu.IsOpen = false;
            this.HighlightColorSubmenu.IsOpen = false;
        }

        /// <summary>
        /// Toggles the pen color flyout and leaves InkingSubmenu as it is.
        /// </summary>
        private void ColorChooser_Click(object sender, RoutedEventArgs e) {
            this.PenSubmenu.IsOpen = false;
            this.TextEditorFlyout.IsOpen = false;
            this.ColorSubmenu.IsOpen = !this.ColorSubmenu.IsOpen;
            this.HighlightSizeSubmenu.IsOpen = false;
            this.HighlightColorSubmenu.IsOpen = false;
        }

        /// <summary>
        /// Takes the color from the clicked button's Name: the first six characters are dropped and
        /// the rest is used as the 8-digit hex. A name with any six-character prefix followed by
        /// 'FF000000' gives sub 'FF000000' and colorHex '#ff000000'. The lowercased form is used
        /// for parsing and saving, while sub, in the name's own case, builds the resource key, so
        /// for ink it must match a colorMap key exactly. The sender must be a Button whose Name has
        /// at least six characters.
        /// </summary>
        private void ColorInk_Click(object sender, RoutedEventArgs e) {
            var button = sender as Button;
            String buttonName = button.Name;
            String sub = buttonName.Substring(6);
            String colorHex = "#" + sub.ToLower();
            if (PEN_MODE.HIGHLIGHT == _penMenuMode) {
                this.SetHighlighterColorByHex(colorHex, sender, e);
                this.SetHighlighterToolButtonStyle();
                this.SetHighlighterToolStyle(true, sub);
            } else {
                this.SetDrawingInkColorByHex(colorHex, sender, e);
                this.SetInkingToolStyle(true, sub);
            }

            // DelegateInkingTool is called for highlighter color picks too.
            if (DelegateInkingTool != null) {
                DelegateInkingTool(sender, e);
            }
        } 

        /// <summary>
        /// Sets the pen color from outside. An empty or rejected string becomes opaque black, the
        /// parsed color replaces _color, listeners are notified and flyouts closed, and then
        /// settings are saved. The save follows _penMenuMode, so while the highlighter is active it
        /// stores the highlighter values, not this color.
        /// </summary>
        public void SetDrawingInkColorByHex(String colorRGBHex, object sender, RoutedEventArgs e) {

            if (String.IsNullOrWhiteSpace(colorRGBHex) || thisIsAnInvalidColorHex(colorRGBHex)) {
                colorRGBHex = "#FF000000";
            }
            _color = GetColorFromHex(colorRGBHex);
            this.SetPenStyles(sender, e);
            this.SaveInkToolToSettingsAndMetrics();
        }

        /// <summary>
        /// Highlighter counterpart of SetDrawingInkColorByHex. It falls back to '#55FFFF00' and to
        /// a yellow parse default, and the same mode-based save applies.
        /// </summary>
        public void SetHighlighterColorByHex(String colorRGBHex, object sender, RoutedEventArgs e) {

            if (String.IsNullOrWhiteSpace(colorRGBHex) || thisIsAnInvalidColorHex(colorRGBHex)) {
                colorRGBHex = "#55FFFF00";
            }
            _highlighterColor = GetColorFromHex(colorRGBHex, true);
            this.SetPenStyles(sender, e);
            this.SaveInkToolToSettingsAndMetrics();
        }

        /// <summary>
        /// Parses the string with System.Drawing.ColorTranslator.FromHtml and copies its A, R, G
        /// and B bytes into a WPF Color. On a parse exception it logs and returns the default:
        /// black, or yellow when isHighlighter is true.
        /// </summary>
        private Color GetColorFromHex(String colorHex, bool isHighlighter = false) {
            Color color = Colors.Black;
            if (isHighlighter) {
                color = Colors.Yellow;
            }
            try {

                DesktopLogger.WriteLine("Color Hex: " + colorHex);
                System.Drawing.Color drawingColor = System.Drawing.ColorTranslator.FromHtml(colorHex);
                byte a = drawingColor.A;
                byte r = drawingColor.R;
                byte g = drawingColor.G;
                byte b = drawingColor.B;
                DesktopLogger.WriteLine(String.Format("a: {0}; r: {1}, g: {2}, b: {3}", a, r, g, b));
                color = Color.FromArgb(a, r, g, b);

            } catch (Exception exptn) {
                DesktopLogger.WriteLine("Trouble Parsing color from hex string: " + colorHex, exptn);
            }
            return color;
        }

        /// <summary>
        /// Each pen size button sets the thickness, notifies listeners, redraws the ink button with
        /// the new size suffix and saves; UpdateLayout forces an immediate layout pass. The save
        /// depends on _penMenuMode, so the pen size is stored only while in INK mode.
        /// </summary>
        private void SmallPen_Click(object sender, RoutedEventArgs e) {
            this._thickness = this.THIN;
            this.SetPenStyles(sender, e);
            this.SetInkingToolStyle(true);
            this.SaveInkToolToSettingsAndMetrics();
            this.UpdateLayout();
        }

        private void MediumPen_Click(object sender, RoutedEventArgs e) {
            this._thickness = this.MEDIUM;
            this.SetPenStyles(sender, e);
            this.SetInkingToolStyle(true);
            this.SaveInkToolToSettingsAndMetrics();
            this.UpdateLayout();
        }

        private void LargePen_Click(object sender, RoutedEventArgs e) {
            this._thickness = this.THICK;
            this.SetPenStyles(sender, e);
            this.SetInkingToolStyle(true);
            this.SaveInkToolToSettingsAndMetrics();
            this.UpdateLayout();
        }

        /// <summary>
        /// Applies no style itself. It passes the sender and args, possibly null, to
        /// DelegateInkChange and then closes every flyout, which is why picking a size or color
        /// also closes its menu.
        /// </summary>
        private void SetPenStyles(object sender, RoutedEventArgs e) {
            if (DelegateInkChange != null) {
                DelegateInkChange(sender, e);
            }
            this.CloseAllFlyouts();
        }

        /// <summary>
        /// Chooses which color and thickness to save from _penMenuMode. In erase, edit, trash or
        /// undo mode nothing is saved.
        /// </summary>
        private void SaveInkToolToSettingsAndMetrics()
        {
            if (PEN_MODE.INK == _penMenuMode){
                this.SaveSettings(this._color, this._thickness);
            } else if (PEN_MODE.HIGHLIGHT == _penMenuMode)
            {
                this.SaveSettings(this._highlighterColor, this._highlighterThickness);
            }
        }

        /// <summary>
        /// _penMenuMode is TRASH only while the metric and DelegateTrashClicked run; the skin
        /// methods afterwards overwrite it. UndoEnabled is read after the delegate, so a handler
        /// that turns undo on gets the undo skin. Otherwise the last drawing tool's skin is
        /// restored, and the cursor callback is called again with the trash button and
        /// CLEAR_ACTION.TRASH, after the tool's own callback with NONE.
        /// </summary>
        private void Trash_Click(object sender, RoutedEventArgs e) {
            this._penMenuMode = PEN_MODE.TRASH;
            this.CloseAllFlyouts();
            Metrics.DeviceMode deviceMode;
            if (WRITEitMetricsManager.Instance.IsEnabled) {
                deviceMode = Metrics.GetCurrentDeviceMode();
                WRITEitMetricsManager.Instance.LogObjectClick(Metrics.ObjectName.Trash_Tool_Button.ToString(), deviceMode);
            }
            if (DelegateTrashClicked != null) {
                DelegateTrashClicked(sender, e);
            }
            if (this.UndoEnabled) {
                this.ShowUndoModeSkin();
            } else {
                PEN_MODE returnMode = this._penModeBeforeErase;
                if (returnMode == PEN_MODE.HIGHLIGHT) {
                    this.ShowHighlighterModeSkin();
                } else {
                    this.ShowInkModeSkin();
                }
                if (MoveCursorToNeutralCanvas != null) {
                    MoveCursorToNeutralCanvas(this.Trash, this.TrashBaseCanvas, CLEAR_ACTION.TRASH);
                }
            }
        }

        /// <summary>
        /// Closes every flyout, the text editor flyout included, without any cursor callback.
        /// </summary>
        private void ColorSubmenu_LostFocus(object sender, RoutedEventArgs e) {
            this.ColorSubmenu.IsOpen = false;
            this.PenSubmenu.IsOpen = false;
            this.InkingSubmenu.IsOpen = false;
            this.HighlightingSubmenu.IsOpen = false;
            this.HighlightSizeSubmenu.IsOpen = false;
            this.HighlightColorSubmenu.IsOpen = false;
            this.TextEditorFlyout.IsOpen = false;
        }

        /// <summary>
        /// Both toggle handlers first store the new state and then notify
        /// DelegateActivateNonFlyoutClick.
        /// </summary>
        private void ExpanderButton_Checked(object sender, RoutedEventArgs e) {
            SetExpanderButtonSetting();
            if (DelegateActivateNonFlyoutClick != null) {
                DelegateActivateNonFlyoutClick(sender, e);
            }
        }

        /// <summary>
        /// Stores the toggle's checked state under Hide_Primary_Tool_bar and does nothing when the
        /// toggle is not found.
        /// </summary>
        private void SetExpanderButtonSetting() {
            ToggleButton expanderButton = this.GetExpanderControl();
            if (expanderButton != null) {
                SettingsManager.Instance.Set<bool>(SettingsKey.Hide_Primary_Tool_bar, expanderButton.IsChecked.Value);
            }
        }

        private void ExpanderButton_Unchecked(object sender, RoutedEventArgs e) {
            SetExpanderButtonSetting();
            if (DelegateActivateNonFlyoutClick != null) {
                DelegateActivateNonFlyoutClick(sender, e);
            }
        }

        /// <summary>
        /// Attached in code to the template's 'CloseMenu' button. It closes the flyouts through
        /// CloseAllFlyouts, so listeners may receive cursor callbacks, and then asks the owner to
        /// hide the menu. Unlike CloseMenuClick, it does not reset the mode fields.
        /// </summary>
        private void CloseMenu_Click(object sender, RoutedEventArgs e) {
            this.CloseAllFlyouts();
            if (DelegateHideOnCloseClick != null) {
                DelegateHideOnCloseClick(sender, e);
            }
        }


        /// <summary>
        /// Depth-first, pre-order search of the visual tree for the first FrameworkElement with the
        /// given Name, the parent itself included. ApplyTemplate runs on each FrameworkElement
        /// before its children are counted, so template parts exist even before the control is
        /// shown; that is what lets the constructor find the expander's buttons. A null parent or
        /// empty name gives null, and any exception is logged with null returned.
        /// </summary>
        public static DependencyObject FindChild(DependencyObject parent, string name) {
            DependencyObject result = null;
            try {
                if (parent == null || string.IsNullOrEmpty(name)) {
                    return null;
                }

                if ((parent is FrameworkElement) && (parent as FrameworkElement).Name == name) {
                    return parent;
                }
                if (parent is FrameworkElement) {
                    (parent as FrameworkElement).ApplyTemplate();
                }

                int count = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < count; i++) {
                    DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                    result = FindChild(child, name);
                    if (result != null) {
                        break;
                    }
                }
            } catch (Exception ex) {
                DesktopLogger.WriteLine("Find Child: ", ex);
            }
            return result;
        }

        /// <summary>
        /// Same walk, but matching on type instead of name. The parent is returned when it is a T;
        /// otherwise the first T among its descendants is returned.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent) where T : DependencyObject {
            DependencyObject result = null;
            if (parent == null) {
                return null;
            }
            if (parent is T) {
                return parent as T;
            } else {
                try {
                    if (parent is FrameworkElement) {
                        (parent as FrameworkElement).ApplyTemplate();
                    }

                    int count = VisualTreeHelper.GetChildrenCount(parent);
                    for (int i = 0; i < count; i++) {
                        DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                        result = FindChild<T>(child);
                        if (result != null) {
                            break;
                        }
                    }
                } catch (Exception ex) {
                    DesktopLogger.WriteLine("Find Child, Template: ", ex);
                }
            }
            return (result as T);
        }

        /// <summary>
        /// Finds the template's 'CloseMenu' element under expander and attaches CloseMenu_Click, or
        /// logs when the element is missing.
        /// </summary>
        private void AddEventHandlerToCloseClick() {
            DependencyObject closeObject = FindChild(this.expander, "CloseMenu");
            if (closeObject != null) {
                (closeObject as Button).Click += CloseMenu_Click;
            } else {
                DesktopLogger.WriteLine("Close Object is Null");
            }
        }

        /// <summary>
        /// Returns the template's close button, or null when it is missing or the search throws.
        /// </summary>
        public Button GetCloseButton() {
            Button button;
            try {
                DependencyObject closeObject = FindChild(this.expander, "CloseMenu");
                if (closeObject != null) {
                    button = (closeObject as Button);
                } else {
                    button = null;
                    DesktopLogger.WriteLine("Close Object is Null");
                }
            } catch {
                button = null;
            }
            return button;
        }

        /// <summary>
        /// Looks up the template toggle named 'ExpanderButton'. The result is null when it is
        /// absent, and 'as' also gives null when it is not a ToggleButton.
        /// </summary>
        public ToggleButton GetExpanderControl() {
            ToggleButton btn;
            DependencyObject expanderButton = FindChild(this.expander, "ExpanderButton");
            if (expanderButton != null) {
                btn = (expanderButton as ToggleButton);
                return btn;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Hooks both directions of the toggle, once, from the constructor, and logs when the
        /// toggle is missing.
        /// </summary>
        private void AddEventHandlersToDrawerToggle() {
            ToggleButton expanderButton = GetExpanderControl();
            if (expanderButton != null) {
                expanderButton.Checked += ExpanderButton_Checked;
                expanderButton.Unchecked += ExpanderButton_Unchecked;
            } else {
                DesktopLogger.WriteLine("Closer toggle Object is Null");
            }
        }

        /// <summary>
        /// Stores the slider value every time the popup closes, with none of the range or change
        /// checks that UpdateOpacityInSettings applies.
        /// </summary>
        private void OpacitySliderPopout_Closed(object sender, EventArgs e) {
            var val = this.TransparencySlider.Value;
            DesktopLogger.WriteLine("OpacitySliderPopout_CLosed, val: " + val);
            SettingsManager.Instance.Set<double>(SettingsKey.Transparency_Percentage, val);
        }

        public void SetSliderValue(double opacity) {
            this.TransparencySlider.Value = opacity;
        }

        /// <summary>
        /// Mouse and touch presses on the panel both close all flyouts.
        /// </summary>
        private void StackPanel_MouseDown(object sender, MouseButtonEventArgs e) {
            this.CloseAllFlyouts();
        }

        private void StackPanel_TouchDown(object sender, TouchEventArgs e) {
            this.CloseAllFlyouts();
        }

        /// <summary>
        /// Mirror of InkingToolClick. A click on the active highlighter toggles its options flyout;
        /// otherwise the highlighter skin is applied, listeners are notified and the click is
        /// logged.
        /// </summary>
        private void HighlighterToolClick(object sender, RoutedEventArgs e) {
            this.ColorSubmenu.IsOpen = false;
            this.PenSubmenu.IsOpen = false;
            this.TextEditorFlyout.IsOpen = false;
            this.InkingSubmenu.IsOpen = false;
            this.HighlightSizeSubmenu.IsOpen = false;
            this.HighlightColorSubmenu.IsOpen = false;
            if (PEN_MODE.HIGHLIGHT == _penMenuMode) {
                this.HighlightingSubmenu.IsOpen = !this.HighlightingSubmenu.IsOpen;
            } else {
                this.ShowHighlighterModeSkin();

                this.SetPenStyles(sender, e);
                if (WRITEitMetricsManager.Instance.IsEnabled)
                {
                    Metrics.DeviceMode deviceMode = Metrics.GetCurrentDeviceMode();
                    WRITEitMetricsManager.Instance.LogObjectClick(Metrics.ObjectName.Highlighter_Tool_Button.ToString(), deviceMode);
                }
            }

            if (DelegateHighlighterTool != null) {
                DelegateHighlighterTool(sender, e);
            }
            MoveCursorToNeutralCanvas(this.HighlighterTool, this.HighlighterCanvas, CLEAR_ACTION.NONE);
        }

        /// <summary>
        /// Each highlighter size button sets the size, notifies listeners, refreshes the
        /// highlighter button and saves. As with the pen sizes, the size is stored only in
        /// HIGHLIGHT mode.
        /// </summary>
        private void ThinHighlight_Click(object sender, RoutedEventArgs e) {
            this._highlighterThickness = this.THIN_HIGHLIGHTER;
            this.SetPenStyles(sender, e);
            this.SetHighlighterToolStyle(true);
            this.SaveInkToolToSettingsAndMetrics();
        }

        private void MediumHighlight_Click(object sender, RoutedEventArgs e) {
            this._highlighterThickness = this.MEDIUM_HIGHLIGHTER;
            this.SetPenStyles(sender, e);
            this.SetHighlighterToolStyle(true);
            this.SaveInkToolToSettingsAndMetrics();
        }

        private void ThickHighlight_Click(object sender, RoutedEventArgs e) {
            this._highlighterThickness = this.THICK_HIGHLIGHTER;
            this.SetPenStyles(sender, e);
            this.SetHighlighterToolStyle(true);
            this.SaveInkToolToSettingsAndMetrics();
        }

        /// <summary>
        /// Accepts opacities from 0.001 to 1 inclusive; 0 and values above 1 are ignored entirely.
        /// A change is logged as a whole percent only when a prior value exists and differs,
        /// truncating, so 0.756 logs 75. The setting is written when it differs from the stored
        /// value or nothing was stored.
        /// </summary>
        public void UpdateOpacityInSettings() {
            double opacity = this.TransparencySlider.Value;
            double? priorOpacity = SettingsManager.Instance.Get<double?>(SettingsKey.Transparency_Percentage);
            if (opacity >= 0.001 && opacity <= 1d && priorOpacity != null && opacity != priorOpacity.Value) {
                if (WRITEitMetricsManager.Instance.IsEnabled) {
                    int percent = (int)(opacity * 100);
                    Metrics.DeviceMode deviceMode = Metrics.GetCurrentDeviceMode();
                    WRITEitMetricsManager.Instance.LogSettingChange_AnnotationOpacity(percent, deviceMode);
                }
            }
            if (opacity >= 0.001 && opacity <= 1d) {
                if (priorOpacity == null || opacity != priorOpacity.Value) {
                    SettingsManager.Instance.Set<double>(SettingsKey.Transparency_Percentage, opacity);
                }
            }
        }

        /// <summary>
        /// Re-reads every stored value after settings are restored: tool colors and sizes through
        /// InitializePenStyles, which also puts the menu back in ink mode, and then the slider
        /// opacity.
        /// </summary>
        public void UpdateSkinAfterRestoreSettings() {
            this.InitializePenStyles();
            this.SetOpacityFromSettingsValue();
        }

        /// <summary>
        /// A missing transparency setting puts 0.75 on the slider; the value is not written back
        /// here.
        /// </summary>
        private void SetOpacityFromSettingsValue() {
            double? val = SettingsManager.Instance.Get<double?>(SettingsKey.Transparency_Percentage);
            if (val != null) {
                this.SetSliderValue((double)val);
            } else {
                this.SetSliderValue(0.75);
            }
        }

        /// <summary>
        /// Derived from the two canvases instead of a field. It reads false only when UndoCanvas is
        /// Collapsed, so the Hidden state set by ShowTrashModeSkin still reads true. Setting it
        /// shows trash or undo and collapses the other.
        /// </summary>
        public bool UndoEnabled {
            get {
                if (UndoCanvas.Visibility == Visibility.Collapsed) { return false; } else { return true; }
            }
            set {
                if (value) {
                    TrashCanvas.Visibility = Visibility.Collapsed;
                    UndoCanvas.Visibility = Visibility.Visible;
                } else {
                    TrashCanvas.Visibility = Visibility.Visible;
                    UndoCanvas.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// _penMenuMode is UNDO only while the metric and DelegateUndoClicked run. The skin restore
        /// that follows sets the mode back to the last drawing tool and passes CLEAR_ACTION.UNDO to
        /// the cursor callback. The trash and undo buttons are not swapped here.
        /// </summary>
        private void Undo_Click(object sender, RoutedEventArgs e) {
            this._penMenuMode = PEN_MODE.UNDO;
            this.CloseAllFlyouts();
            if (WRITEitMetricsManager.Instance.IsEnabled) {
                Metrics.DeviceMode deviceMode = Metrics.GetCurrentDeviceMode();
                WRITEitMetricsManager.Instance.LogObjectClick(Metrics.ObjectName.Undo_Tool_Button.ToString(), deviceMode);
            }
            if (DelegateUndoClicked != null) {
                DelegateUndoClicked(sender, e);
            }
            switch (this.PenModeBeforeErase) {
                case PEN_MODE.HIGHLIGHT: {
                    this.ShowHighlighterModeSkin(CLEAR_ACTION.UNDO);
                    break;
                }
                case PEN_MODE.INK:
                default: {
                    this.ShowInkModeSkin(CLEAR_ACTION.UNDO);
                    break;
                }
            }
        }

        public void GreyOpacityObjects() {
            if (this.OpacityMask != null) {
                // 0.7 greys the opacity controls by drawing the white mask over them;
                // LiftOpacityObjects hides the mask, so it is shown again here.
                this.OpacityMask.Opacity = 0.7;
                this.OpacityMask.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Reverses GreyOpacityObjects. With Visibility.Hidden the mask keeps its layout space but
        /// draws nothing.
        /// </summary>
        public void LiftOpacityObjects() {
            if (this.OpacityMask != null) {
                this.OpacityMask.Opacity = 0;
                this.OpacityMask.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Returns the highlighter color in any mode, unlike CurrentInkColor.
        /// </summary>
        public Color CurrentHighlighterColor {
            get {
                return this._highlighterColor;
            }
        }        
    }
}
