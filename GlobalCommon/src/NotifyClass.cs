using System.ComponentModel;

namespace GlobalCommon
{
    /// <summary>
    /// The abstract class used as the base class for all 
    /// notification classes used for property bindings.
    /// </summary>
    public abstract class NotifyClass : INotifyPropertyChanged
    {

        /// <summary>
        /// Used to call the PropertyChangedEvent trigger
        /// </summary>
        /// <param name="propertyName"></param>
        public void DoPropertyChanged(string propertyName)
        {
            // Raises the event only when there are subscribers. The null-conditional call avoids a
            // NullReferenceException when nothing is bound.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Notification from a single object that something has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
