/*
 * Loads this view with the do-not-export-once box checked and list mode selected.
 */
namespace ServerGui
{
  public partial class FeatureDuplicates
  {
    public FeatureDuplicates()
    {
      InitializeComponent();
      CheckBoxDoNotExportOnce.IsChecked = true;
      RadioButtonList.IsChecked = true;
    }
  }
}
