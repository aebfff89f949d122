using System;

namespace DalviLin.Printing
{
    /// <summary>
    /// RedirectedQueryPageSettingsEventHandler is a delegate that points to method that handles event.
    /// </summary>
    /// <param name="sender">Object that raised the event.</param>
    /// <param name="args">Object that contains all needed data.</param>
    public delegate void RedirectedQueryPageSettingsEventHandler(object sender, RedirectedQueryPageSettingsEventArgs args);
}
