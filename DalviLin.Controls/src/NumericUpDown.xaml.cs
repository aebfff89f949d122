using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DalviLin.Controls
{
  /// <summary>
  /// Whole-number box with up and down buttons. Every user counts something (minutes, points,
  /// questions, characters), so the value stays at 0 or above.
  /// </summary>
  public partial class NumericUpDown : UserControl
  {
    public static readonly RoutedEvent ValueChangedEvent =
      EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NumericUpDown));

    /// <summary>
    /// Coercion runs before OnValueChanged, so setting a negative value stores 0. Setting -3 when
    /// Value is already 0 changes nothing and raises no ValueChanged.
    /// </summary>
    public static readonly DependencyProperty ValueProperty =
      DependencyProperty.Register("Value", typeof(int), typeof(NumericUpDown),
        new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceToCount));

    public NumericUpDown()
    {
      InitializeComponent();
    }

    public int Value
    {
      get { return (int)GetValue(ValueProperty); }
      set { SetValue(ValueProperty, value); }
    }

    public event RoutedEventHandler ValueChanged
    {
      add { AddHandler(ValueChangedEvent, value); }
      remove { RemoveHandler(ValueChangedEvent, value); }
    }

    private static object CoerceToCount(DependencyObject obj, object value)
    {
      // A negative value becomes 0, so Value-- at 0 stays at 0.
      return (int)value < 0 ? 0 : value;
    }

    private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      NumericUpDown instance = (NumericUpDown)obj;
      // This keeps the box text in step with changes made by code or by a binding, not only by
      // typing.
      instance.valueBox.Text = instance.Value.ToString();
      instance.RaiseEvent(new RoutedEventArgs(ValueChangedEvent, instance));
    }

    /// <summary>
    /// Typed text that is no whole number shows the value again.
    /// </summary>
    private void ReadTypedValue()
    {
      int typed;
      if (int.TryParse(valueBox.Text, out typed))
        Value = typed;
      // This is needed even after a good parse. If Value did not change, OnValueChanged does not
      // run, so only this line replaces text like "-5" with "0".
      valueBox.Text = Value.ToString();
    }

    private void ValueBox_KeyDown(object sender, KeyEventArgs e)
    {
      // Up and Down step by one, and Enter commits the typed text. Other keys reach the box
      // unchanged.
      if (e.Key == Key.Return)
        ReadTypedValue();
      else if (e.Key == Key.Up)
        Value++;
      else if (e.Key == Key.Down)
        Value--;
    }

    private void ValueBox_LostFocus(object sender, RoutedEventArgs e)
    {
      ReadTypedValue();
    }

    private void Up_Click(object sender, RoutedEventArgs e)
    {
      Value++;
    }

    private void Down_Click(object sender, RoutedEventArgs e)
    {
      Value--;
    }
  }
}
