/*
 * Builds a message-box window with a caption, a chosen button set and a countdown: the constructor
 * turns the timeout into whole seconds and starts a one-second timer whose Tick goes to
 * timer_Tick.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace ServerGui
{
  public partial class CountdownMessageBox
  {
    public enum STATUS
    {
      None,
      CountdownRuns,
      StoppedByUserInteraction,
      StoppedByCountdown,
    }
    /// <summary>
    /// Static, so every instance shares this state, and each new box resets it to None and then to
    /// CountdownRuns.
    /// </summary>
    public static STATUS status;
    public static MessageBoxResult userInteraction;
    DispatcherTimer timer;
    int sec;

    public CountdownMessageBox(string messageBoxText, string caption, MessageBoxButton button, TimeSpan time)
    {
      InitializeComponent();
      this.Title = caption;
      timer = new DispatcherTimer();
      timer.Interval = new TimeSpan(0, 0, 1);
      timer.Tick += timer_Tick;
      // The cast truncates the span, so 2.9 seconds gives 2.
      sec = (int)time.TotalSeconds;
      status = STATUS.None;

      switch (button)
      {
        case MessageBoxButton.YesNoCancel:
          this.buttonYes.Visibility = Visibility.Visible;
          this.buttonNo.Visibility = Visibility.Visible;
          this.buttonCancel.Visibility = Visibility.Visible;
          break;
        case MessageBoxButton.OK:
          this.buttonOk.Visibility = Visibility.Visible;
          break;
      }

      Activate();

      status = STATUS.CountdownRuns;
      timer.Start();
    }
  }
}
