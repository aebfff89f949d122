/*
 * Assembly-level attribute carrying a list of type names. The array is stored and returned as
 * given, without copying.
 */
using System;

namespace XSimDb
{
  [AttributeUsage(AttributeTargets.Assembly)]
  public class ObsoleteTypeAttribute : Attribute {
    readonly string[] _obsoleteTypeNames;

    public ObsoleteTypeAttribute(string[] obsoleteTypeNames) {
      _obsoleteTypeNames = obsoleteTypeNames;
    }

    public string[] ObsoleteTypeNames {
      get {
        return _obsoleteTypeNames;
      }
    }
  }
}
