/*
 * Resolves a type by name through Type.GetType, which returns null when the type is not found.
 */
using System;

namespace XSimDb {

  public static class GlobalTypeHelper {
    public static Type GetType(string typeName) {
      return Type.GetType(typeName);
    }
  }
}
