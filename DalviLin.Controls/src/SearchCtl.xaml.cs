/*
 * Wraps a text box that raises SearchChanged either at once on Return or after typing pauses. Each
 * text change stamps lastChangeTime. A timer polling every 250 ms, adjustable through Interval,
 * fires on a thread-pool thread. Once a second has passed since the stamp, it queues
 * OnSearchChanged onto the dispatcher, which clears the stamp so the event fires once per pause.
 * Polling runs only while the control is loaded, and Clear(true) empties the box without causing a
 * search.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using System.Timers;

namespace DalviLin.Controls
{
  /// <summary>
  /// Interaction logic for SearchCtl.xaml
  /// </summary>
  public partial class SearchCtl : UserControl
  {
    #region "Construction"
    public SearchCtl()
    {
      InitializeComponent();

      debounceTimer = new System.Timers.Timer(250);
      debounceTimer.Elapsed += new ElapsedEventHandler(OnPollingTimerElapsed);
      // The null checks cover a timer that Dispose has already released.
      Loaded += (s, e) => { if (debounceTimer != null) debounceTimer.Enabled = true; };
      Unloaded += (s, e) => { if (debounceTimer != null) debounceTimer.Enabled = false; };
    }
    ~SearchCtl()
    {
      Dispose();
    }
    public void Dispose()
    {
      // After disposal the field is null, so repeat calls, including the one from the finalizer,
      // do nothing.
      if (debounceTimer != null)
      {
        debounceTimer.Enabled = false;
        debounceTimer.Dispose();
        debounceTimer = null;

        GC.SuppressFinalize(this);
      }
    }
    #endregion

    public double Interval
    {
      get { return debounceTimer.Interval; }
      set { debounceTimer.Interval = value; }
    }

    System.Timers.Timer debounceTimer;
    bool suppressCallbacks = false;
    DateTime? lastChangeTime;

    /// <summary>
    /// Determines when a search is initiated via the timer and the amount of time since the last user input
    /// </summary>
    void OnPollingTimerElapsed(object sender, ElapsedEventArgs e)
    {
      // Example: after a change at 10.0 s with 250 ms polling, the first tick at or after 11.0 s
      // finds the stamp old enough.
      if (lastChangeTime != null && DateTime.Now.Subtract(lastChangeTime.Value).TotalMilliseconds >= 1000)
      {
        // This handler runs off the UI thread, so the raise is marshalled through BeginInvoke.
        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(OnSearchChanged));
      }
    }
    private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      if (!suppressCallbacks)
        lastChangeTime = DateTime.Now;
    }
    public string SearchValue
    {
      get { return searchBox.Text; }
    }

    public event EventHandler SearchChanged;
    private void TextBox1_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return || e.Key == Key.Return)
        OnSearchChanged();
    }

    private void OnSearchChanged()
    {
      // Clearing the stamp first stops later ticks from repeating the event for the same edit.
      lastChangeTime = null;
      if (SearchChanged != null)
        SearchChanged(this, new EventArgs());
    }
    public void Clear()
    {
      Clear(false);
    }
    public void Clear(bool suppressCallback)
    {
      // While the flag is set, TextBox_TextChanged skips stamping as the box is emptied. The
      // finally block resets the flag even if setting Text throws.
      suppressCallbacks = suppressCallback;
      try
      {
        // A pending stamp from earlier typing is dropped as well, so no delayed search follows.
        // Clear(false) instead lets the emptying count as an edit, which triggers a search a
        // second later.
        if (suppressCallback)
          lastChangeTime = null;
        searchBox.Text = null;
      }
      finally
      {
        suppressCallbacks = false;
      }
    }
  }
}
