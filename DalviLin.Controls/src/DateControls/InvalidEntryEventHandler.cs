using System.Windows;

namespace DalviLin.Controls.DateControls
{
 /// <summary>
 /// Delegate for handling a <see cref="DatePickerEntry.InvalidEntryEvent"/>
 /// </summary>
 public delegate void InvalidEntryEventHandler(object sender, InvalidEntryEventArgs e);

 /// <summary>
 /// Data of a typed date that could not be read.
 /// </summary>
 public class InvalidEntryEventArgs : RoutedEventArgs
 {
 }
}
