using System;
using System.IO;
using System.Reflection;
using ValroDex.IO;

namespace DalviLin.Legacy.TreeData
{
	/// <summary>
	/// The TreeDB class encapsulates a database consisting of a database file
	/// and an accompanying Key file that index into the database structure.
	/// </summary>
	public class TreeDB : IDisposable
	{
		/// <summary>
		/// Ctor that takes a filename (with any file extension) 
		/// and a writable flag that determines whether or not the
		/// database file can be changed and re-saved.
		/// </summary>
		/// <param name="filename">A filename with or without extension.</param>
		/// <param name="writable">A flag that determines whether the files
		/// can be overwritten when they are disposed of, or not.</param>
		public TreeDB(string filename, bool writable)
			: this(filename, writable, typeof(TreeLeaves), typeof(TreeLeaf))
		{}
		/// <summary>
		/// Marks a small database. When set, the compression level read
		/// from the header is forced to -1.
		/// </summary>
		internal readonly bool FixedSlots = false;

		/// <summary>
		/// Controls whether newly created leaves use low (&lt; 0) or high
		/// (&gt; 0) ID values when no ID is explicitely specified.
		/// </summary>
		internal bool HighIdsEnabled = false;

		/// <summary>
		/// Stores the full path and filename of the .dat file (database file).
		/// </summary>
		internal readonly string Filename2;

		/// <summary>
		/// Flag that determines whether the files can be written back.
		/// </summary>
		internal readonly bool Writable;

		/// <summary>
		/// Stores a reference to a TreeLeaf object. TreeLeaf objects are
		/// created off of LeafInfo structures as their children.
		/// </summary>
		internal Type LeafType = typeof(TreeLeaf);

		/// <summary>
		/// Stores a reference to a TreeLeaves object. TreeLeaves objects
		/// are used to hold collections of TreeLeaf objects.
		/// </summary>
		internal Type LeavesType = typeof(TreeLeaf);

		/// <summary>
		/// Stores info such as Max and Lowest IDs, compression level and
		/// user-available-comment-memo-field.
		/// </summary>
		private Header _header = new Header();

		/// <summary>
		/// A handle to the db file that contains the data
		/// </summary>
		internal Stream DataStream = null;		// database file

		/// <summary>
		/// A handle to the key file that indexes into the DataStream file
		/// </summary>
		internal Stream IndexStream = null;	// key (index) file

		/// <summary>
		/// Stores the current list of items as a TreeLeaves object.
		/// </summary>
		internal TreeLeaves Root = null;

		/// <summary>
		/// Flag that indicates when this tree has been disposed.
		/// </summary>
		internal bool Disposed = false;
		/// <summary>
		/// Wraps the database in a treedb object and validates that the
		/// database has all of the necessary pieces.
		/// </summary>
		public TreeDB(string filename, bool writable, Type leavesType, Type leafType)
		{
			this.Writable = writable;
			LeavesType = leavesType;
			LeafType = leafType;

			string path;
			// handle full and partial paths for easier use.
			if (Path.IsPathRooted(filename))
				path = filename;
			else
				path = Path.Combine(Paths.TempPath, filename);

			// attempt to guarantee that we have both a data file and a 
			// key file.  If we have the data file, get the key file.  If
			// we have the key file, get the data file.  If we have neither,
			// I suppose we'll get a file-not-found eventually.
			if (String.Compare(Path.GetExtension(path), ".dat") == 0 ||
				String.Compare(Path.GetExtension(path), ".DAT") == 0)
				Filename2 = Path.ChangeExtension(path, ".dat");
			else
				Filename2 = Path.ChangeExtension(path, ".dat");


			// remove read-only attributes if need be.
			string keyExt;
			if(Path.GetExtension(Filename2) == ".dat")
				keyExt = ".key";
			else
				keyExt = ".KEY";

			// The read-only attribute has to be cleared before the files are opened for ReadWrite,
			// or opening them throws.
			if (writable)
			{
				removeReadOnlyAttribute(Filename2);	// remove read-only attr if req
				removeReadOnlyAttribute(Path.ChangeExtension(Filename2, keyExt));
			}

			// A read-only database needs both files to exist. A writable one creates any missing
			// file empty, and an empty index gives an empty tree.
			FileMode mode = FileMode.Open;
			FileAccess access = FileAccess.Read;
			FileShare share = FileShare.Read;
			if (writable)
			{
				mode = FileMode.OpenOrCreate;
				access = FileAccess.ReadWrite;
				share = FileShare.ReadWrite;
			}

			// create the actual filestreams.
			DataStream = new FileStream(Filename2, mode, access, share);
			IndexStream = new FileStream(Path.ChangeExtension(Filename2, keyExt), mode, access, share);

			// parse the filestreams.
			createTree();

            // Saves pending changes when the process exits without an explicit Dispose. The
            // subscription keeps this object reachable until then.
            AppDomain.CurrentDomain.ProcessExit += new EventHandler(onApplicationExiting);
		}

