namespace com.evritra.writeanywhere.view
{
    /// <summary>
    /// The order in which a canvas hands each node to its renderers, lowest first, so that a higher
    /// renderer's visuals are drawn over a lower one's.
    /// </summary>
    public enum Zorder
    {
        Ink,
        Debug
    }
}
