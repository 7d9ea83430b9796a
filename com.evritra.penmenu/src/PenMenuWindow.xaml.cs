using com.evritra.penmenu;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// The window that holds the pen menu, for WRITEit and for the lock screen. Each click of the
    /// menu reaches the program as one of the events below; the window itself is moved by dragging.
    /// </summary>
    public partial class PenMenuWindow : Window
    {
        public event EventHandler<RoutedEventArgs> SettingsItemClick;
        public event EventHandler<RoutedEventArgs> EraserItemClick;
        public event EventHandler<RoutedEventArgs> InkingToolClick;
        public event EventHandler<RoutedEventArgs> HighlighterToolClick;
        public event EventHandler<RoutedEventArgs> TextEditorToolClick;
        public event EventHandler<RoutedEventArgs> InkChange;
        public event EventHandler<RoutedEventArgs> Cut;
        public event EventHandler<RoutedEventArgs> Copy;
        public event EventHandler<RoutedEventArgs> Paste;
        public event EventHandler<double> OpacityChanged;
        public event EventHandler<RoutedEventArgs> Trash_OnPenu_Clicked;
        public event EventHandler<RoutedEventArgs> UndoItemClick;
        public event EventHandler<RoutedEventArgs> PenMenuNonFlyoutClick;
        public event EventHandler<CancelEventArgs> PenMenuClosing;
        public event EventHandler<RoutedEventArgs> PenMenuHideOnClosedClick;
        public event EventHandler<EventArgs> PenMenuFinishMove;

        public PenMenuWindow()
        {
            InitializeComponent();
            _penMenu.MoveCursorToNeutralCanvas = MoveCursorToNeutralCanvas;
            _penMenu.DelegateSettings = (sender, e) => Raise(SettingsItemClick, sender, e);
            _penMenu.DelegateEraser = (sender, e) => Raise(EraserItemClick, sender, e);
            _penMenu.DelegateInkingTool = (sender, e) => Raise(InkingToolClick, sender, e);
            _penMenu.DelegateHighlighterTool = (sender, e) => Raise(HighlighterToolClick, sender, e);
            _penMenu.DelegateTextEdit = (sender, e) => Raise(TextEditorToolClick, sender, e);
            _penMenu.DelegateInkChange = (sender, e) => Raise(InkChange, sender, e);
            _penMenu.DelegateCut = (sender, e) => Raise(Cut, sender, e);
            _penMenu.DelegateCopy = (sender, e) => Raise(Copy, sender, e);
            _penMenu.DelegatePaste = (sender, e) => Raise(Paste, sender, e);
            _penMenu.DelegateSliderChanged = (sender, e) => Raise(OpacityChanged, this, e.NewValue);
            _penMenu.DelegateTrashClicked = (sender, e) => Raise(Trash_OnPenu_Clicked, sender, e);
            _penMenu.DelegateUndoClicked = (sender, e) => Raise(UndoItemClick, sender, e);
            _penMenu.DelegateActivateNonFlyoutClick = (sender, e) => Raise(PenMenuNonFlyoutClick, sender, e);
            _penMenu.DelegateHideOnCloseClick = (sender, e) => Raise(PenMenuHideOnClosedClick, sender, e);
        }

        /// <summary>Hands a click of the menu on to the program's handler, where it has one.</summary>
        private static void Raise<T>(EventHandler<T> handler, object sender, T e)
        {
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        public StackPanel SettingsPanel { get { return _penMenu.SettingsPanel; } }
        public StackPanel EditorPanel { get { return _penMenu.EditorPanel; } }
        public Color InkColor { get { return _penMenu.CurrentInkColor; } }
        public double InkThickness { get { return _penMenu.CurrentPenThickness; } }
        public double HighlighterThickness { get { return _penMenu.CurrentHighlighterThickness; } }
        public PenMenu.PEN_MODE PenMode { get { return _penMenu.PenMode; } }

        public bool UndoEnabled
        {
            get { return _penMenu.UndoEnabled; }
            set { _penMenu.UndoEnabled = value; }
        }

        /// <summary>
        /// Opened by the program or by the user, the menu does not take the focus from the window
        /// the user writes in (its cut, copy and paste go there).
        /// </summary>
        public void Show(bool userOpenedPenMenu)
        {
            ShowActivated = false;
            base.Show();
        }

        /// <summary>Hidden by the user or by the program alike; open flyouts close with the menu.</summary>
        public void Hide(bool userClosedPenMenu)
        {
            _penMenu.CloseAllFlyouts();
            base.Hide();
        }

        public void CloseAllFlyouts()
        {
            _penMenu.CloseAllFlyouts();
        }

        public void EnableEraser(bool ignoreUndoCanvas)
        {
            _penMenu.EnableEraser(ignoreUndoCanvas);
        }

        public void DisableEraser(bool ignoreUndoCanvas)
        {
            _penMenu.DisableEraser(ignoreUndoCanvas);
        }

        public void EnableSettingsIfCanvasIsHidden(bool isCanvasHidden)
        {
            _penMenu.EnableSettings(isCanvasHidden);
        }

        public void SetOpacitySlider(double opacity)
        {
            _penMenu.SetSliderValue(opacity);
        }

        public void GreyOutOpacityObjects()
        {
            _penMenu.GreyOpacityObjects();
        }

        public void RemoveOpacityMask()
        {
            _penMenu.LiftOpacityObjects();
        }

        public void UpdateSkinAfterRestoreSettings()
        {
            _penMenu.UpdateSkinAfterRestoreSettings();
        }

        private void PenMenuWindow_Closing(object sender, CancelEventArgs e)
        {
            EventHandler<CancelEventArgs> penMenuClosing = PenMenuClosing;
            if (penMenuClosing != null)
            {
                penMenuClosing(this, e);
            }
        }

        /// <summary>
        /// A press on the menu outside its buttons drags the window; once it has moved, the
        /// program hears of it (WRITEit saves the place).
        /// </summary>
        private void PenMenuWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            double left = Left, top = Top;
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
            if ((left != Left || top != Top) && PenMenuFinishMove != null)
            {
                PenMenuFinishMove(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A tap leaves the cursor on the button, which then keeps its hover look: a cursor inside
        /// the button's canvas is moved to the canvas corner nearest to it, 2 pixels inside, as the
        /// onion skin does with its buttons.
        /// </summary>
        private void MoveCursorToNeutralCanvas(Button button, Canvas buttonCanvas, PenMenu.CLEAR_ACTION clearAction)
        {
            POINT cursor;
            if (button == null || buttonCanvas == null || !buttonCanvas.IsVisible || !GetCursorPos(out cursor))
            {
                return;
            }
            Point topLeft = buttonCanvas.PointToScreen(new Point(0, 0));
            Point bottomRight = buttonCanvas.PointToScreen(new Point(buttonCanvas.ActualWidth, buttonCanvas.ActualHeight));
            if (cursor.X < topLeft.X || cursor.X > bottomRight.X || cursor.Y < topLeft.Y || cursor.Y > bottomRight.Y)
            {
                return;
            }
            double x = (cursor.X >= (topLeft.X + bottomRight.X) / 2) ? bottomRight.X - 2 : topLeft.X + 2;
            double y = (cursor.Y >= (topLeft.Y + bottomRight.Y) / 2) ? bottomRight.Y - 2 : topLeft.Y + 2;
            SetCursorPos((int)x, (int)y);
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out POINT point);

        [DllImport("user32.dll")]
        private static extern bool SetCursorPos(int x, int y);
    }
}
