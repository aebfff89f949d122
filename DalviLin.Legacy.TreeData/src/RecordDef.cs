/*
 * Wraps one record-definition leaf, taking its name from the leaf text and building a FieldDef for
 * each child leaf whose record type is a defined FieldTypes value.
 */
using System;
using System.Collections;

namespace DalviLin.Legacy.TreeData
{
	public class RecordDef
	{
		internal readonly DefLeaf _leaf;
		internal readonly string _name;
		internal readonly ArrayList _fields = new ArrayList();

		internal RecordDef(DefLeaf aLeaf)
		{
			_leaf = aLeaf;
			_name = _leaf.StringData;
			foreach (DefLeaf leaf in _leaf.Items)
			{
				// Children with other record types, such as option or flag records, are skipped
				// here and never become fields.
				if (Enum.IsDefined(typeof(FieldTypes), leaf.LeafInfo._recType))
					_fields.Add(new FieldDef(leaf));
			}
		}

		public DefLeaf Leaf
		{
			get { return _leaf; }
		}

		public string Name
		{
			get { return _name; }
		}

		public ArrayList Fields
		{
			get { return _fields; }
		}
	}
}
