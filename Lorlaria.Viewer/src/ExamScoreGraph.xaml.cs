/*
 * Shows a percentage score as a bar and text, optionally against a passing score with a pass or
 * fail label and colouring. Each score setter calls Configure for texts, visibility and brushes,
 * then UpdateBars for bar widths proportional to the host width. Bar widths are recomputed when
 * the outer border resizes and before printing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Lorlaria.Viewer
{
	/// <summary>
	/// This control is used to display a student's score in an exam based on a percentage value.
	/// The optional PassingScore property can be passed to display a graph of the evaluated score
	/// vs. the passing score.
	/// </summary>
	public partial class ExamScoreGraph : UserControl
	{
		internal Nullable<double> PassingScoreValue;
		internal double UserScoreValue;

		public ExamScoreGraph()
		{
            InitializeComponent();
		}

		public Nullable<double> PassingScore
		{
			get { return PassingScoreValue; }
			set
			{
				PassingScoreValue = value;
				this.Configure();
				this.UpdateBars();
			}
		}
		public double UserScore
		{
			get { return UserScoreValue; }
			set
			{
				UserScoreValue = value;
				this.Configure();
				this.UpdateBars();
			}
		}
		private void Configure()
		{
			// Scores use a 0 to 100 scale, and the "p" format multiplies by 100, so 75 becomes
			// 0.75 and shows about 75.00 %, depending on culture.
			this.PassingScoreText.Text = PassingScoreValue.HasValue ? string.Format("{0:p}", PassingScoreValue.Value / 100) : "";
			this.UserScoreText.Text = string.Format("{0:p}", UserScoreValue / 100);
			// Equal scores pass: 70 against 70 gives "(passed)".
			this.ResultText.Text = PassingScoreValue.HasValue ? (UserScoreValue >= PassingScoreValue ? "(passed)" : "(failed)") : "";
			
			this.PassingMarkerGrid.Visibility = PassingScoreValue.HasValue ? Visibility.Visible : Visibility.Collapsed;
			this.PassingLabelPanel.Visibility = PassingScoreValue.HasValue ? Visibility.Visible : Visibility.Collapsed;
			this.UserLabelPanel.Visibility = PassingScoreValue.HasValue ? Visibility.Visible : Visibility.Collapsed;

			// With no passing score the bar always takes the first brush pair.
			if ((!PassingScoreValue.HasValue) || (UserScoreValue >= PassingScoreValue))
			{
				this.UserScoreBar.Background = (Brush)this.Resources["solidColorBrush1"];
				this.UserScoreBar.BorderBrush = (Brush)this.Resources["borderBrush1"];
			}
			else
			{
				this.UserScoreBar.Background = (Brush)this.Resources["solidColorBrush3"];
				this.UserScoreBar.BorderBrush = (Brush)this.Resources["borderBrush3"];
			}

		}

		private void UpdateBars()
		{
			// ActualWidth is 0 before layout, so the desired width stands in.
			double w = this.ScoreBarsHost.ActualWidth > 0 ? this.ScoreBarsHost.ActualWidth : this.ScoreBarsHost.DesiredSize.Width;
			// On a 300-wide host, a passing score of 60 gives a 180-wide bar, and NaN lets the bar
			// size itself.
			if (PassingScoreValue.HasValue)
				this.PassingScoreBar.Width = (w * (PassingScoreValue.Value / 100d)); 
			else
				this.PassingScoreBar.Width = double.NaN;

			this.UserScoreBar.Width = (w * (UserScoreValue / 100d));
		}

		private void bdrOuter_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			UpdateBars();
		}

		public void ResizeScoreBarsForPrinting()
		{
			this.UpdateBars();

			// Measuring and arranging with unbounded space applies the new widths without waiting
			// for a layout pass, which printing may not trigger.
			this.PassingScoreBar.Measure(new Size(Int32.MaxValue, Int32.MaxValue));
			this.PassingScoreBar.Arrange(new Rect(0, 0, Int32.MaxValue, Int32.MaxValue));

			this.UserScoreBar.Measure(new Size(Int32.MaxValue, Int32.MaxValue));
			this.UserScoreBar.Arrange(new Rect(0, 0, Int32.MaxValue, Int32.MaxValue));
		}
	}
}