        private void onApplicationExiting(object sender, EventArgs args)
        {
            this.Dispose(true);
        }

		/// <summary>
		/// The collection of pseudo-files (leaves) that are stored in the
		/// tree in the DataStream file.
		/// </summary>
		public TreeLeaves Items
		{
			get { return this.Root; }
		}

		/// <summary>
		/// Get the file name of the underlying database file.
		/// </summary>
		public string Filename
		{
			get { return this.Filename2; }
		}

		/// <summary>
		/// Get/Set a flag that determines whether or not the tree uses
		/// high or low IDs when an ID isn't explicitly specified.
		/// </summary>
		public bool UseHighIds
		{
			get { return this.HighIdsEnabled; }
			set { this.HighIdsEnabled = value; }
		}

		private static void removeReadOnlyAttribute(string filename)
		{
			if(File.Exists(filename))
			{
				// The ReadOnly bit is known to be set here, so the XOR clears only that bit and
				// leaves the other attributes as they were.
				if( ((int)File.GetAttributes(filename) & (int)FileAttributes.ReadOnly) > 0)
					File.SetAttributes(filename, File.GetAttributes(filename) ^ FileAttributes.ReadOnly);
			}
		}

		#region Private Methods
		/// <summary>
		/// Reads the key and database files to create the 
		/// tree data structures.
		/// </summary>
		private void createTree()
		{
			// create the Items collection.
			Type t = LeavesType;
			// LeavesType must have a public constructor taking one object. The owner passed is
			// this TreeDB, so top-level leaves get no parent.
			ConstructorInfo info = t.GetConstructor(new Type[]{typeof(object)});
			this.Root = (TreeLeaves)info.Invoke(new object[]{this});

            // key is used only for Length and Position. All reads go through reader on
            // IndexStream, so the loop test tracks the reader's position.
            BufferedStream key = new BufferedStream(IndexStream);
			BinaryReader reader = new BinaryReader(IndexStream);
            
			// When the index file is empty, no header is read and _header keeps its defaults.
			if (key.Length > 0)
			{
				// This file has data in it.  Read the key file.
				/*
				 * Key file is arranged thus:
				 * header
				 * -- version, 4 byte int
				 * -- lowest used id, 4 byte int
				 * -- highest used id, 4 byte int (version 3 and up)
				 * -- compression level, 4 byte int (version 1 and up)
				 * -- memo field length, 1 byte, followed by that many
				 *    chars of memo data (version 1 and up)
				 * -- a flag that must be false (version 4 and up)
				 * 
				 * A key entry is arranged thus:
				 * -- level, integer, 4 bytes.
				 * -- id, integer, 4 bytes.
				 * -- recordtype, integer, 4 bytes.
				 * -- datastart, integer, 4 bytes.  The point in the .dat
				 *    file that corresponds to the start of the
				 *    pseudo-file represented by this entry.
				 * -- initialsize, integer, 4 bytes.  The size of the 
				 *    pseudo-file represented by this entry.
				 * -- sourceid, integer, 4 bytes (version 2 and up).  The
				 *    id of the parent record.  0 if no parent.
				 **/

				_header = new Header();
				_header.Version = reader.ReadInt32();
				_header.LowIdCounter = reader.ReadInt32();
				if (_header.Version >= 3)
				{
					_header.HighIdCounter = reader.ReadInt32();
					// A stored zero means no high id has been reserved yet, so the first high id
					// handed out is Int32.MaxValue - 1.
					if(_header.HighIdCounter == 0)
						_header.HighIdCounter = Int32.MaxValue;
				}
				if (_header.Version >= 1)
				{
					_header.Options = reader.ReadInt32();
					if (FixedSlots)	// if this is a very small database, compression level should be -1
						_header.Options = -1;
					// The label length is one byte, so a label holds at most 255 chars.
					Byte memoFieldLength = reader.ReadByte();
					if (memoFieldLength > 0)
						_header.Label = new string(reader.ReadChars(memoFieldLength));
				}
				if (_header.Version >= 4)
				{
					bool unknown = reader.ReadBoolean();
					// A true flag is rejected; write() always stores false here.
					if(unknown)
						throw new Exception("Bad Database Correspondence File - Bad Unknown Bool");
				}

				// start reading in leaves.
				TreeLeaf lastItem = null;
				while (key.Position < key.Length)
				{
					int itemLevel = reader.ReadInt32();
					int itemId = reader.ReadInt32();
					int itemRecType = reader.ReadInt32();
					int itemFilePos = reader.ReadInt32();
					int itemInitialSize = reader.ReadInt32();
					// Entries are 20 bytes before version 2 and 24 bytes from then on. A cut-off
					// last entry throws EndOfStreamException.
					int itemSourceID = (_header.Version >= 2)?reader.ReadInt32():0;

					// we've read in the basic information about the leaf, now
					// create a leaf object to represent it.
					Type ct = LeafType;
					// LeafType must have a public constructor taking (TreeDB, LeafInfo), or ci is
					// null and the Invoke fails.
					ConstructorInfo ci = ct.GetConstructor(new Type[]{typeof(TreeDB), typeof(LeafInfo)});
					TreeLeaf item = (TreeLeaf)ci.Invoke(new object[]
							{this,new LeafInfo(itemLevel, itemId, itemRecType, itemSourceID,itemInitialSize,itemFilePos)});

					// stick it in the tree
					if (lastItem == null)
						this.Items.Add(item);
					else
					{
						//	same level, parent's parent's child.
						if (lastItem.LeafInfo._level == itemLevel)
						{
							if (lastItem.Parent != null)
								lastItem.Parent.Items.Add(item);
							else
								this.Items.Add(item);
						}
							// same level, parent's child
						else if (lastItem.LeafInfo._level == itemLevel - 1)
							lastItem.Items.Add(item);
							// less deep, work back til you find the depth.
							// Parent's parent's... child.
						else if (lastItem.LeafInfo._level > itemLevel)
						{
							// Climb past every ancestor at or below the new level. Example: if the
							// last item is at level 3 and the new one at level 1, the new one goes
							// under the level-0 ancestor, or under the root if there is none.
							TreeLeaf temp = lastItem.Parent;
							while (temp != null && temp.LeafInfo._level >= itemLevel)
								temp = temp.Parent;
							if (temp != null)
								temp.Items.Add(item);
							else
								this.Items.Add(item);
						}
					}
					// Entries are stored depth first, and each entry's parent follows from its
					// level compared with the previous entry's. Example: levels 0,1,1,0 give A, B
					// and C under A, then D at top level. An entry more than one level deeper than
					// the last is attached nowhere but still becomes lastItem.
					lastItem = item;
				}
			}
		}

