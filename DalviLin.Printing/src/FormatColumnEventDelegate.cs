namespace DalviLin.Printing
{
    /// <summary>
    /// FormatColumnEventDelegate is a delegate that points to method that handles this event.
    /// </summary>
    /// <param name="e">This parameter provides all needed data.</param>
    public delegate void FormatColumnEventDelegate(FormatColumnEventArgs e);   
}
