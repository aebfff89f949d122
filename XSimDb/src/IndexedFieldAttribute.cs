/*
 * Field marker; FieldTypeInfo sets IsIndexedField from its presence.
 */
using System;

namespace XSimDb
{
  [AttributeUsage(AttributeTargets.Field)]
  public class IndexedFieldAttribute : Attribute {
  }
}
