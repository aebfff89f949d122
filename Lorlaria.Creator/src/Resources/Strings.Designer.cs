using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

namespace Lorlaria.Creator.Resources
{
  [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
  [DebuggerNonUserCode]
  internal class Strings
  {
    private static global::System.Resources.ResourceManager ResourceMan;

    private static global::System.Globalization.CultureInfo CurrentCulture;

    internal Strings()
    {
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static global::System.Resources.ResourceManager ResourceManager
    {
      get
      {
        if (object.ReferenceEquals(ResourceMan, null))
        {
          global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Lorlaria.Creator.Resources.Strings", typeof(Strings).Assembly);
          ResourceMan = temp;
        }
        return ResourceMan;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static global::System.Globalization.CultureInfo Culture
    {
      get { return CurrentCulture; }
      set { CurrentCulture = value; }
    }
  }
}
