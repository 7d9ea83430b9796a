using Keys = System.Windows.Forms.Keys;

namespace com.evritra.writeanywhere.Core
{
    /// <summary>
    /// Editing commands sent to the focused field as key presses. The "special" forms are for
    /// languages whose keyboard layouts keep Office and WordPad from reading Ctrl+letter shortcuts
    /// (Russian, Greek): Shift+Delete, Ctrl+Insert and Shift+Insert cut, copy and paste, and
    /// Ctrl+Home then Ctrl+Shift+End selects everything.
    /// </summary>
    public static class ActionControl
    {
        public static void SendEnter()
        {
            SendKeyInput.KeyPress(Keys.Enter, false);
        }

        public static void SendTab()
        {
            SendKeyInput.KeyPress(Keys.Tab, false);
        }

        public static void SendBackspace()
        {
            SendKeyInput.KeyPress(Keys.Back, false);
        }

        public static void SendLeft()
        {
            SendKeyInput.KeyPress(Keys.Left, false);
        }

        public static void SendRight()
        {
            SendKeyInput.KeyPress(Keys.Right, false);
        }

        public static void SendCut(bool special)
        {
            SendKeyInput.KeyPress(special ? Keys.Shift | Keys.Delete : Keys.Control | Keys.X, false);
        }

        public static void SendCopy(bool special)
        {
            SendKeyInput.KeyPress(special ? Keys.Control | Keys.Insert : Keys.Control | Keys.C, false);
        }

        public static void SendPaste(bool special)
        {
            SendKeyInput.KeyPress(special ? Keys.Shift | Keys.Insert : Keys.Control | Keys.V, false);
        }

        /// <summary>Selects everything with Ctrl and the application's select-all letter ('a'; Spanish Notepad and WordPad take 'e') and deletes it.</summary>
        public static void DeleteAll(char selectAllLetter)
        {
            SendKeyInput.KeyPress(Keys.Control | (Keys)char.ToUpperInvariant(selectAllLetter), false);
            SendKeyInput.KeyPress(Keys.Delete, false);
        }

        public static void DeleteAll(bool special)
        {
            if (!special)
            {
                DeleteAll('a');
                return;
            }
            SendKeyInput.KeyPress(Keys.Control | Keys.Home, false);
            SendKeyInput.KeyPress(Keys.Control | Keys.Shift | Keys.End, false);
            SendKeyInput.KeyPress(Keys.Delete, false);
        }
    }
}
