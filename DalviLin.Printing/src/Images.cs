/*
 * Loads an embedded resource of this assembly, by its full name, as an Image or an Icon.
 */
using System.Reflection;

namespace DalviLin.Printing
{
  public class Images
  {
    private Images()
    {
    }

    public static System.Drawing.Image Load(string resourceName)
    {
      Assembly executingAssembly = Assembly.GetExecutingAssembly();
      // The stream is left open, because Image.FromStream needs it for as long as the image is
      // used.
      System.IO.Stream imageStream = executingAssembly.GetManifestResourceStream(resourceName);
      return System.Drawing.Image.FromStream(imageStream);
    }

    public static System.Drawing.Icon LoadIcon(string resourceName)
    {
      Assembly executingAssembly = Assembly.GetExecutingAssembly();
      System.IO.Stream imageStream = executingAssembly.GetManifestResourceStream(resourceName);
      return new System.Drawing.Icon(imageStream);
    }
  }
}
