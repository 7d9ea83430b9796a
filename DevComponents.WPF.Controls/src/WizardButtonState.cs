namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// The state a wizard page asks for one of the wizard's command buttons.
    /// </summary>
    public enum WizardButtonState
    {
        /// <summary>The button is left as it is.</summary>
        Auto,
        /// <summary>The button is shown and enabled.</summary>
        Enabled,
        /// <summary>The button is shown and disabled.</summary>
        Disabled,
        /// <summary>The button is collapsed.</summary>
        Hidden,
    }

    /// <summary>
    /// How the wizard lays out its command buttons; the default style knows the default layout.
    /// </summary>
    public enum WizardButtonProperties
    {
        Default,
    }
}