		/// <summary>
		/// Counts the number of nodes in the leaves collection
		/// </summary>
		/// <param name="leaves"></param> - leaf collection to count
		/// <returns></returns> - count of members.
		private static int countLeaves(TreeLeaves leaves)
		{
			// Deleted leaves are counted too, so the total can be higher than the number of
			// entries written.
			int cnt = leaves.Count;

			foreach(TreeLeaf leaf in leaves.Leaves)
				cnt += countLeaves(leaf.Items);

			return cnt;
		}

		/// <summary>
		/// Writes the key data for a leaf and its children.
		/// </summary>
		/// <param name="bw"></param> - stream to write data onto.
		/// <param name="leaf"></param> - leaf to write.
		private static void writeLeaf(BinaryWriter bw, TreeLeaf leaf)
		{
			// write out any leaves that haven't been deleted.
			if(!leaf.Deleted)
			{
				bw.Write(leaf.LeafInfo._level);
				bw.Write(leaf.LeafInfo._id);
				bw.Write(leaf.LeafInfo._recType);
				// Throws OverflowException if an address is past Int32.MaxValue, since the key
				// file holds 4-byte addresses.
				bw.Write(Convert.ToInt32(leaf.LeafInfo._fileAddr));
				bw.Write(leaf.LeafInfo._initialSize);
				bw.Write(leaf.LeafInfo._sourceId);
		
				// recursive, because that's the way to write all the Nodes out.
				foreach(TreeLeaf l in leaf.Items)
					writeLeaf(bw, l);
			}
		}

