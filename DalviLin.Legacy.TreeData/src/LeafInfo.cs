/*
 * Holds the position and identity data for one leaf: tree level, id, record type, source id,
 * stored byte size and file address, each defaulting to -1 or 0.
 */
namespace DalviLin.Legacy.TreeData
{
	public class LeafInfo
	{
		public int _level = -1;
		public int _id = -1;
		public int _recType = -1;
		/// <summary>
		/// These are public fields so callers can change them in place; TreeLeaf.Update passes
		/// _fileAddr by reference to WriteBytes.
		/// </summary>
		public int _sourceId = -1;
		public int _initialSize = 0;
		public long _fileAddr = -1;

		public LeafInfo(int level, int id, int recType, int sourceId,
							int initialSize, long fileAddr)
		{
			_level = level;
			_id = id;
			_recType = recType;
			_sourceId = sourceId;
			_initialSize = initialSize;
			_fileAddr = fileAddr;
		}
	}
}
