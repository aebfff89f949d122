/*
 * Exposes a list of Persistent items read-only while also serving them through
 * IPersistentEnumerator; the base view and the methods here all read the list passed in, so later
 * changes to it show through.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace XSimDb
{
    public class ReadOnlyReferenceCollection<T> : ReadOnlyCollection<T>, IPersistentEnumerator where T : Persistent
    {
        IList<T> _list;

        public ReadOnlyReferenceCollection(IList<T> list) : base(list)
        {
            _list = list; 
        }

        #region IPersistentEnumerator Members

        public Persistent GetItem(int index)
        {
            return _list[index];
        }

        public new IEnumerator<Persistent> GetEnumerator()
        {
            return new PersistentEnumerator((IList)_list);
        }

        #endregion
    }
}
