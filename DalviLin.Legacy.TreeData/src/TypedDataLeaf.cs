/*
 * Extends TreeLeaf so a leaf's bytes can be read into and written from a typed record object.
 * GetDataRecord creates the record on first use, loads it from the leaf's bytes and then empties
 * the byte buffer, after which the record owns the content. Update lets the record write itself
 * back into the buffer and then uses the base write-back.
 */
using System;
using System.Reflection;
using GlobalCommon.i18n.Text;

namespace DalviLin.Legacy.TreeData 
{
    public class TypedDataLeaf : TreeLeaf
    {
        internal TypedDataRecord _record = null;

        public TypedDataLeaf(TreeDB db, LeafInfo leafInfo) 
            : base(db, leafInfo)
        { }

        public TypedDataLeaf(TreeDB db, int recType, TreeLeaf parentLeaf) 
            : base(db, recType, parentLeaf)
        { }

        protected TypedDataRecord GetDataRecord(
            Type objectType,
            int recType)
        {
            // A leaf whose record type does not match the requested one is treated as corrupt data
            // and throws.
            if (this.LeafInfo._recType == recType)
            {
                if (_record == null)
                {
                    // The record type must have a public parameterless constructor.
                    ConstructorInfo cInfo
                        = objectType.GetConstructor(new Type[0] { });
                    _record = (TypedDataRecord)cInfo.Invoke(new object[0] { });
                    if (_reader != null && _data.Length > 0)
                    {
                        // Rewinds first, because the base constructor leaves the stream positioned
                        // at the end of the loaded bytes.
                        _reader.BaseStream.Position = 0;
                        _record.Load(_reader);
                    }
                    // Emptying the buffer also moves its position back to 0, so the record's next
                    // write in Update starts at the beginning.
                    _data.SetLength(0);
                }
				return _record;
            }
			else
				throw new Exception(Strings.DataCorruptionException);
        }

        internal override bool Update()
        {
            // Leaves whose record was never created through GetDataRecord return false here
            // without calling the base Update.
            if (_record != null)
            {
                if (_record.Update(_writer))
                {
					// Setting the modified flag before calling the base makes it write the bytes
					// the record has just produced.
					_modified = true;
                    return base.Update();
                }
                else
                    return false;
            }
            else
                return false;
        }
    }
}
