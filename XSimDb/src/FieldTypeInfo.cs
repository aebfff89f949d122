/*
 * Describes one persisted field of a type: its id, its reflection FieldInfo, a TypeInfo for the
 * field's declared type, the owning type's id and a category. Save writes the id and then the
 * field name. Load reads them back in the same order and resolves the name on the owning type.
 * IsIndexedField is fixed at construction from an IndexedFieldAttribute declared directly on the
 * field.
 */
using System;
using System.IO;
using System.Reflection;

namespace XSimDb
{
  internal class FieldTypeInfo
  {
    readonly private FieldCategory _fieldCategory;
    readonly private FieldInfo _fieldInfo;
    readonly private int _id;
    readonly private int _memberOfTypeId;
    readonly private TypeInfo _memberType;
    bool _isIndexedField;

    public FieldTypeInfo(int id, FieldInfo fieldInfo, TypeInfo memberType, int memberOfTypeId, FieldCategory fieldCategory)
    {
      _id = id;
      _fieldInfo = fieldInfo;

      _isIndexedField = fieldInfo.GetCustomAttributes(typeof(IndexedFieldAttribute), false).Length > 0;
      _memberType = memberType;
      _memberOfTypeId = memberOfTypeId;
      _fieldCategory = fieldCategory;
    }


    public int Id
    {
      get
      {
        return _id;
      }
    }

    public TypeInfo MemberType
    {
      get
      {
        return _memberType;
      }
    }

    public int MemberOfTypeId
    {
      get
      {
        return _memberOfTypeId;
      }
    }

    public FieldInfo FieldInfo
    {
      get
      {
        return _fieldInfo;
      }
    }

    public bool IsIndexedField
    {
      get
      {
        return _isIndexedField;
      }
      private set
      {
        _isIndexedField = value;
      }
    }

    public FieldCategory FieldCategory
    {
      get
      {
        return _fieldCategory;
      }
    }

    static public FieldTypeInfo Load(TypeInfo memberTypeInfo, BinaryReader reader)
    {
      int id = reader.ReadInt32();
      string fieldName = reader.ReadString();
      // Finds public and non-public instance fields, but not private fields declared only on a
      // base type. A name that no longer resolves makes Load return null.
      FieldInfo fieldInfo = memberTypeInfo.Type.GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
      if (fieldInfo == null)
      {
        return null;
      }
      FieldCategory category = FieldCategory.Standard;
      // Reference<T> fields become Reference, ReferenceCollection<T> fields become
      // ReferenceCollection, and all others stay Standard; at most one of the two tests can match.
      if (fieldInfo.FieldType.IsGenericType && (fieldInfo.FieldType.GetGenericTypeDefinition() == typeof(Reference<>)))
      {
        category = FieldCategory.Reference;
      }
      if (fieldInfo.FieldType.IsGenericType && (fieldInfo.FieldType.GetGenericTypeDefinition() == typeof(ReferenceCollection<>)))
      {
        category = FieldCategory.ReferenceCollection;
      }
      // The field's TypeInfo is built with id -1 and is not read from the stream.
      return new FieldTypeInfo(id, fieldInfo, new TypeInfo(-1, fieldInfo.FieldType), memberTypeInfo.Id, category);
    }

    public void Save(BinaryWriter writer)
    {
      writer.Write(_id);
      writer.Write(_fieldInfo.Name);
    }
  }

}
