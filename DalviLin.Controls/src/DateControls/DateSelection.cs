using System;
using System.Windows;

namespace DalviLin.Controls.DateControls
{
 /// <summary>
 /// Delegate for handling a <see cref="DateSelectionChangedEvent"/>
 /// </summary>
 public delegate void DateSelectionChangedEventHandler(object sender, DateSelectionChangedEventArgs e);

 /// <summary>
 /// Data of a change of the selected date.
 /// </summary>
 public class DateSelectionChangedEventArgs : RoutedEventArgs
 {
 }
}
