/*
 * Combines a persistent object with property-change notification: subclasses call
 * DoPropertyChanged to raise PropertyChanged for a property name, and GetFieldValue and
 * SetFieldValue read or write any field of the instance by its FieldInfo.
 */
using System.Reflection;

namespace Lorlaria.Data {
  public abstract class NotifyPersistent : XSimDb.Persistent, System.ComponentModel.INotifyPropertyChanged {

    protected NotifyPersistent () {
    }

    public object GetFieldValue (FieldInfo fi) {
      return fi.GetValue (this);
    }

    public void SetFieldValue (FieldInfo fi, object value) {
      fi.SetValue (this, value);
    }

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    public void DoPropertyChanged (string propertyName) {
      if (PropertyChanged != null)
        PropertyChanged (this, new System.ComponentModel.PropertyChangedEventArgs (propertyName));
    }

  }
}
