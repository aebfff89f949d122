/*
 * Control that shows one objective's score as text, as a percentage and as a coloured bar, with a
 * marker at the current exam's passing score. Both point values start at -1, and each setter
 * recomputes the display. The display stays unchanged until both values are zero or more, so they
 * can be assigned in either order.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Lorlaria.Data;

namespace Lorlaria.Viewer
{
    public partial class ObjectiveItemReport : UserControl
    {
        public ObjectiveItemReport()
        {
            InitializeComponent();
        }

        public string Objective
        {
            get { return ObjectiveText.Text; }
            set { ObjectiveText.Text = value; }
        }

        internal int EarnedPoints = -1;
        public int Points
        {
            get { return EarnedPoints; }
            set { EarnedPoints = value; CalcValues(); }
        }

        internal int MaximumPoints = -1;
        public int PossiblePoints
        {
            get { return MaximumPoints; }
            set { MaximumPoints = value; CalcValues();  }
        }

        void CalcValues()
        {
            if (Points > -1 && PossiblePoints > -1)
            {
                ScoreText.Text = string.Format("{0} / {1}", EarnedPoints, MaximumPoints);

                // Zero possible points gives NaN, which is shown as "N/A" with the bar hidden.
                double percent = PossiblePoints > 0 ? Convert.ToDouble(EarnedPoints) / Convert.ToDouble(MaximumPoints) : double.NaN;

                // Example: 3 of 4 gives 0.75, shown as 75%; the percentage is not rounded.
                PercentText.Text = double.IsNaN(percent) ? "N/A" : string.Format("{0}%", percent * 100);

                if (!double.IsNaN(percent) && percent > 0)
                {
                    ScoreBar.Width = TrackBorder.Width * percent;
                    ScoreBar.Visibility = Visibility.Visible;
                }
                else
                    ScoreBar.Visibility = Visibility.Collapsed;

                if (Exam.Current.PassingScore.HasValue)
                {
                    // The passing score is read as a 0–100 percentage and turned into a left
                    // offset along the track.
                    PassingMarker.Margin = new Thickness(TrackBorder.Width * (Convert.ToDouble(Exam.Current.PassingScore.Value) / 100), -4, 0, -4);
                    PassingMarker.Visibility = Visibility.Visible;
                }
                else
                    PassingMarker.Visibility = Visibility.Collapsed;

                // With no passing score the bar always uses the pass colours; a NaN percent fails
                // the comparison and gets the fail colours.
                if (!Exam.Current.PassingScore.HasValue || percent >= Convert.ToDouble(Exam.Current.PassingScore.Value) / 100)
                {
                    ScoreBar.Background = (Brush)Resources["pass_background"];
                    ScoreBar.BorderBrush = (Brush)Resources["pass_border"];
                }
                else
                {
                    ScoreBar.Background = (Brush)Resources["fail_background"];
                    ScoreBar.BorderBrush = (Brush)Resources["fail_border"];
                }
            }
        }
    }
}
