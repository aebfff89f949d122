using System.Reflection;

namespace DalviLin.Printing
{
  /// <summary>
  /// Loads images and icons embedded in this assembly by full manifest resource name.
  /// </summary>
  public class Images
  {
    private Images()
    {
    }

    public static System.Drawing.Image Load(string resourceName)
    {
      Assembly executingAssembly = Assembly.GetExecutingAssembly();
      System.IO.Stream imageStream = executingAssembly.GetManifestResourceStream(resourceName);
      // The stream is left open because GDI+ images built from a stream need it for their
      // lifetime.
      System.Drawing.Image image = System.Drawing.Image.FromStream(imageStream);

      return image;
    }

    public static System.Drawing.Icon LoadIcon(string resourceName)
    {
      Assembly executingAssembly = Assembly.GetExecutingAssembly();
      System.IO.Stream imageStream = executingAssembly.GetManifestResourceStream(resourceName);
      // The stream is not disposed here; the caller owns the icon.
      System.Drawing.Icon image = new System.Drawing.Icon(imageStream);

      return image;
    }
  }
}
