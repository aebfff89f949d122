/*
 * Wraps a single value of type T in a Persistent so it can be stored by the database and held in a
 * ReferenceCollection. The two classes behave the same except that PersistentObject<T> exposes
 * StringValue, marked with TitleProperty and EvalName, while PersistentObjectNoEvalName<T> has no
 * such property and formats the value directly in ToString. Each offers reflection helpers over
 * its own fields and an implicit conversion back to T. Each also has static helpers that search a
 * collection of wrappers by wrapped value rather than by wrapper reference.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace XSimDb
{
    public class PersistentObject<T> : Persistent
    {
        /// <summary>
        /// The wrapped value; it stays default(T) unless set by the three-argument constructor or
        /// the Value setter.
        /// </summary>
        private T _value;
        public PersistentObject() : base()
        {
        }

        public PersistentObject(Persistent owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Construct and initialize a persistent object with some value.
        /// </summary>
        /// <param name="owner">Owner of object.</param>
        /// <param name="value">Initial value.</param>
        public PersistentObject(Persistent owner, T value)
            : base(owner)
        {
            _value = value;
        }

        /// <summary>
        /// This is the way to cause FieldInfo to be preserved by the linker.
        /// </summary>
        /// <param name="fi">FieldInfo that is needed.</param>
        /// <returns>Value of the field.</returns>
        public object GetFieldValue(FieldInfo fi)
        {
            try

            {
                return fi.GetValue(this);
            }
            catch (FieldAccessException ex)
            {
                // Only FieldAccessException is rewrapped, into a plain Exception whose message is
                // GetFieldValueErrorString, a space, the original message and a period; any other
                // exception from GetValue propagates unchanged.
                throw new Exception(GetFieldValueErrorString + " " + ex.Message + ".");
            }


        }

        public void SetFieldValue(FieldInfo fi, object value)
        {
            // Unlike GetFieldValue, no exception is caught or rewrapped here.
            fi.SetValue(this, value);
        }

        public T Value
        {
            get { return _value; }
            set { _value = value; }
        }

        [TitleProperty]
        [EvalName]
        public string StringValue
        {
            // Formats the wrapped value; when T is a reference type holding null this throws
            // NullReferenceException.
            get { return _value.ToString(); }
        }

        public override string ToString()
        {
            return StringValue;
        }

        public static implicit operator T(PersistentObject<T> po)
        {
            // A null wrapper converts to default(T) instead of throwing, so an unset wrapper reads
            // as 0, false or null.
            return po == null ? default(T) : po.Value;
        }

        public static bool Contains(ReferenceCollection<PersistentObject<T>> collection, T item)
        {
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            foreach (PersistentObject<T> persistentObject in collection)
	        {
                // Compares wrapped values with EqualityComparer<T>.Default, so distinct wrappers
                // holding equal values both match; enumerating the collection makes it load first.
                if (comparer.Equals(persistentObject.Value, item))
                    return true;
	        }
            return false;
        }
        public static int IndexOf(ReferenceCollection<PersistentObject<T>> collection, T item)
        {
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < collection.Count; i++ )
            {
                PersistentObject<T> persistentObject = collection[i];
                // Returns the first match: for wrappers holding 3, 5, 5, IndexOf(5) returns 1.
                // Count and the indexer each go through the collection's load and prune step.
                if (comparer.Equals(persistentObject.Value, item))
                    return i;
            }
            // -1 means no wrapper holds an equal value, including when the collection is empty.
            return -1;
        }
    }

    /// <summary>
    /// Same storage, conversion and search behavior as PersistentObject&lt;T&gt;, without the
    /// StringValue property carrying the TitleProperty and EvalName attributes.
    /// </summary>
    public class PersistentObjectNoEvalName<T> : Persistent
    {
        private T _value;
        public PersistentObjectNoEvalName() : base()
        {
        }

        public PersistentObjectNoEvalName(Persistent owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Construct and initialize a persistent object with some value.
        /// </summary>
        /// <param name="owner">Owner of object.</param>
        /// <param name="value">Initial value.</param>
        public PersistentObjectNoEvalName(Persistent owner, T value)
            : base(owner)
        {
            _value = value;
        }

        /// <summary>
        /// This is the way to cause FieldInfo to be preserved by the linker.
        /// </summary>
        /// <param name="fi">FieldInfo that is needed.</param>
        /// <returns>Value of the field.</returns>
        public object GetFieldValue(FieldInfo fi)
        {
            try
            {
                return fi.GetValue(this);
            }
            catch (FieldAccessException ex)
            {
                throw new Exception(GetFieldValueErrorString + " " + ex.Message + ".");
            }
        }

        public void SetFieldValue(FieldInfo fi, object value)
        {
            fi.SetValue(this, value);
        }

        public T Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public override string ToString()
        {
            // Formats the value directly instead of through a StringValue property; a null
            // reference value throws NullReferenceException.
            return _value.ToString();
        }

        public static implicit operator T(PersistentObjectNoEvalName<T> po)
        {
            return po == null ? default(T) : po.Value;
        }

        public static bool Contains(ReferenceCollection<PersistentObjectNoEvalName<T>> collection, T item)
        {
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            foreach (PersistentObjectNoEvalName<T> persistentObject in collection)
            {
                if (comparer.Equals(persistentObject.Value, item))
                    return true;
            }
            return false;
        }
        public static int IndexOf(ReferenceCollection<PersistentObjectNoEvalName<T>> collection, T item)
        {
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < collection.Count; i++)
            {
                PersistentObjectNoEvalName<T> persistentObject = collection[i];
                if (comparer.Equals(persistentObject.Value, item))
                    return i;
            }
            return -1;
        }
    }
}
