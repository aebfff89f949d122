/*
 * Caches open tree databases by file name, treating names that differ only in letter case as the
 * same, so callers share one TreeDB instance per file. Two separate lazily created shared
 * instances are offered, and the three AttachTreeDB overloads either reuse, replace or add cache
 * entries while holding a lock on the set. Dispose disposes every cached database and empties the
 * cache.
 */
using System;
using System.Collections;
using System.Reflection;

namespace DalviLin.Legacy.TreeData
{
	public class TreeDataSet : IDisposable
	{
		/// <summary>
		/// Keys are upper-cased file names, so "a.db" and "A.DB" map to the same entry.
		/// </summary>
		internal readonly Hashtable _treeDBs = new Hashtable();

		public TreeDataSet()
		{ }


		//
		// Singleton implementations

		internal static TreeDataSet _defaultDataSet = null;
		/// <summary>
		/// Creates its instance on first use, kept separately from the one behind DefaultDataSet,
		/// so the two properties can return different sets.
		/// </summary>
		public static TreeDataSet Default
		{
			get
			{
				lock (typeof(TreeDataSet))
				{
					if (_defaultDataSet == null)
						_defaultDataSet = new TreeDataSet();
				}
				return _defaultDataSet;
			}
		}

		internal static TreeDataSet _theDataSet;
		public static TreeDataSet DefaultDataSet
		{
			get
			{
				lock (typeof(TreeDataSet))
				{
					if (_theDataSet == null)
						_theDataSet = new TreeDataSet();
				}
				return _theDataSet;
			}
			// Replaces the shared instance; assigning null causes a new empty set to be created on
			// the next read.
			set { _theDataSet = value; }
		}


		public void Dispose()
		{
			foreach (TreeDB db in _treeDBs.Values)
			{
				db.Dispose();
			}
			_treeDBs.Clear();
		}


		public TreeDB AttachTreeDB(string filename, bool writable)
		{
			TreeDB db;

			lock (this)
			{
				// A cached database is returned as it is, even if it was opened with a different
				// writable flag than this call asks for.
				if (_treeDBs.ContainsKey(filename.ToUpper()))
					db = (TreeDB)_treeDBs[filename.ToUpper()];
				else
				{
					db = new TreeDB(filename, writable);
					_treeDBs.Add(filename.ToUpper(), db);
				}
			}

			return db;
		}


		public TreeDB AttachTreeDB(string filename, Type treeDBType)
		{
            TreeDB db = null;

			lock (this)
			{
				if (_treeDBs.ContainsKey(filename.ToUpper()))
				{
					db = (TreeDB)_treeDBs[filename.ToUpper()];
					// A cached database of a different type is dropped from the cache and reopened
					// below with the requested type.
					if (db.GetType() != treeDBType)
					{
						_treeDBs.Remove(filename.ToUpper());
						db = null;
					}
				}

				if (db == null)
				{
					// Requires a public (string filename, bool writable) constructor; the database
					// is opened read-only on the file name.
					ConstructorInfo ci = treeDBType.GetConstructor(new Type[] { typeof(string), typeof(bool) });
                    // Throws if the type has no public (string, bool) constructor, because
                    // GetConstructor then returns null.
                    db = (TreeDB) ci.Invoke(new object[] { filename, false });
					_treeDBs.Add(filename.ToUpper(), db);
				}
			}

			return db;
		}


        public TreeDB AttachTreeDB(TreeDB dbInstance)
		{
			TreeDB retDB = null;
			lock (this)
			{
				string filename = dbInstance.Filename;
				// Any database already cached under this file name is replaced by the given
				// instance.
				if (_treeDBs.ContainsKey(filename.ToUpper()))
				{
					_treeDBs.Remove(filename.ToUpper());
				}

			    retDB = dbInstance;
				_treeDBs.Add(filename.ToUpper(), retDB);
			}
			return retDB;
		}
    }
}
