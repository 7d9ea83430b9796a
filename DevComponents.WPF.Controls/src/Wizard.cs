/*
 * Hosts a sequence of wizard pages as a selector. It wires the template's Back, Next, Finish,
 * Cancel and Help buttons and the matching public methods to handlers. Each handler builds request
 * args, lets a page-level or wizard-level callback redirect or veto navigation, and hands the args
 * to the current page (or raises them on the wizard when no page is current). A handler acts only
 * if nobody marked the args handled. Next pushes the departing item on a stack and Back pops it,
 * so Back retraces the path actually taken. Finish and Cancel set Result and execute CloseCommand,
 * which the dialog opened by LaunchWizardCommand binds to close itself.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace DevComponents.WPF.Controls
{
	public class Wizard : TransitioningSelector
	{
		#region Static Fields

		public static readonly ComponentResourceKey CommandButtonStyleKey = new ComponentResourceKey(typeof(Wizard), "CommandButtonStyleKey");
		public static readonly RoutedCommand CloseCommand = new RoutedCommand("CloseWizard", typeof(Wizard));
		/// <summary>
		/// Opens a modal dialog owned by the application's main window, so
		/// Application.Current.MainWindow must be set because its Icon is read here. A DataTemplate
		/// parameter becomes the window's ContentTemplate and any other parameter becomes its
		/// Content.
		/// </summary>
		public static readonly ICommand LaunchWizardCommand = new RelayCommand(p =>
		{
			var window = new Window
			{
				Owner = Application.Current.MainWindow,
				Icon = Application.Current.MainWindow.Icon,
				ResizeMode = ResizeMode.CanMinimize,
				SizeToContent = SizeToContent.WidthAndHeight,
				WindowStartupLocation = WindowStartupLocation.CenterScreen,
			};
			var template = p as DataTemplate;
			if (template != null)
			{
				window.ContentTemplate = template;
			}
			else
			{
				window.Content = p;
			}
			// CanExecute is forced true, so any element inside the dialog that raises
			// ApplicationCommands.Close can close it.
			window.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, (a, b) =>
			{
				window.Close();
			}, (s, e) =>
			{
				e.CanExecute = true;
			}));
			// A wizard's Finish and Cancel close the dialog through CloseCommand.
			window.CommandBindings.Add(new CommandBinding(CloseCommand, (a, b) => window.Close()));
			// ShowDialog blocks until the window closes, which normally happens through the
			// CloseCommand binding when Finish or Cancel goes through.
			window.ShowDialog();
		});
		#endregion
		#region Instance Fields

		/// <summary>
		/// Holds the items left by each successful Next, most recent on top. Back peeks it for its
		/// default destination and pops it only when the navigation actually goes ahead, so a
		/// vetoed Back keeps the history intact.
		/// </summary>
		private readonly Stack<object> _NavigationStack = new Stack<object>();

		/// <summary>
		/// Template parts looked up in OnApplyTemplate; each stays null when the template has no
		/// part with that name.
		/// </summary>
		private Button _BackButton;
		private Button _NextButton;
		private Button _CancelButton;
		private Button _FinishButton;
		private Button _HelpButton;

		#endregion
		#region Constructors

		static Wizard()
		{
			// Makes the theme style keyed by the Wizard type its default style.
			System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(Wizard), new FrameworkPropertyMetadata(typeof(Wizard)));
		}

		#endregion
		#region Properties

		/// <summary>
		/// Read only inside OnApplyTemplate, so changing it later has no effect until the template
		/// is applied again.
		/// </summary>
		public bool ExtendParentWindowFrame { get; set; }

		public bool HideParentWindowIconAndTitle { get; set; }

		#endregion
		#region RoutedEvents

		#region BackRequested

		/// <summary>
		/// Back and Next use the navigation handler type, whose args carry both the current item
		/// and the destination; all five events bubble.
		/// </summary>
		public static readonly RoutedEvent BackRequestedEvent = EventManager.RegisterRoutedEvent("BackRequested", RoutingStrategy.Bubble, typeof(WizardNavigationRequestEventHandler), typeof(Wizard));

		public event WizardNavigationRequestEventHandler BackRequested
		{
			add { this.AddHandler(BackRequestedEvent, value); }
			remove { this.RemoveHandler(BackRequestedEvent, value); }
		}

		#endregion

		#region CancelRequested

		public static readonly RoutedEvent CancelRequestedEvent = EventManager.RegisterRoutedEvent("CancelRequested", RoutingStrategy.Bubble, typeof(WizardEventHandler), typeof(Wizard));

		public event WizardEventHandler CancelRequested
		{
			add { this.AddHandler(CancelRequestedEvent, value); }
			remove { this.RemoveHandler(CancelRequestedEvent, value); }
		}

		#endregion

		#region FinishRequested

		public static readonly RoutedEvent FinishRequestedEvent = EventManager.RegisterRoutedEvent("FinishRequested", RoutingStrategy.Bubble, typeof(WizardEventHandler), typeof(Wizard));

		public event WizardEventHandler FinishRequested
		{
			add { this.AddHandler(FinishRequestedEvent, value); }
			remove { this.RemoveHandler(FinishRequestedEvent, value); }
		}

		#endregion

		#region HelpRequested

		public static readonly RoutedEvent HelpRequestedEvent = EventManager.RegisterRoutedEvent("HelpRequested", RoutingStrategy.Bubble, typeof(WizardEventHandler), typeof(Wizard));

		public event WizardEventHandler HelpRequested
		{
			add { this.AddHandler(HelpRequestedEvent, value); }
			remove { this.RemoveHandler(HelpRequestedEvent, value); }
		}

		#endregion

		#region NextRequested

		public static readonly RoutedEvent NextRequestedEvent = EventManager.RegisterRoutedEvent("NextRequested", RoutingStrategy.Bubble, typeof(WizardNavigationRequestEventHandler), typeof(Wizard));

		public event WizardNavigationRequestEventHandler NextRequested
		{
			add { this.AddHandler(NextRequestedEvent, value); }
			remove { this.RemoveHandler(NextRequestedEvent, value); }
		}

		#endregion

		#endregion
		#region Dependency Properties

		/// <summary>
		/// Attached to template buttons. A change calls ApplyButtonState; a button where it was
		/// never set, or where it was cleared, reads Auto.
		/// </summary>
		public static readonly DependencyProperty ButtonStateProperty = DependencyProperty.RegisterAttached("ButtonState", typeof(WizardButtonState), typeof(Wizard), new PropertyMetadata(WizardButtonState.Auto, (s, e) =>
		{
			ApplyButtonState((Button)s, (WizardButtonState)e.NewValue);
		}));

		/// <summary>
		/// The metadata default is the single WizardButtonProperties.Default value, shared by every
		/// wizard that does not set its own.
		/// </summary>
		public static readonly DependencyProperty ButtonPropertiesProperty = DependencyProperty.Register("ButtonProperties", typeof(WizardButtonProperties), typeof(Wizard), new PropertyMetadata(WizardButtonProperties.Default));

		public static readonly DependencyProperty CancelButtonContentProperty = DependencyProperty.Register("CancelButtonContent", typeof(object), typeof(Wizard), new PropertyMetadata("Cancel"));

		public static readonly DependencyProperty CommandButtonContentTemplateProperty = DependencyProperty.Register("CommandButtonContentTemplate", typeof(DataTemplate), typeof(Wizard), new PropertyMetadata(null));

		public static readonly DependencyProperty FinishButtonContentProperty = DependencyProperty.Register("FinishButtonContent", typeof(object), typeof(Wizard), new PropertyMetadata("Finish"));

		public static readonly DependencyProperty HelpButtonContentProperty = DependencyProperty.Register("HelpButtonContent", typeof(object), typeof(Wizard), new PropertyMetadata("Help"));

		/// <summary>
		/// Inherits, so elements below the wizard see its value; PrepareContainerForItemOverride
		/// also binds it onto pages that have no value of their own.
		/// </summary>
		public static readonly DependencyProperty NextButtonContentProperty = DependencyProperty.Register("NextButtonContent", typeof(object), typeof(Wizard), new FrameworkPropertyMetadata("Next", FrameworkPropertyMetadataOptions.Inherits));

		public static WizardButtonState GetButtonState(Button obj)
		{
			return (WizardButtonState)obj.GetValue(ButtonStateProperty);
		}

		public static void SetButtonState(Button obj, WizardButtonState value)
		{
			obj.SetValue(ButtonStateProperty, value);
		}

		/// <summary>
		/// Setters here use SetCurrentValue, so assigning from code keeps any binding or style
		/// setter already targeting the property.
		/// </summary>
		public WizardButtonProperties ButtonProperties
		{
			get { return (WizardButtonProperties)GetValue(ButtonPropertiesProperty); }
			set { SetCurrentValue(ButtonPropertiesProperty, value); }
		}

		public object CancelButtonContent
		{
			get { return GetValue(CancelButtonContentProperty); }
			set { SetCurrentValue(CancelButtonContentProperty, value); }
		}

		public DataTemplate CommandButtonContentTemplate
		{
			get { return (DataTemplate)GetValue(CommandButtonContentTemplateProperty); }
			set { SetCurrentValue(CommandButtonContentTemplateProperty, value); }
		}

		public object FinishButtonContent
		{
			get { return GetValue(FinishButtonContentProperty); }
			set { SetCurrentValue(FinishButtonContentProperty, value); }
		}

		public object HelpButtonContent
		{
			get { return GetValue(HelpButtonContentProperty); }
			set { SetCurrentValue(HelpButtonContentProperty, value); }
		}

		public object NextButtonContent
		{
			get { return GetValue(NextButtonContentProperty); }
			set { SetCurrentValue(NextButtonContentProperty, value); }
		}

		/// <summary>
		/// Read-only outside the class; only OnSelectionChanged and PrepareContainerForItemOverride
		/// assign it. Each change is forwarded to HandleCurrentPageChanged.
		/// </summary>
		private static readonly DependencyPropertyKey _CurrentPagePropertyKey = DependencyProperty.RegisterReadOnly("CurrentPage", typeof(WizardPage), typeof(Wizard), new PropertyMetadata(null, (s, e) =>
		{
			((Wizard)s).HandleCurrentPageChanged((WizardPage)e.OldValue, (WizardPage)e.NewValue);
		}));

		public static readonly DependencyProperty CurrentPageProperty = _CurrentPagePropertyKey.DependencyProperty;

		public WizardPage CurrentPage
		{
			get { return (WizardPage)GetValue(CurrentPageProperty); }
			private set { SetValue(_CurrentPagePropertyKey, value); }
		}

		/// <summary>
		/// Called with SelectedItem before FinishRequested is raised, so handlers of that event
		/// never see a finish the callback refused.
		/// </summary>
		public static readonly DependencyProperty FinishRequestedCallbackProperty = DependencyProperty.Register("FinishRequestedCallback", typeof(WizardCallback), typeof(Wizard), new PropertyMetadata(null));

		public static readonly DependencyProperty IconTemplateProperty = DependencyProperty.Register("IconTemplate", typeof(DataTemplate), typeof(Wizard), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

		/// <summary>
		/// Used only when the current page has no NavigateNextCallback of its own. It receives the
		/// current item and the proposed destination and returns the destination to use, or null to
		/// cancel.
		/// </summary>
		public static readonly DependencyProperty NextRequestedCallbackProperty = DependencyProperty.Register("NextRequestedCallback", typeof(WizardNavigationCallback), typeof(Wizard), new PropertyMetadata(null));

		public WizardCallback FinishRequestedCallback
		{
			get { return (WizardCallback)GetValue(FinishRequestedCallbackProperty); }
			set { SetCurrentValue(FinishRequestedCallbackProperty, value); }
		}

		public DataTemplate IconTemplate
		{
			get { return (DataTemplate)GetValue(IconTemplateProperty); }
			set { SetCurrentValue(IconTemplateProperty, value); }
		}

		public WizardNavigationCallback NextRequestedCallback
		{
			get { return (WizardNavigationCallback)GetValue(NextRequestedCallbackProperty); }
			set { SetCurrentValue(NextRequestedCallbackProperty, value); }
		}

		public static readonly DependencyProperty BackRequestedCallbackProperty = DependencyProperty.Register("BackRequestedCallback", typeof(WizardNavigationCallback), typeof(Wizard), new PropertyMetadata(null));

		public WizardNavigationCallback BackRequestedCallback
		{
			get { return (WizardNavigationCallback)GetValue(BackRequestedCallbackProperty); }
			set { SetCurrentValue(BackRequestedCallbackProperty, value); }
		}

		/// <summary>
		/// Stays null until Finish (true) or Cancel (false) completes without the request being
		/// handled.
		/// </summary>
		private static readonly DependencyPropertyKey _ResultPropertyKey = DependencyProperty.RegisterReadOnly("Result", typeof(bool?), typeof(Wizard), new PropertyMetadata(null));

		public static readonly DependencyProperty ResultProperty = _ResultPropertyKey.DependencyProperty;

		public bool? Result
		{
			get { return (bool?)GetValue(ResultProperty); }
			private set { SetValue(_ResultPropertyKey, value); }
		}

		#endregion
		#region Base Class Overrides

		/// <summary>
		/// Every part is optional. The Click handlers mark the click handled and pass userInitiated
		/// true, which separates button clicks from calls to Back, Next and the other public
		/// methods.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			_BackButton = GetTemplateChild("BackButton") as Button;
			if (_BackButton != null)
			{
				_BackButton.Click += (s, e) =>
				{
					e.Handled = true;
					HandleNavigateBackRequested(true);
				};
			}

			_CancelButton = GetTemplateChild("CancelButton") as Button;
			if (_CancelButton != null)
			{
				_CancelButton.Click += (s, e) =>
				{
					e.Handled = true;
					HandleCancelRequested(true);
				};
			}

			_FinishButton = GetTemplateChild("FinishButton") as Button;
			if (_FinishButton != null)
			{
				_FinishButton.Click += (s, e) =>
				{
					e.Handled = true;
					HandleFinishRequested(true);
				};
			}

			_HelpButton = GetTemplateChild("HelpButton") as Button;
			if (_HelpButton != null)
			{
				_HelpButton.Click += (s, e) =>
				{
					e.Handled = true;
					HandleHelpRequested(true);
				};
			}

			_NextButton = GetTemplateChild("NextButton") as Button;
			if (_NextButton != null)
			{
				_NextButton.Click += (s, e) =>
				{
					e.Handled = true;
					HandleNavigateNextRequested(true);
				};
			}

			// Extends the window frame down by the header's height, recalculated every time the
			// header resizes.
			if (ExtendParentWindowFrame)
			{
				var headerGrid = GetTemplateChild("HeaderGrid") as FrameworkElement;
				if (headerGrid != null)
				{
					headerGrid.SizeChanged += (s, e) =>
					{
						var window = Window.GetWindow(this);
						if (window != null)
						{
							window.ExtendFrameIntoClientArea(new Thickness(0, e.NewSize.Height, 0, 0));
						}
					};
				}
			}

			if (HideParentWindowIconAndTitle)
			{
				// Window.GetWindow returns null when the wizard is not yet inside a window; in
				// that case nothing is hidden.
				var window = Window.GetWindow(this);
				if (window != null)
				{
					window.HideWindowIconAndTitle(true, true);
				}
			}
		}

		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			// all items are converted to WizardPage
			return item is WizardPage;
		}

		/// <summary>
		/// Items that are not already a WizardPage are wrapped in a new WizardPage.
		/// </summary>
		protected override DependencyObject GetContainerForItemOverride()
		{
			return new WizardPage();
		}

		protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
		{
			base.PrepareContainerForItemOverride(element, item);

			// Pages only receive the wizard's IconTemplate and NextButtonContent through one-way
			// bindings when they have no value of their own.
			if (Wizard.IconTemplateProperty.IsUnsetValue(element, true))
			{
				element.Bind(IconTemplateProperty, this, IconTemplateProperty, BindingMode.OneWay);
			}
			if (Wizard.NextButtonContentProperty.IsUnsetValue(element, true))
			{
				element.Bind(NextButtonContentProperty, this, "NextButtonContent", BindingMode.OneWay);
			}

			var page = (WizardPage)element;
			// CurrentPage is also set here because the container may not exist yet when the
			// selection changes. In that case OnSelectionChanged finds no container and sets null,
			// and this line corrects it once the page is generated.
			if (item == SelectedItem)
			{
				CurrentPage = page;
			}
		}

		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			base.OnSelectionChanged(e);

			var item = SelectedItem;
			// A selected WizardPage is used directly. A plain data item maps to its generated
			// container, which is null if not yet generated. No selection gives null.
			CurrentPage = item as WizardPage ?? (item == null ? null : (WizardPage)ItemContainerGenerator.ContainerFromItem(item));
		}

		#endregion
		#region Command Handlers

		/// <summary>
		/// These public methods run the same path as the template buttons, with userInitiated
		/// false.
		/// </summary>
		public void Back()
		{
			HandleNavigateBackRequested(false);
		}

		public void Next()
		{
			HandleNavigateNextRequested(false);
		}

		public void Finish()
		{
			HandleFinishRequested(false);
		}

		public void Cancel()
		{
			HandleCancelRequested(false);
		}

		public void Help()
		{
			HandleHelpRequested(false);
		}

		#endregion
		#region Events

		/// <summary>
		/// Only Back has this fallback. When nobody handles the request, the same args are raised
		/// on the element focused in the owner window, so a wizard hosted in a dialog can let its
		/// owner react. Nothing is raised there without a window or an owner.
		/// </summary>
		protected virtual void OnBackRequested(WizardNavigationRequestEventArgs args)
		{
			var currentPage = CurrentPage;
			if (currentPage != null)
			{
				currentPage.OnNavigateBackRequested(args);
			}
			else
			{
				this.RaiseEvent(args);
			}
			if (args.Handled)
			{
				return;
			}

			var window = Window.GetWindow(this);
			if (window == null || window.Owner == null)
			{
				return;
			}
			var focusedElement = FocusManager.GetFocusedElement(window.Owner) as UIElement;
			if (focusedElement != null)
			{
				focusedElement.RaiseEvent(args);
			}
		}

		protected virtual void OnNextRequested(WizardNavigationRequestEventArgs args)
		{
			var currentPage = CurrentPage;
			if (currentPage != null)
			{
				currentPage.OnNextRequested(args);
			}
			else
			{
				this.RaiseEvent(args);
			}
		}

		protected virtual void OnCancelRequested(WizardEventArgs args)
		{
			var currentPage = CurrentPage;
			if (currentPage != null)
			{
				currentPage.OnCancelRequested(args);
			}
			else
			{
				this.RaiseEvent(args);
			}
		}

		protected virtual void OnFinishRequested(WizardEventArgs args)
		{
			var currentPage = CurrentPage;
			if (currentPage != null)
			{
				currentPage.OnFinishRequested(args);
			}
			else
			{
				this.RaiseEvent(args);
			}
		}

		protected virtual void OnHelpRequested(WizardEventArgs args)
		{
			var currentPage = CurrentPage;
			if (currentPage != null)
			{
				currentPage.OnHelpRequested(args);
			}
			else
			{
				this.RaiseEvent(args);
			}
		}

		#endregion
		#region Event Handlers

		private void HandleNavigateBackRequested(bool userInitiated)
		{
			// Does nothing without a current page or when the stack is empty, as on the first page
			// reached.
			var currentPage = CurrentPage;
			if (currentPage == null || _NavigationStack.Count == 0)
			{
				return;
			}

			// Stack entries and destinations are items, not containers, so they can be compared
			// with Items and assigned to SelectedItem.
			var current = ItemContainerGenerator.ItemFromContainer(currentPage);
			var destination = _NavigationStack.Peek();

			// A page-level callback wins over the wizard-level one. Either may substitute another
			// destination, and returning null cancels the Back before any event is raised.
			var callback = CurrentPage.NavigateBackCallback ?? BackRequestedCallback;
			if (callback != null)
			{
				destination = callback(current, destination);
				if (destination == null)
				{
					return;
				}
			}
			var args = new WizardNavigationRequestEventArgs(BackRequestedEvent, this, current, destination, userInitiated);
			OnBackRequested(args);

			if (args.Handled)
			{
				return;
			}

			// The pop happens after the handled check, so a handled request leaves history
			// unchanged even if the callback changed the destination.
			_NavigationStack.Pop();
			SelectedItem = args.Destination;
		}

		private void HandleCancelRequested(bool userInitiated)
		{
			// Cancel has no callback; only marking the args handled stops it.
			var args = new WizardEventArgs(CancelRequestedEvent, this, SelectedItem, userInitiated);
			OnCancelRequested(args);
			if (args.Handled)
			{
				return;
			}

			Result = false;
			// Executing the routed command from the wizard closes something only if an ancestor
			// has a binding for CloseCommand, such as the LaunchWizardCommand dialog. Result is
			// passed as the parameter.
			CloseCommand.Execute(Result, this);
		}

		private void HandleNavigateNextRequested(bool userInitiated)
		{
			var currentPage = CurrentPage;
			if (currentPage == null)
			{
				return;
			}

			var current = ItemContainerGenerator.ItemFromContainer(currentPage);
			// The default destination is the next item by index. At index 2 of 4 items, Items[3]
			// is proposed; at index 3, index 4 is not below 4, so nothing happens. An item not
			// found gives -1 + 1 = 0, the first item.
			var index = Items.IndexOf(current) + 1;
			if (index >= Items.Count)
			{
				return;
			}

			var destination = Items[index];
			var callback = CurrentPage.NavigateNextCallback ?? NextRequestedCallback;
			if (callback != null)
			{
				destination = callback(current, destination);
				if (destination == null)
				{
					return;
				}
			}
			var args = new WizardNavigationRequestEventArgs(NextRequestedEvent, this, current, destination, userInitiated);
			OnNextRequested(args);

			if (args.Handled)
			{
				return;
			}

			// The departing item is pushed only after the request survives the callback and the
			// event, so Back returns to it.
			_NavigationStack.Push(current);
			SelectedItem = args.Destination;
		}

		private void HandleFinishRequested(bool userInitiated)
		{
			var callback = FinishRequestedCallback;
			if (callback != null && callback(SelectedItem) == false) // return false if unable to finish
			{
				return;
			}

			var args = new WizardEventArgs(FinishRequestedEvent, this, SelectedItem, userInitiated);
			OnFinishRequested(args);
			if (args.Handled)
			{
				return;
			}

			// Result is set before the command runs, so anything reacting to the close can already
			// read true.
			Result = true;
			CloseCommand.Execute(Result, this);
		}

		private void HandleHelpRequested(bool userInitiated)
		{
			// Help has no built-in action beyond delivering the request.
			var args = new WizardEventArgs(HelpRequestedEvent, this, SelectedItem, userInitiated);
			OnHelpRequested(args);
		}

		private void HandleCurrentPageChanged(WizardPage oldPage, WizardPage newCurrentPage)
		{
		}

		#endregion

		/// <summary>
		/// Enabled and Disabled both force the button visible. Hidden only collapses it and leaves
		/// IsEnabled as it was. Auto and any value not listed change nothing, so clearing the
		/// attached property back to Auto keeps whatever state was applied last.
		/// </summary>
		private static void ApplyButtonState(Button button, WizardButtonState state)
		{
			if (button == null)
			{
				return;
			}

			switch (state)
			{
				case WizardButtonState.Disabled:
					button.Visibility = Visibility.Visible;
					button.IsEnabled = false;
					break;
				case WizardButtonState.Enabled:
					button.Visibility = Visibility.Visible;
					button.IsEnabled = true;
					break;
				case WizardButtonState.Hidden:
					button.Visibility = Visibility.Collapsed;
					break;
				case WizardButtonState.Auto:
					break;
			}
		}
	}
}
