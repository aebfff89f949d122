/*
 * A strongly typed list of AutoRunSimulator objects built on CollectionBase, whose inner List runs
 * OnValidate on every add, insert and indexer set.
 */
using System;
using System.Collections;

namespace ValroDex.Resources
{
    public class AutoRunSimulatorCollection : CollectionBase
    {
        public AutoRunSimulatorCollection()
        { }
        public AutoRunSimulator this[int index]
        {
            get { return (AutoRunSimulator)List[index]; }
            set { List[index] = value; }
        }
        /// <summary>
        /// Returns the zero-based position the item was stored at, taken from IList.Add.
        /// </summary>
        public int Add(AutoRunSimulator value) { return (List.Add(value)); }
        public int IndexOf(AutoRunSimulator value) { return (List.IndexOf(value)); }
        public void Insert(int index, AutoRunSimulator value) { List.Insert(index, value); }
        public void Remove(AutoRunSimulator value) { List.Remove(value); }
        public bool Contains(AutoRunSimulator value) { return (List.Contains(value)); }
        /// <summary>
        /// Requires the exact type, so instances of classes derived from AutoRunSimulator are
        /// rejected, and a null value throws NullReferenceException from GetType.
        /// </summary>
        protected override void OnValidate(object value)
        {
            if(value.GetType()!= typeof(AutoRunSimulator)) throw new ArgumentException(T.U(100), T.U(6));
        }
    }
}
