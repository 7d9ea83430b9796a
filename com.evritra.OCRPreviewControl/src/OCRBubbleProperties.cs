using System;
using System.Linq;

using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Configuration;
using System.Globalization;

using com.evritra.writeanywhere.Core;

namespace com.evritra.OCRPreviewControl
{
    /// <summary>
    ///  OCR Bubble Properties
    /// </summary>
    public class OCRBubbleProperties : INotifyPropertyChanged
    {
        #region Members

        // Intialization
        private const double DEFAULTHEIGHT = 70d;
        private const double DEFAULTWIDTH = 300d;
        private const double DEFAULTGRIDHEADERROWHEIGHT = 25d;
        private const double DEFAULTBUBBLEROWHEIGHT = 45d;
        private const double DEFAULTGRIDROWHEIGHT = 45d;
        private const double DEFAULTGRIDROWWIDTH = 30d;
        private const double DEFAULTCOMBOHEIGHT = 42d;
        private const double DEFAULTCOMBOWIDTH = 60d;
        private const double DEFAULTCOMBOITEMHEIGHT = 42d;
        private const int DEFAULTCBFONTSIZE = 16;
        private const int DEFAULTCBITEMFONTSIZE = 14;
        private const double DEFAULTBUTTONWIDTH = 21d;
        private const double DEFAULTBUTTONHEIGHT = 21d;
        private const double DEFAULTBUBBLEWIDTH = 90d;
        private const double DEFAULTBUBBLESEPWIDTH = 10d;
        private const double DEFAULTBUBBLECOLUMNWIDTH = 90d;
        private const double DEFAULTBUBBLEROWHEIGHTBELOW = 85d;
        private const double DEFAULTBUBBLEROWHEIGHTABOVE = 70d;
        private const double DEFAULTBUBBLEVERTOFFSETABOVE = 80d;
        private const double DEFAULTBUBBLEVERTOFFSETBELOW = 20d;
        /// <summary>
        /// Size factor used when the configuration supplies none or an unusable value.
        /// </summary>
        public const double DEFAULTFINGERFACTOR = 1.2d;
        public const double BUBBLETAIL = 15d;
        private const int DEFAULTOCRBUBBLEOFFSET = 50;
        private const int DEFAULTWIDTHANIMATIONTIMEOUT = 300;
        private const string DEFAULTOCRBUBBLEBKCOLOR = "#FFEBEBEB";
        private const string DEFAULTOCRBUBBLEBORDERCOLOR = "#FF585858";
        private const double DEFAULTOCRBUBBLEBORDERTHICKNESS = 1d;
        private const double DEFAULTFACTOR5 = 5d;
        private const double DEFAULTFACTOR2 = 2d;

        // Fields
        private double _factor = DEFAULTFINGERFACTOR;
        /// <summary>
        /// Fields start at the unscaled constants. The size factor is applied only when
        /// SetDefaultProperties runs, so reading earlier returns unscaled sizes.
        /// </summary>
        private double _height = DEFAULTBUBBLEROWHEIGHTBELOW;
        private double _width = DEFAULTWIDTH;
        private double _minHeight = DEFAULTBUBBLEROWHEIGHTBELOW;
        private double _minWidth = DEFAULTWIDTH;
        private double _cbHeight = DEFAULTCOMBOHEIGHT;
        private double _cbWidth = DEFAULTCOMBOWIDTH;
        private double _cbItemHeight = DEFAULTCOMBOITEMHEIGHT;
        private double _gridHeaderRowHeight = DEFAULTGRIDHEADERROWHEIGHT;
        private double _bubbleRowHeight = DEFAULTBUBBLEROWHEIGHT;
        private double _gridHeaderRowWidth = DEFAULTGRIDROWWIDTH;
        private double _gridRowHeight = DEFAULTGRIDROWHEIGHT;
        private int _cbFontSize = DEFAULTCBFONTSIZE;
        private int _cbItemFontSize = DEFAULTCBITEMFONTSIZE;
        private double _buttonWidth = DEFAULTBUTTONWIDTH;
        private double _buttonHeight = DEFAULTBUTTONHEIGHT;
        /// <summary>
        /// Starts as the integer 50 widened to double. Nothing here multiplies it by the factor.
        /// </summary>
        private double _ocrBubbleOffset = DEFAULTOCRBUBBLEOFFSET;
        private double _borderThickness = DEFAULTOCRBUBBLEBORDERTHICKNESS;
        private double _bubbleTail = BUBBLETAIL;
        private int _widthAnimationTimeout = DEFAULTWIDTHANIMATIONTIMEOUT;
        private double _bubbleBtnWidth = DEFAULTBUBBLEWIDTH;
        private double _bubbleSepWidth = DEFAULTBUBBLESEPWIDTH;
        private double _bubbleColumnWidth = DEFAULTBUBBLECOLUMNWIDTH;
        private double _bubbleRowHeightBelow = DEFAULTBUBBLEROWHEIGHTBELOW;
        private double _bubbleRowHeightAbove = DEFAULTBUBBLEROWHEIGHTABOVE;
        private double _bubbleVertOffsetAbove = DEFAULTBUBBLEVERTOFFSETABOVE;
        private double _bubbleVertOffsetBelow = DEFAULTBUBBLEVERTOFFSETBELOW;
        private double _factor5 = DEFAULTFACTOR5;
        private double _factor2 = DEFAULTFACTOR2;

