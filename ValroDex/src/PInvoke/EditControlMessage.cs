namespace ValroDex.PInvoke
{
    /// <summary>
    /// Enumeration of messages received by an edit control, in addition to the messages for Windows.
    /// </summary>
    public enum EditControlMessage
    {

        #region MICROSOFT_WINDOWS_EDIT_CONTROL_MESSAGES

        /// <summary>
        /// Gets the starting and ending character positions of the current selection in an edit control.
        /// </summary>
        EM_GETSEL = 0xB0,

        /// <summary>
        /// Selects a range of characters in an edit control.
        /// </summary>
        EM_SETSEL = 0XB1,

        /// <summary>
        /// Gets the formatting rectangle of a multiline edit control.
        /// </summary>
        EM_GETRECT = 0XB2,

        /// <summary>
        /// Sets the formatting rectangle of a multiline edit control and then redraws the control.
        /// </summary>
        EM_SETRECT = 0XB3,

        /// <summary>
        /// Sets the formatting rectangle of a multiline edit control but does not repaint the edit control.
        /// </summary>
        EM_SETRECTNP = 0XB4,

        /// <summary>
        /// Scrolls the text vertically in a multiline edit control.
        /// </summary>
        EM_SCROLL = 0XB5,

        /// <summary>
        /// Scrolls the text vertically or horizontally in a multiline edit control.
        /// </summary>
        EM_LINESCROLL = 0XB6,

        /// <summary>
        /// Scrolls the caret into view in an edit control.
        /// </summary>
        EM_SCROLLCARET = 0XB7,

        /// <summary>
        /// Gets the modification flag for an edit control.
        /// </summary>
        EM_GETMODIFY = 0XB8,

        /// <summary>
        /// Sets or clears the modification flag for an edit control.
        /// </summary>
        EM_SETMODIFY = 0XB9,

        /// <summary>
        /// Gets the number of lines in a multiline edit control.
        /// </summary>
        EM_GETLINECOUNT = 0XBA,

        /// <summary>
        /// Gets the character index of the first character of a specified line in a multiline edit control.
        /// </summary>
        EM_LINEINDEX = 0XBB,

        /// <summary>
        /// Sets the handle of the memory that will be used by a multiline edit control.
        /// </summary>
        EM_SETHANDLE = 0XBC,

        /// <summary>
        /// Gets the handle of the memory that is being used by a multiline edit control.
        /// </summary>
        EM_GETHANDLE = 0XBD,

        /// <summary>
        /// Gets the thumb position and range of a multiline edit control's scroll box (also called the elevator control or thumb control).
        /// </summary>
        EM_GETTHUMB = 0XBE,

        /// <summary>
        /// Returns the length, in characters, of a line in an edit control.
        /// </summary>
        EM_LINELENGTH = 0XC1,

        /// <summary>
        /// Replaces the selected text in an edit control with the specified text.
        /// </summary>
        EM_REPLACESEL = 0XC2,

        /// <summary>
        /// Gets a line of text from an edit control.
        /// </summary>
        EM_GETLINE = 0XC4,

        /// <summary>
        /// Sets the text limit of an edit control.
        /// </summary>
        EM_LIMITTEXT = 0XC5,

        /// <summary>
        /// Determines whether there are any actions in an edit control's undo queue.
        /// </summary>
        EM_CANUNDO = 0XC6,

        /// <summary>
        /// Undoes the last edit operation in an edit control's undo queue.
        /// </summary>
        EM_UNDO = 0XC7,

        /// <summary>
        /// Enables or disables line splitting in a multiline edit control.
        /// </summary>
        EM_FMTLINES = 0XC8,

        /// <summary>
        /// Gets the index of the line that contains the specified character index within a multiline edit control.
        /// </summary>
        EM_LINEFROMCHAR = 0XC9,

        /// <summary>
        /// Sets tab stops in a multiline edit control.
        /// </summary>
        EM_SETTABSTOPS = 0xCB,

        /// <summary>
        /// Sets the password character for a single-line edit control.
        /// </summary>
        EM_SETPASSWORDCHAR = 0xCC,

        /// <summary>
        /// Resets the undo flag of an edit control.
        /// </summary>
        EM_EMPTYUNDOBUFFER = 0XCD,

        /// <summary>
        /// Returns the zero-based number of the first visible line in a multiline edit control.
        /// </summary>
        EM_GETFIRSTVISIBLELINE = 0XCE,

        /// <summary>
        /// Sets or removes the read-only style (ES_READONLY) of an edit control.
        /// </summary>
        EM_SETREADONLY = 0XCF,

        /// <summary>
        /// Replaces the current word-break function with an application-defined word-break function.
        /// </summary>
        EM_SETWORDBREAKPROC = 0XD0,

        /// <summary>
        /// Gets the address of the current word-break function of an edit control.
        /// </summary>
        EM_GETWORDBREAKPROC = 0XD1,

        /// <summary>
        /// Gets the password character that an edit control displays when the user enters text.
        /// </summary>
        EM_GETPASSWORDCHAR = 0XD2,

        /// <summary>
        /// Sets the left and right margins for an edit control.
        /// </summary>
        EM_SETMARGINS = 0XD3,

        /// <summary>
        /// Gets the left and right margins for an edit control.
        /// </summary>
        EM_GETMARGINS = 0XD4,

        /// <summary>
        /// Sets the maximum size of an edit control.
        /// </summary>
        EM_SETLIMITTEXT = EM_LIMITTEXT,

        /// <summary>
        /// Returns the maximum size, in bytes, of text an edit control can hold.
        /// </summary>
        EM_GETLIMITTEXT = 0XD5,

        /// <summary>
        /// Retrieves the client area coordinates of a specified character in an edit control.
        /// </summary>
        EM_POSFROMCHAR = 0XD6,

        /// <summary>
        /// Retrieves the line and character index of the character nearest the specified point in an edit control.
        /// </summary>
        EM_CHARFROMPOS = 0XD7,

        /// <summary>
        /// Notifies an IME (input method editor) that an edit control supports Far East (FE) text input.
        /// </summary>
        EM_SETIMESTATUS = 0XD8,

        /// <summary>
        /// Retrieves information about an edit control's support of Far East (FE) text input.
        /// </summary>
        EM_GETIMESTATUS = 0XD9,

        #endregion MICROSOFT_WINDOWS_EDIT_CONTROL_MESSAGES
    }
}
