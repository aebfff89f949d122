using System.CodeDom.Compiler;
using System.Configuration;

namespace Lorlaria.Creator.Resources
{
  [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
  internal sealed class AppSettings : ApplicationSettingsBase
  {
    private static AppSettings DefaultInstance = (AppSettings)Synchronized(new AppSettings());

    public static AppSettings Default
    {
      get { return DefaultInstance; }
    }
  }
}
