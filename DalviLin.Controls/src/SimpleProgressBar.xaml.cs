/*
 * Shows a progress bar with optional title and detail lines. The percentage is clamped to the
 * bar's own range, and each text line collapses when empty.
 */
using System.Windows;
using System.Windows.Controls;

namespace DalviLin.Controls
{
  /// <summary>
  /// Interaction logic for SimpleProgressBar.xaml
  /// </summary>
  public partial class SimpleProgressBar : UserControl
  {
    public SimpleProgressBar()
    {
      InitializeComponent();
    }

    public double ProgressPercent
    {
      get { return progressBar.Value; }
      set
      {
        // Example: for a range of 0 to 100, -5 becomes 0, 130 becomes 100, and 42 passes through
        // unchanged.
        if (value < progressBar.Minimum)
          progressBar.Value = progressBar.Minimum;
        else
          progressBar.Value = (value > progressBar.Maximum) ? progressBar.Maximum : value;
      }
    }
    public string TitleText
    {
      get { return titleBlock.Text; }
      set
      {
        titleBlock.Text = value;
        // Null or empty text collapses the title so it leaves no gap.
        titleBlock.Visibility = !string.IsNullOrEmpty(value) ? Visibility.Visible : Visibility.Collapsed;
      }
    }
    public string DetailText
    {
      get { return detailBlock.Text; }
      set
      {
        detailBlock.Text = value;
        // The detail line follows the same null-or-empty collapse rule as the title.
        detailBlock.Visibility = !string.IsNullOrEmpty(value) ? Visibility.Visible : Visibility.Collapsed;
      }
    }
  }
}
