/*
 * Exposes a leaf's data buffer as one string, bool, double or int value: each getter rewinds the
 * buffer and reads from its start, and each setter empties it, writes the new value and calls
 * SetModified so the change is recorded.
 */
using System;


namespace DalviLin.Legacy.TreeData {
	public class DefLeaf : TreeLeaf	{
		public DefLeaf(TreeDB db, LeafInfo leafInfo) : base(db, leafInfo) {}
        
		public string StringData {
			get {
				_data.Position = 0;
				char[] tempChars = _reader.ReadChars(Convert.ToInt32(_data.Length));
				System.Text.StringBuilder tempBuilder = new System.Text.StringBuilder();

				tempBuilder.Append(tempChars);
				return tempBuilder.ToString();
			}

            set
            {
				// Truncating to zero drops any longer earlier value, so the buffer ends up holding
				// only the new one.
				_data.SetLength(0);
				_writer.Write(value.ToCharArray());
				SetModified();
			}
		}

		public bool BoolData {
			get
            {
				_data.Position = 0;
				return _reader.ReadBoolean();
			}

            set
            {
				_data.SetLength(0);
				_writer.Write(value);
				SetModified();
			}
		}

		public double DoubleData	{
			get
            {
				_data.Position = 0;
				return _reader.ReadDouble();
			}

            set
            {
				_data.SetLength(0);
				_writer.Write(value);
				SetModified();
			}
		}

		public int IntData {
			get
            {
				_data.Position = 0;
				return _reader.ReadInt32();
			}

            set
            {
				_data.SetLength(0);
				_writer.Write(value);
				SetModified();
			}
		}
	}
}
