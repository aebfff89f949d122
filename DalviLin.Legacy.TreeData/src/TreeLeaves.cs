using System;
using System.Collections;

namespace DalviLin.Legacy.TreeData
{
	/// <summary>
	/// Contains a list of objects in the tree data structure.  Just as the
	/// TreeDB class is a wrapper around the database file, the TreeLeaves
	/// class encapsulates a group of collection of objects in that structure.
	/// </summary>
	public class TreeLeaves : IEnumerable
	{
		/// <summary>
		/// This value should be constant.
		/// </summary>
		internal readonly object Owner;
		/// <summary>
		/// Holds only TreeLeaf objects, the direct children of Owner.
		/// </summary>
		internal ArrayList Leaves = new ArrayList();
		#region IEnumerable Members
		/// <summary>
		/// TreeDB builds its root collection through reflection, so this public constructor taking
		/// one object must stay.
		/// </summary>
		public TreeLeaves(object aOwner)
		{
			this.Owner = aOwner;
		}
		/// <summary>
		/// Allow indexing of the collection ala Items[0]
		/// </summary>
		public TreeLeaf this[int index]
		{
			// Throws ArgumentOutOfRangeException for an index outside 0 to Count - 1.
			get { return (TreeLeaf)this.Leaves[index]; }
		}
		/// <summary>
		/// Item count of leaves held within this object (doesn't get children).
		/// </summary>
		public int Count
		{
			get { return this.Leaves.Count; }
		}

		/// <summary>
		/// Add a leaf object to this collection.
		/// </summary>
		/// <param name="leaf">Object to be added to collection.</param>
		public void Add(TreeLeaf leaf)
		{
			this.Leaves.Add(leaf);
            // _parent is set only when Owner is a TreeLeaf, so top-level leaves keep a null
            // parent. Duplicates are not checked, and a leaf added twice appears twice.
            if (Owner != null && Owner is TreeLeaf)
                leaf._parent = (TreeLeaf)Owner;
		}
		/// <summary>
		/// Create an enumerator for this collection so it supports traversaing
		/// with foreach.
		/// </summary>
		/// <returns>Returns an instance of a class that implements IEnumerator
		/// on this class.</returns>
		public IEnumerator GetEnumerator()
		{
			return new TreeLeavesEnumerator(this);
		}

		#endregion
	}
}
