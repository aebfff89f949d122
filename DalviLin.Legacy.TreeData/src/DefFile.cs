/*
 * Reads a tree-structured definition database and turns its leaves into record and field
 * definitions. The DefFile constructor scans the top-level leaves and wraps each leaf of record
 * type 100 in a RecordDef, which in turn builds a FieldDef for each qualifying child. FieldDef
 * reads its name and type from its own leaf, then walks that leaf's children to collect option
 * lists, a typed default value and flags. All of this work happens in the constructors, so the
 * definitions reflect the file as it was when it was opened.
 */
using System;
using System.Collections;

namespace DalviLin.Legacy.TreeData
{
	public class DefFile : TreeDB
	{
		/// <summary>
		/// Filled once by the constructor, in the same order as the matching top-level leaves; the
		/// RecordDefs property hands out this same list.
		/// </summary>
		internal readonly ArrayList _recordDefs = new ArrayList();

		/// <summary>
		/// Passes TreeLeaves and DefLeaf to the base so the leaves it loads are DefLeaf instances,
		/// which the foreach below casts to.
		/// </summary>
		public DefFile(string filename, bool writable)
			: base(filename, writable, typeof(TreeLeaves), typeof(DefLeaf))
		{
			// Only top-level leaves are examined; a record-type-100 leaf nested under another leaf
			// does not become a RecordDef.
			foreach (DefLeaf leaf in this.Items)
			{
				if (leaf.LeafInfo._recType == 100)
					_recordDefs.Add(new RecordDef(leaf));
			}
		}

		public ArrayList RecordDefs
		{
			get { return _recordDefs; }
		}
	}

    /// <summary>
    /// One field of a record definition, with every value read from its leaf and child leaves at
    /// construction and exposed read-only afterwards.
    /// </summary>
    public class FieldDef
    {
        internal readonly DefLeaf _leaf;
		internal readonly string _name;
        internal readonly FieldTypes _fieldType;
        internal readonly string[] _stringValues;
        internal readonly bool _booleanDefault = false;
        /// <summary>
        /// If there is no Default child for a date or time field, the default is the clock time
        /// when this FieldDef was built, not a fixed value.
        /// </summary>
        internal readonly DateTime _dateTimeDefault = DateTime.Now;
        internal readonly int _integerDefault = 0;
        internal readonly double _realDefault = 0D;
        internal readonly string _stringDefault = String.Empty;
        internal readonly bool _isEvalPathField = false;
        internal readonly bool _isCommonField = false;
        internal readonly string _referrent = String.Empty;

        internal FieldDef(DefLeaf aLeaf)
        {
		    _leaf = aLeaf;
		    _name = _leaf.StringData;
		    // The leaf's record type doubles as the field type; RecordDef only creates a FieldDef
		    // when this number is a defined FieldTypes value.
		    _fieldType = (FieldTypes)_leaf.LeafInfo._recType;
			// Starts as an empty array rather than null, so StringValues can be iterated even when
			// no ComboList child exists.
			_stringValues = new string[0];
            // Children are applied in order, so if two children of the same kind appear, the later
            // one wins; child types not matched below are ignored.
            foreach( DefLeaf leaf in _leaf.Items)
            {
				string csv;
                switch ((DefRecordTypes)leaf.LeafInfo._recType)
                {
                    case DefRecordTypes.ComboList:
						csv = leaf.StringData;
						// The child's text is split as comma-separated values; for example a child
						// holding "Red,Green" would give two entries.
						_stringValues 
							= GlobalCommon.Text.StringUtils.ConvertCSVToStringArray(csv);
                        break;
                    // How a Default child is read depends on the field type already taken from the
                    // parent leaf, not on the child's own record type.
                    case DefRecordTypes.Default:
                        switch (_fieldType)
                        {
                            case FieldTypes.Blob:
                            case FieldTypes.Image:
                            case FieldTypes.Reference:
                            case FieldTypes.WideString:
                            case FieldTypes.BidiReference:
                                // These field types keep no default, so a Default child for them
                                // is skipped.
                                break;
                            case FieldTypes.Boolean:
                                _booleanDefault = leaf.BoolData;
                                break;
                            case FieldTypes.Date:
                            case FieldTypes.DateTime:
                            case FieldTypes.Time:
                                // ReSharper disable once RedundantCast
                                double value = (double)leaf.DoubleData;
                                _dateTimeDefault
                                    = ValroDex.Compatibility.Delphi.ConvertDelphiDateTime(value);
                                break;
                            case FieldTypes.Enumerated:
                            case FieldTypes.ImageIndex:
                            case FieldTypes.Integer:
                                // Enumerated and ImageIndex fields share the integer default.
                                _integerDefault = leaf.IntData;
                                break;
                            case FieldTypes.Real:
                                _realDefault = leaf.DoubleData;
                                break;
                            case FieldTypes.String:
                                _stringDefault = leaf.StringData;
                                break;
                        }
                        break;
                    case DefRecordTypes.EvalPathField:
                        _isEvalPathField = leaf.BoolData;
                        break;
                    case DefRecordTypes.CommonField:
                        _isCommonField = leaf.BoolData;
                        break;
                    case DefRecordTypes.ReferentDB:
                        _referrent = leaf.StringData;
                        break;
                }
            }
        }

        public string Name
        {
			get { return _name; }
        }
        public FieldTypes FieldType
        {
            get { return _fieldType; }
        }
        public string[] StringValues
        {
            get { return _stringValues; }
        }
        public bool BooleanDefault
        {
            get { return _booleanDefault; }
        }
        public DateTime DateTimeDefault
        {
            get { return _dateTimeDefault; }
        }
        public int IntegerDefault
        {
            get { return _integerDefault; }
        }
        public double RealDefault
        {
            get { return _realDefault; }
        }
        public string StringDefault
        {
            get { return _stringDefault; }
        }
        public bool IsEvalPathField
        {
            get { return _isEvalPathField; }
        }
        public bool IsCommonField
        {
            get { return _isCommonField; }
        }
        public string Referrent
        {
           get { return _referrent; }
        }
    }
}
