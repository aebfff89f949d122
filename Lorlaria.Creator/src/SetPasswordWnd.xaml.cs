/*
 * Asks for a new password twice and closes with a true result only when both entries are non-empty
 * and match; the caller reads the value through Password.
 */
using System.Windows;
using System.Windows.Controls;
using DalviLin.Controls;
using Lorlaria.Data;
using Lorlaria.Viewer;

namespace Lorlaria.Creator
{
  /// <summary>
  /// Interaction logic for SetPasswordWnd.xaml
  /// </summary>
  public partial class SetPasswordWnd : Window
  {
    public SetPasswordWnd()
    {
      InitializeComponent();
      WindowUtils.FixBorderlessWindow(this, 28, false, null, null, CloseImage);
      NewPasswordBox.Focus();
    }

    private void OnOkButtonClick(object a, RoutedEventArgs b)
    {
      // Empty input is rejected before the match check, and on either error focus returns to the
      // first box with its text selected.
      if (NewPasswordBox.Password.Length == 0)
      {
        ShowError("請輸入密碼");
        NewPasswordBox.Focus();
        NewPasswordBox.SelectAll();
        return;
      }

      if (NewPasswordBox.Password != ConfirmPasswordBox.Password)
      {
        ShowError("兩次輸入的密碼不一致");
        NewPasswordBox.Focus();
        NewPasswordBox.SelectAll();
        return;
      }

      // Hides any error left over from an earlier attempt.
      ShowError(null);
      DialogResult = true;
    }

    private void ShowError(string message)
    {
      // A null or empty message hides the error text instead of showing it.
      if (!string.IsNullOrEmpty(message))
      {
        ErrorText.Text = message;
        ErrorText.Visibility = Visibility.Visible;
      }
      else
        ErrorText.Visibility = Visibility.Collapsed;
    }

    public string Password { get { return NewPasswordBox.Password; } }

    private void OnCancelButtonClick(object a, RoutedEventArgs b)
    {
      DialogResult = false;
    }
  }
}
