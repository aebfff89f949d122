/*
 * Holds a persistent pair of string Name and Value; GetFieldValue and SetFieldValue read or write
 * any field of this instance by its FieldInfo through reflection.
 */
using System.Reflection;

namespace Lorlaria.Data {
  public class NamedValue : XSimDb.Persistent {

    public object GetFieldValue (FieldInfo fi) {
      return fi.GetValue (this);
    }

    public void SetFieldValue (FieldInfo fi, object value) {
      fi.SetValue (this, value);
    }

    string _name;

    public string Name {
      get {
        return _name;
      }
      set {
        _name = value;
      }
    }

    string _value;

    public string Value {
      get {
        return _value;
      }
      set {
        _value = value;
      }
    }

  }

}
