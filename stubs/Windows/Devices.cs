// Stand-in for the Windows Runtime namespace Windows.Devices.Input (no package serves it for net48):
// the device queries the parts make, answered for a host that has no keyboard, touch screen or pen.
using System.Collections.Generic;

namespace Windows.Devices.Input
{
    public class KeyboardCapabilities
    {
        /// <summary>1 when a hardware keyboard is attached, else 0.</summary>
        public int KeyboardPresent { get { return 0; } }
    }

    public class TouchCapabilities
    {
        /// <summary>1 when a touch digitizer is attached, else 0.</summary>
        public int TouchPresent { get { return 0; } }
    }

    public enum PointerDeviceType
    {
        Touch,
        Pen
    }

    public class PointerDevice
    {
        public PointerDeviceType PointerDeviceType { get; private set; }

        /// <summary>The screen area the device maps to.</summary>
        public Windows.Foundation.Rect ScreenRect { get; private set; }

        /// <summary>The pointer devices attached: none here.</summary>
        public static IReadOnlyList<PointerDevice> GetPointerDevices()
        {
            return new PointerDevice[0];
        }
    }
}
