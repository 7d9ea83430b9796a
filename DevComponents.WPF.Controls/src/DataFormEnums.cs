namespace DevComponents.WPF.Controls
{
    using System;

    /// <summary>
    /// What starts editing a data form field; the flags combine, except KeyboardFocused.
    /// </summary>
    [Flags]
    public enum DataFormFieldBeginEditTrigger
    {
        /// <summary>A click on the focused field.</summary>
        MouseDownFocused = 1,
        /// <summary>Typing a letter, digit or punctuation mark; the typed text begins the edit.</summary>
        TextInput = 2,
        /// <summary>Enter on the focused field.</summary>
        EnterKeyDown = 4,
        /// <summary>Focus alone: the field edits for as long as it has focus.</summary>
        KeyboardFocused = 8,
    }

    /// <summary>
    /// What Enter does while a data form field is editing.
    /// </summary>
    public enum DataFormFieldEnterKeyAction
    {
        /// <summary>Commits and ends the edit by moving focus to the field below.</summary>
        CommitAndMoveNext,
        /// <summary>Commits and ends the edit.</summary>
        CommitAndEndEdit,
        /// <summary>Commits and goes on editing.</summary>
        CommitEdit,
    }

    /// <summary>
    /// How an edit ends: its text is written to the value or thrown away.
    /// </summary>
    public enum EditEndingAction
    {
        Commit,
        Cancel,
    }
}
