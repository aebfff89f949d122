/*
 * Holds one node of a tree database as an in-memory byte buffer with a reader and a writer on it,
 * plus its child collection. One constructor loads an existing leaf from its file address, and the
 * other creates a new empty leaf, gives it a fresh id and attaches it to a parent or to the
 * database's top level. Delete detaches a leaf from its owner, and Update writes the buffer back
 * through the database when it has been modified. TreeLeavesEnumerator steps through a TreeLeaves
 * collection by index.
 */
using System;
using System.IO;
using System.Reflection;
using GlobalCommon.i18n.Text;

namespace DalviLin.Legacy.TreeData
{
    public class TreeLeaf
    {
		internal readonly TreeDB _dbInstance = null;
		protected bool _modified = false;
		internal readonly LeafInfo _leafInfo = null;
		protected BinaryReader _reader = null;
		protected BinaryWriter _writer = null;
        protected MemoryStream _data = null;
        internal readonly TreeLeaves _leaves;
		internal TreeLeaf _parent = null;
		internal bool _deleted = false;


        public TreeLeaf(TreeDB db, LeafInfo leafInfo)
        {
			ConstructorInfo cInfo
				= db.LeavesType.GetConstructor(
					new Type[] { typeof(object) }
				);
			// The child collection is built by reflection from the database's LeavesType, which
			// must have a public constructor taking one object; it receives this leaf.
			_leaves
				= (TreeLeaves) cInfo.Invoke(new object[] { this });
			_dbInstance = db;
			_leafInfo = leafInfo;
			_data = new MemoryStream();
			byte[] buf
				= db.ReadBytes(
					_leafInfo._fileAddr, 
					_leafInfo._initialSize
				);
			// After the write the stream position sits at the end of the data; readers must
			// reposition before reading, as TypedDataLeaf does.
			_data.Write(buf, 0, buf.Length);
			_reader = new BinaryReader( _data );
			_writer = new BinaryWriter( _data );
        }


        public TreeLeaf(TreeDB db, int recType, TreeLeaf parentLeaf)
        {
			ConstructorInfo cInfo
				= db.LeavesType.GetConstructor(
					new Type[] { typeof(object) }
				);
			_leaves
				= (TreeLeaves) cInfo.Invoke(new object[] { this });
			_dbInstance = db;
			// A new leaf has no file address (-1) and a stored size of 0, so its first Update
			// writes it as a new record.
			_leafInfo = new LeafInfo(-1, -1, recType, -1, 0, -1);
			_data = new MemoryStream();
			_reader = new BinaryReader( _data );
			_writer = new BinaryWriter( _data );
			_modified = true;
			_leafInfo._id = db.NextId();
			// With a parent, the leaf's level becomes the parent's level plus one; without one, it
			// is added to the database's top-level items and its level stays -1.
			if (parentLeaf != null)
				parentLeaf.AddLeaf(this);
			else
				db.Items.Add(this);
        }


		public bool Deleted
		{
			get { return _deleted; }
		}
		public LeafInfo LeafInfo
		{
			get { return _leafInfo; }
		}
		public int ID
		{
			get { return _leafInfo._id; }
		}
		public void SetModified()
		{
			_modified = true;
		}
		void AddLeaf(TreeLeaf leaf)
		{
			leaf.LeafInfo._level = this.LeafInfo._level + 1;
			_leaves.Add(leaf);
		}
		/// <summary>
		/// Marks the leaf deleted and removes it from its parent's children or, when it has no
		/// parent, from the database's top-level list.
		/// </summary>
		public void Delete()
		{
			_deleted = true;
			if (_parent != null)
				_parent.DeleteLeaf(this);
			else
				_dbInstance.Items.Leaves.Remove(this);
		}
		void DeleteLeaf(TreeLeaf leaf)
		{
			if (_leaves.Leaves.Contains(leaf))
			{
				leaf._deleted = true;
				_leaves.Leaves.Remove(leaf);
			}
		}

		internal virtual bool Update()
		{
			bool isUpdated = false;
			// A deleted leaf counts as updated but writes nothing here.
			if (_deleted)
			{
				isUpdated = true;
			}
			if (_modified)
			{
				// Example: a leaf loaded with 40 bytes that now holds 52 gets its file address
				// reset to -1; if it holds 40 or fewer, the old address is handed to WriteBytes.
				if (_data.Length > this.LeafInfo._initialSize)
				{
					// We can't do an in-place overwrite (update), despite the 
					// _modified flag, since there's no room to fit the expanded data; 
					//  so we'll write it out as a brand new record (essentially a delete + insert)
					_leafInfo._fileAddr = -1;
				}
				//else try the "overwrite" approach and see if it works...
				byte[] buf = _data.ToArray();
				_dbInstance.WriteBytes(
					buf, 
					buf.Length,
					ref this.LeafInfo._fileAddr
				);
				// Records the written size, so a later growth check compares against the most
				// recently stored length.
				this.LeafInfo._initialSize = buf.Length;
				isUpdated = true;
			}
			return isUpdated;
		}

		public TreeLeaf Parent
		{
			get { return _parent; }
		}
		public TreeLeaves Items
		{
			get { return _leaves; }
		}
    }


	public class TreeLeavesEnumerator : System.Collections.IEnumerator
	{
		internal readonly TreeLeaves _leaves;
		/// <summary>
		/// Starts before the first item, so MoveNext must be called before Current.
		/// </summary>
		internal int index = -1;

		public TreeLeavesEnumerator(TreeLeaves treeLeaves)
		{
			_leaves = treeLeaves;
		}

		public void Reset()
		{
			index = -1;
		}

		public object Current
		{
			get 
			{
				if (index > -1 && _leaves.Count > index)
					return _leaves[index];
				else
					throw new InvalidOperationException();
			}
		}

		public bool MoveNext()
		{
			// For two items: the first MoveNext moves to index 0 and returns true, the second
			// moves to 1 and returns true, and the third moves to 2 and returns false.
			index++;
			if(index < _leaves.Count)
				return true;
			else
				return false;
		}
	}
}
