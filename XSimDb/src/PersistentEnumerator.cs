/*
 * Lets an IList be walked as Persistent items. MoveNext, Reset and Current forward to the list's
 * own enumerator, which is created once in the constructor, while Count and GetItem read the list
 * directly. Items that are not Persistent come back as null rather than throwing. GetEnumerator
 * returns this same instance, so calling it does not restart enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace XSimDb
{
  public class PersistentEnumerator : IEnumerator<Persistent>, IPersistentEnumerator
  {
    IEnumerator _enumerator;
    IList _list;

    public PersistentEnumerator(IList collection) {
      _list = collection;
      _enumerator = _list.GetEnumerator();
    }

    #region IEnumerator Members

    public void Dispose() {
      if (_enumerator is IDisposable) (_enumerator as IDisposable).Dispose();
    }

    public bool MoveNext() {
      return _enumerator.MoveNext();
    }

    public void Reset() {
      _enumerator.Reset();
    }

    #endregion

    #region IEnumerator Members

    object IEnumerator.Current {
      get { return Current; }
    }

    public Persistent Current {
      get { return _enumerator.Current as Persistent; }
    }

    public IEnumerator<Persistent> GetEnumerator() {
      return this;
    }

    public int Count {
      get {
        return _list.Count;
      }
    }

    public Persistent GetItem(int idx) {
      return _list[idx] as Persistent;
    }

    #endregion
  }
}
