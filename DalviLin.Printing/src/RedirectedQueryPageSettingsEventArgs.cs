/*
 * Pairs wrapped page settings with a Cancel flag that a handler can set when page settings are
 * queried.
 */
namespace DalviLin.Printing
{
  public class RedirectedQueryPageSettingsEventArgs
  {
    
    private bool _cancel;
    private PageSettingsAdapter _pageSettings;

    public RedirectedQueryPageSettingsEventArgs(PageSettingsAdapter pageSettings)
    {
      this._pageSettings = pageSettings;
    }

    public PageSettingsAdapter PageSettings
    {
      get { return this._pageSettings; }
    }

    public bool Cancel
    {
      get { return this._cancel; }
      set { this._cancel = value; }
    }
  }
}
