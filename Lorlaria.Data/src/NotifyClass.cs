/*
 * Base class that raises PropertyChanged with a given property name; DoPropertyChanged does
 * nothing while no handler is attached.
 */
namespace Lorlaria.Data {
  public abstract class NotifyClass : System.ComponentModel.INotifyPropertyChanged {

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    public void DoPropertyChanged (string propertyName) {
      if (PropertyChanged != null)
        PropertyChanged (this, new System.ComponentModel.PropertyChangedEventArgs (propertyName));
    }

  }
}
