/*
 * EventArgs holding one typed Persistent item. The parameterless constructor leaves Item null
 * until it is set.
 */
using System;

namespace XSimDb {
  public class PersistentItemEventArgs<T> : EventArgs where T : Persistent {
    private T _item;

    public PersistentItemEventArgs() {
    }

    public PersistentItemEventArgs(T persistentItem) {
      Item = persistentItem;
    }

    public T Item {
      get { return _item; }
      set { _item = value; }
    }
  }
}
