namespace com.evritra.writeanywhere.Settings.Enumerations
{
    /// <summary>
    /// How a finished stroke is drawn: as line segments whose width follows the pen's pressure or
    /// the writing speed, or as one Bezier curve fitted by the platform's stroke builder.
    /// </summary>
    public enum StrokeRenderingMethod
    {
        EVRITRA_PRESSURE,
        EVRITRA_SPEED,
        PLATFORM_WINDOWS_BEZIER
    }
}
