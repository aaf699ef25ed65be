/*
 * Loads this export view with the list-all radio button selected by default.
 */
namespace ServerGui
{
  public partial class FeatureListExport
  {
    public FeatureListExport()
    {
      InitializeComponent();
      RadioButtonListAll.IsChecked = true;
    }
  }
}
