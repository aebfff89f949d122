/*
 * A typed handle to a persistent object that holds either the object itself or just its id,
 * loading the object through a manager the first time Value is read. A copy made by
 * MakeClonableInstance clones its target into the shared clone pool on first access, so a cloned
 * object graph points at clones rather than originals. Deleted targets read as null.
 */
using System;
using System.Collections.Generic;

namespace XSimDb
{
    public class Reference<T> : ICloneReference, IID, IReference where T : Persistent
    {
        private List<Persistent> _clonePool;
        private bool _cloned;
        private int? _id;
        private PersistentManager _manager;
        private bool _requireClone;
        private T _value;

        public Reference()
        {
        }

        public Reference(T value)
        {
            _value = value;
        }

        public T Value
        {
            get
            {
                // Lazy loading needs both an id and a manager, so a reference built only from a
                // value never loads anything.
                if (_value == null && _id != null && _manager != null)
                    _value = (T)_manager.Load((int)_id);

                // _cloned makes the clone happen once, so later reads do not add more clones to
                // the pool.
                if (_value != null && _requireClone && !_cloned)
                {
                    _value = (T)_value.Clone(_clonePool);
                    _cloned = true;
                }

                return _value != null && !_value.IsDeleted ? _value : null;
            }
            set
            {
                // A null value clears the id as well, so PersistentId and Value stay in step.
                _id = value != null ? value.PersistentId : null;
                _value = value;

                // Once this reference is part of a cloned graph, an original that is assigned to
                // it is swapped for its clone.
                if ((_cloned || _requireClone) && PersistentValue != null && !PersistentValue.IsClone)
                    _value = (T)_value.Clone(_clonePool);

                // An assigned clone counts as already cloned, so Value will not clone it again.
                if (PersistentValue != null && PersistentValue.IsClone)
                {
                    _cloned = true;
                    _requireClone = false;
                }
            }
        }

        public object MakeClonableInstance( List<Persistent> clonePool)
        {
            Reference<T> clone = new Reference<T>();
            clone._manager = _manager;
            clone._clonePool = clonePool;
            clone._id = _id;
            clone._value = _value;
            // The copy starts out pointing at the same target and clones it only when Value is
            // first read.
            clone._requireClone = true;
            return clone;
        }

        public bool EquivalentReference(Persistent p)
        {
            // A loaded value is compared by object identity, otherwise by id, so id 5 matches any
            // object whose PersistentId is 5.
            if (_value != null)
                return _value == p;
            else if (_id != null && p.PersistentId != null)
                return (int)_id == (int)p.PersistentId;
            return false;
        }

        public bool IsClonedReferenceOf(Persistent p)
        {
            return _cloned && PersistentValue != null && Object.ReferenceEquals(PersistentValue._cloneSource, p);
        }

        public bool IsClonedReference()
        {
            return _cloned || _requireClone;
        }

        public object WrapPersistent(Persistent p)
        {
            Reference<T> r = new Reference<T>();
            if (p.Database != null) r._manager = p.Database.PersistentManager;
            r._id = p.PersistentId;
            r._value = p as T;
            r._cloned = p.IsClone;
            return r;
        }

        public int? PersistentId
        {
            get
            {
                // Reads the fields directly, so asking for the id never triggers a load or a
                // clone.
                return _value != null ? _value.PersistentId : _id;
            }
        }

        public void SetIdAndManager(int id, object manager)
        {
             _id = new Nullable<int>(id);
             _manager = (PersistentManager) manager;
        }

        public Persistent PersistentValue
        {
            get
            {
                return Value;
            }
        }

        public static implicit operator Reference<T>(T value)
        {
            return new Reference<T>(value);
        }

        public static implicit operator T(Reference<T> reference)
        {
            return reference != null ? reference.Value : null;
        }

        public override string ToString()
        {
            return this.Value != null ? Value.ToString() : "";
        }
    }
}
