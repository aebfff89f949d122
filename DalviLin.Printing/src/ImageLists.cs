/*
 * Builds two shared 16x16 image lists once, in the static constructor, from icons embedded in this
 * assembly, and maps each icon's full resource name to its list index. Every resource whose name
 * starts with the Images prefix goes into Images16 in manifest order. StateImages16 holds the
 * single named state icon.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace DalviLin.Printing
{
  public class ImageLists
  {
    internal static Hashtable _stateImageIndexes = new Hashtable();
    internal static ImageList _images16;
    internal static Hashtable _imageIndexes = new Hashtable();
    internal static ImageList _stateImages16;
    static ImageLists()
    {
      _images16 = new ImageList();
      _images16.ColorDepth = ColorDepth.Depth32Bit;
      _images16.ImageSize = new Size(16, 16);
      _images16.TransparentColor = Color.Transparent;
      _stateImages16 = new ImageList();
      _stateImages16.ColorDepth = ColorDepth.Depth32Bit;
      _stateImages16.ImageSize = new Size(16, 16);
      _stateImages16.TransparentColor = Color.Transparent;
      Assembly assembly = Assembly.GetExecutingAssembly();
      string[] names = assembly.GetManifestResourceNames();
      foreach (string name in names)
      {
        if (name.StartsWith("DalviLin.Printing.Images." ))
        {
          using (System.IO.Stream str = assembly.GetManifestResourceStream(name))
          {
            Icon ico = new Icon(str, 16, 16);
            _images16.Images.Add(ico);
            // Keys are whole resource names, prefix included, so lookups must pass the full name.
            _imageIndexes[name] = _images16.Images.Count - 1;
          }
        }
      }

      const string stateImage = "DalviLin.Printing.StateImages.StateImage.ico";
      using (System.IO.Stream str = assembly.GetManifestResourceStream(stateImage))
      {
        Icon ico = new Icon(str, 16, 16);
        _stateImages16.Images.Add(ico);
        _stateImageIndexes[stateImage] = _stateImages16.Images.Count - 1;
      }
    }

    /// <summary>
    /// All members are static, so instances are never needed.
    /// </summary>
    private ImageLists()
    {
    }

    public static ImageList Images16
    {
      get
      {
        return _images16;
      }
    }
    public static ImageList StateImages16
    {
      get
      {
        return _stateImages16;
      }
    }

    public static int ImageIndexByName(string name)
    {
      // An unknown name gives null from the Hashtable, and the unboxing cast then throws.
      return (int)_imageIndexes[name];
    }

    public static int StateImageIndexByName(string name)
    {
      return (int)_stateImageIndexes[name];
    }
  }
}
