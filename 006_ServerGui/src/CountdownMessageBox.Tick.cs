using System;
using System.Windows;

namespace ServerGui
{
  public partial class CountdownMessageBox
  {
    private void timer_Tick(object sender, EventArgs e)
    {
      sec--;
      if (sec > 0) return;
      timer.Stop();
      status = STATUS.StoppedByCountdown;
      Close();
    }

    private void button_Click(object sender, RoutedEventArgs e)
    {
      timer.Stop();
      userInteraction = sender == buttonYes ? MessageBoxResult.Yes : sender == buttonNo ? MessageBoxResult.No
        : sender == buttonCancel ? MessageBoxResult.Cancel : MessageBoxResult.OK;
      status = STATUS.StoppedByUserInteraction;
      Close();
    }

    /// <summary>
    /// Closing with the X answers Cancel; a box closed by a button or the countdown is left as it is.
    /// </summary>
    private void Window_Closed(object sender, EventArgs e)
    {
      if (status != STATUS.CountdownRuns) return;
      timer.Stop();
      userInteraction = MessageBoxResult.Cancel;
      status = STATUS.StoppedByUserInteraction;
    }
  }
}
