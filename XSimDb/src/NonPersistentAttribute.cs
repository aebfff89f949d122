/*
 * Field marker that Persistent applies to its in-memory bookkeeping fields.
 */
using System;

namespace XSimDb
{
  [AttributeUsage(AttributeTargets.Field)]
  public class NonPersistentAttribute : Attribute {
  }
}
