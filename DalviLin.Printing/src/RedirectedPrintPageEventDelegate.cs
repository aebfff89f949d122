using System;

namespace DalviLin.Printing
{
    /// <summary>
    /// RedirectedPrintPageEventHandler is a delegate that points to routine that handles this event.
    /// </summary>
    /// <param name="sender">Object that raised the event.</param>
    /// <param name="args">Object that contains all needed data.</param>
    public delegate void RedirectedPrintPageEventHandler(object sender, RedirectedPrintPageEventArgs args);
}
