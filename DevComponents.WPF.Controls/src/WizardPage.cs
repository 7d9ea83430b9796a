namespace DevComponents.WPF.Controls
{
    #region Using directives
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    #endregion

    /// <summary>
    /// Represents a child that can be selected from within a 
    /// <see cref="Wizard"/> control by a user in the user interface.
    /// </summary>
	public class WizardPage : TransitioningSelectorItem
    {
        /// <summary>
        /// Event and property identifiers are created here, not in field initializers, so each
        /// AddOwner call runs after the Wizard statics it shares. A page therefore raises the same
        /// routed events and shares the same property identifiers as the wizard.
        /// </summary>
        static WizardPage()
        {
            // AddOwner reuses the Wizard event, so a handler on the Wizard still receives an event
            // raised on the page as it bubbles up.
            BackRequestedEvent = Wizard.BackRequestedEvent.AddOwner(typeof(WizardPage));
            CancelRequestedEvent = Wizard.CancelRequestedEvent.AddOwner(typeof(WizardPage));
            FinishRequestedEvent = Wizard.FinishRequestedEvent.AddOwner(typeof(WizardPage));
            HelpRequestedEvent = Wizard.HelpRequestedEvent.AddOwner(typeof(WizardPage));
            NextRequestedEvent = Wizard.NextRequestedEvent.AddOwner(typeof(WizardPage));

            // The button states are registered separately for the page, so each page has its own
            // state. The default is Auto.
            BackButtonStateProperty = DependencyProperty.Register("BackButtonState", typeof(WizardButtonState),
                typeof(WizardPage), new PropertyMetadata(WizardButtonState.Auto) { });

            // Button captions are shared with Wizard through AddOwner, so the page uses the same
            // property identifier as the wizard's caption.
            CancelButtonContentProperty = Wizard.CancelButtonContentProperty.AddOwner(typeof(WizardPage));

            CancelButtonStateProperty = DependencyProperty.Register("CancelButtonState", typeof(WizardButtonState), 
                typeof(WizardPage), new PropertyMetadata(WizardButtonState.Auto) { });

            FinishButtonContentProperty = Wizard.FinishButtonContentProperty.AddOwner(typeof(WizardPage));

            FinishButtonStateProperty = DependencyProperty.Register("FinishButtonState", typeof(WizardButtonState), 
                typeof(WizardPage), new PropertyMetadata(WizardButtonState.Auto) { });

            HelpButtonContentProperty = Wizard.HelpButtonContentProperty.AddOwner(typeof(WizardPage));

            HelpButtonStateProperty = DependencyProperty.Register("HelpButtonState", typeof(WizardButtonState), 
                typeof(WizardPage), new PropertyMetadata(WizardButtonState.Auto));

            IconProperty = DependencyProperty.Register("Icon", typeof(object), typeof(WizardPage), new PropertyMetadata(null));
            
            IconTemplateProperty = Wizard.IconTemplateProperty.AddOwner(typeof(WizardPage));
            
            // The field names differ from the Wizard originals (NavigateNext versus
            // NextRequested), but both names refer to the same property identifier.
            NavigateNextCallbackProperty = Wizard.NextRequestedCallbackProperty.AddOwner(typeof(WizardPage));
            NavigateBackCallbackProperty = Wizard.BackRequestedCallbackProperty.AddOwner(typeof(WizardPage));
            NextButtonContentProperty = Wizard.NextButtonContentProperty.AddOwner(typeof(WizardPage));
            
            // The change callback is empty, so a state change has no side effect here.
            NextButtonStateProperty = DependencyProperty.Register("NextButtonState", typeof(WizardButtonState), 
                typeof(WizardPage), new PropertyMetadata(WizardButtonState.Auto, (s, e) =>
            {

            }));

            
            // This points the default style lookup at WizardPage. Without it the page would take
            // the base item's theme style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WizardPage), new FrameworkPropertyMetadata(typeof(WizardPage)));
        }

        #region Events
        /// <summary>
        /// Identifies the BackRequested routed event.
        /// </summary>
        public static readonly RoutedEvent BackRequestedEvent;

        /// <summary>
        /// Identifies the CancelRequested routed event.
        /// </summary>
        public static readonly RoutedEvent CancelRequestedEvent;

        /// <summary>
        /// Identifies the FinishRequested routed event.
        /// </summary>
        public static readonly RoutedEvent FinishRequestedEvent;

        /// <summary>
        /// Identifies the HelpRequested routed event.
        /// </summary>
        public static readonly RoutedEvent HelpRequestedEvent;

        /// <summary>
        /// Identifies the NextRequested routed event.
        /// </summary>
        public static readonly RoutedEvent NextRequestedEvent;

        /// <summary>
        /// Occurs when back navigation to this page has been requested.
        /// </summary>
        public event WizardNavigationRequestEventHandler BackRequested
        {
            // Handlers are stored in the routed event system, not in a delegate field, so they
            // follow the rules for routed event routes.
            add { AddHandler(BackRequestedEvent, value); }
            remove { RemoveHandler(BackRequestedEvent, value); }
        }

        /// <summary>
        /// Occurs when navigation to the cancel process has been requested.
        /// </summary>
        public event WizardEventHandler CancelRequested
        {
            add { AddHandler(CancelRequestedEvent, value); }
            remove { RemoveHandler(CancelRequestedEvent, value); }
        }

        /// <summary>
        /// Occurs when navigation to the finish process has been requested.
        /// </summary>
        public event WizardEventHandler FinishRequested
        {
            add { AddHandler(FinishRequestedEvent, value); }
            remove { RemoveHandler(FinishRequestedEvent, value); }
        }

        /// <summary>
        /// Occurs when help for current page has been requested.
        /// </summary>
        public event WizardEventHandler HelpRequested
        {
            add { AddHandler(HelpRequestedEvent, value); }
            remove { RemoveHandler(HelpRequestedEvent, value); }
        }

        /// <summary>
        /// Occurs when navigation to the next page has been requested.
        /// </summary>
        public event WizardNavigationRequestEventHandler NextRequested
        {
            add { AddHandler(NextRequestedEvent, value); }
            remove { RemoveHandler(NextRequestedEvent, value); }
        }
        #endregion

        #region DependencyProperty: BackButtonState

        /// <summary>
        /// Identifies the BackButtonState avalon dependency property.
        /// </summary>
        public static readonly DependencyProperty BackButtonStateProperty;

        /// <summary>
        /// Gets or sets a value indicating the state of Back button of wizard. Back button can be disabled or enabled or hidden for this page.
        /// </summary>
        public WizardButtonState BackButtonState
        {
            // The getter casts without a check, so the stored value must always be a
            // WizardButtonState.
            get { return (WizardButtonState)GetValue(BackButtonStateProperty); }
            // SetCurrentValue changes the value without replacing a binding or style setter on the
            // property. Local setters elsewhere keep their source.
            set { SetCurrentValue(BackButtonStateProperty, value); }
        }
        #endregion

        #region DependencyProperty: CancelButtonContent

        /// <summary>
        /// Identifies the CancelButtonContent avalon dependency property.
        /// </summary>
        public static readonly DependencyProperty CancelButtonContentProperty;

        /// <summary>
        /// Gets or sets content of Cancel button of the wizard. Default value is null.
        /// </summary>
        public object CancelButtonContent
        {
            get { return GetValue(CancelButtonContentProperty); }
            set { SetCurrentValue(CancelButtonContentProperty, value); }
        }
        #endregion

        #region DependencyProperty: CancelButtonState

        /// <summary>
        /// Identifies the CancelButtonState avalon dependency property.
        /// </summary>
        public static readonly DependencyProperty CancelButtonStateProperty;

        /// <summary>
        /// Gets or sets a value indicating the state of Cancel button of wizard. Cancel button can be disabled or enabled or hidden for this page.
        /// </summary>
        public WizardButtonState CancelButtonState
        {
            get { return (WizardButtonState)GetValue(CancelButtonStateProperty); }
            set { SetCurrentValue(CancelButtonStateProperty, value); }
        }
        #endregion

        #region DependencyProperty: FinishButtonContent

        /// <summary>
        /// Identifies the FinishButtonContent avalon dependency property.
        /// </summary>
        public static readonly DependencyProperty FinishButtonContentProperty;

        /// <summary>
        /// Gets or sets content of Finish button of the wizard. Default value is null.
        /// </summary>
        public object FinishButtonContent
        {
            get { return GetValue(FinishButtonContentProperty); }
            set { SetCurrentValue(FinishButtonContentProperty, value); }
        }
        #endregion

        #region DependencyProperty: FinishButtonState

        /// <summary>
        /// Identifies the FinishButtonState avalon dependency property.
        /// </summary>
        public static readonly DependencyProperty FinishButtonStateProperty;

        /// <summary>
        /// Gets or sets a value indicating the state of Finish button of wizard. Finish button can be disabled or enabled or hidden for this page.
        /// </summary>
        public WizardButtonState FinishButtonState
        {
            get { return (WizardButtonState)GetValue(FinishButtonStateProperty); }
            set { SetCurrentValue(FinishButtonStateProperty, value); }
        }

        #endregion

        #region DependencyProperty: HelpButtonContent

        /// <summary>
        /// Identifies the HelpButtonContent avalon dependency property.
        /// </summary>
        public static readonly DependencyProperty HelpButtonContentProperty;

        /// <summary>
        /// Gets or sets content of Help button of the wizard. Default value is null.
        /// </summary>
        public object HelpButtonContent
        {
            get { return GetValue(HelpButtonContentProperty); }
            set { SetCurrentValue(HelpButtonContentProperty, value); }
        }
        #endregion

        #region DependencyProperty: HelpButtonState

        /// <summary>
        /// Identifies the HelpButtonState avalon dependency property.
        /// </summary>
        public static readonly DependencyProperty HelpButtonStateProperty;

        /// <summary>
        /// Gets or sets a value indicating the state of Help button of wizard. Help button can be disabled or enabled or hidden for this page.
        /// </summary>
        public WizardButtonState HelpButtonState
        {
            get { return (WizardButtonState)GetValue(HelpButtonStateProperty); }
            set { SetCurrentValue(HelpButtonStateProperty, value); }
        }
        #endregion

        #region DependencyProperty: Icon

        /// <summary>
        /// Identifies the Icon avalon dependency property.
        /// </summary>
        public static readonly DependencyProperty IconProperty;

        /// <summary>
        /// Gets or sets icon for the page
        /// </summary>
        public object Icon
        {
            get { return GetValue(IconProperty); }
            set { SetCurrentValue(IconProperty, value); }
        }
        #endregion

        #region DependencyProperty: IconTemplate

        /// <summary>
        /// Identifies the IconTemplate avalon dependency property.
        /// </summary>
        public static readonly DependencyProperty IconTemplateProperty;

        /// <summary>
        /// Gets or sets icon template for the page. This proeprty overrides Icon property.
        /// </summary>
        public DataTemplate IconTemplate
        {
            get { return (DataTemplate)GetValue(IconTemplateProperty); }
            set { SetCurrentValue(IconTemplateProperty, value); }
        }
        #endregion

        #region DependencyProperty: NavigateNextCallback
        /// <summary>
        /// Identifies the NavigateNextCallback avalon dependency property.
        /// </summary>
        public static readonly DependencyProperty NavigateNextCallbackProperty;

        /// <summary>
        /// Gets or sets callback used to navigate to next page.
        /// </summary>
        public WizardNavigationCallback NavigateNextCallback
        {
            get { return (WizardNavigationCallback)GetValue(NavigateNextCallbackProperty); }
            // Unlike most setters here, this uses SetValue. It replaces any binding on the
            // callback with a local value.
            set { SetValue(NavigateNextCallbackProperty, value); }
        }
        #endregion

        #region DependencyProperty: NavigateBackCallback
        /// <summary>
        /// Identifies the NavigateBackCallback avalon dependency property.
        /// </summary>
        public static readonly DependencyProperty NavigateBackCallbackProperty;

        /// <summary>
        /// Gets or sets callback used to navigate to previous page.
        /// </summary>
        public WizardNavigationCallback NavigateBackCallback
        {
            get { return (WizardNavigationCallback)GetValue(NavigateBackCallbackProperty); }
            set { SetValue(NavigateBackCallbackProperty, value); }
        }
        #endregion

        #region DependencyProperty: NextButtonContent

        /// <summary>
        /// Identifies the NextButtonContent avalon dependency property.
        /// </summary>
        public static readonly DependencyProperty NextButtonContentProperty;

        /// <summary>
        /// Gets or sets content of Next button of the wizard. Default value is null.
        /// </summary>
        public object NextButtonContent
        {
            get { return GetValue(NextButtonContentProperty); }
            // This also uses SetValue, so setting NextButtonContent from code removes a binding on
            // it, while the other captions keep theirs.
            set { SetValue(NextButtonContentProperty, value); }
        }
        #endregion

        #region DependencyProperty: NextButtonState

        /// <summary>
        /// Identifies the NextButtonState avalon dependency property.
        /// </summary>
        public static readonly DependencyProperty NextButtonStateProperty;

        /// <summary>
        /// Gets or sets a value indicating the state of Next button of wizard. Next button can be disabled or enabled or hidden for this page.
        /// </summary>
        public WizardButtonState NextButtonState
        {
            get { return (WizardButtonState)GetValue(NextButtonStateProperty); }
            set { SetCurrentValue(NextButtonStateProperty, value); }
        }

        #endregion

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes 
        /// (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>.
        ///  In simplest terms, this means the method is called just before a UI element displays in an application.
        ///  For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Called when Next button is clicked or Next navigation is called from code. When you override this method make sure you call base class method as lase step in your method if you
        /// want to enable default handling of event. Make sure you set <see cref="WizardNavigationRequestEventArgs.Handled"/> property if you want to cancel the navigation. If you do not want navigation
        /// to proceed the default way you can avoid calling base class method.
        /// </summary>
        /// <param name="args">Event data</param>
        protected internal virtual void OnNextRequested(WizardNavigationRequestEventArgs args)
        {
            // Raising the args on the page starts routing here. The args carry the routed event
            // that is raised, because RaiseEvent reads it from them.
            RaiseEvent(args);
        }
        /// <summary>
        /// Called when help on this page is displayed. When you override this method make sure you call base class method as last step in your method if you
        /// want to enable default handling of event. If you do not set <see cref="WizardEventArgs.Handled"/> to true default handling will trigger global event on wizard. If you want to prevent that
        /// then avoid calling base.OnHelpRequested but make sure you set Handled to true.
        /// </summary>
        /// <param name="args">Event data</param>
        protected internal virtual void OnHelpRequested(WizardEventArgs args)
        {
            RaiseEvent(args);
        }

        /// <summary>
        /// Called when Cancel button is clicked or Cancel navigation is called from code. When you override this method make sure you call base class method as last step in your method if you
        /// want to enable default handling of event. If you do not set <see cref="WizardEventArgs.Handled"/> to true the <see cref="Wizard.CancelRequestedEvent"/> will be
        /// triggered for the Wizard. If you do not want navigation to proceed the default way you can avoid calling base class method.
        /// </summary>
        /// <param name="args">Event data</param>
        protected internal virtual void OnCancelRequested(WizardEventArgs args)
        {
            RaiseEvent(args);
        }

        /// <summary>
        /// Called when Finish button is clicked or Finish navigation is called from code. When you override this method make sure you call base class method as last step in your method if you
        /// want to enable default handling of event. If you do not set <see cref="WizardEventArgs.Handled"/> to true the <see cref="Wizard.FinishRequestedEvent"/> will be
        /// triggered for the Wizard. If you do not want navigation to proceed the default way you can avoid calling base class method.
        /// </summary>
        /// <param name="args">Event data</param>
        protected internal virtual void OnFinishRequested(WizardEventArgs args)
        {
            RaiseEvent(args);
        }

        /// <summary>
        /// Called when Back button is clicked or Back navigation is called from code. When you override this method make sure you call base class method as last step in your method if you
        /// want to enable default handling of event. Make sure you set <see cref="WizardNavigationRequestEventArgs.Handled"/> property if you want to cancel the navigation. If you do not want navigation
        /// to proceed the default way you can avoid calling base class method.
        /// </summary>
        /// <param name="args">Event data</param>
        protected internal virtual void OnNavigateBackRequested(WizardNavigationRequestEventArgs args)
        {
            // This is raised as a routed event, so it bubbles from the page to the Wizard.
            RaiseEvent(args);
        }
    }
}
