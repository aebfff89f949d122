/*
 * Marker attribute allowed on properties and fields; it carries no data.
 */
using System;

namespace XSimDb
{
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
  public class EvalValueAttribute : Attribute {
  }
}