        /// <summary>
        /// Each brush is its own instance, even the three sharing one colour, so replacing one
        /// property's brush leaves the others unchanged.
        /// </summary>
        private Brush _backgroundColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(DEFAULTOCRBUBBLEBKCOLOR));
        private Brush _cbItemBackgroundColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(DEFAULTOCRBUBBLEBKCOLOR));
        private Brush _navBarBackgroundColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(DEFAULTOCRBUBBLEBKCOLOR));
        private Brush _borderColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(DEFAULTOCRBUBBLEBORDERCOLOR));
        private Thickness _margin = new Thickness();
        private Thickness _insertBtnMargin = new Thickness();
        private Thickness _closeMargin = new Thickness();

        private bool _enableWidthAnimation = false;
        private bool _useDPIValues = false;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the size factor of the OCR versus the bubble control. For access from VWA controls.
        /// </summary>
        public double SizeFactor
        {
            // Read-only. It is set only by the constructor from configuration and is 1.2
            // otherwise. Every scaled size in SetDefault is a constant times this value.
            get { return _factor; }
        }

        /// <summary>
        /// Gets or sets the OCR Bubble Button Width
        /// </summary>
        public double BubbleBtnWidth
        {
            get { return _bubbleBtnWidth; }
            set
            {
                _bubbleBtnWidth = value;
                // The string must equal the property name exactly because bindings match on it.
                // Renaming a property means changing its string too.
                OnPropertyChanged("BubbleBtnWidth");
            }

        }

        /// <summary>
        /// Gets or sets the OCR Bubble Separator Width
        /// </summary>
        public double BubbleSepWidth
        {
            get { return _bubbleSepWidth; }
            set
            {
                _bubbleSepWidth = value;
                OnPropertyChanged("BubbleSepWidth");
            }

        }

        /// <summary>
        /// Gets or sets the bubble Margin
        /// </summary>
        public Thickness BubbleMargin
        {
            get { return _margin; }
            set
            {
                _margin = value;
                OnPropertyChanged("BubbleMargin");
            }
        }

        /// <summary>
        /// Gets or sets the Insert Button Margin
        /// </summary>
        public Thickness InsertBtnMargin
        {
            get { return _insertBtnMargin; }
            set
            {
                _insertBtnMargin = value;
                OnPropertyChanged("InsertBtnMargin");
            }
        }

        /// <summary>
        /// Gets or sets the Close Button Margin
        /// </summary>
        public Thickness CloseBtnMargin
        {
            get { return _closeMargin; }
            set
            {
                _closeMargin = value;
                OnPropertyChanged("CloseBtnMargin");
            }
        }

        /// <summary>
        /// Gets or sets the OCR bubble tail height
        /// </summary>
        public double BubbleTail
        {
            get { return _bubbleTail; }
            set
            {
                _bubbleTail = value;
                OnPropertyChanged("BubbleTail");
            }
        }

        /// <summary>
        /// Gets or sets the average stroke height (if any) over recognized text.
        /// </summary>
        /// <remarks>
        /// Used to offset the bubble from the strokes (if any)
        /// </remarks>
        public double OcrBubbleOffset
        {
            get { return _ocrBubbleOffset; }
            // Assigned without notification. Neither SetDefault nor SetDefaultWithDPIValues
            // rescales it, so it keeps 50 until a caller sets it.
            set { _ocrBubbleOffset = value; }
        }

        /// <summary>
        /// Gets or sets the ocr combobox item background color
        /// </summary>
        public Brush CBItemBackgroundColor
        {
            get { return _cbItemBackgroundColor; }
            set
            {
                _cbItemBackgroundColor = value;
                OnPropertyChanged("CBItemBackgroundColor");
            }
        }

        /// <summary>
        /// Gets or sets the ocr bubble navigator bar background color
        /// </summary>
        public Brush NavBarBackgroundColor
        {
            get { return _navBarBackgroundColor; }
            set
            {
                _navBarBackgroundColor = value;
                OnPropertyChanged("NavBarBackgroundColor");
            }
        }

        /// <summary>
        /// Gets or sets the ocr combobox items border color
        /// </summary>
        public Brush CBItemBorderColor
        {
            // Backed by _borderColor. The notification carries the property name, not the field
            // name.
            get { return _borderColor; }
            set
            {
                _borderColor = value;
                OnPropertyChanged("CBItemBorderColor");
            }
        }

        /// <summary>
        /// Gets or sets the ocr combobox items border thickness
        /// </summary>
        public double CBItemBorderThickness
        {
            get { return _borderThickness; }
            set
            {
                _borderThickness = value;
                OnPropertyChanged("CBItemBorderThickness");
            }
        }

        /// <summary>
        /// Gets or sets the ocr bubble background color
        /// </summary>
        public Brush BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                _backgroundColor = value;
                OnPropertyChanged("BackgroundColor");
            }
        }

        /// <summary>
        /// Gets or sets the ocr combobox items fontsize
        /// </summary>
        public int CBItemFontSize
        {
            get { return _cbItemFontSize; }
            set
            {
                _cbItemFontSize = value;
                OnPropertyChanged("CBItemFontSize");
            }
        }

        /// <summary>
        /// Gets or sets the ocr bubble insert button width
        /// </summary>
        public double ButtonWidth
        {
        get { return _buttonWidth; }
        set
        {
            _buttonWidth = value;
            OnPropertyChanged("ButtonWidth");
        }
        }

        /// <summary>
        /// Gets or sets the ocr bubble insert button height
        /// </summary>
        public double ButtonHeight
        {
            get { return _buttonHeight; }
            set
            {
                _buttonHeight = value;
                OnPropertyChanged("ButtonHeight");
            }
        }

        /// <summary>
        /// Gets or sets the ocr bubble font size
        /// </summary>
        public int CBFontSize
        {
            get { return _cbFontSize; }
            set
            {
                _cbFontSize = value;
                OnPropertyChanged("CBFontSize");
            }
        }

        /// <summary>
        /// Gets or sets the ocr bubble list items height
        /// </summary>
        public double CBItemHeight
        {
        get { return _cbItemHeight; }
        set
        {
            _cbItemHeight = value;
            OnPropertyChanged("CBItemHeight");
        }
        }

        /// <summary>
        /// Gets or sets the ocr bubble grid out row height
        /// </summary>
        public double GridHeaderRowHeight
        {
            get { return _gridHeaderRowHeight; }
            set
            {
                _gridHeaderRowHeight = value;
                OnPropertyChanged("GridHeaderRowHeight");
            }
        }

        /// <summary>
        /// Gets or sets the rows with the buttons height
        /// </summary>
        public double BubbleRowHeight
        {
            get { return _bubbleRowHeight; }
            set
            {
                _bubbleRowHeight = value;
                OnPropertyChanged("BubbleRowHeight");
            }
        }

        /// <summary>
        /// Gets or sets the ocr bubble grid out row width
        /// </summary>
        public double GridHeaderRowWidth
        {
            get { return _gridHeaderRowWidth; }
            set
            {
                _gridHeaderRowWidth = value;
                OnPropertyChanged("GridHeaderRowWidth");
            }
        }

        /// <summary>
        /// Gets or sets the ocr bubble grid row height
        /// </summary>
        public double GridRowHeight
        {
            get { return _gridRowHeight; }
            set
            {
                _gridRowHeight = value;
                OnPropertyChanged("GridRowHeight");
            }
        }

        /// <summary>
        /// Gets or sets the ocr bubble min height for XP2
        /// </summary>
        public double MinHeight
        {
            get { return _minHeight; }
            set
            {
                _minHeight = value;
                OnPropertyChanged("MinHeight");
            }
        }

        /// <summary>
        /// Gets or sets the ocr bubble min width for XP2
        /// </summary>
        public double MinWidth
        {
            get { return _minWidth; }
            set
            {
                _minWidth = value;
                OnPropertyChanged("MinWidth");
            }
        }

        /// <summary>
        /// Gets or sets the ocr bubble height for XP2
        /// </summary>
        public double Height
        {
            get { return _height; }
            set
            {
                _height = value;
                OnPropertyChanged("Height");
            }
        }

        /// <summary>
        /// Gets or sets the ocr bubble width for XP2
        /// </summary>
        public double Width
        {
            get { return _width; }
            set
            {
                _width = value;
                OnPropertyChanged("Width");
            }
        }

        /// <summary>
        /// Gets or sets the ocr bubble combo height
        /// </summary>
        public double CBHeight
        {
            get { return _cbHeight; }
            set
            {
                _cbHeight = value;
                OnPropertyChanged("CBHeight");
            }
        }

        /// <summary>
        /// Gets or sets the ocr cb width
        /// </summary>
        public double CBWidth
        {
        get { return _cbWidth; }
        set
        {
            // No PropertyChanged is raised, so a view bound to CBWidth keeps the old width until
            // it reads the property again.
            _cbWidth = value;
        }
        }

        /// <summary>
        /// Gets or sets the timeout for the window resize animation (width)
        /// </summary>
        public int WidthAnimationTimeout
        {
        get { return _widthAnimationTimeout; }
        set
        {
            _widthAnimationTimeout = value;
            OnPropertyChanged("WidthAnimationTimeout");
        }
        }

        /// <summary>
        /// Gets or sets the flag whether the window resize animation is enabled or not
        /// </summary>
        public bool EnableWidthAnimation
        {
        get { return _enableWidthAnimation; }
        set 
        { 
            // Assigned without notification. Bound views see a change only on their next read.
            this._enableWidthAnimation = value; 
        }
        }


        /// <summary>
        /// Sets and gets the property specifying the width for the middle bar of the bubble ( holding columns) 
        /// This sets the width of this bar which defines how the buttons within this frame will be presented (row width) 
        /// </summary>
        public double BubbleColumnWidth
        {
            get { return _bubbleColumnWidth; }
            set
            {
                // This and the row-height, offset and factor setters below raise no notification.
                // SetDefault still assigns them, but bindings are not told.
                this._bubbleColumnWidth = value;
            }
        }

        /// <summary>
        /// Sets and gets the property specifying the height of the  bubble to show the buttons below the strokes 
        /// </summary>
        public double BubbleRowHeightBelow
        {
            get { return _bubbleRowHeightBelow; }
            set
            { this._bubbleRowHeightBelow = value; }
        }

        /// <summary>
        /// Sets and gets the property specifying the height of the  bubble to show the buttons above the strokes 
        /// </summary>
        public double BubbleRowHeightAbove
        {
            get { return _bubbleRowHeightAbove; }
            set { this._bubbleRowHeightAbove = value; }
        }

        /// <summary>
        /// Sets and gets the property specifying the offset of the bubble to show the buttons above the strokes 
        /// </summary>
        public double BubbleVertOffsetAbove
        {
            get { return _bubbleVertOffsetAbove; }
            set { this._bubbleVertOffsetAbove = value; }
        }

        /// <summary>
        /// Sets and gets the property specifying the offset of the bubble to show the buttons below the strokes 
        /// </summary>
        public double BubbleVertOffsetBelow
        {
            get { return _bubbleVertOffsetBelow; }
            set { this._bubbleVertOffsetBelow = value; }
        }

        /// <summary>
        /// Sets and gets the fifth factor of the bubble 
        /// </summary>
        public double Factor5
        {
            get { return _factor5; }
            set { _factor5 = value; }
        }

        /// <summary>
        /// Sets and gets the second factor of the bubble 
        /// </summary>
        public double Factor2
        {
            get { return _factor2; }
            set { _factor2 = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor for the <see cref="OCRBubbleProperties">OCR Bubble Properties</see>
        /// </summary>
        public OCRBubbleProperties()
        {
            // check if external defined values should be used for the setting of the bubble size factor
            if (ConfigurationSettings.AppSettings.HasKeys())
            {
                // Reached only when appSettings holds at least one key. With none, the factor
                // stays 1.2 and the DPI path stays off.
                double factor = 0d;
                if (ConfigurationSettings.AppSettings["OCRBubbleSizeFactor"] != null)
                {
                    try
                    {
                        string strFactor = ConfigurationSettings.AppSettings.Get("OCRBubbleSizeFactor");
                        // Parsed with the invariant culture so a value such as "1.5" reads the
                        // same under every machine locale. A format or overflow error falls into
                        // the catch below and leaves the default in place.
                        factor = Convert.ToDouble(strFactor, CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                       // do nothing, use local default values
                        factor = 0d;
                    }
                }
                // Zero means "no usable value". It stays zero when the key is absent or parsing
                // fails, and a configured "0" counts the same way, so the 1.2 default is kept. Any
                // other number, including a negative one, replaces the factor.
                if (0d != factor)
                {
                    this._factor = factor;
                }
                // set the dpi dependency values
                if (ConfigurationSettings.AppSettings["OCRBubbleResizeOnDPI"] != null)
                {
                    // Convert.ToBoolean accepts only "true" or "false", ignoring case. Any other
                    // text throws out of the constructor. The flag is read only here, so an
                    // instance never switches between the scaled and unscaled paths.
                    this._useDPIValues = Convert.ToBoolean(ConfigurationSettings.AppSettings["OCRBubbleResizeOnDPI"]);
                }
            }
        }
        #endregion

        #region PropertyChanged
        /// <summary>
        /// Event definition
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// On property changed notification Event definition
        /// </summary>
        /// <param name="name">property name</param>
        protected void OnPropertyChanged(string name)
        {
            // The delegate is copied before the null check, so a handler removed on another thread
            // between the check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                // Raised on the calling thread for every notifying assignment, even when the new
                // value equals the old one.
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #region OCR Bubble Default Properties
        /// <summary>
        /// Sets the default properties of the OCR Bubble 
        /// </summary>
        /// <param name="touchMode">touchmode status</param>
        public void SetDefaultProperties(TouchMode touchMode = TouchMode.AUTO_DETECT)
        {
            // Which path runs depends only on the resize-on-DPI setting read in the constructor.
            if (this._useDPIValues) 
            {
                this.SetDefaultWithDPIValues();
            } 
            else 
            {
                this.SetDefault();
            }
        }

        /// <summary>
        /// Sets the margins for the buttons and bubble 
        /// </summary>
        /// <param name="bubbleIsOnTop">bubble is on top or below</param>
        public void SetButtonMargin(bool bubbleIsOnTop = true)
        {
            if (this._useDPIValues) 
            {
                this.SetButtonMarginWithDPIValues(bubbleIsOnTop);
            } 
            else 
            {
                this.SetButtonMarginDefault(bubbleIsOnTop);
            }
        }

        /// <summary>
        /// Sets and gets the default  properties for the OCR Bubble taking into account the dpi values for screen x and y
        /// </summary>
        private void SetDefaultWithDPIValues()
        {
            // Each size is its unscaled constant times the factor, passed through ScalingHelper
            // before assignment. With the default factor 1.2, Height goes in as 85 * 1.2 = 102 and
            // Width as 300 * 1.2 = 360.
            this.Height = ScalingHelper.getInstance().DPIValueConvertReverse(DEFAULTBUBBLEROWHEIGHTBELOW * _factor);
            this.Width = ScalingHelper.getInstance().DPIValueConvertReverse(DEFAULTWIDTH * _factor);
            this.MinHeight = ScalingHelper.getInstance().DPIValueConvertReverse(DEFAULTBUBBLEROWHEIGHTBELOW * _factor);
            this.MinWidth = ScalingHelper.getInstance().DPIValueConvertReverse(DEFAULTWIDTH * _factor);

            this.CBHeight = ScalingHelper.getInstance().DPIValueConvertReverse(DEFAULTCOMBOHEIGHT * _factor);
            this.CBWidth = ScalingHelper.getInstance().DPIValueConvertReverse(DEFAULTCOMBOWIDTH * _factor);
            this.GridHeaderRowHeight = ScalingHelper.getInstance().DPIValueConvertReverse(DEFAULTGRIDHEADERROWHEIGHT * _factor);
            this.GridHeaderRowWidth = ScalingHelper.getInstance().DPIValueConvertReverse(DEFAULTGRIDROWWIDTH * _factor);
            this.BubbleRowHeight = ScalingHelper.getInstance().DPIValueConvertReverse(DEFAULTBUBBLEROWHEIGHT * _factor);
            this.GridRowHeight = ScalingHelper.getInstance().DPIValueConvertReverse(DEFAULTGRIDROWHEIGHT * _factor);
            this.CBItemHeight = ScalingHelper.getInstance().DPIValueConvertReverse(DEFAULTCOMBOITEMHEIGHT * _factor);
            // The int cast truncates toward zero after the conversion rather than rounding.
            this.CBFontSize = (int)ScalingHelper.getInstance().DPIValueConvertReverse(DEFAULTCBFONTSIZE * _factor);
            this.CBItemFontSize = (int)ScalingHelper.getInstance().DPIValueConvertReverse(DEFAULTCBITEMFONTSIZE * _factor);
            this.ButtonWidth = ScalingHelper.getInstance().DPIValueConvertReverse(DEFAULTBUTTONWIDTH * _factor);
            this.ButtonHeight = ScalingHelper.getInstance().DPIValueConvertReverse(DEFAULTBUTTONHEIGHT * _factor);
            this.BubbleTail = ScalingHelper.getInstance().DPIValueConvertReverse(BUBBLETAIL * _factor);
            this.BubbleBtnWidth = ScalingHelper.getInstance().DPIValueConvertReverse(DEFAULTBUBBLEWIDTH * _factor);
            this.BubbleColumnWidth = ScalingHelper.getInstance().DPIValueConvertReverse(DEFAULTBUBBLECOLUMNWIDTH * _factor);
            this.BubbleRowHeightBelow = ScalingHelper.getInstance().DPIValueConvertReverse(DEFAULTBUBBLEROWHEIGHTBELOW * _factor);
            this.BubbleRowHeightAbove = ScalingHelper.getInstance().DPIValueConvertReverse(DEFAULTBUBBLEROWHEIGHTABOVE * _factor);
            this.BubbleVertOffsetAbove = ScalingHelper.getInstance().DPIValueConvertReverse(DEFAULTBUBBLEVERTOFFSETABOVE * _factor);
            this.BubbleVertOffsetBelow = ScalingHelper.getInstance().DPIValueConvertReverse(DEFAULTBUBBLEVERTOFFSETBELOW * _factor);
            this.Factor5 = ScalingHelper.getInstance().DPIValueConvertReverse(DEFAULTFACTOR5 * _factor);
            this.Factor2 = ScalingHelper.getInstance().DPIValueConvertReverse(DEFAULTFACTOR2 * _factor);
            // Margins are always set for the bubble-on-top layout here. A bubble shown below the
            // strokes needs SetButtonMargin(false) after this call, because calling it earlier
            // gets overwritten.
            this.SetButtonMarginWithDPIValues();
        }

        /// <summary>
        /// Sets the margins for the buttons and bubble taking into account the dpi values for screen x and y
        /// </summary>
        /// <param name="bubbleIsOnTop">bubble is on top or below</param>
        private void SetButtonMarginWithDPIValues(bool bubbleIsOnTop = true)
        {
            double size = 2d;
            double innerSize = ScalingHelper.getInstance().DPIValueConvertReverse(size * _factor);
            // The added 1 sits inside the conversion, so it is converted along with the scaled
            // part. With factor 1.2 the inputs are 2.4 for innerSize and 5.8 for tailSize.
            double tailSize = ScalingHelper.getInstance().DPIValueConvertReverse(2d*size * _factor + 1d);
            this.InsertBtnMargin = new Thickness(0, tailSize, 0, 0);
            if (bubbleIsOnTop)
            {
                this.BubbleMargin = new Thickness(innerSize, innerSize, innerSize, 0);
                this.CloseBtnMargin = new Thickness(innerSize, innerSize, innerSize, 0);
            }
            else
            {
                this.BubbleMargin = new Thickness(innerSize, 0, innerSize, innerSize);
                this.CloseBtnMargin = new Thickness(innerSize, innerSize, innerSize, 0);
            }
        }

        /// <summary>
        /// Sets and gets the default properties of the OCR Bubble
        /// </summary>
        private void SetDefault()
        {

            this.Height = DEFAULTBUBBLEROWHEIGHTBELOW * _factor;
            this.Width = DEFAULTWIDTH * _factor;
            this.MinHeight = DEFAULTBUBBLEROWHEIGHTBELOW * _factor;
            this.MinWidth = DEFAULTWIDTH * _factor;

            this.CBHeight = DEFAULTCOMBOHEIGHT * _factor;
            this.CBWidth = DEFAULTCOMBOWIDTH * _factor;
            this.GridHeaderRowHeight = DEFAULTGRIDHEADERROWHEIGHT * _factor;
            this.GridHeaderRowWidth = DEFAULTGRIDROWWIDTH * _factor;
            this.BubbleRowHeight = DEFAULTBUBBLEROWHEIGHT * _factor;
            this.GridRowHeight = DEFAULTGRIDROWHEIGHT * _factor;
            this.CBItemHeight = DEFAULTCOMBOITEMHEIGHT * _factor;
            // Truncating cast: with factor 1.2 the combo font is (int)19.2 = 19 and the item font
            // is (int)16.8 = 16, not 17.
            this.CBFontSize = (int)(DEFAULTCBFONTSIZE * _factor);
            this.CBItemFontSize = (int)(DEFAULTCBITEMFONTSIZE * _factor);
            this.ButtonWidth = DEFAULTBUTTONWIDTH * _factor;
            this.ButtonHeight = DEFAULTBUTTONHEIGHT * _factor;
            this.BubbleTail = BUBBLETAIL * _factor;
            this.BubbleBtnWidth = DEFAULTBUBBLEWIDTH * _factor;
            this.BubbleColumnWidth = DEFAULTBUBBLECOLUMNWIDTH * _factor;
            // Holds the same value as Height and MinHeight (85 times the factor), but in a
            // separate field, so a later change to one does not move the others.
            this.BubbleRowHeightBelow = DEFAULTBUBBLEROWHEIGHTBELOW * _factor;
            this.BubbleRowHeightAbove = DEFAULTBUBBLEROWHEIGHTABOVE * _factor;
            this.BubbleVertOffsetAbove = DEFAULTBUBBLEVERTOFFSETABOVE * _factor;
            this.BubbleVertOffsetBelow = DEFAULTBUBBLEVERTOFFSETBELOW * _factor;
            // Scaled like the other sizes: with factor 1.2 on this path, Factor5 becomes 6 and
            // Factor2 becomes 2.4.
            this.Factor5 = DEFAULTFACTOR5 * _factor;
            this.Factor2 = DEFAULTFACTOR2 * _factor;
            // As in the DPI path, this resets margins to the on-top layout, so
            // SetButtonMargin(false) must follow it for a bubble placed below.
            this.SetButtonMarginDefault();
        }

        /// <summary>
        /// Sets the margins for the buttons and bubble 
        /// </summary>
        /// <param name="bubbleIsOnTop">bubble is on top or below</param>
        private void SetButtonMarginDefault(bool bubbleIsOnTop = true)
        {
            double size = 2d;
            double innerSize = size * _factor;
            // With factor 1.2, innerSize = 2 * 1.2 = 2.4 and tailSize = 2 * 2 * 1.2 + 1 = 5.8. The
            // 1 is added after scaling, so it does not grow with the factor.
            double tailSize = 2d * size * _factor + 1d;
            // The insert button gets only a top margin, and it is the same whether the bubble is
            // above or below.
            this.InsertBtnMargin = new Thickness(0, tailSize, 0, 0);
            if (bubbleIsOnTop)
            {
                // On top, the bubble margin leaves the bottom edge at zero; below, the top edge is
                // zero instead. The close button margin is identical in both branches.
                this.BubbleMargin = new Thickness(innerSize, innerSize, innerSize, 0);
                this.CloseBtnMargin = new Thickness(innerSize, innerSize, innerSize, 0);
            }
            else
            {
                this.BubbleMargin = new Thickness(innerSize, 0, innerSize, innerSize);
                this.CloseBtnMargin = new Thickness(innerSize, innerSize, innerSize, 0);
            }
        }
        #endregion

    }
}
