namespace com.evritra.writeanywhere.Core
{
    /// <summary>
    /// How WRITEit takes input: chosen from the devices found, pen, finger, passive finger (a
    /// system without a pen), single or multi touch reports, or finger for the left hand.
    /// </summary>
    public enum TouchMode
    {
        AUTO_DETECT,
        PEN,
        FINGER,
        Passive,
        SINGLETOUCH,
        MULTITOUCH,
        LeftHand
    }
}
