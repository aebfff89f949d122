/*
 * A WPF dialog edits a start and end moment, each split into a date picker and a time-of-day
 * picker seeded from the constructor values. Every picker change recomputes the span and writes a
 * duration, or an error text, to DurationText. OK combines the pickers again and accepts only an
 * end strictly after the start, storing both values and closing with a true result. Cancel closes
 * with false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using DalviLin;
using DalviLin.Controls;
using DalviLin.Data;

namespace ObviRix.Academic
{
    /// <summary>
    /// Interaction logic for TimeRangeWnd.xaml
    /// </summary>
    public partial class TimeRangeWnd : Window
    {
        public TimeRangeWnd(DateTime begin, DateTime end)
        {
            InitializeComponent();
            WindowUtils.FixBorderlessWindow(this, 28, false, null, null, LogoImage);
            Begin = begin;
            End = end;
            BeginTimePicker.Value = Begin.TimeOfDay;
            BeginDatePicker.Value = Begin.Date;
            EndTimePicker.Value = End.TimeOfDay;
            EndDatePicker.Value = End.Date;
        }

        /// <summary>
        /// Keeps the constructor value until OK accepts a valid range, so a cancelled dialog
        /// returns the original range.
        /// </summary>
        public DateTime Begin { get; private set; }

        public DateTime End { get; private set; }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // With either date cleared, OK does nothing and the dialog stays open.
            if (BeginDatePicker.Value == null || EndDatePicker.Value == null) return;

            // The date plus the picked time of day gives the full moment; for example, 3 May plus
            // 14:30 gives 3 May 14:30.
            DateTime begin = BeginDatePicker.Value.Value.Add(BeginTimePicker.Value);
            DateTime end = EndDatePicker.Value.Value.Add(EndTimePicker.Value);

            // Equal moments are rejected too, and the properties stay unchanged.
            if (begin >= end) {
                System.Windows.Forms.MessageBox.Show("Alun täytyy olla ennen lopun alkua.", "Orbis", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                return;
            }

            Begin = begin;
            End = end;
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void DatePicker_ValueChanged(object sender, RoutedPropertyChangedEventArgs<DateTime?> e)
        {
            UpdateDurationText();
        }

        private void TimePicker_ValueChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            UpdateDurationText();
        }

        /// <summary>
        /// The end pickers run the same recomputation as the begin pickers.
        /// </summary>
        private void pkrEndDate_ValueChanged(object sender, RoutedPropertyChangedEventArgs<DateTime?> e)
        {
            UpdateDurationText();
        }

        private void pkrEndTime_ValueChanged(object sender, RoutedEventArgs e)
        {
            UpdateDurationText();
        }

        private void UpdateDurationText()
        {
            // Stays zero when a date is missing, which selects the error text below.
            TimeSpan ts = TimeSpan.Zero;
            if (BeginDatePicker.Value != null && EndDatePicker.Value != null) {
                DateTime begin = BeginDatePicker.Value.Value.Add(BeginTimePicker.Value);
                DateTime end = EndDatePicker.Value.Value.Add(EndTimePicker.Value);
                ts = end.Subtract(begin);
            }
            if (ts > TimeSpan.Zero) {
                string days = String.Empty;
                if (ts.Days > 0) days = string.Format("{0} päivä{1} ",
                    ts.Days,
                    ts.Days != 1 ? "ä" : string.Empty);

                string hours = String.Empty;
                // Hours also appear when they are zero but sit between nonzero days and minutes;
                // for example, 1 day 0 h 5 min prints a zero hour count.
                if (ts.Hours > 0 || (ts.Days > 0 && ts.Minutes > 0)) hours = String.Format("{0} tunti{1}",
                     ts.Hours,
                     ts.Hours != 1 ? "a" : string.Empty);

                string minutes = String.Empty;
                if (ts.Minutes > 0) minutes = String.Format("{0} minuutti{1}",
                    ts.Minutes,
                    ts.Minutes != 1 ? "a" : string.Empty);


                // Seconds are ignored, so a 30-second span passes the positive test but prints no
                // parts.
                DurationText.Text = String.Format("(Kesto {0}{1} {2})", days, hours, minutes);
            } else {
                DurationText.Text = "(Päätöspäivän täytyy olla alkupäivän jälkeen)";
            }
        }
    }
}
