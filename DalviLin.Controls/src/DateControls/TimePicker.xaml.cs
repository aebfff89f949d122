/*
 * Edits a TimeSpan Value through four labels showing hours in 12-hour form, minutes, seconds and
 * AM/PM. SelectedLabel decides which part is changed by digit keys, the Up and Down keys, and the
 * increment and decrement buttons. Every change to Value goes through OnValueChanged, which
 * rewrites the label texts and then raises the bubbling ValueChanged event. TypedDigits collects
 * the digits typed into the selected part and is cleared whenever the selection or the control's
 * focus changes. Holding a button down starts RepeatTimer, whose thread-pool callback hands each
 * step to the Dispatcher.
 */
namespace DalviLin.Controls.DateControls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Threading;

    /// <summary>
    ///     Represents a control that can display an time in separate parts.
    /// </summary>
    /// <seealso cref="System.Windows.Controls.Control" />
    public partial class TimePicker : ContentControl
    {
        #region Static Fields

        /// <summary>
        ///     Identifies the <see cref="ValueChanged" /> routed event.
        /// </summary>
        /// <value>The value changed.</value>
        public static RoutedEvent ValueChangedEvent;

        /// <summary>
        ///     Identifies the <see cref="Value" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(TimeSpan), typeof(TimePicker),
                new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.AffectsRender, OnValueChanged));

        /// <summary>
        ///     Identifies the <see cref="SelectedLabel" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedLabelProperty =
            DependencyProperty.RegisterAttached("SelectedLabel", typeof(Label), typeof(TimePicker),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnSelectedLabelChanged));

        /// <summary>
        ///     Identifies the <see cref="ShowSeconds" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowSecondsProperty =
            DependencyProperty.Register("ShowSeconds", typeof(bool), typeof(TimePicker),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnShowSecondsChanged));

        #endregion Static Fields

        #region Constructors

        /// <summary>
        /// Initializes static members of the <see cref="TimePicker"/> class.
        /// </summary>
        static TimePicker()
        {
            // Bubbling lets containers further up the tree handle ValueChanged with a plain
            // RoutedEventHandler.
            ValueChangedEvent = EventManager.RegisterRoutedEvent(
                "ValueChanged",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(TimePicker));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimePicker"/> class.
        /// </summary>
        public TimePicker()
        {
            // Runs first because the following lines and every label accessor use HoursLabel and
            // the other named label elements.
            this.InitializeComponent();

            // A due time and period of -1 create the timer stopped; only the mouse-down handlers
            // of the two buttons start it.
            this.RepeatTimer = new Timer(this.OnTimerCallback, null, -1, -1);

            // Assigning SelectedLabel runs OnSelectedLabelChanged, which applies the label brushes
            // and clears TypedDigits.
            this.SelectedLabel = this.HoursLabel;
        }

        #endregion Constructors

        #region Fields

        /// <summary>
        /// Digits typed so far for the selected part, so that pressing 1 and then 2 builds 12
        /// instead of 2.
        /// </summary>
        private string TypedDigits = string.Empty;
        private readonly Timer RepeatTimer;
        /// <summary>
        /// Set by OnTimerCallback once it has queued a repeat step. The mouse-up handlers read it
        /// so that a release after repeating adds no extra step.
        /// </summary>
        private bool RepeatDispatched;
        /// <summary>
        /// The timer callback reads these two flags on a thread-pool thread; they decide which step
        /// repeats and when the timer stops.
        /// </summary>
        private bool IncrementPressed;
        private bool DecrementPressed;

        #endregion Fields

        #region Properties

        /// <summary>
        ///     Gets or sets value.
        /// </summary>
        /// <value>
        ///     A <see cref="TimeSpan" />.
        /// </value>
        public TimeSpan Value
        {
            get { return (TimeSpan)this.GetValue(ValueProperty); }
            set { this.SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets the label's which value is set to currently selected value of the time.
        /// </summary>
        /// <value>
        /// The selected label.
        /// </value>
        public Label SelectedLabel
        {
            get { return (Label)this.GetValue(SelectedLabelProperty); }
            set { this.SetValue(SelectedLabelProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether to show seconds field or not.
        /// </summary>
        /// <value>
        /// <c>true</c> if to show seconds field; otherwise, <c>false</c>.
        /// </value>
        [System.ComponentModel.Bindable(true)]
        public bool ShowSeconds
        {
            get { return (bool)this.GetValue(ShowSecondsProperty); }
            set { this.SetValue(ShowSecondsProperty, value); }
        }

        /// <summary>
        /// These text accessors cast each label's Content to TextBlock, so every label's Content
        /// has to be one.
        /// </summary>
        private string HourValue
        {
            get { return ((TextBlock)this.HoursLabel.Content).Text; }
            set { ((TextBlock)this.HoursLabel.Content).Text = value; }
        }

        private string MinuteValue
        {
            get { return ((TextBlock)this.MinutesLabel.Content).Text; }
            set { ((TextBlock)this.MinutesLabel.Content).Text = value; }
        }

        private string SecondValue
        {
            get { return ((TextBlock)this.SecondsLabel.Content).Text; }
            set { ((TextBlock)this.SecondsLabel.Content).Text = value; }
        }

        private string AmPmValue
        {
            get { return ((TextBlock)this.PeriodLabel.Content).Text; }
            set { ((TextBlock)this.PeriodLabel.Content).Text = value; }
        }

        #endregion Properties

        #region Events

        /// <summary>
        ///     Occurs when selected value is changed.
        /// </summary>
        public event RoutedEventHandler ValueChanged
        {
            add { this.AddHandler(ValueChangedEvent, value); }
            remove { this.RemoveHandler(ValueChangedEvent, value); }
        }

        #endregion Events

        #region Methods

        /// <summary>
        /// WPF calls this only when Value actually changes. The label texts are updated first, so
        /// ValueChanged handlers already see the new text.
        /// </summary>
        private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs ev)
        {
            ((TimePicker)obj).UpdateValue();
            ((TimePicker)obj).RaiseEvent(new RoutedEventArgs(ValueChangedEvent, obj));
        }

        /// <summary>
        /// Converts the 24-hour Value to 12-hour text: hour 0 shows 12 AM, 12 shows 12 PM, 13 shows
        /// 1 PM and 9 shows 9 AM. Minutes and seconds are padded to two digits.
        /// </summary>
        private void UpdateValue()
        {
            // Hours
            string tmpHourText = "12";
            if (this.Value.Hours == 0 || this.Value.Hours == 12)
            {
                tmpHourText = "12";
            }
            else if (this.Value.Hours < 12)
            {
                tmpHourText = this.Value.Hours.ToString();
            }
            else if (this.Value.Hours < 24)
            {
                tmpHourText = (this.Value.Hours - 12).ToString();
            }

            // Minutes
            string tmpMinuteText = this.Value.Minutes.ToString("00");

            // Seconds
            string tmpSecondText = this.Value.Seconds.ToString("00");

            // AM PM
            string tmpAmPmText = (this.Value.Hours < 12) ? "AM" : "PM";

            // Each text is assigned only when it differs from what the label already shows.
            if (this.HourValue != tmpHourText)
            {
                this.HourValue = tmpHourText;
            }

            if (this.MinuteValue != tmpMinuteText)
            {
                this.MinuteValue = tmpMinuteText;
            }

            if (this.SecondValue != tmpSecondText)
            {
                this.SecondValue = tmpSecondText;
            }

            if (this.AmPmValue != tmpAmPmText)
            {
                this.AmPmValue = tmpAmPmText;
            }
        }

        /// <summary>
        /// WPF calls this after SelectedLabel already holds the new label, so the old label fails
        /// the selection check and goes back to the normal brushes. Clearing TypedDigits keeps
        /// digits typed into one part from joining the next.
        /// </summary>
        private static void OnSelectedLabelChanged(DependencyObject obj, DependencyPropertyChangedEventArgs ev)
        {
            TimePicker instance = (TimePicker)obj;
            instance.UpdateLabelAppearance(ev.OldValue as Label);
            instance.UpdateLabelAppearance(ev.NewValue as Label);
            instance.TypedDigits = string.Empty;
        }

        /// <summary>
        /// Hides or shows the separator and the seconds label together; Value keeps its seconds
        /// either way.
        /// </summary>
        private static void OnShowSecondsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs ev)
        {
            TimePicker instance = (TimePicker)obj;
            bool newValue = (bool)ev.NewValue;
            instance.SecondsSeparator.Visibility = (newValue == true) ? Visibility.Visible : Visibility.Collapsed;
            instance.SecondsLabel.Visibility = (newValue == true) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Focus() is needed because UpdateLabelAppearance highlights the label only while the
        /// control itself is focused, and because key handling runs through the control.
        /// </summary>
        private void HourLabel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.SelectedLabel = this.HoursLabel;
            this.Focus();
        }

        /// <summary>
        /// Accepts an hour from 1 to 12. Typing 1 then 2 gives 12. Typing 1 then 3 makes 13, which
        /// is out of range, so the method restarts from the single digit 3. A 0 that cannot start a
        /// valid value clears TypedDigits and changes nothing.
        /// </summary>
        private void HourLabel_KeyDown(KeyEventArgs args)
        {
            char tmpChar;
            if (!this.ExtractKeyChar(args.Key, out tmpChar))
            {
                return;
            }

            args.Handled = true;

            this.TypedDigits += tmpChar;

            int tmpValue = Convert.ToInt32(this.TypedDigits);
            if (tmpValue < 1 || tmpValue > 12)
            {
                int tmpSingleValue = Convert.ToInt32(tmpChar.ToString());
                if (tmpSingleValue < 1 || tmpSingleValue > 9)
                {
                    this.TypedDigits = string.Empty;
                    return;
                }

                this.TypedDigits = tmpChar.ToString();
                tmpValue = tmpSingleValue;
            }

            // The label shows the typed digits at once, even when Value ends up unchanged below.
            this.HourValue = tmpValue.ToString();

            // Keeps the current AM/PM half. In PM, a typed 3 becomes 15 and a typed 12 stays 12.
            // In AM, a typed 12 becomes 0 and 1 to 11 stay as typed.
            if (this.Value.Hours >= 12 && tmpValue != 12)
            {
                tmpValue += 12;
            }
            else if (this.Value.Hours < 12 && tmpValue == 12)
            {
                tmpValue = 0;
            }

            if (this.Value.Hours != tmpValue)
            {
                this.Value = new TimeSpan(tmpValue, this.Value.Minutes, this.Value.Seconds);
            }
        }

        private void MinuteLabel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.SelectedLabel = this.MinutesLabel;
            this.Focus();
        }

        /// <summary>
        /// Accepts 0 to 59, building two digits at most before it restarts. Typing 5 then 9 gives
        /// 59. Typing 6 then 0 makes 60, and because the single digit 0 is rejected on restart,
        /// TypedDigits is cleared and nothing changes.
        /// </summary>
        private void MinuteLabel_KeyDown(KeyEventArgs args)
        {
            char tmpChar;
            if (!this.ExtractKeyChar(args.Key, out tmpChar))
            {
                return;
            }

            args.Handled = true;

            this.TypedDigits += tmpChar;

            int tmphours = Convert.ToInt32(this.TypedDigits);
            if (tmphours < 0 || tmphours > 59)
            {
                int tmpSingleValue = Convert.ToInt32(tmpChar.ToString());
                if (tmpSingleValue < 1 || tmpSingleValue > 9)
                {
                    this.TypedDigits = string.Empty;
                    return;
                }

                this.TypedDigits = tmpChar.ToString();
                tmphours = tmpSingleValue;
            }

            this.MinuteValue = tmphours.ToString("00");

            if (this.Value.Minutes != tmphours)
            {
                this.Value = new TimeSpan(this.Value.Hours, tmphours, this.Value.Seconds);
            }
        }

        private void SecondLabel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.SelectedLabel = this.SecondsLabel;
            this.Focus();
        }

        /// <summary>
        /// Uses the same rules as the minutes: 0 to 59, with a restart from the newest digit when
        /// the combined value is out of range.
        /// </summary>
        private void SecondLabel_KeyDown(KeyEventArgs args)
        {
            char tmpChar;
            if (!this.ExtractKeyChar(args.Key, out tmpChar))
            {
                return;
            }

            args.Handled = true;

            this.TypedDigits += tmpChar;

            int tmpV = Convert.ToInt32(this.TypedDigits);
            if (tmpV < 0 || tmpV > 59)
            {
                int tmp = Convert.ToInt32(tmpChar.ToString());
                if (tmp < 1 || tmp > 9)
                {
                    this.TypedDigits = string.Empty;
                    return;
                }

                this.TypedDigits = tmpChar.ToString();
                tmpV = tmp;
            }

            this.SecondValue = tmpV.ToString("00");

            if (this.Value.Seconds != tmpV)
            {
                this.Value = new TimeSpan(this.Value.Hours, this.Value.Minutes, tmpV);
            }
        }

        private void AmPmLabel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.SelectedLabel = this.PeriodLabel;
            this.Focus();
        }

        /// <summary>
        /// A forces the morning half and P the afternoon half by moving Hours by 12, for example 15
        /// to 3 with A. The text is set directly, so it updates even when Value is already in that
        /// half. Other keys stay unhandled.
        /// </summary>
        private void AmPmLabel_KeyDown(KeyEventArgs args)
        {
            if (args.Key == Key.A)
            {
                this.AmPmValue = "AM";

                if (this.Value.Hours >= 12)
                {
                    this.Value = new TimeSpan(this.Value.Hours - 12, this.Value.Minutes, this.Value.Seconds);
                }

                args.Handled = true;
            }
            else if (args.Key == Key.P)
            {
                this.AmPmValue = "PM";

                if (this.Value.Hours < 12)
                {
                    this.Value = new TimeSpan(this.Value.Hours + 12, this.Value.Minutes, this.Value.Seconds);
                }

                args.Handled = true;
            }
        }

        /// <summary>
        /// Resets RepeatDispatched for this press and starts the timer: the first tick comes after
        /// 0.4 s, then one every 0.05 s.
        /// </summary>
        private void IncrementButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.RepeatDispatched = false;
            this.IncrementPressed = true;
            this.RepeatTimer.Change(TimeSpan.FromSeconds(0.4), TimeSpan.FromSeconds(0.05));
            this.Focus();
        }

        /// <summary>
        /// A release before any repeat step was queued counts as one click and gives one step. The
        /// timer stops itself on its next tick, once both pressed flags are false.
        /// </summary>
        private void IncrementButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.IncrementPressed = false;

            if (RepeatDispatched == false)
            {
                this.IncreaseValue();
            }
        }

        private void DecrementButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.RepeatDispatched = false;
            this.DecrementPressed = true;
            this.RepeatTimer.Change(TimeSpan.FromSeconds(0.4), TimeSpan.FromSeconds(0.05));
            this.Focus();
        }

        private void DecrementButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.DecrementPressed = false;

            if (this.RepeatDispatched == false)
            {
                this.DecreaseValue();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so IsMouseOver is read through a synchronous
        /// Dispatcher.Invoke and the step is queued with BeginInvoke. While the pointer is off the
        /// held button, ticks do nothing but the timer keeps running. When neither flag is set, the
        /// timer is stopped.
        /// </summary>
        private void OnTimerCallback(object status)
        {
            if (this.IncrementPressed)
            {
                if ((bool)this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Func<bool>(() => this.IncrementButton.IsMouseOver)))
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(IncreaseValue));
                    this.RepeatDispatched = true;
                }
            }
            else if (this.DecrementPressed)
            {
                if ((bool)this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Func<bool>(() => this.DecrementButton.IsMouseOver)))
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(DecreaseValue));
                    this.RepeatDispatched = true;
                }
            }
            else
            {
                this.RepeatTimer.Change(-1, -1);
            }
        }

        /// <summary>
        /// Steps the selected part up by one and wraps around: hours 23 to 0, minutes and seconds
        /// 59 to 0. The AM/PM part moves Hours by 12 in either direction, for example 9 to 21. Each
        /// step assigns Value once, which raises ValueChanged.
        /// </summary>
        private void IncreaseValue()
        {
            Label tmpFocusedItem = this.SelectedLabel;
            if (tmpFocusedItem != null)
            {
                if (tmpFocusedItem == this.HoursLabel)
                {
                    int tmpHours = (this.Value.Hours + 1) % 24;
                    this.Value = new TimeSpan(tmpHours, this.Value.Minutes, this.Value.Seconds);
                }
                else if (tmpFocusedItem == this.MinutesLabel)
                {
                    int tmpMinutes = (this.Value.Minutes + 1) % 60;
                    this.Value = new TimeSpan(this.Value.Hours, tmpMinutes, this.Value.Seconds);
                }
                else if (tmpFocusedItem == this.SecondsLabel)
                {
                    int tmpSeconds = (this.Value.Seconds + 1) % 60;
                    this.Value = new TimeSpan(this.Value.Hours, this.Value.Minutes, tmpSeconds);
                }
                else if (tmpFocusedItem == this.PeriodLabel)
                {
                    int tmpHours = (this.Value.Hours >= 12) ? this.Value.Hours - 12 : this.Value.Hours + 12;
                    this.Value = new TimeSpan(tmpHours, this.Value.Minutes, this.Value.Seconds);
                }
            }
        }

        /// <summary>
        /// The reverse of IncreaseValue: hours 0 wrap to 23, minutes and seconds 0 wrap to 59. The
        /// AM/PM part toggles in the same way as in IncreaseValue.
        /// </summary>
        private void DecreaseValue()
        {
            Label tmpFocusedItem = this.SelectedLabel;
            if (tmpFocusedItem != null)
            {
                if (tmpFocusedItem == this.HoursLabel)
                {
                    int tmpHours = (this.Value.Hours == 0) ? 23 : (this.Value.Hours - 1) % 24;
                    this.Value = new TimeSpan(tmpHours, this.Value.Minutes, this.Value.Seconds);
                }
                else if (tmpFocusedItem == this.MinutesLabel)
                {
                    int tmpMinutes = (this.Value.Minutes == 0) ? 59 : (this.Value.Minutes - 1) % 60;
                    this.Value = new TimeSpan(this.Value.Hours, tmpMinutes, this.Value.Seconds);
                }
                else if (tmpFocusedItem == this.SecondsLabel)
                {
                    int tmpSeconds = (this.Value.Seconds == 0) ? 59 : (this.Value.Seconds - 1) % 60;
                    this.Value = new TimeSpan(this.Value.Hours, this.Value.Minutes, tmpSeconds);
                }
                else if (tmpFocusedItem == this.PeriodLabel)
                {
                    int tmpHours = (this.Value.Hours >= 12) ? this.Value.Hours - 12 : this.Value.Hours + 12;
                    this.Value = new TimeSpan(tmpHours, this.Value.Minutes, this.Value.Seconds);
                }
            }
        }

        /// <summary>
        /// The highlight depends on IsFocused, so both focus handlers redraw the selected label and
        /// drop any half-typed digits.
        /// </summary>
        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            this.TypedDigits = string.Empty;
            this.UpdateLabelAppearance(this.SelectedLabel);
        }

        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            this.TypedDigits = string.Empty;
            this.UpdateLabelAppearance(this.SelectedLabel);
        }

        /// <summary>
        /// A label is highlighted only when it is the selected one and the control itself has
        /// focus. The brushes come from the control's own Resources by key.
        /// </summary>
        private void UpdateLabelAppearance(Label lb)
        {
            if (lb == null)
            {
                return;
            }

            if (this.SelectedLabel == lb && this.IsFocused == true)
            {
                lb.Background = (System.Windows.Media.Brush)this.Resources["HighlightBrush"];
                lb.Foreground = (System.Windows.Media.Brush)this.Resources["HighlightTextBrush"];
            }
            else
            {
                lb.Background = (System.Windows.Media.Brush)this.Resources["NormalBrush"];
                lb.Foreground = (System.Windows.Media.Brush)this.Resources["NormalTextBrush"];
            }
        }

        private bool ExtractKeyChar(Key key, out char value)
        {
            value = '\0';
            char? tmpChar = null;

            // Any held Shift, Alt or Ctrl key rejects the key, so shifted digit keys are never
            // read as digits.
            if (Keyboard.IsKeyDown(Key.LeftShift) == true ||
                Keyboard.IsKeyDown(Key.LeftAlt) == true ||
                Keyboard.IsKeyDown(Key.LeftCtrl) == true ||
                Keyboard.IsKeyDown(Key.RightShift) == true ||
                Keyboard.IsKeyDown(Key.RightAlt) == true ||
                Keyboard.IsKeyDown(Key.RightCtrl) == true)
            {
                return false;
            }

            // For D0 to D9, the Windows virtual-key codes 0x30 to 0x39 are the character codes of
            // '0' to '9', so a direct cast is enough.
            if (key >= Key.D0 && key <= Key.D9)
            {
                tmpChar = (char)KeyInterop.VirtualKeyFromKey(key);
            }
            else if (key >= Key.NumPad0 && key <= Key.NumPad9)
            {
                // NumPad0 to NumPad9 map to virtual keys 0x60 to 0x69, and subtracting 48 lands on
                // '0' to '9'; for example, NumPad7 is 103, and 103 - 48 = 55, which is '7'.
                tmpChar = (char)(KeyInterop.VirtualKeyFromKey(key) - 48);
            }

            if (tmpChar != null)
            {
                value = tmpChar.Value;
            }

            return (tmpChar != null);
        }

        /// <summary>
        /// Does nothing while no label is selected. For any key other than the four arrows, the
        /// part's own handler marks the event handled only when it accepts the key.
        /// </summary>
        private void OnTimePickerKeyDown(object sender, KeyEventArgs e)
        {
            if (this.SelectedLabel != null)
            {
                switch (e.Key)
                {
                    case Key.Up:
                        this.IncreaseValue();
                        e.Handled = true;
                        break;
                    case Key.Down:
                        this.DecreaseValue();
                        e.Handled = true;
                        break;
                    case Key.Left:
                        this.LeftArrowAction();
                        e.Handled = true;
                        break;
                    case Key.Right:
                        this.RightArrowAction();
                        e.Handled = true;
                        break;
                    default:
                        if (this.SelectedLabel == this.HoursLabel)
                        {
                            this.HourLabel_KeyDown(e);
                        }
                        else if (this.SelectedLabel == this.MinutesLabel)
                        {
                            this.MinuteLabel_KeyDown(e);
                        }
                        else if (this.SelectedLabel == this.SecondsLabel)
                        {
                            this.SecondLabel_KeyDown(e);
                        }
                        else if (this.SelectedLabel == this.PeriodLabel)
                        {
                            this.AmPmLabel_KeyDown(e);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Moves left and wraps around: Hours to AM/PM, AM/PM to Seconds (or to Minutes while
        /// seconds are hidden), Seconds to Minutes, and Minutes to Hours.
        /// </summary>
        private void LeftArrowAction()
        {
            if (this.SelectedLabel == this.HoursLabel)
            {
                this.SelectedLabel = this.PeriodLabel;
            }
            else if (this.SelectedLabel == this.MinutesLabel)
            {
                this.SelectedLabel = this.HoursLabel;
            }
            else if (this.SelectedLabel == this.SecondsLabel)
            {
                this.SelectedLabel = this.MinutesLabel;
            }
            else if (this.SelectedLabel == this.PeriodLabel)
            {
                this.SelectedLabel = (this.ShowSeconds == true) ? this.SecondsLabel : this.MinutesLabel;
            }
        }

        /// <summary>
        /// Moves right, the reverse of LeftArrowAction, and skips Seconds while ShowSeconds is
        /// false.
        /// </summary>
        private void RightArrowAction()
        {
            if (this.SelectedLabel == this.HoursLabel)
            {
                this.SelectedLabel = this.MinutesLabel;
            }
            else if (this.SelectedLabel == this.MinutesLabel)
            {
                this.SelectedLabel = (this.ShowSeconds == true) ? this.SecondsLabel : this.PeriodLabel;
            }
            else if (this.SelectedLabel == this.SecondsLabel)
            {
                this.SelectedLabel = this.PeriodLabel;
            }
            else if (this.SelectedLabel == this.PeriodLabel)
            {
                this.SelectedLabel = this.HoursLabel;
            }
        }
        #endregion Methods
    }
}
