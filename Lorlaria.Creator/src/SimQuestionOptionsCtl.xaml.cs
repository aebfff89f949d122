/*
 * Mirrors the edit control's AllowPartial flag in a check box and writes the user's changes back
 * to it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using Lorlaria.Data;

namespace Lorlaria.Creator
{
  /// <summary>
  /// Interaction logic for SimQuestionOptionsCtl.xaml
  /// </summary>
  public partial class SimQuestionOptionsCtl : UserControl
  {
    private readonly bool Constructed;

    readonly SimQuestionEditCtl EditControl;

    public SimQuestionOptionsCtl(SimQuestionEditCtl editCtl)
    {
      InitializeComponent();

      EditControl = editCtl;
      // Any property change on the edit control refreshes the check box, whichever property
      // changed.
      EditControl.PropertyChanged += delegate { UpdateUI(); };

      UpdateUI();

      Constructed = true;
    }

    void UpdateUI()
    {
      AllowPartialCheckBox.IsChecked = EditControl.AllowPartial;
    }

    private void OnAllowPartialChecked(object a, RoutedEventArgs b)
    {
      // Constructed is still false while the constructor's first UpdateUI sets the check box, so
      // that write is not echoed back; a null IsChecked counts as false.
      if (Constructed)
        EditControl.AllowPartial = AllowPartialCheckBox.IsChecked.HasValue && AllowPartialCheckBox.IsChecked.Value;
    }
  }
}
