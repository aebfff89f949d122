/*
 * Wraps a single text region in a dialog: callers set or read its text through DocumentText or
 * build an element from it with GenerateElement, and the buttons only set DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalviLin.Controls;
using Lorlaria.Data;
using Lorlaria.Viewer;

namespace Lorlaria.Creator
{
  /// <summary>
  /// Interaction logic for TextEditWnd.xaml
  /// </summary>
  public partial class TextEditWnd : Window
  {
    public TextEditWnd()
    {
      InitializeComponent();
      WindowUtils.FixBorderlessWindow(this, 19, false, null, null, CloseImage);
    }

    public string DocumentText
    {
      get { return TextRegion.Text; }
      set { TextRegion.Text = value; }
    }

    public ElementBase GenerateElement()
    {
      return TextRegion.GenerateElement();
    }

    private void OnCloseImageMouseDown(object a, MouseButtonEventArgs b)
    {
      DialogResult = false;
    }

    private void OnActivated(object a, EventArgs b)
    {
      // Runs on every activation, so the text region regains focus whenever the window does.
      TextRegion.DoFocus();
    }

    private void OnOkClick(object a, RoutedEventArgs b)
    {
      DialogResult = true;
    }

    private void OnCancelClick(object a, RoutedEventArgs b)
    {
      DialogResult = false;
    }
  }
}
