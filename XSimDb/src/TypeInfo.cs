/*
 * Describes one persisted type as stored in a database file: its id, the runtime Type it maps to,
 * its base type link and its fields, keyed both by id and by name. Load reads one entry from a
 * BinaryReader, and Save writes one in the layout Load expects, with the indexed-fields flag
 * present only from version 3. Field lookup by id and the indexed-fields check both walk up the
 * base type chain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace XSimDb
{
    internal class TypeInfo
    {
        readonly private ConstructorInfo _ctor;
        private readonly int _id;
        private readonly Regex _nameRegex = new Regex( @", Version=[.\d]*, Culture=neutral, PublicKeyToken=null");
        private readonly Type _type;
        internal TypeInfo _baseTypeInfo;
        private bool? _hasIndexedFields;
        public Dictionary<int, FieldTypeInfo> FieldsById = new Dictionary<int, FieldTypeInfo>();
        public Dictionary<string, FieldTypeInfo> FieldsByName = new Dictionary<string, FieldTypeInfo>();

        public TypeInfo(int id, Type type)
        {
            _id = id;
            _type = type;
            if (_type != null)
                _ctor = _type.GetConstructor(Type.EmptyTypes);
        }

        public int Id
        {
            get { return _id; }
        }

        public bool HasIndexedFields
        {
            get
            {
                // Computed once and cached; files of version 3 or later set it directly from the
                // stored flag in Load.
                if (_hasIndexedFields == null)
                {
                    // Check all fields on this type and base types.
                    // Need to keep walking base types even when FieldsByName is 0, since it
                    //   does not keep track of deleted fields.
                    _hasIndexedFields = false;
                    TypeInfo currentTypeInfo = this;
                    do
                    {
                        foreach (FieldTypeInfo f in currentTypeInfo.FieldsByName.Values)
                        {
                            if (f.IsIndexedField)
                            {
                                _hasIndexedFields = true;
                                // The break only leaves the foreach; the while condition then
                                // stops the walk up the base chain.
                                break;
                            }
                        }
                        currentTypeInfo = currentTypeInfo.BaseTypeInfo;
                    }
                    while (currentTypeInfo != null && _hasIndexedFields != true);
                }
                return _hasIndexedFields.Value;
            }
        }

        public Type Type
        {
            get { return _type; }
        }

        public TypeInfo BaseTypeInfo
        {
            get { return _baseTypeInfo; }
        }

        public ConstructorInfo Constructor
        {
            get
            {
                if (_ctor == null)
                    throw new Exception(string.Format("No parameterless constructor for type '{0}.", _type.Name));
                return _ctor;
            }
        }

        internal static TypeInfo Load(BinaryReader reader, int version)
        {
            // Get data on this type.
            int typeId = reader.ReadInt32();
            string typeName = reader.ReadString();
            // An unknown type name, or one that is not a Persistent, leaves Type null; the entry
            // is still built so its fields are read past.
            Type type = Type.GetType(typeName);
            if (type != null && !typeof(Persistent).IsAssignableFrom(type))
                type = null;
            TypeInfo typeInfo = new TypeInfo(typeId, type);
            int baseTypeId = reader.ReadInt32();
            if (baseTypeId > -1)
                typeInfo._baseTypeInfo = new TypeInfo(baseTypeId, null);
            if (version >= 3) // HasIndexedFields added at this version
                typeInfo._hasIndexedFields = reader.ReadBoolean();

            // Get data on all fields of this type.
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                FieldTypeInfo field = FieldTypeInfo.Load(typeInfo, reader);
                if (field != null)
                    typeInfo.FieldsById[field.Id] = field;
            }
            return typeInfo;
        }

        internal void Save(BinaryWriter writer, int saveVersion)
        {

            writer.Write(_id);
            string typeName = _type.AssemblyQualifiedName; 
            typeName = _nameRegex.Replace(typeName, String.Empty);
            writer.Write(typeName);
            int baseTypeId = _baseTypeInfo != null ? _baseTypeInfo.Id : -1;
            writer.Write(baseTypeId);
            if (saveVersion >= 3) // Added at this version.

            {
                // Reads the cached or computed flag, which may walk the base chain.
                writer.Write(HasIndexedFields);
            }

            // Write data on current fields.
            writer.Write(FieldsByName.Count);
            foreach (FieldTypeInfo field in FieldsByName.Values)
            {
                field.Save(writer);
            }

        }

        public FieldTypeInfo GetFieldById(int id)
        {
            FieldTypeInfo fieldTypeInfo;
            if (FieldsById.TryGetValue(id, out fieldTypeInfo))
                return fieldTypeInfo;
            // Ids not found here are looked up along the base chain; the result is null when no
            // type in it has the id.
            return _baseTypeInfo == null ? null : _baseTypeInfo.GetFieldById(id);
        }
    }
}
