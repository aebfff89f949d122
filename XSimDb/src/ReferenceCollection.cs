/*
 * Holds an ordered list of Persistent items that can be filled lazily from stored ids.
 * SetIdsAndManager records the ids and the PersistentManager, and the first member that reads or
 * changes the list calls Synch, which loads those items once. Synch clones them into a clone pool
 * when the collection came from MakeClonableInstance before loading. Each Synch call also drops
 * items marked deleted, so counts and indexes reflect only live items. Add, Insert and the
 * Remove(T) and RemoveAt methods raise ItemAdded or ItemRemoved.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;

namespace XSimDb
{
    public class ReferenceCollection<T> : IList<T>, IReferenceCollection, ICloneReferenceCollection, IPersistentEnumerator where T : Persistent
    {
        List<T> _list = new List<T>(); 
        /// <summary>
        /// Ids of the items to load on the first Synch; only read while _manager is set and _loaded
        /// is false.
        /// </summary>
        private int[] _loadIds;
        private PersistentManager _manager;
        /// <summary>
        /// Set once Synch has loaded the ids; after that the ids are ignored and _list alone holds
        /// the contents.
        /// </summary>
        private bool _loaded = false;
        private bool _cloned = false;
        private List<Persistent> _clonePool;
        /// <summary>
        /// When true, Synch adds a clone of each loaded item made into _clonePool instead of the
        /// loaded instance, then clears the flag so cloning on load happens once.
        /// </summary>
        private bool _requireClone;
        private EventHandler<PersistentItemEventArgs<T>> _itemAdded;
        private EventHandler<PersistentItemEventArgs<T>> _itemRemoved;


        public ReferenceCollection()
        {
        }
        #region ICloneReferenceCollection Members

        public object MakeClonableInstance(List<Persistent> clonePool)
        {
            ReferenceCollection<T> rc = new ReferenceCollection<T>();
            rc._clonePool = clonePool;
            rc._loaded = _loaded;
            rc._manager = _manager;
            // The id array is shared with the source rather than copied, so the clone loads the
            // same items through the same manager.
            rc._loadIds = _loadIds;
            
            //copy the subscribers - we can have a problem with objects getting the copy notifcations, but since this is off of an XSimObject it works right
            rc._itemAdded = _itemAdded;
            rc._itemRemoved = _itemRemoved;
            // Items already in memory are cloned now. An unloaded source has nothing here to
            // clone, so _requireClone below defers cloning: the clone's first Synch loads the ids
            // and clones each item into clonePool.
            foreach(T t in _list)
            rc._list.Add( (T) t.Clone(clonePool));
            
            rc._cloned = _loaded; // That is, only clone if i'm not loaded.
            rc._requireClone = !rc._cloned;
            return rc;
        }

        #endregion


        #region ICollection<T> Members

        public void Add(T item)
        {
            // Synch runs before the change so a pending load cannot later clear the list and
            // discard the added item.
            Synch();
            _list.Add(item);
            if (_itemAdded != null)
                _itemAdded(this, new PersistentItemEventArgs<T>(item));

        }


        public bool Contains(T item)
        {
            Synch();
            return _list.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            Synch();
            _list.CopyTo(array, arrayIndex);
        }

        public bool Remove(T item)
        {
            Synch();
            bool b = _list.Remove(item);
            // ItemRemoved is raised whether or not the item was present, while the return value
            // reports whether it was.
            if (_itemRemoved != null)
            {
                _itemRemoved(this, new PersistentItemEventArgs<T>(item));
            }
            return b;
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        #endregion

        #region IEnumerable<T> Members

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            Synch();
            return _list.GetEnumerator();
        }

        #endregion






        #region IList<T> Members

        public T this[int index]
        {
            get
            {
                Synch();
                return _list[index];
            }
            set
            {
                // Replacing an element is a removal then an insertion, so subscribers see
                // ItemRemoved for the old item and then ItemAdded for the new one.
                RemoveAt(index); Insert(index, value);
            }
        }

        public void RemoveAt(int index)
        {
            Synch();
            T item = _list[index];
            _list.RemoveAt(index);
            if (_itemRemoved != null)
            {
                _itemRemoved(this, new PersistentItemEventArgs<T>(item));
            }
        }



        #endregion

        #region IPersistentList Members

        public void Insert(int index, T item)
        {
            Synch();
            _list.Insert(index, item);
            if (_itemAdded != null)
                _itemAdded(this, new PersistentItemEventArgs<T>(item));
        }

        public int IndexOf(T item)
        {
            Synch();
            return _list.IndexOf(item);
        }



        public int Count
        {
            get { Synch(); return _list.Count; }
        }


        #endregion

        #region IPersistentEnumerator Members

        public Persistent GetItem(int index)
        {
            // Goes through the indexer, so the collection is loaded and deleted items are pruned
            // before indexing.
            return this[index];
        }

        IEnumerator<Persistent> IPersistentEnumerator.GetEnumerator()
        {
            Synch();
            PersistentEnumerator pe = new PersistentEnumerator(_list);
            return pe.GetEnumerator();
        }

        #endregion





        #region IList<Persistent> Members


        public void Clear()
        {
            Synch();
            // Clearing raises no ItemRemoved events.
            _list.Clear();
        }

        #endregion

        #region Methods

        public void SafeAdd(Persistent p)
        {
            // Items of another type are ignored without error.
            T t = p as T;
            if(t != null)
                Add(t);
        }


        public IEnumerator GetEnumerator()
        {
            Synch();
            return _list.GetEnumerator();
        }

        public void SetIdsAndManager(int[] ids, object manager)
        {
            _loadIds = ids;
            // The cast throws InvalidCastException if manager is not a PersistentManager. Setting
            // these does not reset _loaded, so the ids only take effect if the collection has not
            // loaded yet.
            _manager = (PersistentManager)manager;
        }

        public void Remove(Persistent persistent)
        {
            Synch();
            // Unlike Remove(T), this overload raises no ItemRemoved event; the cast throws if
            // persistent is not a T.
            _list.Remove((T)(object)persistent);
        }

        

        public void MoveItemToIndex(int index, Persistent persistent)
        {
            Synch();
            // The index applies after the item is removed: with [A, B, C], moving A to 1 gives [B,
            // A, C], and moving A to 2 or beyond appends it, giving [B, C, A]. No events are
            // raised.
            _list.Remove((T)(object)persistent);
            if (index >= _list.Count)
                _list.Add((T)(object)persistent);
            else
                _list.Insert(index, (T)(object)persistent);
        }
        #endregion

        #region Events
        public event EventHandler<PersistentItemEventArgs<T>> ItemAdded
        {
            add
            {
                EventHandler<PersistentItemEventArgs<T>> oldHandler;
                EventHandler<PersistentItemEventArgs<T>> currentHandler = _itemAdded;
                do
                {
                    oldHandler = currentHandler;
                    EventHandler<PersistentItemEventArgs<T>> newHandler = (EventHandler<PersistentItemEventArgs<T>>)Delegate.Combine(oldHandler, value);
                    // Compare-and-swap loop: the new delegate is stored only if the field still
                    // holds the delegate it was built from; if another thread changed it
                    // meanwhile, CompareExchange returns that newer value and the combine is
                    // retried on it.
                    currentHandler = Interlocked.CompareExchange(ref _itemAdded, newHandler, oldHandler);
                } while (currentHandler != oldHandler);
            }
            remove
            {
                EventHandler<PersistentItemEventArgs<T>> oldHandler;
                EventHandler<PersistentItemEventArgs<T>> currentHandler = _itemAdded;
                do
                {
                    oldHandler = currentHandler;
                    // Removal uses the same retry loop as add, with Delegate.Remove in place of
                    // Delegate.Combine; ItemRemoved below follows the same pattern.
                    EventHandler<PersistentItemEventArgs<T>> newHandler = (EventHandler<PersistentItemEventArgs<T>>)Delegate.Remove(oldHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref _itemAdded, newHandler, oldHandler);
                } while (currentHandler != oldHandler);
            }
        }

        public event EventHandler<PersistentItemEventArgs<T>> ItemRemoved
        {
            add
            {
                EventHandler<PersistentItemEventArgs<T>> oldHandler;
                EventHandler<PersistentItemEventArgs<T>> currentHandler = _itemRemoved;
                do
                {
                    oldHandler = currentHandler;
                    EventHandler<PersistentItemEventArgs<T>> newHandler = (EventHandler<PersistentItemEventArgs<T>>)Delegate.Combine(oldHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref _itemRemoved, newHandler, oldHandler);
                } while (currentHandler != oldHandler);
            }
            remove
            {
                EventHandler<PersistentItemEventArgs<T>> oldHandler;
                EventHandler<PersistentItemEventArgs<T>> currentHandler = _itemRemoved;
                do
                {
                    oldHandler = currentHandler;
                    EventHandler<PersistentItemEventArgs<T>> newHandler = (EventHandler<PersistentItemEventArgs<T>>)Delegate.Remove(oldHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref _itemRemoved, newHandler, oldHandler);
                } while (currentHandler != oldHandler);
            }
        }


        #endregion


        /// <summary>
        /// Perform the actual deferred load of this reference collection.
        /// </summary>
        protected void Synch()
        {
            
            // With no manager the collection acts as a plain in-memory list and only the pruning
            // below runs.
            if (!_loaded && _manager != null)
            {
                _list.Clear();
                if (_loadIds.Length > 0)
                {
                    Persistent[] loadedList = _manager.Load(_loadIds);
                    // The foreach casts each loaded Persistent to T, so an item of another type
                    // throws InvalidCastException.
                    foreach (T item in loadedList)
                    {
                        if (_requireClone)
                            _list.Add((T)item.Clone(_clonePool));
                        else
                            _list.Add(item);
                    }
                }
                _loaded = true;
                if (_requireClone)
                {
                    _cloned = true;
                    _requireClone = false; // I only need to Clone once.
                }
                
            }

            // Iterating from the end keeps the indexes of unvisited items valid as RemoveAt shifts
            // later elements down; null entries are kept.
            for (int i = _list.Count - 1; i >=0; i--)
            {
                // Drop items that have been deleted.
                T loadedItem = _list[i];
                if (loadedItem != null && loadedItem.IsDeleted)
                {
                    _list.RemoveAt(i);
                }
            }
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                // Each item goes through Add, so one ItemAdded event is raised per item.
                Add(item);
            }
        }
        public void Sort()
        {
            Synch();
            _list.Sort();
        }

        public void Sort(IComparer<T> comparer)
        {
            Synch();
            _list.Sort(comparer);
        }

        public void Sort(int index, int count, IComparer<T> comparer)
        {
            Synch();
            _list.Sort(index, count, comparer);
        }

        public void Sort(Comparison<T> comparison)
        {
            Synch();
            _list.Sort(comparison);
        }

        public ReadOnlyReferenceCollection<T> AsReadOnly()
        {
            Synch();
            // The wrapper shares _list rather than copying it, so later changes show through, but
            // reads through it do not call Synch and so skip loading and pruning.
            return new ReadOnlyReferenceCollection<T>(_list);
        }

        public void MoveItemToIndex(int index, T item)
        {
            Synch();
            _list.Remove(item);
            if (index >= _list.Count)
                _list.Add(item);
            else
                _list.Insert(index, item);
        }

        public T[] ToArray()
        {
            Synch();
            return _list.ToArray();
        }
    }
}
