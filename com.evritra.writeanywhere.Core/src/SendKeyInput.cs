using System.Collections.Generic;
using System.Threading;
using Keys = System.Windows.Forms.Keys;

namespace com.evritra.writeanywhere.Core
{
    /// <summary>
    /// Types into the window that has the keyboard focus, through SendInput: single keys, held with
    /// the modifier keys their Keys value carries, and strings, each character as Unicode input
    /// (line breaks and tabs as the Enter and Tab keys).
    /// </summary>
    public static class SendKeyInput
    {
        private const uint KEYEVENTF_EXTENDEDKEY = 0x0001;
        private const uint KEYEVENTF_KEYUP = 0x0002;
        private const uint KEYEVENTF_UNICODE = 0x0004;
        // How long a key is held when a delay is asked for, in ms.
        private const int KeyHoldDelay = 29;

        /// <summary>Presses and releases the key; with addDelay it is held down for a moment, for applications that miss quick presses.</summary>
        public static void KeyPress(Keys key, bool addDelay)
        {
            List<ushort> modifiers = new List<ushort>();
            if ((key & Keys.Control) != 0) modifiers.Add((ushort)Keys.ControlKey);
            if ((key & Keys.Shift) != 0) modifiers.Add((ushort)Keys.ShiftKey);
            if ((key & Keys.Alt) != 0) modifiers.Add((ushort)Keys.Menu);
            ushort virtualKey = (ushort)(key & Keys.KeyCode);
            // The navigation and editing keys are the extended ones beside the number pad.
            uint extended = (virtualKey >= (ushort)Keys.PageUp && virtualKey <= (ushort)Keys.Down) || virtualKey == (ushort)Keys.Insert || virtualKey == (ushort)Keys.Delete
                ? KEYEVENTF_EXTENDEDKEY : 0;

            modifiers.ForEach(modifier => Native.SendInputs(Native.KeyboardInput(modifier, 0, 0)));
            Native.SendInputs(Native.KeyboardInput(virtualKey, 0, extended));
            if (addDelay)
            {
                Thread.Sleep(KeyHoldDelay);
            }
            Native.SendInputs(Native.KeyboardInput(virtualKey, 0, extended | KEYEVENTF_KEYUP));
            modifiers.Reverse();
            modifiers.ForEach(modifier => Native.SendInputs(Native.KeyboardInput(modifier, 0, KEYEVENTF_KEYUP)));
        }

        /// <summary>Types the text; with addDelay it waits delay ms after each character, for applications that drop fast input.</summary>
        public static void SendString(string text, bool addDelay, int delay)
        {
            foreach (char c in text ?? string.Empty)
            {
                if (c == '\n')
                {
                    KeyPress(Keys.Enter, false);
                }
                else if (c == '\t')
                {
                    KeyPress(Keys.Tab, false);
                }
                else if (c != '\r')
                {
                    Native.SendInputs(Native.KeyboardInput(0, c, KEYEVENTF_UNICODE), Native.KeyboardInput(0, c, KEYEVENTF_UNICODE | KEYEVENTF_KEYUP));
                }
                if (addDelay)
                {
                    Thread.Sleep(delay);
                }
            }
        }
    }
}
