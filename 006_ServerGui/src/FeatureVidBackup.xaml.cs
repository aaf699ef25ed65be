/*
 * Loads this view's markup and keeps one BackgroundWorker created with the instance.
 */
using System.ComponentModel;

namespace ServerGui
{
  public partial class FeatureVidBackup
  {
    private readonly BackgroundWorker _bw = new BackgroundWorker();

    public FeatureVidBackup()
    {
      InitializeComponent();
    }
  }
}
