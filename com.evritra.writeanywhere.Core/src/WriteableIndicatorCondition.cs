namespace com.evritra.writeanywhere.Core
{
    /// <summary>
    /// When the writeable indicators over the target's text fields show: always (inactive) while input
    /// focus is out of the device's range; from the pen's hover (in range) on; like that, and hidden
    /// again after a spell without input; or, in addition, on a one-finger tap inside a field.
    /// </summary>
    public enum WriteableIndicatorCondition
    {
        InputFocusOutDeviceRange,
        InputFocusedInDeviceRange,
        IdlePostInactivity,
        InkyReceiverOn
    }

    /// <summary>
    /// How a command stroke is told from ink: by the command strokes the stroke builder hands on
    /// (the pen's button) alone, or also by holding the stroke still (InputMode), which turns it
    /// into a gesture.
    /// </summary>
    public enum CommandGestureDisambiguationMode
    {
        None,
        InputMode
    }
}
