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
  }
}