		/// <summary>
		/// Updates the key file to reflect any changes made to the
		/// tree.
		/// 
		/// This key file has the same format as when created, so the
		/// only changes that should be made to the key file are:
		/// 1) New leaves added to the bottom (because this function
		/// doesn't know about the internals of the config db so it
		/// can't do anything else about it)
		/// 2) Changes to the memo field (because it could have been
		/// moved out of the viewable, savable area.
		/// 
		/// This function doesn't touch the data file.
		/// </summary>
		private void write()
		{
			if(!Writable)
				return;

			// set the stream length all semi-intelligently, then write out the file.
			// result will possibly not be the same, but should function.
			this.IndexStream.SetLength( 16 + 256 + 
				(countLeaves(this.Items) * 24 ) );
	
			this.IndexStream.Position = 0;

			BinaryWriter writer = new BinaryWriter(IndexStream);
			// Always writes the version-5 layout, so the high id, source ids and the false flag
			// are all present when the file is read again.
			writer.Write(5);	// version num
			writer.Write(_header.LowIdCounter);	// new lowest id
			writer.Write(_header.HighIdCounter);	// new highest id
			writer.Write(_header.Options);
			// Throws OverflowException if the label is longer than 255 chars. Each label char is
			// written as one byte and must be below 256.
			byte memosize = Convert.ToByte(_header.Label.Length);
			writer.Write(memosize);
			if (memosize > 0)
			{
				byte[] memoByteData = new byte[memosize];
				for(int i = 0; i < memosize; i++)
					memoByteData[i] = Convert.ToByte(_header.Label[i]);
				writer.Write(memoByteData);
			}

			bool otherData = false;
			writer.Write(otherData);

			foreach (TreeLeaf item in this.Items)
				writeLeaf(writer, item);

			// all changes have been reflected in the key file, so we
			// can be done now.
			this.IndexStream.SetLength(this.IndexStream.Position);
		}
		#endregion


		#region TreeDB Internal API

		/// <summary>
		/// Reserves a low or high Id depending on whether this database
		/// is set to use high or low IDs.  Doesn't manage unused IDs
		/// left "in the middle of the range".
		/// </summary>
		/// <returns>A new Id</returns>
		internal int NextId()
		{
			int result;
			// High ids count down from Int32.MaxValue and low ids count up. For example, a
			// LowIdCounter of 41 returns 42. The counters reach the file only through write().
			if (UseHighIds)
			{
				_header.HighIdCounter--;
				result = _header.HighIdCounter;
			}
			else
			{
				_header.LowIdCounter++;
				result = _header.LowIdCounter;
			}
			return result;
		}

		/// <summary>
		/// Retrieves a byte array of length count starting at start.
		/// </summary>
		/// <param name="start">Start byte in the stream to retrieve from</param>
		/// <param name="count">The number of bytes to retrieve</param>
		/// <returns></returns>
		internal byte[] ReadBytes(long start, int count)
		{
			// Setting Position and reading are two steps on a shared stream, so they must not
			// interleave with WriteBytes.
			lock(this)	// The DataStream stream is shared at the object.
			{
				byte[] data = new byte[count];
				this.DataStream.Position = start;
				// If the stream ends early, the rest of the array stays zero.
				this.DataStream.Read(data, 0, count);
				return data;
			}
		}

