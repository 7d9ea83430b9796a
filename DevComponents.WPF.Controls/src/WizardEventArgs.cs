namespace DevComponents.WPF.Controls
{
    using System;
    using System.Windows;

    public delegate void WizardEventHandler(object sender, WizardEventArgs e);

    public delegate void WizardNavigationRequestEventHandler(object sender, WizardNavigationRequestEventArgs e);

    /// <summary>
    /// Decides where a wizard moves from current: returns destination, another item, or null to
    /// stay.
    /// </summary>
    public delegate object WizardNavigationCallback(object current, object destination);

    /// <summary>
    /// Asked before the wizard finishes on item; false stops it, true or null lets it finish.
    /// </summary>
    public delegate bool? WizardCallback(object item);

    /// <summary>
    /// Data of a wizard request (finish, cancel, help); a handler that sets Handled stops the
    /// wizard's own handling.
    /// </summary>
    public class WizardEventArgs : RoutedEventArgs
    {
        public WizardEventArgs(RoutedEvent routedEvent, object source, object item, bool userInitiated)
            : base(routedEvent, source)
        {
            Item = item;
            UserInitiated = userInitiated;
        }

        /// <summary>The wizard's item the request is about: its selected item, or for a move the item it leaves.</summary>
        public object Item { get; private set; }

        /// <summary>True when a wizard button raised the request, false when code called Back, Next, Finish, Cancel or Help.</summary>
        public bool UserInitiated { get; private set; }

        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            var handler = genericHandler as WizardEventHandler;
            if (handler != null)
            {
                handler(genericTarget, this);
            }
            else
            {
                base.InvokeEventHandler(genericHandler, genericTarget);
            }
        }
    }

    /// <summary>
    /// Data of a request to move from Item to Destination; handlers may change Destination.
    /// </summary>
    public class WizardNavigationRequestEventArgs : WizardEventArgs
    {
        public WizardNavigationRequestEventArgs(RoutedEvent routedEvent, object source, object current, object destination, bool userInitiated)
            : base(routedEvent, source, current, userInitiated)
        {
            Destination = destination;
        }

        /// <summary>The item the wizard selects unless the request is handled.</summary>
        public object Destination { get; set; }

        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            var handler = genericHandler as WizardNavigationRequestEventHandler;
            if (handler != null)
            {
                handler(genericTarget, this);
            }
            else
            {
                base.InvokeEventHandler(genericHandler, genericTarget);
            }
        }
    }
}
