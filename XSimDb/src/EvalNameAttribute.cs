/*
 * Marker attribute for properties only; it carries no data.
 */
using System;

namespace XSimDb
{
  [AttributeUsage(AttributeTargets.Property)]
  public class EvalNameAttribute : Attribute {
  }
}