		/// <summary>
		/// Writes/Appends the bytes of data into the stream starting at the start
		/// position.  -1 indicates to use the end of the stream.
		/// </summary>
		/// <param name="data">data to write out</param>
		/// <param name="count">count of bytes to write</param>
		/// <param name="start">a reference to a int.  The int is
		/// the start position to write at, but will be changed to
		/// the actual start position that the saving engine uses
		/// before returning.</param>
		internal void WriteBytes(byte[] data, int count, ref long start)
		{
			// On a read-only database nothing is written and start is left unchanged.
			if(!Writable)
				return;
			lock(this)
			{
				// -1 appends. start is set to the real address so the caller can record where the
				// data went.
				if(start == -1)
					start = this.DataStream.Length;
				this.DataStream.Position = start;
				this.DataStream.Write(data, 0, count);
			}
		}

		/// <summary>
		/// Returns a boolean value indicating if anything in the
		/// leaves collection has changed.
		/// </summary>
		/// <param name="items">The collection to test</param>
		/// <returns>A boolean value that indicates
		/// whether leaves in the collection (or any of their
		/// children) have been modified.</returns>
		internal bool HasChanges(TreeLeaves items)
		{
			bool result = false;
			lock(this)
			{
				foreach(TreeLeaf item in items.Leaves)
				{
					bool u = item.Update();
					bool c = HasChanges(item.Items);

					// This equals result || u || c. Both calls run for every leaf, so every
					// modified leaf in the tree gets processed, not just the first one found.
					result = (result || u) ? true : c;
				}
			}
			return result;
		}

		#endregion

		
		#region IDisposable Members

		~TreeDB()
		{
			// The finalizer never saves, because other objects may already be finalized.
			Dispose(false);
		}

		/// <summary>
		/// Dispose of the tree and attempt to save it first.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Disposes of this tree.  Will attempt to apply changes if requested.
		/// No good way to signal that the save has failed (if the store is
		/// locked read-only doesn't work as well as just saying "changes failed
		/// to save").
		/// </summary>
		/// <param name="attemptSave">A boolean flag that indicates or
		/// doesn't indicate that the changes should be saved to the db file.</param>
		public void Dispose(bool attemptSave)
		{
			lock(this)
			{
				// Save failures are swallowed, and Disposed is set anyway, so later calls and the
				// exit handler do nothing. Dispose(false) marks the object disposed without
				// closing the streams.
				if (!Disposed && attemptSave)
				{
					try
					{
						// write pending changes from memory:
						// this sub checks each loaded item in the tree
						// for changes, then writes the top updated
						// version of the key file if anything has been changed.
						if (HasChanges(this.Items))
							this.write();
						// close both streams in the correct order.
						if (DataStream != null)
							DataStream.Dispose();
						DataStream = null;
						if (IndexStream != null)
							IndexStream.Dispose();
						IndexStream = null;
					}
					catch
					{
					}
				}

				Disposed = true;
				GC.SuppressFinalize(this);
			}
		}
		#endregion

		/// <summary>
		/// Internal Database Header structure.  Stores the header version,
		/// lowest and highest reserved ids, compression level, and user
		/// data from the file header.
		/// </summary>
		private class Header
		{
            /// <summary>
            /// Set only when a header is read; write() stores 5 whatever this holds.
            /// </summary>
            internal int Version = 0;
			/// <summary>
			/// The most recently reserved low id.
			/// </summary>
			internal int LowIdCounter = 0;
			/// <summary>
			/// The most recently reserved high id.
			/// </summary>
			internal int HighIdCounter = int.MaxValue;
			/// <summary>
			/// Level of Compression on the DataStream stream.
			/// </summary>
			internal int Options = 0;
			/// <summary>
			/// String value intended for use by anyone who loads the database.
			/// </summary>
			internal string Label = String.Empty;
		}
	}
}
