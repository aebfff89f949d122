using System.Windows;

namespace DalviLin.Controls.DateControls
{
 /// <summary>
 /// Delegate for handling a <see cref="DatePickerEntry.InvalidEntryEvent"/>
 /// </summary>
 public delegate void InvalidEntryEventHandler(object sender, InvalidEntryEventArgs e);
}
